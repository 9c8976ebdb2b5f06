/*
 * A combo-box widget for a remote debug bank: it holds a list of item names and a selected index,
 * and keeps both in step with a connected process over a BankPipe. Instances are made only by the
 * static packet handler when a create packet arrives; later packets for the same id then set the
 * value, fill in item names one at a time, or reset the title, memo, value and item layout. The
 * selection is stored as a raw value that includes an offset, and the public Value is that raw
 * value minus the offset, used as an index into the item list. Local changes go back out through
 * UpdateRemote, and the selected name can also be set from text commands, XML, JSON or a byte
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using LitJson;

using ragCore;

namespace ragWidgets
{
	/// <summary>
	/// Combo widget whose stored integer width on the wire is picked by EnumType; the same six
	/// widths also pick the type GUID and the packet handler.
	/// </summary>
	public class WidgetCombo : Widget
	{
		/// <summary>
		/// Carries the item index and name passed to SetItem when an item name is stored.
		/// </summary>
		public class WidgetComboItemEventArgs : EventArgs
		{
			public WidgetComboItemEventArgs(ragCore.Widget widget, int item, string data)
			{
				this.Widget = widget;
				this.Item = item;
				this.Data = data;
			}

			public ragCore.Widget Widget;
			public int Item;
			public string Data;
		}

		public delegate void WidgetItemEventHandler(object sender, WidgetComboItemEventArgs e);

		/// <summary>
		/// Width and signedness of the selection value in packets; each member maps to its own GUID
		/// in GetStaticGUID and its own handler in AddHandlers.
		/// </summary>
		protected enum EnumType
		{
			U8  = 0,
			S8  = 1,
			U16 = 2,
			S16 = 3,
			U32 = 4,
			S32 = 5
		}

		/// <summary>
		/// Private, so the only way in is RemoteHandler on a create packet; the value received at
		/// creation also becomes the default that IsModified and ResetToDefault compare against.
		/// </summary>
		private WidgetCombo(BankPipe pipe, uint id, EnumType type, string title, string memo, long value, long count, long offset, Color fillColor, bool readOnly) :
			base(pipe, id, title, memo, fillColor, readOnly)
		{
			this.m_Type = type;

			this.m_Value = value;
			this.m_DefaultValue = value;

			this.m_Count = count;
			this.m_Offset = offset;
		}

		public override System.Int32 GetWidgetTypeGUID()
		{			
			return GetStaticGUID(m_Type);
		}

		/// <summary>
		/// These GUIDs must match the ones passed to AddType in AddHandlers, so that packets tagged
		/// with a type reach the handler for the same width.
		/// </summary>
		protected static System.Int32 GetStaticGUID(EnumType type)
		{
			if (type == EnumType.U8)
				return Widget.ComputeGUID('c', 'o', 'u', '8');
            else if (type == EnumType.S8)
                return Widget.ComputeGUID('c', 'o', 's', '8');
            else if (type == EnumType.U16)
                return Widget.ComputeGUID('c', 'o', 'u', '1');
            else if (type == EnumType.S16)
                return Widget.ComputeGUID('c', 'o', 's', '1');
            else if (type == EnumType.U32)
                return Widget.ComputeGUID('c', 'o', 'u', '3');
            else if (type == EnumType.S32)
                return Widget.ComputeGUID('c', 'o', 's', '3');
            else
            {
                Debug.Fail( "Unknown type " + type );
                return 0;
            }
        }

        /// <summary>
        /// Writes the raw stored value, offset included, rather than the item index; DeSerialize
        /// reads it back into the same field.
        /// </summary>
        public override void Serialize(System.Xml.XmlTextWriter writer, String path)
		{
			if (!SerializeStart(writer, ref path)) return;

            writer.WriteAttributeString("Value", m_Value.ToString());

			writer.WriteEndElement();
		}


		/// <summary>
		/// Sets the raw field directly, so unlike the Value setter it sends no update and raises no
		/// change event here.
		/// </summary>
		public override void DeSerialize(System.Xml.XmlTextReader reader)
		{
			m_Value = Convert.ToInt64(reader["Value"]);

			this.DeSerializeShared();
		}

		public override bool AllowPersist
		{
			get { return true; }
		}

		/// <summary>
		/// The selection is saved by item name, not by number, so a reload still matches if the
		/// item order changes.
		/// </summary>
		public override bool SerializeToJSON(JsonData data)
		{
			data["value"] = m_Items[(int)Value];

			if (this.IsModified())
			{
				// The default is stored raw, so the offset is taken off to get an index; with
				// offset 1 and a default of 1, item 0 is written.
				data["default"] = m_Items[(int)(m_DefaultValue - m_Offset)];
			}

			return true;
		}

		/// <summary>
		/// The lookup is exact and case-sensitive; a name not in the list leaves the selection as
		/// it was.
		/// </summary>
		public override void DeSerializeFromJSON(JsonData data)
		{
			int index = m_Items.IndexOf((String)data["value"]);
			if (index >= 0)
				Value = index;
		}

		/// <summary>
		/// Returns an empty string on success and a message otherwise, so callers can treat any
		/// non-empty reply as an error or as output.
		/// </summary>
		public override string ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [combo selection]\n\n" +
					   "\t[combo selection]     the string to select";
			}
			if (args.Length == 0)
			{
				// With no arguments the name of the current selection is returned.
				return m_Items[(int)Value];
			}

			if (args.Length != 1)
				return "Incorrect # of arguments: pass in one string for the combo item that you wish to select";
			
			// Matching ignores case and the first match wins, so items that differ only by case
			// cannot be told apart here.
			for (int i = 0; i < m_Items.Count; ++i)
			{
				String s = m_Items[i];

				if (s.ToLower() == args[0].ToLower())
				{
					Value = i;
					return "";
				}
			}

			return "couldn't find item '" + args[0] + "'";
		}

		/// <summary>
		/// The bytes are read as ASCII text naming an item; an empty array or a name with no
		/// case-insensitive match leaves the selection as it was.
		/// </summary>
		public override void ReceiveData(byte[] bytes)
		{
			if (bytes.Length == 0)
				return; // not prepared

			String sName = Encoder.GetString(bytes, 0, bytes.Length);
			
			for (int i = 0; i < m_Items.Count; ++i)
			{
				String s = m_Items[i];
				if (s.ToLower() == sName.ToLower())
				{
					Value = i;
					return;
				}
			}
		}

		//used to send the combo box data to a game instance
		public override void SendData(Stream stream)
		{
			// Output is a 4-byte length from BitConverter, in machine byte order, followed by the
			// ASCII bytes of the selected name; ASCII gives one byte per character, so the length
			// equals the byte count.
			String s = m_Items[(int)Value];
			byte[] lengthBytes = BitConverter.GetBytes( s.Length );

			stream.Write( BitConverter.GetBytes( s.Length ), 0, lengthBytes.Length );

			byte[] bytes = Encoder.GetBytes( s );
			stream.Write(bytes, 0, bytes.Length);

			return;
		}

		/// <summary>
		/// Compares raw values, which include the same offset on both sides.
		/// </summary>
		public override bool IsModified()
		{
			return m_DefaultValue != m_Value;
		}

		/// <summary>
		/// The offset is taken off because the Value setter adds it back before comparing with the
		/// stored raw value.
		/// </summary>
		public override void ResetToDefault()
		{
			Value = m_DefaultValue - m_Offset;
		}

        /// <summary>
        /// Sends the raw value in the width of this combo's type; the casts keep only the low bits
        /// that fit that width.
        /// </summary>
        public override void UpdateRemote()
        {
            BankRemotePacket packet = new BankRemotePacket(Pipe);
            packet.Begin(BankRemotePacket.EnumPacketType.BK_PACKET_SEND_WIDGET_CONTENTS, GetWidgetTypeGUID(), Id);
            switch (m_Type)
            {
                case EnumType.U8:
                    packet.Write_u8((byte)m_Value);
                    break;
                case EnumType.S8:
                    packet.Write_s8((sbyte)m_Value);
                    break;
                case EnumType.U16:
                    packet.Write_u16((ushort)m_Value);
                    break;
                case EnumType.S16:
                    packet.Write_s16((short)m_Value);
                    break;
                case EnumType.U32:
                    packet.Write_u32((uint)m_Value);
                    break;
                case EnumType.S32:
                    packet.Write_s32((int)m_Value);
                    break;
                default:
                    Debug.Fail("unknown combo type " + m_Type);
                    break;
            }

            packet.Send();
        }

        /// <summary>
        /// Each width has its own entry point so that one handler shape can be registered per GUID.
        /// </summary>
        public static bool RemoteHandler_U8(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.U8);
        }

        public static bool RemoteHandler_S8(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.S8);
        }

        public static bool RemoteHandler_U16(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.U16);
        }

        public static bool RemoteHandler_S16(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.S16);
        }

        public static bool RemoteHandler_U32(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.U32);
        }

        public static bool RemoteHandler_S32(BankRemotePacket packet, out string errorMessage)
        {
            return RemoteHandler(packet, out errorMessage, EnumType.S32);
        }

        /// <summary>
        /// Dispatches on the packet command; a create packet must have been handled for an id
        /// before the other commands can find that widget through RemoteToLocal. Returns false with
        /// errorMessage set when the widget or parent cannot be resolved or a check fails.
        /// </summary>
        private static bool RemoteHandler(BankRemotePacket packet, out string errorMessage, EnumType type)
        {
            bool success = false;
            // Fields are read in the order they were sent: parent, title, memo, colour, read-only
            // flag, typed value, count, offset.
            if (packet.BankCommand == BankRemotePacket.EnumPacketType.BK_PACKET_CREATE_WIDGET)
            {
                packet.Begin();

                UInt32 parentId = packet.Read_bkWidget();
                String title = packet.Read_const_char();
                String memo = packet.Read_const_char();
                Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                long value = 0;

                switch (type)
                {
                    case EnumType.U8:
                        value = packet.Read_u8();
                        break;
                    case EnumType.S8:
                        value = packet.Read_s8();
                        break;
                    case EnumType.U16:
                        value = packet.Read_u16();
                        break;
                    case EnumType.S16:
                        value = packet.Read_s16();
                        break;
                    case EnumType.U32:
                        value = packet.Read_u32();
                        break;
                    case EnumType.S32:
                        value = packet.Read_s32();
                        break;
                    default:
                        Debug.Fail("unknown combo type " + type);
                        break;
                }

                long count = packet.Read_s32();
                long offset = packet.Read_s32();

                // All reading is finished before the parent lookup, so the packet is closed even
                // when the parent is not found.
                packet.End(); // done reading

                Widget parent;
                // The new widget is tied to the remote id before it is added to its parent, so
                // later packets addressed to this id resolve to it.
                if (packet.BankPipe.RemoteToLocal(parentId, out parent, out errorMessage))
                {
                    WidgetCombo widgetCombo = new WidgetCombo(packet.BankPipe, packet.Id, type, title, memo, value, count, offset, fillColor, readOnly);
                    packet.BankPipe.Associate(packet.Id, widgetCombo);
                    parent.AddChild(widgetCombo);
                    success = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.BK_PACKET_SEND_WIDGET_CONTENTS)
            {
                packet.Begin();
                WidgetCombo widgetCombo;
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widgetCombo, out errorMessage))
                {
                    // A contents packet whose type differs from the one the widget was made with
                    // is refused and the widget is left unchanged.
                    if (widgetCombo.m_Type != type)
                    {
                        errorMessage = String.Format("Type mismatch.  Expected {0} but received {1}.", widgetCombo.m_Type, type);
                    }
                    else
                    {
                        // Both the current and the previous raw value are set from the packet, and
                        // no UpdateRemote is sent back, since the value came from the remote side.
                        switch (widgetCombo.m_Type)
                        {
                            case EnumType.U8:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_u8();
                                break;
                            case EnumType.S8:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_s8();
                                break;
                            case EnumType.U16:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_u16();
                                break;
                            case EnumType.S16:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_s16();
                                break;
                            case EnumType.U32:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_u32();
                                break;
                            case EnumType.S32:
                                widgetCombo.m_PrevValue = widgetCombo.m_Value = packet.Read_s32();
                                break;
                            default:
                                Debug.Fail("Unknown combo type " + widgetCombo.m_Type);
                                throw new ArgumentException("Unknown combo widget type.");
                        }

                        packet.End(); // done reading

                        widgetCombo.OnValueChanged();

                        success = true;
                    }
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.BK_PACKET_COMBO_SEND_STRING)
            {
                // Each packet of this kind names one item slot and its text.
                packet.Begin();

                int item = packet.Read_s32();
                String data = packet.Read_const_char();

                packet.End(); // done reading

                WidgetCombo widgetCombo;
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widgetCombo, out errorMessage))
                {
                    // For example, with a count of 3 only indexes 0 to 2 are accepted.
                    if (item < 0 || item >= widgetCombo.m_Count)
                    {
                        errorMessage = String.Format("Combo item index {0} is out of range.  Expected 0 to {1}.", item, widgetCombo.m_Count - 1);
                    }
                    else
                    {
                        widgetCombo.SetItem(item, data);

                        // Listeners are told of a change only once the last slot arrives; with a
                        // count of 3 that is when item 2 is set, so the full list is in place
                        // first.
                        if ((item + 1) == widgetCombo.m_Count)
                        {
                            widgetCombo.OnValueChanged();
                        }
                        success = true;
                    }
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.BK_PACKET_SEND_WIDGET_UPDATE)
            {
                // Resets title, memo, value, count and offset in one step, then throws away the
                // item names so they can be sent again.
                packet.Begin();
                WidgetCombo widgetCombo;
                if (packet.BankPipe.RemoteToLocal(packet.Id, out widgetCombo, out errorMessage))
                {
                    widgetCombo.m_Title = packet.Read_const_char();
                    widgetCombo.m_Memo = packet.Read_const_char();

                    switch (type)
                    {
                        case EnumType.U8:
                            widgetCombo.m_Value = packet.Read_u8();
                            break;
                        case EnumType.S8:
                            widgetCombo.m_Value = packet.Read_s8();
                            break;
                        case EnumType.U16:
                            widgetCombo.m_Value = packet.Read_u16();
                            break;
                        case EnumType.S16:
                            widgetCombo.m_Value = packet.Read_s16();
                            break;
                        case EnumType.U32:
                            widgetCombo.m_Value = packet.Read_u32();
                            break;
                        case EnumType.S32:
                            widgetCombo.m_Value = packet.Read_s32();
                            break;
                        default:
                            Debug.Fail("Unknown combo type " + widgetCombo.m_Type);
                            throw new ArgumentException("Unknown combo widget type.");
                    }

                    long oldCount = widgetCombo.m_Count;
                    widgetCombo.m_Count = packet.Read_s32();
                    widgetCombo.m_Offset = packet.Read_s32();

                    packet.End(); // done reading

                    // The old names are cleared because the new count may differ; new ones arrive
                    // through string packets.
                    widgetCombo.m_Items.Clear();

                    // If the count shrank, or no items are expected, the change is announced here;
                    // otherwise it is announced when the last string packet arrives.
                    if (widgetCombo.m_Count < oldCount)
                    {
                        widgetCombo.OnValueChanged();
                    }
                    else if (widgetCombo.m_Count <= 0)
                    {
                        widgetCombo.OnValueChanged();
                    }

                    success =  true;
                }
            }
            else
            {
                // Commands not handled above go to the shared widget handler with this width's
                // GUID.
                success = RemoteHandlerBase(packet, GetStaticGUID(type), out errorMessage);
            }

            return success;
        }

        /// <summary>
        /// Registers one handler per width under the same GUIDs that GetStaticGUID returns.
        /// </summary>
        public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
        {
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '8'), RemoteHandler_U8);
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '8'), RemoteHandler_S8);
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '1'), RemoteHandler_U16);
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '1'), RemoteHandler_S16);
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 'u', '3'), RemoteHandler_U32);
            packetProcessor.AddType(Widget.ComputeGUID('c', 'o', 's', '3'), RemoteHandler_S32);
        }

        public List<string> Items
        {
            get { return m_Items; }
        }

		/// <summary>
		/// The public value is an item index; the offset is added when storing, so with offset 2,
		/// setting 1 stores 3 and reading gives 1 back.
		/// </summary>
		public long Value
		{
			set 
			{
				// Writing the same value again sends no packet and raises no event.
				if (m_Value != value + m_Offset)
				{
					m_Value = value + m_Offset;
						
					// The remote side is updated before local listeners run.
					UpdateRemote();
					OnValueChanged();
				}
			}
			get 
			{
                return (m_Value - m_Offset);
			}
		}

		public long Count
		{
			get 
			{
                return this.m_Count;
			}
		}

        public long Offset
        {
            get
            {
                return this.m_Offset;
            }
        }

		/// <summary>
		/// Handlers are combined and removed with a compare-and-swap loop, so concurrent
		/// subscriptions do not lose each other.
		/// </summary>
		public event WidgetItemEventHandler WidgetItemSet
		{
			add
			{
				WidgetItemEventHandler oldHandler;
				WidgetItemEventHandler newHandler;
				do
				{
					// The loop retries whenever another thread swapped the delegate between this
					// read and the exchange.
					oldHandler = WidgetItemSetInternal;
					newHandler = (WidgetItemEventHandler)System.Delegate.Combine(oldHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref WidgetItemSetInternal, newHandler, oldHandler) != oldHandler);
			}
			remove
			{
				WidgetItemEventHandler oldHandler;
				WidgetItemEventHandler newHandler;
				do
				{
					oldHandler = WidgetItemSetInternal;
					newHandler = (WidgetItemEventHandler)System.Delegate.Remove(oldHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref WidgetItemSetInternal, newHandler, oldHandler) != oldHandler);
			}
		}

		/// <summary>
		/// Called only from the string packet handler with an index already checked against the
		/// count.
		/// </summary>
		private void SetItem(int item, String str)
		{
			// Slots up to the index are padded with placeholder names, so items may arrive out of
			// order; for example, setting item 2 on an empty list adds three placeholders first.
			while (m_Items.Count < item + 1)
				m_Items.Add("<no name>");

			// A null string leaves the slot as it is, but the event still fires with that null.
			if (str != null)
				m_Items[item] = str;

			//dispatch the event
			if (WidgetItemSetInternal != null)
				WidgetItemSetInternal(this, new WidgetComboItemEventArgs(this, item, str));
		}

		/// <summary>
		/// Shared by ReceiveData and SendData so both sides of the byte stream use ASCII.
		/// </summary>
		private static readonly ASCIIEncoding Encoder = new ASCIIEncoding();
		/// <summary>
		/// Item names by index; cleared by every update packet and refilled by string packets.
		/// </summary>
		private readonly List<String> m_Items = new List<String>();

		private EnumType m_Type;

		/// <summary>
		/// Raw selected value as sent over the pipe, offset included.
		/// </summary>
		private long m_Value;
		/// <summary>
		/// Raw value given at creation; only IsModified, ResetToDefault and SerializeToJSON read
		/// it.
		/// </summary>
		private long m_DefaultValue;
		/// <summary>
		/// Set to the same value as m_Value whenever a contents packet arrives.
		/// </summary>
		private long m_PrevValue;

		/// <summary>
		/// Number of items the remote side declares; string packets with indexes outside zero to
		/// this minus one are refused.
		/// </summary>
		private long m_Count;
        /// <summary>
        /// Amount added to an item index to get the raw value.
        /// </summary>
        private long m_Offset;

		private WidgetItemEventHandler WidgetItemSetInternal;
	}
}
