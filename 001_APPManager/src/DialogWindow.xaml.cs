/*
 * Builds the application manager's message dialogs from a numeric code. The messages table gives a
 * title and a body, each formatted with the resource-resolved application name and extra text, and
 * confirmCodes decides whether the cancel button appears. The other constructors chain to the code
 * constructor, using code 0 when they set their own texts, and then override the title, the body
 * or the cancel button. Each dialog adds itself to list_all_dialogWindow when built and removes
 * itself when closed. The buttons close the dialog with a result, and for codes 1 and 83 they also
 * start the system update or stop the history data move.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// 應用程式管理員的訊息對話框：以訊息代碼決定標題、內容與按鈕。
    /// hasButtons 為 false 時不顯示按鈕 (處理中、關閉中的提示)；確認類的代碼才有取消按鈕。
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// The numeric values equal the message codes 78 and 1079, so the MSG_CODE constructor
        /// casts them straight to keys of the messages table.
        /// </summary>
        public enum MSG_CODE { TRADE_AUTO_RECONNECT = 78, NO_PWD_PERIOD = 1079 }
        /// <summary>Dialogs named by kind: change password, the MCgo add-on notice, loading (no buttons)</summary>
        public enum DialogType { ChangePassword, HelpAdditionalFunction, UpdateData }
        public enum BUTTONTYPE { OK, OKCancel }

        /// <summary>開啟中的對話框 (關閉即移除)</summary>
        public static List<DialogWindow> list_all_dialogWindow = new List<DialogWindow>();
        /// <summary>警示對話框的帳號 (代碼 46 以文字參數傳入) 與重複警示的次數</summary>
        public string broker_acc = "";
        public int count = 0;
        /// <summary>進度 (代碼 83 搬移歷史資料)</summary>
        public DialogData dialogData = new DialogData();
        public int m_type { get { return m_code; } }

        /// <summary>
        /// Holds progress for the code 83 dialog, and the constructor makes it the progress bar's
        /// DataContext. Each setter raises PropertyChanged with the property's name so the binding
        /// refreshes whenever a caller sets it.
        /// </summary>
        public class DialogData : System.ComponentModel.INotifyPropertyChanged
        {
            private double progressTotal;
            private double progressValue;
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public double ProgressTotal { get { return progressTotal; } set { progressTotal = value; Changed("ProgressTotal"); } }
            public double ProgressValue { get { return progressValue; } set { progressValue = value; Changed("ProgressValue"); } }
            private void Changed(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The message code the dialog was built with. The button handlers test it for 1 and 83,
        /// and it is 0 for dialogs built from a DialogType, a Define.DialogType or a BUTTONTYPE.
        /// </summary>
        public int m_code;
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string timeStamp = "";
        public string ExeFileName = "";

        /// <summary>代碼：標題、內容 ({0} 為應用程式名稱，{1} 為附加文字)</summary>
        private static readonly Dictionary<int, string[]> messages = new Dictionary<int, string[]>
        {
            { 1, new[] { "System Update", "Update the system now? All APPs will be closed and the system restarted." } },
            { 2, new[] { "APP Update", "{0} has a new version. Update it now?" } },
            { 4, new[] { "{0}", "{0} is loading..." } },
            { 6, new[] { "{0}", "Closing {0}..." } },
            { 8, new[] { "System Update", "A replacement version of the trading core is available for beta users only." } },
            { 10, new[] { "{0}", "{0} is not authorized to run (run key mismatch)." } },
            { 11, new[] { "{0}", "The installation of {0} is damaged and will be downloaded again." } },
            { 17, new[] { "Exit", "Close the system?" } },
            { 26, new[] { "System Update", "Beta versions are not fully tested. You will be offered them from now on." } },
            { 28, new[] { "Clear Data", "Clear the history data cache of the trading core?" } },
            { 35, new[] { "Delete Account", "Delete this trade account?" } },
            { 40, new[] { "MultiCharts", "Close all MultiCharts programs?" } },
            { 41, new[] { "MultiCharts", "The MultiCharts programs are closed." } },
            { 44, new[] { "Risk Control", "[ACCOUNT]: the net open position reached the limit of [VALUE]." } },
            { 46, new[] { "Risk Control", "[ACCOUNT]: the number of trades reached the alert of [VALUE]." } },
            { 47, new[] { "Risk Control", "The number of trades reached the limit. New orders are blocked." } },
            { 30, new[] { "{0}", "{0} is not installed." } },
            { 32, new[] { "Exit", "The system is closing..." } },
            { 37, new[] { "Trading Core", "The trading core stopped unexpectedly. Please check your working orders." } },
            { 42, new[] { "MultiCharts", "Please close MultiCharts first." } },
            { 49, new[] { "MultiCharts", "Change the hot month of the MultiCharts symbols?" } },
            { 53, new[] { "{0}", "You have no service key for {0}." } },
            { 57, new[] { "System Update", "A new system version is available. Update now?" } },
            { 58, new[] { "Invest Group", "Please enter a group name." } },
            { 59, new[] { "Invest Group", "The group name already exists." } },
            { 60, new[] { "{0}", "{0} did not start." } },
            { 61, new[] { "Trade Accounts", "The number of logged-in trade accounts reached its limit." } },
            { 62, new[] { "Tick Downloader", "The tick downloader is still running. Close it before exiting." } },
            { 67, new[] { "Import Layout", "Import the layout [LAYOUT]? All APPs will be closed." } },
            { 68, new[] { "Export Layout", "The layout was exported." } },
            { 69, new[] { "Restore Default Setting", "Restore the default layout and settings? All APPs will be closed." } },
            { 71, new[] { "Risk Control", "The order quantity is over the maximum of [VALUE]." } },
            { 72, new[] { "APP", "The APP is running too many instances." } },
            { 75, new[] { "{0}", "{0} is running. Close it?" } },
            { 76, new[] { "Risk Control", "The value is below the minimum." } },
            { 77, new[] { "Risk Control", "The value is over the maximum." } },
            { 78, new[] { "Reconnect", "The connection of {1} was lost. Reconnect now?" } },
            { 79, new[] { "History Cache", "Move the history data cache to the new folder? The tick downloader will be restarted." } },
            { 80, new[] { "History Cache", "The folder is not valid." } },
            { 81, new[] { "History Cache", "There is not enough free space on the drive." } },
            { 82, new[] { "History Cache", "The drive has less than 30 GB free. Move the history data cache anyway?" } },
            { 83, new[] { "History Cache", "Moving the history data cache..." } },
            { 1079, new[] { "Password", "Your password period is over. Please change your password." } },
            { 88, new[] { "Log out", "You have been logged out. Please log in again." } },
            { 91, new[] { "{0}", "{0} has reached its instance limit." } },
        };

        /// <summary>
        /// Codes whose dialog shows the cancel button (btn_no). Code 2 is excluded when its text is
        /// "1", and every other code collapses btn_no.
        /// </summary>
        private static readonly HashSet<int> confirmCodes = new HashSet<int> { 1, 2, 17, 28, 35, 40, 49, 57, 62, 67, 69, 75, 78, 79, 82, 83 };

        public DialogWindow(int code, bool hasButtons = true, string app = "", string text = "", bool setOwner = true)
        {
            InitializeComponent();
            m_code = code;
            appName = app;
            string[] message;
            // Codes missing from the table, 0 included, get an empty title and use the text
            // argument as the body, so the derived constructors start from an empty title.
            if (!messages.TryGetValue(code, out message))
                message = new[] { "", text };
            // The app and text arguments are resource keys that fall back to themselves, and their
            // resolved values fill {0} and {1} in the format strings. Example: code 78 with text
            // "X" that resolves to itself gives the body "The connection of X was lost. Reconnect
            // now?".
            string name = Func.GetResource(app, app).ToString();
            string extra = Func.GetResource(text, text).ToString();
            Title = Func.GetResource("App.Name", "APP Manager").ToString();
            // Code 57 shows the application name and the extra text as given, instead of the
            // table's title and body, whenever app or text is non-empty. Each of the two fields
            // falls back to the table on its own.
            text2.Text = code == 57 && app != "" ? name : string.Format(message[0], name, extra);
            text3.Text = code == 57 && text != "" ? extra : string.Format(message[1], name, extra);
            grid_buttons.Visibility = hasButtons ? Visibility.Visible : Visibility.Collapsed;
            // Code 2 with text "1" collapses the cancel button and leaves only OK for the
            // application update offer.
            btn_no.Visibility = confirmCodes.Contains(code) && !(code == 2 && text == "1") ? Visibility.Visible : Visibility.Collapsed;
            // The raw text argument is stored as the account for every code, not only for the risk
            // control alerts.
            broker_acc = text;
            progressBar.Visibility = code == 83 ? Visibility.Visible : Visibility.Collapsed;
            progressBar.DataContext = dialogData;
            // Adding here and removing on Closed limits list_all_dialogWindow to open dialogs,
            // including those closed through Close(bool).
            list_all_dialogWindow.Add(this);
            Closed += (s, e) => list_all_dialogWindow.Remove(this);
            // Owner is set only to a main window that is loaded and is not this dialog, because
            // WPF rejects an owner that has not been shown or that is the window itself.
            if (setOwner && Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Works the same as the code constructor with the enum's numeric value; for example,
        /// MSG_CODE.NO_PWD_PERIOD opens the code 1079 password dialog.
        /// </summary>
        public DialogWindow(MSG_CODE code, bool hasButtons, string app, string text, bool setOwner)
            : this((int)code, hasButtons, app, text, setOwner)
        {
        }

        /// <summary>登出確認、關閉中、仍有委託時的確認 ([count] 為委託數)</summary>
        public DialogWindow(Define.DialogType type, bool hasButtons)
            : this(0, hasButtons)
        {
            // The base call passes code 0 with an empty app and text, so both text fields start
            // empty and btn_no starts collapsed. Only WARNING and WarnBeforeCloseAlive turn the
            // cancel button on, and any other type keeps the empty texts.
            switch (type)
            {
                case Define.DialogType.WARNING:
                    text2.Text = "Log out";
                    text3.Text = "Log out now? All APPs will be closed.";
                    btn_no.Visibility = Visibility.Visible;
                    break;
                case Define.DialogType.WarnBeforeClose:
                    text2.Text = "Log out";
                    text3.Text = "Closing the APPs and the trading core...";
                    break;
                case Define.DialogType.WarnBeforeCloseAlive:
                    text2.Text = "Working Orders";
                    // This constructor leaves [count] in the text exactly as written.
                    text3.Text = "There are [count] working orders. Continue?";
                    btn_no.Visibility = Visibility.Visible;
                    break;
            }
        }

        public DialogWindow(DialogType type, bool hasButtons, string app, string text, bool setOwner)
            : this(0, hasButtons, app, text, setOwner)
        {
            // With code 0 the body is the text argument formatted by the base constructor.
            // ChangePassword replaces only the title and keeps that body.
            switch (type)
            {
                case DialogType.ChangePassword:
                    text2.Text = "Change Password";
                    break;
                case DialogType.HelpAdditionalFunction:
                    text2.Text = text;
                    text3.Text = "Remote assistance must be installed before " + text + " can be enabled.";
                    break;
                case DialogType.UpdateData:
                    text2.Text = app;
                    text3.Text = app + " is loading...";
                    break;
            }
        }

        public DialogWindow(BUTTONTYPE type, bool hasButtons, string app, string text, bool setOwner)
            : this(0, hasButtons, app, text, setOwner)
        {
            // Overrides the code-based rule, since code 0 always collapses btn_no.
            btn_no.Visibility = type == BUTTONTYPE.OKCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            // Close(true) runs first, so the system update starts only after the dialog's result
            // has been set.
            Close(true);
            // 系統更新的確認：呼叫端不看結果，由此執行更新
            if (m_code == 1)
                MainContent.DoSystemUpdate();
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // 搬移歷史資料時取消：複製執行緒在下一個檔案前停止
            if (m_code == 83)
                SystemManager.Setting.flag_abort_db_move = true;
            Close(false);
        }

        /// <summary>以對話框開啟時設定結果 (即關閉)，否則直接關閉</summary>
        private void Close(bool result)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog. WPF throws
            // InvalidOperationException for a window opened with Show, and the window is then
            // closed by the parameterless Window.Close, not by this method, so no result is kept.
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
