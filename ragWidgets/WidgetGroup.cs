using System;
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	/// <summary>
	/// A bank or a group: a widget that holds other widgets.
	/// </summary>
	public class WidgetGroup : Widget
	{
		protected WidgetGroup(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('g', 'r', 'u', 'p');
		}

		public override Boolean AllowPersist
		{
			get { return false; }
		}

		/// <summary>
		/// A group has no value to send to the game.
		/// </summary>
		public override void UpdateRemote()
		{
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			if (packet.BankCommand != BankRemotePacket.EnumPacketType.CREATE)
			{
				return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}

			// A group carries nothing beyond the header.
			return WidgetHeader.Create(packet, h => new WidgetGroup(packet.BankPipe, packet.Id, h.Title, h.Memo, h.FillColor, h.ReadOnly), out errorMessage);
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}

	/// <summary>
	/// What every CREATE packet starts with, and the handling that the widgets' packets share: the parent's id, title, memo, fill colour and read only.
	/// </summary>
	internal struct WidgetHeader
	{
		public UInt32 Parent;
		public String Title;
		public String Memo;
		public Color FillColor;
		public Boolean ReadOnly;

		private static WidgetHeader Read(BankRemotePacket packet)
		{
			// The field order must match the order the game writes. WidgetCombo reads the same
			// five fields itself.
			packet.Begin();
			WidgetHeader header;
			header.Parent = packet.Read_bkWidget();
			header.Title = packet.Read_const_char();
			header.Memo = packet.Read_const_char();
			header.FillColor = Widget.DeserializeColor(packet.Read_const_char());
			header.ReadOnly = packet.Read_bool();
			return header;
		}

		/// <summary>
		/// Handles a CREATE packet: reads the header, has create read the rest of the packet and
		/// build the widget, then makes the widget findable by its id and adds it to its parent.
		/// </summary>
		public static Boolean Create(BankRemotePacket packet, Func<WidgetHeader, Widget> create, out String errorMessage)
		{
			WidgetHeader header = Read(packet);
			// create must read the rest of the packet before End.
			Widget widget = create(header);
			packet.End();

			Widget widgetParent;
			// If the parent's id is unknown, the new widget is left unassociated, and false is
			// returned with the lookup's error.
			if (!packet.BankPipe.RemoteToLocal(header.Parent, out widgetParent, out errorMessage))
			{
				return false;
			}
			// The id is associated with the widget before the widget is added to its parent.
			packet.BankPipe.Associate(packet.Id, widget);
			widgetParent.AddChild(widget);
			return true;
		}

		/// <summary>
		/// Handles a packet for an existing widget: finds the widget of type T and has update read the packet into it.
		/// </summary>
		public static Boolean Update<T>(BankRemotePacket packet, Action<T> update, out String errorMessage) where T : Widget
		{
			packet.Begin();
			T widget;
			// The lookup fails if the id is unknown or does not resolve to a T.
			if (!packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
			{
				return false;
			}
			// End runs only after update has read its fields.
			update(widget);
			packet.End();
			return true;
		}
	}
}
