/*
 * Hosts the shared MainContent.page4 control in a window that is hidden rather than closed, so one
 * instance can be shown again. On each hide, page4 is put back into the window's border if it has
 * no parent at that moment. The close button and title bar from the template are wired to hide and
 * to drag the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;
using I4Framework;
using Newtonsoft.Json;
using APPManager.SystemManager;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Shell;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountWindow : Window
    {
        public QuoteAccountWindow()
        {
            InitializeComponent();

            // Takes the main window's icon only once that window has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // page4 is reattached on every hide, unless another host holds it then, so it is back
            // here if it was taken out in the meantime.
            border.Child = MainContent.page4;

            // In the dark theme the window uses the BlackWindow style resource.
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called from the constructor to attach the close and drag handlers; a template part
            // that is not found is skipped by the null checks.
            OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(QuoteAccountWindow_Closing);
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive, so it is only hidden and can be
        /// shown again.
        /// </summary>
        void QuoteAccountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();

            // A null parent means no other container holds page4, so it is attached here again.
            if (LogicalTreeHelper.GetParent(MainContent.page4) == null)
            {
                border.Child = MainContent.page4;
            }

            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn = GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            if (LogicalTreeHelper.GetParent(MainContent.page4) == null)
            {
                border.Child = MainContent.page4;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not pressed; the exception is
                // logged.
                DragMove();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape hides the window by the same path as the close button.
                btn_close_Click(null, null);
            }
        }
    }
}
