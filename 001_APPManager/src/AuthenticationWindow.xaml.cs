/*
 * Asks for a verification code for one account key and reports the user's choice through
 * DialogResult. The constructor closes any window already open for the same key, registers itself
 * in a static dictionary and shows the account part of the key as the title. It also wires the
 * load, visibility and closing handlers, and Closing removes the key again. Loading activates the
 * window and focuses the code box; hiding the window sets the result to false.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// AuthenticationWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AuthenticationWindow : Window
    {
        private string broker_acc = "";
        /// <summary>
        /// One open window per account key; a window for a key already present replaces the earlier
        /// one.
        /// </summary>
        public static Dictionary<string, AuthenticationWindow> dict_win = new Dictionary<string, AuthenticationWindow>();
        public AuthenticationWindow(string brokerAcc)
        {
            this.InitializeComponent();

            try
            {
                // The old window's Closing handler removes the key, so this window is registered
                // only after that close. Errors from closing are ignored.
                if(dict_win.ContainsKey(brokerAcc))
                {
                    dict_win[brokerAcc].Close();
                }
            }
            catch(Exception ex)
            {

            }

            dict_win[brokerAcc] = this;

            this.broker_acc = brokerAcc;
            string tempAcc = "";
            // "B1-12345" shows "12345"; a key with no '-', or nothing after it, shows the whole
            // key.
            string[] split = broker_acc.Split('-');
            if (split.Length > 1)
            { 
                tempAcc = split[1];
            }

            if (tempAcc != "")
            {
                textBlock_title.Text = tempAcc;
            }
            else
            {
                textBlock_title.Text = this.broker_acc;
            }

            base.Loaded += new RoutedEventHandler(this.AuthenticationWindow_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.AuthenticationWindow_IsVisibleChanged);
            base.Closing += new CancelEventHandler(this.AuthenticationWindow_Closing);

            this.OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                base.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }
        }

        private void AuthenticationWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (dict_win.ContainsKey(broker_acc))
                {
                    dict_win.Remove(broker_acc);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// When the window is hidden, the result is set to false. In WPF, setting DialogResult
        /// throws when the window was not opened with ShowDialog, and that exception is swallowed
        /// here.
        /// </summary>
        private void AuthenticationWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (!IsVisible)
                {
                    this.DialogResult = false;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void AuthenticationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activation and focus are posted to the dispatcher so they run after loading
                // completes, letting the user type the code straight away.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        this.Activate();
                        this.textBox_code.Focus();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button btnClose = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(this.btn_close_Click);
            }

            System.Windows.Controls.Border bdrTitle = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdrTitle != null)
            {
                bdrTitle.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[]
                {
                    ex2.Message + Environment.NewLine + ex2.StackTrace
                });
            }
        }

        /// <summary>
        /// In WPF, setting DialogResult on a modal window closes it, and ShowDialog returns this
        /// value.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
