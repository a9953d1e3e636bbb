/*
 * Checks the server for a newer AppManager build and, depending on settings and local files,
 * downloads it or alerts the user. CheckAvailableAppManager queues work that reads the key and
 * versions from update.xml and starts an AppManagerInfo request. Its completion handler compares
 * the server version with the pending one and then calls DownloadBinary, deletes or alerts about
 * an existing zip, or queues a download. DownloadBinary alerts at once when auto-download is off;
 * otherwise it queues an AppManagerBinary download whose completion alerts. Instance fields carry
 * the id and versions between these asynchronous steps, and ShowUpdateAlert runs its UI work on
 * the main window's dispatcher.
 */
using I4Framework;
using static I4Framework.Define;
using static I4Framework.Serializable;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace APPManager.Download
{
    class CheckAppManagerUpdate
    {
        public static CheckAppManagerUpdate self = null;

        /// <summary>
        /// The id and the current and pending versions come from AppManagerKey, AppManagerCurrVer
        /// and AppManagerNewVer in update.xml; the server version comes from the info reply or from
        /// DownloadBinary's argument.
        /// </summary>
        public string app_manager_id = "";
        public string app_manager_ver = "";
        public string app_manager_new_ver = "";
        public string app_manager_server_ver = "";

        /// <summary>
        /// Returns at once; the check runs on a thread-pool thread.
        /// </summary>
        public void CheckAvailableAppManager()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadAppManagerInfo));
        }

        private void DownloadAppManagerInfo(object state)
        {
            try
            {
                // Without update.xml no check is made.
                if (!File.Exists(Prop.AppRootPath + "update.xml")) return;

                Property<string, string> property = Common.ReadUpdateXml();

                app_manager_id = property["AppManagerKey"];
                app_manager_ver = property["AppManagerCurrVer"];
                app_manager_new_ver = property["AppManagerNewVer"];

                // Handlers are attached before Download so that an event raised during the call is
                // not missed.
                AppManagerInfo info = new AppManagerInfo();
                info.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(appManagerInfo_OnCompletedEvent);
                info.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(appManagerInfo_OnFailedEvent);

                info.Download(app_manager_id);
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With AutoDownloadSystemUpdate "0" only the alert appears and the fields stay unchanged.
        /// Otherwise version becomes the server version and curr_version the pending one, and the
        /// download is queued with id as its state.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0")//User Option
                {
                    ShowUpdateAlert();
                }
                else//Default
                {
                    app_manager_server_ver = version;
                    app_manager_new_ver = curr_version;

                    ThreadPool.QueueUserWorkItem(
                        new WaitCallback(DownloadAppManagerBinary), id);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DownloadAppManagerBinary(object state)
        {
            try
            {
                // state is the package id passed when the work item was queued.
                string sid = state.ToString();

                AppManagerBinary binary = new AppManagerBinary();
                binary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(appManagerBinary_OnCompletedEvent);
                binary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(appManagerBinary_OnFailedEvent);

                // The update.xml key name AppManagerNewVer goes along with the server and pending
                // versions.
                binary.Download(sid, app_manager_server_ver, "AppManagerNewVer", app_manager_new_ver);
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        void appManagerInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Trace, this, "appManagerInfo_OnFailedEvent");
        }

        /// <summary>
        /// When CompareVersion(server, pending) is true, the build is downloaded through
        /// DownloadBinary. Otherwise, if Update\{id}.{pending}.zip exists, the id's zips are
        /// deleted when pending equals current, and an alert is shown when it does not. Failing
        /// both, a download is queued again if pending differs from current. Example: id "AM" with
        /// pending "1.2" checks Update\AM.1.2.zip.
        /// </summary>
        void appManagerInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not an AppManagerInfo leaves info null; the dereference then
                // throws and is only logged.
                AppManagerInfo info = sender as AppManagerInfo;
                app_manager_server_ver = info.version;

                if (MainContent.CompareVersion(app_manager_server_ver, app_manager_new_ver))
                {
                    DownloadBinary(app_manager_id, app_manager_server_ver, app_manager_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + app_manager_id + "." + app_manager_new_ver + ".zip"))
                {
                    if (app_manager_new_ver == app_manager_ver)
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", app_manager_id);
                    else
                        ShowUpdateAlert();
                }
                else if (app_manager_new_ver != app_manager_ver)
                {
                    ThreadPool.QueueUserWorkItem(
                        new WaitCallback(DownloadAppManagerBinary), app_manager_id);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void appManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Trace, this, "appManagerBinary_OnFailedEvent");
        }

        void appManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// Skipped when alertAppid already maps AppManager to the current server version.
        /// BeginInvoke queues the work on the UI thread and returns at once; the lambda reads
        /// app_manager_server_ver when it runs, not when it is queued.
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                if (!MainContent.alertAppid.ContainsKey("AppManager") || MainContent.alertAppid["AppManager"].ToString() != app_manager_server_ver)
                {
                        MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k915", null).ToString(), "", "AppManager", app_manager_server_ver, false, 0, 0, "", "", "", "", true);
                                MainContent.self.ChangeSystemTrayIcon(true);

                                // A disabled btn4 is re-enabled but kept hidden, and btn3 is
                                // shown.
                                if (MainContent.self.btn4.IsEnabled == false)
                                {
                                    MainContent.self.btn4.IsEnabled = true;
                                    MainContent.self.btn4.Visibility = Visibility.Hidden;
                                }

                                MainContent.self.btn3.Visibility = Visibility.Visible;

                                if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                }
                                if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }

                                // Records the announced version under AppManager in
                                // hash_update_system2.
                                MainContent.hash_update_system2["AppManager"] = app_manager_server_ver;

                                // Layout postfix "4" shows the system update menu item and also
                                // publishes ShowUpdateButton on the AppManager_Command topic when
                                // memberAPI is available.
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                    MainContent.self.menu_systemUpdate.ToolTip = null;

                                    if (MainContent.memberAPI != null)
                                    {
                                        Func.SystemLogger(LogStatus.Trace, this, "send topic AppManager_Command lParam=" + (int)AppCommandType.ShowUpdateButton);
                                        object topicParam = "";
                                        MainContent.memberAPI.TopicPublish("AppManager_Command", (int)AppCommandType.ShowUpdateButton, "", ref topicParam);
                                    }
                                }

                                Common.ShowUpdateButtonToolTip();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
