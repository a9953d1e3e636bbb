/*
 * Hosts the shared page10 in a window that hides instead of closing, so one instance can be shown
 * repeatedly. It copies the main window's icon when that window has loaded, applies the dark
 * window style when that theme is set, and hooks the template's close button and title bar. The
 * close button, Escape and the system close all end in the same hidden state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using I4Framework;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
	/// <summary>
	/// TradeAccountGroupWindow.xaml 的互動邏輯
	/// </summary>
	public partial class TradeAccountGroupWindow : Window
	{
		public TradeAccountGroupWindow()
		{
			this.InitializeComponent();
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // WPF throws here if page10 is still the child of another element, because an element
            // can have only one parent.
            this.border.Child = MainContent.page10;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            // Called directly so the close button and title bar get their handlers; any part
            // missing from the template is skipped.
            this.OnApplyTemplate();
            this.Closing += TradeAccountGroupWindow_Closing;
        }

        /// <summary>
        /// Closing is cancelled and the window is only hidden, so the same instance can be shown
        /// again. page10 is re-attached to the border each time it is hidden, unless another host holds it.
        /// </summary>
        void TradeAccountGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            if (LogicalTreeHelper.GetParent(MainContent.page10) == null)
            {
                border.Child = MainContent.page10;
            }
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn;
            if ((btn = (this.GetTemplateChild("PART_Close") as Button)) != null)
            {
                btn.Click += btn_close_Click;
            }

            Border bdr;
            if ((bdr = (this.GetTemplateChild("PART_TITLEBAR") as Border)) != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            if (LogicalTreeHelper.GetParent(MainContent.page10) == null)
            {
                border.Child = MainContent.page10;
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down; that exception is logged
                // instead of propagating.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Null arguments are enough because btn_close_Click reads neither of them.
                this.btn_close_Click(null, null);
            }
        }
    }
}
