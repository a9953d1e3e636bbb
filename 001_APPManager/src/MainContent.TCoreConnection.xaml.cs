/*
 * Manages the link between this app manager and the TCore process and drives what happens around
 * it. ConnectTCore connects on a background STA thread, then passes the return code to the UI
 * thread, which retries, shuts the application down, or calls AfterTCoreConnected to show the
 * login window and start the remote-desktop and VM checks. TCLogInOut either logs out, which stops
 * Apps and then TCore and calls AfterTCoreDisconnected, or starts a new connection.
 * tcore_process_Exited reacts when the tracked TCore process ends. The shared static state
 * includes memberAPI, TCSystemName, loginWin, the retry counter and the auth-window fields.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Static handler for the Exited event of the tracked TCore process. Exit code 0 and any
        /// unlisted code stop Apps. For unlisted codes other than -1, the crash alert is shown
        /// first. The existing comment covers 259, which leaves Apps running. Exceptions are only
        /// logged.
        /// </summary>
        private static void tcore_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (tcore_process != null)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[tcore_process_Exited] TCore.exe exited ExitCode=" + tcore_process.ExitCode.ToString() });
                    // The code is read before the field is cleared, because tcore_process is set
                    // to null just below.
                    int exitCode = tcore_process.ExitCode;

                    // Detaches this handler and clears the field, so the same Process object can't
                    // raise this handler again and later code sees no tracked TCore process.
                    tcore_process.EnableRaisingEvents = false;
                    tcore_process.Exited -= tcore_process_Exited;
                    tcore_process = null;

                    bool isKillAppManager = true;
                    switch (exitCode)
                    {
                        case 0:
                            isKillAppManager = true;
                            break;
                        case 259://tcore尚未退出
                            isKillAppManager = false;
                            break;
                        default:
                            if (exitCode != -1)
                            {
                                // The alert must run on the UI thread. Wait() blocks this event
                                // thread until that dispatched call has finished, so Apps is
                                // stopped only after the alert code returns. Its exceptions are
                                // logged inside the lambda and don't reach the outer catch.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { try { ShowCrashOrderAlertMessage(); } catch (Exception ex) { I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace }); } })).Wait();
                            }
                            break;
                    }
                    if (isKillAppManager)
                    {
                        KillProcess("Apps", false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private static void SendBrokerListUrlDomain()
        {
            try
            {
                string brokerList = I4Framework.Func.GetAppGlobalPermanentData("BrokerListUrl", "");
                string domain = brokerList.Replace("http://", "").Replace("https://", "").Split('/')[0];
                if (brokerList.StartsWith("http://"))
                {
                    domain = "http://" + domain;
                }
                else if (brokerList.StartsWith("https://"))
                {
                    domain = "https://" + domain;
                }

                memberAPI.SetGeneralService("AppManager_PassCode", Common.pass_code);
                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[SetGeneralService] AppManager_PassCode set" });

                // JALRELOR systems always report "local" as the broker list domain, whatever
                // BrokerListUrl holds.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[SetGeneralService] AppManager_BrokerListDomain = local" });
                }
                else
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", domain);
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "[SetGeneralService] AppManager_BrokerListDomain = " + domain });
                }

                // BrokerMode falls back to "0" when the common property is not set.
                string BrokerMode = I4Framework.Func.GetAppCommonProperty("BrokerMode", "0").ToString();
                memberAPI.SetGeneralService("BrokerMode", BrokerMode);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Connects to TCore without blocking the caller. The worker thread performs the blocking
        /// connect and the wait for the update check, then queues the result handling to self's
        /// dispatcher. A failed connect that doesn't end the process calls this method again, and
        /// TCore_ReConnect_count limits those calls. Any exception on the worker thread removes the
        /// mouse hook and kills the current process.
        /// </summary>
        public static void ConnectTCore(bool isShowAppManager = true)
        {
            System.Threading.Thread thdManager = new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "[ConnectTCore] TCore Connect Start" });
                    // "." is the default host when TCHostAddress is not configured.
                    string tchost = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();

                    // The EndsWith guard stops the suffix from repeating when this method is
                    // called again on a retry. For example, "ABC" becomes "ABC_SIM" once and stays
                    // that way.
                    if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName = TCSystemName + "_SIM";
                    }
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "[ConnectTCore] memberAPI.Connect TCSystemName=" + TCSystemName });

                    int ret = memberAPI.Connect(tchost, TCSystemName);

                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "[ConnectTCore] TCore Connect Return = " + ret.ToString() });
                    // Polls every 200 ms until flag_CheckUpdate_1 is set elsewhere, so the rest of
                    // the connect flow waits for that step. If the flag never turns true, this
                    // thread never continues.
                    while (!MainContent.flag_CheckUpdate_1)
                    {
                        Thread.Sleep(200);
                    }
                    MainContent.FindTCoreProcess();

                    MainContent.TCoreLoginTime = 0;
                    // TryParse writes 0 on failure, so a missing or non-numeric TCoreLoginTime
                    // gives 0. Negative values are clamped to 0 below.
                    int.TryParse(I4Framework.Func.GetAppCommonProperty("TCoreLoginTime", "0").ToString(), out TCoreLoginTime);
                    if (MainContent.TCoreLoginTime < 0)
                    {
                        MainContent.TCoreLoginTime = 0;
                    }

                    MainContent.showManager = isShowAppManager;
                    object result = new object();
                    memberAPI.DoSomething(8, 120421, "", ref result);

                    // The return code is handled on the UI thread, because the branches show
                    // message boxes and create windows.
                    self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Codes are tested in order: -3, then -4, -5 or -2, then any other
                            // value up to 0, then 740. A return of -3 or 740 kills this process,
                            // so the retry logic below never runs for them. For -4, -5 and -2,
                            // TCore is stopped without a message box.
                            if (ret == -3)
                            {//TCore Init fail
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "TCore Unavailable (" + ret.ToString() + ")" });
                                System.Windows.MessageBox.Show(I4Framework.Func.GetResource("APPM.k960", "Can not connect to TCore").ToString());
                                KillProcess("TCore", false, true);
                                MouseHook.UnSetMouseHook();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }
                            else if (ret == -4 || ret == -5 || ret == -2)
                            {
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "TCore API Connect Timeout (" + ret.ToString() + ")" });
                                KillProcess("TCore", false, true);
                            }
                            else if (ret <= 0)
                            {//TCore Connect fail
                                System.Windows.MessageBox.Show("TCore API Connect Fail (" + ret.ToString() + ")");
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "TCore API Connect Fail (" + ret.ToString() + ")" });
                                KillProcess("TCore", false, true);
                            }
                            else if (ret == 740)
                            {
                                System.Windows.MessageBox.Show("ERROR_ELEVATION_REQUIRED (" + ret.ToString() + ")");
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, self, new string[] { "ERROR_ELEVATION_REQUIRED (" + ret.ToString() + ")" });
                                KillProcess("TCore", false, true);
                                MouseHook.UnSetMouseHook();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }

                            // Every non-positive code that reaches this point counts as one failed
                            // attempt. Attempts 1 and 2 reconnect. On attempt 3, Apps and then
                            // TCore are stopped. AfterTCoreConnected sets the counter back to 0
                            // after a success.
                            windowSate = ret;
                            if (ret <= 0)
                            {
                                TCore_ReConnect_count++;
                                if (TCore_ReConnect_count >= 3)
                                {
                                    // The && short-circuits: TCore is stopped here only if
                                    // stopping Apps returned true. If either call returns false,
                                    // the application is not killed and no new connect is started.
                                    if (KillProcess("Apps", false, true) && KillProcess("TCore", false, true))//砍掉正在運作的 Apps
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "TCore API 重連次數到達 " + TCore_ReConnect_count.ToString() + " 次，關閉系統" });
                                        KillProcess("TCore", false, true);
                                        MouseHook.UnSetMouseHook();
                                        Process.GetCurrentProcess().Kill();
                                    }
                                }
                                else
                                {
                                    MainContent.ConnectTCore(true);
                                }
                            }
                            else
                            {
                                AfterTCoreConnected();
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    MouseHook.UnSetMouseHook();
                    Process.GetCurrentProcess().Kill();
                }
            }));
            thdManager.SetApartmentState(ApartmentState.STA);
            thdManager.Start();
        }

        /// <summary>
        /// Sets Common.version_type. An explicit VersionType setting is mapped by the switch, and
        /// unknown names become Other. With no setting, a chain of checks is tried in order, and
        /// the first match wins. For example, a non-empty LoginWindowKey other than "Algo" gives
        /// MCTrader when NewAppManager is "2" and AlgoStarsOEM otherwise. With an empty key,
        /// NewAppManager "2" gives AlgoStars. If no check matches, version_type keeps its current
        /// value.
        /// </summary>
        private static void GetVersionType()
        {
            try
            {
                string VersionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "");
                if (VersionType == "")
                {
                    // A JALRELOR system name, or a version_type that is already JALRELOR, becomes
                    // MCTrader on this path.
                    if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        Common.version_type = Common.VersionType.MCTrader;
                    }
                    else
                    {
                        string LoginWindowKey = I4Framework.Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                        if (LoginWindowKey == "Algo")
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                        else if (LoginWindowKey != "")
                        {
                            if (MainContent.NewAppManager == "2")
                            {
                                Common.version_type = Common.VersionType.MCTrader;
                            }
                            else
                            {
                                Common.version_type = Common.VersionType.AlgoStarsOEM;
                            }
                        }
                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            Common.version_type = Common.VersionType.AlgoStars;
                        }
                        else if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TOUCAN"))
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                    }
                }
                else
                {
                    switch (VersionType)
                    {
                        case "Algo":
                            Common.version_type = Common.VersionType.AlgoStars;
                            break;
                        case "MCTrader":
                            Common.version_type = Common.VersionType.MCTrader;
                            break;
                        case "AlgoOEM":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        case "TW":
                            Common.version_type = Common.VersionType.TW;
                            break;
                        case "JALRELOR":
                            Common.version_type = Common.VersionType.JALRELOR;
                            break;
                        case "":
                            Common.version_type = Common.VersionType.AlgoStarsOEM;
                            break;
                        default:
                            Common.version_type = Common.VersionType.Other;
                            break;
                    }
                }
                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, null, new string[] { "[GetVersionType] version_type=" + Common.version_type.ToString() });
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful connect. It resets the retry counter and marks
        /// memberAPI as connected. It then either re-enables an existing login window's login and
        /// register actions or creates a TCoreLoginWindow4. Finally it closes the splash and start
        /// windows and, if the login window is hidden, shows it and starts the remote-desktop and
        /// VM checks.
        /// </summary>
        private static void AfterTCoreConnected()
        {
            try
            {
                TCore_ReConnect_count = 0;
                memberAPI_connected = true;
                if (loginWin != null)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "login window is not null -> enable login button" });
                    Common.loginData.LoginEnable = true;
                    Common.loginData.RegisterEnable = true;
                }
                else
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "login window is null -> create new login window" });

                    if (Common.version_type == Common.VersionType.TW)
                    {
                        loginWin = new TCoreLoginWindow4();
                    }
                    else
                    {
                        bool hasCommonProperty = false;
                        string loginWindowType = I4Framework.Func.GetAppCommonProperty("LoginWindowType", "").ToString();
                        // A LoginWindowType of "3" or "4" takes priority over version_type. Any
                        // other value falls through to the switch on version_type.
                        if (loginWindowType != "")
                        {
                            switch (loginWindowType)
                            {
                                case "3":
                                    loginWin = new TCoreLoginWindow4();
                                    hasCommonProperty = true;
                                    break;
                                case "4":
                                    loginWin = new TCoreLoginWindow4();
                                    hasCommonProperty = true;
                                    break;
                            }
                        }
                        if (!hasCommonProperty)
                        {
                            switch (Common.version_type)
                            {
                                case Common.VersionType.AlgoStars:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                case Common.VersionType.AlgoStarsOEM:
                                    if (MainWindowPostfix == "4")
                                    {
                                        loginWin = new TCoreLoginWindow4();
                                    }
                                    else
                                    {
                                        loginWin = new TCoreLoginWindow4();
                                    }
                                    break;
                                case Common.VersionType.MCTrader:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                case Common.VersionType.JALRELOR:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                case Common.VersionType.Other:
                                    loginWin = new TCoreLoginWindow4();
                                    break;
                                // AlgoStars404, AlgoSTEP and any unlisted version type create no
                                // login window in this switch.
                                case Common.VersionType.AlgoStars404:
                                case Common.VersionType.AlgoSTEP:
                                default:
                                    break;
                            }
                        }
                    }
                }

                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "CloseSplashScreen" });
                if (startWin != null)
                {
                    startWin.Close();
                    startWin = null;
                }
                I4Framework.Func.CloseSplashScreen();
                // The remote-desktop and VM checks start only when the login window was not
                // already visible. A repeat call while it is shown only closes the splash.
                if (loginWin.Visibility != Visibility.Visible)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "login window not visible -> show login window" });
                    if (m_notifyIcon != null)
                    {
                        m_notifyIcon.Visible = true;
                    }

                    loginWin.WindowState = System.Windows.WindowState.Normal;
                    loginWin.Show();
                    loginWin.Activate();

                    string EnableCheckRemoteDesktop = I4Framework.Func.GetAppGlobalPermanentData("EnableCheckRemoteDesktop", "0");
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "EnableCheckRemoteDesktop=" + EnableCheckRemoteDesktop });
                    if (EnableCheckRemoteDesktop == "1")
                    {
                        // Period 0 makes this a one-shot timer that fires at once.
                        // DoCheckRemoteDesktop reschedules it after each run, so later runs follow
                        // CheckRemoteDesktopTime.
                        if (IsRemoteDesktopTimer == null)
                        {
                            IsRemoteDesktopTimer = new System.Threading.Timer(DoCheckRemoteDesktop, null, 0, 0);
                        }
                        else
                        {
                            IsRemoteDesktopTimer.Change(0, 0);
                        }
                    }

                    string EnableCheckVM = I4Framework.Func.GetAppGlobalPermanentData("EnableCheckVM", "0");
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "EnableCheckVM=" + EnableCheckVM });
                    if (EnableCheckVM == "1")
                    {
                        string IsVM = memberAPI.GetGeneralService("IsVM");
                        I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "GetGeneralService IsVM=" + IsVM });
                        // "Y" alone or "Y," followed by an image key triggers the auth window. For
                        // "Y,abc", imageKey becomes "abc". For "Y", imageKey stays "".
                        if (IsVM == "Y" || IsVM.StartsWith("Y,"))
                        {
                            // The window is queued on the login window's dispatcher at
                            // ContextIdle, after any pending higher-priority dispatcher work.
                            loginWin.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    // This guard skips the window when one is already open. The
                                    // screen is locked before the modal dialog and unlocked only
                                    // after ShowDialog returns.
                                    if (remoteVirtualAuthWindow0 == null || remoteVirtualAuthWindow0.IsLoaded == false)
                                    {
                                        LockScreen();
                                        string[] str = IsVM.Split(',');
                                        string imageKey = "";
                                        if (str.Length > 1)
                                        {
                                            imageKey = str[1];
                                        }
                                        if (remoteVirtualAuthWindow0 == null)
                                        {
                                            remoteVirtualAuthWindow0 = new RemoteVirtualAuthWindow(0, imageKey);
                                        }
                                        remoteVirtualAuthWindow0.Owner = loginWin;
                                        remoteVirtualAuthWindow0.Topmost = true;
                                        remoteVirtualAuthWindow0.ShowDialog();
                                        // The field is cleared after the dialog closes, so the
                                        // next check builds a new window instead of reopening a
                                        // closed one.
                                        remoteVirtualAuthWindow0 = null;
                                        UnlockScreen();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        }
                    }
                }
                else
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "login window is visible -> do nothing" });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread. It hands the work to self's
        /// dispatcher, because it shows a modal window and uses UI state.
        /// </summary>
        private static void DoCheckRemoteDesktop(object state)
        {
            try
            {
                self.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        // When a remote session is detected and no auth window is open, the screen
                        // is locked and App_LockScreen is published before the modal dialog. After
                        // the dialog closes, the screen is unlocked and App_UnlockScreen is
                        // published.
                        if (CheckRemoteDesktop())
                        {
                            if (remoteVirtualAuthWindow1 == null || remoteVirtualAuthWindow1.IsLoaded == false)
                            {
                                LockScreen();
                                object result = null; memberAPI.TopicPublish("App_LockScreen", 0, "", ref result);
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "send Topic App_LockScreen" });
                                if (remoteVirtualAuthWindow1 == null)
                                {
                                    remoteVirtualAuthWindow1 = new RemoteVirtualAuthWindow(1);
                                }
                                remoteVirtualAuthWindow1.Topmost = true;
                                remoteVirtualAuthWindow1.ShowDialog();
                                remoteVirtualAuthWindow1 = null;
                                UnlockScreen();
                                result = null; memberAPI.TopicPublish("App_UnlockScreen", 0, "", ref result);
                                I4Framework.Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "send Topic App_UnlockScreen" });
                            }
                        }

                        // This code runs only after any modal dialog above has closed, so the
                        // timer is not restarted while the user is still in that dialog.
                        int nextCheckTime = 3600000; // 3600000 means 1hour
                        // A non-numeric CheckRemoteDesktopTime falls back to the default. The
                        // value is the delay in milliseconds until the next single run.
                        if (!int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("CheckRemoteDesktopTime", "3600000"), out nextCheckTime))
                        {
                            nextCheckTime = 3600000;
                        }
                        IsRemoteDesktopTimer.Change(nextCheckTime, 0);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Toggles the TCore session. When islogined is true it logs out. Otherwise it starts a new
        /// connection. Nothing happens when memberAPI is null. On logout, every non-main window is
        /// hidden first, and the ones that were visible are shown again if the logout is cancelled.
        /// </summary>
        public void TCLogInOut(bool showWarningMessage = true, int msgCode = -1)
        {
            try
            {
                if (memberAPI != null)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[TCLogInOut] islogined=" + islogined.ToString() });
                    if (islogined)
                    {
                        List<Window> hiddenWindows = new List<Window>();
                        bool loggedOut = false;
                        try
                        {
                            // Only windows that were visible are recorded, so restoring doesn't
                            // show windows that were already hidden. Any exception while walking
                            // the window list is ignored.
                            foreach (Window w in Application.Current.Windows)
                            {
                                if (w != Application.Current.MainWindow)
                                {
                                    if (w.IsVisible)
                                    {
                                        hiddenWindows.Add(w);
                                    }
                                    w.Hide();
                                }
                            }
                        }
                        catch (Exception ex) { }
                        if (Common.version_type == Common.VersionType.TW && MainContent.page9 != null)
                        {
                            // For the TW version with page9 loaded, a separate thread publishes
                            // command 7, waits one second, and saves the "Default" layout. It runs
                            // alongside the shutdown below, and its errors are swallowed.
                            Thread thdManagerNewinfo = new Thread(new ThreadStart(() =>
                            {
                                try
                                {
                                    object result = "";
                                    memberAPI.TopicPublish("AppManager_Command", 7, "", ref result);
                                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CloseSystem] AppManager_Command " + ((int)7).ToString() });
                                    System.Threading.Thread.Sleep(1000);
                                    MainContent.page9.SaveLayout("Default", false);
                                }
                                catch { }
                            }));
                            thdManagerNewinfo.Start();
                        }


                        // With the warning, the user must confirm. After confirming,
                        // CheckMCRunning returning true cancels the logout, and
                        // CheckAliveOrderFromTCore must return true before anything is stopped.
                        // Without the warning, shutdown starts at once and msgCode is passed to
                        // AfterTCoreDisconnected.
                        if (showWarningMessage)
                        {
                            DialogWindow w = new DialogWindow(Define.DialogType.WARNING, true);
                            try
                            {
                                // The main window becomes the owner only when it is allowed to
                                // show and is loaded. If reading it throws, the catch centres the
                                // dialog on screen, shows it in the taskbar and gives it the login
                                // window title.
                                if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    w.Owner = Application.Current.MainWindow;
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                w.ShowInTaskbar = true;
                                w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
                            }

                            w.ShowDialog();
                            // A null DialogResult, such as a dialog closed without a choice,
                            // counts as not confirmed.
                            if (w.DialogResult.HasValue ? w.DialogResult.Value : false)
                            {
                                if (CheckMCRunning())
                                {
                                    foreach (Window hw in hiddenWindows)
                                    {
                                        try { hw.Show(); } catch { }
                                    }
                                    return;
                                }

                                if (CheckAliveOrderFromTCore())
                                {
                                    isFirstLoadDefaultAppLayout = true;
                                    DialogWindow w2 = new DialogWindow(Define.DialogType.WarnBeforeClose, false);
                                    try
                                    {
                                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            w2.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            w2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        w2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                    // w2 is shown without blocking, so it stays on screen while
                                    // Apps and then TCore are stopped, and it is closed
                                    // afterwards.
                                    w2.Show();
                                    w2.Activate();

                                    MainContent.KillProcess("Apps", false, true);
                                    bool closeTCoreByAppManager = true;

                                    MainContent.KillProcess("TCore", closeTCoreByAppManager, true);
                                    w2.Close();
                                    AfterTCoreDisconnected();
                                    loggedOut = true;
                                }
                            }
                            // loggedOut is true only after a completed shutdown. Every other
                            // outcome of the confirmation path shows the hidden windows again.
                            if (!loggedOut)
                            {
                                foreach (Window hw in hiddenWindows)
                                {
                                    try { hw.Show(); } catch { }
                                }
                            }
                        }
                        else
                        {
                            isFirstLoadDefaultAppLayout = true;
                            DialogWindow w2 = new DialogWindow(Define.DialogType.WarnBeforeClose, false);
                            try
                            {
                                if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    w2.Owner = Application.Current.MainWindow;
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    w2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                w2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                            w2.Show();
                            w2.Activate();

                            MainContent.KillProcess("Apps", false, true);
                            bool closeTCoreByAppManager = true;

                            MainContent.KillProcess("TCore", closeTCoreByAppManager, true);
                            w2.Close();
                            AfterTCoreDisconnected(msgCode);
                        }
                    }
                    else
                    {
                        ConnectTCore(true);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Blocks the calling thread until every running process whose executable matches the TCore
        /// path registered for TCSystemName has exited. Each matching process is checked once per
        /// second. Errors are logged and end the wait.
        /// </summary>
        public static void WaitTCoreExit()
        {
            try
            {
                List<Process> tcoreProcessList = new List<Process>();
                Process[] processes = Process.GetProcesses();


                // The suffix is added here as in ConnectTCore, so the registry key matches the
                // simulation system name.
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName = TCSystemName + "_SIM";
                }

                object registryTCorePath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                // Registry.GetValue returns null when the key doesn't exist. In that case there is
                // nothing to wait for.
                if (registryTCorePath == null)
                {
                    return;
                }

                string tcorePath = registryTCorePath.ToString();
                foreach (Process p in processes)
                {
                    try
                    {
                        // Reading MainModule can throw for processes this app can't inspect. Those
                        // processes are skipped.
                        if (p.MainModule.FileName == tcorePath)
                        {
                            tcoreProcessList.Add(p);
                        }
                    }
                    catch (Exception ex) { }
                }

                foreach (Process p in tcoreProcessList)
                {
                    do
                    {
                        p.Refresh();
                        System.Threading.Thread.Sleep(1000);
                    } while (p.HasExited == false);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns false only when m_MarketingCount is above 0 and the user answers the warning
        /// dialog with false. A zero count, a dialog closed without a result, or an exception all
        /// return true, so the caller goes on closing.
        /// </summary>
        private static bool CheckAliveOrderFromTCore()
        {
            bool result = true;
            try
            {
                if (MainContent.m_MarketingCount > 0)
                {
                    DialogWindow w = new DialogWindow(Define.DialogType.WarnBeforeCloseAlive, true);
                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            w.Owner = I4Framework.Prop.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        w.ShowInTaskbar = true;
                        w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
                    }
                    // The "[count]" placeholder in the dialog text is replaced with the current
                    // count. For example, 3 produces "3" in that spot.
                    w.text3.Text = w.text3.Text.Replace("[count]", MainContent.m_MarketingCount.ToString());
                    w.ShowDialog();
                    if (w.DialogResult.HasValue)
                    {
                        if (w.DialogResult == false)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return result;
        }


        /// <summary>
        /// Sends the lock setting to memberAPI through DoSomething with code 33. When LockEnable is
        /// "1" and a LockPassword is set, the value sent is LockMinute, which defaults to "10".
        /// When LockEnable is not "1", 0 is sent. When LockEnable is "1" but the password is empty,
        /// nothing is sent.
        /// </summary>
        public void DoLock()
        {
            try
            {
                object result = null;
                string LockEnable = I4Framework.Func.GetAppPermanentData("LockEnable", "");
                if (LockEnable == "1")
                {
                    string LockMinute = I4Framework.Func.GetAppPermanentData("LockMinute", "10");
                    string LockPassword = I4Framework.Func.GetAppPermanentData("LockPassword", "");
                    if (LockPassword != "")
                    {
                        // int.Parse throws on a non-numeric LockMinute. The catch below logs it,
                        // and no lock value is sent.
                        memberAPI.DoSomething(33, int.Parse(LockMinute), "", ref result);
                        I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "Do App Lock min=" + LockMinute });
                    }
                }
                else
                {
                    memberAPI.DoSomething(33, 0, "", ref result);
                    I4Framework.Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "Do App Lock min=" + ((int)0).ToString() });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
