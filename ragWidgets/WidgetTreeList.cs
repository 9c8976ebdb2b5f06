/*
 * Keeps a local copy of a tree-list widget whose contents are driven by a remote process.
 * RemoteHandler decodes incoming packets to create the widget, add column headers, nodes and
 * items, remove nodes and items, and update item values and check states, then raises the matching
 * event so a view can follow. Local state lives in insertion-ordered lists plus key-to-object
 * dictionaries, and the private AddNode, RemoveNode, AddItem and RemoveItem helpers keep both in
 * step and link items and child nodes to their parents. The outgoing methods only send packets and
 * leave local state alone; the local copies change only inside RemoveHandler's branches.
 * AddHandlers must be called first so the packet processor routes this widget's GUID to
 * RemoteHandler.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ragCore;

//--------------------------------------------------------------------------------------

namespace ragWidgets
{
    /// <summary>
    /// Widget subclass holding the creation flags, the column headers, and the node and item trees
    /// built from remote packets; it never persists or serializes anything itself.
    /// </summary>
    public class WidgetTreeList : ragCore.Widget
    {
        //--------------------------------------------------------------------------------
        // CheckBox enums
        //--------------------------------------------------------------------------------
        #region Public enums

        public enum CheckBoxStyle : int
        {
            /// <summary>
            /// These numbers travel as raw 32-bit integers and are cast straight to the enum in
            /// RemoteHandler, so each member's value must match the remote side; an out-of-range
            /// number is not rejected and becomes an unnamed enum value.
            /// </summary>
            None = 0,
            TwoState,
            ThreeState,
        }

        /// <summary>
        /// Decoded from the column-added packet by a direct cast, so member order must match the
        /// sender.
        /// </summary>
        public enum CheckBoxAlign : int
        {
            None = 0,
            Left,
            Right,
            Center,
        }

        public enum CheckBoxState : int
        {
            /// <summary>
            /// Sent out by ItemChecked and read back by the check-updated branch, both as a plain
            /// integer, so Unchecked must stay 0 and the order must stay fixed.
            /// </summary>
            Unchecked = 0,
            Indeterminate,
            Checked,
        }

        /// <summary>
        /// Read from the column-added packet by a direct integer cast; the numeric values are the
        /// wire format.
        /// </summary>
        public enum ColumnControlType : int
        {
            None = 0,
            ColumnTemplate,
            InPlaceTemplate,
            TextBox,
            ComboBox,
            DateTimePicker
        }

        public enum DateTimeFormat : int
        {
            /// <summary>
            /// Not read or written anywhere in this class.
            /// </summary>
            Long = 0,
            Short,
            Time,
        }

        public enum EditCondition : int
        {
            /// <summary>
            /// Read from the column-added packet by a direct integer cast.
            /// </summary>
            None = 0,
            SingleClick,
            DoubleClick,
            AlwaysVisible,
        }

        public enum ItemControlType : int
        {
            /// <summary>
            /// Read for both column headers and items by a direct integer cast, so the numbering is
            /// shared by both packet types.
            /// </summary>
            None = 0,
            TextBox,
            ComboBox,
            DateTimePicker,
            NumericUpDown,
            Button,
            ProgressBar,
            Slider,
        }

        #endregion



        //--------------------------------------------------------------------------------

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pipe">Pipe</param>
        /// <param name="id">Unique Id from Rag Framework.</param>
        /// <param name="title">Widget Tree List's Title</param>
        /// <param name="memo">Widget Tree List's Memo</param>
        public WidgetTreeList(ragCore.BankPipe pipe, uint id,
            string title, string memo,
            bool allowDrag, bool allowDrop, bool allowDelete, bool showRootLines,
            Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
            // These flags are set only here and exposed through read-only properties, so they
            // cannot change after creation.
            this.m_allowDrag = allowDrag;
            this.m_allowDrop = allowDrop;
            this.m_allowDelete = allowDelete;
            this.m_showRootLines = showRootLines;
        }

        public override int GetWidgetTypeGUID()
        {
            // Returns the static value so that an instance and the type registration in
            // AddHandlers always agree.
            return GetStaticGUID();
        }

        public static int GetStaticGUID()
        {
            // The same computed value tags every outgoing packet, registers RemoteHandler, and is
            // passed to RemoteHandlerBase, so changing it changes all three at once.
            return ComputeGUID('t', 'l', 's', 't');
        }
        #endregion

        //--------------------------------------------------------------------------------
        #region Serialize - Serializes the data into an xml stream


        public override void Serialize(System.Xml.XmlTextWriter writer, string path)
        {
        }

        #endregion

        //--------------------------------------------------------------------------------
        #region DeSerialize - DeSerializes the data from an xml stream

        public override void DeSerialize(System.Xml.XmlTextReader reader)
        {
        }

        #endregion

        //--------------------------------------------------------------------------------

        #region Public properties
        // allow this widget to be saved/persisted
        public override bool AllowPersist { get { return false; } }
        #endregion

        //--------------------------------------------------------------------------------

        #region Events
        public delegate void ColumnDelegate(object sender, TreeListColumnEventArgs args);
        /// <summary>
        /// All events are raised from RemoteHandler after the local lists and dictionaries are
        /// updated, so a handler already sees the new state.
        /// </summary>
        public event ColumnDelegate ColumnAdded;
        public delegate void NodeDelegate(object sender, TreeListNodeEventArgs args);
        public event NodeDelegate NodeAdded;
        public delegate void ItemDelegate(object sender, TreeListItemEventArgs args);
        public event ItemDelegate ItemAdded;

        public delegate void KeyValueChangedDelegate(object sender, KeyValueEventArgs args);
        /// <summary>
        /// NodeRemoved and ItemRemoved pass the removed key with a null value; ItemValueChanged
        /// passes the new string and CheckStateChanged passes the new CheckBoxState boxed as an
        /// object.
        /// </summary>
        public event KeyValueChangedDelegate NodeRemoved;
        public event KeyValueChangedDelegate ItemRemoved;
        public event KeyValueChangedDelegate ItemValueChanged;
        public event KeyValueChangedDelegate CheckStateChanged;
        #endregion

        //--------------------------------------------------------------------------------
        #region Do commands needed to synchronize with remote index variable
        /// <summary>
        /// Create the proper remote command to update the remote variable to current
        /// local value.
        /// </summary>
        ///  Not Used for this Widget.
        public override void UpdateRemote()
        {
        }
        #endregion

        //--------------------------------------------------------------------------------
        #region Remote I/O
        #region Public Local to Remote Methods

        public void ModifyItem(int key, TreeListItemData.DataType dataType, string newValue)
        {
            // Asks the remote side to change an item's value; the local Val is not touched here
            // and changes only when a TREELIST_ITEM_UPDATED packet arrives.
            TreeListItem item;

            // Nothing is sent for an unknown key or an unchanged string, e.g. Val "1.5" and
            // newValue "1.5"; because the dictionary also maps each check box key to its item, a
            // check box key passes this lookup too.
            if (!m_ItemHashtable.TryGetValue(key, out item) ||
                 item.Val == newValue)
                 return;

            // Packet layout is key, data type as an integer, then the value string; the remote
            // reader must use the same order.
            BankRemotePacket p = new BankRemotePacket(this.Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.TREELIST_ITEM_MODIFIED, GetWidgetTypeGUID(), this.Id);
            p.Write_s32(key);
            p.Write_s32((int)dataType);
            p.Write_const_char(newValue);
            p.Send();
        }

        public void ItemChecked(int checkBoxKey, CheckBoxState checkedState)
        {
            // Requests a check box change; the local CheckedState is updated only by the
            // check-updated packet.
            TreeListItem item;

            // Skips sending when the key is unknown or the state is already the requested one,
            // e.g. requesting Checked on an item already Checked sends nothing.
            if (!m_ItemHashtable.TryGetValue(checkBoxKey, out item) || 
                 item.CheckedState == checkedState)
                return;

            BankRemotePacket p = new BankRemotePacket(this.Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.TREELIST_ITEM_CHECKED, GetWidgetTypeGUID(), this.Id);
            p.Write_s32(checkBoxKey);
            p.Write_s32((int)checkedState);
            p.Send();
        }

        public void ButtonClicked(int key)
        {
            // Unlike DragDropNotification and DeleteNode, this one only sends for a key present in
            // the item dictionary.
            TreeListItem item;

            if (!m_ItemHashtable.TryGetValue(key, out item))
                return;

            BankRemotePacket p = new BankRemotePacket(this.Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.TREELIST_INVOKE, GetWidgetTypeGUID(), this.Id);
            p.Write_s32(key);                                           // Item key
            p.Write_s32(0);                                             // 0 = ButtonClicked, 1 = DragDropNotification, and 2 = DeleteNode
            p.Send();
        }

        public void DragDropNotification(int key)
        {
            // Sends without checking the key against the local dictionaries, so any integer is
            // forwarded.
            BankRemotePacket p = new BankRemotePacket(this.Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.TREELIST_INVOKE, GetWidgetTypeGUID(), this.Id);
            p.Write_s32(key);                                           // Item key
            p.Write_s32(1);                                             // 0 = ButtonClicked, 1 = DragDropNotification, and 2 = DeleteNode
            p.Send();
        }

        public void DeleteNode(int key)
        {
            // Only notifies the remote side; the node stays in the local lists until a
            // TREELIST_NODE_REMOVED packet comes back.
            BankRemotePacket p = new BankRemotePacket(this.Pipe);
            p.Begin(BankRemotePacket.EnumPacketType.TREELIST_INVOKE, GetWidgetTypeGUID(), this.Id);
            p.Write_s32(key);                                           // Item key
            p.Write_s32(2);                                             // 0 = ButtonClicked, 1 = DragDropNotification, and 2 = DeleteNode
            p.Send();
        }

        #endregion Public Local to Remote Methods

        //--------------------------------------------------------------------------------

        #region Public Remote to Local Methods and Handlers

        /// <summary>
        /// Handles the packets sent from the remote side for tree list widgets.
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public static bool RemoteHandler(BankRemotePacket packet, out string errorMessage)
        {
            // Stays false unless a branch runs to completion; when a widget lookup fails,
            // errorMessage comes from RemoteToLocal and false is returned.
            bool status = false;

            if (packet.BankCommand == BankRemotePacket.EnumPacketType.CREATE)
            {
                // The create packet is read in a fixed order: parent id, title, memo, colour
                // string, read-only flag, then drag, drop, delete and root-lines flags; the sender
                // must write them in exactly this order.
                packet.Begin();

                // Read the new TreeList contents from the packet
                uint parentId = packet.Read_bkWidget();
                string titleString = packet.Read_const_char();
                string memoString = packet.Read_const_char();
                Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                bool dragItem = packet.Read_bool();
                bool dropItem = packet.Read_bool();
                bool deleteKey = packet.Read_bool();
                bool showRootLines = packet.Read_bool();

                // The packet is closed before the parent lookup, so a failed lookup below returns
                // without leaving it open.
                packet.End();

                // Create the new Headerless TreeList in rag within the parent widget
                Widget parentWidget = null;
                // The parent must already be registered locally; if not, the tree list is not
                // created and false is returned.
                if (!packet.BankPipe.RemoteToLocal(parentId, out parentWidget, out errorMessage))
                    return (status);

                // The constructor takes the four behaviour flags before the colour and read-only
                // flag, the reverse of the order they were read in.
                WidgetTreeList newTreeList = new WidgetTreeList(packet.BankPipe, packet.Id, titleString, memoString, dragItem, dropItem, deleteKey, showRootLines, fillColor, readOnly);
                // Registering the id is what lets the later packets in this handler find the
                // widget through RemoteToLocal<WidgetTreeList>(packet.Id), so it must happen
                // before any of them arrive.
                packet.BankPipe.Associate(packet.Id, newTreeList);
                parentWidget.AddChild(newTreeList);

                status = true;
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_COLUMN_ADDED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    // Column headers have no key and are only appended in arrival order, so a
                    // repeated packet produces a second identical column.
                    TreeListColumnHeader item = new TreeListColumnHeader();

                    item.Name = packet.Read_const_char();
                    item.ColumnControlType = (ColumnControlType)packet.Read_s32();
                    item.EditCondition = (EditCondition)packet.Read_s32();
                    item.CheckStyle = (CheckBoxStyle)packet.Read_s32();
                    item.CheckAlign = (CheckBoxAlign)packet.Read_s32(); 
                    item.ItemControlType = (ItemControlType)packet.Read_s32();

                    tl.m_ColHeaders.Add(item);

                    if (tl.ColumnAdded != null)
                    {
                        tl.ColumnAdded(tl, new TreeListColumnEventArgs(item));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_NODE_ADDED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    // A ParentKey of -1 marks a root node, the sentinel AddNode tests for.
                    TreeListNode item = new TreeListNode();

                    item.Name = packet.Read_const_char();
                    item.Key = packet.Read_s32();
                    item.Type = (TreeListNodeData.DataType)packet.Read_s32();
                    item.ParentKey = packet.Read_s32();
                    item.Expand = packet.Read_bool();

                    // AddNode replaces any node with the same key and links to the parent only if
                    // the parent was added earlier; a parent arriving later is not linked back.
                    tl.AddNode(item);

                    if (tl.NodeAdded != null)
                    {
                        tl.NodeAdded(tl, new TreeListNodeEventArgs(item));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_ADDED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    // Item fields are read in this exact order, followed by the combo box count
                    // and strings, which must match the sender's layout.
                    TreeListItem item = new TreeListItem();

                    item.Key = packet.Read_s32();
                    item.Val = packet.Read_const_char();
                    item.NodeKey = packet.Read_s32();
                    item.Type = (TreeListItemData.DataType)packet.Read_s32();
                    item.UpdateParent = packet.Read_bool();
                    item.ReadOnly = packet.Read_bool();
                    item.CheckBoxKey = packet.Read_s32();
                    item.CheckedState = (CheckBoxState)packet.Read_s32();
                    item.ItemControlType = (ItemControlType)packet.Read_s32();

                    // Flag values that contain a quote character
                    item.HasQuotes = item.Val.IndexOf("\"") > -1;

                    // A count of zero or less leaves ComboBoxItems null, its default; e.g. a count
                    // of 3 reads three more strings in order.
                    int numitems = packet.Read_s32();
                    if (numitems > 0)
                    {
                        item.ComboBoxItems = new string[numitems];
                        for (int j = 0; j < numitems; j++)
                        {
                            item.ComboBoxItems[j] = packet.Read_const_char();
                        }
                    }

                    // AddItem replaces an item with the same key and attaches it to its node when
                    // NodeKey names a known node.
                    tl.AddItem(item);

                    if (tl.ItemAdded != null)
                    {
                        tl.ItemAdded(tl, new TreeListItemEventArgs(item));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_NODE_REMOVED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    int nodeKey = packet.Read_s32();

                    // Removal cascades to the node's items and all descendant nodes, but
                    // NodeRemoved is raised once, with only this key.
                    tl.RemoveNode(nodeKey);

                    if (tl.NodeRemoved != null)
                    {
                        tl.NodeRemoved(tl, new KeyValueEventArgs(nodeKey, null));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_REMOVED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    int itemKey = packet.Read_s32();

                    // Removes the item from its node, the item list and both of its dictionary
                    // keys; an unknown key is ignored but ItemRemoved is still raised.
                    tl.RemoveItem(itemKey);

                    if (tl.ItemRemoved != null)
                    {
                        tl.ItemRemoved(tl, new KeyValueEventArgs(itemKey, null));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_UPDATED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    // Key then new value string; the event below fires even when the key is not in
                    // the dictionary.
                    int key = packet.Read_s32();
                    string updateString = packet.Read_const_char();

                    TreeListItem item;

                    // Update the item's value string
                    if (tl.m_ItemHashtable.TryGetValue(key, out item))
                    {
                        // The item is updated in place, so every list and node that holds it sees
                        // the new value.
                        item.Val = updateString;
                    }

                    // Raise the item changed event handler
                    if (tl.ItemValueChanged != null)
                    {
                        tl.ItemValueChanged(tl, new KeyValueEventArgs(key, updateString));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_CHECK_UPDATED)
            {
                packet.Begin();

                WidgetTreeList tl;
                if (packet.BankPipe.RemoteToLocal<WidgetTreeList>(packet.Id, out tl, out errorMessage))
                {
                    int key = packet.Read_s32();
                    // The state integer is cast directly, so its numbering must match
                    // CheckBoxState.
                    CheckBoxState state = (CheckBoxState)packet.Read_s32();

                    TreeListItem item;

                    // Update the item's checked state
                    if (tl.m_ItemHashtable.TryGetValue(key, out item))
                    {
                        item.CheckedState = state;
                    }

                    // Raise the check box state changed event handler
                    if (tl.CheckStateChanged != null)
                    {
                        // The state is boxed into NewValue, so handlers must unbox it as
                        // CheckBoxState.
                        tl.CheckStateChanged(tl, new KeyValueEventArgs(key, state));
                    }

                    packet.End();

                    status = true;
                }
            }
            else if (packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_MODIFIED ||
                     packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_ITEM_CHECKED ||
                     packet.BankCommand == BankRemotePacket.EnumPacketType.TREELIST_INVOKE)
            {
                // packets that we send only: not serviced here
                status = true;
                // These are the packet types this widget sends; one arriving here is accepted with
                // no error and no action, rather than reaching the base handler.
                errorMessage = null;
            }
            else
            {
                // Every other command, including ones shared by all widgets, goes to the base
                // handling keyed by this widget's GUID.
                status = WidgetTreeList.RemoteHandlerBase(packet, GetStaticGUID(), out errorMessage);
            }


            return (status);
        }

        /// <summary>
        /// This is called before the local process gets a callback for ANY widget in the rag system.
        /// This guarantees that this local widget recieves a callback of the correct type.
        /// </summary>
        /// <param name="packetProcessor"></param>
        public static void AddHandlers(ragCore.BankRemotePacketProcessor packetProcessor)
        {
            // Must run before any tree-list packet arrives, or the processor has no handler for
            // this GUID.
            packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
        }

        #endregion Public Remote to Local Methods and Handlers

        #endregion Remote I/O

        //--------------------------------------------------------------------------------
        #region private members

        // Allow dragging/dropping TreeList items
        private bool m_allowDrag = false;
        /// <summary>
        /// Set only by the constructor from the create packet.
        /// </summary>
        private bool m_allowDrop = false;

        // Allow items be deleted
        private bool m_allowDelete = false;

        // true to show the root (+ or -) lines
        private bool m_showRootLines = true;

        // Local lists of TreeList controls
        private List<TreeListColumnHeader> m_ColHeaders = new List<TreeListColumnHeader>();
        /// <summary>
        /// The lists keep arrival order for display while the dictionaries below give lookup by
        /// key; both must change together, which the four private helpers do.
        /// </summary>
        private List<TreeListNode> m_NodeList = new List<TreeListNode>();
        private List<TreeListItem> m_ItemList = new List<TreeListItem>();

        // Hashtables that map keys to the local list items
        private Dictionary<int, TreeListNode> m_NodeHashtable = new Dictionary<int, TreeListNode>();
        /// <summary>
        /// Each item can have two entries here, one for Key and one for CheckBoxKey; because
        /// Dictionary.Add throws on a duplicate key, an item's check box key must differ from its
        /// own key and from every other key in use.
        /// </summary>
        private Dictionary<int, TreeListItem> m_ItemHashtable = new Dictionary<int, TreeListItem>();
        #endregion

        //--------------------------------------------------------------------------------
        #region local TreeList functions
        private void AddNode(TreeListNode node)
        {
            // First remove any existing node with the same key
            TreeListNode existingNode;
            // Replacing a node goes through RemoveNode, which also removes its sub-items and child
            // nodes, so resending a node drops everything under it until those are sent again.
            if (m_NodeHashtable.TryGetValue(node.Key, out existingNode))
            {
                RemoveNode(node.Key);
            }

            // Add our node to its parent if it has one
            TreeListNode parentNode;
            // A node whose parent is -1 or not yet known is kept only in the flat list and
            // dictionary, with no parent link.
            if (node.ParentKey != -1 && m_NodeHashtable.TryGetValue(node.ParentKey, out parentNode))
            {
                parentNode.Nodes.Add(node);
            }

            // Always add the new node item to our node list
            m_NodeList.Add(node);
            // The key was freed above if it existed, so Add cannot throw for a repeated node key.
            m_NodeHashtable.Add(node.Key, node);
        }

        private void RemoveNode(int nodeKey)
        {
            TreeListNode node;
            // An unknown key is ignored, which also makes repeated removal harmless.
            if (!m_NodeHashtable.TryGetValue(nodeKey, out node))
                return;

            // Remove our node from its parent if it has one
            TreeListNode parentNode;
            // The parent link is removed first so the parent's Nodes list no longer holds this
            // node.
            if (node.ParentKey != -1 && m_NodeHashtable.TryGetValue(node.ParentKey, out parentNode))
            {
                parentNode.Nodes.Remove(node);
            }

            // Remove this nodes sub-items (checkbox and value) from the tree
            while (node.SubItems.Count > 0)
            {
                TreeListItem nodeItem = node.SubItems[0];
                RemoveItem(nodeItem.Key);
            }

            // Remove any of this nodes child nodes (but not the sub-items)
            while (node.Nodes.Count > 0)
            {
                TreeListNode childNode = node.Nodes[0];
                RemoveNode(childNode.Key);
            }

            // Remove our node from the node list
            m_NodeList.Remove(node);
            // Dictionary removal comes last because the loops above rely on this node still being
            // found by key.
            m_NodeHashtable.Remove(nodeKey);
        }

        private void AddItem(TreeListItem item)
        {
            // First remove any existing node with the same key
            TreeListItem existingItem;
            // Only the item key is checked for a duplicate; a new check box key that is already
            // present makes the Add below throw.
            if (m_ItemHashtable.TryGetValue(item.Key, out existingItem))
            {
                RemoveItem(item.Key);
            }

            // Add our item to its parent node if it has one
            TreeListNode nodeItem;
            // An item whose node key is -1 or unknown stays only in the flat list and dictionary.
            if (item.NodeKey != -1 && m_NodeHashtable.TryGetValue(item.NodeKey, out nodeItem))
            {
                nodeItem.SubItems.Add(item);
            }

            // Always add the new item to our list and add its check box item to the
            // hashtable so it can be looked up later by keyName
            m_ItemList.Add(item);
            m_ItemHashtable.Add(item.Key, item);

            // -1 means the item has no check box, the same test NoCheckBox uses.
            if (item.CheckBoxKey != -1)
            {
                m_ItemHashtable.Add(item.CheckBoxKey, item);
            }

        }

        private void RemoveItem(int itemKey)
        {
            TreeListItem item;
            // The lookup accepts either an item key or a check box key, since both map to the
            // item.
            if (!m_ItemHashtable.TryGetValue(itemKey, out item))
                return;

            // First remove the item from its parent if it has one
            TreeListNode parentNode;
            // Detaching from the node's SubItems is what lets the loop in RemoveNode progress.
            if (item.NodeKey != -1 && m_NodeHashtable.TryGetValue(item.NodeKey, out parentNode))
            {
                parentNode.SubItems.Remove(item);
            }

            // Remove the item from our item list and hashtable
            m_ItemList.Remove(item);
            m_ItemHashtable.Remove(itemKey);

            // Frees the second dictionary entry so the check box key can be reused by a later
            // item.
            if (item.CheckBoxKey != -1)
            {
                m_ItemHashtable.Remove(item.CheckBoxKey);
            }
        }

        #endregion

        //--------------------------------------------------------------------------------

        #region TreeList Public access to private members

        public bool AllowDrag { get { return m_allowDrag; } }
        /// <summary>
        /// Read-only views of the creation flags; there are no setters.
        /// </summary>
        public bool AllowDrop { get { return m_allowDrop; } }
        public bool AllowDelete { get { return m_allowDelete; } }
        public bool ShowRootLines { get { return m_showRootLines; } }

        // ColHeaders property
        public List<TreeListColumnHeader> ColHeaders
        {
            // Returns the internal list itself, so a caller who edits it changes the widget's own
            // column list.
            get { return m_ColHeaders; }
        }

        // NodeList property
        public List<TreeListNode> NodeList
        {
            // The live internal list; adding or removing through it bypasses the dictionaries and
            // parent links.
            get { return m_NodeList; }
        }

        // ItemList property
        public List<TreeListItem> ItemList
        {
            // The live internal list; edits through it leave the item dictionary and node SubItems
            // out of step.
            get { return m_ItemList; }
        }
        #endregion
    }

    #region Container for a tree list column header
    /// <summary>
    /// Plain holder filled from one column-added packet; every field is public and set directly by
    /// RemoteHandler.
    /// </summary>
    public class TreeListColumnHeader
    {
        public string Name;
        public WidgetTreeList.ColumnControlType ColumnControlType;
        public WidgetTreeList.EditCondition EditCondition;
        public WidgetTreeList.CheckBoxStyle CheckStyle;
        public WidgetTreeList.CheckBoxAlign CheckAlign;
        public WidgetTreeList.ItemControlType ItemControlType;

        public TreeListColumnHeader()
        {
        }
    }
    #endregion

    //--------------------------------------------------------------------------------

    #region Container for a tree list node
    public class TreeListNode
    {
        /// <summary>
        /// Key and Type are not fields here but forward to NodeData, which the constructor creates
        /// so those properties never see null.
        /// </summary>
        public string Name;
        public int ParentKey;
        public bool Expand;
        public TreeListNodeData NodeData;

        public int Key
        {
            get { return NodeData.Key; }
            set { NodeData.Key = value; }
        }

        public TreeListNodeData.DataType Type
        {
            get { return NodeData.Type; }
            set { NodeData.Type = value; }
        }

        /// <summary>
        /// Filled and emptied only by WidgetTreeList's node and item helpers; Nodes holds child
        /// nodes and SubItems holds the items attached to this node.
        /// </summary>
        public List<TreeListNode> Nodes = new List<TreeListNode>();
        public List<TreeListItem> SubItems = new List<TreeListItem>();

        public TreeListNode()
        {
            // A fresh node therefore starts with Key -1 and InvalidType until RemoteHandler sets
            // them.
            NodeData = new TreeListNodeData();
        }
    }
    #endregion

    //--------------------------------------------------------------------------------

    #region Container for a tree list item
    public class TreeListItem 
    {
        /// <summary>
        /// Key, Type, UpdateParent, CheckBoxKey, ComboBoxItems and HasQuotes forward to ItemData,
        /// while these fields live on the item itself.
        /// </summary>
        public string Val;
        public int NodeKey;
        public bool ReadOnly;
        public WidgetTreeList.CheckBoxState CheckedState;
        public WidgetTreeList.ItemControlType ItemControlType;
        public TreeListItemData ItemData;

        /// <summary>
        /// key name is a unique identifier that we can use to identify
        /// our remote widget. It is useful in this case because, we use this
        /// key name in a dictionary/hash table later to lookup which widget
        /// should be updated with a remote call. (which widget - which key name).
        /// </summary>
        public int Key
        {
            get { return ItemData.Key; }
            set { ItemData.Key = value; }
        }

        public TreeListItemData.DataType Type
        {
            get { return ItemData.Type; }
            set { ItemData.Type = value; }
        }

        public bool UpdateParent
        {
            get { return ItemData.UpdateParentSubItemsAfterEdit; }
            set { ItemData.UpdateParentSubItemsAfterEdit = value; }
        }

        public bool NoCheckBox
        {
            // True for the -1 sentinel, which AddItem and RemoveItem use to skip the check box
            // dictionary entry.
            get { return ItemData.CheckBoxKey == -1; }
        }

        public int CheckBoxKey
        {
            get { return ItemData.CheckBoxKey; }
            set { ItemData.CheckBoxKey = value; }
        }

        public string[] ComboBoxItems
        {
            get { return ItemData.ComboBoxItems; }
            set { ItemData.ComboBoxItems = value; }
        }

        public bool HasQuotes
        {
            // Set by RemoteHandler when the received value contains a double quote character.
            get { return ItemData.HasQuotes; }
            set { ItemData.HasQuotes = value; }
        }

        public TreeListItem()
        {
            // Creating ItemData here is what makes the forwarding properties usable, and gives Key
            // and CheckBoxKey -1 by default.
            ItemData = new TreeListItemData();
        }
    }
    #endregion

    //--------------------------------------------------------------------------------
    // Container for TreeList Node Data

    #region TreeList Node Data

    /// <summary>
    /// This contains the node information that the rag side (windows form) keeps track of.
    /// Other data referenced by NodeData is located on the local game side.
    /// </summary>
    [Serializable()]
    public class TreeListNodeData
    {
        #region Allowable DataTypes

        /// <summary>
        /// Read by a direct integer cast from the node-added packet, so member values must match
        /// the sender.
        /// </summary>
        public enum DataType
        {
            InvalidType = 0,        // we can use this as error checking
            Native,                 // native data types
            Struct,                 // staircase, etc...
            Vector,                 // built-in vector types (pointer to vector funcs).
            Thread,                 // thread list
        }
        #endregion

        public int Key;				            // Typically a pointer to the actual data structure
        public DataType Type;                   // DataType allows us to catch

        /// <summary>
        /// -1 is the same no-key sentinel the widget's helpers test for.
        /// </summary>
        public TreeListNodeData()
        {
            Key = -1;
            Type = DataType.InvalidType;
        }

        /// <summary>
        /// Stores both values exactly as given, without checking them.
        /// </summary>
        public TreeListNodeData(int key, DataType type)
        {
            Key = key;
            Type = type;
        }

    }
    #endregion

    #region TreeList Item Data

	/// <summary>
	/// Holds an item's key data; TreeListItem exposes most of these members through properties.
	/// </summary>
	public class TreeListItemData
    {
        /// <summary>
        /// Read by a direct integer cast from the item-added packet and written back as an integer
        /// by ModifyItem.
        /// </summary>
        public enum DataType
        {
            InvalidType = 0,	// we can use this as error checking
            Float,
            Int,
            String,
            Bool,
            Vector
        }

        public int Key;				        // Typically a pointer to the "value" data structure
                                            // Passed back to us in AddItem eg. &value
        public int CheckBoxKey;             // Typically a pointer to the "checkbox" data structure
        public DataType Type;               // DataType allows us to catch
        public bool UpdateParentSubItemsAfterEdit; // Update parent node with new value
        public bool HasQuotes;              // Only applies to string types: value has a char delimiter
        /// <summary>
        /// Stays null unless the item packet carried a positive combo box count.
        /// </summary>
        public string[] ComboBoxItems = null;
        public string PreviousValue = null;

        /// <summary>
        /// Starts with both keys at -1, so a new item has no check box until one is assigned.
        /// </summary>
        public TreeListItemData()
        {
            Key = -1;
            CheckBoxKey = -1;
            Type = DataType.InvalidType;
            UpdateParentSubItemsAfterEdit = false;
            HasQuotes = false;
        }

        /// <summary>
        /// Leaves ComboBoxItems and PreviousValue at null.
        /// </summary>
        public TreeListItemData(int key, int checkBoxKey, DataType type, bool updateParent, bool hasQuotes)
        {
            Key = key;
            CheckBoxKey = checkBoxKey;
            Type = type;
            UpdateParentSubItemsAfterEdit = updateParent;
            HasQuotes = hasQuotes;
        }
    }
    #endregion

    //--------------------------------------------------------------------------------

    #region TreeList EventArgs
    public class TreeListColumnEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the header just added, the same instance stored in ColHeaders.
        /// </summary>
        public TreeListColumnHeader Item;

        public TreeListColumnEventArgs(TreeListColumnHeader item)
        {
            Item = item;
        }
    }

    public class TreeListNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the node instance stored in the widget's lists, so changes to it are seen there
        /// too.
        /// </summary>
        public TreeListNode Item;

        public TreeListNodeEventArgs(TreeListNode item)
        {
            Item = item;
        }
    }

    public class TreeListItemEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the item instance held by the widget's lists and dictionary.
        /// </summary>
        public TreeListItem Item;

        public TreeListItemEventArgs(TreeListItem item)
        {
            Item = item;
        }
    }

    public class KeyValueEventArgs : EventArgs
    {
        /// <summary>
        /// Item is the integer key of a node or item, not an object; NewValue is null for removals,
        /// a string for value updates and a CheckBoxState for check updates.
        /// </summary>
        public int Item;
        public object NewValue;

        public KeyValueEventArgs(int item, object newValue)
        {
            Item = item;
            NewValue = newValue;
        }
    }
    #endregion
}
