/*
 * Mirrors a game button that holds no value: pressing it, from code or by a text command, sends
 * the game an UPDATE packet with an empty payload and then raises ValueChanged. A CREATE packet
 * builds the button from the shared header alone, and every other command goes to the base
 * handler, which removes the button on DESTROY and refuses anything else.
 */
using System;
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	/// <summary>
	/// A button: pressing it tells the game.
	/// </summary>
	public class WidgetButton : Widget
	{
		protected WidgetButton(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('b', 'u', 't', 'n');
		}

		public override Boolean AllowPersist
		{
			get { return false; }
		}

		/// <summary>
		/// Presses the button.
		/// </summary>
		public void Activate()
		{
			// The game is sent the packet first, so ValueChanged handlers run only after the send
			// has been tried.
			UpdateRemote();
			OnValueChanged();
		}

		public override void UpdateRemote()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE, GetStaticGUID(), Id);
			packet.Send();
		}

		public override String ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help")
			{
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: none, presses the button";
			}

			// Any arguments other than a leading -help press the button, so extra arguments are
			// ignored rather than refused.
			Activate();
			return "";
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			if (packet.BankCommand != BankRemotePacket.EnumPacketType.CREATE)
			{
				return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}

			return WidgetHeader.Create(packet, h => new WidgetButton(packet.BankPipe, packet.Id, h.Title, h.Memo, h.FillColor, h.ReadOnly), out errorMessage);
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
