//
// File: BankRemotePacket.cs
// Description: A packet for a widget of a bank.
//

using System;

namespace ragCore
{
    /// <summary>
    /// A packet for a widget, sent over a <see cref="BankPipe"/>.
    /// </summary>
    public class BankRemotePacket : RemotePacket
    {
        #region Public Types
        /// <summary>
        /// What a bank packet does. Names that mean the same thing share one value.
        /// </summary>
        public enum EnumPacketType
        {
            /// <summary>The game created a widget.</summary>
            CREATE = 0,
            /// <summary>
            /// The names sharing value 0 are aliases. A switch can list only one of them per value,
            /// and printing the value may show any of the three names. The numbers travel as ints,
            /// so changing one breaks the game's side.
            /// </summary>
            CREATE_WIDGET = CREATE,
            BK_PACKET_CREATE_WIDGET = CREATE,
            /// <summary>The game destroyed a widget.</summary>
            DESTROY = 1,
            /// <summary>A widget's value, either way.</summary>
            UPDATE = 2,
            BK_PACKET_SEND_WIDGET_CONTENTS = UPDATE,
            /// <summary>A widget's data: limits, a matrix, a data widget's bytes.</summary>
            UPDATE_DATA = 3,
            /// <summary>A widget's step.</summary>
            UPDATE_STEP = 4,
            /// <summary>A whole widget again: title, memo and value.</summary>
            BK_PACKET_SEND_WIDGET_UPDATE = 5,
            /// <summary>One item string of a combo.</summary>
            BK_PACKET_COMBO_SEND_STRING = 6,
            /// <summary>First of the requests a widget only sends.</summary>
            GET_DATA = 7,
            UI_LISTBOX = 8,
            /// <summary>Last of the requests a widget only sends.</summary>
            UI_LISTSELECT = 9,
            /// <summary>The game's answer to a widget.</summary>
            RESPONSE = 10,
            USER_2 = 11,
            USER_3 = 12,
            USER_4 = 13,
            USER_5 = 14,
            USER_6 = 15,
            USER_7 = 16,
            USER_8 = 17,
            TREELIST_COLUMN_ADDED = 18,
            TREELIST_NODE_ADDED = 19,
            TREELIST_ITEM_ADDED = 20,
            TREELIST_NODE_REMOVED = 21,
            TREELIST_ITEM_REMOVED = 22,
            TREELIST_ITEM_UPDATED = 23,
            TREELIST_ITEM_CHECK_UPDATED = 24,
            TREELIST_ITEM_MODIFIED = 25,
            TREELIST_ITEM_CHECKED = 26,
            TREELIST_INVOKE = 27,
            /// <summary>A round trip to the game: it answers with the same packet.</summary>
            SYNC = 28,
        }
        #endregion // Public Types

        #region Properties
        /// <summary>
        /// The bank pipe this packet belongs to.
        /// </summary>
        public BankPipe BankPipe { get; private set; }

        /// <summary>
        /// The packet's command.
        /// </summary>
        public EnumPacketType BankCommand
        {
            // A command number the enum doesn't name still casts and prints as the bare number.
            get { return (EnumPacketType)Command; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A null pipe is allowed. The packet then has no pipe, and Send returns false.
        /// </summary>
        public BankRemotePacket(BankPipe pipe)
            : base(pipe == null ? null : pipe.Pipe)
        {
            BankPipe = pipe;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Starts a new packet to send.
        /// </summary>
        public void Begin(EnumPacketType command, int guid, uint id)
        {
            Begin((int)command, guid, id);
        }

        /// <summary>
        /// Sends the packet over the bank pipe's current pipe.
        /// </summary>
        public override bool Send()
        {
            // The pipe is taken at send time, not at construction, so a packet built earlier goes
            // over whatever pipe the bank pipe holds now.
            if (BankPipe != null)
                Pipe = BankPipe.Pipe;
            return base.Send();
        }

        /// <summary>
        /// Reads a widget id.
        /// </summary>
        public uint Read_bkWidget()
        {
            // A widget id is four bytes on the wire.
            return Read_u32();
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// Hands each received bank packet to the handler of its widget type.
    /// </summary>
    public class BankRemotePacketProcessor
    {
        /// <summary>
        /// Handles a packet; false with a message when it could not.
        /// </summary>
        public delegate bool HandlerDel(BankRemotePacket packet, out string errorMessage);

        /// <summary>
        /// Keyed by widget type guid, so each type has one handler.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, HandlerDel> _handlers = new System.Collections.Generic.Dictionary<int, HandlerDel>();

        /// <summary>
        /// Registers the handler of a widget type.
        /// </summary>
        public void AddType(int guid, HandlerDel handler)
        {
            // The indexer replaces an earlier handler for the same guid. Add would throw instead.
            _handlers[guid] = handler;
        }

        /// <summary>
        /// Dispatches a packet to its type's handler.
        /// </summary>
        public bool Process(BankRemotePacket packet, out string errorMessage)
        {
            HandlerDel handler;
            // For an unknown type the payload is left unread, and the caller gets false with the
            // message.
            if (!_handlers.TryGetValue(packet.Guid, out handler))
            {
                // {0:X8} prints the guid as eight hex digits.
                errorMessage = String.Format("No handler for widget type {0:X8} (packet {1} for widget {2}).", packet.Guid, packet.BankCommand, packet.Id);
                return false;
            }
            return handler(packet, out errorMessage);
        }
    }
}
