/*
 * A warning dialog whose DialogResult reports the choice: true from the close button, false from
 * continue. The static self and isShowingWindow let other code find an open instance; the flag is
 * set in the constructor and cleared when the window closes. SetData can refresh the text and
 * buttons of a window that is already open.
 */
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// 黑名單程式執行中的警告 (核心訊息 -268)：process 為 "2" 時只能關閉系統，否則可選擇繼續。
    /// 選擇關閉系統時 DialogResult 為 true。
    /// </summary>
    public partial class BlackListWindow : Window
    {
        public static BlackListWindow self = null;
        public static bool isShowingWindow = false;

        public BlackListWindow(string process, string msg)
        {
            InitializeComponent();
            self = this;
            isShowingWindow = true;
            SetData(process, msg);
        }

        public void SetData(string process, string msg)
        {
            text_msg.Text = msg;
            // A process value of "2" hides Continue, leaving Close as the only choice.
            btn_continue.Visibility = process == "2" ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            isShowingWindow = false;
        }
    }
}
