/*
 * Shows the user's trade accounts in two sorted grids, logged-in and not logged-in, and lets the
 * user log each account in or out, delete it, change its password, and set auto-login and
 * settlement-message options. The window keeps its rows in static collections, so other code can
 * reach the single live instance through self and call UpdateDataStatus and RefreshView.
 * UpdateDataStatus moves rows between the two grids by Status. DoLogInOut turns a row into a
 * Logout or Login call on MainContent.TradeAccountAPI. DisconnectAndConnect logs an account out
 * and marks it, so that UpdateDataStatus logs it back in once its status returns to 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using I4Framework;
using QuasaVan;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Windows.Controls.Primitives;
using TCMemberLoginAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ConnectionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConnectionWindow : Window
    {

        /// <summary>
        /// Set to the most recently constructed window. The static members RefreshView and the
        /// reconnect flow reach the window through this field, so it stays null until the first
        /// window is built.
        /// </summary>
        public static ConnectionWindow self = null;
        // 交易帳號登入狀態
        public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
        // 交易帳號未登入狀態
        public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
        /// <summary>
        /// Sorted views over the two static collections. They are rebuilt by every constructor
        /// call. The filter and RefreshView act on whichever views were built last.
        /// </summary>
        public static ListCollectionView view = null;
        public static ListCollectionView view_login = null;
        /// <summary>
        /// Joins the trade password, the quote account and the quote password into one login
        /// string, and splits the stored password returned by GetAccountPassword back into those
        /// parts.
        /// </summary>
        public static string separator = "\\\\|||//";
        /// <summary>
        /// Rows logged out by DisconnectAndConnect that are waiting to log in again.
        /// UpdateDataStatus removes a row from this list and calls DoLogInOut on it once the row's
        /// Status reaches 0.
        /// </summary>
        List<ConnectionData> list_disconnectAndConnect = new List<ConnectionData>();

        /// <summary>
        /// The rule order below matters: each later visibility rule overrides an earlier one. For
        /// example, the add button is first hidden when both URLs are empty, but the OEM branch can
        /// show it again.
        /// </summary>
        public ConnectionWindow()
        {
            InitializeComponent();
            self = this;

            // 交易帳號登入狀態
            view_login = new ListCollectionView(connDatas_login);
            // Descending Status puts status 2 rows above status 1 rows. The remaining keys order
            // rows by broker, investor name and ID.
            view_login.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Descending));
            view_login.SortDescriptions.Add(new SortDescription("BrokerName", ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new SortDescription("InventorName", ListSortDirection.Ascending));
            view_login.SortDescriptions.Add(new SortDescription("InventorID", ListSortDirection.Ascending));
            dataGrid_login.ItemsSource = view_login;

            // 交易帳號未登入狀態
            view = new ListCollectionView(connDatas);
            view.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("BrokerName", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("InventorName", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("InventorID", ListSortDirection.Ascending));
            dataGrid.ItemsSource = view;

            // Closing is cancelled and the window hidden, so this one instance and its static row
            // collections stay in use for the life of the app.
            this.Closing += ConnectionWindow_Closing;
            this.Loaded += ConnectionWindow_Loaded;

            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called explicitly so that the close button and the title bar of the template,
            // including the dark style set just above, are wired to their handlers.
            this.OnApplyTemplate();
            // 開戶網址與券商清單網址皆為空時隱藏開戶按鈕
            string openAccountUrl = Func.GetAppGlobalPermanentData("OpenAccountUrl", "");
            string brokerListUrl = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
            if (openAccountUrl == "" && brokerListUrl == "")
                btn_add.Visibility = Visibility.Hidden;

            dataGrid_login.SelectionChanged += dataGrid_login_SelectionChanged;
            dataGrid.SelectionChanged += dataGrid_SelectionChanged;
            if (Common.version_type == Common.VersionType.AlgoStarsOEM && !MainContent.TCSystemName.StartsWith("AlgoMaster"))
            {
                btn_add.Visibility = Visibility.Hidden;
                if (MainContent.TCSystemName.StartsWith("GALAXY"))
                    btn_add.Visibility = Visibility.Visible;

                // 代理帳號設定 開戶按鈕
                if (Func.GetAppGlobalPermanentData("ShowOpenAccount", "") == "1")
                    btn_add.Visibility = Visibility.Visible;
            }
            this.KeyDown += ConnectionWindow_KeyDown;

            if (MainContent.TCSystemName.StartsWith("QUANERA"))
            {
                // Column 5 is collapsed in both grids by setting its width to 0 and hiding it. The
                // same index is used in both grids, so their column layouts must stay aligned.
                dataGrid.Columns[5].Width = 0;
                dataGrid_login.Columns[5].Width = 0;
                dataGrid.Columns[5].Visibility = Visibility.Hidden;
                dataGrid_login.Columns[5].Visibility = Visibility.Hidden;
            }

            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                dataGrid.Columns[4].Width = 0;
                dataGrid_login.Columns[4].Width = 0;
                dataGrid.Columns[4].Visibility = Visibility.Hidden;
                dataGrid_login.Columns[4].Visibility = Visibility.Hidden;
                dataGrid.Columns[5].Width = 0;
                dataGrid_login.Columns[5].Width = 0;
                dataGrid.Columns[5].Visibility = Visibility.Hidden;
                dataGrid_login.Columns[5].Visibility = Visibility.Hidden;

                // In this branch both columns 4 and 5 are removed and the extra message text is
                // shown.
                text_msg.Visibility = Visibility.Visible;
            }

            UpdateDataGridHeight();

            // 未開放自動登入或記住密碼時隱藏自動登入欄位
            string ff_autologin = Func.GetAppGlobalPermanentData("TradeAccountShowAutoLogin", "1");
            string ff_rememberpwd = Func.GetAppGlobalPermanentData("TradeAccountShowRememberPwd", "1");
            // Column 4 is hidden when either setting is anything other than "1". A missing setting
            // defaults to "1", which keeps the column visible.
            if (ff_autologin != "1" || ff_rememberpwd != "1")
            {
                dataGrid.Columns[4].Width = 0;
                dataGrid_login.Columns[4].Width = 0;
                dataGrid.Columns[4].Visibility = Visibility.Hidden;
                dataGrid_login.Columns[4].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Adjusts only the bottom margin of the logged-in grid: -4 when it has no rows, 0
        /// otherwise. It is called after the constructor and after every status move.
        /// </summary>
        public void UpdateDataGridHeight()
        {
            try
            {
                if (connDatas_login.Count == 0)
                {
                    dataGrid_login.Margin = new Thickness(0, 0, 0, -4);
                }
                else
                {
                    dataGrid_login.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ctrl+F toggles the filter bar. Hiding the bar also clears its text, and that clearing
        /// fires textBox_filter_TextChanged, which removes both filters.
        /// </summary>
        private void ConnectionWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.F)
                    {
                        if (stackPanel_filter.Visibility == Visibility.Visible)
                        {
                            stackPanel_filter.Visibility = Visibility.Hidden;
                            textBox_filter.Text = "";
                        }
                        else
                        {
                            stackPanel_filter.Visibility = Visibility.Visible;
                            textBox_filter.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This handler and the next one keep at most one selected row across the two grids:
        /// selecting a row in one grid clears the selection in the other.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid.SelectedItem != null)
                {
                    dataGrid_login.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void dataGrid_login_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dataGrid_login.SelectedItem != null)
                {
                    dataGrid.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the template's close button and title bar by their part names. A part missing from
        /// the current style is skipped. The base method is not called here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }

            Border bdrTitle = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitle != null)
            {
                bdrTitle.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Hides the window instead of closing it, then returns focus to the application's main
        /// window.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. That exception is
                // caught and logged.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Call this after the Status of any row changes. It walks snapshots of both collections,
        /// because rows are removed and added during the walk, and rechecks Contains for each row.
        /// Status 0 moves a row to the not-logged-in list. Status 1 or 2 moves it to the logged-in
        /// list. The first loop runs before the second, so a row moved down in the first loop keeps
        /// status 0 and is not moved back up.
        /// </summary>
        public void UpdateDataStatus()
        {
            try
            {
                // remove login
                foreach (ConnectionData connectionData_login in connDatas_login.ToList())
                {
                    if (connDatas_login.Contains(connectionData_login))
                    {
                        if (connectionData_login.Status == 0)
                        {
                            connDatas_login.Remove(connectionData_login);
                            connDatas.Add(connectionData_login);

                            // Second half of DisconnectAndConnect: the marked row has now reached
                            // status 0, so DoLogInOut takes its login branch and connects the
                            // account again.
                            if (list_disconnectAndConnect.Contains(connectionData_login))
                            {
                                list_disconnectAndConnect.Remove(connectionData_login);
                                DoLogInOut(connectionData_login);
                            }
                        }
                    }
                }
                // add login
                foreach (ConnectionData connectionData in connDatas.ToList())
                {
                    if (connDatas.Contains(connectionData))
                    {
                        if (connectionData.Status == 1 || connectionData.Status == 2)
                        {
                            connDatas.Remove(connectionData);
                            connDatas_login.Add(connectionData);
                        }
                    }
                }

                UpdateDataGridHeight();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Needs a constructed window, because self is dereferenced first. When self is null the
        /// exception is logged and nothing is refreshed.
        /// </summary>
        public static void RefreshView()
        {
            try
            {
                // Each grid gets two CommitEdit calls, so that an open cell edit and then its row
                // edit are both committed. A collection view cannot be refreshed while an edit is
                // still open.
                self.dataGrid_login.CommitEdit();
                self.dataGrid_login.CommitEdit();

                self.dataGrid.CommitEdit();
                self.dataGrid.CommitEdit();

                if (view_login != null)
                    view_login.Refresh();

                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads the remembered-password account list each time the window loads. DoLogInOut
            // and the auto-login checkbox both read that list.
            MainContent.ReadTradeAccountRememberPwd();

            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;
        }

        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive, so self and the static views remain
        /// valid for later calls.
        /// </summary>
        private void ConnectionWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// The button's Tag carries the row's ConnectionData. The connect and disconnect buttons
        /// both go through DoLogInOut, which picks login or logout from the row's current Status.
        /// </summary>
        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                ConnectionData cd = btn.Tag as ConnectionData;
                if (cd != null)
                {
                    Func.SystemLogger(Define.LogStatus.API, this, "[btn_connect_Click] BrokerID=" + cd.BrokerID + " SelectBrokerID = " + cd.SelectBrokerID + " InventorID = " + cd.InventorID);
                    DoLogInOut(cd);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_disconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                ConnectionData cd = btn.Tag as ConnectionData;
                if (cd != null)
                {
                    Func.SystemLogger(Define.LogStatus.API, this, "[btn_disconnect_Click] BrokerID=" + cd.BrokerID + " SelectBrokerID=" + cd.SelectBrokerID + " InventorID=" + cd.InventorID);
                    DoLogInOut(cd);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks for the first logged-in row whose SelectBrokerID and InventorID match. The broker
        /// ID is compared as given, without the fallback or comma split used by DoLogInOut. The row
        /// is marked once, even on repeated calls, and then logged out. The login that follows
        /// happens later, in UpdateDataStatus.
        /// </summary>
        public void DisconnectAndConnect(string brokerid, string account)
        {
            try
            {
                foreach (ConnectionData connectionData in connDatas_login.ToList())
                {
                    if (connectionData.SelectBrokerID == brokerid && connectionData.InventorID == account)
                    {
                        if (!list_disconnectAndConnect.Contains(connectionData))
                        {
                            list_disconnectAndConnect.Add(connectionData);
                        }
                        MainContent.TradeAccountAPI.Logout(connectionData.SelectBrokerID, connectionData.InventorID);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs a row out when Status is 2 and logs it in when Status is 0. Any other status skips
        /// both branches and reaches only the final password-clearing step.
        /// </summary>
        public void DoLogInOut(ConnectionData data)
        {
            try
            {
                // The effective broker ID is SelectBrokerID, or BrokerID when that is empty, cut
                // at the first comma. For example, an empty SelectBrokerID with BrokerID "A01,B02"
                // gives "A01". A comma at index 0 leaves the value unchanged, because the test is
                // > 0.
                string brokerID = data.SelectBrokerID;
                if (string.IsNullOrEmpty(data.SelectBrokerID))
                    brokerID = data.BrokerID;

                if (brokerID.IndexOf(",") > 0)
                    brokerID = brokerID.Split(',')[0];

                if (data.Status == 2)
                {
                    MainContent.TradeAccountAPI.Logout(brokerID, data.InventorID);
                    Func.SystemLogger(Define.LogStatus.API, this, "TradeAccountAPI.Logout BrokerID=" + brokerID + " InventorID=" + data.InventorID);

                    // In the JALRELOR build, logging out also clears auto-login when it is set, so
                    // the account does not log in again by itself.
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        if (MainContent.TradeAccountAPI.GetAutoLogin(brokerID, data.InventorID) != 0)
                        {
                            MainContent.TradeAccountAPI.SetAutoLogin(brokerID, data.InventorID, 0);
                            Func.SystemLogger(Define.LogStatus.API, this, "SetAutoLogin BrokerID=" + brokerID + " InventorID=" + data.InventorID + " AutoLogin=" + 0);
                        }
                    }
                }
                else if (data.Status == 0)
                {
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        // The JALRELOR login limit counts only logged-in accounts whose broker is
                        // not on an "AlgoTradeSIM" adapter, and a simulated broker is never
                        // blocked. For example, with MainContent.tradecc = 2 and two real accounts
                        // logged in, a third real login shows dialog 61 and returns.
                        if (!TradeAccount.dict_broker_adapter.ContainsKey(brokerID) || !TradeAccount.dict_broker_adapter[brokerID].StartsWith("AlgoTradeSIM"))
                        {
                            int tradecc = 0;        // 目前登入券商數(不包含模擬券商)
                            foreach (ConnectionData connData in connDatas_login)
                            {
                                if (!TradeAccount.dict_broker_adapter.ContainsKey(connData.SelectBrokerID) || !TradeAccount.dict_broker_adapter[connData.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                                {
                                    tradecc++;
                                }
                            }
                            if (MainContent.tradecc <= tradecc)
                            {
                                DialogWindow dialogWindow = new DialogWindow(61, true, "", "", true);
                                // Ownership setup may throw. When it does, the dialog falls back
                                // to a standalone, centered window that is shown in the taskbar
                                // and gets the login window title. It then opens modally, and the
                                // login attempt ends there.
                                try
                                {
                                    if (Application.Current.MainWindow.IsLoaded)
                                        dialogWindow.Owner = Application.Current.MainWindow;
                                    if (MainContent.MainWindowPostfix == "4")
                                        dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch (Exception)
                                {
                                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dialogWindow.ShowInTaskbar = true;
                                    dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                }
                                dialogWindow.ShowDialog();
                                // This early return also skips the password-clearing step at the
                                // end of the method.
                                return;
                            }
                        }
                    }

                    string encodePwd = "";
                    string encodePwd_Quote = "";
                    if (encodePwd == "xxxxxxxxxx" || encodePwd == "øøøøøøøøøø")
                        encodePwd = "";
                    if (encodePwd_Quote == "xxxxxxxxxx" || encodePwd_Quote == "øøøøøøøøøø")
                        encodePwd_Quote = "";

                    {
                        // Each character of the stored password is decrypted, converted to a
                        // signed byte, encoded by memberAPI.IceEncode, and the results are joined
                        // with "|". A decrypted character above 127 makes Convert.ToSByte throw.
                        // The outer catch logs that exception, and no login is made.
                        if (data.Password != null && data.Password != "" && data.Password != "xxxxxxxxxx" && data.Password != "øøøøøøøøøø")
                        {
                            string strPasswd = data.Password;
                            for (int i = 0; i < strPasswd.Length; i++)
                            {
                                char ch = Common.DecryptChar(strPasswd[i]);
                                if (encodePwd.Length > 0)
                                    encodePwd += "|";
                                encodePwd += MainContent.memberAPI.IceEncode(System.Convert.ToSByte(ch));
                            }
                        }
                        // The quote password is encoded the same way, into a separate "|"-joined
                        // string.
                        if (data.Password_Quote != null && data.Password_Quote != "" && data.Password_Quote != "xxxxxxxxxx" && data.Password_Quote != "øøøøøøøøøø")
                        {
                            string strPasswd = data.Password_Quote;
                            for (int i = 0; i < strPasswd.Length; i++)
                            {
                                char ch = Common.DecryptChar(strPasswd[i]);
                                if (encodePwd_Quote.Length > 0)
                                    encodePwd_Quote += "|";
                                encodePwd_Quote += MainContent.memberAPI.IceEncode(System.Convert.ToSByte(ch));
                            }
                        }

                        // The row counts as a simulated broker when its broker's adapter name
                        // begins with the simulation prefix. Such a row may use the stored
                        // password even when its account is not on the remembered list.
                        bool isSIM = false;
                        if (TradeAccount.dict_broker_adapter.ContainsKey(brokerID) && TradeAccount.dict_broker_adapter[brokerID].StartsWith("AlgoTradeSIM"))
                            isSIM = true;

                        if (encodePwd == "")
                        {
                            // 未輸入密碼時，改用已記住的帳號密碼
                            if ((MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + data.InventorID) || brokerID.ToUpper().StartsWith("ALGO")) || isSIM)
                            {
                                // The stored value is either a plain trade password or three parts
                                // joined by separator. For example, "P<sep>Q1<sep>QP" gives the
                                // trade password "P", trimmed, the quote account "Q1" and the
                                // quote password "QP". A value with fewer parts leaves the missing
                                // fields empty. The quote account is copied to the row only when
                                // the row's own quote account is empty.
                                string accountPassword = MainContent.TradeAccountAPI.GetAccountPassword(brokerID, data.InventorID);
                                if (accountPassword.IndexOf(separator) >= 0)
                                {
                                    string[] parts = accountPassword.Split(new string[] { separator }, StringSplitOptions.None);
                                    string strINInventor = "";
                                    string strQuotePassword = "";
                                    string strTradePassword = parts[0].Trim();

                                    if (parts.Length > 1) { strINInventor = parts[1]; }
                                    if (parts.Length > 2) { strQuotePassword = parts[2]; }

                                    encodePwd = strTradePassword;
                                    encodePwd_Quote = strQuotePassword;

                                    if (data.InventorID_Quote == "")
                                    {
                                        data.InventorID_Quote = strINInventor;
                                    }
                                }
                                else
                                    encodePwd = accountPassword;
                            }
                        }

                        // When the trade password is still empty, or a quote password is required
                        // and missing, the settings window opens with its login button visible.
                        // From there the user can enter credentials and log in. This check reads
                        // the row's NeedQuotePwd as it stood before the permission refresh below.
                        if (encodePwd == "" || (data.NeedQuotePwd == "1" && encodePwd_Quote == ""))
                        {
                            ConnectSettingWindow connectSettingWindow = new ConnectSettingWindow(data);
                            connectSettingWindow.Owner = this;
                            connectSettingWindow.btn_login.Visibility = Visibility.Visible;
                            connectSettingWindow.ShowDialog();
                            MainContent.GrayWindow(false);
                        }
                        else
                        {
                            // The broker's NeedQuotePwd permission overwrites the row's value. "0"
                            // or empty sends the trade password alone. Any other value sends trade
                            // password, quote account and quote password joined by separator.
                            string NeedQuotePwd = MainContent.TradeAccountAPI.GetPermission(brokerID, "NeedQuotePwd");
                            data.NeedQuotePwd = NeedQuotePwd;
                            if (data.NeedQuotePwd == "0" || data.NeedQuotePwd == "")
                            {
                                MainContent.TradeAccountAPI.Login(brokerID, data.InventorID, encodePwd, 0);
                                Func.SystemLogger(Define.LogStatus.API, this, "TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" + data.InventorID);
                            }
                            else
                            {
                                string account = encodePwd + separator + data.InventorID_Quote + separator + encodePwd_Quote;
                                MainContent.TradeAccountAPI.Login(brokerID, data.InventorID, account, 0);

                                Func.SystemLogger(Define.LogStatus.API, this, "TradeAccountAPI.Login BrokerID=" + brokerID + " InventorID=" + data.InventorID + " InventorID_Quote=" + data.InventorID_Quote);
                            }
                            this.Activate();
                        }
                    }
                }
                // Runs after every branch except the login-limit return. Accounts not on the
                // remembered list lose their entered passwords and quote account, so a later login
                // has to ask for them again.
                if (!MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + data.InventorID))
                {
                    data.Password = "";
                    data.Password_Quote = "";
                    data.InventorID_Quote = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// After the confirmation dialog returns true, the account is removed through memberAPI and
        /// a one-element JSON array announces it on the App_TradeAccountUpdate topic with type 2.
        /// For example: [{"BrokerID":"A01","InventorID":"123","InventorName":"N","Status":0}]. This
        /// handler does not remove the row from either collection.
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                ConnectionData cd = image.Tag as ConnectionData;
                if (cd != null)
                {
                    DialogWindow dialogWindow = new DialogWindow(35, true, "", "", true);
                    dialogWindow.Owner = this;
                    dialogWindow.ShowDialog();
                    if (dialogWindow.DialogResult == true)
                    {
                        MainContent.memberAPI.RemoveTradeAccount(cd.BrokerID, cd.InventorID);
                        Func.SystemLogger(Define.LogStatus.API, this, "memberAPI.RemoveTradeAccount BrokerID=" + cd.BrokerID + " InvestorID=" + cd.InventorID);

                        // The removal has already been sent at this point. A failure in building
                        // or publishing the update is logged on its own and does not undo the
                        // removal.
                        try
                        {
                            JArray jarr = new JArray();
                            JObject jobj = new JObject();
                            jobj["BrokerID"] = cd.BrokerID;
                            jobj["InventorID"] = cd.InventorID;
                            jobj["InventorName"] = cd.InventorName;
                            jobj["Status"] = 0;
                            jarr.Add(jobj);
                            string jstr = jarr.ToString(Formatting.None);
                            Func.SystemLogger(Define.LogStatus.API, this, "send topic App_TradeAccountUpdate " + 2 + " " + jstr);
                            object result = "";
                            MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 2, jstr, ref result);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the dialog's account label as BrokerName:brokerID-InventorID, using the same
        /// broker-ID fallback and comma cut as DoLogInOut. For example, "X:A01-123".
        /// </summary>
        private void image_changePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                ConnectionData cd = image.Tag as ConnectionData;

                string brokerID = cd.SelectBrokerID;
                if (string.IsNullOrEmpty(cd.SelectBrokerID))
                    brokerID = cd.BrokerID;

                if (brokerID.IndexOf(",") > 0)
                    brokerID = brokerID.Split(',')[0];

                if (cd != null)
                {
                    DialogWindow_ChangePassword dialogWindow = new DialogWindow_ChangePassword(0, false);
                    dialogWindow.m_broker_account = cd.BrokerName + ":" + brokerID + "-" + cd.InventorID;
                    dialogWindow.Title = Func.GetResource("SM.k147", "Change Trade Password").ToString();
                    dialogWindow.Owner = this;
                    dialogWindow.ShowInTaskbar = false;
                    dialogWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the per-account settings window, without the login button that DoLogInOut turns
        /// on.
        /// </summary>
        private void image_setting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                ConnectionData cd = image.Tag as ConnectionData;
                if (cd != null)
                {
                    // 密碼設定畫面
                    ConnectSettingWindow win = new ConnectSettingWindow(cd);
                    win.Owner = this;
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.OpenTradeAccount();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Keeps the shared settlement-message list keyed by BrokerID-InventorID. Unlike the
        /// auto-login key, this one uses BrokerID, not SelectBrokerID. The check state decides
        /// whether the key is added or removed, and duplicates are skipped. The whole list is then
        /// rewritten to DontShowSettlementMsg.txt, one key per line, replacing the file's contents.
        /// </summary>
        private void checkBox_autoCheckSettlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox autoCheckSettlement = sender as CheckBox;
                if (autoCheckSettlement.Tag != null)
                {
                    ConnectionData connectioning = autoCheckSettlement.Tag as ConnectionData;
                    if (autoCheckSettlement.IsChecked == true)
                    {
                        connectioning.AutoCheckSettlement = 1;
                        if (!MainContent.list_autoCheckSettlement_account.Contains(connectioning.BrokerID + "-" + connectioning.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Add(connectioning.BrokerID + "-" + connectioning.InventorID);
                            Func.SystemLogger(Define.LogStatus.API, this, "list_autoCheckSettlement_account Add " + connectioning.BrokerID + "-" + connectioning.InventorID);
                        }
                    }
                    else
                    {
                        connectioning.AutoCheckSettlement = 0;
                        if (MainContent.list_autoCheckSettlement_account.Contains(connectioning.BrokerID + "-" + connectioning.InventorID))
                        {
                            MainContent.list_autoCheckSettlement_account.Remove(connectioning.BrokerID + "-" + connectioning.InventorID);
                            Func.SystemLogger(Define.LogStatus.API, this, "list_autoCheckSettlement_account Remove " + connectioning.BrokerID + "-" + connectioning.InventorID);
                        }
                    }

                    StreamWriter sw = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                    foreach (string account in MainContent.list_autoCheckSettlement_account)
                    {
                        sw.WriteLine(account);
                    }

                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checking the box adds the account to the remembered-password list and saves that list
        /// when the account is new, then turns auto-login on. Unchecking only turns auto-login off
        /// and leaves the account on the remembered list. The broker ID follows the same fallback
        /// and comma cut as DoLogInOut.
        /// </summary>
        private void checkBox_autoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox autoLogin = sender as CheckBox;
                if (autoLogin.Tag != null)
                {
                    ConnectionData connectioning = autoLogin.Tag as ConnectionData;

                    if (connectioning != null)
                    {
                        string brokerID = connectioning.SelectBrokerID;
                        if (string.IsNullOrEmpty(connectioning.SelectBrokerID))
                        {
                            brokerID = connectioning.BrokerID;
                        }

                        if (brokerID.IndexOf(",") > 0)
                            brokerID = brokerID.Split(',')[0];

                        if (autoLogin.IsChecked == true)
                        {
                            if (!MainContent.list_broker_acc_remember_pwd.Contains(brokerID + "-" + connectioning.InventorID))
                            {
                                MainContent.list_broker_acc_remember_pwd.Add(brokerID + "-" + connectioning.InventorID);
                                MainContent.SaveTradeAccountRememberPwd();
                            }

                            MainContent.TradeAccountAPI.SetAutoLogin(brokerID, connectioning.InventorID, 1);
                            Func.SystemLogger(Define.LogStatus.API, this, "SetAutoLogin BrokerID=" + brokerID + " InventorID=" + connectioning.InventorID + " AutoLogin=" + 1);
                        }
                        else
                        {
                            MainContent.TradeAccountAPI.SetAutoLogin(brokerID, connectioning.InventorID, 0);
                            Func.SystemLogger(Define.LogStatus.API, this, "SetAutoLogin BrokerID=" + brokerID + " InventorID=" + connectioning.InventorID + " AutoLogin=" + 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_quoteSource_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Escape hides the window through the close-image handler, which does not use its
        /// arguments.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                image_close_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Empty text removes both filters outright. Any other text installs new filters through
        /// SetFilter.
        /// </summary>
        private void textBox_filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (textBox_filter.Text == "")
                {
                    view_login.Filter = null;
                    view.Filter = null;
                }
                else
                {
                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Captures the lowercased filter text once and installs the same predicate on both views.
        /// A row passes when its InventorID or InventorName contains the text, ignoring case. For
        /// example, "ab" matches an ID of "XAB12". Items that are not ConnectionData always pass.
        /// The guard tests only view, but both views are assigned.
        /// </summary>
        private void SetFilter()
        {
            if (view != null)
            {
                try
                {
                    string acc = textBox_filter.Text.ToLower();
                    view_login.Filter = delegate (object item)
                    {
                        if (acc == "")
                        {
                            return true;
                        }
                        ConnectionData connectionData = item as ConnectionData;

                        if (connectionData != null)
                        {
                            if (connectionData.InventorID.ToLower().Contains(acc) || connectionData.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }

                            return false;
                        }

                        return true;
                    };

                    view.Filter = delegate (object item)
                    {
                        if (acc == "")
                        {
                            return true;
                        }
                        ConnectionData connectionData = item as ConnectionData;

                        if (connectionData != null)
                        {
                            if (connectionData.InventorID.ToLower().Contains(acc) || connectionData.InventorName.ToLower().Contains(acc))
                            {
                                return true;
                            }

                            return false;
                        }

                        return true;
                    };

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Closes the filter bar. Clearing the text triggers textBox_filter_TextChanged, which
        /// removes both filters.
        /// </summary>
        private void btn_stop_filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                stackPanel_filter.Visibility = Visibility.Hidden;
                textBox_filter.Text = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
