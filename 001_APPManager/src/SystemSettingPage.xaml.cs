/*
 * Switches the settings page between three numbered views. Views 1 and 2 put MainContent.page3 or
 * page4 into the Context host. View 3 hides that host and shows the tab control. The chosen button
 * gets the selected style, and the others get the normal one. The latest instance is kept in self
 * so other code can call ShowPage.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>系統設定頁：1 交易帳號 (page3)、2 報價連線 (page4)、3 元件設定 (ControllersFiles 的設定頁籤)</summary>
    public partial class SystemSettingPage : UserControl
    {
        public static SystemSettingPage self = null;

        public SystemSettingPage()
        {
            InitializeComponent();
            self = this;
        }

        public void ShowPage(int page)
        {
            Style selected = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
            Style normal = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_trade.Style = page == 1 ? selected : normal;
            btn_quote.Style = page == 2 ? selected : normal;
            btn_setting.Style = page == 3 ? selected : normal;
            tabControl.Visibility = page == 3 ? Visibility.Visible : Visibility.Collapsed;
            Context.Visibility = page == 3 ? Visibility.Collapsed : Visibility.Visible;
            // For view 3, Context keeps its old content, only hidden. Any other number selects no
            // button, hides the tabs and leaves Context unchanged.
            if (page == 1)
                Context.Content = MainContent.page3;
            else if (page == 2)
                Context.Content = MainContent.page4;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag must hold its view number as an integer text, or the parse throws.
            ShowPage(int.Parse(((Button)sender).Tag.ToString()));
        }
    }
}
