/*
 * Runs the same check, download and alert cycle as the AppManager updater, for the settings
 * package whose id is the AppManager key plus ".PermanentData". CheckAvailablePermanentData starts
 * a thread that reads the current and pending versions from update.xml, defaulting each to
 * "0.0.0", and asks AppManagerInfo for the server version. The completion handler then downloads,
 * deletes or alerts about an existing zip, or re-downloads. DownloadBinary alerts directly when
 * auto-download is off; otherwise it downloads on another thread and alerts on completion. Each
 * background step gets a new dedicated thread rather than a pool thread, and ShowUpdateAlert does
 * its UI work on the main window dispatcher.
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
    class CheckPermanentDataUpdate
    {
        public static CheckPermanentDataUpdate self = null;

        /// <summary>
        /// The current and pending versions come from PermanentDataCurrVer and PermanentDataNewVer
        /// in update.xml; the server version comes from the info reply or from DownloadBinary's
        /// argument.
        /// </summary>
        public string permanent_data_id = "";
        public string permanent_data_ver = "";
        public string permanent_data_new_ver = "";
        public string permanent_data_server_ver = "";

        /// <summary>
        /// Returns as soon as the thread starts.
        /// </summary>
        public void CheckAvailablePermanentData()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    if (!File.Exists(Prop.AppRootPath + "update.xml")) return;

                    Property<string, string> property = Common.ReadUpdateXml();
                    // Example: AppManagerKey "X" gives id "X.PermanentData", the name sent to the
                    // server.
                    permanent_data_id = property["AppManagerKey"] + ".PermanentData";

                    // A missing entry reads as "0.0.0", so an install without it still compares
                    // versions and builds zip paths, such as Update\X.PermanentData.0.0.0.zip.
                    if (!property.ContainsKey("PermanentDataCurrVer"))
                        permanent_data_ver = "0.0.0";
                    else 
                        permanent_data_ver = property["PermanentDataCurrVer"];

                    if (!property.ContainsKey("PermanentDataNewVer"))
                        permanent_data_new_ver = "0.0.0";
                    else
                        permanent_data_new_ver = property["PermanentDataNewVer"];

                    // Handlers are attached before Download so that no event is missed.
                    AppManagerInfo info = new AppManagerInfo();
                    info.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(permanentDataInfo_OnCompletedEvent);
                    info.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(permanentDataInfo_OnFailedEvent);
                    info.Download(permanent_data_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
            // Threads created this way are foreground threads, so a running check keeps the
            // process alive until it ends.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // With AutoDownloadSystemUpdate "0" only the alert appears; otherwise the server
                // and pending versions are stored and a new thread downloads them.
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1", false).ToString() == "0") //User Option
                {
                    ShowUpdateAlert();
                }
                else //Default
                {
                    permanent_data_server_ver = version;
                    permanent_data_new_ver = curr_version;

                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            AppManagerBinary binary = new AppManagerBinary();
                            binary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                            binary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(permanentDataBinary_OnFailedEvent);
                            // Passes the id, the server version, the update.xml key name and the
                            // pending version.
                            binary.Download(id, permanent_data_server_ver, "PermanentDataNewVer", permanent_data_new_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void permanentDataInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Trace, this, "permanentDataInfo_OnFailedEvent");
        }

        /// <summary>
        /// Same branch order as the AppManager handler. When CompareVersion is true, the package is
        /// downloaded through DownloadBinary. An existing pending zip is deleted when pending
        /// equals current, and alerted about otherwise. With no zip and pending differing from
        /// current, a download starts.
        /// </summary>
        void permanentDataInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                // A sender of another type leaves info null; the resulting throw is logged.
                AppManagerInfo info = sender as AppManagerInfo;
                permanent_data_server_ver = info.version;

                if (MainContent.CompareVersion(permanent_data_server_ver, permanent_data_new_ver))
                {
                    DownloadBinary(permanent_data_id, permanent_data_server_ver, permanent_data_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + permanent_data_id + "." + permanent_data_new_ver + ".zip"))
                {
                    if (permanent_data_new_ver == permanent_data_ver)
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", permanent_data_id);                        
                    else
                        ShowUpdateAlert();
                }
                else if (permanent_data_new_ver != permanent_data_ver)
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            AppManagerBinary binary = new AppManagerBinary();
                            binary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                            binary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(permanentDataBinary_OnFailedEvent);
                            // This download is given the pending and current versions, not the
                            // server version that DownloadBinary passes.
                            binary.Download(permanent_data_id, permanent_data_new_ver, "PermanentDataNewVer", permanent_data_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void permanentDataBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Trace, this, "permanentDataBinary_OnFailedEvent");
        }

        void permanentDataBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// Skipped when alertAppid already maps PermanentData to the current server version; the
        /// queued lambda reads the field when it runs, not when it is queued.
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                if (!MainContent.alertAppid.ContainsKey("PermanentData") || MainContent.alertAppid["PermanentData"].ToString() != permanent_data_server_ver)
                {
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // The message puts the localized setting-file label, which defaults to
                            // "Setting File", before the shared update text.
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), Func.GetResource("APPM.k942", "Setting File").ToString() + " " + Func.GetResource("APPM.k915", null).ToString(), "", "PermanentData", permanent_data_server_ver, false, 0, 0, "", "", "", "", true);
                            MainContent.self.ChangeSystemTrayIcon(true);

                            // A disabled btn4 is re-enabled but kept hidden.
                            if (MainContent.self.btn4 != null && MainContent.self.btn4.IsEnabled == false)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Hidden;
                            }

                            // btn3 is shown when present.
                            if (MainContent.self.btn3 != null)
                            {
                                MainContent.self.btn3.Visibility = Visibility.Visible;
                            }

                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = Visibility.Visible;
                            }
                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                MenuBar2.self.btn4.ToolTip = null;
                            }

                            // Records the announced version under PermanentData in
                            // hash_update_system2.
                            MainContent.hash_update_system2["PermanentData"] = permanent_data_server_ver;

                            // Layout postfix "4" shows the menu item and publishes
                            // ShowUpdateButton on AppManager_Command when memberAPI exists.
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

                            // Refreshes the update button tooltip after all the visibility changes
                            // above are applied.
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
