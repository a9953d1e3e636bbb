/*
 * One app in the store. Refresh reads AppFiles\appId\AppInfo.xml: an APPVER key means installed,
 * which shows Execute and the app folder's icon; otherwise Install is shown with an icon from the
 * images folder. CheckVersion stores the server version, compares it with the installed one,
 * records newer versions in MainContent's hash_update_app and relabels the button. The item
 * downloads nothing itself: DoUpdate forwards to the AppListItemSmall with the same appId, and
 * clicks outside the buttons open the shared AppInfoPage.
 */
using I4Framework;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// 應用程式商店中的一個應用程式：已安裝時可執行，否則可安裝；有新版時可更新。
    /// 安裝與更新由同一應用程式的 AppListItemSmall (已安裝清單的那一列) 進行。
    /// </summary>
    public partial class AppListItem : UserControl
    {
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string appNewVersion = "";
        public string statusCode = "";
        public string cate = "";
        public string forceUpdate = "0";
        public string ExeFileName = "";
        public string IconFileName = "";
        public bool hasNewVersion = false;
        public bool isUpdateing = false;
        public DragDropEffects dragDropEffect = DragDropEffects.Move;

        public AppListItem(string appId, string appName, string version, string statusCode, string cate, string forceUpdate, string targetAudience = "")
        {
            InitializeComponent();
            this.appId = appId;
            this.appName = appName;
            // The version passed in is the server's and becomes appNewVersion; appVersion is
            // filled only by Refresh from the installed description file.
            this.appNewVersion = version;
            this.statusCode = statusCode;
            this.cate = cate;
            this.forceUpdate = forceUpdate;
            text.Text = appName;
            text_targetAudience.Text = targetAudience;
            // Status codes "06" and "08" show image_beta; every other code hides it.
            image_beta.Visibility = statusCode == "06" || statusCode == "08" ? Visibility.Visible : Visibility.Collapsed;
            Refresh();
        }

        /// <summary>依 AppFiles\appId\AppInfo.xml 更新：版本、執行檔、圖示、按鈕</summary>
        public void Refresh()
        {
            Serializable.Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
            // An app counts as installed only if its description file loaded and contains APPVER;
            // a file without that key is treated as not installed.
            bool installed = info != null && info.ContainsKey("APPVER");
            if (installed)
            {
                appVersion = info["APPVER"];
                // ExeFileName is built only when both APPDIR and APPEXE exist; otherwise it keeps
                // its earlier value. Example: appId "A1", APPDIR "bin", APPEXE "a.exe" gives
                // AppFilesPath + "A1\bin\a.exe".
                if (info.ContainsKey("APPDIR") && info.ContainsKey("APPEXE"))
                    ExeFileName = MainContent.AppFilesPath + appId + "\\" + info["APPDIR"] + "\\" + info["APPEXE"];
                IconFileName = MainContent.AppFilesPath + appId + "\\" + (info.ContainsKey("ICON") ? info["ICON"] : "icon.png");
            }
            else
            {
                // When the app is not installed, the icon is looked up as AppImagesPath + appId +
                // ".png".
                IconFileName = MainContent.AppImagesPath + appId + ".png";
            }
            // If the icon file does not exist, image.Source keeps whatever it showed before.
            if (File.Exists(Func.LocalPath(IconFileName)))
                image.Source = Func.GetImageFromFile(this, IconFileName, System.Drawing.Imaging.ImageFormat.Png, true);
            btn_execute.Visibility = installed ? Visibility.Visible : Visibility.Collapsed;
            btn_install.Visibility = installed ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>伺服器版本較已安裝版本新時標為可更新</summary>
        public void CheckVersion(string version)
        {
            appNewVersion = version;
            Refresh();
            // An app with no installed version never counts as updatable; otherwise the result of
            // MainContent.CompareVersion(server, installed) decides.
            hasNewVersion = appVersion != "" && MainContent.CompareVersion(version, appVersion);
            if (hasNewVersion)
                MainContent.self.hash_update_app[appId] = version;
            // The caption is the "APPM.k1804" resource (falling back to "Update") when an update
            // exists, otherwise the literal "Install".
            btn_install.Content = hasNewVersion ? Func.GetResource("APPM.k1804", "Update").ToString() : "Install";
            // The button stays visible when an update exists or nothing is installed; an installed
            // app that is up to date hides it.
            btn_install.Visibility = hasNewVersion || appVersion == "" ? Visibility.Visible : Visibility.Collapsed;
        }

        private AppListItemSmall Small
        {
            // The small item is looked up afresh on each access and is null when the installed
            // list has no entry for this appId.
            get { return MainContent.list_appListItemSmall.FirstOrDefault(o => o.appId == appId); }
        }

        /// <summary>安裝或更新 (mode 2：下載後安裝)</summary>
        public void DoUpdate(int mode, bool showDialog, bool showCancel)
        {
            AppListItemSmall small = Small;
            // With no matching small item nothing happens; a null version makes the small item use
            // its own appNewVersion, without user confirmation and without running the app
            // afterwards.
            if (small != null)
                small.DoUpdate(null, mode, false, false, showDialog, showCancel);
        }

        /// <summary>應用程式資訊頁</summary>
        public void GoToInfoPage()
        {
            if (AppInfoPage.self == null)
                AppInfoPage.self = new AppInfoPage();
            AppInfoPage.self.appId = appId;
            AppInfoPage.self.appName = appName;
            // The icon is copied over so the info page shows the same image as this store entry.
            AppInfoPage.self.image.Source = image.Source;
            AppInfoPage.self.appVersion = appVersion;
            AppInfoPage.self.appNewVersion = appNewVersion;
            AppInfoPage.self.exeFileName = ExeFileName;
            AppInfoPage.self.statusCode = statusCode;
            // Show reads the fields set just above, so it must come after them.
            AppInfoPage.self.Show(this);
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse-ups whose OriginalSource is a Button are left to that button's handler; a
            // release on any other part of the item opens the info page.
            if (e.OriginalSource is Button)
                return;
            GoToInfoPage();
        }

        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            MainContent.self.ExecuteApp(ExeFileName, appId, cate, "", appName, false, forceUpdate);
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            DoUpdate(2, false, true);
        }
    }
}
