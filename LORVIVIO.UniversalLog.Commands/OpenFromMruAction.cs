using System.IO;
using System.Linq;
using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Represents the logic to open up a universal files that was most recently used.
    /// </summary>
    public class OpenFromMruAction : MruCommandAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFromMruAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public OpenFromMruAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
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
        /// <param name="path">The path of the mru command that was clicked.</param>
        /// <param name="additional">
        /// The additional query strings that need to be parsed.
        /// </param>
        public override void Execute(UniversalLogDataContext dc, string path, string[] additional)
        {
            // MRU entries can outlive their files. File.Exists also returns false for a null or
            // empty path, or for one the process cannot access, so those cases also lead to the
            // message.
            if (File.Exists(path))
            {
                // Wraps the single path in a one-element sequence for OpenFiles; replaceFiles is
                // false, as in OpenFileAction.
                dc.OpenFiles(Enumerable.Repeat(path, 1), replaceFiles: false);
            }
            else
            {
                IMessageBoxService mbs = GetService<IMessageBoxService>();
                // With no message box service, a missing file is ignored without any feedback.
                if (mbs == null)
                {
                    return;
                }

                mbs.Show(
                    "The file you are attempting to open no longer exists.",
                    string.Empty,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
