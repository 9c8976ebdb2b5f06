/*
 * Checks the universal log view model: opening plain and zipped log files, listing their messages,
 * refusing to reload a file unless asked to replace it, refreshing, counting messages per level
 * over a subset, closing, and saving. Each test writes its logs into a folder of its own, since
 * xUnit creates a new class instance per test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.UniversalLog.ViewModel;
using Xunit;

namespace FrontEnd.Tests.UniversalLog
{
    public class UniversalLogDataContextTests
    {
        private readonly string m_Folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Writes a.ulog through the logging stub and b.ulog by hand; returns their paths.
        /// </summary>
        private string[] WriteLogs()
        {
            string a = Path.Combine(m_Folder, "a.ulog");
            IUniversalLog log = LogFactory.CreateUniversalLog("CaptureLog");
            // FlushMode.Always puts every message on disk before the view model reads the file;
            // only the logger is used afterwards.
            new UniversalLogFile(a, FileMode.Create, FlushMode.Always, log);
            log.MessageCtx("Init", "starting <scene>");
            log.Warning("warping");
            log.ToolErrorCtx("Connect", "no game");
            string b = Path.Combine(m_Folder, "b.ulog");
            // b.ulog is a single raw message element in the format the reader accepts; its
            // ErrorsSummary level appears last in the list below.
            File.WriteAllText(b, "<message level=\"ErrorsSummary\" timestamp=\"2026-12-11T06:30:00.0000000Z\" system=\"Other\">summary</message>\n");
            return new[] { a, b };
        }

        [Fact]
        public void OpenReplaceRefreshAndClose()
        {
            string[] paths = WriteLogs();
            UniversalLogDataContext dc = new UniversalLogDataContext();
            Assert.False(dc.AnyFilesLoaded);
            dc.OpenFiles(paths, false);

            Assert.Equal(paths, dc.LoadedFileViewModels.Select(file => file.Filepath));
            // Messages are listed file by file in load order: a.ulog's three, then b.ulog's one.
            Assert.Equal(new[] { LogLevel.Messages, LogLevel.Warnings, LogLevel.Errors, LogLevel.ErrorsSummary }, dc.Messages.Select(m => m.Level));
            UniversalLogMessageViewModel first = dc.Messages[0];
            Assert.Equal(new[] { "CaptureLog", "Init", "starting <scene>", "a.ulog", paths[0] }, new[] { first.SystemContext, first.MessageContext, first.Message, first.FileContext, first.FilePath });
            // A warning written without a context has a null MessageContext.
            Assert.Null(dc.Messages[1].MessageContext);
            UniversalLogMessageViewModel last = dc.Messages[3];
            // The stored timestamp is read as UTC and shown in local time; Ticks reports that
            // local value's ticks.
            Assert.Equal(new DateTime(2026, 12, 11, 6, 30, 0, DateTimeKind.Utc).ToLocalTime(), last.LocalTimestamp);
            Assert.Equal(last.LocalTimestamp.Ticks, last.Ticks);

            File.AppendAllText(paths[1], "<message level=\"Messages\" timestamp=\"2026-12-11T06:31:00.0000000Z\" system=\"Other\">more</message>\n");
            // Opening an already loaded file with false ignores it, so the appended line is not
            // read and the count stays 4; with true the file is reloaded and the count becomes 5,
            // while the file list keeps its order.
            dc.OpenFiles(new[] { paths[1] }, false);
            Assert.Equal(4, dc.Messages.Count);
            dc.OpenFiles(new[] { paths[1] }, true);
            Assert.Equal(5, dc.Messages.Count);
            Assert.Equal(paths, dc.LoadedFileViewModels.Select(file => file.Filepath));

            File.AppendAllText(paths[0], "<message level=\"Warnings\" timestamp=\"2026-12-11T06:32:00.0000000Z\" system=\"CaptureLog\">later</message>\n");
            // RefreshFiles rereads every file; "later" has the newest timestamp yet sits at index
            // 3, right after a.ulog's other messages, which shows grouping by file rather than by
            // time.
            dc.RefreshFiles();
            Assert.Equal("later", dc.Messages[3].Message);
            Assert.Equal(6, dc.Messages.Count);

            // Over a.ulog only: two warnings ("warping" and "later"), one error, and no entry at
            // all for a level with no messages.
            dc.UpdateVisibleCounts(dc.Messages.Where(m => m.FileContext == "a.ulog"));
            Assert.Equal(2, dc.VisibleCounts[LogLevel.Warnings]);
            Assert.Equal(1, dc.VisibleCounts[LogLevel.Errors]);
            Assert.False(dc.VisibleCounts.ContainsKey(LogLevel.ErrorsSummary));

            dc.CloseAllFiles();
            Assert.False(dc.AnyFilesLoaded);
            Assert.Empty(dc.Messages);
        }

        [Fact]
        public void ZipOpensAndSaveRoundTrips()
        {
            string[] paths = WriteLogs();
            string zip = Path.Combine(m_Folder, "logs.ulogzip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (string path in paths)
                    archive.CreateEntryFromFile(path, Path.GetFileName(path));
            }
            UniversalLogDataContext dc = new UniversalLogDataContext();
            // Each zip entry becomes a loaded file named after the entry, giving the same four
            // messages.
            dc.OpenFiles(new[] { zip }, false);
            Assert.Equal(new[] { "a.ulog", "b.ulog" }, dc.LoadedFileViewModels.Select(file => Path.GetFileName(file.Filepath)));
            Assert.Equal(4, dc.Messages.Count);

            // A new archive at the same path with only b.ulog loads just that file, so entries
            // from the earlier archive do not show up.
            File.Delete(zip);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(paths[1], "b.ulog");
            UniversalLogDataContext newer = new UniversalLogDataContext();
            newer.OpenFiles(new[] { zip }, false);
            Assert.Equal("b.ulog", Path.GetFileName(Assert.Single(newer.LoadedFileViewModels).Filepath));

            string saved = Path.Combine(m_Folder, "saved.ulog");
            // Saving writes the merged messages into one file; reopening it must give the same
            // level, time, contexts and text for each message.
            Assert.True(dc.SaveFile(saved));
            UniversalLogDataContext reopened = new UniversalLogDataContext();
            reopened.OpenFiles(new[] { saved }, false);
            Func<UniversalLogMessageViewModel, string> text = m => string.Join("|", m.Level, m.LocalTimestamp.Ticks, m.SystemContext, m.MessageContext, m.Message);
            Assert.Equal(dc.Messages.Select(text), reopened.Messages.Select(text));

            // A target in a folder that does not exist makes SaveFile return false rather than
            // throw.
            Assert.False(dc.SaveFile(Path.Combine(m_Folder, "missing", "folder", "saved.ulog")));
        }
    }
}
