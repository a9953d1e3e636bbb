/*
 * Static helpers on MainContent find and end processes whose executable sits in an app's folder
 * under AppFiles, delete folder trees, and do registry and native-library setup; one instance
 * callback reveals the stop button on a loading dialog. ProcessRunning matches live processes by
 * executable path. Depending on isForce and isAlert, it then reports them, kills them, or asks the
 * user before sending a close topic and killing. DeleteDirectory and DeleteAllContentInDirectory
 * share one walk that clears file attributes and deletes, with subfolders handed to
 * DeleteDirectory recursively. SetMCPluginValue and xxxExecTCoreBatch both look up an install path
 * under HKLM keyed by the static TCSystemName, which they first give a _SIM suffix in SIM
 * sessions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.XPath;
using QuasaVan;

/// <summary>##################################################################### UI</summary>
namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        //檢查某個執行檔是否已執行中 ------------------------------------------------------------------------------
        /// <summary>
        /// --┏-檢查某個執行檔是否已執行中
        /// </summary>
        /// <param name="exeFullName">執行檔檔名</param>
        /// <param name="appId">appId</param>
        /// <param name="appName">appName</param>
        /// <param name="isAlert">是否彈窗詢問要不要結束程式</param>
        /// <returns>true 就是仍在執行中</returns>
        public static bool ProcessRunning(string exeFullName, string appId, string appName, bool isAlert, bool isForce = false)
        {
            // The return value means "still running or not closed": true when matching processes
            // remain, the user declines, a kill fails or anything throws; false only when none
            // matched or all were ended.
            try
            {
                // Collects the matching processes so that the branches below can count, kill or
                // wait on the same set that was found.
                List<System.Diagnostics.Process> procList = new List<System.Diagnostics.Process>();

                // The path is read from Win32_Process through WMI and not from Process.MainModule,
                // so processes whose modules cannot be opened still yield a path when WMI exposes
                // one.
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                {
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        // An inner join on process id keeps only processes present in both
                        // snapshots, which drops any that started or exited between the two reads.
                        // WMI reports ProcessId as an unsigned integer, hence the uint unboxing
                        // before the int cast.
                        foreach (var item in System.Diagnostics.Process.GetProcesses().Join(moc.Cast<ManagementObject>(),
                        p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        }))
                        {
                            // A failure on one process is swallowed so the scan goes on with the
                            // rest.
                            try
                            {
                                // ExecutablePath can be null, so such processes are skipped
                                // instead of throwing on StartsWith.
                                if (item.Path != null)
                                {
                                    // This is a prefix match on the app's folder under AppFiles,
                                    // ending in a separator, so only processes inside that folder
                                    // match. For example, appId "12" does not catch a process
                                    // under AppFiles\123.
                                    if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles\\" + appId + (appId != "" ? "\\" : "")))
                                    {
                                        // With an empty appId the prefix ends at AppFiles\, so
                                        // every process running from anywhere under AppFiles is
                                        // collected.
                                        procList.Add(item.Process);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { "[ProcessRunning] appId=" + appId + " count=" + procList.Count.ToString() });

                // isForce is checked first and wins over isAlert: no dialog is shown and no close
                // topic is sent, the processes are simply killed.
                if (isForce == true)
                { //強制關閉已開啟的完成檔
                    if (procList.Count > 0)
                    {
                        foreach (System.Diagnostics.Process proc in procList)
                        {
                            try
                            {
                                // Kill only requests termination; WaitForExit blocks until the
                                // process is gone, so a false result means each listed process has
                                // ended.
                                proc.Kill();
                                proc.WaitForExit();
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { appId + " process is killed" });
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                // One failed kill returns true at once, leaving any later
                                // processes in the list alive and skipping GrayWindow(false).
                                return true;
                            }
                        }
                        GrayWindow(false);
                        return false;
                    }
                    else
                    {
                        // Nothing matched, so there is nothing to close and no window state to
                        // reset.
                        return false;
                    }
                }
                else if (isAlert == true && procList.Count > 0)
                {
                    // Modal confirmation that names the app; its first argument selects a dialog
                    // kind defined inside DialogWindow.
                    DialogWindow dlg = new DialogWindow(75, true, appName, "", true);
                    try
                    {
                        // The dialog gets the main window as owner only when the main window is
                        // meant to be shown and has loaded; otherwise it stays unowned.
                        if (!MainContent.DoNotShowMainWindow.Equals("1") && Application.Current.MainWindow.IsLoaded)
                        {
                            dlg.Owner = Application.Current.MainWindow;
                        }

                        // For postfix "4" the dialog is centred on the screen instead of using its
                        // default position.
                        if (MainContent.MainWindowPostfix.Equals("4"))
                        {
                            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        // If reading the main window throws, the dialog is made standalone
                        // instead: centred, shown in the taskbar and given a title built from
                        // resources and a culture-specific postfix.
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dlg.ShowInTaskbar = true;
                        dlg.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                    }
                    dlg.ShowDialog();

                    // DialogResult is a nullable bool; closing the dialog without confirming
                    // leaves it null or false, which takes the decline branch.
                    if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
                    {

                        // The progress dialog is opened with Show, not ShowDialog, so this method
                        // keeps running its close loop while the dialog is on screen.
                        DialogWindow dlg_progress = new DialogWindow(6, false, "", "", true);
                        try
                        {
                            if (!MainContent.DoNotShowMainWindow.Equals("1") && Application.Current.MainWindow.IsLoaded)
                            {
                                dlg_progress.Owner = Application.Current.MainWindow;
                            }

                            if (MainContent.MainWindowPostfix.Equals("4"))
                            {
                                dlg_progress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            dlg_progress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }

                        dlg_progress.Show();
                        dlg_progress.Activate();

                        try
                        {
                            foreach (System.Diagnostics.Process proc in procList)
                            {
                                // Only a specific app gets the topic; with an empty appId the
                                // processes go straight to the kill step.
                                if (appId != "")
                                {
                                    //send close to plugin app
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "send topic App_CloseApp_" + appId });
                                    object publishResult = "";
                                    // Publishes App_CloseApp_<appId> and then waits 2 seconds for
                                    // the app to exit by itself. This runs once per listed
                                    // process, so three matches cost three publishes and about 6
                                    // seconds of waiting.
                                    memberAPI.TopicPublish("App_CloseApp_" + appId, 0, "", ref publishResult);
                                    Thread.Sleep(2000);
                                }

                                try
                                {//有可能用 topic 發送關閉指示之後，已經關閉了
                                    // The process may already have exited after the topic, in
                                    // which case Kill is skipped and the exit is logged as caused
                                    // by the topic.
                                    if (!proc.HasExited)
                                    {
                                        proc.Kill();
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { appId + " process is killed" });
                                    }
                                    else
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { appId + " process is exited by topic App_CloseApp_" + appId });
                                    }
                                }
                                catch(Exception ex2)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex2.Message + Environment.NewLine + ex2.StackTrace });
                                }
                                // WaitForExit sits outside the inner try, so a failure here falls
                                // to the outer catch, which closes the progress dialog and returns
                                // true.
                                proc.WaitForExit();
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            dlg_progress.Close();
                            GrayWindow(false);
                            return true;
                        }
                        dlg_progress.Close();
                        GrayWindow(false);
                        return false;
                    }
                    else
                    {
                        // The user declined, so the processes are left running and true is
                        // returned.
                        GrayWindow(false);
                        return true;
                    }
                }
                else if (procList.Count > 0)
                {
                    // Neither forcing nor asking: the method only reports that matching processes
                    // exist and kills nothing.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Any unexpected failure is reported as "still running", so callers are not told
                // the app is closed when that is unknown.
                return true;
            }
        }
        //檢查某個執行檔是否已執行中 ------------------------------------------------------------------------------

        //--刪除整個目錄
        /// <summary>
        /// --刪除整個目錄
        /// </summary>
        /// <param name="target_dir"></param>
        /// <returns>刪除成功會回傳 true</returns>
        public static bool DeleteDirectory(string target_dir, object sender = null)
        {
            // Only calls that pass a sender are logged; the recursive calls below pass none, so
            // one deletion logs one line.
            if (sender != null)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "[DeleteDirectory] " + (sender != null ? "(" + sender.ToString() + ") " : "") + target_dir });
            }

            // A missing folder counts as deleted, so calling this again on the same path returns
            // true.
            if (!System.IO.Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = System.IO.Directory.GetFiles(target_dir);
                string[] dirs = System.IO.Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    // Attributes are reset to Normal first because File.Delete fails on read-only
                    // files.
                    System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    // The nested result is not checked, but a subfolder left behind makes the
                    // non-recursive Directory.Delete below throw, and that turns into false
                    // through the catch.
                    DeleteDirectory(dir);
                }

                // recursive is false here because the loops above have already emptied the folder.
                System.IO.Directory.Delete(target_dir, false);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure stops the walk where it is, so earlier files and subfolders stay
                // deleted and later ones remain.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { "[DeleteDirectory] Directory = " + target_dir });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return false;
            }
        }//刪除整個目錄

        /// <summary>
        /// --刪除整個目錄內的所有 File 與 Folder
        /// </summary>
        /// <param name="target_dir"></param>
        /// <param name="sender"></param>
        /// <returns>刪除成功會回傳 true</returns>
        public static bool DeleteAllContentInDirectory(string target_dir, object sender = null)
        {
            if (sender != null)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "[DeleteAllContentInDirectory] " + (sender != null ? "(" + sender.ToString() + ") " : "") + target_dir });
            }

            // Same walk as DeleteDirectory, except that target_dir itself is kept.
            if (!System.IO.Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = System.IO.Directory.GetFiles(target_dir);
                string[] dirs = System.IO.Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    // The bool from each DeleteDirectory call is not checked, so the result
                    // reflects only the listing and the file deletions at this level.
                    DeleteDirectory(dir);
                }

                return true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { "[DeleteDirectory] Directory = " + target_dir });
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return false;
            }
        }//刪除整個目錄

        /// <summary>
        /// --設置 MC Plugin 進入點
        /// </summary>
        public static void SetMCPluginValue()
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { "[SetMCPluginValue] start" });

                // Name of the value written under the trade-plugin key further down.
                string key = I4Framework.Func.GetAppGlobalPermanentData("MCTradePluginKey", "MCTCORE", false);

                //做 SIM 時，若沒有加結尾 SIM 一律加上
                if (MainContent.SessionType == "SIM" && !MainContent.TCSystemName.EndsWith("_SIM"))
                {
                    MainContent.TCSystemName = MainContent.TCSystemName + "_SIM";
                }
                // Registry.GetValue returns null when the key is missing and the given default ""
                // when only the value is missing; both lead to an empty path below.
                var path = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + MainContent.TCSystemName, "TCore", "");

                string install_full_path = "";
                if (path != null)
                {
                    install_full_path = path.ToString();
                }

                // Skips all registry writes unless the stored path names an existing file.
                if (System.IO.File.Exists(install_full_path))
                {
                    FileInfo fileInfo1 = new FileInfo(install_full_path);
                    // Goes two levels up from the file. For example C:\A\B\app.exe gives the
                    // folder C:\A\B, whose parent is C:\A, and C:\A is what gets written.
                    string install_path = fileInfo1.Directory.Parent.FullName;

                    // Opened writable under HKEY_CURRENT_USER, and created when absent, so no
                    // machine-wide rights are needed for the write.
                    Microsoft.Win32.RegistryKey hklmKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (hklmKey == null)
                    {
                        hklmKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    if (hklmKey != null)
                    {
                        hklmKey.SetValue("Last", install_path, Microsoft.Win32.RegistryValueKind.String);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCQuotePlugin key=Last value=" + I4Framework.Prop.AppRootPath });
                    }

                    Microsoft.Win32.RegistryKey hklmKey2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (hklmKey2 == null)
                    {
                        hklmKey2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    if (hklmKey2 != null)
                    {
                        // Unlike the quote-plugin key, which uses the fixed value name Last, the
                        // value name here comes from the app data read above.
                        hklmKey2.SetValue(key, install_path, Microsoft.Win32.RegistryValueKind.String);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCTradePlugin key=" + key + " value=" + I4Framework.Prop.AppRootPath });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// --RegisterTCoreDLL
        /// </summary>
        public static void RegisterTCoreDLL(int is32or64)
        {
            try
            {
                // Without memberAPI the method does nothing and logs nothing.
                if (memberAPI != null)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "[RegisterTCoreDLL] start is32or64=" + is32or64.ToString() });

                    object result = null;
                    // Action 12 is always called first with argument 1. A second call follows with
                    // 32 or 64 when is32or64 has one of those values, and with 1 again for any
                    // other value, including 0.
                    memberAPI.DoSomething(12, 1, "", ref result);
                    if (is32or64 == 32 || is32or64 == 64)
                    {
                        result = null;
                        memberAPI.DoSomething(12, is32or64, "", ref result);
                    }
                    else
                    {
                        result = null;
                        memberAPI.DoSomething(12, 1, "", ref result);
                    }

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "[RegisterTCoreDLL] end" });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// --ExecTCoreBatch
        /// </summary>
        public static void xxxExecTCoreBatch()
        {
            try
            {
                //做 SIM 時，若沒有加結尾 SIM 一律加上
                if (MainContent.SessionType == "SIM" && !MainContent.TCSystemName.EndsWith("_SIM"))
                {
                    MainContent.TCSystemName = MainContent.TCSystemName + "_SIM";
                }

                var path = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + MainContent.TCSystemName, "TCore", "");

                string install_full_path = "";
                if (path != null)
                {
                    install_full_path = path.ToString();
                }

                if (File.Exists(install_full_path))
                {
                    FileInfo fileInfo = new FileInfo(install_full_path);
                    // The batch file is expected in a Components folder beside the file found in
                    // the registry.
                    string componentFile = fileInfo.DirectoryName + @"\Components\RegAPI.bat";

                    if (File.Exists(componentFile))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "start register " + componentFile });

                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();

                        startInfo.FileName = componentFile;
                        FileInfo componentFileInfo = new FileInfo(componentFile);
                        // The working directory is set to the batch file's own folder, so relative
                        // paths inside the batch resolve there.
                        startInfo.WorkingDirectory = componentFileInfo.DirectoryName;

                        startInfo.UseShellExecute = false;
                        startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;

                        // runas is set only when IsInRole_Administrator is true and the OS major
                        // version is 6 or higher.
                        if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            startInfo.Verb = "runas";
                        }

                        System.Diagnostics.Process proc = System.Diagnostics.Process.Start(startInfo);
                        // Blocks until the batch has finished before logging the end of the step.
                        proc.WaitForExit();
                        proc.Close();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { "end register " + componentFile });
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, null, new string[] { componentFile + " 不存在" });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// --顯示強制停止載入按鈕
        /// </summary>
        /// <param name="state"></param>
        private void ShowStopAppLoadingButton(object state) //顯示強制停止載入按鈕
        {
            DialogWindow loadingDialog;
            try
            {
                // state arrives as object, so it is cast with as; any other type or null ends the
                // method without doing anything.
                loadingDialog = state as DialogWindow;

                if (loadingDialog != null)
                {
                    // The dialog's controls belong to the UI thread, so the change is posted to
                    // this control's Dispatcher, and BeginInvoke returns without waiting for it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Checked again when the posted work runs, because the dialog may have
                            // been hidden or closed by then; in that case the buttons stay hidden.
                            if (loadingDialog != null && loadingDialog.Visibility == Visibility.Visible)
                            {
                                loadingDialog.grid_buttons.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors inside the posted work surface on the dispatcher thread,
                            // where the outer catch cannot reach them, so they are logged here.
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FAIL, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }//顯示強制停止載入按鈕
    }
}
