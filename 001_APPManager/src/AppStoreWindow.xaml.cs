/*
 * Hosts the app-store page in a tool window that hides instead of closing, so the single instance
 * can be shown again. The constructor picks the page and width, applies the dark style when
 * configured, and wires the template's close button and title bar. Escape, the close button and
 * the window's X all end in Hide.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// AppStoreWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AppStoreWindow : Window
    {
        public AppStoreWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AppStoreWindow_Loaded);

            // EvviViaOEM builds, except DalneLia systems, show page1 in a narrower 700 px window.
            // All others show page1_3 at the XAML width.
            if (Common.version_type == Common.VersionType.EvviViaOEM && !MainContent.TCSystemName.StartsWith("DalneLia"))
            {
                Context.Content = MainContent.page1;
                this.Width = 700;
            }
            else
            {
                Context.Content = MainContent.page1_3;
            }
            Closing += new System.ComponentModel.CancelEventHandler(AppStoreWindow_Closing); //當點X離開視窗時

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // GetTemplateChild returns null until the template is applied, and the null checks in
            // OnApplyTemplate allow for that.
            OnApplyTemplate();
        }

        void AppStoreWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window's icon is copied only once that window has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
        }

        public override void OnApplyTemplate()
        {
            Button button_Close = this.GetTemplateChild("PART_Close") as Button;
            if (button_Close != null)
            {
                button_Close.Click += btn_close_Click;
            }

            Border bdr_Title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_Title != null)
            {
                bdr_Title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is still pressed, so its failure is
                // logged rather than allowed to propagate.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void AppStoreWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window object alive so the app-store button can show
            // it again.
            e.Cancel = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }
    }
}
