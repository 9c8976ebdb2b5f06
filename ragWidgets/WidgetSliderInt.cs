/*
 * Mirrors a game's integer slider: its current value, the value it was created with, its range and
 * its step. Local changes through Value send an UPDATE and raise ValueChanged. UPDATE, UPDATE_DATA
 * and UPDATE_STEP packets from the game set the fields directly, so nothing is echoed back. The
 * value can also be saved to XML or JSON, set by a text command, or exchanged through SendData and
 * ReceiveData as a count followed by a 4-byte value.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using ragCore;
using LitJson;

namespace ragWidgets
{
	/// <summary>
	/// An integer slider of the game's.
	/// </summary>
	public class WidgetSliderInt : WidgetSlider
	{
		private Int32 m_Value;
		private Int32 m_DefaultValue;
		private Int32 m_Mini;
		private Int32 m_Maxi;
		private Int32 m_Step;

		protected WidgetSliderInt(BankPipe pipe, UInt32 id, String title, String memo, Int32 value, Int32 mini, Int32 maxi, Int32 step, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			// The created value is also the default that IsModified, ResetToDefault and
			// SerializeToJSON compare against.
			m_Value = m_DefaultValue = value;
			m_Mini = mini;
			m_Maxi = maxi;
			m_Step = step;
			m_Type = EnumType.S32;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('s', 'l', 's', '3');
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
			// A missing Value attribute reads as null, which Convert.ToInt32 turns into 0. The
			// value is sent to the game even when it did not change.
			m_Value = Convert.ToInt32(reader["Value"]);

			DeSerializeShared();
		}

		public override Boolean AllowPersist
		{
			get { return true; }
		}

		public override Boolean SerializeToJSON(JsonData data)
		{
			data["value"] = Value;
			// The default is written only when it differs, so an unmodified slider gives just the
			// value.
			if (this.IsModified())
			{
				data["default"] = m_DefaultValue;
			}
			return true;
		}

		public override void DeSerializeFromJSON(JsonData data)
		{
			Value = (Int32)data["value"];
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [int value] [-min] [-max]\n\n\t[int value]     the slider value to set\n\t[-min]          gets the minimum value that can be set\n\t[-max]          gets the maximum value that can be set";
			}

			if (args.Length == 0)
			{
				return Value.ToString();
			}

			if (args.Length != 1)
			{
				return "Incorrect # of arguments: only one argument required for int slider";
			}

			Int32 lValue;
			switch (args[0].ToLower())
			{
				case "-min":
					return Minimum.ToString();

				case "-max":
					return Maximum.ToString();

				default:
					if (!Int32.TryParse(args[0], out lValue))
					{
						return "value '" + args[0] + "' is not an integer";
					}
					break;
			}

			// Example: with a range of 0 to 100, 150 gets this message, while 50 goes on to the
			// Step check.
			if (lValue < Minimum || lValue > Maximum)
			{
				return "value '" + lValue + "' is not with the limits (" + Minimum + " - " + Maximum + ")";
			}

			// A Step of 0 counts as read only, both here and in ReceiveData.
			if (Step == 0)
				return "widget is read only";

			Value = lValue;

			return "";
		}

		public override void ReceiveData(byte[] bytes)
		{
			// Bytes of any length other than 4, values out of range and a zero Step are all
			// dropped without a message.
			if (bytes.Length != 4)
				return;

			Int32 value = BitConverter.ToInt32(bytes, 0);
			if (value < Minimum || value > Maximum || Step == 0)
				return;

			Value = value;
		}

		public override void SendData(Stream stream)
		{
			// The count comes first, then the value, each as 4 bytes in the machine's byte order:
			// on a little-endian machine 300 gives 04 00 00 00 2C 01 00 00.
			stream.Write(BitConverter.GetBytes(4), 0, 4);
			stream.Write(BitConverter.GetBytes(Value), 0, 4);
		}

		public override void UpdateEdit()
		{
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			packet.Write_s32(m_Value);
			packet.Send();
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					// Arguments are evaluated left to right, so the four reads take the value,
					// minimum, maximum and step in the packet's order after the header.
					return WidgetHeader.Create(packet, h => new WidgetSliderInt(packet.BankPipe, packet.Id, h.Title, h.Memo, packet.Read_s32(), packet.Read_s32(), packet.Read_s32(), packet.Read_s32(), h.FillColor, h.ReadOnly), out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE:
					return WidgetHeader.Update<WidgetSliderInt>(packet, w => { w.m_Value = packet.Read_s32(); w.OnValueChanged(); }, out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE_DATA:
					// Only the range changes; the current value is kept even if it now lies
					// outside the range.
					return WidgetHeader.Update<WidgetSliderInt>(packet, w => { w.m_Mini = packet.Read_s32(); w.m_Maxi = packet.Read_s32(); w.OnSliderInfoChanged(); }, out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE_STEP:
					return WidgetHeader.Update<WidgetSliderInt>(packet, w => { w.m_Step = packet.Read_s32(); w.OnSliderInfoChanged(); }, out errorMessage);

				default:
					return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}
		}

		public override bool IsModified()
		{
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

		public Int32 Value
		{
			get { return m_Value; }
			set
			{
				// Setting the same value sends nothing and raises no event.
				if (m_Value != value)
				{
					m_Value = value;
					UpdateRemote();
					OnValueChanged();
				}
			}
		}

		public Int32 Minimum
		{
			get { return m_Mini; }
		}

		public Int32 Maximum
		{
			get { return m_Maxi; }
		}

		public Int32 Step
		{
			get { return m_Step; }
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
