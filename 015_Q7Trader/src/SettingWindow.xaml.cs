/*
 * A modal settings dialog owned by the application's main window, with its OK and Cancel buttons
 * wired in the constructor. When it is shown with ShowDialog, either button sets DialogResult,
 * which closes the dialog and makes ShowDialog return true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;
using System.Windows.Resources;
using I4Framework;
using Resources = Q7Trader.Properties.Resources;
using QuasaVan;

namespace Q7Trader
{
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            // Owner is set before the window is shown, so the dialog stays above the main window
            // and is minimized with it.
            Owner = Application.Current.MainWindow;
            Loaded += new RoutedEventHandler(SettingWindow_Loaded);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
        }

        void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ReloadSetting() 
        {
            // The hotkey defaults to "F8" when the setting is absent.
            String orderHotkey = Func.GetAppCommonProperty("KeyTrader.PopupOrder.Hotkey", "F8").ToString();
        }

    }
}
