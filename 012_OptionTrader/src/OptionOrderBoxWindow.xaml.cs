/*
 * Shows an order box window with its own chrome: the template's close button closes it, dragging
 * the title bar moves it, and closing marks it closed, drops its content and resets
 * Common.newOrderType to 0.
 */
using System;
using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OptionTrader
{
    /// <summary>
    /// OptionOrderBoxWindow.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class OptionOrderBoxWindow :Window
    {
        /// <summary>
        /// Lets code holding this window see that closing has begun; nothing here sets it back to
        /// false.
        /// </summary>
        public bool isClosed = false;
        public OptionOrderBoxWindow()
        {
            this.InitializeComponent();
            this.Closing += OptionOrderBoxWindow_Closing;

            if (Common.strAppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        private void OptionOrderBoxWindow_Closing(object sender, CancelEventArgs e)
        {         
            isClosed = true;
            this.Content = null;
            Common.newOrderType = 0;
        }

        public override void OnApplyTemplate()
        {

            // Missing template parts are skipped, so a template without PART_Close or
            // PART_TITLEBAR gives no close button or no drag.
            Button nOrderBtnClose = this.GetTemplateChild("PART_Close") as Button;
            if (nOrderBtnClose != null)
            {
                nOrderBtnClose.Click += btn_close_Click;
            }

            Border nOrderHeader = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (nOrderHeader != null)
            {
                nOrderHeader.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }

}//namespace The OptionTrader
