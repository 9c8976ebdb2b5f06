//
// File: BankPipe.cs
// Description: The pipe of a bank, and the widgets it knows by id.
//

using System;
using System.Collections.Generic;
using System.Drawing;

namespace ragCore
{
    /// <summary>
    /// Maps the game's widget ids to the local widgets, and carries their packets.
    /// Id 0 is the root that banks are created under.
    /// </summary>
    public class BankPipe
    {
        #region Variables
        /// <summary>
        /// Every access to _widgets takes its lock.
        /// </summary>
        private readonly Dictionary<uint, Widget> _widgets = new Dictionary<uint, Widget>();
        private readonly RootWidget _root;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// The pipe packets go over; null when there is no connection.
        /// </summary>
        public INamedPipe Pipe { get; set; }

        /// <summary>
        /// The root widget (id 0).
        /// </summary>
        public Widget Root
        {
            get { return _root; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A bank pipe with no connection.
        /// </summary>
        public BankPipe()
            : this(null)
        {
        }

        public BankPipe(INamedPipe pipe)
        {
            Pipe = pipe;
            _root = new RootWidget(this);
            // Id 0 always maps to the root, from construction on and again after Clear.
            _widgets[0] = _root;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Makes the widget findable by its id.
        /// </summary>
        public void Associate(uint id, Widget widget)
        {
            lock (_widgets)
            {
                // An id already in use is overwritten by the new widget without error.
                _widgets[id] = widget;
            }
        }

        /// <summary>
        /// Forgets the widget of an id.
        /// </summary>
        public void Unassociate(uint id)
        {
            lock (_widgets)
            {
                // Removing an unknown id does nothing.
                _widgets.Remove(id);
            }
        }

        /// <summary>
        /// Forgets every widget but the root, and empties the root.
        /// </summary>
        public void Clear()
        {
            lock (_widgets)
            {
                // The same root object is put back, so references to Root stay valid. Only its
                // children are removed.
                _widgets.Clear();
                _widgets[0] = _root;
                _root.Children.Clear();
            }
        }

        /// <summary>
        /// Finds the local widget of a remote id.
        /// </summary>
        public bool RemoteToLocal(uint id, out Widget widget, out string errorMessage)
        {
            return RemoteToLocal<Widget>(id, out widget, out errorMessage);
        }

        /// <summary>
        /// Finds the local widget of a remote id, of type T.
        /// </summary>
        public bool RemoteToLocal<T>(uint id, out T widget, out string errorMessage) where T : Widget
        {
            Widget found;
            lock (_widgets)
            {
                // Only the lookup runs under the lock; the cast and the messages run outside it.
                _widgets.TryGetValue(id, out found);
            }
            // "as" gives null for a widget of the wrong type, so the two failures get different
            // messages. Example: "Widget 7 'FOV' is a WidgetToggle, not a WidgetSliderFloat."
            // widget is null on both failures.
            widget = found as T;
            if (found == null)
            {
                errorMessage = String.Format("No widget with id {0}.", id);
                return false;
            }
            if (widget == null)
            {
                errorMessage = String.Format("Widget {0} '{1}' is a {2}, not a {3}.", id, found.Title, found.GetType().Name, typeof(T).Name);
                return false;
            }
            errorMessage = null;
            return true;
        }
        #endregion // Controller Methods

        #region Root
        /// <summary>
        /// The root that banks are created under.
        /// </summary>
        private class RootWidget : Widget
        {
            /// <summary>
            /// The root has id 0, an empty title, no parent and Color.Empty.
            /// </summary>
            public RootWidget(BankPipe pipe)
                : base(pipe, 0, String.Empty, null, Color.Empty, true)
            {
            }

            public override int GetWidgetTypeGUID()
            {
                return 0;
            }

            /// <summary>
            /// The root is never persisted, and its UpdateRemote sends nothing.
            /// </summary>
            public override bool AllowPersist
            {
                get { return false; }
            }

            public override void UpdateRemote()
            {
            }
        }
        #endregion // Root
    }
}
