using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.View.Commands
{
    /// <summary>
    /// Shows or hides the messages of the log level given as the command parameter.
    /// </summary>
    public class FilterByLogLevelAction : ButtonAction<UniversalLogControl>
    {
        #region Fields
        /// <summary>
        /// The levels that are currently hidden.
        /// </summary>
        private readonly ISet<LogLevel> _hiddenLevels = new HashSet<LogLevel>();
        #endregion

        #region Constructors
        public FilterByLogLevelAction(ParameterResolverDelegate<UniversalLogControl> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Toggles the level given as the command parameter.
        /// </summary>
        public override void Execute(UniversalLogControl control, CommandData data)
        {
            // The parameter must be a boxed LogLevel; any other type throws here.
            LogLevel level = (LogLevel)data.Parameter;
            // Remove returning true means the level was hidden, so this click shows it. The empty
            // set matches the control starting with every level allowed.
            if (_hiddenLevels.Remove(level))
            {
                control.AddAllowedFilterLevel(level);
            }
            else
            {
                _hiddenLevels.Add(level);
                control.RemoveAllowedFilterLevel(level);
            }
        }
        #endregion
    } // LORVIVIO.UniversalLog.View.Commands.FilterByLogLevelAction {Class}

    /// <summary>
    /// Shows or hides the messages of the file whose path is the command parameter, following the
    /// data context's loaded files: a file that is closed is no longer hidden.
    /// </summary>
    public class FilterByFileAction : ButtonAction<UniversalLogControl>
    {
        #region Fields
        /// <summary>
        /// The paths of the files that are currently hidden.
        /// </summary>
        private readonly ISet<string> _hiddenFiles = new HashSet<string>();

        /// <summary>
        /// Null until a data context is supplied; the command stays disabled meanwhile.
        /// </summary>
        private UniversalLogDataContext _dataContext;
        #endregion

        #region Constructors
        public FilterByFileAction(ParameterResolverDelegate<UniversalLogControl> resolver, UniversalLogDataContext dataContext)
            : base(resolver)
        {
            // A null old context means only subscribing to the new one.
            this.UpdateDataContext(null, dataContext);
        }
        #endregion

        #region Methods
        public override bool CanExecute(UniversalLogControl control)
        {
            // Disabled until at least one file is loaded.
            return _dataContext != null && _dataContext.AnyFilesLoaded;
        }

        /// <summary>
        /// Toggles the file given as the command parameter.
        /// </summary>
        public override void Execute(UniversalLogControl control, CommandData data)
        {
            // Compared ordinally with each message's FilePath, so the parameter must be the full
            // path the file was loaded under.
            string filepath = (string)data.Parameter;
            if (_hiddenFiles.Remove(filepath))
            {
                control.RemoveFileFilter(filepath);
            }
            else
            {
                _hiddenFiles.Add(filepath);
                control.AddFileFilter(filepath);
            }
        }

        /// <summary>
        /// Follows the loaded files of the new data context instead of the old one's.
        /// </summary>
        public void UpdateDataContext(UniversalLogDataContext oldContext, UniversalLogDataContext newContext)
        {
            if (oldContext != null)
            {
                // Unsubscribing keeps changes to a context that is no longer shown from clearing
                // this control's filters.
                oldContext.LoadedFileViewModels.CollectionChanged -= this.OnLoadedFilesChanged;
            }

            _dataContext = newContext;
            if (newContext != null)
            {
                newContext.LoadedFileViewModels.CollectionChanged += this.OnLoadedFilesChanged;
            }
        }

        private void OnLoadedFilesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UniversalLogControl control = this.Resolve(null);
            // Copied to a list because the loop removes from _hiddenFiles. A refreshed file keeps
            // its path and stays hidden; a closed one is unhidden, so reopening it shows it.
            foreach (string filepath in _hiddenFiles.Where(path => !_dataContext.LoadedFileViewModels.Any(file => file.Filepath == path)).ToList())
            {
                _hiddenFiles.Remove(filepath);
                control.RemoveFileFilter(filepath);
            }
        }
        #endregion
    } // LORVIVIO.UniversalLog.View.Commands.FilterByFileAction {Class}

    /// <summary>
    /// Puts the text of the selected messages on the clipboard, one message per line.
    /// </summary>
    public class CopyAction : ButtonAction<IEnumerable<UniversalLogMessageViewModel>>
    {
        #region Constructors
        public CopyAction(ParameterResolverDelegate<IEnumerable<UniversalLogMessageViewModel>> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        public override bool CanExecute(IEnumerable<UniversalLogMessageViewModel> messages)
        {
            // Disabled when nothing is selected.
            return messages != null && messages.Any();
        }

        public override void Execute(IEnumerable<UniversalLogMessageViewModel> messages)
        {
            // One tab-separated line per message; a null MessageContext becomes an empty field and
            // the timestamp uses the current culture.
            Clipboard.SetText(string.Join(Environment.NewLine, messages.Select(
                message => string.Join("\t", message.Level, message.LocalTimestamp, message.FileContext, message.SystemContext, message.MessageContext, message.Message))));
        }
        #endregion
    } // LORVIVIO.UniversalLog.View.Commands.CopyAction {Class}

    /// <summary>
    /// Searches the messages for the text given as the Find command's parameter: the matches are
    /// highlighted and the other messages hidden; an empty text ends the search.
    /// </summary>
    public class SearchAction : ButtonAction<UniversalLogControl>
    {
        #region Constructors
        public SearchAction(ParameterResolverDelegate<UniversalLogControl> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs this action when the Find command is executed on the element.
        /// </summary>
        public void AddBinding(UIElement element)
        {
            this.AddBinding(ApplicationCommands.Find, element);
        }

        public override void Execute(UniversalLogControl control, CommandData data)
        {
            // Non-string parameters end the search like empty text.
            string text = data.Parameter as string;
            if (string.IsNullOrEmpty(text))
            {
                control.SetSearchProperties(null, false);
            }
            else
            {
                // Escaped, so the text matches literally and case-insensitively: "a.b" finds "A.B"
                // but not "axb".
                control.SetSearchProperties(new Regex(Regex.Escape(text), RegexOptions.IgnoreCase), true);
            }
        }
        #endregion
    } // LORVIVIO.UniversalLog.View.Commands.SearchAction {Class}
} // LORVIVIO.UniversalLog.View.Commands {Namespace}
