/*
 * Mirrors a block of the game's bytes, carried in packets as a signed 32-bit count and then that
 * many bytes. SetValue replaces the block and sends it in an UPDATE. UPDATE packets from the game
 * replace the block without sending it back. CREATE reads the block after the shared header, and
 * other commands go to the base handler.
 */
using System;
using System.IO;
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	/// <summary>
	/// A block of bytes of the game's.
	/// </summary>
	public class WidgetData : Widget
	{
		private Byte[] m_Data;

		protected WidgetData(BankPipe pipe, UInt32 id, String title, String memo, Byte[] data, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			m_Data = data;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('d', 'a', 't', 'a');
		}

		public override Boolean AllowPersist
		{
			get { return false; }
		}

		/// <summary>
		/// The widget's bytes.
		/// </summary>
		public Byte[] Data
		{
			// The stored array itself is returned, not a copy.
			get { return m_Data; }
		}

		/// <summary>
		/// Sets the widget's bytes to the rest of the stream and sends them to the game.
		/// </summary>
		public void SetValue(Stream stream)
		{
			// Only bytes from the stream's current position to its end are taken, so an exhausted
			// stream gives an empty block.
			MemoryStream bytes = new MemoryStream();
			stream.CopyTo(bytes);
			m_Data = bytes.ToArray();
			UpdateRemote();
			OnValueChanged();
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			WriteData(packet, m_Data);
			packet.Send();
		}

		private static void WriteData(BankRemotePacket packet, Byte[] data)
		{
			// Example: a 3-byte block becomes a 7-byte payload, the count 3 as four bytes and then
			// the three bytes; ReadData reads them back in the same order.
			packet.Write_s32(data.Length);
			packet.WriteBytes(data);
		}

		private static Byte[] ReadData(BankRemotePacket packet)
		{
			return packet.ReadBytes(packet.Read_s32());
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
					return WidgetHeader.Create(packet, h => new WidgetData(packet.BankPipe, packet.Id, h.Title, h.Memo, ReadData(packet), h.FillColor, h.ReadOnly), out errorMessage);

				case BankRemotePacket.EnumPacketType.UPDATE:
					// Sets the field directly instead of calling UpdateRemote, so the block
					// received is not echoed back to the game.
					return WidgetHeader.Update<WidgetData>(packet, w => { w.m_Data = ReadData(packet); w.OnValueChanged(); }, out errorMessage);

				default:
					return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
