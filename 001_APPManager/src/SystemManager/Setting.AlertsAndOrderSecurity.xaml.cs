/*
 * Backs the system settings page: the constructor reads the stored lock, message, start-up,
 * reconnect and language settings into the controls, and the click and value handlers write each
 * change back at once. The alert handlers update static alert fields, save them and then push the
 * timeouts to the trading core through SetOrderStatusAlert. SetThreadExecutionState keeps the
 * computer awake or lets it sleep. The order-security part reloads rules from the core into
 * dict_orderSecurityItem under its lock, deleting rules that no longer belong to a watched
 * account, and only runs once TradeAccount reports its alert rules ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The system settings page (page5): its constructor, the settings the Loaded handler does not
    /// show, the handlers of the alert, close, theme, language and font rows, and the order
    /// status alerts and order-security rules it keeps for the trading core.
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>TickDownloader's exe while it is stopped for a cache move; it is started again from here.</summary>
        private string tick_downloader_exe_path = "";

        /// <summary>The order-status alert times of Setting (seconds): limit orders, and market orders until filled.</summary>
        public class OrderStatusAlert
        {
            public int TimeOutSecond = 0;
            public int TimeOutFilledSecond = 0;
        }

        /// <summary>
        /// SetThreadExecutionState is the Win32 call; with ES_CONTINUOUS the flags passed stay in
        /// force for this thread until the next such call replaces them.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        public Setting()
        {
            InitializeComponent();
            // Stores this instance in the static self field before anything below runs, so code
            // reached from the constructor can already find the page.
            self = this;
            ConnectLayoutEvents();
            Func.RegisterMessage(this, "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus");
            Func.RegisterMessage(this, "AppManager_ChangeCloseOption");
            Func.RegisterMessage(this, "AppManager_SetHistoryDataPath");

            // The lock rows (minutes, border, password) are only shown while the lock box is
            // checked.
            checkBox_lock.IsChecked = Func.GetAppPermanentData("LockEnable", "0") == "1";
            Visibility lockRows = checkBox_lock.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            grid_min.Visibility = border_min.Visibility = grid_pwd.Visibility = lockRows;
            int minutes;
            // A stored value that is not an integer falls back to 10 minutes, the same as when
            // nothing is stored.
            intUpDown_min.Value = int.TryParse(Func.GetAppPermanentData("LockMinute", "10"), out minutes) ? minutes : 10;
            // Only a fixed mask is shown when a password exists; the stored password itself is
            // never put into the text box.
            if (Func.GetAppPermanentData("LockPassword", "") != "")
                text_password.Text = "●●●●●●●●●●";

            checkBox11.IsChecked = Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() == "1";
            checkBox21.IsChecked = Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() == "1";
            string systemAlert = Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString();
            // "1" selects item 0 and "2" selects item 1; any other stored value, such as "0",
            // selects item 2.
            comboBox_systemMsgNotify.SelectedIndex = systemAlert == "1" ? 0 : systemAlert == "2" ? 1 : 2;
            // The timeout is divided by 1000 in integer arithmetic with a floor of 1: 5000 shows
            // 5, and 500 gives 0 and so shows 1.
            intUpDown_messageDuration.Value = Math.Max(1, MainContent.SystemTrayMessageTimeout / 1000);

            checkBox1.IsChecked = Func.GetAppCommonProperty("AutoRun", "0").ToString() == "1";
            // This box is inverted: it is checked when OnlyRelease is "0".
            checkBox2.IsChecked = Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0";
            checkBox_alertMessage_sound.IsChecked = Func.GetAppCommonProperty("AlertMessageSound", "0").ToString() == "1";
            checkBox_lockWorkStation.IsChecked = Func.GetAppCommonProperty("LockWorkStation", "0").ToString() == "1";
            int idle;
            intUpDown_idleMin.Value = int.TryParse(Func.GetAppCommonProperty("LockIdleTime", "10").ToString(), out idle) ? idle : 10;
            checkBox_tradeReconnect.IsChecked = Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0", false) == "1";
            checkBox_chs.IsChecked = Prop.AppCulture == "zh-CHS";
            checkBox_cht.IsChecked = Prop.AppCulture == "zh-CHT";
            checkBox_us.IsChecked = Prop.AppCulture == "en-US";
            // Runs the same handling that a later AppManager_ChangeCloseOption message gets, so
            // the page starts in the state that message produces.
            OnFrameworkMessageEx(this, Define.MessageType.NOTIFY_UPDATE, null, "AppManager_ChangeCloseOption");
            SetHistoryDataPath();
        }

        /// <summary>Keeps the computer awake (and the display on) as NoSuspend / NoScreenSaver say.</summary>
        private void SetNoSystemSuspend()
        {
            // Starting from ES_CONTINUOUS alone means both settings off clears any earlier
            // keep-awake request; both "1" gives continuous, system and display together.
            EXECUTION_STATE state = EXECUTION_STATE.ES_CONTINUOUS;
            if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
                state |= EXECUTION_STATE.ES_SYSTEM_REQUIRED;
            if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
                state |= EXECUTION_STATE.ES_DISPLAY_REQUIRED;
            SetThreadExecutionState(state);
        }

        /// <summary>Lets the computer sleep again (at log-out).</summary>
        public static void DisableNoSystemSuspend()
        {
            // Passing only ES_CONTINUOUS drops the system and display flags set by
            // SetNoSystemSuspend.
            SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }

        public static OrderStatusAlert GetOrderStatusAlert()
        {
            // Returns the stored times even when their alerts are switched off, unlike
            // SetOrderStatusAlert, which sends 0 for an alert that is off.
            return new OrderStatusAlert { TimeOutSecond = AlertOrderNoResponseTime, TimeOutFilledSecond = AlertMarketNoResponseTime };
        }

        /// <summary>Tells the trading core the alert times (0 where the alert is off).</summary>
        public static void SetOrderStatusAlert()
        {
            // With no trading core yet nothing is sent; the fields keep the values for the next
            // call.
            if (MainContent.TradeAdvAPI == null)
                return;
            MainContent.TradeAdvAPI.SetOrderStatusAlert(AlertOrderNoResponse == "1" ? AlertOrderNoResponseTime : 0, AlertMarketNoResponse == "1" ? AlertMarketNoResponseTime : 0);
            // The log shows the configured times, even for an alert that is off and was sent as 0.
            Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[SetOrderStatusAlert] TimeOutSecond=" + AlertOrderNoResponseTime + " TimeOutFilledSecond=" + AlertMarketNoResponseTime);
        }

        private void checkBox_alert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shared by every alert box: each click rereads all eleven boxes, so the fields
                // and the stored values always match the whole row at once.
                AlertAllCum = checkBox_allCum.IsChecked == true ? "1" : "0";
                AlertAllCumSound = checkBox_allCum_sound.IsChecked == true ? "1" : "0";
                AlertPartCum = checkBox_partCum.IsChecked == true ? "1" : "0";
                AlertOrderSuccess = checkBox_orderSuccess.IsChecked == true ? "1" : "0";
                AlertOrderSuccessSound = checkBox_orderSuccess_sound.IsChecked == true ? "1" : "0";
                AlertOrderFail = checkBox_orderFail.IsChecked == true ? "1" : "0";
                AlertOrderFailSound = checkBox_orderFail_sound.IsChecked == true ? "1" : "0";
                AlertOrderNoResponse = checkBox_orderNoResponse.IsChecked == true ? "1" : "0";
                AlertMarketNoResponse = checkBox_marketNoResponse.IsChecked == true ? "1" : "0";
                AlertMessage = checkBox_alertMessage.IsChecked == true ? "1" : "0";
                AlertMessageSound = checkBox_alertMessage_sound.IsChecked == true ? "1" : "0";
                Func.SetAppCommonProperty("AlertAllCum", AlertAllCum, false);
                Func.SetAppCommonProperty("AlertAllCumSound", AlertAllCumSound, false);
                Func.SetAppCommonProperty("AlertPartCum", AlertPartCum, false);
                Func.SetAppCommonProperty("AlertOrderSuccess", AlertOrderSuccess, false);
                Func.SetAppCommonProperty("AlertOrderSuccessSound", AlertOrderSuccessSound, false);
                Func.SetAppCommonProperty("AlertOrderFail", AlertOrderFail, false);
                Func.SetAppCommonProperty("AlertOrderFailSound", AlertOrderFailSound, false);
                Func.SetAppCommonProperty("AlertOrderNoResponse", AlertOrderNoResponse, false);
                Func.SetAppCommonProperty("AlertMarketNoResponse", AlertMarketNoResponse, false);
                Func.SetAppCommonProperty("AlertMessage", AlertMessage, false);
                Func.SetAppCommonProperty("AlertMessageSound", AlertMessageSound, false);
                // Must come after the fields are set, because SetOrderStatusAlert reads the switch
                // fields rather than the boxes.
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void int_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Value changes raised before the control is loaded are not written back, so the
                // spinners' starting values cannot overwrite the stored times.
                if (!IsLoaded)
                    return;
                // An empty spinner counts as 3 seconds.
                AlertOrderNoResponseTime = int_orderNoRespose.Value ?? 3;
                AlertMarketNoResponseTime = int_marketNoRespose.Value ?? 3;
                AlertMessageTime = int_alertMessage_time.Value ?? 3;
                Func.SetAppCommonProperty("AlertOrderNoResponseTime", AlertOrderNoResponseTime.ToString(), false);
                Func.SetAppCommonProperty("AlertMarketNoResponseTime", AlertMarketNoResponseTime.ToString(), false);
                Func.SetAppCommonProperty("AlertMessageTime", AlertMessageTime.ToString(), false);
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>CloseOption: "1" minimize to the tray, "2" close the system, "" ask.</summary>
        private void checkBox_closeOption_Click(object sender, RoutedEventArgs e)
        {
            // The box's Tag holds the value to store, so the three boxes need Tags matching the
            // values above.
            CheckBox checkBox = sender as CheckBox;
            Func.SetAppCommonProperty("CloseOption", checkBox.Tag.ToString(), false);
            // The boxes act as one choice: clicking the already checked box toggles it off, and
            // this line sets it back on, so exactly one stays checked.
            checkBox_closeOption_hide.IsChecked = checkBox == checkBox_closeOption_hide;
            checkBox_closeOption_close.IsChecked = checkBox == checkBox_closeOption_close;
            checkBox_closeOption_ask.IsChecked = checkBox == checkBox_closeOption_ask;
        }

        /// <summary>AppExtendedResources ("Dark" or ""), read at start.</summary>
        private void checkBox_theme_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            Func.SetAppCommonProperty("AppExtendedResources", checkBox.Tag.ToString(), false);
            checkBox_white.IsChecked = checkBox == checkBox_white;
            checkBox_black.IsChecked = checkBox == checkBox_black;
        }

        /// <summary>The culture the host starts with next: P05, as the language tab (LangChanger) stores it ("" for zh-CHS).</summary>
        private void checkBox_language_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            Func.SetAppProperty("P05", checkBox.Tag.ToString() == "zh-CHS" ? "" : checkBox.Tag.ToString());
            // Same one-of-three behaviour as the close option; the check marks change at once, the
            // stored culture only at the next start.
            checkBox_chs.IsChecked = checkBox == checkBox_chs;
            checkBox_cht.IsChecked = checkBox == checkBox_cht;
            checkBox_us.IsChecked = checkBox == checkBox_us;
        }

        private void checkBox_font_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // Stores the Tag of the clicked box as FontSize; as with the other rows, the clicked
            // box always ends up checked and the others cleared.
            Func.SetAppGlobalPermanentData("FontSize", checkBox.Tag.ToString());
            checkBox_fontSmall.IsChecked = checkBox == checkBox_fontSmall;
            checkBox_fontMedium.IsChecked = checkBox == checkBox_fontMedium;
            checkBox_fontBig.IsChecked = checkBox == checkBox_fontBig;
        }

        private void CheckBox_autoTimeRevise_Click(object sender, RoutedEventArgs e)
        {
            Func.SetAppGlobalPermanentData("AutoTimeRevise", checkBox_autoTimeRevise.IsChecked == true ? "1" : "0");
        }

        /// <summary>TradeErrorAutoReconnect: "1" reconnects a broken trade connection at once, "0" asks.</summary>
        private void checkBox_tradeReconnect_Click(object sender, RoutedEventArgs e)
        {
            Func.SetAppGlobalPermanentData("TradeErrorAutoReconnect", checkBox_tradeReconnect.IsChecked == true ? "1" : "0");
        }

        #region order security
        /// <summary>A new order-security rule of the account (or "ALL") on the product, off until set.</summary>
        public static OrderSecurityItem NewOrderSecurityItem(string broker_acc, string product)
        {
            // AlertID and UserKey start empty; a rule read back from the core with an empty
            // UserKey is deleted by GetOrderSecuritySettingFromTCore, so a caller must fill
            // UserKey before the rule survives a reload.
            OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
            item.Account = broker_acc;
            item.Action = 0;
            item.AlertID = "";
            item.OcDelayTime = 0;
            item.OpenLimit = 0;
            item.Status = 0;
            item.Symbol = product;
            item.UserKey = "";
            return item;
        }

        /// <summary>Loads the order-security rules once the trade-alert rules are loaded, else waits for them.</summary>
        public static void GetOrderSecurity()
        {
            // waiting_get_orderSecurity records that a load was asked for too early; it is cleared
            // before loading so a later check does not load twice.
            if (!TradeAccount.tradeAlertItemReady || MainContent.TradeAdvAPI == null)
            {
                waiting_get_orderSecurity = true;
                return;
            }
            waiting_get_orderSecurity = false;
            GetOrderSecuritySettingFromTCore();
        }

        /// <summary>
        /// Reloads the order-security rules of the watched accounts from the trading core, as
        /// TradeAccount does the trade-alert rules: rules without UserKey or of an unwatched
        /// account are deleted on the core; the product defaults are then seeded for "ALL".
        /// </summary>
        public static void GetOrderSecuritySettingFromTCore()
        {
            try
            {
                if (MainContent.TradeAdvAPI == null || TradeAccount.self == null)
                    return;
                List<string> accounts;
                // The account list is copied under TradeAccount's lock so the calls to the core
                // below do not run while holding it.
                lock (TradeAccount.list_tradeAlertAccount)
                    accounts = TradeAccount.list_tradeAlertAccount.ToList();
                // "ALL" is put first so account-wide rules are read as well as per-account ones.
                if (!accounts.Contains("ALL"))
                    accounts.Insert(0, "ALL");
                lock (dict_orderSecurityItem)
                {
                    // The dictionary is rebuilt from empty under its own lock, so code taking the
                    // same lock never sees a half-loaded set.
                    dict_orderSecurityItem.Clear();
                    // An empty symbol list still yields one empty symbol, which is queried like
                    // any other.
                    foreach (string symbol in MainContent.TradeAdvAPI.GetOrderSecuritySymbolList().Split(';'))
                    {
                        foreach (string broker_acc in accounts)
                        {
                            int count = MainContent.TradeAdvAPI.GetOrderSecurityItemCount(broker_acc, symbol);
                            for (int i = 0; i < count; i++)
                            {
                                OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                                MainContent.TradeAdvAPI.GetOrderSecurity(broker_acc, symbol, i, item);
                                // Every rule read is recorded by AlertID, including those deleted
                                // just below.
                                TradeAccount.dict_orderSecurityID[item.AlertID] = item;
                                // Example: a rule of account "A1" that is not in the watched list,
                                // or any rule with no UserKey, is deleted on the core and not kept
                                // here.
                                if (string.IsNullOrEmpty(item.UserKey) || (item.Account != "ALL" && !accounts.Contains(item.Account)))
                                {
                                    TradeAccount.self.DeleteOrderSecurity(item);
                                    continue;
                                }
                                // Rules are grouped by the account stored in the rule, not by the
                                // account used in the query.
                                if (!dict_orderSecurityItem.ContainsKey(item.Account))
                                    dict_orderSecurityItem[item.Account] = new List<OrderSecurityItem>();
                                dict_orderSecurityItem[item.Account].Add(item);
                            }
                        }
                    }
                }
                // For the system-name prefix and the two version types tested here, a single "ALL"
                // rule with an empty product is set; otherwise one is set for each of FUTURE,
                // OPTION and STOCK.
                if (!(MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW))
                {
                    TradeAccount.self.SetOrderSecurityItem("ALL", "FUTURE");
                    TradeAccount.self.SetOrderSecurityItem("ALL", "OPTION");
                    TradeAccount.self.SetOrderSecurityItem("ALL", "STOCK");
                }
                else
                {
                    TradeAccount.self.SetOrderSecurityItem("ALL", "");
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or deleting is only logged, so the rules loaded before
                // it stay in the dictionary.
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
