// Stand-in for the maker's logging framework (LORVIVIO.Base.Logging): the members the parts call.
using System;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// A log that the tools write their messages to.
    /// </summary>
    public interface ILog
    {
        void Message(string format, params object[] args);
        void Error(string format, params object[] args);
        void ToolException(Exception ex, string format, params object[] args);
    }

    /// <summary>
    /// Creates logs.
    /// </summary>
    public static partial class LogFactory
    {
        /// <summary>
        /// A log that writes each message, with the log's name, to standard error.
        /// </summary>
        public static ILog CreateLog(string name)
        {
            return new ConsoleLog(name);
        }

        private static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : String.Format(format, args);
        }

        private class ConsoleLog : ILog
        {
            private readonly string m_Name;

            public ConsoleLog(string name)
            {
                m_Name = name;
            }

            public void Message(string format, params object[] args)
            {
                Console.Error.WriteLine("{0}: {1}", m_Name, Format(format, args));
            }

            public void Error(string format, params object[] args)
            {
                Console.Error.WriteLine("{0}: error: {1}", m_Name, Format(format, args));
            }

            public void ToolException(Exception ex, string format, params object[] args)
            {
                Console.Error.WriteLine("{0}: {1}: {2}", m_Name, Format(format, args), ex.Message);
            }
        }
    }
}
