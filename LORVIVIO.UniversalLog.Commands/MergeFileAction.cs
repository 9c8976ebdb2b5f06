using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Provides the logic to merge a universal log file.
    /// </summary>
    public class MergeFileAction : ButtonAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MergeFileAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public MergeFileAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether this action can be executed by using the specified data context.
        /// </summary>
        /// <param name="dc">The data context to use for the checking.</param>
        /// <returns>True if this action can be executed; otherwise, false.</returns>
        public override bool CanExecute(UniversalLogDataContext dc)
        {
            // Unlike OpenFileAction, this command stays disabled until at least one file is
            // loaded.
            return dc.AnyFilesLoaded;
        }

        /// <summary>
        /// When overridden in a derived class, executes the custom logic for this action using
        /// the specified data context.
        /// </summary>
        /// <param name="dc">The data context.</param>
        public override void Execute(UniversalLogDataContext dc)
        {
            ICommonDialogService commonDialogService = GetService<ICommonDialogService>();
            // Without a dialog service there is no way to pick files, so the action does nothing
            // and shows no message.
            if (commonDialogService == null)
            {
                return;
            }

            // Lists .ulog and all files, but has no .ulogzip entry like the filter in
            // OpenFileAction.
            string filter = "Universal Log Files (*.ulog)|*.ulog|All Files (*.*)|*.*";
            string[] filenames = null;
            // A false result, such as a cancelled dialog, returns before OpenFiles and leaves the
            // loaded files untouched.
            if (!commonDialogService.ShowOpenFile(filter: filter, paths: out filenames))
            {
                return;
            }

            // The same call as in OpenFileAction, except that replaceFiles is true here.
            dc.OpenFiles(filenames, replaceFiles: true);
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
