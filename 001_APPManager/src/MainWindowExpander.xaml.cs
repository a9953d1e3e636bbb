/*
 * Switches the launcher into floating mode. The click hides the main window's border element and
 * shows the single floating toolbar instance, then lets the window shrink to any width and keeps
 * it above other windows.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>切換為浮動模式：隱藏主視窗框 (I4F_MainWindowBorder)，顯示浮動工具列；雙擊浮動工具列即還原</summary>
    public partial class MainWindowExpander : UserControl
    {
        public static MainWindowExpander self = null;

        public MainWindowExpander()
        {
            InitializeComponent();
            self = this;
        }

        private void btn_floating_Click(object sender, RoutedEventArgs e)
        {
            Border brd = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
            // If either the border element or the floating toolbar is missing, the click does
            // nothing, so the switch is never applied halfway.
            if (brd == null || FloatingModeUserControl.self == null)
                return;
            brd.Visibility = Visibility.Collapsed;
            FloatingModeUserControl.self.Visibility = Visibility.Visible;
            Application.Current.MainWindow.MinWidth = 0;
            Application.Current.MainWindow.Topmost = true;
        }
    }
}
