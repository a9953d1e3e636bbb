/*
 * A single info page, held in the static self, that AppListItem fills with one app's fields before
 * calling Show. Show places the page in the app store window's content area if that window is
 * visible, otherwise in the main content area, and remembers what it replaced so Back can restore
 * it. The Execute and Install buttons look up the store item with the same appId and delegate to
 * MainContent.ExecuteApp or to that item's DoUpdate.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>應用程式資訊頁：版本、說明、執行或安裝；在商店 (或主畫面) 中顯示，返回即回到商店</summary>
    public partial class AppInfoPage : UserControl
    {
        /// <summary>
        /// Created on first use by AppListItem.GoToInfoPage and reused, so the public fields below
        /// are overwritten each time another app is shown.
        /// </summary>
        public static AppInfoPage self = null;

        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string appNewVersion = "";
        public string exeFileName = "";
        public string statusCode = "";
        private ContentControl host = null;
        private object previous = null;

        public AppInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>在商店視窗 (顯示中時) 或主畫面顯示</summary>
        public void Show(AppListItem item)
        {
            text_name.Text = appName;
            // Example: installed "1.0" with server "1.2" shows "1.0 → 1.2"; nothing installed with
            // server "1.2" shows "1.2"; equal versions show one number.
            text_version.Text = appVersion == "" ? appNewVersion : appVersion + (appNewVersion != "" && appNewVersion != appVersion ? " → " + appNewVersion : "");
            AppListItemSmall small = MainContent.list_appListItemSmall.FirstOrDefault(o => o.appId == appId);
            text_description.Text = small == null ? "" : small.description;
            btn_execute.Visibility = exeFileName != "" ? Visibility.Visible : Visibility.Collapsed;
            // The install button copies the store item's current visibility and caption (Install
            // or Update) instead of working them out again.
            btn_install.Visibility = item.btn_install.Visibility;
            btn_install.Content = item.btn_install.Content;
            host = MainContent.appStoreWin != null && MainContent.appStoreWin.IsVisible ? MainContent.appStoreWin.Context : MainContent.self.Context;
            // When the page is already on screen for another app, previous is not replaced by the
            // page itself, so Back still returns to the earlier content.
            if (host.Content != this)
                previous = host.Content;
            host.Content = this;
            MainContent.self.EnableBackButton(true);
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            // host stays null until Show has run; in that case Back only turns the back button
            // off.
            if (host != null)
                host.Content = previous;
            MainContent.self.EnableBackButton(false);
        }

        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            // The category comes from the store list; an app missing from it is run with an empty
            // category.
            AppListItem item = MainContent.list_appListItemBig2.FirstOrDefault(o => o.appId == appId);
            MainContent.self.ExecuteApp(exeFileName, appId, item == null ? "" : item.cate, "", appName);
        }

        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            AppListItem item = MainContent.list_appListItemBig2.FirstOrDefault(o => o.appId == appId);
            // An app that is not in list_appListItemBig2 makes this button do nothing; otherwise
            // it uses the same mode-2 arguments as the store item's own Install button.
            if (item != null)
                item.DoUpdate(2, false, true);
        }
    }
}
