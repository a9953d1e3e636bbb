/*
 * Backs a chart window with its own chrome. The constructor loads the XAML, borrows the main
 * window's icon and sets a localized title. OnApplyTemplate then wires the template's minimize,
 * maximize and close buttons, its title-bar drag area and its resize grip. The maximize button
 * toggles between states, storing the normal size before maximizing and putting it back on
 * restore.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using static I4Framework.Define;
using I4Framework;

namespace OptionTrader.Charts
{
    /// <summary>
    /// TechChartWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TechChartWindow : Window
    {
        /// <summary>
        /// Size captured just before maximizing and reapplied on the next toggle; both stay 0 until
        /// the window has been maximized once.
        /// </summary>
        private double normalWidth;
        private double normalHeight;

        public TechChartWindow()
        {            
            InitializeComponent();

            // Application.Current.MainWindow must already exist when this window is constructed,
            // or reading its Icon fails.
            this.Icon = Application.Current.MainWindow.Icon;

            // "Tech Chart" is the fallback text passed along with the resource key.
            this.Title = Func.GetResource("OptionTrader.k1203", "Tech Chart").ToString();

            this.Closing += TechChartWindow_Closing;
        }       

        private void TechChartWindow_Closing(object sender, CancelEventArgs e)
        {
            
        }

        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name, and each handler is attached only when the
            // part exists and is of the cast type; a template without a part simply leaves that
            // action unwired.
            var minButton = this.GetTemplateChild("CommonMinimizeRadialButton") as Button;
            var maxButton = this.GetTemplateChild("CommonMaximizeRadialButton") as Button;
            var closeButton = this.GetTemplateChild("CommonCloseRadialButton") as Button;
            if (minButton != null)
            {
                minButton.Click += btn_min_Click;
            }
            if (maxButton != null)
            {
                maxButton.Click += btn_max_Click;
            }
            if (closeButton != null)
            {
                closeButton.Click += btn_close_Click;
            }
            var titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
            // The grip is made visible in code, so it shows even if the template hides it.
            var resizeGrip = this.GetTemplateChild("i4_WindowResizeGrip") as System.Windows.Controls.Primitives.ResizeGrip;

            if (resizeGrip != null)
            {
                resizeGrip.Visibility = Visibility.Visible;
            }
        }

        private void btn_max_Click(object sender, RoutedEventArgs e)
        {

            // Acts as a toggle: from Normal it maximizes, and from any other state it restores the
            // stored size.
            if (this.WindowState == WindowState.Normal)
            {
                normalWidth = this.ActualWidth;
                normalHeight = this.ActualHeight;

                // The screen is taken from the main window's handle, not this one's, so the limits
                // come from the monitor hosting the main window; WorkingArea leaves out the
                // taskbar area.
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow);
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(helper.Handle);
                this.MaxHeight = screen.WorkingArea.Height;
                this.MaxWidth = screen.WorkingArea.Width;

                this.WindowState = WindowState.Maximized;
                // The size is pinned to the new limits after the state change.
                this.Height = this.MaxHeight;
                this.Width = this.MaxWidth;
            }
            else
            {
                // The stored size goes back before the state returns to Normal; MaxWidth and
                // MaxHeight are left at the working-area values.
                this.Width = normalWidth;
                this.Height = normalHeight;

                this.WindowState = WindowState.Normal;
            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// DragMove runs while the left button is down over the title bar and moves the window with
        /// the mouse.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
