using System;
using ragCore;
using System.Drawing;

namespace ragWidgets
{
	/// <summary>
	/// A UI VCR widget is used the same as a UI group except that it will be
	/// drawn differently.
	/// </summary>
	public class WidgetVCR : Widget
	{
	
		/// <summary>
		/// Constructor for group widget
		/// </summary>
		/// <param name="pipe">The bank pipe.</param>
		/// <param name="id">The id of the widget.</param>
		/// <param name="title">The title of the widget.</param>
		/// <param name="memo">The memo of the widget.</param>
		/// <param name="fillColor">The color of the bucket behind the widget</param>
		/// <param name="readOnly">True if this widget is read only. Set to RO mode if so.</param>
		/// <param name="style">vcr widget style</param>
		/// <param name="enabledButtons">Flags with buttons that are enabled</param>
		public WidgetVCR(BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly, uint style, EnabledButton enabledButtons) :
			base(pipe, id, title, memo, fillColor, readOnly)
		{
			// Neither value is sent to the game. Changes made here only raise OnValueChanged
			// locally.
			m_vcrButtonStyle = style;
			m_enabledButtons = enabledButtons;
		}

		/// <summary>
		/// VCR button style
		/// </summary>
		public uint VCRButtonStyle
		{
			get { return m_vcrButtonStyle; }
			set
			{
				// Raises OnValueChanged only on a real change.
				if (VCRButtonStyle != value) {
					m_vcrButtonStyle = value;
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Flags that specify which buttons are enabled
		/// </summary>
		public enum EnabledButton : int
		{
			/// <summary>
			/// One bit per button, in button order. All is 0x7F (127). Casting a wider u32 to this
			/// enum keeps any extra bits.
			/// </summary>
			RewindOrGoToStart = (1 << 0),
			GoToPreviousOrStepBackward = (1 << 1),
			PlayBackwards = (1 << 2),
			Pause = (1 << 3),
			PlayForwards = (1 << 4),
			GoToNextOrStepForward = (1 << 5),
			FastForwardOrGoToEnd = (1 << 6),
			All = (RewindOrGoToStart | GoToPreviousOrStepBackward | PlayBackwards | Pause | PlayForwards | GoToNextOrStepForward | FastForwardOrGoToEnd)
		};

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanRewindOrGoToStart
		{
			get
			{
				// Set whenever this bit is on, whatever the other bits hold.
				return ((m_enabledButtons & EnabledButton.RewindOrGoToStart) != 0);
			}
			set
			{
				// Only this bit is flipped and other buttons keep their state. The change stays
				// local: no packet is sent.
				if (CanRewindOrGoToStart != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.RewindOrGoToStart;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.RewindOrGoToStart);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanGoToPreviousOrStepBackward
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.GoToPreviousOrStepBackward) != 0);
			}
			set
			{
				if (CanGoToPreviousOrStepBackward != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.GoToPreviousOrStepBackward;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.GoToPreviousOrStepBackward);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanPlayBackwards
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.PlayBackwards) != 0);
			}
			set
			{
				if (CanPlayBackwards != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.PlayBackwards;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.PlayBackwards);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanPause
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.Pause) != 0);
			}
			set
			{
				if (CanPause != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.Pause;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.Pause);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanPlayForwards
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.PlayForwards) != 0);
			}
			set
			{
				if (CanPlayForwards != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.PlayForwards;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.PlayForwards);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanGoToNextOrStepForward
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.GoToNextOrStepForward) != 0);
			}
			set
			{
				if (CanGoToNextOrStepForward != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.GoToNextOrStepForward;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.GoToNextOrStepForward);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether this button can be clicked / This button is enabled
		/// </summary>
		public bool CanFastForwardOrGoToEnd
		{
			get
			{
				return ((m_enabledButtons & EnabledButton.FastForwardOrGoToEnd) != 0);
			}
			set
			{
				if (CanFastForwardOrGoToEnd != value) {
					if (value) {
						m_enabledButtons |= EnabledButton.FastForwardOrGoToEnd;
					}
					else {
						m_enabledButtons &= ~(EnabledButton.FastForwardOrGoToEnd);
					}
					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets whether this widget can be saved / restored.
		/// </summary>
		public override bool AllowPersist
		{
			// There is no value to save. The button flags and style come from the game on create
			// and response.
			get { return false; } // no value
		}

		/// <summary>
		/// Gets the unique identifier for this widget's type.
		/// </summary>
		/// <returns>Unique identifer for this widget type.</returns>
		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		/// <summary>
		/// Sends value updates to the remote game.
		/// </summary>
		public override void UpdateRemote()
		{
			// we have no values to update
		}

		/// <summary>
		/// Sends a command to the remote client and returns the response.
		/// </summary>
		/// <param name="args">Arguments to send to the remote client that represents the command.</param>
		/// <returns>Response from the remote client in the form X=Y.  Null is returned on command failure.</returns>
		public override string ProcessCommand(string[] args)
		{
			if (args.Length > 0 && args[0] == "-help") {
				return "TYPE: " + GetType().ToString() + "\nARGUMENTS: [play|stop|pause|rewind|fastforward|stepforwards|stepbackwards]  the action on the VCR widget\n\n";
			}

			// Exactly one action is required. Unlike the value widgets, zero arguments is not a
			// query.
			if (args.Length != 1) {
				return "Incorrect number of arguments for VCR widget.";
			}

			// Case is ignored. "play" and "playforwards" send the same packet.
			switch (args[0].ToLower())
			{
				case "rewind":
					RewindOrGoToStart();
					break;
				case "stepbackwards":
					GoToPreviousOrStepBackward();
					break;
				case "playbackwards":
					PlayBackwards();
					break;
				case "pause":
					Pause();
					break;
				case "play":
				case "playforwards":
					PlayForwards();
					break;
				case "stepforwards":
					GoToNextOrStepForward();
					break;
				case "fastforward":
					FastForwardOrGoToEnd();
					break;

				default:
					// An unknown action gives null. A sent action gives an empty string.
					return null;
			}

			return "";
		}

		/// <summary>
		/// First rewind button pressed
		/// </summary>
		public void RewindOrGoToStart()
		{
			// Each button sends its own packet type with no payload: USER_2 through USER_8, in the
			// order of EnabledButton. The enabled flags are not checked before sending.
			// RemoteHandler accepts the same seven types back.
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_2, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Second rewind (previous frame) button pressed
		/// </summary>
		public void GoToPreviousOrStepBackward()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_3, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Reverse (backward) button pressed
		/// </summary>
		public void PlayBackwards()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_4, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Pause button pressed
		/// </summary>
		public void Pause()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_5, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// First step forwards (play) button pressed
		/// </summary>
		public void PlayForwards()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_6, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Second step forward (next frame) button pressed
		/// </summary>
		public void GoToNextOrStepForward()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_7, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Last step forwards button pressed
		/// </summary>
		public void FastForwardOrGoToEnd()
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.USER_8, GetWidgetTypeGUID(), Id);
			packet.Send();
		}

		/// <summary>
		/// Adds the remote packet handlers to the list of available packets the bank manager can process and what method to call to
		/// handle the packet.
		/// </summary>
		/// <param name="packetProcessor">The packet processor to add the delegates to.</param>
		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}

		/// <summary>
		/// Gets the unique identifier for this widget's type.
		/// </summary>
		/// <returns>Unique identifer for this widget type.</returns>
		public static int GetStaticGUID()
		{
			return ComputeGUID('a', 'v', 'c', 'r');
		}

		/// <summary>
		/// Handles packets coming from the remote client.
		/// </summary>
		/// <param name="packet">The packet to process that was received.</param>
		/// <param name="errorMessage">The error message if this function returns false.</param>
		/// <returns>True if message was processed successfully or false if something went wrong.</returns>
		public static bool RemoteHandler(BankRemotePacket packet, out string errorMessage)
		{
			// Stays false when the parent or widget id cannot be resolved. errorMessage then holds
			// the reason from RemoteToLocal.
			bool processed = false;

			// special case handling for commands that don't map directly to widget methods.
			switch (packet.BankCommand)
			{
				// create the widget
				case BankRemotePacket.EnumPacketType.CREATE:
				{
					// The fields are read in a fixed order that must match the sender: parent id,
					// title, memo, fill colour text, read-only flag, style, enabled buttons.
					packet.Begin();

					uint parentWidgetId = packet.Read_bkWidget();
					string title = packet.Read_const_char();
					string memo = packet.Read_const_char();
					Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
					bool readOnly = packet.Read_bool();
					uint style = packet.Read_u32();
					uint enabledButtons = packet.Read_u32();

					packet.End();

					Widget parentWidget;
					// If the parent id is unknown, no widget is created or associated.
					if (packet.BankPipe.RemoteToLocal(parentWidgetId, out parentWidget, out errorMessage))
					{
						WidgetVCR widget = new WidgetVCR(packet.BankPipe, packet.Id,
														 title, memo, fillColor, readOnly, style, (EnabledButton)enabledButtons);
						// Associated first, so later packets for this id can find the widget, then
						// attached under its parent.
						packet.BankPipe.Associate(packet.Id, widget);

						parentWidget.AddChild(widget);
						processed = true;
					}
				}
				break;

				// update value / state
				case BankRemotePacket.EnumPacketType.RESPONSE:
				{
					packet.Begin();
					// The game reports the whole set of enabled buttons. It replaces every flag at
					// once rather than one bit.
					uint enabledButtons = packet.Read_u32();
					packet.End();
					WidgetVCR widget;

					if (packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
					{
						// Assigned to the field, not through the Can* setters, so one event is
						// raised for the whole set.
						widget.m_enabledButtons = (EnabledButton)enabledButtons;
						
						widget.OnValueChanged();
						processed = true;
					}		
				}
				break;

				// button events need no further handling
				case BankRemotePacket.EnumPacketType.USER_2:
				// These are the button packets coming back. They are counted as handled and
				// nothing changes.
				case BankRemotePacket.EnumPacketType.USER_3:
				case BankRemotePacket.EnumPacketType.USER_4:
				case BankRemotePacket.EnumPacketType.USER_5:
				case BankRemotePacket.EnumPacketType.USER_6:
				case BankRemotePacket.EnumPacketType.USER_7:
				case BankRemotePacket.EnumPacketType.USER_8:
				{
					processed = true;
					errorMessage = null;
				}
				break;

				default:
				{
					processed = RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
				}
				break;
			}

			return processed;
		}

		#region Variables
		/// <summary>
		/// Style of the vcr buttons
		/// </summary>
		private uint m_vcrButtonStyle = 0;

		/// <summary>
		/// Buttons that are activated
		/// </summary>
		private EnabledButton m_enabledButtons = EnabledButton.All;
		

		#endregion
	}
}
