/*
 * Handles what happens after launched app processes exit, keeps the app-list panels in step with
 * which apps have an AppInfo.xml on disk, and runs several housekeeping jobs on log files,
 * workspace folders and packed archives. When a tracked process exits, eprocess_Exited reads state
 * keyed by process id (dict_pid_appid, dict_parent_child_process_id, hash_pid_uid), kills that
 * process's recorded children, sorts its exit code into crash or normal, and posts any alert and
 * error-report windows to the dispatcher. UpdateAppList moves AppListItem controls between
 * AppList.self.stackPanel1 and stackPanel2 and mirrors the change in the AppManagement panels.
 * CheckFile renames dropped zips into the .dat files that UnzipMC and UnzipMC2 later look for, so
 * it must run first for a new zip to be extracted. Every method catches its own exceptions and
 * logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using APPManager.Download;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Windows.Documents;
using System.DirectoryServices.AccountManagement;
using static I4Framework.Serializable;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCMemberLoginAPILib;
using ReadINI;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs when a launched app process ends. It works out the app id, kills the child
        /// processes recorded for that process, and decides from the exit code whether the exit
        /// counts as a crash. A crash publishes a MANAGER_MSG topic and queues an alert followed by
        /// an error report. The handler may run off the UI thread, so all window work is posted to
        /// the dispatcher.
        /// </summary>
        private void eprocess_Exited(object sender, EventArgs e)
        {
            // Any sender that is not a Process skips every step, including the cleanup at the end.
            Process process = sender as Process;
            string appid;
            string errorMsg;
            if (process != null)
            {
                try
                {
                    ProcessStartInfo startInfo = process.StartInfo;
                    appid = "";
                    // Fallback app id: the second space-separated argument, cut at its first
                    // comma. For example, arguments "run 1234,x" give array[1] = "1234,x" and
                    // appid = "1234". With fewer than two arguments the app id stays empty.
                    string[] array = startInfo.Arguments.Split(new char[] {' '});
                    if (array.Length > 1)
                    {
                        string[] array2 = array[1].Split(new char[] {','});
                        appid = array2[0];
                    }
                    try
                    {
                        // A recorded pid-to-app mapping overrides the id parsed from the
                        // arguments. The lookup sits in its own try, so a failure there keeps the
                        // fallback id.
                        if (dict_pid_appid.ContainsKey(process.Id))
                        {
                            appid = dict_pid_appid[process.Id];
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // ExitCode and Id can be read here because the process has already exited.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[eprocess_Exited] ExitCode=" + process.ExitCode.ToString() + " appid=" + appid + " process id=" + process.Id.ToString()
                    });
                    try
                    {
                        // Child processes are killed only when children were recorded for this
                        // parent pid.
                        if (dict_parent_child_process_id.ContainsKey(process.Id))
                        {
                            // The WMI query returns every process with its path and command line.
                            // These rows are matched to live Process objects by id below.
                            using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            {
                                using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
                                {
                                    // WMI reports ProcessId as an unsigned value, so it is unboxed
                                    // to uint before the cast to int. The join keeps only ids
                                    // present in both snapshots, so a child that has already
                                    // exited simply drops out.
                                    var queryResult = Process.GetProcesses().Join(managementObjectCollection.Cast<ManagementObject>(), proc => proc.Id, mo => (int)(uint)mo["ProcessId"], (proc, mo) => new{Process = proc,Path = (string)mo["ExecutablePath"],CommandLine = (string)mo["CommandLine"]});
                                    foreach (var item in queryResult)
                                    {
                                        try
                                        {
                                            // Each kill has its own try, so one child that cannot
                                            // be killed does not stop the others from being
                                            // killed.
                                            if (dict_parent_child_process_id[process.Id].Contains(item.Process.Id))
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                                                {
                                                    "[eprocess_Exited] kill child window process id=" + item.Process.Id.ToString()
                                                });
                                                item.Process.Kill();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                            // The parent's entry is removed after the loop, whether or not any
                            // child was found, so the same pid is never processed twice.
                            dict_parent_child_process_id.Remove(process.Id);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Exit codes are sorted as follows. The one specific code below is a crash
                    // with a launch-failure message. Codes 0, -1, 255 and anything below -100 are
                    // normal. Every other code, including 1, is a crash with an empty message. For
                    // example, -5 is a crash and -200 is not.
                    bool isOrderCrash = false;
                    errorMsg = "";
                    // This check must come before the range test, because this code is also below
                    // -100 and would otherwise be classed as normal.
                    if (process.ExitCode == -1073741515)
                    {
                        isOrderCrash = true;
                        errorMsg = I4Framework.Func.GetResource("APPM.k955", "APP launch failed").ToString() + " (" + process.ExitCode.ToString() + ")";
                    }
                    else if (process.ExitCode == 0 || process.ExitCode == -1 || process.ExitCode < -100 || process.ExitCode == 255)
                    {
                        isOrderCrash = false;
                    }
                    else
                    {
                        // Both branches set the same value, so exit code 1 and every other
                        // remaining code count as a crash.
                        if (process.ExitCode == 1)
                        {
                            isOrderCrash = true;
                        }
                        else
                        {
                            isOrderCrash = true;
                        }
                    }
                    // On a crash, other listeners are told the process id through the MANAGER_MSG
                    // topic before any window is shown.
                    if (isOrderCrash)
                    {
                        string msg_content = "ProcessID=" + process.Id.ToString();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                        {
                            "send topic MANAGER_MSG " + 1 + " " + msg_content
                        });
                        
                        // obj_out only satisfies the ref parameter of TopicPublish. Its result is
                        // not read here.
                        object obj_out = "";
                        memberAPI.TopicPublish("MANAGER_MSG", 1, msg_content, ref obj_out);
                        
                        // The lambda captures appid and errorMsg. At Background priority it runs
                        // after pending higher-priority dispatcher work.
                        base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            // ShowCrashOrderAlertMessage blocks on a modal dialog, so the error
                            // report below opens only after the user closes the alert.
                            ShowCrashOrderAlertMessage();
                            try
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                                {
                                    "[eprocess_Exited] App error " + appid
                                });
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                                {
                                    ex.Message + Environment.NewLine + ex.StackTrace
                                });
                            }
                            finally
                            {
                                // Being in finally, the report still opens if the logging call
                                // throws. An empty app id, when no argument or mapping supplied
                                // one, skips the report.
                                if (!(appid == ""))
                                {
                                    // errorMsg is non-empty only for the launch-failure exit code.
                                    // Every other crash code passes an empty message.
                                    DialogWindow_ErrorReport dialogWindow_ErrorReport = new DialogWindow_ErrorReport(1, appid, errorMsg);
                                    try
                                    {
                                        // When the main window is hidden by setting, no owner is
                                        // set. Otherwise a loaded help window takes priority as
                                        // owner over the main window.
                                        if (MainContent.DoNotShowMainWindow != "1")
                                        {
                                            if (MainContent.helpWin != null && MainContent.helpWin.IsLoaded)
                                            {
                                                dialogWindow_ErrorReport.Owner = MainContent.helpWin;
                                            }
                                            else
                                            {
                                                dialogWindow_ErrorReport.Owner = Application.Current.MainWindow;
                                            }
                                        }
                                        // Window postfix "4" centres the report on screen whatever
                                        // its owner.
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dialogWindow_ErrorReport.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure while choosing the owner falls back to
                                        // centring the report on screen.
                                        dialogWindow_ErrorReport.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    // Show is modeless, so the dispatcher callback returns while
                                    // the report stays open.
                                    dialogWindow_ErrorReport.Show();
                                    dialogWindow_ErrorReport.Activate();
                                }
                            }
                        }));
                    }
                    else
                    {
                        // Exit code 255 is not treated as a crash, but it still shows the alert
                        // dialog. That dialog is modal and is posted to the dispatcher, because
                        // windows must be created on the dispatcher thread.
                        if (process.ExitCode == 255)
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(ShowCrashOrderAlertMessage));
                        }
                    }
                }
                catch (Exception ex2)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                    {
                        ex2.Message + Environment.NewLine + ex2.StackTrace
                    });
                }
                // This cleanup sits outside the inner try, so it runs even after a logged error.
                if (hash_pid_uid.ContainsKey(process.Id))
                {
                    hash_pid_uid.Remove(process.Id);
                }
                // Unsubscribing stops this handler from being held by the process object after its
                // one exit.
                process.Exited -= eprocess_Exited;
            }
        }

        /// <summary>
        /// Greys the main window, shows the alert dialog (type 37) modally, then restores the main
        /// window. It is static with no parameters, so it can be passed directly as a ThreadStart.
        /// Callers must be on the UI thread, because it creates a window.
        /// </summary>
        private static void ShowCrashOrderAlertMessage()
        {
            // GrayWindow(false) at the end is reached even when the dialog throws, because that
            // exception is caught and logged in between.
            MainContent.GrayWindow(true);
            try
            {
                DialogWindow dialogWindow = new DialogWindow(37, true, "", "", true);
                try
                {
                    // The main window becomes the owner only if it is loaded and not hidden by
                    // setting. Otherwise the dialog has no owner.
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        dialogWindow.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // ShowDialog blocks until the user closes the alert.
                dialogWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, Application.Current, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
            MainContent.GrayWindow(false);
        }

        /// <summary>
        /// Re-sorts the app list on the UI thread to match what is installed on disk, where an app
        /// counts as installed when its AppInfo.xml exists. The call returns at once, because the
        /// work is queued at Normal priority. Which branch runs depends on the version type, the
        /// system name, NewAppManager and MainWindowPostfix.
        /// </summary>
        public void UpdateAppList()
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // This branch applies to the EvviViaOEM version, except for systems whose name
                    // starts with "AlgoMaster". Those, and all other versions, use the big-item
                    // lists below.
                    if (Common.version_type == Common.VersionType.EvviViaOEM && !MainContent.TCSystemName.StartsWith("AlgoMaster"))
                    {
                        // Items to move are collected first and moved afterwards. Moving a control
                        // out of Children while enumerating that same collection would break the
                        // enumeration.
                        List<AppListItem> list = new List<AppListItem>();
                        foreach (object item2 in AppList.self.stackPanel1.Children)
                        {
                            AppListItem item = item2 as AppListItem;
                            if (item != null)
                            {
                                // A missing AppInfo.xml marks the item for moving out of
                                // stackPanel1, with its arrow image and beta badge reset.
                                if (!System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    list.Add(item);
                                    item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                    item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                    // Items with status code 06 or 08 keep the beta badge visible.
                                    // Any other status hides it.
                                    if (item.statusCode == "06" || item.statusCode == "08")
                                    {
                                        item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    // The app's pending alert is dropped and the tray icon is
                                    // reset for every item handled this way.
                                    alertAppid.Remove(item.appId);
                                    this.ChangeSystemTrayIcon(false);
                                }
                                else
                                {
                                    // The AppInfo map is read with the file known to exist. A null
                                    // result is treated like a missing file in the else branch
                                    // below.
                                    Property<string, string> appInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml", this, true);
                                    if (appInfoMap != null)
                                    {
                                        // Apps with no pending update entry just get the plain
                                        // arrow and no badge.
                                        if (!this.hash_update_app.Contains(item.appId))
                                        {
                                            item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                            item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                            alertAppid.Remove(item.appId);
                                            this.ChangeSystemTrayIcon(false);
                                        }
                                        else
                                        {
                                            // The installed APPVER is compared with the version
                                            // stored in hash_update_app. When CompareVersion
                                            // returns false, the update marker, alert and badge
                                            // state are cleared. An AppInfo map without an APPVER
                                            // key throws, and the outer catch then ends the whole
                                            // refresh.
                                            bool flag = CompareVersion((appInfoMap as Dictionary<string, string>)["APPVER"], this.hash_update_app[item.appId].ToString());
                                            if (!flag)
                                            {
                                                item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                                item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                                if (item.statusCode == "06" || item.statusCode == "08")
                                                {
                                                    item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                                }
                                                this.hash_update_app.Remove(item.appId);
                                                alertAppid.Remove(item.appId);
                                                this.ChangeSystemTrayIcon(false);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An unreadable AppInfo.xml is handled like a missing one:
                                        // the item is queued for moving and its images are reset.
                                        list.Add(item);
                                        item.image_arrow.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath.Replace("/", "\\") + "Images\\arrow.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                        item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                        if (item.statusCode == "06" || item.statusCode == "08")
                                        {
                                            item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                        }
                                        alertAppid.Remove(item.appId);
                                        this.ChangeSystemTrayIcon(false);
                                    }
                                }
                            }
                        }
                        // Each item is moved under the matching category header in stackPanel2.
                        // The favourite star is hidden and drag-and-drop is turned off.
                        foreach (AppListItem current in list)
                        {
                            current.favorite.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            current.favorite.Visibility = System.Windows.Visibility.Collapsed;
                            current.dragDropEffect = DragDropEffects.None;
                            // The item is removed before the header search. If no header in
                            // stackPanel2 has the same category, the item ends up in neither
                            // panel.
                            AppList.self.stackPanel1.Children.Remove(current);
                            foreach (object item3 in AppList.self.stackPanel2.Children)
                            {
                                AppListCategoryItem appListCategoryItem = item3 as AppListCategoryItem;
                                if (appListCategoryItem != null && appListCategoryItem.cate == current.cate)
                                {
                                    // Headers are shown here only when a category order is set.
                                    // Without one, header visibility is left as it was.
                                    if (MainContent.AppCategoryOrder != "")
                                    {
                                        appListCategoryItem.Visibility = Visibility.Visible;
                                    }
                                    // The item is inserted directly after its header. The break is
                                    // required, because Children has just changed inside its own
                                    // enumeration.
                                    AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(appListCategoryItem) + 1, current);
                                    break;
                                }
                            }
                            // Under window postfix "4", the app's rows are also removed from both
                            // management panels. A row whose cancel button is visible is kept.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                // Children is copied to a list because RemoveItem changes the
                                // panel during the loop. The Cast assumes every child is an
                                // AppListItemSmall.
                                List<AppListItemSmall> list2 = AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList<AppListItemSmall>();
                                foreach (AppListItemSmall current2 in list2)
                                {
                                    if (current2.appId == current.appId)
                                    {
                                        if (current2.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            AppManagement.self.RemoveItem(current2);
                                            break;
                                        }
                                    }
                                }
                                List<AppListItemSmall> list3 = AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall>().ToList<AppListItemSmall>();
                                foreach (AppListItemSmall current3 in list3)
                                {
                                    if (current3.appId == current.appId)
                                    {
                                        if (current3.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            // AppManagement2 removes by app id, and the matching
                                            // menu entry is removed along with it.
                                            AppManagement2.self.RemoveItem(current.appId);
                                            this.RemoveAppMenuItem(current.appId);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Reverse pass: items in stackPanel2 whose AppInfo.xml now exists and
                        // parses are moved back to stackPanel1.
                        List<AppListItem> list4 = new List<AppListItem>();
                        foreach (object item4 in AppList.self.stackPanel2.Children)
                        {
                            AppListItem item = item4 as AppListItem;
                            // Both checks are needed. A file that exists but does not parse leaves
                            // the item in stackPanel2.
                            if (item != null && System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml") && AppInfo.GetAppInfoMap(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml", this, true) != null)
                            {
                                list4.Add(item);
                            }
                        }
                        foreach (AppListItem current in list4)
                        {
                            current.favorite.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png, true);
                            current.favorite.Visibility = System.Windows.Visibility.Visible;
                            // The icon path is set to the installed app's AppImg.ico.
                            // Drag-and-drop is enabled with the Copy effect.
                            current.IconFileName = MainContent.AppFilesPath + current.appId + "\\AppImg.ico";
                            current.dragDropEffect = DragDropEffects.Copy;
                            AppList.self.stackPanel2.Children.Remove(current);
                            foreach (object child in AppList.self.stackPanel1.Children)
                            {
                                AppListCategoryItem appListCategoryItem2 = child as AppListCategoryItem;
                                if (appListCategoryItem2 != null && appListCategoryItem2.cate == current.cate)
                                {
                                    if (MainContent.AppCategoryOrder != "")
                                    {
                                        appListCategoryItem2.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    // The same rule as the first pass applies: insert right under
                                    // the matching header and break at once. An item with no
                                    // matching header is dropped from both panels.
                                    AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(appListCategoryItem2) + 1, current);
                                    break;
                                }
                            }
                            // Under postfix "4", each newly installed app's small rows are marked
                            // installed and added back to both management panels if they are
                            // absent. A menu item is added for the app.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                foreach (AppListItemSmall current4 in MainContent.list_appListItemSmall)
                                {
                                    if (current4.appId == current.appId)
                                    {
                                        current4.AfterInstalled();
                                        if (!AppManagement.self.stackPanel.Children.Contains(current4))
                                        {
                                            // The Contains check prevents a duplicate row when the
                                            // app was already listed.
                                            AppManagement.self.AddItem(current4);
                                        }
                                        break;
                                    }
                                }
                                foreach (AppListItemSmall current5 in MainContent.list_appListItemSmall2)
                                {
                                    if (current5.appId == current.appId)
                                    {
                                        if (!AppManagement2.self.stackPanel.Children.Contains(current5))
                                        {
                                            AppManagement2.self.AddItem(current5.appId);
                                        }
                                        this.AddAppMenuItem(current5.appId, current5.appName);
                                        break;
                                    }
                                }
                            }
                        }
                        // With a category order set, a header is hidden when nothing follows it or
                        // another header comes right after it. For example, [CatA, CatB, item]
                        // hides CatA and shows CatB.
                        if (MainContent.AppCategoryOrder != "")
                        {
                            foreach (object item5 in AppList.self.stackPanel1.Children)
                            {
                                AppListCategoryItem appListCategoryItem3 = item5 as AppListCategoryItem;
                                if (appListCategoryItem3 != null)
                                {
                                    // A header at the last index has no items under it.
                                    if (AppList.self.stackPanel1.Children.IndexOf(appListCategoryItem3) == AppList.self.stackPanel1.Children.Count - 1)
                                    {
                                        appListCategoryItem3.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int num4 = AppList.self.stackPanel1.Children.IndexOf(appListCategoryItem3);
                                        // num4 + 1 is in range here, because the last index was
                                        // handled above.
                                        if (AppList.self.stackPanel1.Children[num4 + 1] is AppListCategoryItem)
                                        {
                                            appListCategoryItem3.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            appListCategoryItem3.Visibility = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }
                            // The same header rule is applied to stackPanel2. The two panels are
                            // checked independently.
                            foreach (object item6 in AppList.self.stackPanel2.Children)
                            {

                                AppListCategoryItem appListCategoryItem3 = item6 as AppListCategoryItem;
                                if (appListCategoryItem3 != null)
                                {
                                    if (AppList.self.stackPanel2.Children.IndexOf(appListCategoryItem3) == AppList.self.stackPanel2.Children.Count - 1)
                                    {
                                        appListCategoryItem3.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int num4 = AppList.self.stackPanel2.Children.IndexOf(appListCategoryItem3);
                                        if (AppList.self.stackPanel2.Children[num4 + 1] is AppListCategoryItem)
                                        {
                                            appListCategoryItem3.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            appListCategoryItem3.Visibility = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the other versions, NewAppManager "1" removes items whose AppInfo.xml
                        // is missing, and the other settings change those items in place.
                        if (MainContent.NewAppManager == "1")
                        {

                            // The loop runs over a copy, so it stays valid even if
                            // RemoveAppListItem changes list_appListItemBig.
                            List<AppListItem> list_clone = list_appListItemBig.Cast<AppListItem>().ToList<AppListItem>();
                            foreach (AppListItem item in list_clone)
                            {
                                if (!System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml"))
                                {
                                    AppList.self.RemoveAppListItem(item.appId);
                                }
                            }
                        }
                        else
                        {
                            // Setting "2" or window postfix "4" keeps uninstalled items in the
                            // list but switches them to the install button state.
                            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                List<AppListItem> list_clone = list_appListItemBig2.Cast<AppListItem>().ToList<AppListItem>();
                                foreach (AppListItem item in list_clone)
                                {
                                    if (!System.IO.File.Exists(MainContent.AppFilesPath + item.appId + "\\AppInfo.xml"))
                                    {
                                        item.btn_install.Visibility = System.Windows.Visibility.Visible;
                                        item.btn_comingSoon.Visibility = System.Windows.Visibility.Collapsed;
                                        // The star is disabled and reset to the default favourite
                                        // image until the app is installed again.
                                        item.image_star.IsEnabled = false;
                                        item.image_star.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/favorite.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                        // Management rows for the app are removed, unless their
                                        // cancel button is visible.
                                        List<AppListItemSmall> list2 = AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList<AppListItemSmall>();
                                        foreach (AppListItemSmall current in list2)
                                        {
                                            if (current.appId == item.appId)
                                            {
                                                if (current.btn_cancel.Visibility != Visibility.Visible)
                                                {
                                                    AppManagement.self.RemoveItem(current);
                                                    break;
                                                }
                                            }
                                        }

                                        // Only postfix "4" also removes the AppManagement2 row and
                                        // the menu entry.
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            List<AppListItemSmall> list3 = AppManagement2.self.stackPanel.Children.Cast<AppListItemSmall>().ToList<AppListItemSmall>();
                                            foreach (AppListItemSmall current2 in list3)
                                            {
                                                if (current2.appId == item.appId)
                                                {
                                                    if (current2.btn_cancel.Visibility != Visibility.Visible)
                                                    {
                                                        AppManagement2.self.RemoveItem(item.appId);
                                                        this.RemoveAppMenuItem(item.appId);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                    {
                        ex.Message + Environment.NewLine + ex.StackTrace
                    });
                }
            }));
        }

        /// <summary>
        /// Rotates the system message log: the current file is copied over the .BAK copy and then
        /// deleted. Only one backup is kept, and each call overwrites the previous one.
        /// </summary>
        private void ClearSystemMessageLog()
        {
            try
            {
                string text = I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";
                string text2 = I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.BAK.txt";
                if (System.IO.File.Exists(text))
                {
                    // The delete runs only if the copy succeeds, so a failed copy never loses the
                    // log.
                    System.IO.File.Copy(text, text2, true);
                    System.IO.File.Delete(text);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Renames freshly dropped MC.zip and MC2.zip into the .dat names that UnzipMC and UnzipMC2
        /// look for.
        /// </summary>
        private void CheckFile()
        {
            try
            {
                string text = I4Framework.Prop.AppRootPath + "MC.zip";
                if (System.IO.File.Exists(text))
                {
                    string text2 = I4Framework.Prop.AppRootPath + "mctraderlib.dat";
                    // File.Move throws if the .dat already exists. The catch then logs the error
                    // and skips the MC2.zip rename as well.
                    System.IO.File.Move(text, text2);
                }
                text = I4Framework.Prop.AppRootPath + "MC2.zip";
                if (System.IO.File.Exists(text))
                {
                    string text2 = I4Framework.Prop.AppRootPath + "mctraderlib2.dat";
                    System.IO.File.Move(text, text2);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Extracts the first packed library with the bundled 7z tool. It copies the .dat to a
        /// .zip, extracts it into AppRootPath, then deletes the .zip and keeps the .dat.
        /// </summary>
        private void UnzipMC()
        {
            try
            {
                string culture = I4Framework.Prop.AppCulture;
                string text;
                // Culture en-US returns before anything is extracted.
                if (culture == "en-US")
                {
                    return;
                }
                else
                {
                    string text2 = I4Framework.Prop.AppRootPath + "mctraderlib.dat";
                    string text3 = I4Framework.Prop.AppRootPath + "mctraderlib.zip";
                    // Copying rather than renaming keeps the .dat, so extraction can run again on
                    // a later call.
                    if (System.IO.File.Exists(text2))
                    {
                        // File.Copy overwrites here, so a leftover zip from an interrupted run
                        // is replaced.
                        System.IO.File.Copy(text2, text3, true);
                    }
                    // A .zip that is present without a .dat is extracted as well.
                    if (System.IO.File.Exists(text3))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                        {
                            "[UnzipMC] upzip " + text3
                        });
                        text = I4Framework.Prop.AppRootPath + "7z\\7z.exe";
                        // The zip is named relative to the working directory, which is set to
                        // AppRootPath. "-y" answers every
                        // prompt with yes, and "-p" passes the archive password.
                        Process process = new Process
                        {
                            StartInfo = 
                            {
                                FileName = text,
                                WorkingDirectory = I4Framework.Prop.AppRootPath,
                                Arguments = string.Concat(new string[]
                                {
                                    "x mctraderlib.zip -o\"",
                                    I4Framework.Prop.AppRootPath,
                                    "\" -y -p",
                                    this.mc_zip_pwd
                                }),
                                UseShellExecute = false,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();
                        // WaitForExit blocks the caller until 7z finishes. The exit code is not
                        // read, so the zip is deleted whatever the result of the extraction.
                        process.WaitForExit();

                        System.IO.File.Delete(text3);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Does the same as UnzipMC for the second archive, using the mctraderlib2 file names. It
        /// has no culture check, so it extracts under every culture.
        /// </summary>
        private void UnzipMC2()
        {
            try
            {
                string text = I4Framework.Prop.AppRootPath + "mctraderlib2.dat";
                string text2 = I4Framework.Prop.AppRootPath + "mctraderlib2.zip";
                if (System.IO.File.Exists(text))
                {
                    System.IO.File.Copy(text, text2, true);
                }
                if (System.IO.File.Exists(text2))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[UnzipMC2] upzip " + text2
                    });
                    string text3 = I4Framework.Prop.AppRootPath + "7z\\7z.exe";
                    Process process = new Process
                    {
                        StartInfo = 
                        {
                            FileName = text3,
                            WorkingDirectory = I4Framework.Prop.AppRootPath,
                            Arguments = string.Concat(new string[]
                            {
                                "x mctraderlib2.zip -o\"",
                                I4Framework.Prop.AppRootPath,
                                "\" -y -p",
                                this.mc_zip_pwd
                            }),
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };
                    // This call also blocks until 7z exits, and the zip is then deleted without
                    // checking the result.
                    process.Start();
                    process.WaitForExit();

                    System.IO.File.Delete(text2);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Writes each line of 7z output to Trace. When the stream ends, e.Data is null and only
        /// the prefix is written.
        /// </summary>
        private void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Trace.WriteLine("[process7z_OutputDataReceived] " + e.Data);
        }

        /// <summary>
        /// Deletes each folder under the WorkSpace folder, which sits next to the users root, when
        /// no AppLayout file matches its name. For example, WorkSpace\L1 is kept only if
        /// AppRootPath has AppLayout_L1.txt.
        /// </summary>
        private void ClearWorkSpace()
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                // directoryInfo.Parent is null when the users root is a drive root. The resulting
                // exception is caught and logged.
                string text = directoryInfo.Parent.FullName + "\\WorkSpace";
                if (System.IO.Directory.Exists(text))
                {
                    DirectoryInfo directoryInfo2 = new DirectoryInfo(text);
                    DirectoryInfo[] directories = directoryInfo2.GetDirectories();
                    DirectoryInfo[] array = directories;
                    for (int i = 0; i < array.Length; i++)
                    {
                        DirectoryInfo directoryInfo3 = array[i];
                        if (!System.IO.File.Exists(I4Framework.Prop.AppRootPath + "AppLayout_" + directoryInfo3.Name + ".txt"))
                        {
                            // The delete is recursive. A failure here ends the loop, so the
                            // remaining folders are not checked.
                            System.IO.Directory.Delete(directoryInfo3.FullName, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Takes an object parameter so it fits single-argument thread or callback delegates. The
        /// cast fails for anything that is not a List&lt;string&gt;, and that error is logged.
        /// </summary>
        private void WriteSystemMessageLogCallBack(object msg)
        {
            try
            {
                List<string> list = (List<string>)msg;
                this.WriteSystemMessageLog(list);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Appends one formatted line to SystemMessageLog.txt. The list must hold at least eight
        /// entries in a fixed order. A shorter list throws, is logged, and writes nothing.
        /// </summary>
        private void WriteSystemMessageLog(List<string> list_msg)
        {
            try
            {
                // The lock serializes appends from concurrent callers, so lines never interleave
                // or hit a file-in-use error between them.
                lock (writeLock)
                {
                    string text = list_msg[0];
                    string text2 = list_msg[1];
                    string text3 = list_msg[2];
                    string status = list_msg[3];
                    string opid = list_msg[4];
                    string date = list_msg[5];
                    string time = list_msg[6];
                    string text4 = list_msg[7];
                    // The true argument opens the file in append mode and creates it if it is
                    // absent.
                    using (StreamWriter streamWriter = new StreamWriter(I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt", true))
                    {
                        // The current time is the default stamp. Supplied date and time replace it
                        // only when both are non-empty, with ".000" appended, so date "D" and time
                        // "T" give "D T.000".
                        string text5 = DateTime.Now.ToString("MM/dd HH:mm:ss.fff");
                        if (date != "" && time != "")
                        {
                            text5 = date + " " + time + ".000";
                        }
                        // The line has the form
                        // [stamp][status][opid][source][list[1]][list[7]]message. An empty source
                        // becomes "AppManager", and message CRLFs become "{,}", so "a\r\nb" is
                        // written as "a{,}b".
                        string value = string.Format("[{0}][{1}][{2}][{3}][{4}][{5}]{6}", new object[]
                        {
                            text5,
                            status,
                            opid,
                            (text == "") ? "AppManager" : text,
                            text2,
                            text4,
                            text3.Replace("\r\n", "{,}").Trim()
                        });
                        streamWriter.WriteLine(value);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Adds a message to the announcement window. A new window is created if none is loaded,
        /// and the existing one is reused otherwise. The window is kept topmost.
        /// </summary>
        public void ShowAnnouncement(string date, string time, string title, string msg, string url)
        {
            try
            {
                bool flag = false;
                // A closed window reports IsLoaded false, so a new one is created rather than
                // reusing the closed instance.
                if (announceWin == null || !announceWin.IsLoaded)
                {
                    flag = true;
                    MainContent.announceWin = new AnnouncementWindow();
                }
                MainContent.announceWin.AddMessage(date, time, title, msg, url);
                MainContent.announceWin.Topmost = true;
                // Show runs on every call, which brings a hidden but loaded window back into view.
                MainContent.announceWin.Show();
                if (flag)
                {
                    // Only a newly created window is placed at the bottom-left of the work area,
                    // so a window the user has moved stays where it is.
                    Rect workArea = SystemParameters.WorkArea;
                    MainContent.announceWin.Left = workArea.Left;
                    MainContent.announceWin.Top = workArea.Bottom - MainContent.announceWin.Height;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }
    }
}
