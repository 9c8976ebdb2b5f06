//
// File: Widget.cs
// Description: Base of every widget that mirrors one of a game's bank widgets.
//

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using LitJson;

namespace ragCore
{
    /// <summary>
    /// A widget of a game's bank, mirrored on this side.
    /// </summary>
    public abstract class Widget
    {
        #region Variables
        protected string m_Title;
        protected string m_Memo;
        private readonly BankPipe m_Pipe;
        private readonly uint m_Id;
        private readonly Color m_FillColor;
        private readonly bool m_ReadOnly;
        private readonly List<Widget> m_Children = new List<Widget>();

        /// <summary>
        /// Raised when the widget's value changed, on either side.
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion // Variables

        #region Constructor(s)
        protected Widget(BankPipe pipe, uint id, string title, string memo, Color fillColor, bool readOnly)
        {
            m_Pipe = pipe;
            m_Id = id;
            m_Title = title;
            m_Memo = memo;
            m_FillColor = fillColor;
            m_ReadOnly = readOnly;
        }
        #endregion // Constructor(s)

        #region Properties
        public BankPipe Pipe
        {
            get { return m_Pipe; }
        }

        public uint Id
        {
            get { return m_Id; }
        }

        public string Title
        {
            get { return m_Title; }
        }

        public string Memo
        {
            get { return m_Memo; }
        }

        public Color FillColor
        {
            get { return m_FillColor; }
        }

        public bool ReadOnly
        {
            get { return m_ReadOnly; }
        }

        /// <summary>
        /// The widget that holds this one; null for the root.
        /// </summary>
        public Widget Parent { get; private set; }

        /// <summary>
        /// The widgets this one holds, in the order the game created them.
        /// </summary>
        public List<Widget> Children
        {
            get { return m_Children; }
        }

        /// <summary>
        /// The title shown as help.
        /// </summary>
        public virtual string HelpTitle
        {
            get { return Title; }
        }

        /// <summary>
        /// Whether the widget's value is saved and restored.
        /// </summary>
        public abstract bool AllowPersist { get; }
        #endregion // Properties

        #region Abstract Methods
        /// <summary>
        /// The unique identifier of the widget's type.
        /// </summary>
        public abstract int GetWidgetTypeGUID();

        /// <summary>
        /// Sends the widget's value to the game.
        /// </summary>
        public abstract void UpdateRemote();
        #endregion // Abstract Methods

        #region Virtual Methods
        /// <summary>
        /// Writes the widget, and the widgets it holds, as XML elements.
        /// </summary>
        public virtual void Serialize(XmlTextWriter writer, string path)
        {
            // The element is closed before the children are written, so the XML is flat. Each
            // child's place lives in its Name path, such as Bank/Group/Slider.
            string childPath = path;
            if (SerializeStart(writer, ref childPath))
                writer.WriteEndElement();
            foreach (Widget child in m_Children)
                child.Serialize(writer, AppendPath(path, Title));
        }

        /// <summary>
        /// Reads the widget's value from the element the reader is on.
        /// </summary>
        public virtual void DeSerialize(XmlTextReader reader)
        {
        }

        /// <summary>
        /// Writes the widget's value into data; false when it has none.
        /// </summary>
        public virtual bool SerializeToJSON(JsonData data)
        {
            return false;
        }

        /// <summary>
        /// Reads the widget's value from data.
        /// </summary>
        public virtual void DeSerializeFromJSON(JsonData data)
        {
        }

        /// <summary>
        /// Runs a text command on the widget and returns its answer.
        /// </summary>
        public virtual string ProcessCommand(string[] args)
        {
            // Only a first argument of -help gets an answer; anything else returns an empty
            // string.
            if (args.Length > 0 && args[0] == "-help")
                return "TYPE: " + GetType().ToString() + "\nARGUMENTS: none";
            return "";
        }

        /// <summary>
        /// Sets the widget's value from bytes that SendData wrote.
        /// </summary>
        public virtual void ReceiveData(byte[] bytes)
        {
        }

        /// <summary>
        /// Writes the widget's value: its byte count, then its bytes.
        /// </summary>
        public virtual void SendData(Stream stream)
        {
        }

        /// <summary>
        /// True when the value differs from the one the game created it with.
        /// </summary>
        public virtual bool IsModified()
        {
            return false;
        }

        /// <summary>
        /// Sets the value back to the one the game created it with.
        /// </summary>
        public virtual void ResetToDefault()
        {
        }

        /// <summary>
        /// Adds to list this widget and those it holds whose title (or help title) matches text,
        /// down to depthToSearch levels (a negative depth has no limit).
        /// </summary>
        public virtual void FindWidgetWithMatchingString(bool includeGroup, bool matchCase, bool matchWholeWord, bool exactMatch, bool checkHelpDesc, string text, ref List<Widget> list, int depthToSearch)
        {
            // A widget counts as a group exactly when it holds children.
            bool isGroup = m_Children.Count > 0;
            if ((includeGroup || !isGroup) && (Matches(Title, matchCase, matchWholeWord, exactMatch, text) ||
                (checkHelpDesc && (Matches(HelpTitle, matchCase, matchWholeWord, exactMatch, text) || Matches(Memo, matchCase, matchWholeWord, exactMatch, text)))))
            {
                list.Add(this);
            }
            // A depth of 1 searches this widget and its direct children. A negative depth never
            // reaches 0, so the whole tree is searched.
            if (depthToSearch == 0)
                return;
            foreach (Widget child in m_Children)
                child.FindWidgetWithMatchingString(includeGroup, matchCase, matchWholeWord, exactMatch, checkHelpDesc, text, ref list, depthToSearch - 1);
        }
        #endregion // Virtual Methods

        #region Protected Methods
        /// <summary>
        /// Starts the widget's element, its path in the Name attribute; false when it doesn't persist.
        /// </summary>
        protected bool SerializeStart(XmlTextWriter writer, ref string path)
        {
            // No element is started, so the caller must not end one.
            if (!AllowPersist)
                return false;
            path = AppendPath(path, Title);
            writer.WriteStartElement("Widget");
            writer.WriteAttributeString("Name", path);
            return true;
        }

        /// <summary>
        /// What every DeSerialize ends with: the value read goes to the game.
        /// </summary>
        protected void DeSerializeShared()
        {
            // The value reaches the game before the listeners run.
            UpdateRemote();
            OnValueChanged();
        }

        /// <summary>
        /// Raises <see cref="ValueChanged"/>.
        /// </summary>
        protected void OnValueChanged()
        {
            // The local copy keeps a handler removed on another thread from turning null between
            // the check and the call.
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion // Protected Methods

        #region Public Methods
        /// <summary>
        /// Adds a widget that this one holds.
        /// </summary>
        public void AddChild(Widget widget)
        {
            // A widget already held elsewhere also stays in its old parent's list, so remove it
            // there first.
            widget.Parent = this;
            m_Children.Add(widget);
        }

        /// <summary>
        /// Removes a widget that this one holds.
        /// </summary>
        public void RemoveChild(Widget widget)
        {
            // Parent is cleared even when the widget wasn't in the list.
            m_Children.Remove(widget);
            widget.Parent = null;
        }
        #endregion // Public Methods

        #region Static Methods
        /// <summary>
        /// A widget type's unique identifier from four characters.
        /// </summary>
        public static int ComputeGUID(char a, char b, char c, char d)
        {
            // The first character goes in the highest byte, for example 'a','b','c','d' gives
            // 0x61626364. Bits above a character's low byte are dropped, and a first character of
            // 0x80 or more makes the value negative.
            return ((byte)a << 24) | ((byte)b << 16) | ((byte)c << 8) | (byte)d;
        }

        /// <summary>
        /// A colour sent as text: an HTML colour (#RRGGBB, #AARRGGBB) or a colour name; empty when none.
        /// </summary>
        public static Color DeserializeColor(string text)
        {
            if (String.IsNullOrEmpty(text))
                return Color.Empty;
            try
            {
                // An unknown colour throws and is turned into Color.Empty.
                return ColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }

        /// <summary>
        /// What every widget type handles alike: DESTROY removes the widget. Anything else is refused.
        /// </summary>
        public static bool RemoteHandlerBase(BankRemotePacket packet, int guid, out string errorMessage)
        {
            if (packet.BankCommand == BankRemotePacket.EnumPacketType.DESTROY)
            {
                Widget widget;
                // An id with no widget fails with the pipe's message.
                if (!packet.BankPipe.RemoteToLocal(packet.Id, out widget, out errorMessage))
                    return false;
                // The root has no parent to remove it from.
                if (widget.Parent != null)
                    widget.Parent.RemoveChild(widget);
                packet.BankPipe.Unassociate(packet.Id);
                return true;
            }
            errorMessage = String.Format("Unhandled packet {0} for widget {1} of type {2:X8}.", packet.BankCommand, packet.Id, guid);
            return false;
        }
        #endregion // Static Methods

        #region Private Methods
        private static string AppendPath(string path, string title)
        {
            // An empty path gives the title alone, with no leading slash.
            return String.IsNullOrEmpty(path) ? title : path + "/" + title;
        }

        private static bool Matches(string value, bool matchCase, bool matchWholeWord, bool exactMatch, string text)
        {
            // A null title, help title or memo never matches.
            if (value == null)
                return false;
            // Comparison is ordinal, so the current culture plays no part.
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (exactMatch)
                return String.Equals(value, text, comparison);
            if (!matchWholeWord)
                return value.IndexOf(text, comparison) >= 0;
            // Only spaces separate words, so punctuation stays attached: "speed," does not match
            // "speed".
            foreach (string word in value.Split(' '))
            {
                if (String.Equals(word, text, comparison))
                    return true;
            }
            return false;
        }
        #endregion // Private Methods
    }
}
