// Stand-in for the maker's universal log (LORVIVIO.Base.Logging.Universal): a named log whose
// messages UniversalLogFile writes as .ulog lines, one XML element per message:
// <message level="Warnings" timestamp="..." system="NAME" context="CTX">text</message>
using System;
using System.IO;
using System.Xml;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// The level of a log message.
    /// </summary>
    public enum LogLevel
    {
        Messages,
        Warnings,
        WarningsSummary,
        Errors,
        ErrorsSummary,
    }

    public static partial class LogFactory
    {
        /// <summary>
        /// Prepares logging; nothing to prepare here.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// A universal log of the given name.
        /// </summary>
        public static IUniversalLog CreateUniversalLog(string name)
        {
            return new UniversalLog(name);
        }

        private class UniversalLog : IUniversalLog
        {
            public UniversalLog(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
            public event EventHandler<UniversalLogMessage> Logged;

            public void Message(string message) { Log(LogLevel.Messages, null, message); }
            public void MessageCtx(string context, string message) { Log(LogLevel.Messages, context, message); }
            public void Warning(string message) { Log(LogLevel.Warnings, null, message); }
            public void ToolErrorCtx(string context, string message) { Log(LogLevel.Errors, context, message); }

            private void Log(LogLevel level, string context, string message)
            {
                EventHandler<UniversalLogMessage> logged = Logged;
                if (logged != null)
                    logged(this, new UniversalLogMessage { Level = level, Timestamp = DateTime.UtcNow, System = Name, Context = context, Text = message });
            }
        }
    }
}

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// A named log whose messages go to the files attached to it.
    /// </summary>
    public interface IUniversalLog
    {
        string Name { get; }
        event EventHandler<UniversalLogMessage> Logged;
        void Message(string message);
        void MessageCtx(string context, string message);
        void Warning(string message);
        void ToolErrorCtx(string context, string message);
    }

    /// <summary>
    /// One message of a universal log.
    /// </summary>
    public class UniversalLogMessage : EventArgs
    {
        public LogLevel Level;
        public DateTime Timestamp;
        public string System;
        public string Context;
        public string Text;
    }

    /// <summary>
    /// When a log file is flushed.
    /// </summary>
    public enum FlushMode
    {
        Always,
        Never,
    }

    /// <summary>
    /// A .ulog file that receives every message of a log.
    /// </summary>
    public class UniversalLogFile
    {
        private readonly StreamWriter m_Writer;
        private readonly FlushMode m_FlushMode;

        public UniversalLogFile(string path, FileMode mode, FlushMode flushMode, IUniversalLog log)
        {
            m_Writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write, FileShare.ReadWrite));
            m_FlushMode = flushMode;
            log.Logged += OnLogged;
        }

        private void OnLogged(object sender, UniversalLogMessage message)
        {
            XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment };
            lock (m_Writer)
            {
                using (XmlWriter xml = XmlWriter.Create(m_Writer, settings))
                {
                    xml.WriteStartElement("message");
                    xml.WriteAttributeString("level", message.Level.ToString());
                    xml.WriteAttributeString("timestamp", message.Timestamp.ToString("o"));
                    xml.WriteAttributeString("system", message.System);
                    if (message.Context != null)
                        xml.WriteAttributeString("context", message.Context);
                    xml.WriteString(message.Text);
                    xml.WriteEndElement();
                }
                m_Writer.WriteLine();
                if (m_FlushMode == FlushMode.Always)
                    m_Writer.Flush();
            }
        }
    }
}
