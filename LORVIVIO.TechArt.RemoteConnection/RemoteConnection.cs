using System;
using System.Collections.Generic;
using ragWidgets;
using ragCore;
using System.IO;

namespace LORVIVIO.TechArt.RemoteConnection
{
    /// <summary>
    /// RemoteConnection object, Replaces the RemoteProxyClient class
    /// </summary>
    public class RemoteConnection : IDisposable
    {
        /// <summary>
        /// Reference counting the active connections in order to make sure this is the last
        /// instance before clearing the connection when a object is Disconnected()'ed
        /// </summary>
        private static int s_connectionCount;

        /// <summary>
        /// Game connection member, never assigned
        /// </summary>
        private ragCore.GameConnection mConnection;

        /// <summary>
        /// Default constructor for the Remote Connection class - creates a connection to the game
        /// </summary>
        public RemoteConnection()
        {
            // Every instance increments the shared count, so each one must be disposed exactly
            // once for the game connection to close.
            Connect();
        }

        /// <summary>
        /// Static constructor to ensure we initialise values that need to be done once per program instance such as the connection count
        /// </summary>
        static RemoteConnection()
        {
            s_connectionCount = 0;
        }


        #region Functions
        /// <summary>
        /// Connect to game if not already connected (reference count all connections)
        /// </summary>
        private bool Connect()
        {
            // The count is static and the client is a single shared object, so all instances share
            // one connection. Only the instance that finds the count at zero does the initial
            // setup.
            if (s_connectionCount == 0)
            {
                // Set this to automatically try and connect to the game
                s_connectionCount++;

                // Setup the connection and to turn the parialInit to false 
                // so it tries to start a connection straight away.
                ragClient.Client.ConsoleOnly = false;    
                ragClient.Client.SetupConnection();  
              
                return true;
            }
            else
            {
                // Later instances are counted even if the reconnect below fails. Both branches
                // return true.
                s_connectionCount++;

                // Double check connection is still there
                if (!ragClient.Client.Context.Console.IsConnected())
                {
                    // If it has dropped attempt to re-connect
                    ragClient.Client.CloseConnections();
                    // Closing before setting up again resets the dropped connection. This affects
                    // every other live instance, since they all share the client.
                    ragClient.Client.SetupConnection();                   
                }
                return true;
            }
        }

        /// <summary>
        /// Disconnect from game (reference count all connections)
        /// Clear connection and reference count reaches 0 (this is the last active instance)
        /// </summary>
        private void Disconnect()
        {
            // The guard keeps extra calls from driving the count negative. With a count of 2, one
            // call leaves 1 and keeps the connection; the next call reaches 0 and closes it.
            if (s_connectionCount > 0)
                s_connectionCount--;

            if (s_connectionCount == 0)
            {
                // This also runs when the count was already zero, so each further call closes the
                // connections again.
                ragClient.Client.CloseConnections();
            }
        }

        /// <summary>
        /// Returns if the QuickRag connection is connected
        /// </summary>
        public bool IsConnected()
        {
            // Reports the shared client's console state, not anything specific to this instance.
            return ragClient.Client.Context.Console.IsConnected();
        }


        /// <summary>
        /// Replacement for Remote Proxy for the VCR pause/play command
        /// </summary>
        /// <param name="widgetName">Name of the widget to send the play/pause command to </param>
        /// <param name="VCRCommand">Command ("play" or "pause")</param>
        public bool SendVCRCommand(string widgetName, string VCRCommand)
        {
          
            string com_to_send=null;
            // The match is exact and case-sensitive. "Play" or any other text sends nothing and
            // returns false.
            switch (VCRCommand)
            {
                case "pause":
                    com_to_send = "pause";
                    break;
                case "play":
                    com_to_send = "play";
                    break;
            }

            if (com_to_send != null)
            {
                // The widget name is wrapped in double quotes so a name with spaces stays one
                // argument. For example, name Replay Control with "pause" gives: widget "Replay
                // Control" pause
                string sndstring = String.Format("widget \"{0}\" {1}", widgetName, com_to_send);

                return SendCommand(sndstring);
            }
            else
                return false;
        }

        /// <summary>
        /// Replacement for Remote Proxy SendCommand
        /// </summary>
        /// <param name="cmd">Command to send</param>
        public bool SendCommand(string cmd)
        {
            string result = ragClient.Client.Context.Console.SendCommand(cmd);
            // Success needs both a non-null reply and the console still connected after sending. A
            // command that drops the link therefore reports false.
            return result != null && ragClient.Client.Context.Console.IsConnected();
        }

        public void SendSyncCommand()
        {
            ragClient.Client.Context.Console.SendSyncCommand();
        }

        /// <summary>
        /// Returns if the widget exists in the QuickRag connection
        /// </summary>
        /// <param name="widgetName">The name of the widget</param>
        public bool WidgetExists(string widgetName)
        {
            // Lookups take the first match for a path. If several widgets share a path, every
            // method here only ever sees the first.
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            return (widget != null);
        }

        /// <summary>
        /// Activate a WidgetButton
        /// </summary>
        /// <param name="widgetName">The name of the button widget to activate (raise the buttonpessed event)</param>
        public bool PressButton(string widgetName)
        {
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            // Returns false without doing anything when the widget is missing or is not a button.
            if (widget != null && widget is WidgetButton)
            {
                WidgetButton w_button = (WidgetButton)widget;
                w_button.Activate();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads a data widget and returns the data as a memory stream
        /// </summary>
        /// <param name="widgetName">Name of the data widget</param>
        /// <param name="stream">Data Stream</param>
        public bool ReadDataWidget(string widgetName, out Stream stream)
        {
            // An out parameter must be assigned on every path, so a failed lookup leaves the
            // stream null.
            stream = null;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetData)
            {
                WidgetData w_data = (WidgetData)widget;
                byte[] bytes = w_data.Data;

                // The bytes go into a new MemoryStream, which is rewound to position 0 so the
                // caller reads from the start. The caller owns the stream and must dispose it.
                stream = new MemoryStream(); 
                stream.Write(bytes, 0,bytes.Length);
                stream.Position = 0;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the a list of strings in a combo box
        /// </summary>
        /// <param name="widgetName">Name of the combo box widget</param>
        /// <returns>List of strings which are the items in the combox box</returns>
        public List<string> ReadComboListWidget(string widgetName)
        {
            // Returns null rather than an empty list when the widget is missing or is not a combo.
            List<string> value = null;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetCombo)
            {
                WidgetCombo w_combo = (WidgetCombo)widget;
                value = w_combo.Items;
            }

            return value;
        }

        /// <summary>
        /// Returns the selected index from the combo box widget
        /// </summary>
        /// <param name="widgetName">Name of the combo box widget</param>
        public long ReadComboSelectedWidget(string widgetName)
        {
            // The read methods return a default when the widget is missing or has the wrong type:
            // 0, 0.0f, "", false or a zero vector. That result looks the same as a real widget
            // holding that value, so use WidgetExists to tell them apart.
            long value = 0;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetCombo)
            {
                WidgetCombo w_combo = (WidgetCombo)widget;
                value = w_combo.Value;
            }

            return value;
        }

        /// <summary>
        /// Return the float value of the widget
        /// </summary>
        /// <param name="widgetName">Name of the float widget</param>
        /// <remarks>This might need to handle int sliders as well currently only defaults to 0 if it is given an int slider, also doesn't handle onlyPositve</remarks>
        public float ReadFloatWidget(string widgetName)
        {
            float value = 0.0f;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);
            
            if (widget != null && widget is WidgetSliderFloat)
            {
                WidgetSliderFloat w_float = (WidgetSliderFloat)widget;
                value = w_float.Value;
            }

            return value;
        }

        /// <summary>
        /// Return the string value of the widget
        /// </summary>
        /// <param name="widgetName">Name of the string widget</param>
        public string ReadStringWidget(string widgetName)
        {
            string value = "";
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetText)
            {
                WidgetText w_string = (WidgetText)widget;
                value = w_string.String;
            }

            return value;
        }

        /// <summary>
        /// Returns the integer value of the widget
        /// </summary>
        /// <param name="widgetName">Name of the int widget</param>
        /// <remarks>This might need to handle float sliders as well currently only defaults to 0 if it is given an float slider, also doesn't handle onlyPositve</remarks>
        public long ReadIntWidget(string widgetName)
        {
            long value = 0;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetSliderInt)
            {
                WidgetSliderInt w_int = (WidgetSliderInt)widget;
                value = w_int.Value;
            }

            return value;
        }

        /// <summary>
        /// Return the bool value of the widget
        /// </summary>
        /// <param name="widgetName">Name of the toggle widget</param>
        public bool ReadBoolWidget(string widgetName)
        {
            bool value = false;
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetToggle)
            {
                WidgetToggle w_toggle = (WidgetToggle)widget;
                value = w_toggle.Checked;
            }

            return value;
        }

        /// <summary>
        /// Returns the vector value of the widget
        /// </summary>
        /// <param name="widgetName">name of the vector widget</param>
        public float[] ReadVector3Widget(string widgetName)
        {
            // On failure the caller gets a fresh three-element array of zeros.
            float[] value = new float[3];
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetVector3)
            {
                WidgetVector3 w_vector = (WidgetVector3)widget;
                value = w_vector.Value;
            }

            return value;
        }

        /// <summary>
        /// Write a value to the widgets combo selection
        /// </summary>
        /// <param name="widgetName">Name of the combo widget</param>
        /// <param name="value">Integer value to set the combo box selection to</param>
        public bool WriteComboSelectedWidget(string widgetName, long value)
        {
            // The write methods change nothing and return false when the widget is missing or has
            // the wrong type.
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetCombo)
            {
                WidgetCombo w_combo = (WidgetCombo)widget;
                w_combo.Value = value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Write a value to the widgets vector widget
        /// </summary>
        /// <param name="widgetName">Name of the vector widget</param>
        /// <param name="value">New value for the vector widget</param>
        public bool WriteVector3Widget(string widgetName, float[] value)
        {
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetVector3)
            {
                WidgetVector3 w_vector = (WidgetVector3)widget;
                w_vector.Value = value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Write a value to the widgets int widget
        /// </summary>
        /// <param name="widgetName">Name of the int widget</param>
        /// <param name="value">New value for the int widget</param>
        public bool WriteIntWidget(string widgetName, int value)
        {
            // Takes an int although ReadIntWidget returns a long, so values outside the int range
            // cannot be written through here.
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetSliderInt)
            {
                WidgetSliderInt w_int = (WidgetSliderInt)widget;
                w_int.Value = value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Write a value to the widgets text widget
        /// </summary>
        /// <param name="widgetName">Name of the string widget</param>
        /// <param name="value">New value for the string widget</param>
        public bool WriteStringWidget(string widgetName, string value)
        {
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetText)
            {
                WidgetText w_string = (WidgetText)widget;
                w_string.String=value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Write a value to the widgets toggle widget
        /// </summary>
        /// <param name="widgetName">Name of the bool (toggle) widget</param>
        /// <param name="value">New value for the toggle widget</param>
        public bool WriteBoolWidget(string widgetName, bool value)
        {
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetToggle)
            {
                WidgetToggle w_toggle = (WidgetToggle)widget;
                w_toggle.Checked = value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Write a value to the widgets float value
        /// </summary>
        /// <param name="widgetName">Name of the float widget</param>
        /// <param name="value">New value for the float widget</param>
        public bool WriteFloatWidget(string widgetName, float value)
        {
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetSliderFloat)
            {
                WidgetSliderFloat w_float = (WidgetSliderFloat)widget;
                w_float.Value = value;
                return true;
            }
            else
                return false;
        }
    
        /// <summary>
        /// Write a stream to the widgets data widget
        /// </summary>
        /// <param name="widgetName">Name of the data widget</param>
        /// <param name="value">memory stream to write to the widget</param>
        public bool WriteDataWidget(string widgetName, Stream value)
        {
            // The stream is passed on as given, without being rewound first.
            Widget widget = ragClient.Client.BM.FindFirstWidgetFromPath(widgetName);

            if (widget != null && widget is WidgetData)
            {
                WidgetData w_string = (WidgetData)widget;
                w_string.SetValue(value);
                return true;
            }
            else
                return false;
        }

        #endregion

        /// <summary>
        /// Disconnect from the game
        /// </summary>
        public void Dispose()
        {
            // Lowers the shared count. The connection closes only when this was the last counted
            // instance.
            Disconnect();          
        }
    }
}
