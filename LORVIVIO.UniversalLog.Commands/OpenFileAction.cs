using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Provides the logic to open up a new universal log file.
    /// </summary>
    public class OpenFileAction : ButtonAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public OpenFileAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, executes the custom logic for this action using
        /// the specified data context.
        /// </summary>
        /// <param name="dc">The data context.</param>
        public override void Execute(UniversalLogDataContext dc)
        {
            ICommonDialogService commonDialogService = GetService<ICommonDialogService>();
            // Without a dialog service the action returns silently, with no message shown.
            if (commonDialogService == null)
            {
                return;
            }

            // Pairs separated by '|' are a description followed by a pattern, so .ulog, .ulogzip
            // and all files each appear as one choice.
            string filter = "Universal Log Files (*.ulog)|*.ulog|Universal Zip Files (*.ulogzip)|*.ulogzip|All Files (*.*)|*.*";
            string[] filenames = null;
            // When the dialog reports false, such as on cancel, nothing is opened.
            if (!commonDialogService.ShowOpenFile(filter: filter, paths: out filenames))
            {
                return;
            }

            // replaceFiles is false here, while MergeFileAction passes true for the same call.
            dc.OpenFiles(filenames, replaceFiles: false);
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
