/*
 * Keeps the three floats of a remote vector widget in step across the bank pipe, XML and JSON
 * persistence and console commands. The Value setter copies the first three elements, sends an
 * UPDATE and raises OnValueChanged every time. Remote UPDATE packets replace the array directly
 * without echoing. The creation vector is cloned as the default. The lower and upper limits sent
 * at creation restrict only console input.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Globalization;
using ragCore;
using LitJson;

namespace ragWidgets
{
	/// <summary>
	/// A three component vector of the game's.
	/// </summary>
	public class WidgetVector3 : Widget
	{
		/// <summary>
		/// The getter hands out this live array, so writing into its elements changes the vector
		/// without an UPDATE or notification; changes meant to reach the remote side go through the
		/// setter.
		/// </summary>
		private Single[] m_Value;
		private Single[] m_DefaultValue;
		/// <summary>
		/// These are inclusive limits from the CREATE packet, checked only by ProcessCommand.
		/// </summary>
		private Single m_Mini;
		private Single m_Maxi;

		protected WidgetVector3(BankPipe pipe, UInt32 id, String title, String memo, Single[] value, Single mini, Single maxi, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			m_Value = value;
			// The default is a copy, so later writes into the passed array do not move it.
			m_DefaultValue = (Single[])value.Clone();
			m_Mini = mini;
			m_Maxi = maxi;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('v', 'e', 'c', '3');
		}

		public override void Serialize(XmlTextWriter writer, String path)
		{
			if (SerializeStart(writer, ref path))
			{
				// The round-trip "r" format with invariant culture keeps full precision and a dot
				// decimal point. That matters because commas separate the components: 1.5, -2 and
				// 0 give "1.5,-2,0".
				writer.WriteAttributeString("Value", String.Join(",", Array.ConvertAll(m_Value, v => v.ToString("r", CultureInfo.InvariantCulture))));
				writer.WriteEndElement();
			}
		}

		public override void DeSerialize(XmlTextReader reader)
		{
			string[] parts = (reader["Value"] ?? "").Split(',');
			// Anything but exactly three parts, including a missing attribute, keeps the current
			// vector. A part that is not a number makes Single.Parse throw. Limits are not checked
			// here.
			if (parts.Length == 3)
			{
				m_Value = Array.ConvertAll(parts, p => Single.Parse(p, CultureInfo.InvariantCulture));
			}

			DeSerializeShared();
		}

		public override Boolean AllowPersist
		{
			get { return true; }
		}

		public override Boolean SerializeToJSON(JsonData data)
		{
			// Singles are widened to Double for JsonData. DeSerializeFromJSON casts back through
			// Double, so x, y and z must each hold a double.
			data["x"] = (Double)m_Value[0];
			data["y"] = (Double)m_Value[1];
			data["z"] = (Double)m_Value[2];
			return true;
		}

		public override void DeSerializeFromJSON(JsonData data)
		{
			Value = new Single[] { (Single)(Double)data["x"], (Single)(Double)data["y"], (Single)(Double)data["z"] };
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: x y z\n\n\twhere x, y and z are the new floating point values for the vector";
			}

			if (args.Length == 0)
			{
				return String.Format("{0:r} {1:r} {2:r}", m_Value[0], m_Value[1], m_Value[2]);
			}

			if (args.Length != 3)
			{
				return "Incorrect # of arguments: 3 required";
			}

			Single[] value = new Single[3];
			// All three components are parsed and range-checked before Value is assigned, so one
			// bad value leaves the vector unchanged. With limits -10 to 10, "1 2 11" reports 11
			// and sets nothing. NaN compares false with both limits, so it passes the check.
			for (int i = 0; i < 3; i++)
			{
				if (!Single.TryParse(args[i], out value[i]))
				{
					return "value '" + args[i] + "' is not a number";
				}
				if (value[i] < m_Mini || value[i] > m_Maxi)
				{
					return "value '" + value[i] + "' is not with the limits (" + m_Mini + " - " + m_Maxi + ")";
				}
			}

			Value = value;
			return "";
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			for (int i = 0; i < 3; i++)
			{
				packet.Write_float(m_Value[i]);
			}
			packet.Send();
		}

		private static Single[] ReadVector(BankRemotePacket packet)
		{
			// Array initializer elements are evaluated left to right, so the floats are read in x,
			// y, z order.
			return new Single[] { packet.Read_float(), packet.Read_float(), packet.Read_float() };
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					// Arguments are evaluated left to right, so this part of the packet is read as
					// x, y, z, then the lower limit, then the upper limit.
					return WidgetHeader.Create(packet, h => new WidgetVector3(packet.BankPipe, packet.Id, h.Title, h.Memo, ReadVector(packet), packet.Read_float(), packet.Read_float(), h.FillColor, h.ReadOnly), out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE:
					return WidgetHeader.Update<WidgetVector3>(packet, w => { w.m_Value = ReadVector(packet); w.OnValueChanged(); }, out errorMessage);

				default:
					return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}
		}

		public override bool IsModified()
		{
			// Floats are compared exactly, and a NaN component always counts as modified because
			// NaN never equals itself.
			return m_Value[0] != m_DefaultValue[0] || m_Value[1] != m_DefaultValue[1] || m_Value[2] != m_DefaultValue[2];
		}

		public override void ResetToDefault()
		{
			Value = (Single[])m_DefaultValue.Clone();
		}

		/// <summary>
		/// The vector: x, y and z.
		/// </summary>
		public Single[] Value
		{
			get { return m_Value; }
			set
			{
				// Only the first three elements are copied, so a longer array is cut and a shorter
				// one throws IndexOutOfRangeException. The new value is sent and notified even
				// when nothing changed.
				m_Value = new Single[] { value[0], value[1], value[2] };
				UpdateRemote();
				OnValueChanged();
			}
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
