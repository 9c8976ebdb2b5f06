/*
 * Keeps the on/off state of one remote widget in step across the bank pipe, XML and JSON
 * persistence, console commands and raw bytes. The Checked setter sends an UPDATE and raises
 * OnValueChanged only on a real change, while remote UPDATE packets write the field directly. The
 * state given at creation stays as the default for IsModified and ResetToDefault.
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
	/// A check box of the game's.
	/// </summary>
	public class WidgetToggle : Widget
	{
		private Boolean m_Checked;
		private Boolean m_DefaultChecked;

		protected WidgetToggle(BankPipe pipe, UInt32 id, String title, String memo, Boolean value, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			m_Checked = m_DefaultChecked = value;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('t', 'o', 'g', 'l');
		}

		public override void Serialize(XmlTextWriter writer, String path)
		{
			if (SerializeStart(writer, ref path))
			{
				writer.WriteAttributeString("Value", m_Checked.ToString());
				writer.WriteEndElement();
			}
		}

		public override void DeSerialize(XmlTextReader reader)
		{
			// Convert.ToBoolean reads back the True or False that Serialize writes, in any letter
			// case. A missing attribute gives false, and any other text throws FormatException.
			// The field is set without sending an UPDATE.
			m_Checked = Convert.ToBoolean(reader["Value"]);

			DeSerializeShared();
		}

		public override Boolean AllowPersist
		{
			get { return true; }
		}

		public override Boolean SerializeToJSON(JsonData data)
		{
			data["value"] = Checked;
			// The default is added only when it differs from the current state, so an unchanged
			// toggle writes the value alone.
			if (this.IsModified())
			{
				data["default"] = m_DefaultChecked;
			}
			return true;
		}

		public override void DeSerializeFromJSON(JsonData data)
		{
			Checked = (Boolean)data["value"];
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [true|false]\n\n\t[true|false]     the state to set";
			}

			if (args.Length == 0)
			{
				return Checked.ToString();
			}

			// Exactly one argument is allowed, so "true false" returns the error text without
			// changing anything.
			if (args.Length != 1)
			{
				return "Incorrect # of arguments: only one argument required for toggle";
			}

			// Matching ignores case, so TRUE and 1 both check the box. An argument such as yes
			// returns the error text and leaves the state as it was.
			switch (args[0].ToLower())
			{
				case "true":
				case "1":
					Checked = true;
					return "";
				case "false":
				case "0":
					Checked = false;
					return "";
				default:
					return "value '" + args[0] + "' is not true or false";
			}
		}

		public override void ReceiveData(byte[] bytes)
		{
			// Only a one-byte payload is used, and any nonzero byte counts as checked. Payloads of
			// other lengths are ignored.
			if (bytes.Length == 1)
			{
				Checked = bytes[0] != 0;
			}
		}

		public override void SendData(Stream stream)
		{
			// A four-byte length of 1, in the machine's byte order, precedes the single 0 or 1
			// state byte.
			stream.Write(BitConverter.GetBytes(1), 0, 4);
			stream.WriteByte((byte)(m_Checked ? 1 : 0));
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			packet.Write_bool(m_Checked);
			packet.Send();
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					return WidgetHeader.Create(packet, h => new WidgetToggle(packet.BankPipe, packet.Id, h.Title, h.Memo, packet.Read_bool(), h.FillColor, h.ReadOnly), out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE:
					// Writing the field directly keeps the Checked setter from sending an UPDATE
					// back to the sender. OnValueChanged fires even when the state is unchanged.
					return WidgetHeader.Update<WidgetToggle>(packet, w => { w.m_Checked = packet.Read_bool(); w.OnValueChanged(); }, out errorMessage);

				default:
					return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}
		}

		public override bool IsModified()
		{
			return m_DefaultChecked != m_Checked;
		}

		public override void ResetToDefault()
		{
			Checked = m_DefaultChecked;
		}

		public Boolean Checked
		{
			get { return m_Checked; }
			set
			{
				if (m_Checked != value)
				{
					m_Checked = value;
					UpdateRemote();
					OnValueChanged();
				}
			}
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
