using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Provides the logic to save the currently opened files off to a new file.
    /// </summary>
    public class SaveAsAction : ButtonAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAsAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public SaveAsAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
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
            IMessageBoxService messageBoxService = GetService<IMessageBoxService>();
            // Both services are required up front. If either is missing, the user is never asked
            // for a path and nothing is saved, even though the message box is only used after
            // saving.
            if (commonDialogService == null || messageBoxService == null)
            {
                return;
            }

            string filter = "Universal Log Files (*.ulog)|*.ulog|All Files (*.*)|*.*";
            string path = null;
            // A false result, such as a cancelled dialog, returns before SaveFile is called.
            if (!commonDialogService.ShowSaveFile(filter: filter, path: out path))
            {
                return;
            }

            // The bool from SaveFile picks the message. False shows a generic error with the Hand
            // icon, and true shows the chosen path, e.g. "File successfully saved to 'out.ulog'.".
            if (!dc.SaveFile(path))
            {
                messageBoxService.Show(
                    "An unexpected error occurred while attempting to save the file out.",
                    string.Empty,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
            else
            {
                messageBoxService.Show(
                    string.Format("File successfully saved to '{0}'.", path),
                    string.Empty,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
