/*
 * Launches one installed app, or opens its web link, on the UI thread after a chain of gates, each
 * of which can stop with a modal DialogWindow and return. The gates check the member's service-key
 * list, the AppInfo.xml map and exe.config keys, an optional MD5 run key, a per-app instance limit
 * and a pending update. They also run pre-launch and after-install helpers. It then shows a
 * loading dialog, builds the command line, starts the process and records its id in the shared pid
 * maps. A background thread waits for the app's window and closes the loading UI through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Management;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Resources;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net;
using System.Security.Permissions;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Shell;
using Newtonsoft.Json;
using System.Media;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Data;
using System.Windows.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Forms;
using System.DirectoryServices.AccountManagement;
using System.Windows.Controls.Primitives;
using Microsoft.CSharp.RuntimeBinder;
using System.ServiceModel.Description;
using System.Diagnostics.PerformanceData;
using System.Windows.Threading;
using System.ServiceModel.Security;
using Newtonsoft.Json.Linq;
using APPManager.Download;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Parameters decide which gates run. restoreOpenApp skips the whole AppInfo/config block
        /// and never shows the loading dialog. A loadingWin that is passed and still loaded is
        /// reused and left open, because every cleanup below is guarded by loadingWin being null or
        /// unloaded. doNotShowLoading suppresses the service-key dialog and the loading dialog, and
        /// starts TickDownloader without its form. askUpdate enables the update prompt. exec_param
        /// is appended to the command line and may carry PID=n. The outcome shows only through
        /// dialogs, logs and the pid maps.
        /// </summary>
        public void ExecuteApp(string exeFileName, string appId, string appCate, string timeStamp, string appName = "App", bool restoreOpenApp = false, string force_update = "0", bool askUpdate = true, layout_appid app = null, DialogWindow loadingWin = null, string uid = "", string exec_param = "", bool setOwner = true, bool registerTCore = true, string layout_name = "", bool doNotShowLoading = false) //執行
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[ExecuteApp] start " + appId + " layout_name = " + layout_name);
            // The outer catches only log, so anything thrown during the gates, before the loading
            // dialog exists, stops the launch with no cleanup and no re-download.
            try
            {
                // The registered display name, when known, replaces the appName argument, and it
                // is the name every dialog below shows.
                if (dict_appName.ContainsKey(appId))
                    appName = dict_appName[appId];

                // The key list is fetched again on every call and kept in the AppServiceKeyList
                // field; an empty list switches the service-key gate off.
                AppServiceKeyList = memberAPI.GetAppServiceKeyList("");
                Func.SystemLogger(LogStatus.DEBUG, this, "AppServiceKeyList = " + AppServiceKeyList);

                // "Master2" bypasses both the service-key gate and the wait for a running update,
                // but not the checks further down.
                if (appId != "Master2")
                {
                    //check 綁定程式名稱
                    if (AppServiceKeyList != "")
                    {
                        // If this map is null or has no ServiceKey entry, the gate lets the launch
                        // through; the same file is read again below for the other fields.
                        Serializable.Property<string, string> info_pairs = AppInfo.GetAppInfoMap(AppFilesPath + appId + "\\AppInfo.xml", this, true);
                        if (info_pairs != null && info_pairs.ContainsKey("ServiceKey"))
                        {
                            // Keys may be stored encrypted or plain: when RSADecrypt yields null
                            // or empty, the raw stored text is used, so a stored plain key "K1" is
                            // compared as "K1". Every ServiceKey read below repeats this fallback.
                            string serv_key = Common.RSADecrypt(info_pairs["ServiceKey"].ToString());
                            if (String.IsNullOrEmpty(serv_key))
                                serv_key = info_pairs["ServiceKey"].ToString();

                            // The test is a substring search in the whole list string, not a
                            // comparison per entry, and an empty key always fails it.
                            if (String.IsNullOrEmpty(serv_key) || !AppServiceKeyList.Contains(serv_key))
                            {
                                if (!doNotShowLoading)
                                {
                                    // The dialog is owned by the main window only when that window
                                    // is shown and loaded. If touching MainWindow throws, the
                                    // catch centers the dialog, puts it on the taskbar and gives
                                    // it its own title. Every modal DialogWindow below repeats
                                    // this pattern.
                                    DialogWindow win = new DialogWindow(53, true, appName);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                            win.Owner = System.Windows.Application.Current.MainWindow;

                                        if (MainWindowPostfix == "4")
                                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                    catch (Exception ex)
                                    {
                                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        win.ShowInTaskbar = true;
                                        // The fallback title is the App.LoginWindowTitle resource,
                                        // defaulting to App.Name, followed by the global
                                        // Postfix.<culture> value.
                                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                    }
                                    win.ShowDialog();

                                    // Only this gate calls GrayWindow(false) after its dialog; the
                                    // gates below return without it.
                                    GrayWindow(false);
                                }
                                // With doNotShowLoading the mismatch still stops the launch, only
                                // without any dialog.
                                return;
                            }
                        }
                    }

                    // In the new-style list (NewAppManager "1"/"2" or postfix "4"), an item that
                    // is updating, shows its cancel button, or sits in update_queue makes this
                    // call post itself back to the Dispatcher with the same arguments and return.
                    // That repeats until the update state clears, so the launch waits for the
                    // update without blocking the UI thread.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall itemSmall in AppManagement.self.stackPanel.Children)
                        {
                            if (itemSmall != null && itemSmall.appId == appId)
                            {
                                if (itemSmall.isUpdateing || itemSmall.btn_cancel.Visibility == Visibility.Visible || update_queue.Contains(appId))
                                {
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                    {
                                        ExecuteApp(exeFileName, appId, appCate, timeStamp, appName, restoreOpenApp, force_update, askUpdate, app, loadingWin, uid, exec_param, setOwner, registerTCore, layout_name, doNotShowLoading);
                                    }));
                                    return;
                                }
                                else
                                    break;
                            }
                        }
                    }
                }

                // These stay empty when restoring or when the exe does not exist. That gives an
                // empty service key on the command line, and url_cred then never selects the link
                // path.
                string serviceKey = "";
                string configServiceKey = "";
                string url = "";
                string url_cred = "";
                string preExe = "";
                string running_cate = "0";
                // The validation block runs only for a fresh launch of an exe that exists. A
                // nonexistent exe skips it and later fails in Process.Start; that Win32Exception
                // leads to ReDownloadErrorApp.
                if (!restoreOpenApp && System.IO.File.Exists(exeFileName))
                {
                    Serializable.Property<string, string> info_pairs = AppInfo.GetAppInfoMap(AppFilesPath + appId + "\\AppInfo.xml", this, true);
                    // The config sits next to the exe, so App.exe gives App.exe.config.
                    string appConfigFileName = exeFileName + ".config";
                    if (System.IO.File.Exists(appConfigFileName))
                    {
                        var xdoc = XDocument.Load(appConfigFileName);
                        // Picks the first setting element named ServiceKey anywhere in the config;
                        // when there is none, the key falls back to AppInfo's ServiceKey.
                        // configServiceKey feeds only the run-key check.
                        XElement serviceKeyElement = xdoc.Descendants("setting").Where(e => (string)e.Attribute("name") == "ServiceKey").FirstOrDefault();
                        if (serviceKeyElement == null)
                        {
                            if (info_pairs != null && info_pairs.ContainsKey("ServiceKey"))
                            {
                                configServiceKey = Common.RSADecrypt(info_pairs["ServiceKey"].ToString());
                                if (String.IsNullOrEmpty(configServiceKey))
                                    configServiceKey = info_pairs["ServiceKey"].ToString();
                            }
                        }
                        else
                        {
                            // A ServiceKey setting with no value child throws here, which ends the
                            // launch through the outer log-only catch.
                            configServiceKey = Common.RSADecrypt(serviceKeyElement.Element("value").Value);
                            if (String.IsNullOrEmpty(configServiceKey))
                                configServiceKey = serviceKeyElement.Element("value").Value;
                        }

                        // With a config file, an unreadable AppInfo shows dialog 11 and calls
                        // ReDownloadErrorApp; in the branch with no config file the same case
                        // returns silently.
                        if (info_pairs == null)
                        {
                            DialogWindow win = new DialogWindow(11, true, appName);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                    win.Owner = System.Windows.Application.Current.MainWindow;

                                if (MainWindowPostfix == "4")
                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception ex)
                            {
                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                                win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                            }
                            win.ShowDialog();

                            ReDownloadErrorApp(appId);

                            return;
                        }

                        // A COMINGSOON value of "1" stops the launch with no dialog.
                        if (info_pairs.ContainsKey("COMINGSOON") && info_pairs["COMINGSOON"] == "1")
                            return;

                        if (info_pairs.ContainsKey("APPDIR"))
                        {
                            string app_dir = info_pairs["APPDIR"].ToString();
                        }
                        // A non-empty APPURL later sends even an .exe down the link-opening path
                        // instead of the tracked process start.
                        if (info_pairs.ContainsKey("APPURL"))
                            url_cred = info_pairs["APPURL"].ToString();
                        // URL is used only as a flag: the value "1" selects the key-exchange link
                        // flow below.
                        if (info_pairs.ContainsKey("URL"))
                            url = info_pairs["URL"].ToString();
                        if (info_pairs.ContainsKey("ServiceKey"))
                        {
                            // serviceKey, unlike configServiceKey, always comes from AppInfo, and
                            // it is the value passed on the command line.
                            serviceKey = Common.RSADecrypt(info_pairs["ServiceKey"].ToString());
                            if (String.IsNullOrEmpty(serviceKey))
                                serviceKey = info_pairs["ServiceKey"].ToString();
                        }

                        // The run key is checked only when UseRunKey is "1" and only in the branch
                        // with a config file. The expected value is the Base64 of the MD5 of the
                        // UTF-8 bytes of appId followed by configServiceKey. For example, appId
                        // "A1" and key "K" hash the bytes of "A1K", and the 16-byte digest gives a
                        // 24-character Base64 string ending in "==". A mismatch, or no RUNKEY
                        // entry, shows dialog 10 and stops.
                        if (UseRunKey == "1")
                        {
                            if (info_pairs.ContainsKey("RUNKEY"))
                            {
                                string run_key = info_pairs["RUNKEY"].ToString();
                                byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(appId + configServiceKey);
                                string runKey_str = Convert.ToBase64String(MD5.Create().ComputeHash(encbuff));
                                if (run_key != runKey_str)
                                {
                                    DialogWindow win = new DialogWindow(10, true, appName);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                            win.Owner = System.Windows.Application.Current.MainWindow;

                                        if (MainWindowPostfix == "4")
                                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                    catch (Exception ex)
                                    {
                                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        win.ShowInTaskbar = true;
                                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                    }
                                    win.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                DialogWindow win = new DialogWindow(10, true, appName);
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                        win.Owner = System.Windows.Application.Current.MainWindow;

                                    if (MainWindowPostfix == "4")
                                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                                catch (Exception ex)
                                {
                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                }
                                win.ShowDialog();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // With no exe.config there is no run-key check, and an unreadable AppInfo
                        // returns with no dialog.
                        if (info_pairs == null)
                            return;

                        if (info_pairs.ContainsKey("COMINGSOON") && info_pairs["COMINGSOON"] == "1")
                            return;

                        if (info_pairs.ContainsKey("APPDIR"))
                        {
                            string app_dir = info_pairs["APPDIR"].ToString();
                        }
                        if (info_pairs.ContainsKey("APPURL"))
                            url_cred = info_pairs["APPURL"].ToString();
                        if (info_pairs.ContainsKey("URL"))
                            url = info_pairs["URL"].ToString();
                        if (info_pairs.ContainsKey("ServiceKey"))
                        {
                            serviceKey = Common.RSADecrypt(info_pairs["ServiceKey"].ToString());
                            if (String.IsNullOrEmpty(serviceKey))
                                serviceKey = info_pairs["ServiceKey"].ToString();
                        }
                    }

                    // Only apps listed in dict_appid_instance_limit are limited. Running processes
                    // are joined with WMI Win32_Process rows on process id to get each executable
                    // path. Every path under AppRootPath\AppFiles\<appId>\ counts as one instance,
                    // whichever exe in that folder it is.
                    if (dict_appid_instance_limit.ContainsKey(appId))
                    {
                        try
                        {
                            int processCount = 0;
                            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (ManagementObjectCollection moc = searcher.Get())
                            {
                                foreach (var p in
                                         from p in System.Diagnostics.Process.GetProcesses()
                                         join mo in moc.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
                                         select new
                                         {
                                             Process = p,
                                             Path = (string)mo["ExecutablePath"],
                                             CommandLine = (string)mo["CommandLine"],
                                         })
                                {
                                    try
                                    {
                                        // The prefix test is case-sensitive. Processes whose path
                                        // WMI cannot report come back null and are not counted.
                                        if (p.Path != null && p.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId + "\\"))
                                        {
                                            processCount++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }

                            // With a limit of 2 and two matching processes, processCount is 2, so
                            // a third launch gets dialog 91. Any error while counting is swallowed
                            // by the empty catch, and the launch goes on.
                            if (processCount >= dict_appid_instance_limit[appId])
                            {
                                DialogWindow win = new DialogWindow(91, true, appName);
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                        win.Owner = System.Windows.Application.Current.MainWindow;

                                    if (MainWindowPostfix == "4")
                                        win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                }
                                catch (Exception ex)
                                {
                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                }
                                win.ShowDialog();
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // The update prompt appears only when askUpdate is set and the app id is in
                    // hash_update_app.
                    if (askUpdate)
                    {
                        if (hash_update_app.Contains(appId))
                        {
                            // Outside postfix "4", the main window is shown and activated first so
                            // it can own the modal; the AppManagerTopmost property set to "1" also
                            // makes it topmost.
                            if (MainWindowPostfix != "4")
                            {
                                Prop.MainWindow.Show();
                                Prop.MainWindow.Activate();
                                if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                                    System.Windows.Application.Current.MainWindow.Topmost = true;
                            }

                            DialogWindow win = new DialogWindow(2, true, appName, force_update);
                            win.appId = appId;
                            win.appName = appName;
                            win.ExeFileName = exeFileName;
                            win.appCate = appCate;
                            win.timeStamp = timeStamp;
                            try
                            {
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                    win.Owner = System.Windows.Application.Current.MainWindow;

                                if (MainWindowPostfix == "4")
                                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception ex)
                            {
                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                                win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                            }

                            if (MainWindowPostfix == "4")
                                win.Topmost = true;

                            win.ShowDialog();
                            // Only an explicit confirmation stops the launch here; closing or
                            // declining the dialog falls through and runs the current files.
                            if (win.DialogResult != null && win.DialogResult == true)
                            {
                                // The id stays in hash_waitToExec_app until a process actually
                                // starts, when it is removed below; this call ends after starting
                                // the update on the matching list item.
                                hash_waitToExec_app[appId] = appId;
                                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                {
                                    GrayWindow(false);
                                    // The new-style layout searches list_appListItemSmall. The old
                                    // layout scans AppList's stackPanel1 children and skips any
                                    // that are not an AppListItem.
                                    foreach (AppListItemSmall itemSmall in list_appListItemSmall)
                                    {
                                        if (itemSmall.appId == appId)
                                        {
                                            itemSmall.DoUpdate(null, 2, true, false, false, true);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (Object item in AppList.self.stackPanel1.Children)
                                    {
                                        AppListItem itemSmall = item as AppListItem;
                                        if (itemSmall != null && itemSmall.appId == appId)
                                        {
                                            itemSmall.DoUpdate(2, true, false);
                                            break;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }

                    // info_pairs is non-null from here on, because both branches above return when
                    // it is null. PREEXE resolves to AppFilesPath\<appId>\<APPDIR>\<PREEXE> and
                    // runs hidden from its own folder.
                    if (info_pairs.ContainsKey("PREEXE"))
                    {
                        string preExeFile = AppFilesPath + appId + "\\" + info_pairs["APPDIR"] + "\\" + info_pairs["PREEXE"];
                        if (System.IO.File.Exists(preExeFile))
                        {
                            Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[ExecuteApp] start pre-execute " + preExeFile);

                            ProcessStartInfo psinfo = new ProcessStartInfo();
                            psinfo.FileName = preExeFile;
                            FileInfo fi = new FileInfo(preExeFile);
                            psinfo.WorkingDirectory = fi.DirectoryName;
                            psinfo.UseShellExecute = false;
                            psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                            psinfo.CreateNoWindow = true;
                            // Administrators on Windows 6.0 or later get the runas verb, the same
                            // rule as for the main launch.
                            if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                                psinfo.Verb = "runas"; //以管理者身份執行啦～
                            Process eprocess = Process.Start(psinfo);
                            // The UI thread blocks until the pre-executable exits, and the app
                            // starts only afterwards.
                            eprocess.WaitForExit();
                            eprocess.Close();

                            Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[ExecuteApp] end pre-execute " + preExeFile);
                        }
                    }

                    if (info_pairs.ContainsKey("AfterInstallExe"))
                    {
                        string afterInstallExeFile = AppFilesPath + appId + "\\" + info_pairs["APPDIR"] + "\\" + info_pairs["AfterInstallExe"];
                        if (System.IO.File.Exists(afterInstallExeFile))
                        {
                            bool exec_flag = true;
                            string afterInstallExeVer = FileVersionInfo.GetVersionInfo(afterInstallExeFile).ProductVersion;
                            string afterInstallExeVerTxtFile = AppFilesPath + appId + "\\AfterInstallExeVer.txt";
                            if (System.IO.File.Exists(afterInstallExeVerTxtFile))
                            {
                                StreamReader sr = new StreamReader(afterInstallExeVerTxtFile);
                                String line = null;
                                string tempAfterInstallExeVer = "";
                                try
                                {
                                    // Lines are split on '=' and only the first line whose name
                                    // matches is used. If that line has no '=', the read throws,
                                    // the empty catch swallows it, and the stored version stays
                                    // empty, so the exe runs.
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        var tmp = line.Split('=');
                                        if (tmp[0] == info_pairs["AfterInstallExe"])
                                        {
                                            tempAfterInstallExeVer = tmp[1];
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                                sr.Close();

                                if (tempAfterInstallExeVer == afterInstallExeVer)
                                {
                                    exec_flag = false;
                                }
                            }

                            if (exec_flag)
                            {
                                try
                                {
                                    // The StreamWriter overwrites the file, leaving a single line.
                                    // The version is recorded before the exe runs, so an install
                                    // that fails is not repeated for the same version.
                                    using (StreamWriter file = new StreamWriter(afterInstallExeVerTxtFile))
                                    {
                                        // 目前的格式太過簡單，先以這樣做處理
                                        string variableString = string.Format("{0}={1}", info_pairs["AfterInstallExe"], afterInstallExeVer);
                                        file.WriteLine(variableString);
                                    }
                                }
                                catch (Exception ex) { }

                                Func.SystemLogger(LogStatus.DEBUG, this, "execute AfterInstallExe " + afterInstallExeFile);
                                // Runs with "/q /norestart" and blocks the UI thread until it
                                // exits.
                                Process process = Process.Start(new ProcessStartInfo(afterInstallExeFile, "/q /norestart"));
                                process.WaitForExit();
                            }
                        }
                    }
                }

                // TW builds always refresh with an empty layout name; other builds pass
                // layout_name.
                if (Common.version_type == Common.VersionType.TW)
                    UpdateXPL(appId, "");
                else
                    UpdateXPL(appId, layout_name);

                #region 開啟 Loading Dialog
                // These are declared outside the inner try so the catches below can close the
                // dialog and dispose the timer.
                DialogWindow loadingDialog = null;
                System.Threading.Timer appLoadingTimer = null;
                try
                {
                    try
                    {
                        // A caller-supplied loadingWin that is still loaded is reused as
                        // loadingDialog. Otherwise a non-modal dialog 4 is created and tagged with
                        // the exe path; it is owned by the main window only when setOwner is set.
                        if (!doNotShowLoading)
                        {
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                loadingDialog = new DialogWindow(4, false, appName, "", setOwner);
                                loadingDialog.appId = appId;
                                loadingDialog.Tag = exeFileName;
                                if (MainWindowPostfix == "4")
                                    loadingDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                if (setOwner)
                                {
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                            loadingDialog.Owner = System.Windows.Application.Current.MainWindow;
                                    }
                                    catch (Exception ex)
                                    {
                                        loadingDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    }
                                }

                                // A restored launch creates the dialog but never shows it and
                                // starts no timer.
                                if (!restoreOpenApp && (loadingWin == null || !loadingWin.IsLoaded)) // 開啟 loading 視窗
                                { // RestoreOpenApp 和 已經開啟的視窗 則不需要產生 loadingDialog
                                    loadingDialog.Show();
                                    loadingDialog.Activate();

                                    //顯示手動停止按鈕時間
                                    int appLoadingInterval = 5000;
                                    // This is a one-shot timer: ShowStopAppLoadingButton runs once
                                    // on a thread-pool thread after 5000 ms, with the dialog as
                                    // state, and period 0 disables repeats. The normal cleanup
                                    // disposes it, so a launch that closes the dialog sooner
                                    // cancels the callback.
                                    appLoadingTimer = new System.Threading.Timer(ShowStopAppLoadingButton, loadingDialog, appLoadingInterval, 0);
                                }
                            }
                            else
                                loadingDialog = loadingWin;
                        }
                    }
                    catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 1 " + ex.Message + Environment.NewLine + ex.StackTrace); }
                    #endregion

                    #region 產生 uid
                    // Callers may pass their own uid; otherwise a new GUID in "N" form (32 hex
                    // digits, no dashes) is used, so the id has no space to split the command
                    // line.
                    if (uid == "")
                    {
                        Guid guid = Guid.NewGuid();
                        uid = guid.ToString("N");
                    }
                    #endregion

                    #region 設定參數、叫出公司APP
                    ProcessStartInfo psinfo = new ProcessStartInfo();
                    FileInfo fileinfo = new FileInfo(exeFileName);
                    psinfo.WorkingDirectory = fileinfo.DirectoryName;
                    psinfo.FileName = exeFileName;

                    // TickDownloader gets its own arguments: tick_download_file_path, then '&',
                    // then 1 to show its form or 0 under doNotShowLoading. For path C:\ticks with
                    // loading shown this gives file|display "C:\ticks&1". The name test is
                    // case-sensitive.
                    if (psinfo.FileName.Contains("TickDownloader.exe"))
                    {
                        int exec_form = 1;
                        if (doNotShowLoading)
                            exec_form = 0;

                        psinfo.Arguments = "file|display \"" + tick_download_file_path + "&" + exec_form.ToString() + "\"";
                        Func.SystemLogger(LogStatus.DEBUG, this, "TickDownloader.exe Arguments=" + psinfo.Arguments);

                        bool execTickDownloader = true;
                        // This uses the same WMI-to-process join as the instance limit, but
                        // matches TickDownloader.exe anywhere in the path, so a copy running from
                        // any folder counts.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())
                        {
                            foreach (var p in
                                     from p in System.Diagnostics.Process.GetProcesses()
                                     join mo in moc.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
                                     select new
                                     {
                                         Process = p,
                                         Path = (string)mo["ExecutablePath"],
                                         CommandLine = (string)mo["CommandLine"],
                                     })
                            {
                                try
                                {
                                    if (p.Path != null && p.Path.Contains("TickDownloader.exe"))
                                    {
                                        execTickDownloader = false;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        // An already running TickDownloader only closes the loading dialog; the
                        // start below still happens.
                        if (!execTickDownloader && loadingDialog != null)
                        {
                            loadingDialog.Close();
                            loadingDialog = null;
                        }
                    }
                    else
                    {
                        // isAPP is 1 for a plain app launch and 0 when a layout entry (app) is
                        // passed.
                        int isAPP = 1;
                        if (app != null)
                            isAPP = 0;
                        string tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                        string user_profile = "";

                        // The first token is Prop.AppID when DebugMode.txt exists in AppRootPath,
                        // else TCSystemName. Next comes
                        // appId,serviceKey,culture,login_id,isAPP,user_profile, where user_profile
                        // is always empty and pwd_md5 is appended outside TW. Then follow uid and
                        // the layout name, or "_" (always "_" in TW). For example, a TW launch
                        // gives: SYS A1,K,zh-TW,u1,1, <uid> _
                        if (Common.version_type == Common.VersionType.TW)
                            psinfo.Arguments = (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : tcSystemName) + " " + appId + "," + serviceKey + "," + Prop.AppCulture + "," + login_id + "," + isAPP + "," + user_profile + " " + uid + " _";
                        else
                            psinfo.Arguments = (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : tcSystemName) + " " + appId + "," + serviceKey + "," + Prop.AppCulture + "," + login_id + "," + isAPP + "," + user_profile + "," + Common.pwd_md5 + " " + uid + " " + (layout_name == "" ? "_" : layout_name);

                        // exec_param is appended as one more space-separated token after the
                        // layout.
                        if (exec_param != "")
                            psinfo.Arguments += " " + exec_param;
                    }
                    #endregion 設定參數

                    #region 保存 PID
                    Func.SystemLogger(LogStatus.DEBUG, this, "start get PID exec_param=" + exec_param);
                    int parentProcessId = -1;
                    // exec_param is a comma list of key=value pairs with case-insensitive keys;
                    // "WINTYPE=2,PID=1234" sets parentProcessId to 1234. A non-numeric PID resets
                    // it to -1, and the last PID pair wins.
                    if (!String.IsNullOrEmpty(exec_param))
                    {
                        var arr_params = exec_param.Split(',');
                        foreach (var param in arr_params)
                        {
                            var temp = param.Split('=');
                            if (temp.Length > 1)
                            {
                                if (temp[0].ToUpper() == "WINTYPE")
                                {
                                    var winType = temp[1].ToUpper();
                                }
                                else if (temp[0].ToUpper() == "PID")
                                {
                                    if (Int32.TryParse(temp[1], out parentProcessId))
                                    {
                                        // For Master2, the parent process's exit also raises
                                        // eprocess_Exited; removing the handler before adding it
                                        // keeps a single subscription on that Process object.
                                        if (appId == "Master2")
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, this, "PID=" + parentProcessId.ToString());
                                            var parent_process = Process.GetProcessById(parentProcessId);
                                            if (parent_process != null)
                                            {
                                                parent_process.Exited -= eprocess_Exited;
                                                parent_process.EnableRaisingEvents = true;
                                                parent_process.Exited += new EventHandler(eprocess_Exited);

                                                Func.SystemLogger(LogStatus.DEBUG, this, "PID process add eprocess_Exited");
                                            }
                                            else
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, this, "PID process is null");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        parentProcessId = -1;
                                    }
                                }
                            }
                        }

                    }
                    #endregion

                    Process eprocess = null;

                    // RegisterTCoreDLL(1) runs before either start path when registerTCore is set.
                    if (registerTCore)
                        RegisterTCoreDLL(1);

                    #region 啟動 公司APP、連結
                    // Links (a .url extension in any case, or any app with APPURL) are opened and
                    // not tracked. No pid is recorded, and each branch closes the loading UI and
                    // returns.
                    FileInfo fi = new FileInfo(exeFileName);
                    if (fi.Extension.ToUpper() == ".URL" || url_cred != "")
                    {
                        // With EnableWebSocket "1" and URL "1", the link first gets a key from the
                        // server; any other combination passes the file straight to psinfo's
                        // start.
                        if (Func.GetAppGlobalPermanentData("EnableWebSocket", "0", false) == "1")
                        {
                            if (url == "1")
                            {
                                try
                                {
                                    string server_url = "";
                                    // The first line starting with URL= (any case) gives the
                                    // server address, and a trailing slash is added, so
                                    // URL=<server>/app becomes <server>/app/. With no such line,
                                    // server_url stays empty and becomes "/".
                                    StreamReader jstr = new StreamReader(exeFileName);
                                    String eLine = null;
                                    while ((eLine = jstr.ReadLine()) != null)
                                    {
                                        if (eLine.ToUpper().StartsWith("URL="))
                                        {
                                            server_url = eLine.Substring(4);
                                            break;
                                        }
                                    }
                                    jstr.Close();

                                    if (!server_url.EndsWith("/"))
                                        server_url += "/";

                                    // The key endpoint is called with POST, through m_proxy when
                                    // it is set. The body is form-encoded USER and PSWD, and the
                                    // second ContentType assignment is the one sent.
                                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server_url + "ts-web/ts-web/algo-key.jsp");
                                    if (m_proxy != null)
                                        request.Proxy = m_proxy;

                                    request.Method = "POST";
                                    request.KeepAlive = false;
                                    request.ServicePoint.Expect100Continue = false;
                                    request.ContentType = "text/plain";

                                    String responseString = null;

                                    string postData = Uri.EscapeUriString("USER") + "=" + Uri.EscapeUriString(login_id) + "&" + Uri.EscapeUriString("PSWD") + "=" + Uri.EscapeUriString(Common.pwd_md5);  //需要提交的數據  
                                    byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postData);
                                    request.ContentType = "application/x-www-form-urlencoded";
                                    request.ContentLength = postDataBytes.Length;
                                    using (Stream reqStream = request.GetRequestStream())
                                    {
                                        reqStream.Write(postDataBytes, 0, postDataBytes.Length);//將要提交的數據寫入請求流
                                    }

                                    using (WebResponse response = request.GetResponse())
                                    {
                                        StreamReader sr = new StreamReader(response.GetResponseStream());
                                        responseString = sr.ReadToEnd();
                                        jstr.Close();

                                        Func.SystemLogger(LogStatus.DEBUG, this, "[ExecuteApp] algo-key response received");
                                        // The reply is parsed as JSON, and only a JSON object
                                        // holding ALGO-X3-KEY opens the page, as
                                        // <server>/ts-web/#c=<login_id>&e=<key>. Any other object
                                        // is logged and nothing opens. A reply that is not an
                                        // object leaves joResponse null, so the indexer throws
                                        // into the catch below.
                                        object objResponse1 = JsonConvert.DeserializeObject(responseString);
                                        if (objResponse1 != null)
                                        {
                                            JObject joResponse = objResponse1 as JObject;
                                            if (joResponse["ALGO-X3-KEY"] != null)
                                            {
                                                var key = joResponse["ALGO-X3-KEY"].ToString();
                                                server_url += "ts-web/#c=" + login_id + "&e=" + key;
                                                try
                                                {
                                                    // Opens through the shell's default handler; if that
                                                    // throws, iexplore is started with the same address.
                                                    Process.Start(new ProcessStartInfo(server_url));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Process.Start("iexplore", server_url);
                                                }
                                            }
                                            else
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, this, "ALGO-X3-KEY not exist!!");
                                            }
                                        }
                                    }
                                }
                                catch (Win32Exception nve)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, "(" + nve.NativeErrorCode + ") " + nve.Message + Environment.NewLine + nve.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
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
                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                                        }
                                    }
                                    return;
                                }
                                catch (Exception ex) 
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] url=1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);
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
                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                                        }
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                Process.Start(psinfo);
                            }

                            // This cleanup is skipped when the caller supplied a loaded
                            // loadingWin. It clears the gray overlay, cancels the stop-button
                            // timer, closes the dialog and sends the EnableAppListItem message
                            // with the app id appended.
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                GrayWindow(false);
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
                                if (appId != "")
                                {
                                    Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                                }
                            }
                            return;
                        }
                        else
                        {
                            // psinfo still uses the default shell start here, so the .url file or
                            // exe opens the way the shell would open it.
                            Process.Start(psinfo);

                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                GrayWindow(false);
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
                                if (appId != "")
                                {
                                    Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                                }
                            }
                            return;
                        }
                    }
                    #endregion

                    #region 啟動 APP
                    // The tracked start runs without the shell, hidden and with no console window;
                    // administrators on Windows 6.0 or later also get the runas verb.
                    psinfo.UseShellExecute = false;
                    psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                    psinfo.CreateNoWindow = true;

                    if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                        psinfo.Verb = "runas";

                    Func.SystemLogger(LogStatus.DEBUG, this, "[ExecuteApp] Process.Start Verb=" + psinfo.Verb);
                    eprocess = Process.Start(psinfo);
                    // EnableRaisingEvents must be set for eprocess_Exited to fire when the app
                    // ends.
                    eprocess.EnableRaisingEvents = true;
                    eprocess.Exited += new System.EventHandler(eprocess_Exited);
                    #endregion
                    if (eprocess == null)
                    {
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            GrayWindow(false);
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
                            if (appId != "")
                            {
                                Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                            }
                        }
                        return;
                    }
                    // A successful start clears the wait-to-exec marker that a confirmed update
                    // prompt set.
                    hash_waitToExec_app.Remove(appId);

                    // The maps are keyed by the new process id, so later lookups by pid find the
                    // uid, app id and layout name; TW builds record an empty layout name.
                    hash_pid_uid[eprocess.Id] = uid;
                    dict_pid_appid[eprocess.Id] = appId;
                    try
                    {
                        // Children are grouped under the PID from exec_param. The list is created
                        // on first use and duplicate ids are skipped, so two launches from parent
                        // 1234 with pids 50 and 60 leave [50, 60]. Errors here are ignored.
                        if (parentProcessId != -1)
                        {
                            if (!dict_parent_child_process_id.ContainsKey(parentProcessId))
                            {
                                List<int> temp_list = new List<int>();
                                dict_parent_child_process_id[parentProcessId] = temp_list;
                            }
                            if (!dict_parent_child_process_id[parentProcessId].Contains(eprocess.Id))
                            {
                                dict_parent_child_process_id[parentProcessId].Add(eprocess.Id);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }

                    if (Common.version_type == Common.VersionType.TW)
                        dict_processId_layoutName[eprocess.Id] = "";
                    else
                        dict_processId_layoutName[eprocess.Id] = layout_name;

                    #region 重新計算位置
                    IntPtr hwnd = IntPtr.Zero;

                    try
                    {
                        // This runs off the UI thread so the launcher stays responsive while the
                        // app starts. For TChart executables it keeps re-reading MainModule until
                        // the module name contains TChart. For modules over 50 MB (52,428,800
                        // bytes) it waits for the app's input idle before reading the window
                        // handle, then closes the loading UI.
                        Thread ThreadPool = new Thread(delegate() //建立執行緒
                        {
                            ProcessModule mainModule = eprocess.MainModule;
                            while (fileinfo.Name.Contains("TChart") && !mainModule.ModuleName.Contains("TChart"))
                            {
                                mainModule = eprocess.MainModule;
                            }

                            // A 60 MB main module waits on WaitForInputIdle; a 30 MB one moves on
                            // to closing the loading UI at once.
                            if (mainModule.ModuleMemorySize > (50 * (1024 * 1024)))
                            {
                                eprocess.WaitForInputIdle();
                            }

                            hwnd = eprocess.MainWindowHandle;
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                // GrayWindow is called from this worker thread, while the timer,
                                // dialog and message work is queued to the Dispatcher.
                                GrayWindow(false);

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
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
                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, MessageType.MessageSlot, null, "EnableAppListItem" + appId);
                                    }
                                }));
                            }
                        });

                        ThreadPool.SetApartmentState(ApartmentState.MTA);
                        ThreadPool.Start();
                    }
                    catch (Exception ex)
                    {
                        // If the thread cannot be created or started, the loading UI is closed on
                        // the Dispatcher and ReDownloadErrorApp is called.
                        Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 5 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                        {
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }
                            }
                            GrayWindow(false);
                        }));
                        ReDownloadErrorApp(appId);
                    }
                    #endregion
                }
                catch (Win32Exception nve)
                {
                    // Failures from Process.Start land here. The loading dialog is closed on the
                    // Dispatcher, and ReDownloadErrorApp runs for every native error code except
                    // 740.
                    Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, "(" + nve.NativeErrorCode + ") " + nve.Message + Environment.NewLine + nve.StackTrace);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }
                        }
                        GrayWindow(false);
                    }));
                    if (nve.NativeErrorCode != 740)
                    {
                        ReDownloadErrorApp(appId);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure after the loading stage also closes the dialog and calls
                    // ReDownloadErrorApp.
                    Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 6 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }
                        }
                        GrayWindow(false);
                    }));
                    ReDownloadErrorApp(appId);
                }
            }
            catch (Win32Exception nve)
            {
                // Reached only by failures before the inner try; these are logged, and nothing is
                // re-downloaded.
                Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, "(" + nve.NativeErrorCode + ") " + nve.Message + Environment.NewLine + nve.StackTrace);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "[ExecuteApp] 7 " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
