/*
 * Shows the shared help page, MainContent.page6, inside a window that hides instead of closing, so
 * one instance can be shown again. The constructor takes the main window's icon once that window
 * is loaded, applies the dark style when selected, and hooks the templated close button and title
 * bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// HelpWindow.xaml 的互動邏輯
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();

            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            // A WPF element can have only one parent, so page6 must not be placed in another
            // container while this window holds it.
            border.Child = MainContent.page6;

            if (MainContent.AppExtendedResources == "Dark")
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;

            // Called explicitly once the style is set; if a template part is not found,
            // GetTemplateChild yields null and that handler is skipped.
            this.OnApplyTemplate();
            this.Closing += HelpWindow_Closing;
        }

        /// <summary>
        /// Cancelling the close keeps the instance and its hosted page alive, so
        /// MainContent.helpWin can show it again.
        /// </summary>
        void HelpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            var btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null) btn.Click += btn_close_Click;

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null) bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove throws unless the left mouse button is down; any such failure is logged instead
        /// of propagating.
        /// </summary>
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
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
