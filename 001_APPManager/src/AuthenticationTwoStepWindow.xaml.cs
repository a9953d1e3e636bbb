/*
 * Prompts for a second-step verification code for one broker account and asks the back end to send
 * that code. The constructor parses a delimited parameter string into account key, phone number
 * and remember option. When a contact list is given, it instead fills a combo box for choosing
 * where the code goes. On load the window does one of three things: waits for the user to press
 * send, disables entry when there is no phone number, or sends at once. btn_reSend_Click chooses
 * QuoteAPI or memberAPI for the request and runs a countdown before resending is allowed, and a
 * static dictionary keeps one open window per account key.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq.Expressions;

namespace APPManager
{
    /// <summary>
    /// AuthenticationTwoStepWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AuthenticationTwoStepWindow : Window
    {
        /// <summary>
        /// Maps each broker_acc to its open window. A new window for the same key closes the old
        /// one, and the Closing handler removes the entry.
        /// </summary>
        public static Dictionary<string,AuthenticationTwoStepWindow> dict_win = new Dictionary<string, AuthenticationTwoStepWindow>();
        public string broker_acc = "";
        public string broker = "";
        public string acc = "";
        /// <summary>
        /// Length of the resend countdown in seconds; timer_time is reset to this value each time a
        /// code is requested.
        /// </summary>
        private int default_timer_time = 120;
        private int timer_time = 120;
        private string tel = "";
        private DispatcherTimer sendTimer;
        /// <summary>
        /// Non-null only when a contact list was passed to the constructor; this switches
        /// btn_reSend_Click to the contact-based request.
        /// </summary>
        public List<string> list_contact = null;
        /// <summary>
        /// Sent as SMSCONTENT with the resend request; built from a resource with [BROKER] and
        /// [ACCOUNT] replaced by this window's values.
        /// </summary>
        public string sms_msg = "";

        /// <summary>
        /// param is split on ';' into account key, phone, remember period and remember flag; for
        /// example, "B1-123;0912345678;30D;1;" gives five parts, so all four fields are read.
        /// Without ';', it is split on ':' and the second part becomes the key. Each field is read
        /// only when the part count exceeds its position plus one, so the flag at position 3 needs
        /// five parts.
        /// </summary>
        public AuthenticationTwoStepWindow(string param,string contact_info = null)
        {
            this.InitializeComponent();
            List<string> strArray = param.Split(';').ToList();
            if (strArray.Count > 1)
            {
                this.broker_acc = strArray[0];
            }
            else
            {
                strArray = param.Split(':').ToList<string>();
                if (strArray.Count > 1)
                    this.broker_acc = strArray[1];
            }

            // Closing the earlier window runs its Closing handler, which removes the key. This
            // window is registered only afterwards, so that removal cannot drop the new entry.
            // Errors while closing are ignored.
            try
            {
                if(dict_win.ContainsKey(broker_acc))
                {
                    dict_win[broker_acc].Close();
                }
            }
            catch(Exception ex)
            {
            }
            dict_win[broker_acc] = this;

            if (strArray.Count > 2)
            {
                this.tel = strArray[1].Trim();
            }
            string _tel = this.tel;
            // The number is shown only when it is longer than eight characters. "0912345678" keeps
            // its first two and last four characters and becomes "09XXXX5678"; shorter numbers
            // leave textBox_id unchanged.
            if (_tel.Length > 8)
            {
                _tel = _tel.Substring(0, _tel.Length - 8) + "XXXX" + _tel.Substring(_tel.Length - 4, 4);
                this.textBox_id.Text = _tel;
            }
            if (strArray.Count > 3)
            {
                // The trailing letter picks resource k03 or k03.1. Every such letter is removed
                // before the rest replaces [TIME], so "30D" inserts "30"; any other suffix leaves
                // the checkbox text unchanged.
                string _send = strArray[2].ToUpper();
                if (_send.EndsWith("D"))
                {
                    _send = _send.Replace("D", "");
                    this.checkBox_remember.Content = Func.GetResource("AuthenticationTwoStepWindow.k03", "").ToString().Replace("[TIME]", _send);
                }
                else if (_send.EndsWith("H"))
                {
                    _send = _send.Replace("H", "");
                    this.checkBox_remember.Content = Func.GetResource("AuthenticationTwoStepWindow.k03.1", "").ToString().Replace("[TIME]", _send);
                }
            }
            if (strArray.Count > 4)
            {
                // "1" checks the box; any other value unchecks it.
                this.checkBox_remember.IsChecked 
                    = (strArray[3] == "1") ? new Nullable<bool>(true) : new Nullable<bool>(false);
            }

            // The key is read as broker before the '-' and account after it. With no '-', broker
            // is the whole key and acc stays empty, so the title is not changed.
            string[] strArray1 = this.broker_acc.Split(new char[] { '-' });
            if (strArray1.Length != 0)
            {
                this.broker = strArray1[0];
            }
            if (strArray1.Length > 1)
            {
                this.acc = strArray1[1];
            }
            if (this.acc != "")
            {
                base.Title = string.Concat(Func.GetResource("AuthenticationTwoStepWindow.k01", "Two Step Auth")?.ToString(), " - ", this.acc);
            }

            sms_msg = Func.GetResource("AuthenticationTwoStepWindow.k09", "").ToString().Replace("[BROKER]", broker).Replace("[ACCOUNT]", acc);

            base.Loaded += new RoutedEventHandler(this.AuthenticationTwoStepWindow_Loaded);
            base.Closing += new CancelEventHandler(this.AuthenticationTwoStepWindow_Closing);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.AuthenticationTwoStepWindow_IsVisibleChanged);
            this.OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                base.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }

            try
            {
                // With a contact list, the fixed phone box is swapped for a combo box holding the
                // non-blank trimmed entries, with the first one selected, and the remember option
                // is hidden. An all-blank list leaves nothing selected.
                if(contact_info != null)
                {
                    list_contact = contact_info.Split(';').ToList();
                    
                    this.textBox_id.Visibility = Visibility.Hidden;
                    this.comboBox_id.Visibility = Visibility.Visible;
                    foreach (string s in list_contact)
                    {
                        if(s.Trim() == "")
                        {
                            continue;
                        }
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Content = s.Trim();
                        comboBoxItem.Tag = s.Trim();
                        this.comboBox_id.Items.Add(comboBoxItem);
                    }

                    if (this.comboBox_id.Items.Count > 0)
                    {
                        this.comboBox_id.SelectedIndex = 0;
                    }

                    this.checkBox_remember.Visibility = Visibility.Hidden;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void AuthenticationTwoStepWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void AuthenticationTwoStepWindow_Closing(object sender, CancelEventArgs e)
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

            }
        }

        /// <summary>
        /// Activation is posted to the dispatcher so it runs after loading finishes. If a contact
        /// is selected, the send button is shown and the window waits. A phone that is empty or
        /// "NULL" in any case disables code entry and shows a message. Otherwise the code is sent
        /// immediately by calling btn_reSend_Click with null event arguments.
        /// </summary>
        private void AuthenticationTwoStepWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        this.Activate();

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));

                if (this.comboBox_id.SelectedItem != null)
                {
                    btn_reSend.Content = Func.GetResource("AuthenticationTwoStepWindow.k10", "Send Message").ToString();
                    this.border_timer.Visibility = Visibility.Hidden;
                    this.btn_reSend.Visibility = Visibility.Visible;
                }
                else if (this.tel == "" || this.tel.ToUpper() == "NULL")
                {
                    string msg = Func.GetResource("AuthenticationTwoStepWindow.k08", "").ToString();
                    this.textBlock_msg.Text = msg;
                    this.textBox_code.IsEnabled = false;
                    this.border_timer.Visibility = Visibility.Hidden;
                    checkBox_remember.IsEnabled = false;
                }
                else
                {
                    btn_reSend_Click(btn_reSend, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Hooks the template's close button and title bar by part name; any part that is not found
        /// is skipped.
        /// </summary>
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
            base.Close();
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

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new Nullable<bool>(true);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(false);
        }

        /// <summary>
        /// The watermark is visible only while the code box is empty.
        /// </summary>
        private void textBox_code_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.textBox_code.Text == "")
                {
                    this.textBlock_watermark.Visibility = Visibility.Visible;
                }
                else
                {
                    this.textBlock_watermark.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends a request, then starts the resend countdown. With a contact list, it sends
        /// VERTIFICATE_DDA for the selected contact, or an empty value if none is selected.
        /// Otherwise it sends RESENDVERIFYCODE with ACCOUNT_MASK, plus SMSCONTENT when set, but
        /// only while quoteAPI_connected is true. On both paths QuoteAPI is used when present, else
        /// memberAPI. The countdown starts even if no request was sent.
        /// </summary>
        private void btn_reSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(list_contact != null)
                {
                    string tel = "";
                    if (this.comboBox_id.SelectedItem != null)
                    {
                        tel = (this.comboBox_id.SelectedItem as ComboBoxItem).Tag.ToString();
                    }

                    if (MainContent.QuoteAPI != null)
                    {
                        MainContent.QuoteAPI.GeneralQuery(0, "VERTIFICATE_DDA", tel, 1, this.broker_acc);
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[btn_reSend_Click] GeneralQuery strQueryName=VERTIFICATE_DDA strQueryParam=" + tel + " strAcctMask=" + this.broker_acc });
                    }
                    else if (MainContent.memberAPI != null)
                    {
                        object recieveData = "ACCOUNT:VERTIFICATE_DDA";
                        MainContent.memberAPI.DoSomething(10, 0, tel + "&ACCOUNT_MASK=" + this.broker_acc, ref recieveData);
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[btn_reSend_Click] DoSomething FuncType=" + 10 + " param2=" + tel + "&ACCOUNT_MASK=" + this.broker_acc + " param3=ACCOUNT:VERTIFICATE_DDA" });
                    }

                }
                else
                {
                    string param = "ACCOUNT_MASK=" + this.broker_acc;
                    if (sms_msg != "")
                    {
                        param = param + "&SMSCONTENT=" + sms_msg;
                    }
                    if (MainContent.quoteAPI_connected)
                    {
                        if (MainContent.QuoteAPI != null)
                        {
                            MainContent.QuoteAPI.GeneralQuery(0, "RESENDVERIFYCODE", param, 1, this.broker_acc);
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[btn_reSend_Click] GeneralQuery strQueryName=RESENDVERIFYCODE strQueryParam=" + param + " strAcctMask=" + this.broker_acc });
                        }
                        else if (MainContent.memberAPI != null)
                        {
                            object recieveData = "RESENDVERIFYCODE";
                            MainContent.memberAPI.DoSomething(10, 0, param, ref recieveData);
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[btn_reSend_Click] DoSomething FuncType=" + 10 + " param2=" + param + " param3=RESENDVERIFYCODE" });
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[btn_reSend_Click] quoteAPI_connected=" + MainContent.quoteAPI_connected });
                    }
                }

                // The send button stays hidden until the countdown ends, so a new timer is created
                // only after the previous one has stopped.
                this.btn_reSend.Visibility = Visibility.Hidden;
                this.timer_time = this.default_timer_time;
                this.textBlock_time.Text = this.timer_time.ToString();
                this.border_timer.Visibility = Visibility.Visible;
                this.sendTimer = new System.Windows.Threading.DispatcherTimer();
                sendTimer.Interval = TimeSpan.FromMilliseconds(1000);
                sendTimer.IsEnabled = true;
                // Each one-second tick shows the current value, then decrements it. The starting
                // 120 is therefore shown for two ticks, and the tick that shows 0 stops the timer
                // and brings back the button with the resend label, about 121 seconds after
                // sending.
                sendTimer.Tick +=
                    new EventHandler((object timerSender, EventArgs timerArgs) =>
                    {
                        this.textBlock_time.Text = this.timer_time.ToString();
                        if (this.timer_time <= 0)
                        {
                            sendTimer.Stop();
                            sendTimer = null;
                            this.btn_reSend.Content = Func.GetResource("AuthenticationTwoStepWindow.k06", "Resend Message").ToString();
                            this.border_timer.Visibility = Visibility.Hidden;
                            this.btn_reSend.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.timer_time--;
                        }
                    });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
