/*
 * Mirrors a remote float slider: the remote side creates it with a value, range, step and
 * exponential flag, and later packets push new values, ranges or steps into it. Local changes made
 * through Value, commands, raw bytes, JSON or reset go through the Value setter, which sends an
 * UPDATE packet and raises the value-changed event. While the static flag set through
 * UpdatingFromRemote is true, every instance skips that outgoing packet. The value given at
 * creation is kept as the default that IsModified, ResetToDefault and JSON output use.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using ragCore;
using LitJson;

namespace ragWidgets
{
	public class WidgetSliderFloat : WidgetSlider
	{
		private static bool sm_UpdatingFromRemote = false;

		private Single m_Value;
		private Single m_PrevValue;
		private Single m_DefaultValue;
		private Single m_Mini;
		private Single m_Maxi;
		private Single m_Step;
		private Boolean m_exponential;

		protected WidgetSliderFloat(BankPipe pipe, UInt32 id, String title, String memo, Single value, Single mini, Single maxi, Single step, System.Drawing.Color fillColor, Boolean readOnly, Boolean exponential)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			// The creation value becomes both the current and the default value, so a fresh widget
			// reports IsModified as false.
			m_PrevValue = m_Value = m_DefaultValue = value;

			m_Mini = mini;
			m_Maxi = maxi;

			m_Step = step;
			m_Type = EnumType.FLOAT;

			m_exponential = exponential;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static new int GetStaticGUID()
		{
			return Widget.ComputeGUID('s', 'l', 'f', 'l');
		}

		public override void Serialize(XmlTextWriter writer, String path)
		{
			if (SerializeStart(writer, ref path))
			{
				writer.WriteAttributeString("Value", m_Value.ToString());
				writer.WriteEndElement();
			}
		}
		public override void DeSerialize(XmlTextReader reader)
		{
			// The field is set directly rather than through Value, so neither UpdateRemote nor
			// OnValueChanged runs for the loaded value.
			m_Value = Convert.ToSingle(reader["Value"]);

			DeSerializeShared();
		}
		public override Boolean AllowPersist
		{
			get { return true; }
		}

		public override Boolean SerializeToJSON(LitJson.JsonData data)
		{
			data["value"] = (Double) Value;
			// The default is written only when it differs from the current value.
			if (this.IsModified())
			{
				data["default"] = (Double) m_DefaultValue;
			}
			return true;
		}

		public override void DeSerializeFromJSON(JsonData data)
		{
			// The JSON value is cast to Double, narrowed to Single and applied through Value, so a
			// change is sent to the remote side.
			Value = (Single) (Double) data["value"];
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [float value] [-min] [-max]\n\n\t[float value]     the slider value to set\n\t[-min]            gets the minimum value that can be set\n\t[-max]            gets the maximum value that can be set";
			}

			if (args.Length == 0)
			{
				// With no arguments the current value is returned in round-trip format, so it
				// parses back exactly.
				return String.Format("{0:r}", Value);
			}

			if (args.Length != 1)
			{
				return "Incorrect # of arguments: only one argument required for float slider";
			}

			float lValue;
			switch (args[0].ToLower())
			{
				case "-min":
					return String.Format("{0:r}", Minimum);

				case "-max":
					return String.Format("{0:r}", Maximum);

				default:
					try
					{
						lValue = Convert.ToSingle(args[0]);
					}
					catch (Exception e)
					{
						return e.Message;
					}
					break;
			}

			// A value such as 5 on a 0 to 1 slider is rejected with a message, and a zero Step
			// marks the slider as not settable.
			if (lValue < Minimum || lValue > Maximum)
			{
				return "value '" + lValue + "' is not with the limits (" + Minimum + " - " + Maximum + ")";
			}

			if (Step == 0.0f)
				return "widget is read only";

			Value = lValue;

			return "";
		}

		public override void ReceiveData(byte[] bytes)
		{

			// Only a payload of 4 to 7 bytes gives a count of 1, and its first four bytes are read
			// as a float.
			int count = bytes.Length / 4;
			if (count != 1)
				return;

			float value;

			try
			{
				value = BitConverter.ToSingle(bytes, 0);
			}
			catch (Exception)
			{
				return;
			}

			// Out-of-range values and zero-step sliders are ignored without any message, using the
			// same checks as ProcessCommand.
			if (value < Minimum || value > Maximum)
				return;

			if (Step == 0)
				return;

			Value = value;
		}

		public override void SendData(Stream stream)
		{
			// Writes a 4-byte length prefix, which is 4 for a float, followed by the float's
			// bytes, both in the machine's byte order.
			byte[] bytes = BitConverter.GetBytes(Value);
			stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
			stream.Write(bytes, 0, bytes.Length);
		}

		public override void UpdateEdit()
		{
			// Brings the previous value in line with the current one; no packet or event results.
			if (m_Value != m_PrevValue)
			{
				m_PrevValue = m_Value;
			}
		}

		public override void UpdateRemote()
		{
			// While the shared flag is set, no packet is sent for any instance.
			if (sm_UpdatingFromRemote) return;

			BankRemotePacket packet = new BankRemotePacket(Pipe);
			// The UPDATE packet carries only the float value, which is what the UPDATE case of
			// RemoteHandler reads.
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, WidgetSliderFloat.GetStaticGUID(), Id);
			packet.Write_float(m_Value);
			packet.Send();
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			bool success = false;

			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					{
						// Field order must match the sender: parent, name, memo, colour,
						// read-only, then value, minimum, maximum, step and the exponential flag.
						packet.Begin();
						UInt32 parent = packet.Read_bkWidget();
						String name = packet.Read_const_char();
						String memo = packet.Read_const_char();
						Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
						Boolean readOnly = packet.Read_bool();
						Single value = packet.Read_float();
						Single mini = packet.Read_float();
						Single maxi = packet.Read_float();
						Single step = packet.Read_float();
						Boolean exponential = packet.Read_bool();
						packet.End();

						// Create Wrapper
						Widget widgetParent;
						if (packet.BankPipe.RemoteToLocal(parent, out widgetParent, out errorMessage))
						{
							WidgetSliderFloat widget = new WidgetSliderFloat(packet.BankPipe, packet.Id, name, memo, value, mini, maxi, step, fillColor, readOnly, exponential);

							// Now that we have the widget, we need to associate it so that we can find it by ID
							packet.BankPipe.Associate(packet.Id, widget);

							// Add the widget
							widgetParent.AddChild(widget);

							success = true;
						}
					}
					break;

				case BankRemotePacket.EnumPacketType.UPDATE:
					{
						packet.Begin();
						WidgetSliderFloat widget;
						if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
						{
							Single value = packet.Read_float();
							// A NaN value leaves the widget unchanged, but the handler still
							// reports success. Setting the fields directly, including the previous
							// value, means no UPDATE is sent back out.
							if (!Single.IsNaN(value))
							{
								widget.m_Value = widget.m_PrevValue = value;
								packet.End();
								widget.OnValueChanged();
							}

							success = true;
						}
					}
					break;

				case BankRemotePacket.EnumPacketType.UPDATE_DATA:
					{
						packet.Begin();
						WidgetSliderFloat widget;
						if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
						{
							// The new range replaces the old one without changing the current
							// value, and listeners learn of it through SliderInfoChanged.
							widget.m_Mini = packet.Read_float();
							widget.m_Maxi = packet.Read_float();
							widget.OnSliderInfoChanged();
							success = true;
						}
					}
					break;

				case BankRemotePacket.EnumPacketType.UPDATE_STEP:
					{
						packet.Begin();
						WidgetSliderFloat widget;
						if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
						{
							// A step of zero received here makes the slider refuse values from
							// ProcessCommand and ReceiveData.
							widget.m_Step = packet.Read_float();
							widget.OnSliderInfoChanged();
							success = true;
						}
					}
					break;

				default:
					{
						success = RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
					}
					break;
			}
			return success;
		}

		public override bool IsModified()
		{
			// Exact float comparison, so any difference from the creation value counts as
			// modified.
			return m_DefaultValue != m_Value;
		}

		public override void ResetToDefault()
		{
			Value = m_DefaultValue;
		}

		public override string HelpTitle
		{
			get
			{
				return Title + " (Min=" + Minimum + ", Max=" + Maximum + ")";
			}
		}

		public Single Value
		{
			get { return m_Value; }
			set
			{
				// Assigning the same value does nothing, so no packet or event is produced.
				if (m_Value != value)
				{
					m_Value = value;
					UpdateRemote();
					OnValueChanged();
				}
			}
		}

		public static Boolean UpdatingFromRemote
		{
			set { sm_UpdatingFromRemote = value; }
		}

		public Single Minimum
		{
			get { return m_Mini; }
		}

		public Single Maximum
		{
			get { return m_Maxi; }
		}

		public Single Step
		{
			get { return m_Step; }
		}

		public Boolean Exponential
		{
			get { return m_exponential; }
		}

		public new static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
