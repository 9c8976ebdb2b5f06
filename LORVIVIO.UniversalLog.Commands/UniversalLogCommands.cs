using LORVIVIO.Editor;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Defines all of the application specific commands used for the application.
    /// </summary>
    public static class UniversalLogCommands
    {
        #region Private Enumerations
        /// <summary>
        /// Represents the different id's for the application wide commands.
        /// </summary>
        private enum CommandId
        {
            /// <summary>
            /// Represents the filter by log level command.
            /// </summary>
            FilterByLogLevel,

            /// <summary>
            /// Represents the filter by file command.
            /// </summary>
            FilterByFile,

            /// <summary>
            /// Represents merging a universal log file.
            /// </summary>
            MergeFile,

            /// <summary>
            /// Represents refreshing the files view.
            /// </summary>
            Refresh,

            /// <summary>
            /// Represents the email command that emails the current universal log to tools.
            /// </summary>
            Email,
        }
        #endregion

        #region Fields
        /// <summary>
        /// The command string manager used to generate all of the application command objects.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager =
            new CommandResourceManager(
                string.Concat(typeof(UniversalLogCommands).Namespace, ".Resources.CommandStringTable"),
                typeof(UniversalLogCommands).Assembly);

        /// <summary>
        /// The backing array object use to store the lazily initialized command objects.
        /// </summary>
        private static readonly RockstarRoutedCommand[] _internalCommands =
            new RockstarRoutedCommand[System.Enum.GetValues(typeof(CommandId)).Length];
        #endregion

        #region Properties
        /// <summary>
        /// Gets the rockstar command that contains the logic to filter the current file by the
        /// log level.
        /// </summary>
        public static RockstarRoutedCommand FilterByLogLevel
        {
            get { return EnsureCommandExists(CommandId.FilterByLogLevel); }
        }

        /// <summary>
        /// Gets the rockstar command that contains the logic to filter the current file by a
        /// particular file.
        /// </summary>
        public static RockstarRoutedCommand FilterByFile
        {
            get { return EnsureCommandExists(CommandId.FilterByFile); }
        }

        /// <summary>
        /// Gets the rockstar command that contains the logic to merge a universal log file.
        /// </summary>
        public static RockstarRoutedCommand MergeFile
        {
            get { return EnsureCommandExists(CommandId.MergeFile); }
        }

        /// <summary>
        /// Gets the rockstar command that causes the current universal log file to be refreshed.
        /// </summary>
        public static RockstarRoutedCommand Refresh
        {
            // An icon takes effect only on the first access. After that, the cached command is
            // returned whatever icon is passed.
            get { return EnsureCommandExists(CommandId.Refresh, CommonIcons.Refresh); }
        }

        /// <summary>
        /// Gets the rockstar command that causes the current universal log file to be emailed
        /// to tools.
        /// </summary>
        public static RockstarRoutedCommand Email
        {
            get { return EnsureCommandExists(CommandId.Email, UniversalLogIcons.Email); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a command with the specified id.
        /// </summary>
        /// <param name="id">The command id for the wanted command.</param>
        /// <param name="icon">The icon to use.</param>
        /// <returns>The command attached to the specified id.</returns>
        private static RockstarRoutedCommand CreateCommand(string id, System.Windows.Media.Imaging.BitmapSource icon)
        {
            // All strings and gestures are looked up by the enum member's name. Renaming a
            // CommandId member needs matching resource entries.
            string header = _commandResourceManager.GetString(id, CommandStringCategory.DefaultText);
            string description = _commandResourceManager.GetString(id, CommandStringCategory.DefaultToolTip);
            string hotKeyFormat = _commandResourceManager.GetString(id, CommandStringCategory.DefaultInputGestureText);
            System.Windows.Input.InputGestureCollection gestures = _commandResourceManager.GetGestures(id);

            return new RockstarRoutedCommand(header, typeof(UniversalLogCommands), gestures, hotKeyFormat, description, icon);
        }

        /// <summary>
        /// Ensures the command defined by the specified identifier exists as a command object
        /// and returns it to the caller.
        /// </summary>
        /// <param name="commandId">
        /// The command id for the wanted command.
        /// </param>
        /// <param name="icon">
        /// The icon to use.
        /// </param>
        /// <returns>
        /// The command attached to the specified id.
        /// </returns>
        private static RockstarRoutedCommand EnsureCommandExists(CommandId commandId, System.Windows.Media.Imaging.BitmapSource icon = null)
        {
            // The enum value is used as the array index, and the array is sized from the member
            // count. Members must therefore keep the default 0..n-1 numbering.
            int id = (int)commandId;
            if (id < -1 || id >= _internalCommands.Length)
            {
                return null;
            }

            // The first read is unlocked so that once a command exists, calls skip the lock.
            RockstarRoutedCommand command = _internalCommands[id];
            if (command == null)
            {
                lock (_internalCommands)
                {
                    // Re-read under the lock because another thread may have created the command
                    // while this one waited. Only one instance is ever stored per id.
                    command = _internalCommands[id];
                    if (command == null)
                    {
                        command = CreateCommand(commandId.ToString(), icon);
                        _internalCommands[id] = command;
                    }
                }
            }

            return command;
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
