using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Provides the logic to close the currently opened files.
    /// </summary>
    public class CloseFileAction : ButtonAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseFileAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public CloseFileAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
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
            // Keeps the command disabled while no files are loaded, so the command only reaches
            // Execute when there is something to close.
            return dc.AnyFilesLoaded;
        }

        /// <summary>
        /// When overridden in a derived class, executes the custom logic for this action using
        /// the specified data context.
        /// </summary>
        /// <param name="dc">The data context.</param>
        public override void Execute(UniversalLogDataContext dc)
        {
            // Closes all loaded files in one call; this action passes no selection or path, so it
            // cannot close just one.
            dc.CloseAllFiles();
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
