/*
 * Holds the small state objects that MainContent's callbacks capture, each pairing the data for
 * one deferred action with the method that performs it: resetting stored trade-account passwords,
 * confirming a reconnect, showing announcement, blacklist and error dialogs, checking permission
 * expiry, and bringing a launched app to the front. The app-launch types are chained:
 * ProcessWindowState reaches AppLoadingState, which reaches ExecuteAppState, and that chain
 * carries the owner control, the loading dialog and timer, and the app's saved layout.
 * BringAppWindowToFront blocks while it polls and sleeps, and it hands its UI steps to the owner's
 * dispatcher through BeginInvoke. Almost every method catches its own exceptions and logs them, so
 * a failing step does not reach the caller. The nested types use MainContent members such as
 * GrayWindow, TACRegion and loginWin without an instance, so those members are static.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using I4Framework;
using Newtonsoft.Json.Linq;
using ReadINI;
using QuasaVan;
using System.Management;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        private sealed partial class MemberMessageState
        {
            /// <summary>
            /// Searches both account lists for the account whose broker name contains BrokerName
            /// and whose account equals LoginID. For a match it resets the password through
            /// TradeAccountAPI and clears the copy held in the list item. The foreach casts every
            /// child to AccountListItem, so a child of any other type throws, and the catch then
            /// ends the whole search.
            /// </summary>
            internal void ResetAccountPasswords()
            {
                try
                {
                    foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                    {
                        // The broker test is a substring match and the account test is exact. For
                        // example, BrokerName "ABC" matches an item named "ABC Securities". The
                        // break stops at the first match, so at most one item per panel is reset.
                        if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                        {
                            TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                            Func.SystemLogger(Define.LogStatus.Info, wn, new string[] { "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account });
                            item.password = "";
                            break;
                        }
                    }
                    // The second panel is searched on its own, so the same login can be reset once
                    // in each panel.
                    foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                    {
                        if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                        {
                            TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                            Func.SystemLogger(Define.LogStatus.Info, wn, new string[] { "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account });
                            item.password = "";
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Shows the announcement on wn from the message's date, time, title, text and URL
            /// fields, and logs any exception instead of letting it reach the dispatcher.
            /// </summary>
            internal void ShowAnnouncementSafe()
            {
                try
                {
                    wn.ShowAnnouncement(date, time, MsgTitle, msg, URL);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Captures the broker name, broker ID and originating message so a reconnect prompt can be
        /// shown later and, if confirmed, can reconnect that one login.
        /// </summary>
        private sealed class ReconnectState
        {
            public string broker_name;
            public string BrokerID;
            public MemberMessageState messageState;

            /// <summary>
            /// Asks the user whether to reconnect the broker login named in the prompt text, for
            /// example "BrokerName LoginID". Only an explicit Yes (DialogResult true) triggers
            /// DisconnectAndConnect. A closed or refused dialog does nothing.
            /// </summary>
            internal void ConfirmReconnect()
            {
                try
                {
                    DialogWindow dialog = new DialogWindow(DialogWindow.MSG_CODE.TRADE_AUTO_RECONNECT, true, "", broker_name + " " + messageState.LoginID, true);
                    try
                    {
                        // The main window becomes the owner only when it is meant to be shown and
                        // is already loaded, because a window cannot own a dialog before it is
                        // loaded.
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        // With MainWindowPostfix "4" the dialog is centered on the screen even
                        // when it has an owner.
                        if (MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If assigning the owner fails, the dialog is shown centered and with its
                        // own taskbar button, so it can still be found without an owner window.
                        Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                    }
                    // Topmost keeps the modal prompt above other applications while ShowDialog
                    // blocks this callback.
                    dialog.Topmost = true;
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, messageState.LoginID);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, messageState.wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Holds the connection whose stored password should be reset, plus the message that led to
        /// the reset, used for logging.
        /// </summary>
        private sealed class ResetPasswordState
        {
            public SystemManager.ConnectionData connData;
            public MemberMessageState messageState;

            /// <summary>
            /// Chooses the broker ID to reset: SelectBrokerID when it is set, otherwise BrokerID,
            /// and only the first entry of a comma list. For example, "A01,B02" becomes "A01". The
            /// ID is passed to TradeAccountAPI together with the investor ID.
            /// </summary>
            internal void ResetPassword()
            {
                try
                {
                    string brokerId = connData.SelectBrokerID;
                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                    {
                        brokerId = connData.BrokerID;
                    }
                    // IndexOf greater than zero means a comma after the first character. A string
                    // starting with a comma, such as ",B02", is passed through unsplit. An empty
                    // BrokerID gives -1 and is passed as is, and a null one throws into the catch.
                    if (brokerId.IndexOf(",") > 0)
                    {
                        brokerId = brokerId.Split(new char[] { ',' })[0];
                    }
                    TradeAccountAPI.ResetAccountPassword(brokerId, connData.InventorID);
                    // The log records the raw BrokerID and SelectBrokerID rather than the chosen
                    // brokerId, so the reset ID has to be worked out from the two.
                    Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, messageState.wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Has the same fields and the same reset steps as ResetPasswordState, as a separate type
        /// for a second callback.
        /// </summary>
        private sealed class SecondResetPasswordState
        {
            public SystemManager.ConnectionData connData;
            public MemberMessageState messageState;

            /// <summary>
            /// Uses the same selection as ResetPasswordState: SelectBrokerID, else BrokerID, cut at
            /// the first comma when that comma is not the first character. It then resets that
            /// broker's stored password for the investor.
            /// </summary>
            internal void ResetPassword()
            {
                try
                {
                    string brokerId = connData.SelectBrokerID;
                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                    {
                        brokerId = connData.BrokerID;
                    }
                    if (brokerId.IndexOf(",") > 0)
                    {
                        brokerId = brokerId.Split(new char[] { ',' })[0];
                    }
                    TradeAccountAPI.ResetAccountPassword(brokerId, connData.InventorID);
                    Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, messageState.wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Carries the blacklist mode string and the message text to show in the blacklist window.
        /// </summary>
        private sealed class BlackListState
        {
            public string EnableBlackListProcess;
            public MemberMessageState messageState;

            /// <summary>
            /// Reuses the blacklist window when one is already showing and loaded, otherwise opens
            /// a new modal one. In either path mode "2" closes the system whatever the user chose.
            /// Any other mode closes it only when the dialog result is true.
            /// </summary>
            internal void ShowBlackListWindow()
            {
                try
                {
                    if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                    {
                        // Refreshes the open window with the newest mode and text instead of
                        // stacking a second window.
                        BlackListWindow.self.SetData(EnableBlackListProcess, messageState.MsgText);
                        BlackListWindow.self.Topmost = true;
                        if (EnableBlackListProcess == "2")
                        {
                            Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "MsgCode=-268 --> CloseSystem by force" });
                            messageState.wn.CloseSystem(true, false, true);
                        }
                        else if (BlackListWindow.self != null)
                        {
                            // This reads the existing window's DialogResult as it stands now.
                            // Nothing here waits for the user.
                            if (BlackListWindow.self.DialogResult == true)
                            {
                                Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "MsgCode=-268 --> CloseSystem by user" });
                                messageState.wn.CloseSystem(true, false, true);
                            }
                        }
                    }
                    else
                    {
                        // New-window path: ShowDialog below blocks until the user closes the
                        // window, and only then are the mode and the result checked.
                        BlackListWindow window = new BlackListWindow(EnableBlackListProcess, messageState.MsgText);
                        try
                        {
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            window.ShowInTaskbar = true;
                        }
                        window.Topmost = true;
                        window.ShowDialog();
                        // Mode "2" is checked before DialogResult, so in that mode the user's
                        // choice has no effect.
                        if (EnableBlackListProcess == "2")
                        {
                            Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "MsgCode=-268 --> CloseSystem by force" });
                            messageState.wn.CloseSystem(true, false, true);
                        }
                        else if (window.DialogResult == true)
                        {
                            Func.SystemLogger(Define.LogStatus.Info, messageState.wn, new string[] { "MsCode=-268 --> CloseSystem by user" });
                            messageState.wn.CloseSystem(true, false, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, messageState.wn, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Holds the permission-ID map keyed by region, plus the owner used for logging, so a
        /// background result can update the shared membership-expiry fields.
        /// </summary>
        private sealed class PermissionExpireState
        {
            public Dictionary<string, string> dict_expire;
            public MainContent owner;

            /// <summary>
            /// Looks up the permission ID for the current TACRegion, asks memberAPI for its expiry
            /// and updates the shared days-left fields. A missing region or a non-numeric ID leaves
            /// every field unchanged. An expiry string that cannot be parsed throws and is only
            /// logged.
            /// </summary>
            internal void CheckPermissionExpire()
            {
                try
                {
                    string value = "";
                    if (dict_expire.TryGetValue(TACRegion, out value))
                    {
                        int permissionId = 0;
                        if (int.TryParse(value, out permissionId))
                        {
                            string expire = memberAPI.GetPermissionExpire(permissionId);
                            Trace.WriteLine("GetPermissionExpire(" + permissionId.ToString() + ") = " + expire);
                            // The expiry is reformatted as "yyyy/MM/dd" for display. Today is
                            // formatted and parsed again so that its time of day is dropped and
                            // left.Days counts whole calendar days.
                            DateTime expireDate = Convert.ToDateTime(expire);
                            expire = expireDate.ToString("yyyy/MM/dd");
                            DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                            TimeSpan left = expireDate.Subtract(today);
                            // int.MinValue marks that no expiry has been stored yet. Later calls
                            // replace the stored value only with a smaller count, so the soonest
                            // expiry among calls wins.
                            if (member_left_day == int.MinValue || left.Days < member_left_day)
                            {
                                member_left_day = left.Days;
                                // A date already passed gives a negative count, which is stored as
                                // 0. For example, 3 days overdue becomes 0.
                                if (member_left_day < 0)
                                {
                                    member_left_day = 0;
                                }
                                member_expire = expire;
                                // Under 7 days left sets is_member_expired. For example, an expiry
                                // 5 days ahead stores 5 and sets the flag, while 10 days stores 10
                                // and leaves it. The flag is only ever set to true here, never
                                // cleared.
                                if (member_left_day < 7)
                                {
                                    is_member_expired = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Carries the detail text of an error, plus the owner used for logging, for a
        /// single-button error dialog.
        /// </summary>
        private sealed class ErrorDialogState
        {
            public string error_msg_detail;
            public MainContent owner;

            /// <summary>
            /// Shows error_msg_detail in a modal dialog that has only its Yes/OK button, 350 units
            /// wide.
            /// </summary>
            internal void ShowErrorDialog()
            {
                try
                {
                    QuasaVan.DialogWindow dialog = new QuasaVan.DialogWindow(false);
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    // A loaded login window takes ownership over the main window, so the error
                    // appears over whichever window the user is looking at during login.
                    if (loginWin.IsLoaded)
                    {
                        dialog.Owner = loginWin;
                    }
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.txtBlock1.Text = error_msg_detail;
                    dialog.Width = 350d;
                    dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Shared launch context for one app start. It holds the control that owns the dispatcher,
        /// an optional external loading window, the saved layout, the app's ID, executable path and
        /// name, and whether this launch restores a previously open app.
        /// </summary>
        private sealed class ExecuteAppState
        {
            public MainContent owner;
            public DialogWindow loadingWin;
            public MainContent.layout_appid app;
            public string appId;
            public string exeFileName;
            public string appName;
            public bool restoreOpenApp;

            /// <summary>
            /// Removes the gray overlay with no conditions.
            /// </summary>
            internal void ClearGrayWindow()
            {
                try
                {
                    GrayWindow(false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Removes the gray overlay only when no external loading window is open. This leaves
            /// the overlay in place while another loading window still covers the launch.
            /// </summary>
            internal void ClearGrayWindowIfNoLoading()
            {
                try
                {
                    if (loadingWin == null || !loadingWin.IsLoaded)
                    {
                        GrayWindow(false);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, owner, new string[] { "[ExecuteApp] 3-1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Tells the user that appName is not running, using dialog code 60.
            /// </summary>
            internal void ShowAppNotRunningDialog()
            {
                try
                {
                    DialogWindow dialog = new DialogWindow(60, true, appName, "", true);
                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        // If assigning the owner fails, the dialog is centered, gets a taskbar
                        // button and takes the app's login-window title from the resources plus
                        // the postfix for the current culture, so it stands alone without an
                        // owner.
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    dialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Holds the loading timer and loading dialog of one launch, next to the launch context
        /// they belong to.
        /// </summary>
        private sealed class AppLoadingState
        {
            public System.Threading.Timer appLoadingTimer;
            public DialogWindow loadingDialog;
            public ExecuteAppState executeState;

            /// <summary>
            /// Disposes the timer, closes the dialog and sets both to null, so a later call skips
            /// them. It then asks the owner to enable the app's list item again. For example, appId
            /// "12" sends the command "EnableAppListItem12". That command is sent on every call
            /// while appId is not empty.
            /// </summary>
            private void ReleaseLoading()
            {
                if (appLoadingTimer != null)
                {
                    appLoadingTimer.Dispose();
                    appLoadingTimer = null;
                }
                if (loadingDialog != null)
                {
                    loadingDialog.Close();
                    loadingDialog = null;
                }
                if (executeState.appId != "")
                {
                    Func.SendMessage(executeState.owner, Define.MessageType.Command, null, "EnableAppListItem" + executeState.appId);
                }
            }

            /// <summary>
            /// Releases the loading timer and dialog only when no external loading window is open.
            /// The gray overlay is left untouched.
            /// </summary>
            internal void ReleaseLoadingIfIdle()
            {
                try
                {
                    if (executeState.loadingWin == null || !executeState.loadingWin.IsLoaded)
                    {
                        ReleaseLoading();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { "[ExecuteApp] 3-3 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Removes the overlay and then releases the timer and dialog, without checking for a
            /// loading window.
            /// </summary>
            internal void ResetLoading()
            {
                try
                {
                    GrayWindow(false);
                    ReleaseLoading();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Same steps as ResetLoading, but only when no external loading window is open.
            /// </summary>
            internal void ResetLoadingIfIdle()
            {
                try
                {
                    if (executeState.loadingWin == null || !executeState.loadingWin.IsLoaded)
                    {
                        GrayWindow(false);
                        ReleaseLoading();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }

            /// <summary>
            /// Has the same condition and steps as ResetLoadingIfIdle.
            /// </summary>
            internal void ResetLoadingOnTimeout()
            {
                try
                {
                    if (executeState.loadingWin == null || !executeState.loadingWin.IsLoaded)
                    {
                        GrayWindow(false);
                        ReleaseLoading();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Tracks one started process and the window handle found for it, so the process window can
        /// be brought forward and its saved placement applied.
        /// </summary>
        private sealed class ProcessWindowState
        {
            public ProcessStartInfo psinfo;
            public IntPtr hwnd;
            public Process eprocess;
            public AppLoadingState loadingState;

            /// <summary>
            /// Runs off the UI thread because it sleeps while it waits for the process's window.
            /// Once it has a handle it shows and focuses that window and restores the layout on
            /// another thread. If no handle appears it looks for an already running copy of the
            /// same executable, and it tells the user when none exists. Every UI step is posted to
            /// the owner's dispatcher. When the file name contains "TickDownloader.exe", the window
            /// search is skipped and only the outer finally runs.
            /// </summary>
            internal void BringAppWindowToFront()
            {
                ExecuteAppState executeState = loadingState.executeState;
                try
                {
                    if (!psinfo.FileName.Contains("TickDownloader.exe"))
                    {
                        MyProcess2 finder = new MyProcess2();
                        hwnd = finder.FindWindowsHandle(eprocess.Id);
                        // This polls every 100 ms until a window handle appears, for at most
                        // 60 seconds. The loop also ends when a call throws, for example
                        // GetProcessById after the process has exited.
                        int polls = 0;
                        while (hwnd == IntPtr.Zero && polls++ < 600)
                        {
                            try
                            {
                                Thread.Sleep(100);
                                eprocess.Refresh();
                                // Each loop looks the process up again by ID after Refresh, so its
                                // state is current before the handle search.
                                eprocess = Process.GetProcessById(eprocess.Id);
                                hwnd = finder.FindWindowsHandle(eprocess.Id);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { "[ExecuteApp] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                                break;
                            }
                        }
                        // The overlay is cleared once polling ends, whether or not a handle was
                        // found.
                        executeState.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(executeState.ClearGrayWindowIfNoLoading));
                        try
                        {
                            if (hwnd != IntPtr.Zero)
                            {
                                // Windows limits SetForegroundWindow to processes that have
                                // received recent input, so an empty key event is sent just before
                                // the window is shown with command 5 and focused.
                                keybd_event(0, 0, 0u, 0);
                                Win32.ShowWindow(hwnd, 5);
                                Win32.SetForegroundWindow(hwnd);
                                // The layout is restored on its own thread because RestoreLayout
                                // sleeps between attempts.
                                new Thread(new ThreadStart(RestoreLayout)).Start();
                            }
                            else
                            {
                                bool found = false;
                                // No handle means the started process may have handed off to a
                                // copy that was already running. WMI supplies each process's
                                // executable path, and the join on process ID pairs those paths
                                // with live Process objects.
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                {
                                    using (ManagementObjectCollection results = searcher.Get())
                                    {
                                        var processes = Process.GetProcesses().Join(
                                            results.Cast<ManagementObject>(),
                                            p => p.Id,
                                            mo => Convert.ToInt32(mo["ProcessId"]),
                                            (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });
                                        foreach (var item in processes)
                                        {
                                            try
                                            {
                                                // The path must equal exeFileName exactly, including
                                                // letter case. Only the first match is brought
                                                // forward. Errors for a single process are ignored
                                                // so the search can go on.
                                                if (item.Path != null && item.Path == executeState.exeFileName)
                                                {
                                                    found = true;
                                                    keybd_event(0, 0, 0u, 0);
                                                    Win32.ShowWindow(finder.FindWindowsHandle(item.Process.Id), 5);
                                                    Win32.SetForegroundWindow(finder.FindWindowsHandle(item.Process.Id));
                                                    break;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                if (!found)
                                {
                                    executeState.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(executeState.ShowAppNotRunningDialog));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { "[ExecuteApp] 3-2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        finally
                        {
                            // When restoring a previously open app, this release step is skipped.
                            if (!executeState.restoreOpenApp)
                            {
                                executeState.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(loadingState.ReleaseLoadingIfIdle));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { "[ExecuteApp] 4 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
                finally
                {
                    // The outer finally checks the loading window on this background thread, then
                    // posts a full reset that removes the overlay and releases the timer and
                    // dialog. It runs even after an exception or for TickDownloader.exe. After an
                    // earlier release the timer and dialog are already null, so only the enable
                    // command is sent again.
                    if (executeState.loadingWin == null || !executeState.loadingWin.IsLoaded)
                    {
                        executeState.owner.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(loadingState.ResetLoading));
                    }
                }
            }

            /// <summary>
            /// Makes four passes (attempt 0 to 3). Each pass waits 500 ms and applies the saved
            /// placement again, but only while the layout exists and the process still reports a
            /// main window, so the placement holds if the app moves its own window while starting
            /// up.
            /// </summary>
            internal void RestoreLayout()
            {
                ExecuteAppState executeState = loadingState.executeState;
                try
                {
                    for (int attempt = 0; attempt <= 3; attempt++)
                    {
                        if (executeState.app != null && eprocess.MainWindowHandle != IntPtr.Zero)
                        {
                            Thread.Sleep(500);
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { attempt.ToString() + "............restore layout size & position " + executeState.appId + " ProcessID=" + eprocess.Id.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............X=" + executeState.app.x.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............Y=" + executeState.app.y.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............Width=" + executeState.app.width.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............Height=" + executeState.app.height.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............Status=" + executeState.app.status.ToString() });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............MainWindowTitle=" + eprocess.MainWindowTitle });
                            Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............ProcessName=" + eprocess.ProcessName });
                            // The saved width and height hold the right and bottom edges, so the
                            // real size is their difference from x and y. For example, x=100 and
                            // width=900 give sizeX=800. Width and height both -1 means no saved
                            // layout, and nothing is applied.
                            int sizeX = executeState.app.width - executeState.app.x;
                            int sizeY = executeState.app.height - executeState.app.y;
                            if (executeState.app.width == -1 && executeState.app.height == -1)
                            {
                                Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............size error!! do not restore!!" });
                            }
                            else if (sizeX < 50 || sizeY < 50)
                            {
                                Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............size error!! just restore position" });
                                WINDOWPLACEMENT placement = default(WINDOWPLACEMENT);
                                // GetWindowPlacement and SetWindowPlacement require length to equal
                                // the structure's size before the call. The window keeps its
                                // current size.
                                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                                GetWindowPlacement(hwnd, ref placement);
                                // The current normal size comes from right minus left and bottom
                                // minus top. For example, a rect of (50,50,650,450) gives 600 by
                                // 400, so the new right edge is app.x+600 and the new bottom is
                                // app.y+400.
                                int curWidth = placement.rcNormalPosition.Width - placement.rcNormalPosition.X;
                                int curHeight = placement.rcNormalPosition.Height - placement.rcNormalPosition.Y;
                                // status is passed straight into showCmd, so the saved value is a
                                // Win32 show command.
                                placement.showCmd = executeState.app.status;
                                placement.rcNormalPosition.X = executeState.app.x;
                                placement.rcNormalPosition.Y = executeState.app.y;
                                placement.rcNormalPosition.Width = executeState.app.x + curWidth;
                                placement.rcNormalPosition.Height = executeState.app.y + curHeight;
                                bool ret = SetWindowPlacement(hwnd, ref placement);
                                Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............ret=" + ret.ToString() + " ProcessID=" + eprocess.Id.ToString() });
                            }
                            else
                            {
                                // Full restore: the saved edges and show state are written as they
                                // are, without first reading the current placement.
                                WINDOWPLACEMENT placement = default(WINDOWPLACEMENT);
                                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                                placement.showCmd = executeState.app.status;
                                placement.rcNormalPosition.X = executeState.app.x;
                                placement.rcNormalPosition.Y = executeState.app.y;
                                placement.rcNormalPosition.Width = executeState.app.width;
                                placement.rcNormalPosition.Height = executeState.app.height;
                                bool ret = SetWindowPlacement(hwnd, ref placement);
                                Func.SystemLogger(Define.LogStatus.Info, executeState.owner, new string[] { "............ret=" + ret.ToString() + " ProcessID=" + eprocess.Id.ToString() });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { "[ExecuteApp] 3-1-1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Carries the Win32 error from a failed process start, plus the launch's loading state, so
        /// the UI cleanup and the message to the user can be posted together.
        /// </summary>
        private sealed class StartErrorState
        {
            public System.ComponentModel.Win32Exception ex2;
            public AppLoadingState loadingState;

            /// <summary>
            /// Does the same cleanup as ResetLoadingIfIdle, written out inline: when no external
            /// loading window is open it removes the overlay, releases the timer and dialog and
            /// enables the app list item again. It then shows the error message in a message box
            /// titled with appName, but only for native error code 740. Other start errors are not
            /// shown.
            /// </summary>
            internal void HandleStartError()
            {
                ExecuteAppState executeState = loadingState.executeState;
                try
                {
                    if (executeState.loadingWin == null || !executeState.loadingWin.IsLoaded)
                    {
                        GrayWindow(false);
                        if (loadingState.appLoadingTimer != null)
                        {
                            loadingState.appLoadingTimer.Dispose();
                            loadingState.appLoadingTimer = null;
                        }
                        if (loadingState.loadingDialog != null)
                        {
                            loadingState.loadingDialog.Close();
                            loadingState.loadingDialog = null;
                        }
                        if (executeState.appId != "")
                        {
                            Func.SendMessage(executeState.owner, Define.MessageType.Command, null, "EnableAppListItem" + executeState.appId);
                        }
                    }
                    if (ex2.NativeErrorCode == 740)
                    {
                        MessageBox.Show(ex2.Message, executeState.appName, MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, executeState.owner, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Groups the type, code and text fields of a command message.
        /// </summary>
        private struct MemberAPICommandMsgStruct
        {
            public int MsgType;
            public int MsgCode;
            public string MsgString;
        }

        /// <summary>
        /// Groups the topic string and its integer and string parameters.
        /// </summary>
        private struct MemberAPIOnSetTopicStruct
        {
            public string strTopic;
            public int lParam;
            public string strParam;
            public string pvparam;
        }

        /// <summary>
        /// Eight 16-bit fields in the order of the Win32 SYSTEMTIME structure. A C# struct is laid
        /// out sequentially by default, so it can be passed to native time functions.
        /// </summary>
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// The Win32 last-input structure. cbSize must be set to the structure's size before
        /// calling GetLastInputInfo, and dwTime then receives the tick count of the last input
        /// event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// Mirrors Win32 WINDOWPLACEMENT field for field. The four ints of System.Drawing.Rectangle
        /// line up with a Win32 RECT's left, top, right and bottom, so in rcNormalPosition, Width
        /// holds the right edge and Height holds the bottom edge.
        /// </summary>
        [Serializable]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }
    }
}
