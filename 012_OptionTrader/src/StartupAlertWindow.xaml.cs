/*
 * Startup notice window: its OK button and its template close button both close it, first storing
 * "0" under the startup-alert property when the don't-show box is ticked.
 */
using FastOrderBox;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    public partial class StartupAlertWindow : Window
    {
        public StartupAlertWindow()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            // The template may have no PART_Close button, so the null check skips wiring it.
            var closeButton = GetTemplateChild("PART_Close") as Button;
            if (closeButton != null)
            {
                closeButton.Click += btn_close_Click;
            }

            btn_ok.Click += btn_ok_Click;

            // Takes its icon from the application's main window.
            this.Icon = global::System.Windows.Application.Current.MainWindow.Icon;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) box counts as unchecked.
            if (checkBox_dontShow.IsChecked == true)
            {
                Func.SetAppCommonProperty("ShowStartupAlertWindnow", "0", false, null);
            }

            this.Close();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_dontShow.IsChecked == true)
            {
                Func.SetAppCommonProperty("ShowStartupAlertWindnow", "0", false, null);
            }

            this.Close();
        }
    }
}
