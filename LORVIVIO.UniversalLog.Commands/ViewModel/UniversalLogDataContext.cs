using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// The data context of the universal log viewer: the loaded .ulog files and their messages.
    /// </summary>
    public class UniversalLogDataContext : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Files stay in the order they were opened; a reloaded file keeps its position.
        /// </summary>
        private readonly ObservableCollection<UniversalLogFileViewModel> _loadedFiles = new ObservableCollection<UniversalLogFileViewModel>();
        private readonly ObservableCollection<UniversalLogMessageViewModel> _messages = new ObservableCollection<UniversalLogMessageViewModel>();
        /// <summary>
        /// Holds only levels with at least one visible message; levels with none have no key.
        /// </summary>
        private readonly Dictionary<LogLevel, int> _visibleCounts = new Dictionary<LogLevel, int>();
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Raised as changed after every rebuild of Messages, whether or not the count changed.
        /// </summary>
        public bool AnyFilesLoaded
        {
            get { return _loadedFiles.Count > 0; }
        }

        /// <summary>
        /// The loaded files, in the order they were opened.
        /// </summary>
        public ObservableCollection<UniversalLogFileViewModel> LoadedFileViewModels
        {
            get { return _loadedFiles; }
        }

        /// <summary>
        /// The messages of every loaded file: what a host binds to the control's ItemsSource.
        /// </summary>
        public ObservableCollection<UniversalLogMessageViewModel> Messages
        {
            get { return _messages; }
        }

        /// <summary>
        /// The number of visible messages of each level, as UpdateVisibleCounts last counted them.
        /// </summary>
        public IDictionary<LogLevel, int> VisibleCounts
        {
            get { return _visibleCounts; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens .ulog files and .ulogzip archives. A file already open is loaded again in place
        /// when replaceFiles is true, and skipped when it is false.
        /// </summary>
        public void OpenFiles(IEnumerable<string> paths, bool replaceFiles)
        {
            // Archives are expanded to their extracted .ulog paths before the duplicate check, so
            // the paths compared are the full paths of the files actually read.
            foreach (string path in paths.SelectMany(Expand))
            {
                // Ordinal, case-sensitive comparison, so the same file reached with different
                // casing is loaded twice.
                UniversalLogFileViewModel open = _loadedFiles.FirstOrDefault(file => file.Filepath == path);
                if (open == null)
                {
                    _loadedFiles.Add(Load(path));
                }
                else if (replaceFiles)
                {
                    // Replacing at the same index keeps the file's place, so its messages keep
                    // their position in Messages.
                    _loadedFiles[_loadedFiles.IndexOf(open)] = Load(path);
                }
            }
            // Messages is rebuilt once after all paths are handled, not once per file.
            this.UpdateMessages();
        }

        /// <summary>
        /// Closes every file.
        /// </summary>
        public void CloseAllFiles()
        {
            _loadedFiles.Clear();
            this.UpdateMessages();
        }

        /// <summary>
        /// Loads every open file again from disk.
        /// </summary>
        public void RefreshFiles()
        {
            // The paths are copied first because OpenFiles replaces entries of _loadedFiles, which
            // would break enumeration of the live collection. Files from an archive are stored
            // under their extracted path, so those are read again, not the archive.
            this.OpenFiles(_loadedFiles.Select(file => file.Filepath).ToList(), true);
        }

        /// <summary>
        /// Writes every loaded message to one .ulog file; false when it can't be written.
        /// </summary>
        public bool SaveFile(string path)
        {
            try
            {
                // Fragment allows many top-level message elements with no root, the same shape
                // Load reads.
                XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment };
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    foreach (UniversalLogMessageViewModel message in _messages)
                    {
                        writer.WriteStartElement("message");
                        writer.WriteAttributeString("level", message.Level.ToString());
                        // Written as UTC in round-trip form; Load parses it with RoundtripKind and
                        // converts it back to local time.
                        writer.WriteAttributeString("timestamp", message.LocalTimestamp.ToUniversalTime().ToString("o"));
                        writer.WriteAttributeString("system", message.SystemContext);
                        // Omitted when null so Load's GetAttribute yields null again and "no
                        // context" survives the round trip.
                        if (message.MessageContext != null)
                        {
                            writer.WriteAttributeString("context", message.MessageContext);
                        }
                        writer.WriteString(message.Message);
                        writer.WriteEndElement();
                        // Keeps one message per line.
                        writer.WriteWhitespace(Environment.NewLine);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Counts the visible messages by level.
        /// </summary>
        public void UpdateVisibleCounts(IEnumerable items)
        {
            _visibleCounts.Clear();
            // OfType skips items in the view that are not messages.
            foreach (UniversalLogMessageViewModel message in items.OfType<UniversalLogMessageViewModel>())
            {
                int count;
                // Leaves count at 0 when the level has no key yet, so the first message stores 1.
                _visibleCounts.TryGetValue(message.Level, out count);
                _visibleCounts[message.Level] = count + 1;
            }
            // Raised even though the dictionary instance never changes, so bindings reread the
            // counts.
            this.OnPropertyChanged("VisibleCounts");
        }

        /// <summary>
        /// The .ulog files of a path: the file itself, or the entries of a .ulogzip archive
        /// extracted to the temp folder.
        /// </summary>
        private static IEnumerable<string> Expand(string path)
        {
            // Full path, so a relative and an absolute path to one file match the same loaded
            // entry.
            path = Path.GetFullPath(path);
            if (!path.EndsWith(".ulogzip", StringComparison.OrdinalIgnoreCase))
            {
                return new[] { path };
            }

            // The folder depends only on the archive's file name, so archives of the same name
            // share it.
            string folder = Path.Combine(Path.GetTempPath(), "ulogzip", Path.GetFileNameWithoutExtension(path));
            if (Directory.Exists(folder))
            {
                // Deleting first removes .ulog files left from an earlier extraction that the
                // archive no longer holds.
                Directory.Delete(folder, true);
            }
            ZipFile.ExtractToDirectory(path, folder, true);
            // Only .ulog files are taken, from any subfolder, sorted by path so they load in a
            // stable order.
            return Directory.GetFiles(folder, "*.ulog", SearchOption.AllDirectories).OrderBy(file => file);
        }

        /// <summary>
        /// Reads a .ulog file: one message element per line, no root element.
        /// </summary>
        private static UniversalLogFileViewModel Load(string path)
        {
            List<UniversalLogMessageViewModel> messages = new List<UniversalLogMessageViewModel>();
            XmlReaderSettings settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
            // ReadWrite sharing lets a log that another process still has open for writing be
            // read.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                // Skips the declaration and whitespace; an empty file reaches EOF here and gives
                // no messages.
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    // Whitespace between lines and any non-message node is stepped over one node
                    // at a time.
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != "message")
                    {
                        reader.Read();
                        continue;
                    }

                    // A missing timestamp or level attribute, or an unknown level name, throws and
                    // aborts the whole file.
                    DateTime timestamp = DateTime.Parse(reader.GetAttribute("timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
                    // Message must stay last: ReadElementContentAsString moves the reader past the
                    // element, so the attributes have to be read before it, and it already
                    // advances, so no Read is needed.
                    messages.Add(new UniversalLogMessageViewModel
                    {
                        Level = (LogLevel)Enum.Parse(typeof(LogLevel), reader.GetAttribute("level")),
                        LocalTimestamp = timestamp,
                        Ticks = timestamp.Ticks,
                        SystemContext = reader.GetAttribute("system"),
                        MessageContext = reader.GetAttribute("context"),
                        FilePath = path,
                        FileContext = Path.GetFileName(path),
                        Message = reader.ReadElementContentAsString(),
                    });
                }
            }
            return new UniversalLogFileViewModel { Filepath = path, Messages = messages.ToArray() };
        }

        private void UpdateMessages()
        {
            _messages.Clear();
            // Messages run file by file in LoadedFileViewModels order, then in file order.
            foreach (UniversalLogMessageViewModel message in _loadedFiles.SelectMany(file => file.Messages))
            {
                _messages.Add(message);
            }
            this.OnPropertyChanged("AnyFilesLoaded");
        }

        private void OnPropertyChanged(string name)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    } // LORVIVIO.UniversalLog.ViewModel.UniversalLogDataContext {Class}
} // LORVIVIO.UniversalLog.ViewModel {Namespace}
