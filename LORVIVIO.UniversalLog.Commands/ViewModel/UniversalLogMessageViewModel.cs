using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// One message of a loaded universal log file.
    /// </summary>
    public class UniversalLogMessageViewModel
    {
        #region Properties
        /// <summary>
        /// Written by its enum name and read back with Enum.Parse, so renaming a level breaks files
        /// already written.
        /// </summary>
        public LogLevel Level { get; set; }

        /// <summary>
        /// The message's timestamp in local time.
        /// </summary>
        public DateTime LocalTimestamp { get; set; }

        /// <summary>
        /// The ticks of the message's timestamp.
        /// </summary>
        public long Ticks { get; set; }

        /// <summary>
        /// The name of the file the message was loaded from.
        /// </summary>
        public string FileContext { get; set; }

        /// <summary>
        /// The name of the log (system) that wrote the message.
        /// </summary>
        public string SystemContext { get; set; }

        /// <summary>
        /// The message's context; null when it has none.
        /// </summary>
        public string MessageContext { get; set; }

        /// <summary>
        /// The element's text; it is what the search expression is matched against and may span
        /// several lines.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The full path of the file the message was loaded from.
        /// </summary>
        public string FilePath { get; set; }
        #endregion
    } // LORVIVIO.UniversalLog.ViewModel.UniversalLogMessageViewModel {Class}

    /// <summary>
    /// A loaded universal log file.
    /// </summary>
    public class UniversalLogFileViewModel
    {
        #region Properties
        /// <summary>
        /// The file's full path.
        /// </summary>
        public string Filepath { get; set; }

        /// <summary>
        /// The messages read from the file.
        /// </summary>
        public UniversalLogMessageViewModel[] Messages { get; set; }
        #endregion
    } // LORVIVIO.UniversalLog.ViewModel.UniversalLogFileViewModel {Class}
} // LORVIVIO.UniversalLog.ViewModel {Namespace}
