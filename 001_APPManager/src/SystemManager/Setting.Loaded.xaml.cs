/*
 * Builds the system-settings page and saves some of its choices. The Loaded handler first shows or
 * hides the login, auto-update, lock, hotkey, beta, trade-password and report sections. It decides
 * this from the version type, the system name and stored flags. It then fills the alert, login,
 * power, theme, font and time-revise controls from stored properties, where "1" means on. On the
 * first load it records the heading offsets in systemSetting_offset. The other handlers write
 * changes back: the lock checkbox and idle-minute box store their values and restart or dispose
 * MainContent.self.idleTimer, and the sound-file picker stores the chosen WAV path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Management;
using System.IO;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;
using System.Windows.Forms;
using APPManager.SystemManager;
namespace APPManager.SystemManager
{
    public partial class Setting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs all loading inside one try, so an exception at any step is logged at LV0 and skips
        /// every step after it. Controls not yet set then keep their XAML defaults.
        /// </summary>
        private void Setting_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Non-AlgoMaster OEM builds with oem_enable_auto_login "0" always lose the
                // auto-login row. The remember-password row stays only if EnableRememberPwd is not
                // "0". When it is "0", the whole login-setting heading and border go too.
                if (Common.version_type == Common.VersionType.EvviViaOEM && Common.oem_enable_auto_login == "0" && MainContent.TCSystemName.StartsWith("AlgoMaster") == false)
                {
                    border_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    grid_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    line_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0", false).ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;
                        text_loginSetting.Visibility = System.Windows.Visibility.Collapsed;
                        border_loginSetting.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // TW builds hide auto-login and show the remember-ID row instead, whatever the
                // stored flags say.
                if (Common.version_type == Common.VersionType.TW)
                {
                    this.border_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    this.grid_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    this.line_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    this.border_rememberID.Visibility = System.Windows.Visibility.Visible;
                    this.line_rememberID.Visibility = System.Windows.Visibility.Visible;
                }

                // Applies to every version. A missing or "0" EnableAutoLogin collapses auto-login
                // again, so the row is visible only when no block hides it. The remember-password
                // rule is repeated here, so it can also hide the login heading on builds the OEM
                // check skipped.
                if (Func.GetAppGlobalPermanentData("EnableAutoLogin", "0", false) == "0")
                {
                    border_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    grid_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    line_autoLogin.Visibility = System.Windows.Visibility.Collapsed;
                    if (Func.GetAppGlobalPermanentData("EnableRememberPwd", "0", false).ToString() == "0")
                    {
                        grid_rememberPwd.Visibility = System.Windows.Visibility.Collapsed;
                        text_loginSetting.Visibility = System.Windows.Visibility.Collapsed;
                        border_loginSetting.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        grid_rememberPwd.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // Only non-AlgoMaster OEM builds toggle the auto-update row. Every other build
                // keeps the row's XAML visibility.
                if (Common.version_type == Common.VersionType.EvviViaOEM && MainContent.TCSystemName.StartsWith("AlgoMaster") == false)
                {
                    if (Func.GetAppGlobalPermanentData("EnableAutoUpdateApp", "0", false) == "0")
                    {
                        grid_autoUpdateApp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        grid_autoUpdateApp.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // Each alert WAV missing from the culture folder hides its sound checkbox and
                // relabels its event checkbox with the SM.k209 text, falling back to "Enable". The
                // two no-response checkboxes are relabelled the same way if any one of the three
                // files is missing.
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_ordercum.wav"))
                {
                    this.checkBox_allCum_sound.Visibility = Visibility.Collapsed;
                    this.checkBox_allCum.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_orderfail.wav"))
                {
                    this.checkBox_orderFail_sound.Visibility = Visibility.Collapsed;
                    this.checkBox_orderFail.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }
                if (!System.IO.File.Exists(Prop.AppCulturePath + "alert_orderok.wav"))
                {
                    this.checkBox_orderSuccess_sound.Visibility = Visibility.Collapsed;
                    this.checkBox_orderSuccess.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_orderNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                    this.checkBox_marketNoResponse.Content = Func.GetResource("SM.k209", "Enable").ToString();
                }

                // Reads the alert options as strings from the common properties. Every flag
                // defaults to "0" except AlertMessage, which defaults to "1", so message alerts
                // start on.
                AlertAllCum = Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                AlertAllCumSound = Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();
                AlertOrderFail = Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();
                AlertOrderSuccess = Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();
                AlertOrderNoResponse = Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();
                // The three time values are parsed from stored text with a default of "3". They
                // reach the spinners further down only if they pass the Minimum check.
                AlertOrderNoResponseTime = 3;
                Int32.TryParse(Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);
                AlertMarketNoResponse = Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();
                AlertMarketNoResponseTime = 3;
                Int32.TryParse(Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);
                AlertMessage = Func.GetAppCommonProperty("AlertMessage", "1").ToString();
                AlertMessageTime = 3;
                Int32.TryParse(Func.GetAppCommonProperty("AlertMessageTime", "3").ToString(), out AlertMessageTime);
                AlertMessageSound = Func.GetAppCommonProperty("AlertMessageSound", "0").ToString();
                AlertMessageSoundFile = Func.GetAppCommonProperty("AlertMessageSoundFile", "").ToString();

                // When no custom message sound is stored, or the stored file no longer exists, the
                // field points to tada.wav in the culture folder and the file-name box is left
                // empty. This fallback is only logged and never saved, so the stored property
                // stays as it was.
                if (AlertMessageSoundFile == "" || !System.IO.File.Exists(AlertMessageSoundFile))
                {
                    AlertMessageSoundFile = Prop.AppCulturePath + "tada.wav";
                    text_alertMessage_select_file.Text = "";
                    if (System.IO.File.Exists(AlertMessageSoundFile))
                    {
                        Func.SystemLogger(LogStatus.LV15, System.Windows.Application.Current, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.LV15, System.Windows.Application.Current, "AlertMessageSoundFile (tada.wav) not exist " + AlertMessageSoundFile);
                    }
                }
                else
                {
                    // An existing custom file shows only its file name, e.g. a stored path ending
                    // in "\Sounds\ding.wav" displays "ding.wav".
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = fileInfo.Name;
                    Func.SystemLogger(LogStatus.LV15, this, "set AlertMessageSoundFile=" + AlertMessageSoundFile);
                }



                // Only the exact string "1" checks a box. Any other stored text, including "true",
                // leaves it unchecked.
                this.checkBox_allCum.IsChecked = (AlertAllCum == "1");
                this.checkBox_allCum_sound.IsChecked = (AlertAllCumSound == "1");
                this.checkBox_partCum.IsChecked = (AlertPartCum == "1");

                this.checkBox_orderFail.IsChecked = (AlertOrderFail == "1");
                this.checkBox_orderFail_sound.IsChecked = (AlertOrderFailSound == "1");
                this.checkBox_orderSuccess.IsChecked = (AlertOrderSuccess == "1");
                this.checkBox_orderSuccess_sound.IsChecked = (AlertOrderSuccessSound == "1");


                this.checkBox_orderNoResponse.IsChecked = (AlertOrderNoResponse == "1");
                this.checkBox_marketNoResponse.IsChecked = (AlertMarketNoResponse == "1");

                // Each spinner takes the stored value only when it is strictly greater than that
                // spinner's Minimum. A value equal to or below it leaves the spinner at its
                // current value.
                if (AlertOrderNoResponseTime > this.int_orderNoRespose.Minimum)
                {
                    this.int_orderNoRespose.Value = AlertOrderNoResponseTime;
                }
                if (AlertMarketNoResponseTime > this.int_marketNoRespose.Minimum)
                {
                    this.int_marketNoRespose.Value = AlertMarketNoResponseTime;
                }

                this.checkBox_alertMessage.IsChecked = (AlertMessage == "1");

                if (AlertMessageTime > this.int_alertMessage_time.Minimum)
                {
                    this.int_alertMessage_time.Value = AlertMessageTime;
                }

                // These three checkboxes mirror fields already held by MainContent; this handler
                // does not read them from stored properties.
                this.checkBox4.IsChecked = (MainContent.RememberID == "1");
                this.checkBox5.IsChecked = (MainContent.RememberPassword == "1");
                this.checkBox6.IsChecked = (MainContent.AutoLogin == "1");

                
                // NoSuspend and NoScreenSaver are checked only when stored as "1"; a missing value
                // defaults to "0" and unchecks them.
                if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
                {
                    this.checkBox_noSuspend.IsChecked = true;
                }
                else
                {
                    this.checkBox_noSuspend.IsChecked = false;
                }

                if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
                {
                    this.checkBox_noScreenSaver.IsChecked = true;
                }
                else
                {
                    this.checkBox_noScreenSaver.IsChecked = false;
                }

                // New AppManager modes "1" and "2", CTP builds and main-window postfix "4" all
                // hide the lock and hotkey sections. The notify heading then gets a top margin of
                // 15 for postfix "4" and 12 otherwise.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || Common.isCTP || MainContent.MainWindowPostfix == "4")
                {
                    this.title_lock.Visibility = System.Windows.Visibility.Collapsed;
                    this.border_lock.Visibility = System.Windows.Visibility.Collapsed;
                    this.text_hotkey.Visibility = System.Windows.Visibility.Collapsed;
                    this.border_hotkey.Visibility = System.Windows.Visibility.Collapsed;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        this.text_notify.Margin = new System.Windows.Thickness(20, 15, 20, 0);
                    }
                    else
                    {
                        this.text_notify.Margin = new System.Windows.Thickness(20, 12, 20, 0);
                    }

                }

                // The beta section appears for UpdateBeta "1" or "2" and is collapsed for any
                // other value.
                if (MainContent.UpdateBeta == "1" || MainContent.UpdateBeta == "2")
                {
                    this.beta_check.Visibility = System.Windows.Visibility.Visible;
                    this.border_beta_check.Visibility = System.Windows.Visibility.Visible;
                    this.beta_line.Visibility = System.Windows.Visibility.Visible;
                    this.grid_updateBeta.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.beta_check.Visibility = System.Windows.Visibility.Collapsed;
                    this.border_beta_check.Visibility = System.Windows.Visibility.Collapsed;
                    this.beta_line.Visibility = System.Windows.Visibility.Collapsed;
                    this.grid_updateBeta.Visibility = System.Windows.Visibility.Collapsed;
                }


                // For UpdateBeta "2" the beta section stays visible but is locked: checkBox2 and
                // the grid are disabled, and the border shows the No cursor.
                if(MainContent.UpdateBeta == "2")
                {
                    
                    this.checkBox2.IsEnabled = false;
                    this.grid_updateBeta.IsEnabled = false;

                    this.border_beta_check.Cursor = System.Windows.Input.Cursors.No;
                }

                // Called after the remember-ID, remember-password and auto-login boxes are filled,
                // so it works from the loaded states.
                UpdateRememberPwdAndAutoLoginCheckStatus();

                // Only the exact value "Dark" selects the black theme; anything else, including an
                // empty value, selects white.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    this.checkBox_white.IsChecked = false;
                    this.checkBox_black.IsChecked = true;
                }
                else
                {
                    this.checkBox_white.IsChecked = true;
                    this.checkBox_black.IsChecked = false;
                }

                // Stored font size "1", the default, checks small, "2" checks medium and "3"
                // checks big. Any other value leaves all three checkboxes as the XAML set them.
                string font = Func.GetAppGlobalPermanentData("FontSize", "1", false);
                if (font == "1")
                {
                    this.checkBox_fontSmall.IsChecked = true;
                    this.checkBox_fontMedium.IsChecked = false;
                    this.checkBox_fontBig.IsChecked = false;
                }
                else if (font == "2")
                {
                    this.checkBox_fontSmall.IsChecked = false;
                    this.checkBox_fontMedium.IsChecked = true;
                    this.checkBox_fontBig.IsChecked = false;
                }
                else if (font == "3")
                {
                    this.checkBox_fontSmall.IsChecked = false;
                    this.checkBox_fontMedium.IsChecked = false;
                    this.checkBox_fontBig.IsChecked = true;
                }
                
                // Auto time revision is checked only when the permanent flag is "1".
                if (Func.GetAppGlobalPermanentData("AutoTimeRevise", "0", false) == "1")
                {
                    this.checkBox_autoTimeRevise.IsChecked = true;
                }
                else
                {
                    this.checkBox_autoTimeRevise.IsChecked = false;
                }
                
                // Has its own try, so a failure in the system-name checks is logged and loading
                // still goes on to the offsets.
                try
                {
                    // Reads the system name from permanent data rather than from
                    // MainContent.TCSystemName used above. The empty default matches neither
                    // prefix, so both sections keep their XAML visibility.
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    if (TCSystemName.StartsWith("TORTEZO"))
                    {
                        // On TORTEZO systems the trade-password row shows only when a trade
                        // password is required and a broker account is set; otherwise it is
                        // collapsed.
                        if(MainContent.NeedTradePassword == "1" && MainContent.NeedTradePassword_BrokerAcc != "")
                        {
                            this.line_tradePwd.Visibility = System.Windows.Visibility.Visible;
                            this.border_tradePwd.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.line_tradePwd.Visibility = System.Windows.Visibility.Collapsed;
                            this.border_tradePwd.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        
                    }
                    // MCTraderSYTAVO systems hide the report heading and border.
                    if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                    {
                        this.text_report.Visibility = System.Windows.Visibility.Collapsed;
                        this.border_report.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LV0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Filled only while the list is empty, so later loads reuse the offsets taken the
                // first time. It holds nine entries in a fixed order: notify, login, password,
                // report, alert, close option, color theme, language, other. Each entry is the
                // heading's Y position relative to this control minus 10, e.g. a heading at 250 is
                // stored as 240.
                if (systemSetting_offset.Count == 0)
                {
                    UIElement UIRoot = this;

                    Point pos = this.text_notify.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_loginSetting.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.title_password.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_report.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);                                        

                    pos = this.text_alert.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_closeOption.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_colorTheme.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_language.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);

                    pos = this.text_other.TranslatePoint(new Point(0, 0), UIRoot);
                    systemSetting_offset.Add(pos.Y - 10);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores "1" or "0" under LockWorkStation. Turning locking on calls SetIdleTimer. Turning
        /// it off disposes the timer and clears the reference; the null check covers the case where
        /// no timer was running.
        /// </summary>
        private void checkBox_lockWorkStation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string strLockWorkStation = "";
                if (this.checkBox_lockWorkStation.IsChecked == true)
                {
                    strLockWorkStation = "1";
                }
                else
                {
                    strLockWorkStation = "0";
                }

                Func.SetAppCommonProperty("LockWorkStation", strLockWorkStation, false);
                
                if (strLockWorkStation == "1")
                {
                    MainContent.self.SetIdleTimer();
                }
                else
                {
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the spinner's nullable value directly, so an empty spinner throws. That exception
        /// is caught and logged, and nothing is stored.
        /// </summary>
        private void intUpDown_idleMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int value = this.intUpDown_idleMin.Value.Value;

                // Stores the count as entered but gives MainContent seconds, e.g. 5 is saved as
                // "5" and LockIdleTime becomes 300.
                Func.SetAppCommonProperty("LockIdleTime", value.ToString(), false);
                MainContent.self.LockIdleTime = value * 60;

                // Restarts the timer only when locking is stored as on. The old timer is disposed
                // first so SetIdleTimer starts with the new time and no second timer keeps
                // running.
                if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1")
                {
                    if (MainContent.self.idleTimer != null)
                    {
                        MainContent.self.idleTimer.Dispose();
                        MainContent.self.idleTimer = null;
                    }
                    MainContent.self.SetIdleTimer();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user pick a WAV file for message alerts in a WinForms dialog that opens in the
        /// Documents folder and lists only .wav files.
        /// </summary>
        private void Text_alertMessage_sound_file_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string filepath = "";
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "WAV file|*.wav";
                openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                openFileDialog.Title = Func.GetResource("SM.k271", "Select File").ToString();
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filepath = openFileDialog.FileName;
                }

                // Clears the displayed name and the stored path before checking the result, so
                // Cancel leaves the setting empty. The next load then falls back to tada.wav.
                text_alertMessage_select_file.Text = "";
                Func.SetAppCommonProperty("AlertMessageSoundFile", "", false);

                if (filepath == "")
                {
                    return;
                }

                // The field and stored property take the chosen path only if the file exists.
                // Otherwise the attempt is just logged and the setting stays empty.
                if (System.IO.File.Exists(filepath))
                {
                    AlertMessageSoundFile = filepath;
                    Func.SetAppCommonProperty("AlertMessageSoundFile", AlertMessageSoundFile, false);

                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(AlertMessageSoundFile);
                    text_alertMessage_select_file.Text = fileInfo.Name;

                    Func.SystemLogger(LogStatus.LV15, this, "set AlertMessageSoundFile=" + filepath);
                }
                else
                {
                    Func.SystemLogger(LogStatus.LV15, this, "AlertMessageSoundFile not exist " + filepath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LV0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
