/*
 * Loads newsfeed definitions and tag mappings from an XML file under the tools root, then decides
 * whether the news dialog should appear. All state is static, so loadFeeds must run first: it
 * replaces newsFeeds and tags and then calls setFeedHasUpdated. That method compares each feed
 * file's write time with a last-seen timestamp kept in a file in the temp folder. The
 * ShowOnlyNewPosts user setting chooses between always showing the dialog and showing it only when
 * a feed has changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SF = LORVIVIO.TechArt.Newsfeed.Properties.Settings;
using System.Xml.Linq;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.TechArt.Newsfeed
{
    class FeedManger
    {
        const string newsfeedPath = @"docs/TechArt/NewsFeeds/...";
        static P4 p4;

        /// <summary>
        /// Set by setFeedHasUpdated; callers read it after loadFeeds to decide whether to open the
        /// window.
        /// </summary>
        public static bool showDialog { get; set; }
        static DateTime Lastseen { get; set; }
        public static List<FeedDef> newsFeeds { get; set; }
        /// <summary>
        /// Maps each tag's text to its userType attribute.
        /// </summary>
        public static Dictionary<string, string> tags { get; set; }

        public static void loadFeeds()
        {
            // New collections on each call, so a reload keeps no entries from an earlier load.
            newsFeeds = new List<FeedDef>();
            tags = new Dictionary<string, string>();
            string sourceFile = Path.Combine(Config.g_Config.ToolsRoot, "wildwest", "etc", "config", "general", "newsFeeds.xml");
            XmlDocument doc = new XmlDocument();
            using (StreamReader sr = new StreamReader(sourceFile))
            {
                doc.Load(sr);
            }
            XmlNode documentElement = doc.DocumentElement;

            // .//newsFeed matches newsFeed elements at any depth below the root, in document
            // order.
            XmlNodeList nodeList = documentElement.SelectNodes(".//newsFeed");
            foreach (XmlNode node in nodeList)
            {
                FeedDef feedDef = new FeedDef(node);
                newsFeeds.Add(feedDef);
            }

            //Sync feeds
            syncFeeds();

            nodeList = documentElement.SelectNodes(".//settings/tags/tag");
            foreach (XmlNode node in nodeList)
            {
                string tagType = node.InnerText;
                string userType = node.Attributes["userType"].Value;
                // Dictionary.Add throws if two tag elements have the same text, and a tag without
                // a userType attribute fails on the null attribute.
                tags.Add(tagType, userType);
            }
            loadFeedSettings();
            setFeedHasUpdated();
        }

        public static void syncFeeds()
        {
            List<string> clist = new List<string>();
            foreach (FeedDef feed in newsFeeds)
            {
                clist.Add(feed.url.Replace(@"\", "/").Replace("x:", "/"));
            }
            clist.ToArray();
        }

        public static bool loadFeedSettings()
        {

            return (bool)SF.Default["ShowOnlyNewPosts"];

        }

        /// <summary>
        /// Save persists the value in the user settings, so later runs read it back through
        /// loadFeedSettings.
        /// </summary>
        public static void saveFeedSettings(bool value)
        {
            SF.Default["ShowOnlyNewPosts"] = value;
            SF.Default.Save();
        }

        static void setFeedHasUpdated()
        {
            showDialog = true;
            string tmpFilePath = Path.Combine(Path.GetTempPath(), "Newsfeed.cfg");
            // On the first run there is no timestamp file, so the method records the current time
            // and turns ShowOnlyNewPosts on for this session without saving it.
            if (!(File.Exists(tmpFilePath)))
            {
                writeTimeStamp(tmpFilePath, DateTime.Now);
                SF.Default["ShowOnlyNewPosts"] = true;
                showDialog = true;
                return;
            }

            // Example: with LastSeen at 10:00 and a feed file written at 11:00, Compare returns
            // less than zero, so the dialog shows and the stamp moves to now. If no file is newer,
            // showDialog stays false.
            if ((bool)SF.Default["ShowOnlyNewPosts"])
            {
                XDocument doc = XDocument.Load(tmpFilePath);
                Lastseen = Convert.ToDateTime(doc.Descendants("LastSeen").First().Value);
                showDialog = false;
                foreach (var feed in newsFeeds)
                {
                    FileInfo fileinfo = new FileInfo(feed.url);
                    int result = DateTime.Compare(Lastseen, fileinfo.LastWriteTime);
                    if (result < 0)
                    {
                        showDialog = true;
                        // This runs once for each newer feed; each write replaces the file, so
                        // only the latest time is kept.
                        writeTimeStamp(tmpFilePath, DateTime.Now);
                    }
                }
            }
            else
                showDialog = true;
        }

        /// <summary>
        /// Overwrites cfgFile with a NewsFeed/LastSeen element. The time is written in the current
        /// culture's format, which Convert.ToDateTime parses back in setFeedHasUpdated.
        /// </summary>
        static void writeTimeStamp(string cfgFile, DateTime dateTime)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(cfgFile, settings))
            {
                XDocument doc = new XDocument(
                    new XElement("NewsFeed", new XElement("LastSeen", dateTime.ToString()))
                    );
                doc.WriteTo(writer);
            }
        }
    }
}
