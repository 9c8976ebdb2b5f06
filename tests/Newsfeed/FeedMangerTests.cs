/*
 * Runs the newsfeed loader against a copy of a sample tools tree and checks the feeds and tags it
 * reads and when it decides to show its dialog. Environment variables point the loader at that
 * tree and at a temp folder of each call's choosing, where it keeps its Newsfeed.cfg settings
 * file; reusing one folder carries that state between loads.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Configuration;
using LORVIVIO.TechArt.Newsfeed;
using Xunit;

namespace FrontEnd.Tests.Newsfeed
{
    [Collection("game stand-in")]
    public class FeedMangerTests
    {
        /// <summary>
        /// Copied once per test run and shared by both tests; the second test changes the sample
        /// feeds' file times.
        /// </summary>
        private static readonly string Tree = CopySample();

        private static string CopySample()
        {
            string tree = Directory.CreateTempSubdirectory().FullName;
            cutsceneFrameCapture.CaptureTests.Copy(Path.Combine(cutsceneFrameCapture.CaptureTests.Repo, "LORVIVIO.TechArt.Newsfeed", "sample"), tree);
            return tree;
        }

        private static string Feed(string name)
        {
            return Path.Combine(Tree, "project", "docs", "TechArt", "NewsFeeds", name + ".html");
        }

        /// <summary>
        /// Runs loadFeeds on the sample tools root with a temp folder of its own, and returns that folder.
        /// </summary>
        private static string LoadFeeds(string temp = null)
        {
            temp = temp ?? Directory.CreateTempSubdirectory().FullName;
            // Path.GetTempPath reads TMPDIR on Unix, so the settings file goes into the chosen
            // folder; TMPDIR is restored even if loading throws, while the tools root variable
            // stays set.
            string oldTemp = Environment.GetEnvironmentVariable("TMPDIR");
            Environment.SetEnvironmentVariable(ConfigFactory.TOOLSROOT_VARIABLE, Path.Combine(Tree, "tools"));
            Environment.SetEnvironmentVariable("TMPDIR", temp);
            try
            {
                FeedManger.loadFeeds();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMPDIR", oldTemp);
            }
            return temp;
        }

        [Fact]
        public void FeedsAndTagsAreRead()
        {
            LoadFeeds();
            Assert.Equal(new[] { "General", "Development" }, FeedManger.newsFeeds.Select(feed => feed.Name));
            Assert.Equal(Path.GetFullPath(Feed("General")), Path.GetFullPath(FeedManger.newsFeeds[0].url));
            Assert.Equal("developer", FeedManger.tags["#tag:MOBO_DEV"]);
        }

        [Fact]
        public void DialogShowsOnFirstRunNewPostsOrWhenAllPostsAreWanted()
        {
            string temp = LoadFeeds();
            // With no settings file yet, the first load shows the dialog and writes Newsfeed.cfg.
            Assert.True(FeedManger.showDialog);
            string lastSeen = Path.Combine(temp, "Newsfeed.cfg");
            Assert.True(File.Exists(lastSeen));

            // Saving true and making both feeds two days older than the settings file means the
            // next load has nothing new and shows no dialog.
            FeedManger.saveFeedSettings(true);
            Assert.True(FeedManger.loadFeedSettings());
            File.SetLastWriteTime(Feed("General"), DateTime.Now.AddDays(-2));
            File.SetLastWriteTime(Feed("Development"), DateTime.Now.AddDays(-2));
            LoadFeeds(temp);
            Assert.False(FeedManger.showDialog);

            // A feed written after the last-seen file shows the dialog again, and the load
            // rewrites that file so it is not older than before.
            File.SetLastWriteTime(Feed("Development"), DateTime.Now.AddMinutes(1));
            DateTime before = File.GetLastWriteTime(lastSeen);
            LoadFeeds(temp);
            Assert.True(FeedManger.showDialog);
            Assert.True(File.GetLastWriteTime(lastSeen) >= before);

            File.SetLastWriteTime(Feed("Development"), DateTime.Now.AddDays(-2));
            // Saving false makes loadFeedSettings return false, and the dialog then shows even
            // though no feed is newer.
            FeedManger.saveFeedSettings(false);
            Assert.False(FeedManger.loadFeedSettings());
            LoadFeeds(temp);
            Assert.True(FeedManger.showDialog);
        }
    }
}
