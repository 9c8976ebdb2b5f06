/*
 * Builds an Outlook email that carries every loaded log file, zipped into one archive in the temp
 * folder. Execute opens Outlook and creates and addresses the mail, then finds the deepest folder
 * shared by all loaded files with GetCommonRootPath. It zips each file under its path relative to
 * that folder, attaches the archive and shows the mail. GetCommonRootPath splits each file's
 * folder into parts with GetDirectoryComponents and keeps the leading parts that all files share.
 * Any exception along the way turns into a message box, if that service is available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Editor;
using LORVIVIO.Interop.Microsoft.Office;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Provides the logic to create a new email in outlook.
    /// </summary>
    public class EmailAction : ButtonAction<UniversalLogDataContext>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The parameter resolver that is used to resolve the parameter for this action.
        /// </param>
        public EmailAction(ParameterResolverDelegate<UniversalLogDataContext> resolver)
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
            // Any failure in Outlook, in the mail item or while zipping ends up in the catch
            // below, so Execute itself never throws to the caller.
            try
            {
                using (IApplication application = OutlookApplication.Create())
                {
                    object mailItem = application.CreateItem(OlItemType.olMailItem);
                    // The raw COM item is wrapped as IMailItem so the using block can dispose it
                    // before the application object is disposed.
                    using (IMailItem mail = (IMailItem)COMWrapper.Wrap(mailItem, typeof(IMailItem)))
                    {
                        mail.Recipients.Add("*tools@company.example");
                        mail.Recipients.ResolveAll();
                        mail.Subject = string.Format("Universal Log Report from {0}", Environment.UserName);
                        mail.Body = "Additional Information:\n\n";
                        mail.Save();

                        // Full paths are needed so the common root is computed on absolute,
                        // comparable folder names.
                        IList<string> filepaths = dc.LoadedFileViewModels.Select(item => Path.GetFullPath(item.Filepath)).ToList();
                        string commonRoot = GetCommonRootPath(filepaths);

                        // The UTC timestamp goes down to milliseconds, so two reports from the
                        // same user get different archive names.
                        string archiveName = String.Format("{0}_{1}.ulogzip", Environment.UserName, DateTime.UtcNow.ToString("yyyy.MM.dd_HH.mm.ss.fff"));
                        string archivePath = Path.Combine(Path.GetTempPath(), archiveName);
                        using (ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
                        {
                            foreach (string filepath in dc.LoadedFileViewModels.Select(item => Path.GetFullPath(item.Filepath)))
                            {
                                // Strips the shared root and its leading separator: with root
                                // C:\logs, the file C:\logs\a\x.ulog is stored as a\x.ulog, which
                                // keeps the subfolders inside the zip.
                                string relativepath = filepath.Substring(commonRoot.Length).TrimStart(Path.DirectorySeparatorChar);
                                archive.CreateEntryFromFile(filepath, relativepath, CompressionLevel.Optimal);
                            }
                        }

                        // Placing the attachment at Body.Length + 1 puts it after the body text.
                        mail.Attachments.Add(
                            Source: archivePath,
                            Type: (int)OlAttachmentType.olByValue,
                            Position: mail.Body.Length + 1,
                            DisplayName: archiveName);

                        mail.Display(false);
                    }
                }
            }
            catch (Exception)
            {
                IMessageBoxService messageBoxService = GetService<IMessageBoxService>();
                // Without a message box service the failure is dropped silently.
                if (messageBoxService == null)
                {
                    return;
                }

                messageBoxService.Show("A problem occurred while attempting to create a new email using Outlook.  Please contact the RSGEDI Tools mailing list including any information about what you were doing and might find relevant.");
            }
        }

        private string GetCommonRootPath(IList<string> filepaths)
        {
            // Sorting by part count puts the shortest folder first, so the index i below never
            // goes past the end of any other list.
            IList<IList<string>> directories =
                filepaths.Select(item => this.GetDirectoryComponents(item)).OrderBy(item => item.Count).ToList(); ;

            IList<string> commonPath = new List<string>();
            bool finished = false;

            IList<string> firstFileDirectories = directories.First();
            // Walks the first folder's parts in order and stops at the first index where any other
            // file differs.
            for (int i = 0; i < firstFileDirectories.Count; i++)
            {
                string token = firstFileDirectories[i];

                for (int j = 1; j < directories.Count; j++)
                {
                    // For C:\logs\a and C:\logs\b, indexes 0 and 1 match and index 2 differs, so
                    // the common parts are C: and logs.
                    string otherToken = directories[j][i];
                    if (token != otherToken)
                    {
                        finished = true;
                        break;
                    }
                }

                if (finished)
                {
                    break;
                }
                else
                {
                    commonPath.Add(token);
                }
            }

            // Joining the kept parts gives C:\logs for the example above, with no trailing
            // separator.
            return String.Join(Path.DirectorySeparatorChar.ToString(), commonPath);
        }

        private IList<string> GetDirectoryComponents(string filepath)
        {
            // GetDirectoryName drops the file name, so C:\logs\a\x.ulog gives the parts C:, logs
            // and a.
            return Path.GetDirectoryName(filepath).Split(Path.DirectorySeparatorChar);
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
