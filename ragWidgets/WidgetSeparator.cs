/*
 * Creates separator widgets when the remote side sends a CREATE packet, and passes other packet
 * kinds to the shared base handler. A separator holds no value: it is never persisted, sends
 * nothing from UpdateRemote and never matches a search. AddHandlers registers RemoteHandler under
 * the type GUID built from 's','e','p','r'.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	/// <summary>
	/// This is tantamount to an unnamed Title
	/// </summary>
	public class WidgetSeparator : Widget
	{
		protected WidgetSeparator(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
		}

		public override Boolean AllowPersist
		{
			get { return false; }
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public override void UpdateRemote()
		{

		}


		/// <summary>
		/// Returning without touching the list keeps separators out of every search result.
		/// </summary>
		public override void FindWidgetWithMatchingString(Boolean includeGroup, Boolean matchCase, Boolean matchWholeWord, Boolean exactMatch, Boolean checkHelpDesc, String text, ref List<Widget> list, int depthToSearch)
		{
			return;
		}

		public static new int GetStaticGUID()
		{
			return Widget.ComputeGUID('s', 'e', 'p', 'r');
		}

		public static Boolean RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			Boolean success = false;
			switch (packet.BankCommand)
			{
				case BankRemotePacket.EnumPacketType.CREATE:
				{
					// Fields are read in the order the sender writes them: parent id, name, memo,
					// colour string, then the read-only flag.
					packet.Begin();
					UInt32 parent = packet.Read_bkWidget(); // who is my parent?
					String name = packet.Read_const_char();
					String memo = packet.Read_const_char();
					Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
					Boolean readOnly = packet.Read_bool();
					packet.End();

					// Create Widget
					Widget widgetParent;
					// If the parent id is not associated with a local widget, no widget is created
					// and the handler returns false with the lookup's error message.
					if (packet.BankPipe.RemoteToLocal(parent, out widgetParent, out errorMessage))
					{
						WidgetSeparator widget = new WidgetSeparator(packet.BankPipe, packet.Id, name, memo, fillColor, readOnly);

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
	}
}
