/*
 * Menu bar buttons that forward to MainContent's shared menu handler. Each passes the matching
 * menu item as the sender, so both buttons open the same pages as the main menu.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>選單列 (NewAppManager 2 的版面)：應用程式商店、系統更新</summary>
    public partial class MenuBar2 : UserControl
    {
        public static MenuBar2 self = null;

        public MenuBar2()
        {
            InitializeComponent();
            self = this;
        }

        private void btn_store_Click(object sender, RoutedEventArgs e)
        {
            MainContent.self.menu_Click(MainContent.self.menu_appstore, e);
        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            MainContent.self.menu_Click(MainContent.self.menu_systemUpdate, e);
        }
    }
}
