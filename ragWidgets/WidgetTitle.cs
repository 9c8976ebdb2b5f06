/*
 * Creates read-only title widgets from CREATE packets and passes other packet kinds to the shared
 * base handler. A title keeps its text in m_String as well as in the base title. It is never
 * persisted or serialized and sends nothing from UpdateRemote. AddHandlers registers RemoteHandler
 * under the GUID built from 't','i','t','l'.
 */
using System;
using System.Xml;
using System.Drawing;
using ragCore;
using LitJson;

namespace ragWidgets
{
	public class WidgetTitle : Widget
	{
		protected String m_String;

		/// <summary>
		/// The base constructor receives null for the memo, so a title carries no memo whatever the
		/// packet sent.
		/// </summary>
		protected WidgetTitle(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, null, fillColor, readOnly)
		{
			m_String = title;
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static new int GetStaticGUID()
		{
			return Widget.ComputeGUID('t', 'i', 't', 'l');
		}

		public override void Serialize(XmlTextWriter writer, String path)
		{
			// titles don't serialize
		}
		public override void DeSerialize(XmlTextReader reader)
		{
			// titles don't serialize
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
			Boolean success = false;
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
				{
					packet.Begin();
					UInt32 parent = packet.Read_bkWidget(); // who is my parent?
					String name = packet.Read_const_char();
					String memo = packet.Read_const_char();
					Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
					Boolean readOnly = packet.Read_bool();
					packet.End();

					// Create Widget
					Widget widgetParent;
					// Without a known local parent nothing is created, and false is returned with
					// the lookup's error message.
					if (packet.BankPipe.RemoteToLocal(parent, out widgetParent, out errorMessage))
					{
						WidgetTitle widget = new WidgetTitle(packet.BankPipe, packet.Id, name, memo, fillColor, readOnly);

						// Now that we have the widget, we need to associate it so that we can find it by ID
						packet.BankPipe.Associate(packet.Id, widget);

						// Add the widget
						widgetParent.AddChild(widget);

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

		public new static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}

        /// <summary>
        /// Text shown for the title; subclasses such as WidgetPlaceholder overwrite it after
        /// construction.
        /// </summary>
        public String String { get { return m_String; } }
	}
}
