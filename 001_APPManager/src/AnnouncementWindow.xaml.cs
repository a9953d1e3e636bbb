/*
 * Shows announcements in a list box with the newest entry at the top, and opens an entry's link
 * when that entry is double-clicked.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>公告：最新的在最上面；雙擊有網址的公告即開啟網頁</summary>
    public partial class AnnouncementWindow : Window
    {
        public AnnouncementWindow()
        {
            InitializeComponent();
        }

        public void AddMessage(string date, string time, string title, string msg, string url)
        {
            // The url is kept in the panel's Tag so the double-click handler can read it back from
            // the selected item; an empty url is stored as it is and later ignored.
            StackPanel item = new StackPanel { Tag = url, Margin = new Thickness(2, 4, 2, 4) };
            // Trim drops the joining space when only one of date and time is given; the title
            // always follows two spaces, even when date and time are both empty.
            item.Children.Add(new TextBlock { Text = (date + " " + time).Trim() + "  " + title, FontWeight = FontWeights.Bold });
            item.Children.Add(new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap });
            // Inserting at index 0 instead of appending is what keeps the most recent message on
            // top.
            listBox.Items.Insert(0, item);
        }

        public void ClearMessage()
        {
            listBox.Items.Clear();
        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            StackPanel item = listBox.SelectedItem as StackPanel;
            // Only a non-empty string Tag reaches Process.Start; entries added without a url do
            // nothing on double-click.
            if (item != null && item.Tag is string && (string)item.Tag != "")
                Process.Start(new ProcessStartInfo((string)item.Tag));
        }
    }
}
