/*
 * Keeps a newest-first list of notification entries, each a bordered title and message. AddMessage
 * builds an entry and stores its URL and app id in Tag. A left click reads them back to open the
 * URL or, when there is no URL, the system update page; a right click removes the entry.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// 訊息面板 (notifyWin)：系統列訊息一則一項，最新的在最上面；點一下開啟網址，
    /// 更新提示 (AppManager/TCore/PermanentData) 則開啟系統更新；右鍵移除。
    /// </summary>
    public partial class MessageBoxContainer : UserControl
    {
        public MessageBoxContainer()
        {
            InitializeComponent();
        }

        public void AddMessage(string title, string msg, string url, string appId, string ver)
        {
            // Tag is the two-element array {url, appId}, and item_MouseLeftButtonUp casts it back
            // by position.
            Border item = new Border { BorderBrush = System.Windows.Media.Brushes.LightGray, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(6), Tag = new[] { url, appId } };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap });
            item.Child = panel;
            item.MouseLeftButtonUp += item_MouseLeftButtonUp;
            item.MouseRightButtonUp += (s, e) => msg_stackPanel.Children.Remove(item);
            msg_stackPanel.Children.Insert(0, item);
            // Caps the list at 100 entries by trimming from the bottom, where the oldest entries
            // sit, so adding a 101st entry drops one.
            while (msg_stackPanel.Children.Count > 100)
                msg_stackPanel.Children.RemoveAt(msg_stackPanel.Children.Count - 1);
        }

        private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string[] tag = (string[])((Border)sender).Tag;
            // The URL takes precedence over the app id. An entry with no URL and an id other than
            // the three update ids does nothing when clicked.
            if (tag[0] != "")
                Process.Start(new ProcessStartInfo(tag[0]));
            else if (tag[1] == "AppManager" || tag[1] == "TCore" || tag[1] == "PermanentData")
                MainContent.self.menu_Click(MainContent.self.menu_systemUpdate, e);
        }
    }
}
