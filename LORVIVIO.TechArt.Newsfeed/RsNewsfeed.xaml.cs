/*
 * Newsfeed window whose checkbox starts from the stored ShowOnlyNewPosts setting and saves each
 * change when clicked.
 */
using System.Windows;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.TechArt.Newsfeed
{
    public partial class RsNewsfeed : RsMainWindow
    {
        public RsNewsfeed()
        {
            this.InitializeComponent();
            chkShowNewPosts.IsChecked = FeedManger.loadFeedSettings();
        }

        private void chkShowNewPosts_Click(object sender, RoutedEventArgs e)
        {
            FeedManger.saveFeedSettings((bool)chkShowNewPosts.IsChecked);
        }
    }
}
