/*
 * Handles the loss of the member API connection, the fetching of trade passwords and the prompting
 * for them, and updates to the history data path. AfterTCoreDisconnected resets the static login
 * and trade state on the calling thread, then queues dispatcher work items. These clear messages,
 * refresh the shown login ID, disable tray entries, switch pages, hide windows and finally
 * re-enable the login menu item. GetTradePassword caches a service string in TradePassword, which
 * ShowTradePasswordWindow searches before opening a prompt, and list_TradePasswordWindow keeps one
 * prompt per account. Every method logs exceptions through Func.SystemLogger instead of rethrowing
 * them.
 */
using APPManager.SystemManager;
using I4Framework;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using QuasaVan;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// msgCode reaches ShowMainWindow only when the main window is re-shown. The UI work is
        /// queued with BeginInvoke at the same Normal priority, so it runs in the order queued: the
        /// item that disables loginMenuItem runs before the later item that enables it again.
        /// </summary>
        private void AfterTCoreDisconnected(int msgCode = -1)
        {
            try
            {
                memberAPI_connected = false;
                // login_id is emptied before the queued items run, so the status bar and floating
                // control get an empty ID. MemberAPI_OnGeneralServiceUpdate also does nothing
                // while login_id is empty.
                MainContent.login_id = "";
                if (MainContent.list_broker_list != null)
                {
                    MainContent.list_broker_list.Clear();
                }
                MainContent.IsVisible = "";
                // The general and the s, f and o tradecc fields are all reset to -1 together.
                MainContent.tradecc = -1;
                MainContent.tradecc_s = -1;
                MainContent.tradecc_f = -1;
                MainContent.tradecc_o = -1;

                // The message panel and announcement window are WPF objects, so they are cleared
                // on the dispatcher thread rather than here.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        MainContent.messageBoxContainer.msg_stackPanel.Children.Clear();
                        if (MainContent.announceWin != null)
                        {
                            MainContent.announceWin.ClearMessage();
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                    }
                });

                // Only when MainWindowPostfix is "4" is the login ID pushed to the status bar and
                // floating control. Each is null-checked, since either may not exist.
                if (MainContent.MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            if (StatusBar.self != null)
                            {
                                StatusBar.self.ChangeLoginID(MainContent.login_id);
                            }
                            if (FloatingModeUserControl.self != null)
                            {
                                FloatingModeUserControl.self.ChangeLoginID(MainContent.login_id);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    });
                }

                Setting.DisableNoSystemSuspend();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        // The login entry is disabled and given the resource text APPM.k807. The
                        // last queued item sets Enabled back to true once this item and the next
                        // have run.
                        loginMenuItem.Enabled = false;
                        loginMenuItem.Text = Func.GetResource("APPM.k807").ToString();

                        foreach (Object m in MainContent.m_notifyIcon.ContextMenuStrip.Items)
                        {
                            System.Windows.Forms.ToolStripMenuItem ctm = m as System.Windows.Forms.ToolStripMenuItem;
                            if (ctm != null && ctm.Tag != null)
                            {
                                // Only menu items whose Tag reads "1" to "5" are disabled. An item
                                // with Tag "6", no Tag, or a type other than ToolStripMenuItem is
                                // left as it is.
                                if (ctm.Tag.ToString() == "1" || ctm.Tag.ToString() == "2" ||
                                    ctm.Tag.ToString() == "3" || ctm.Tag.ToString() == "4" ||
                                    ctm.Tag.ToString() == "5")
                                {
                                    ctm.Enabled = false;
                                }
                            }
                        }

                        // When windowSate is -3 the main window is neither hidden nor re-shown. In
                        // any other state it is hidden, and it is shown again with msgCode only if
                        // islogined is true.
                        if (MainContent.windowSate != -3)
                        {
                            Prop.MainWindow.Hide();
                            if (islogined)
                            {
                                ShowMainWindow(true, -1, -1, msgCode);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                    }

                    // This is a separate try, so an exception in the menu or main-window handling
                    // above does not stop the page switch, the data clearing or the window hiding.
                    try
                    {
                        // With ShowApps "1", page 1 is shown unless the postfix is "4", in which
                        // case no page is switched. Any other ShowApps value shows page 3.
                        if (ShowApps == "1")
                        {
                            if (MainWindowPostfix != "4")
                            {
                                ShowPage(1, 1, "", "");
                            }
                        }
                        else
                        {
                            ShowPage(3, 1, "", "");
                        }

                        // Broker, account and group tables, connection data and the page panels
                        // are emptied, so the next login repopulates them from scratch.
                        TradeAccount.dict_broker_name.Clear();
                        TradeAccount.dict_broker_canChangePwd.Clear();
                        TradeAccount.dict_account.Clear();
                        TradeAccount.hash_trade_account.Clear();
                        TradeAccount.hash_trade_account2.Clear();
                        TradeAccount.hash_trade_group_default.Clear();
                        TradeAccount.hash_trade_group.Clear();
                        ConnectionWindow.connDatas.Clear();
                        ConnectionWindow.connDatas_login.Clear();
                        page3.stackPanel1.Children.Clear();
                        page3.stackPanel2.Children.Clear();
                        page4.stackPanel1.Children.Clear();

                        if (appStoreWin != null) { appStoreWin.Hide(); }
                        if (connWin != null) { connWin.Hide(); }
                        if (helpWin != null) { helpWin.Hide(); }
                        if (announceWin != null) { announceWin.Hide(); }
                        if (quoteWin != null) { quoteWin.Hide(); }
                        if (priceWin != null) { priceWin.Hide(); }
                        // riskWin is hidden only in the TW version; in other versions it is left
                        // untouched here.
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            if (riskWin != null) { riskWin.Hide(); }
                        }
                        if (mcgoWin != null) { mcgoWin.Hide(); }
                        if (allSettingWin != null) { allSettingWin.Hide(); }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                    }
                });

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        loginMenuItem.Enabled = true;
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                    }
                });
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Sends the MC_DRM query through DoSomething and traces the time it was sent. The ref
        /// result is not read afterwards here.
        /// </summary>
        public static void GetMCDRM()
        {
            try
            {
                object result = "";
                MainContent.memberAPI.DoSomething(2, 0, "MC_DRM", ref result);

                Trace.WriteLine("memberAPI query MC_DRM " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// When memberAPI is null, TradePassword keeps its previous value. Otherwise it is replaced
        /// with the current TradePassword service string, which ShowTradePasswordWindow later
        /// searches.
        /// </summary>
        public static void GetTradePassword()
        {
            try
            {
                if (MainContent.memberAPI != null)
                {
                    MainContent.TradePassword = MainContent.memberAPI.GetGeneralService("TradePassword");
                    System.Diagnostics.Trace.WriteLine("TradePassword updated");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// With forceToShow, a prompt opens for broker_acc unless one for that account is already
        /// in list_TradePasswordWindow. Without it, the prompt also requires that TradePassword
        /// does not contain broker_acc. For example, if TradePassword contains A123, a call for
        /// A123 with forceToShow false opens nothing.
        /// </summary>
        public static void ShowTradePasswordWindow(string broker_acc, bool forceToShow = false, bool isShowDialog = false)
        {
            try
            {
                if (forceToShow == true)
                {
                    foreach (TradePasswordWindow w2 in list_TradePasswordWindow)
                    {
                        if (w2.m_broker_account == broker_acc)
                        {
                            return;
                        }
                    }

                    // The window is added to the list before it is shown, so a second call for the
                    // same account returns early even while a modal ShowDialog is still open.
                    TradePasswordWindow popup = new TradePasswordWindow();
                    list_TradePasswordWindow.Add(popup);
                    popup.m_broker_account = broker_acc;

                    if (isShowDialog)
                    {
                        // ShowDialog blocks the caller until the prompt closes. Show returns at
                        // once, and Activate brings the prompt to the front.
                        popup.ShowDialog();
                    }
                    else
                    {
                        popup.Show();
                        popup.Activate();
                    }
                }
                else
                {
                    // This branch repeats the forced path but first checks the cached
                    // TradePassword, so a stale cache decides whether the prompt appears. Calling
                    // GetTradePassword beforehand refreshes it.
                    if (MainContent.TradePassword.Contains(broker_acc) == false)
                    {
                        foreach (TradePasswordWindow w1 in list_TradePasswordWindow)
                        {
                            if (w1.m_broker_account == broker_acc)
                            {
                                return;
                            }
                        }

                        TradePasswordWindow popup = new TradePasswordWindow();
                        list_TradePasswordWindow.Add(popup);
                        popup.m_broker_account = broker_acc;

                        if (isShowDialog)
                        {
                            popup.ShowDialog();
                        }
                        else
                        {
                            popup.Show();
                            popup.Activate();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Runs only while a login ID is set and the History_DataPath service returns a non-empty
        /// string. The path is logged, then made absolute with DirectoryInfo.FullName, so a
        /// relative value resolves against the current directory. Apps are then told through the
        /// AppManager_SetHistoryDataPath message. An invalid path throws before the assignment, so
        /// History_DataPath keeps its old value and the error is logged.
        /// </summary>
        private static void MemberAPI_OnGeneralServiceUpdate()
        {
            try
            {
                if (login_id != "")
                {
                    string Path = memberAPI.GetGeneralService("History_DataPath");
                    if (Path != "")
                    {
                        Func.SystemLogger(Define.LogStatus.Debug, Application.Current, new string[] { "History_DataPath=" + Path });

                        History_DataPath = new DirectoryInfo(Path).FullName;
                        Func.SendMessage(Application.Current, Define.MessageType.NotifyAppToDo, null, "AppManager_SetHistoryDataPath");
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }
    }
}
