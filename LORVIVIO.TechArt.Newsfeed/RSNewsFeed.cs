/*
 * Opens the newsfeed window on its own STA thread and returns true at once, without waiting for
 * the window. On that thread it loads the feeds. If the dialog is due or forced, it adds a browser
 * tab for each feed file that exists, in feed order, and then shows the window modally.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Controls;

namespace LORVIVIO.TechArt.Newsfeed
{
    public class RsNewsFeed
    {
        public static bool Show(String args = "#tag:MOBU", bool force = false)
        {
            Thread t = new Thread(() =>
        {
            RsNewsfeed window = new RsNewsfeed();
            FeedManger.loadFeeds();
            if (FeedManger.showDialog || force)
            {
                int i = 0;
                foreach (FeedDef feed in FeedManger.newsFeeds)
                {
                    if (File.Exists(feed.url))
                    {
                        TabItem tabItem = new TabItem();
                        tabItem.Header = feed.Name;
                        WebBrowser wb = new WebBrowser();
                        string filter = args;

                        if (feed.Name == "Development")
                        {
                            // The Development feed ignores args and always uses its own tag
                            // filter.
                            filter = "#tag:MOBO_DEV";
                        }

                        wb.Source = new Uri(string.Format("file:///{0}{1} readOnly:yes", feed.url, filter));
                        tabItem.Content = wb;
                        window.tabControl.Items.Insert(i, tabItem);
                        i++;
                    }
                }
                window.ShowDialog();
            }

        }
        );

            // WPF windows and the WebBrowser control need a single-threaded apartment thread.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            return true;

        }
    }
}
