/*
 * Finds running processes and their executable paths by joining Process.GetProcesses with the WMI
 * Win32_Process table on process id, then matches them by process-name prefix and install
 * directory. These checks drive two shutdowns. For "Apps", a close request is published and
 * KillProcessAndWait waits for the listed apps to exit before KillProcess kills the rest. For
 * "TCore" with useCoreQuit, the APIs are disconnected and CoreQuit is sent, with a one-shot timer
 * that calls ForceKillTCore if this stalls. The methods share static state: TCSystemName,
 * SessionType, list_keepAliveAppID, wait_for_kill_appids, list_wait_app_close and the API objects.
 * The rest of the file shows or reuses the message log window and dispatches tray menu clicks.
 */
namespace APPManager
{
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using I4Framework;
using TCMemberLoginAPILib;
using TCQuoteAccountAPILib;
using TCTradeAccountAPILib;
using TCQuoteAdvAPILib;
using TCTradeAdvAPILib;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using System.Xml.Linq;
using System.Windows.Automation;
using System.Management;
using APPManager.SystemManager;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;

    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Returns true as soon as one running process matches the rule for name, false when none
        /// matches or when an exception escapes the scan and is logged.
        /// </summary>
        public static bool CheckProcess(string name)
        {
            try
            {
                // Writes back to the shared static, so later calls see the suffix too; the
                // EndsWith check keeps repeated calls from doubling it, e.g. "ABC" becomes
                // "ABC_SIM" once and then stays.
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName = TCSystemName + "_SIM";
                }

                // Registry.GetValue returns null when the key is missing and the given default ""
                // when the value is missing; both cases fall back to AppRootPath. When a path is
                // set, its parent is used, e.g. "D:\TC\Core" gives "D:\TC".
                object tcoreRootData = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string tcoreDirPath = "";
                if (tcoreRootData != null && tcoreRootData.ToString() != "")
                {
                    DirectoryInfo dinfo = new DirectoryInfo(tcoreRootData.ToString());
                    tcoreDirPath = dinfo.Parent.FullName;
                }
                else
                {
                    tcoreDirPath = Prop.AppRootPath;
                }

                // WMI supplies ExecutablePath, which Process does not expose reliably, and Process
                // supplies ProcessName. ProcessId comes back boxed as uint, hence the double cast.
                // ExecutablePath is null for processes whose image path cannot be read, so every
                // match tests it first.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection moc = searcher.Get())
                    foreach (var item in
                        from p in Process.GetProcesses()
                        join mo in moc.Cast<ManagementObject>()
                        on p.Id equals (int)(uint)mo["ProcessId"]
                        select new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        })
                    {
                        // Reading ProcessName on a process that exited after the snapshot throws;
                        // swallowing it per item lets the scan go on to the next process.
                        try
                        {
                            // "Apps" ignores the process name and matches anything running from
                            // under the AppFiles folder. The plain concatenation only forms a real
                            // path when AppRootPath ends with a separator.
                            if (name == "Apps")
                            {
                                if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                {
                                    return true;
                                }

                            }
                            else if (name == "TCore")
                            {
                                // A TCore match needs both the process-name prefix and a path
                                // under the directory taken from the registry, or under
                                // AppRootPath when the key or its value is missing.
                                if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(tcoreDirPath))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                // Any other name is a prefix test on the process name, so "Foo"
                                // also matches "FooBar", limited to executables under AppRootPath.
                                if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(Prop.AppRootPath))
                                {
                                    return true;
                                }
                            }

                        }
                        catch (Exception)
                        {

                        }
                    }

                return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// for APPs
        /// </summary>
        /// <param name="name"></param>
        public static void KillProcessAndWait(string name)
        {
            // Kills nothing itself: for "Apps" it collects running processes of the apps in
            // wait_for_kill_appids and blocks until they exit or the wait times out; any other
            // name returns at once.
            try
            {
                if (name == "Apps")
                {
                    // Keep-alive app ids become path prefixes under AppFiles so they can be
                    // compared against executable paths.
                    List<string> path_keep_alive_appids = new List<string>();
                    foreach (string appid in list_keepAliveAppID)
                    {
                        path_keep_alive_appids.Add(Prop.AppRootPath + "AppFiles\\" + appid);
                    }

                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                        foreach (var item in
                            from p in Process.GetProcesses()
                            join mo in moc.Cast<ManagementObject>()
                            on p.Id equals (int)(uint)mo["ProcessId"]
                            select new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"],
                            })
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool keep_alive_app = false;
                                    // A process under a keep-alive app's folder is skipped
                                    // entirely and is never waited on.
                                    foreach (string appid in path_keep_alive_appids)
                                    {
                                        if (item.Path != null && item.Path.StartsWith(appid))
                                        {
                                            keep_alive_app = true;
                                            break;
                                        }
                                    }
                                    if (!keep_alive_app)
                                    {
                                        if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            DirectoryInfo appfiles_info = new DirectoryInfo(Prop.AppRootPath + "AppFiles");
                                            FileInfo fInfo = new FileInfo(item.Path);
                                            DirectoryInfo cInfo = fInfo.Directory;
                                            // Walks up from the executable's folder until the
                                            // parent is AppFiles, so the app id is the first
                                            // folder below AppFiles. For AppFiles\A1\bin\x.exe it
                                            // starts at bin, moves to A1 and stops, giving "A1";
                                            // for AppFiles\A1\x.exe it breaks at once with "A1".
                                            do
                                            {
                                                if (cInfo.Parent.FullName == appfiles_info.FullName)
                                                {
                                                    break; // is root dir
                                                }
                                                cInfo = cInfo.Parent;

                                            } while (cInfo.Parent.FullName != appfiles_info.FullName);
                                            string appid = cInfo.Name;

                                            // Only apps listed in wait_for_kill_appids are waited
                                            // on. Their Process objects go into the shared
                                            // list_wait_app_close, which the wait loop below
                                            // drains.
                                            if (wait_for_kill_appids.Contains(appid))
                                            {
                                                list_wait_app_close.Add(item.Process);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex2.Message + Environment.NewLine + ex2.StackTrace);
                            }
                        }
                    // The worker is joined at once, so the caller is blocked for the whole wait:
                    // at most 20 rounds of 500 ms, about 10 s, or less once every collected
                    // process has exited.
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            int i = 0;
                            while (  list_wait_app_close.Count > 0 && i < 20 )
                            {
                                Thread.Sleep(500);
                                i++;
                                // Iterates over a copy because exited processes are removed from
                                // the list inside the loop.
                                foreach (Process p in list_wait_app_close.ToList())
                                {
                                    if (p.HasExited)
                                    {
                                        list_wait_app_close.Remove(p);
                                    }
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex2.Message + Environment.NewLine + ex2.StackTrace);
                        }
                    }));
                    t.SetApartmentState(ApartmentState.MTA);
                    t.Start();
                    t.Join();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true once the chosen shutdown path has run, even when single kills failed,
        /// because those are only logged; false only when an exception escapes to the outer catch.
        /// killMCApp only affects the "Apps" scan.
        /// </summary>
        public static bool KillProcess(string name, bool useCoreQuit = false, bool killMCApp = true)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] name=" + name +" useCoreQuit=" + useCoreQuit + " killMCApp=" + killMCApp });
            try
            {
                // On JALRELOR systems or builds, MC processes are never killed, whatever the
                // caller passed.
                if (TCSystemName.StartsWith("JALRELOR") || APPManager.Common.version_type == APPManager.Common.VersionType.JALRELOR)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] JALRELOR set killMCApp=" + killMCApp });
                    killMCApp = false;
                }
                // The close request goes out first so apps get a chance to exit by themselves.
                // Whatever is still running afterwards is killed by the scan further down, because
                // "Apps" never takes the CoreQuit branch.
                if (name == "Apps")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "send topic App_CloseApp" });

                    // Without a connected member API no request is sent and there is no wait, so
                    // app processes are killed straight away.
                    if (memberAPI != null && memberAPI_connected == true)
                    {                    
                        // KillProcessAndWait then blocks for up to about 10 s, and the extra 2 s
                        // sleep follows before the kill scan starts.
                        memberAPI.TopicPublish("App_CloseApp", 0, "", "");
                        KillProcessAndWait("Apps");
                        Thread.Sleep(2000);
                    }                    
                }

                // Graceful path: it only disconnects and sends CoreQuit. It never runs the kill
                // scan in the else branch, so the only forced kill here comes from the timer.
                if (useCoreQuit && name == "TCore")
                {
                    try
                    {
                        Timer killTCoreTimer = null;

                        // With period 0 the timer fires once, 12 s after creation, and runs
                        // ForceKillTCore on a thread-pool thread; with KillTCore not "1", no timer
                        // is made and a hung CoreQuit is never forced.
                        if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
                        {
                            killTCoreTimer = new Timer(ForceKillTCore, null, 12000, 0);
                        }

                        Trace.WriteLine("TCore CoreQuit & Disconnect......start");
                        // Account APIs are disconnected first, then Adv, then wrapper. The Quote
                        // side checks a connected flag for Adv and wrapper, while the Trade side
                        // only checks for null.
                        if (QuoteAccountAPI != null)
                        {
                            Trace.WriteLine("QuoteAccountAPI Disconnect");
                            QuoteAccountAPI.Disconnect();
                            Trace.WriteLine("QuoteAccountAPI Disconnect over");
                        }
                        if (TradeAccountAPI != null)
                        {
                            Trace.WriteLine("TradeAccountAPI Disconnect");
                            TradeAccountAPI.Disconnect();
                            Trace.WriteLine("TradeAccountAPI Disconnect over");
                        }

                        if (QuoteAdvAPI != null && quoteAdvAPI_connected)
                        {
                            Trace.WriteLine("QuoteAdvAPI Disconnect");
                            QuoteAdvAPI.Disconnect();
                            Trace.WriteLine("QuoteAdvAPI Disconnect over");
                        }

                        if (TradeAdvAPI != null)
                        {
                            Trace.WriteLine("TradeAdvAPI Disconnect");
                            TradeAdvAPI.Disconnect();
                            Trace.WriteLine("TradeAdvAPI Disconnect over");
                        }

                        if (QuoteAPI != null && quoteAPI_connected)
                        {
                            Trace.WriteLine("QuoteAPI Disconnect");
                            QuoteAPI.Disconnect();
                            Trace.WriteLine("QuoteAPI Disconnect over");
                        }

                        if (TradeAPI != null)
                        {
                            Trace.WriteLine("TradeAPI Disconnect");
                            TradeAPI.Disconnect();
                            Trace.WriteLine("TradeAPI Disconnect over");
                        }

                        Thread.Sleep(500);

                        // CoreQuit is sent whenever the member API object exists; Disconnect
                        // follows only when it is marked connected.
                        if (memberAPI != null)
                        {
                            Trace.WriteLine("MemberLoginAPI CoreQuit");
                            memberAPI.CoreQuit();
                            Trace.WriteLine("MemberLoginAPI CoreQuit over");
                            if (memberAPI_connected == true)
                            {
                                Trace.WriteLine("MemberLoginAPI Disconnect");
                                memberAPI.Disconnect();
                                Trace.WriteLine("MemberLoginAPI Disconnect over");
                            }
                        }
                        Trace.WriteLine("TCore CoreQuit & Disconnect......OK");
                        // Disposing stops a timer that has not fired yet, so a shutdown that
                        // completes within 12 s is not force-killed. If a call above throws, the
                        // catch skips this and the timer still fires.
                        if (killTCoreTimer != null)
                        {
                            killTCoreTimer.Dispose();
                            killTCoreTimer = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // An empty TCSystemName is filled from the saved setting before the SIM suffix
                    // and registry lookup, which both depend on it.
                    if (TCSystemName == "")
                    {
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    }

                    if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName = TCSystemName + "_SIM";
                    }

                    object tcoreRootData = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                    string tcoreDirPath = "";
                    if (tcoreRootData != null && tcoreRootData.ToString() != "")
                    {
                        DirectoryInfo dinfo = new DirectoryInfo(tcoreRootData.ToString());
                        tcoreDirPath = dinfo.Parent.FullName;
                    }
                    else
                    {
                        tcoreDirPath = Prop.AppRootPath;
                    }

                    // Same keep-alive prefixes as in KillProcessAndWait; they protect those apps
                    // from being killed here.
                    List<string> path_keep_alive_appids = new List<string>();
                    foreach (string appid in list_keepAliveAppID)
                    {
                        path_keep_alive_appids.Add(Prop.AppRootPath + "AppFiles\\" + appid);
                    }

                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                        foreach (var item in
                            from p in Process.GetProcesses()
                            join mo in moc.Cast<ManagementObject>()
                            on p.Id equals (int)(uint)mo["ProcessId"]
                            select new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"],
                            })
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool keep_alive_app = false;
                                    foreach (string appid in path_keep_alive_appids)
                                    {
                                        if (item.Path != null && item.Path.StartsWith(appid))
                                        {
                                            keep_alive_app = true;
                                            break;
                                        }
                                    }
                                    if (!keep_alive_app)
                                    {
                                        // Kill is followed by an unbounded WaitForExit, so the
                                        // scan moves on only after each killed process has gone.
                                        if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] kill app process path=" + item.Path });
                                            item.Process.Kill();
                                            item.Process.WaitForExit();
                                        }
                                        else if (APPManager.Common.version_type == APPManager.Common.VersionType.MCTrader)
                                        {
                                            if (killMCApp)
                                            {
                                                // An empty root is skipped because StartsWith("") is
                                                // true for every path and would match every process.
                                                if (mc_root32 != "" && item.Path != null && item.Path.StartsWith(mc_root32))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] kill MC process path=" + item.Path });
                                                    item.Process.Kill();
                                                    item.Process.WaitForExit();
                                                }
                                                if (mc_root64 != "" && item.Path != null && item.Path.StartsWith(mc_root64))
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] kill MC process path=" + item.Path });
                                                    item.Process.Kill();
                                                    item.Process.WaitForExit();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {

                                    // For non-"Apps" names the first test uses the
                                    // registry-derived folder, which may lie outside AppRootPath.
                                    if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(tcoreDirPath))
                                    {
                                        if (name == "TCore")
                                        {
                                            // The KillTCore setting must read "1" for TCore to be
                                            // killed on this path; otherwise the process is left
                                            // running and only a debug line is logged.
                                            if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] kill TCore process path=" + item.Path});
                                                item.Process.Kill();
                                                item.Process.WaitForExit();
                                            }
                                            else
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!" });
                                            }
                                        }
                                        else
                                        {
                                            // Other names found under the registry-derived folder
                                            // are killed with no setting check.
                                            item.Process.Kill();
                                            item.Process.WaitForExit();
                                        }
                                    }
                                    else if (item.Process.ProcessName.StartsWith(name) && item.Path != null && item.Path.StartsWith(Prop.AppRootPath))
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[KillProcess] kill process path=" + item.Path });
                                        item.Process.Kill();
                                        item.Process.WaitForExit();
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex2.Message + Environment.NewLine + ex2.StackTrace);
                            }
                        }
                }
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Timer callback scheduled by KillProcess 12 s into a graceful TCore shutdown. It is only
        /// scheduled when KillTCore is "1", so it does not check that setting again.
        /// </summary>
        public static void ForceKillTCore(object state)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "[ForceKillTCore] CoreQuit timeout(12s)!! force to kill TCore.exe process" });
                // The member API is disconnected before the process is killed.
                if (memberAPI != null)
                {
                    memberAPI.Disconnect();
                }

                // Rebuilds the TCore folder the same way as CheckProcess, since it runs on its own
                // thread and has no access to the caller's local path.
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName = TCSystemName + "_SIM";
                }

                object tcoreRootData = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string tcoreDirPath = "";
                if (tcoreRootData != null && tcoreRootData.ToString() != "")
                {
                    DirectoryInfo dinfo = new DirectoryInfo(tcoreRootData.ToString());
                    tcoreDirPath = dinfo.Parent.FullName;
                }
                else
                {
                    tcoreDirPath = Prop.AppRootPath;
                }

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection moc = searcher.Get())
                    foreach (var item in
                        from p in Process.GetProcesses()
                        join mo in moc.Cast<ManagementObject>()
                        on p.Id equals (int)(uint)mo["ProcessId"]
                        select new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        })
                    {
                        try
                        {

                            // Same match as CheckProcess("TCore"): process name starts with
                            // "TCore" and executable lies under the TCore folder.
                            if (item.Process.ProcessName.StartsWith("TCore") && item.Path != null && item.Path.StartsWith(tcoreDirPath))
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "[ForceKillTCore] kill TCore process path=" + item.Path });
                                item.Process.Kill();
                                item.Process.WaitForExit();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A single log window is kept: a loaded one is brought forward, otherwise a new window and
        /// viewer are built.
        /// </summary>
        public void ShowSystemMessageLog()
        {
            try
            {
                if (systemMessageLogWindow != null && systemMessageLogWindow.IsLoaded)
                {
                    systemMessageLogWindow.Show();
                    systemMessageLogWindow.Activate();
                }
                else
                {
                    // A fresh viewer is created with each new window; the Closed handler clears
                    // both references.
                    systemMessageLogViewer = new SystemMessageLogViewer();

                    systemMessageLogWindow = new Window();
                    systemMessageLogWindow.KeyDown += systemMessageLogWindow_KeyDown;
                    systemMessageLogWindow.Style = Func.GetResource("AppWindowStyle", null) as Style;
                    systemMessageLogWindow.Closed += new EventHandler(systemMessageLogWindow_Closed);
                    systemMessageLogWindow.ResizeMode = ResizeMode.NoResize;
                    systemMessageLogWindow.Icon = Application.Current.MainWindow.Icon;
                    systemMessageLogWindow.Title = Func.GetResource("APPM.k811", "Message Log").ToString();
                    systemMessageLogWindow.Height = 550;
                    systemMessageLogWindow.Width = 410;
                    systemMessageLogWindow.Content = systemMessageLogViewer;

                    // Docks the window at the bottom right of the work area, pushed left by
                    // notify_message_width. With a right edge of 1920 and a notify width of 300,
                    // Left is 1920 - 410 - 300 = 1210, and Top is the bottom edge minus 550.
                    Rect r = SystemParameters.WorkArea;
                    systemMessageLogWindow.Left = r.Right - systemMessageLogWindow.Width - notify_message_width;
                    systemMessageLogWindow.Top = r.Bottom - systemMessageLogWindow.Height;

                    systemMessageLogWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void systemMessageLogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    systemMessageLogWindow.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clearing both references makes the next ShowSystemMessageLog build a new window instead
        /// of calling Show on a closed one.
        /// </summary>
        void systemMessageLogWindow_Closed(object sender, EventArgs e)
        {
            systemMessageLogWindow = null;
            systemMessageLogViewer = null;
        }

        /// <summary>
        /// Handles the WinForms tray menu by its Tag string; a null Tag throws when converted to
        /// text and is logged by the catch.
        /// </summary>
        void mi_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.ToolStripMenuItem mi = sender as System.Windows.Forms.ToolStripMenuItem;

                if (mi == null)
                {
                    return;
                }

                switch (mi.Tag.ToString())
                {
                    case "help":
                        // The help window is reused while loaded and recreated once it has been
                        // closed.
                        if (helpWin == null || helpWin.IsLoaded == false)
                        {
                            helpWin = new HelpWindow();
                        }
                        helpWin.Show();
                        helpWin.Activate();
                        break;
                    case "log":
                        ShowSystemMessageLog();
                        break;
                    case "unlock":
                        ShowMainWindow(true);
                        break;
                    case "close":
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from mi_Click close");
                        // Passes skipCheck as true into CloseSystem.
                        bool skipCheck = true;
                        CloseSystem(skipCheck);
                        break;
                    case "loginout":
                        // All windows except the main one are hidden before logging in. While
                        // logged in, TCLogInOut hides them itself and shows them again if the
                        // logout is not carried out. needLoadDefaultLayout is set before
                        // TCLogInOut runs.
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w != Application.Current.MainWindow && !islogined)
                            {
                                w.Hide();
                            }
                        }
                        needLoadDefaultLayout = true;
                        TCLogInOut();
                        break;
                    case "5":
                        // Publishes the lock-screen command on the AppManager_Command topic rather
                        // than locking locally.
                        memberAPI.TopicPublish("AppManager_Command", (int)AppManagerCommand.lockscr, "", "");
                        break;
                    case "0":
                        // Opens the saved help URL through the shell. If that throws, the catch
                        // retries by launching the URL with the executable named there.
                        string helpurl = Func.GetAppGlobalPermanentData("HelpSite1", "", false).ToString();
                        try
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(helpurl));

                        }
                        catch (Exception)
                        {
                            System.Diagnostics.Process.Start("iexplore", helpurl);
                        }
                        break;
                    case "1":
                        // Page choice depends on the layout mode: NewAppManager "1" opens page 3
                        // and selects a sub-page on SystemSettingPage, NewAppManager "2" or
                        // postfix "4" uses page 3 with a sub-index, and otherwise page 5 is used.
                        // For example, NewAppManager "2" gives ShowPage(3, 3).
                        if(NewAppManager == "1")
                        {
                            ShowPage(3, 1);
                            SystemSettingPage.self.ShowPage(3);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3, 3);
                        }
                        else
                        {
                            ShowPage(5, 1);
                        }

                        // With MainWindowPostfix "4" the page is switched but the main window is
                        // not brought up.
                        if (MainWindowPostfix != "4")
                        {
                            ShowMainWindow(true);
                        }
                        break;
                    case "2":
                        // Both modern modes open page 2 here, and the older layout opens page 1.
                        if (NewAppManager == "1")
                        {
                            ShowPage(2, 1);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(2, 1);
                        }
                        else
                        {
                            ShowPage(1, 1);
                        }
                        if (MainWindowPostfix != "4")
                        {
                            ShowMainWindow(true);
                        }
                        break;
                    case "3":
                        // The settings sub-page is 2 in mode "1"; the other modern mode uses
                        // sub-index 2 directly, and the older layout uses page 4.
                        if (NewAppManager == "1")
                        {
                            ShowPage(3, 1);
                            SystemSettingPage.self.ShowPage(2);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3, 2);
                        }
                        else
                        {
                            ShowPage(4, 1);
                        }

                        if (MainWindowPostfix != "4")
                        {
                            ShowMainWindow(true);
                        }
                        break;
                    case "4":
                        // Every branch opens page 3 with sub-index 1; only mode "1" also selects
                        // sub-page 1 on SystemSettingPage.
                        if (NewAppManager == "1")
                        {
                            ShowPage(3, 1);
                            SystemSettingPage.self.ShowPage(1);
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            ShowPage(3, 1);
                        }
                        else
                        {
                            ShowPage(3, 1);
                        }
                        if (MainWindowPostfix != "4")
                        {
                            ShowMainWindow(true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
