/*
 * One app as a row in the installed list and as an icon in the toolbar; UserControl_Loaded hides
 * the detail panel when the control sits in a horizontal StackPanel. DoUpdate creates and starts a
 * DownloadingApp and sets isUpdateing to block repeat calls. The download's failed or installed
 * event is posted back to this control's dispatcher as UpdateFinished, which re-enables the
 * buttons, refreshes this row, the lists and the store item after a success, sends LoadApp and
 * PleaseDoNextAppUpdate messages and has MainContent check its update queue. Clicking the icon
 * runs the app through MainContent.ExecuteApp, and the EnableAppListItem message registered in the
 * constructor turns the icon back on. Deleting removes the app folder and the app's entries from
 * the installed list, toolbar and menu.
 */
using APPManager.Download;
using I4Framework;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// 一個應用程式：已安裝清單 (AppManagement) 中一列，常用工具列 (AppManagement2) 中一個圖示。
    /// 點圖示執行；安裝、更新 (下載並解壓至 AppFiles\appId)、刪除、取消下載。
    /// </summary>
    public partial class AppListItemSmall : UserControl
    {
        public string appId = "";
        public string appName = "";
        public string appNewVersion = "";
        public string statusCode = "";
        public string cate = "";
        public string forceUpdate = "0";
        public string description = "";
        public string ExeFileName = "";
        public bool isUpdateing = false;
        /// <summary>
        /// Created on demand by menu_console_Click and reused while it is still loaded.
        /// </summary>
        public ConsoleWindow ConsoleWindow = null;
        /// <summary>
        /// The running download, set in DoUpdate and cleared in UpdateFinished.
        /// </summary>
        private DownloadingApp downloading = null;

        public AppListItemSmall(string appId, string appName, string version, string statusCode, string cate, string forceUpdate, string description = "", string updatedAt = "", string updateInfo = "")
        {
            InitializeComponent();
            this.appId = appId;
            this.appName = appName;
            this.appNewVersion = version;
            this.statusCode = statusCode;
            this.cate = cate;
            this.forceUpdate = forceUpdate;
            this.description = description;
            text.Text = appName;
            image.ToolTip = appName;
            // text_newVersion shows the server version, while text_version (filled by
            // LoadExistImage) holds the installed version that CheckVersion and DoUpdate read as
            // state.
            text_newVersion.Text = version;
            // Keeps the text before the first space and turns '-' into '/', so "x-y-z t" becomes
            // "x/y/z"; an empty string stays empty.
            text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
            // When updateInfo is empty, the description is shown in its place.
            SetUpdateInfo(updateInfo, description);
            LoadExistImage();
            // 執行結束 (或啟動失敗) 後重新可點
            Func.RegisterMessage(this, "EnableAppListItem" + appId);
        }

        /// <summary>已安裝時讀 AppInfo.xml：版本、執行檔、圖示</summary>
        public void LoadExistImage()
        {
            Serializable.Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
            // A missing or unreadable description file leaves version, ExeFileName and image
            // unchanged.
            if (info == null)
                return;
            // Without an APPVER key the earlier version text stays in place.
            if (info.ContainsKey("APPVER"))
                text_version.Text = info["APPVER"];
            if (info.ContainsKey("APPDIR") && info.ContainsKey("APPEXE"))
                ExeFileName = MainContent.AppFilesPath + appId + "\\" + info["APPDIR"] + "\\" + info["APPEXE"];
            // With no ICON key, the icon is expected as icon.png in the app folder.
            string icon = MainContent.AppFilesPath + appId + "\\" + (info.ContainsKey("ICON") ? info["ICON"] : "icon.png");
            if (File.Exists(Func.LocalPath(icon)))
                image.Source = Func.GetImageFromFile(this, icon, System.Drawing.Imaging.ImageFormat.Png, true);
        }

        public void SetUpdateInfo(string updateInfo, string description)
        {
            text_updateInfo.Text = updateInfo != "" ? updateInfo : description;
        }

        /// <summary>伺服器版本較已安裝版本新時顯示更新按鈕，並記入 hash_update_app</summary>
        public void CheckVersion(string version)
        {
            appNewVersion = version;
            text_newVersion.Text = version;
            // An empty installed version never shows the update button. Example: after a delete
            // text_version is "", so hasNew is false, the button hides and the app leaves
            // hash_update_app.
            bool hasNew = text_version.Text != "" && MainContent.CompareVersion(version, text_version.Text);
            btn_update.Visibility = hasNew ? Visibility.Visible : Visibility.Collapsed;
            if (hasNew)
            {
                // Records the pending version and switches the tray icon; the else branch removes
                // the entry, keeping hash_update_app in step with this row.
                MainContent.self.hash_update_app[appId] = version;
                MainContent.self.ChangeSystemTrayIcon(true);
            }
            else
            {
                MainContent.self.hash_update_app.Remove(appId);
            }
        }

        /// <summary>
        /// 下載並安裝 version (null 為伺服器最新版)。showDialog 顯示下載視窗，showCancel 顯示取消按鈕；
        /// 安裝完成後若此應用程式在等待執行清單中即執行 (LoadApp)。
        /// </summary>
        public void DoUpdate(string version, int mode, bool userConfirmed, bool execAfter, bool showDialog, bool showCancel)
        {
            // A second call while a download is running is ignored, not queued; isUpdateing is
            // cleared only in UpdateFinished, so it stays set until the download raises its failed
            // or installed event.
            if (isUpdateing)
                return;
            isUpdateing = true;
            // Update and delete stay disabled for the whole download, so the folder cannot be
            // deleted while it is being filled.
            btn_update.IsEnabled = false;
            btn_delete.IsEnabled = false;
            btn_cancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            btn_cancel.IsEnabled = true;
            // The install counts as a first install when the app folder has no AppInfo.xml yet.
            bool isFirstInstall = !File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml");
            // The old version is the installed text_version; a null version falls back to
            // appNewVersion, the server version from the constructor or the last CheckVersion.
            downloading = new DownloadingApp(appId, appName, text_version.Text, version ?? appNewVersion, "", statusCode, cate, true, isFirstInstall);
            // The main window owns the download window only when a dialog is wanted,
            // DoNotShowMainWindow is not "1" and that window is loaded.
            if (showDialog && MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                downloading.Owner = Application.Current.MainWindow;
            // BeginInvoke runs UpdateFinished on this control's dispatcher thread, the only thread
            // allowed to touch its WPF buttons.
            downloading.OnFailedEvent += delegate { Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateFinished(false))); };
            downloading.OnInstalledCompletedEvent += delegate { Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateFinished(true))); };
            // With showDialog false the download runs with no window on screen.
            if (showDialog)
                downloading.Show();
            downloading.StartDownload();
        }

        private void UpdateFinished(bool installed)
        {
            // Clearing the flag first lets a DoUpdate started later in this method chain (for
            // example through CheckUpdateQueue) proceed.
            isUpdateing = false;
            downloading = null;
            btn_cancel.Visibility = Visibility.Collapsed;
            btn_update.IsEnabled = true;
            btn_delete.IsEnabled = true;
            if (installed)
            {
                // AfterInstalled refreshes every view of the app before LoadApp is sent for this
                // appId.
                AfterInstalled();
                Func.SendMessage(this, Define.MessageType.LOCAL_INSIDE, appId, "LoadApp");
            }
            // These steps run after both success and failure, so the window is un-grayed and the
            // next queued update is started even when this install failed.
            MainContent.GrayWindow(false);
            Func.SendMessage(this, Define.MessageType.LOCAL_INSIDE, appId, "PleaseDoNextAppUpdate");
            MainContent.self.CheckUpdateQueue();
        }

        /// <summary>安裝完成：加入已安裝清單、常用工具列與選單，商店的那一項改為可執行</summary>
        public void AfterInstalled()
        {
            // LoadExistImage must run first so that CheckVersion compares against the APPVER just
            // installed.
            LoadExistImage();
            CheckVersion(appNewVersion);
            if (AppManagement.self != null)
                AppManagement.self.AddItem(MainContent.list_appListItemSmall.FirstOrDefault(o => o.appId == appId) ?? this);
            // The toolbar icon and menu entry are added only when MainWindowPostfix is "4".
            if (MainContent.MainWindowPostfix == "4" && AppManagement2.self != null)
            {
                AppManagement2.self.AddItem(appId);
                MainContent.self.AddAppMenuItem(appId, appName);
            }
            // Calling CheckVersion on the store item also runs its Refresh, which switches it from
            // Install to Execute.
            AppListItem big = MainContent.list_appListItemBig2.FirstOrDefault(o => o.appId == appId);
            if (big != null)
                big.CheckVersion(appNewVersion);
        }

        public void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored during a download and while no executable is known.
            if (isUpdateing || ExeFileName == "")
                return;
            // The icon is disabled only for the duration of the synchronous ExecuteApp call and
            // re-enabled right after it; the EnableAppListItem message re-enables it as well.
            image.IsEnabled = false;
            MainContent.self.ExecuteApp(ExeFileName, appId, cate, "", appName, false, forceUpdate);
            image.IsEnabled = true;
        }

        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            // Updates to the server version after the user's click, with no download window, the
            // cancel button shown and no run afterwards.
            DoUpdate(null, 2, true, false, false, true);
        }

        /// <summary>刪除：應用程式未執行時刪除 AppFiles\appId，從已安裝清單與工具列移除</summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // A running app is not deleted; the method stops when ProcessRunning reports true.
            if (MainContent.ProcessRunning(ExeFileName, appId, appName, true))
                return;
            MainContent.DeleteDirectory(MainContent.AppFilesPath + appId, this);
            AppManagement.self.RemoveItem(this);
            if (AppManagement2.self != null)
                AppManagement2.self.RemoveItem(appId);
            MainContent.self.RemoveAppMenuItem(appId);
            // Clearing the version text and executable path makes CheckVersion and the icon click
            // treat the app as not installed.
            text_version.Text = "";
            ExeFileName = "";
            MainContent.self.hash_update_app.Remove(appId);
            // Refresh on the store item no longer finds AppInfo.xml, so the item shows Install
            // again.
            AppListItem big = MainContent.list_appListItemBig2.FirstOrDefault(o => o.appId == appId);
            if (big != null)
                big.Refresh();
        }

        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // cancelDownload is a static flag on DownloadingApp rather than a field of this row's
            // download; the cancel button stays disabled until the next DoUpdate enables it.
            DownloadingApp.cancelDownload = true;
            btn_cancel.IsEnabled = false;
        }

        private void menu_console_Click(object sender, RoutedEventArgs e)
        {
            // A closed console window is no longer loaded, so a new one is created instead of
            // showing a closed window.
            if (ConsoleWindow == null || !ConsoleWindow.IsLoaded)
                ConsoleWindow = new ConsoleWindow(appName);
            ConsoleWindow.Show();
            ConsoleWindow.Activate();
        }

        /// <summary>在橫向的工具列中只顯示圖示</summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            StackPanel panel = Parent as StackPanel;
            // Only a horizontal StackPanel parent hides the details; a vertical panel or any other
            // parent shows them.
            dockPanel_detail.Visibility = panel != null && panel.Orientation == Orientation.Horizontal ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>EnableAppListItem&lt;appId&gt;：應用程式已結束或啟動失敗，圖示重新可點</summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType type, object data, object group)
        {
            // The handler ignores type, data and group, so any message routed to this control
            // re-enables the icon.
            image.IsEnabled = true;
        }
    }
}
