/*
 * Edits the MCGO real-time monitor settings held in one MCGORTMonitorSettingItem. The item is
 * fetched through MainContent.TradeAdvAPI in Reload and sent back with SetMCGORTMonitorSetting
 * after every check box click or webhook edit. Reload fills the item on a worker thread that the
 * UI thread joins, then copies its 0/1 flags into the check boxes and pulls the DingTalkWebHook
 * entry out of ExtSetting. Enabling monitoring needs a culture-specific TeamViewer executable;
 * without it the box is reverted and the help window opens. Logged settings show ExtSetting only
 * as "***" or empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// MCgoSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MCgoSettingWindow : Window
    {
        /// <summary>
        /// Created on the first Reload and reused afterwards; every handler mutates and resends
        /// this same object, so they depend on Reload having run first.
        /// </summary>
        private TCTradeAdvAPILib.MCGORTMonitorSettingItem settingItem;

        public MCgoSettingWindow()
        {
            InitializeComponent();

            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            if (MainContent.AppExtendedResources == "Dark")
                Style = I4Framework.Func.GetResource("BlackWindow") as Style;

            // Called explicitly after the style is set so the close button and title bar drag get
            // hooked.
            this.OnApplyTemplate();
            this.Closing += MCgoSettingWindow_Closing;
            this.Loaded += MCgoSettingWindow_Loaded;

            try
            {
                // Only for MainWindowPostfix "4" in the non-dark theme does the right panel get a
                // white background, grey border and rounded corners; any failure here is ignored.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);
                }
            }
            catch (Exception)
            {

            }

            // Each QR label and image pair is shown only if its PNG exists; the path is built by
            // plain concatenation, so AppDictionariesAPath must end with a separator.
            if (File.Exists(I4Framework.Prop.AppDictionariesAPath + "Images/mcgo_qrcode_android.png"))
            {
                text_qr_android.Visibility = Visibility.Visible;
                image_qr_android.Visibility = Visibility.Visible;
            }
            else
            {
                text_qr_android.Visibility = Visibility.Collapsed;
                image_qr_android.Visibility = Visibility.Collapsed;
            }

            if (File.Exists(I4Framework.Prop.AppDictionariesAPath + "Images/mcgo_qrcode_ios.png"))
            {
                text_qr_ios.Visibility = Visibility.Visible;
                image_qr_ios.Visibility = Visibility.Visible;
            }
            else
            {
                text_qr_ios.Visibility = Visibility.Collapsed;
                image_qr_ios.Visibility = Visibility.Collapsed;
            }
        }

        public void Reload()
        {
            try
            {
                if (settingItem == null)
                    settingItem = Common.Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem();

                // The API call runs on a new thread, but Join blocks the UI thread until it ends,
                // so the lines below read the filled item; if the call throws, the error is logged
                // and the item keeps its previous values.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        MainContent.TradeAdvAPI.GetMCGORTMonitorSetting(settingItem);
                    }
                    catch (Exception exx)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, exx.Message + Environment.NewLine + exx.StackTrace);
                    }
                    return;
                });
                thread.Start();
                thread.Join();

                // The webhook in ExtSetting is masked as "***" so it does not reach the log.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "GetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo.ToString()
                    + " Enable=" + settingItem.Enable.ToString()
                    + " QuoteInfo=" + settingItem.QuoteInfo.ToString()
                    + " ReportInfo=" + settingItem.ReportInfo.ToString()
                    + " SignalInfo=" + settingItem.SignalInfo.ToString()
                    + " TradeInfo=" + settingItem.TradeInfo.ToString()
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));

                // Any value other than 1 leaves the box unchecked.
                checkBox_enable.IsChecked = settingItem.Enable == 1 ? true : false;
                checkBox_quoteInfo.IsChecked = settingItem.QuoteInfo == 1 ? true : false;
                checkBox_tradeInfo.IsChecked = settingItem.TradeInfo == 1 ? true : false;
                checkBox_reportInfo.IsChecked = settingItem.ReportInfo == 1 ? true : false;
                checkBox_fillInfo.IsChecked = settingItem.FillInfo == 1 ? true : false;
                checkBox_signalInfo.IsChecked = settingItem.SignalInfo == 1 ? true : false;

                // The handler is detached while the text is loaded so that filling the box does
                // not fire TextChanged and write the settings straight back; it is reattached
                // afterwards.
                textBox_dingTalkWebhook.TextChanged -= TextBox_dingTalkWebhook_TextChanged;
                textBox_dingTalkWebhook.Text = "";
                // ExtSetting is treated as ";"-separated key=value pairs, and the last
                // DingTalkWebHook pair wins; for example "X=1;DingTalkWebHook=abc" puts "abc" in
                // the box. If ExtSetting is null, Split throws and the catch skips the rest,
                // including reattaching the handler.
                foreach (var item in settingItem.ExtSetting.Split(';'))
                {
                    if (item.Split('=')[0] == "DingTalkWebHook")
                        textBox_dingTalkWebhook.Text = item.Replace("DingTalkWebHook=", "");
                }
                textBox_dingTalkWebhook.TextChanged += TextBox_dingTalkWebhook_TextChanged;

                // The right-hand options panel is usable only while monitoring is enabled.
                border_right.IsEnabled = checkBox_enable.IsChecked.Value;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reload is public, so other callers can refresh the controls from the API later as well.
        /// </summary>
        void MCgoSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Reload();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void MCgoSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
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

        /// <summary>
        /// Escape hides the window the same way the close button does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// When enabling, the code looks for AppRootPath +
        /// "TeamViewer\TeamViewerQS_&lt;culture&gt;.exe"; if it is missing, a modal dialog is
        /// shown, the box is reverted, Common.install_teamviewer_enable_mcgo is set, the help
        /// window opens, and nothing is sent to the API.
        /// </summary>
        private void checkBox_enable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_enable.IsChecked == true && !System.IO.File.Exists(I4Framework.Prop.AppRootPath + @"TeamViewer\TeamViewerQS_" + I4Framework.Prop.AppCulture + ".exe"))
                {
                    DialogWindow w = new DialogWindow(DialogWindow.BUTTONTYPE.OK, true, "", "", true);
                    // Assigning Owner throws if this window has never been shown; the dialog then
                    // centres on screen with its own taskbar entry and a title built from the app
                    // name resource plus the culture's postfix.
                    try
                    {
                        w.Owner = this;
                    }
                    catch (Exception)
                    {
                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        w.ShowInTaskbar = true;
                        w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                    }
                    w.ShowDialog();

                    checkBox_enable.IsChecked = false;
                    Common.install_teamviewer_enable_mcgo = true;

                    // A new HelpWindow is created only when none exists or the stored one is not
                    // loaded; because HelpWindow cancels its close, the stored instance is
                    // normally reused.
                    if (MainContent.helpWin == null || !MainContent.helpWin.IsLoaded)
                        MainContent.helpWin = new HelpWindow();

                    MainContent.helpWin.Show();
                    MainContent.helpWin.Activate();
                    return;
                }

                border_right.IsEnabled = checkBox_enable.IsChecked.Value;
                // Enable and ExtSetting are both taken from the current controls before sending,
                // so the webhook text goes out with the enable change.
                settingItem.Enable = checkBox_enable.IsChecked == true ? 1 : 0;
                // ExtSetting is replaced by the single DingTalkWebHook pair, so any other pairs
                // read in Reload are not sent back.
                settingItem.ExtSetting = "DingTalkWebHook=" + textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo.ToString()
                    + " Enable=" + settingItem.Enable.ToString()
                    + " QuoteInfo=" + settingItem.QuoteInfo.ToString()
                    + " ReportInfo=" + settingItem.ReportInfo.ToString()
                    + " SignalInfo=" + settingItem.SignalInfo.ToString()
                    + " TradeInfo=" + settingItem.TradeInfo.ToString()
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared handler for the detail boxes; the Tag string picks the field: "0" FillInfo, "1"
        /// QuoteInfo, "2" TradeInfo, "3" ReportInfo, "4" SignalInfo. For example, checking the box
        /// tagged "2" sets TradeInfo to 1. A Tag outside these values changes no field, but the
        /// item is still sent.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                int value = cb.IsChecked == true ? 1 : 0;
                switch (cb.Tag.ToString())
                {
                    case "0":
                        settingItem.FillInfo = value;
                        break;
                    case "1":
                        settingItem.QuoteInfo = value;
                        break;
                    case "2":
                        settingItem.TradeInfo = value;
                        break;
                    case "3":
                        settingItem.ReportInfo = value;
                        break;
                    case "4":
                        settingItem.SignalInfo = value;
                        break;
                }
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo.ToString()
                    + " Enable=" + settingItem.Enable.ToString()
                    + " QuoteInfo=" + settingItem.QuoteInfo.ToString()
                    + " ReportInfo=" + settingItem.ReportInfo.ToString()
                    + " SignalInfo=" + settingItem.SignalInfo.ToString()
                    + " TradeInfo=" + settingItem.TradeInfo.ToString()
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every text change, so each keystroke sends the whole item; like the enable
        /// handler, it rewrites ExtSetting as only the DingTalkWebHook pair.
        /// </summary>
        private void TextBox_dingTalkWebhook_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                settingItem.ExtSetting = "DingTalkWebHook=" + textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo.ToString()
                    + " Enable=" + settingItem.Enable.ToString()
                    + " QuoteInfo=" + settingItem.QuoteInfo.ToString()
                    + " ReportInfo=" + settingItem.ReportInfo.ToString()
                    + " SignalInfo=" + settingItem.SignalInfo.ToString()
                    + " TradeInfo=" + settingItem.TradeInfo.ToString()
                    + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
