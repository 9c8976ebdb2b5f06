/*
 * Keeps one text value of a remote widget in step across the bank pipe, XML and JSON persistence,
 * console commands and raw bytes. Local changes go through the String setter. That setter sends an
 * UPDATE packet and raises OnValueChanged only when the text really changes. Incoming UPDATE
 * packets write the field directly. The text given at creation stays as the default that
 * IsModified and ResetToDefault compare against. AddHandlers registers RemoteHandler so the packet
 * processor routes this type's packets to it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using ragCore;
using LitJson;

namespace ragWidgets
{
	/// <summary>
	/// A text box of the game's.
	/// </summary>
	public class WidgetText : Widget
	{
		private String m_String;
		private String m_DefaultString;

		protected WidgetText(BankPipe pipe, UInt32 id, String title, String memo, String value, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			// A null value becomes empty, and the default starts equal to it, so a new widget
			// reports IsModified as false.
			m_String = m_DefaultString = value ?? String.Empty;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('t', 'e', 'x', 't');
		}

		public override void Serialize(XmlTextWriter writer, String path)
		{
			// The element is closed here, so SerializeStart must leave one open whenever it
			// returns true.
			if (SerializeStart(writer, ref path))
			{
				writer.WriteAttributeString("Value", m_String);
				writer.WriteEndElement();
			}
		}

		public override void DeSerialize(XmlTextReader reader)
		{
			// This writes the field directly, not through the String setter, so this line neither
			// sends an UPDATE nor raises OnValueChanged. A missing attribute gives empty text.
			m_String = reader["Value"] ?? String.Empty;

			DeSerializeShared();
		}

		public override Boolean AllowPersist
		{
			get { return true; }
		}

		public override Boolean SerializeToJSON(JsonData data)
		{
			data["value"] = String;
			// The default is written only when it differs. Default "a" and text "b" give value "b"
			// and default "a"; equal ones give the value alone.
			if (this.IsModified())
			{
				data["default"] = m_DefaultString;
			}
			return true;
		}

		public override void DeSerializeFromJSON(JsonData data)
		{
			String = (String)data["value"];
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [text]\n\n\t[text]     the text to set";
			}

			if (args.Length == 0)
			{
				return String;
			}

			// Arguments are joined with single spaces, so hello and world store "hello world". The
			// -help switch counts only as the first argument.
			String = System.String.Join(" ", args);
			return "";
		}

		public override void ReceiveData(byte[] bytes)
		{
			// ASCII decoding turns each byte above 127 into '?'.
			String = Encoding.ASCII.GetString(bytes);
		}

		public override void SendData(Stream stream)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(m_String);
			// A four-byte length in the machine's byte order comes first. ASCII gives one byte per
			// character, so "hi" sends a length of 2, then 0x68 0x69.
			stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
			stream.Write(bytes, 0, bytes.Length);
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			packet.Write_const_char(m_String);
			packet.Send();
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					return WidgetHeader.Create(packet, h => new WidgetText(packet.BankPipe, packet.Id, h.Title, h.Memo, packet.Read_const_char(), h.FillColor, h.ReadOnly), out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE:
					// This sets the field directly rather than through String, so a value from the
					// remote side is not sent straight back. OnValueChanged fires even when the
					// text is unchanged.
					return WidgetHeader.Update<WidgetText>(packet, w => { w.m_String = packet.Read_const_char() ?? System.String.Empty; w.OnValueChanged(); }, out errorMessage);

				default:
					return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}
		}

		public override bool IsModified()
		{
			return m_DefaultString != m_String;
		}

		public override void ResetToDefault()
		{
			String = m_DefaultString;
		}

		public String String
		{
			get { return m_String; }
			set
			{
				value = value ?? System.String.Empty;
				if (m_String != value)
				{
					m_String = value;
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
