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

		public override void UpdateRemote()
		{
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			if (packet.BankCommand != BankRemotePacket.EnumPacketType.CREATE)
			{
				return RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
			}

			Widget widgetParent;
			WidgetHeader header = WidgetHeader.Read(packet);
			packet.End();
			if (!packet.BankPipe.RemoteToLocal(header.Parent, out widgetParent, out errorMessage))
			{
				return false;
			}
			header.Add(packet, widgetParent, new WidgetGroup(packet.BankPipe, packet.Id, header.Title, header.Memo, header.FillColor, header.ReadOnly));
			return true;
		}

		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}

	/// <summary>
	/// What every CREATE packet starts with: the parent's id, title, memo, fill colour and read only.
	/// </summary>
	internal struct WidgetHeader
	{
		public UInt32 Parent;
		public String Title;
		public String Memo;
		public Color FillColor;
		public Boolean ReadOnly;

		public static WidgetHeader Read(BankRemotePacket packet)
		{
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
		/// Makes the new widget findable by its id and adds it to its parent.
		/// </summary>
		public void Add(BankRemotePacket packet, Widget parent, Widget widget)
		{
			packet.BankPipe.Associate(packet.Id, widget);
			parent.AddChild(widget);
		}
	}
}
