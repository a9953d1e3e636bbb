/*
 * Runs a WPF panel of risk limits per account and per product, and keeps three copies of them in
 * step: the on-screen controls, the JSON strings in dict_account_setting, and the alert and
 * order-security items sent to TCore. Start-up goes QueryUserConfig, then login status, then the
 * default config (code 2), then the user config (code 1). ReadDefaultConfig and ReadUserConfig
 * fill the dictionaries, and CheckDefaultAndUserSetting queues every product for the SetToTCore
 * timer. User edits go through ConfirmChange, which sends one setting to TCore, rewrites its JSON
 * and schedules a one-second SetUserConfig write. Static flags and dictionaries are touched from
 * quote-API threads, timer callbacks and the UI thread.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance so other code can reach this control
        /// statically; constructing a second instance replaces the reference.
        /// </summary>
        public static RiskSetting self = null;

        /// <summary>
        /// Becomes true only when the data core reports DCORE.LOGIN.STATUS with OK. Until then
        /// QueryUserConfig stops after hooking the event and sends no subscription or query.
        /// </summary>
        private bool queryUserConfig_ready = false;
        /// <summary>
        /// Guards the OnUserConfigUpdate subscription so the handler is attached once. Attaching
        /// twice would make every update run the handler twice, each time on its own thread.
        /// </summary>
        private bool userConfigHooked = false;

        /// <summary>
        /// Defaults keyed by account and then by product; each value is a compact JSON object
        /// string of TradeAlert_* keys. The constructor fills it from RiskSetting_default.ini, and
        /// ReadDefaultConfig replaces it wholesale. LoadSetting reads only its "ALL" entry.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Working settings with the same account → product → JSON-string shape. ReadDefaultConfig
        /// seeds it with copies of the defaults and ReadUserConfig merges the user config on top.
        /// ConfirmChange and SetTCoreSavedSettingToApConfig edit it, and SetUserConfig serialises
        /// all of it back.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Tag of the selected product list item: a category such as ALL, FUTURE, OPTION or STOCK,
        /// or a symbol such as one starting with TC.S. It is empty until a tagged item is picked
        /// and keeps its last value when the new item has no Tag.
        /// </summary>
        private string select_symbol = "";
        /// <summary>
        /// Tag of the selected account combo box item: a real account, the pseudo-account "ALL", or
        /// "+" while the account picker is being opened.
        /// </summary>
        private string select_broker_acc = "";

        /// <summary>
        /// Used as the config name in SubUserConfig, QueryUserConfig and SetUserConfig, and to
        /// recognise replies. An update counts as this panel's when its query name, or the first
        /// DATAUPDATE field, equals this value.
        /// </summary>
        public static string queryName = "RiskSetting";
        /// <summary>
        /// Last user-config text that was processed or written by SetUserConfig. An incoming
        /// payload equal to it is not parsed again; for example, an update carrying exactly the
        /// text just saved skips ReadUserConfig.
        /// </summary>
        private string m_userConfig = "";
        /// <summary>
        /// Last default-config text processed; an identical default reply skips ReadDefaultConfig
        /// but still runs the flag and push steps.
        /// </summary>
        private string m_userConfig_default = "";
        /// <summary>
        /// Function codes already subscribed with SubUserConfig, so 2 (defaults) and 1 (user
        /// config) are each subscribed once. Queries are still sent on every request.
        /// </summary>
        public List<int> list_subUserConfig_funCode = new List<int>();
        /// <summary>
        /// Set once each kind of config has been read. CheckDefaultAndUserSetting pushes to TCore
        /// only when both are true.
        /// </summary>
        public static bool getDefaultSetting = false;
        public static bool getUserSetting = false;
        /// <summary>
        /// Raw payloads last read. When both are empty, CheckDefaultAndUserSetting neither clears
        /// nor pushes anything.
        /// </summary>
        public static string defaultSettingData = "";
        public static string userSettingData = "";

        /// <summary>
        /// Coalesces save requests: each change enqueues a marker, and the single pending saveTimer
        /// callback clears all markers and writes once.
        /// </summary>
        private Queue<string> saveQueue = new Queue<string>();
        /// <summary>
        /// One-shot timer that is non-null while a save is pending. AddSetUserConfigQueue creates
        /// it only when it is null, and SetUserConfig disposes and clears it before doing anything
        /// else.
        /// </summary>
        public Timer saveTimer = null;

        /// <summary>
        /// True until the first default-config reply arrives. That reply triggers the subscription
        /// and query for the user config (code 1), so the user config is requested only after the
        /// defaults.
        /// </summary>
        private bool isFirstTimeDefaultUserConfigUpdate = true;

        /// <summary>
        /// Pending account/product settings waiting for SetToTCore. CheckDefaultAndUserSetting
        /// fills it and the timer callback drains it in one pass.
        /// </summary>
        private Queue<myStruct> setToTCoreQueue = new Queue<myStruct>();
        /// <summary>
        /// One-shot timer, non-null while a SetToTCore drain is pending or running. SetToTCore
        /// clears it on every exit path so the next enqueue can start another.
        /// </summary>
        public Timer setToTCoreTimer = null;
        /// <summary>
        /// One queued push: the account, the product key and its parsed settings object. The object
        /// is held by reference until SetToTCore reads it, so it is not meant to be edited after
        /// enqueueing.
        /// </summary>
        private struct myStruct
        {
            public string account;
            public string product;
            public Newtonsoft.Json.Linq.JObject jobj_setting;
        }

        /// <summary>
        /// Makes RiskSetting_Loaded call Reload only on the first Loaded event. WPF raises Loaded
        /// again each time the control is added back into a visual tree.
        /// </summary>
        public bool fistLoaded = true;
        /// <summary>
        /// When EnableRiskSetting is "0", the constructor stops after InitializeComponent and
        /// setting self. No handlers, framework messages, INI defaults or layout changes are set
        /// up, and every later entry point checks the same flag again.
        /// </summary>
        public RiskSetting()
        {
            InitializeComponent();
            self = this;

            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                return;

            this.Loaded += new RoutedEventHandler(RiskSetting_Loaded);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            listBox_product.SelectionChanged += new SelectionChangedEventHandler(listBox_product_SelectionChanged);
            comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
            checkBox_open_limit.Click += new RoutedEventHandler(checkBox_open_limit_Click);
            checkBox_interval.Click += new RoutedEventHandler(checkBox_interval_Click);
            checkBox_frequency.Click += new RoutedEventHandler(checkBox_frequency_Click);
            checkBox_oc_delay_time.Click += new RoutedEventHandler(checkBox_oc_delay_time_Click);
            checkBox_trades_alert.Click += new RoutedEventHandler(checkBox_trades_alert_Click);
            checkBox_trades_block.Click += new RoutedEventHandler(checkBox_trades_block_Click);
            // These four checkbox handlers are wired only on non-TW builds; on TW the layout
            // branch below collapses those rows, and their clicks never reach ConfirmChange.
            if (Common.version_type != Common.VersionType.TW)
            {
                checkBox_maxQty.Click += new RoutedEventHandler(CheckBox_maxQty_Click);
                checkBox_oc_interval.Click += new RoutedEventHandler(CheckBox_oc_interval_Click);
                checkBox_place_count.Click += new RoutedEventHandler(CheckBox_place_count_Click);
                checkBox_cancel_count.Click += new RoutedEventHandler(CheckBox_cancel_count_Click);
            }
            // Spinner handlers are wired too, so every value change is written through
            // ConfirmChange. LoadSetting detaches these same handlers while it fills the controls
            // and re-attaches them afterwards.
            intUpDown_open_limit.ValueChanged += IntUpDown_open_limit_ValueChanged;
            intUpDown_interval.ValueChanged += IntUpDown_interval_ValueChanged;
            intUpDown_frequency.ValueChanged += IntUpDown_frequency_ValueChanged;
            intUpDown_oc_delay_time.ValueChanged += IntUpDown_oc_delay_time_ValueChanged;
            intUpDown_trades_alert.ValueChanged += IntUpDown_trades_alert_ValueChanged;
            intUpDown_trades_block.ValueChanged += IntUpDown_trades_block_ValueChanged;
            if (Common.version_type != Common.VersionType.TW)
            {
                intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                intUpDown_oc_interval.ValueChanged += IntUpDown_oc_interval_ValueChanged;
                intUpDown_place_count.ValueChanged += IntUpDown_place_count_ValueChanged;
                intUpDown_place_interval.ValueChanged += IntUpDown_place_interval_ValueChanged;
                intUpDown_cancel_count.ValueChanged += IntUpDown_cancel_count_ValueChanged;
                intUpDown_cancel_interval.ValueChanged += IntUpDown_cancel_interval_ValueChanged;
            }

            // Messages for these three groups arrive in OnFrameworkMessageEx: one adds a product,
            // the other two clear the account list or the symbol list.
            Func.RegisterMessage(this, "APPM_AddRiskProduct");
            Func.RegisterMessage(this, "APPM_RemoveAllAccountItem");
            Func.RegisterMessage(this, "APPM_RemoveAllSymbolItem");

            // Loads RiskSetting_default.ini into dict_account_setting_default before any server
            // config arrives. ReadDefaultConfig later clears it and replaces it when the server
            // defaults come in.
            ReadDefaultINI();

            Common.ReadProductKeyName();

            try
            {
                // Only window variant "4" without the Dark resources gets the white rounded border
                // and the square button styles. Any exception here is swallowed so the rest of the
                // constructor still runs.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new System.Windows.CornerRadius(3);
                    btn_add.Style = Func.GetResource("BlueButtonSquare") as System.Windows.Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare") as System.Windows.Style;
                }
            }
            catch (Exception)
            {
            }

            // Field visibility follows the build. JALRELOR and TW show interval and frequency.
            // Other builds show the open/close interval and the order and cancel counts. JALRELOR
            // drops the ALL and Stock categories, TW keeps only ALL, and other builds drop ALL.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
            {
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    listBox_product.Items.Remove(listBoxItem_all);
                    listBox_product.Items.Remove(listBoxItem_stock);
                }
                else
                {
                    listBox_product.Items.Remove(listBoxItem_future);
                    listBox_product.Items.Remove(listBoxItem_option);
                    listBox_product.Items.Remove(listBoxItem_stock);
                }

                // Both JALRELOR and TW builds hide the maximum-quantity row; only other builds
                // show it.
                line_max_qty.Visibility = Visibility.Collapsed;
                title_maxQty.Visibility = Visibility.Collapsed;
                checkBox_maxQty.Visibility = Visibility.Collapsed;
                stackPanel_maxQty.Visibility = Visibility.Collapsed;

                text_interval.Visibility = Visibility.Visible;
                checkBox_interval.Visibility = Visibility.Visible;
                stackPanel_interval.Visibility = Visibility.Visible;

                text_oc_interval.Visibility = Visibility.Collapsed;
                checkBox_oc_interval.Visibility = Visibility.Collapsed;
                stackPanel_oc_interval.Visibility = Visibility.Collapsed;

                text_frequency.Visibility = Visibility.Visible;
                checkBox_frequency.Visibility = Visibility.Visible;
                stackPanel_frequency.Visibility = Visibility.Visible;

                text_place_count.Visibility = Visibility.Collapsed;
                checkBox_place_count.Visibility = Visibility.Collapsed;
                stackPanel_place_count.Visibility = Visibility.Collapsed;

                line_cancel_count.Visibility = Visibility.Collapsed;
                text_cancel_count.Visibility = Visibility.Collapsed;
                checkBox_cancel_count.Visibility = Visibility.Collapsed;
                stackPanel_cancel_count.Visibility = Visibility.Collapsed;

                // TW also hides the open/close delay row. listBox_product_SelectionChanged
                // collapses it again on every product selection.
                if (Common.version_type == Common.VersionType.TW)
                {
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                listBox_product.Items.Remove(listBoxItem_all);

                text_interval.Visibility = Visibility.Collapsed;
                checkBox_interval.Visibility = Visibility.Collapsed;
                stackPanel_interval.Visibility = Visibility.Collapsed;

                text_oc_interval.Visibility = Visibility.Visible;
                checkBox_oc_interval.Visibility = Visibility.Visible;
                stackPanel_oc_interval.Visibility = Visibility.Visible;

                text_frequency.Visibility = Visibility.Collapsed;
                checkBox_frequency.Visibility = Visibility.Collapsed;
                stackPanel_frequency.Visibility = Visibility.Collapsed;

                text_place_count.Visibility = Visibility.Visible;
                checkBox_place_count.Visibility = Visibility.Visible;
                stackPanel_place_count.Visibility = Visibility.Visible;

                line_cancel_count.Visibility = Visibility.Visible;
                text_cancel_count.Visibility = Visibility.Visible;
                checkBox_cancel_count.Visibility = Visibility.Visible;
                stackPanel_cancel_count.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each call runs on a new thread so the UI is not blocked by the quote API. The first call
        /// creates and connects the API if needed, attaches the update handler and returns. Calls
        /// made before login is OK return at the ready check. Later calls subscribe to code 2 once
        /// and query it, and the default reply then drives the request for code 1.
        /// </summary>
        public void QueryUserConfig()
        {
            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                return;

            new Thread(delegate ()
            {
                try
                {
                    // The quote API is made and its user-config updates are heard once; the data
                    // core then reports its log-in state (DCORE.LOGIN.STATUS), which calls this again.
                    if (MainContent.QuoteAPI == null)
                    {
                        TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                        // Connects with the TCHostAddress setting ("." when unset) and the system
                        // name. The instance is stored in MainContent.QuoteAPI and reused by every
                        // later call.
                        api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
                        MainContent.QuoteAPI = api;
                    }
                    if (!userConfigHooked)
                    {
                        userConfigHooked = true;
                        MainContent.QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                        // The first call ends here without subscribing or querying, whatever the
                        // login state is at that moment.
                        return;
                    }
                    if (!queryUserConfig_ready)
                        return;
                    // Code 2 is the default config, as the reply handling in
                    // QuoteAPI_OnUserConfigUpdate shows. The user config, code 1, is requested
                    // only after the first default reply.
                    int func_code = 2;
                    if (!list_subUserConfig_funCode.Contains(func_code))
                    {
                        list_subUserConfig_funCode.Add(func_code);
                        MainContent.QuoteAPI.SubUserConfig(queryName, func_code);
                        Func.SystemLogger(LogStatus.LOG, this, "[QueryUserConfig] SubUserConfig " + queryName + " " + func_code.ToString());
                    }
                    // The query is sent on every call, even when the subscription already exists,
                    // so each call fetches the current default config.
                    MainContent.QuoteAPI.QueryUserConfig(queryName, func_code);
                    Func.SystemLogger(LogStatus.LOG, this, "[QueryUserConfig] QueryUserConfig " + queryName + " " + func_code.ToString());
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Schedules a write of dict_account_setting back to the user config, but only when
        /// SyncApConfig is "1" or "2"; any other value, including the fallback "0", keeps changes
        /// in memory. Calls inside the window share one write. For example, three spinner changes
        /// 200 ms apart enqueue three markers but create a single timer, whose callback writes
        /// once.
        /// </summary>
        private void AddSetUserConfigQueue()
        {
            try
            {
                string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                Func.SystemLogger(LogStatus.LOG, this, "[AddSetUserConfigQueue] SyncApConfig=" + SyncApConfig);
                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    saveQueue.Enqueue("save_setting");
                    if (saveTimer == null)
                    {
                        // Period 0 makes the timer fire once, 1000 ms later. Later calls do not
                        // restart it, so the delay counts from the first pending change, not the
                        // last.
                        saveTimer = new Timer(new TimerCallback(SetUserConfig), null, 1000, 0);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread. It clears saveTimer first, so a change
        /// arriving during the write schedules a fresh save. It then drops all pending markers and
        /// writes once; an empty queue means there is nothing to save.
        /// </summary>
        private void SetUserConfig(object state)
        {
            try
            {
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }

                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                // The markers are cleared before serialising, so markers added while the write
                // thread runs stay queued for the next timer.
                if (saveQueue.Count > 0)
                    saveQueue.Clear();
                else
                    return;

                // Serialising and sending happen on a separate thread, so the timer callback
                // returns at once.
                new Thread(delegate ()
                {
                    try
                    {
                        Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
                        // Iterates over key snapshots taken with ToList, so the loops do not walk
                        // the live dictionaries that UI handlers edit.
                        foreach (string account in dict_account_setting.Keys.ToList())
                        {
                            Newtonsoft.Json.Linq.JObject jobj_products = new Newtonsoft.Json.Linq.JObject();
                            Dictionary<string, string> products = dict_account_setting[account];
                            foreach (string product in products.Keys.ToList())
                            {
                                // Each stored JSON string is parsed back into an object so the
                                // result nests real objects, e.g.
                                // {"acc":{"prod":{"TradeAlert_MaxQty":"5",...}}}, rather than
                                // strings that contain JSON.
                                Newtonsoft.Json.Linq.JObject jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(products[product]) as Newtonsoft.Json.Linq.JObject;
                                jobj_products[product] = jobj_setting;
                            }
                            jobj[account] = jobj_products;
                        }

                        string riskSetting = jobj.ToString(Newtonsoft.Json.Formatting.None, null);

                        // The written text becomes the latest known user config, so an update
                        // carrying this same text is treated as unchanged.
                        m_userConfig = riskSetting;
                        userSettingData = m_userConfig;
                        // Function code 1 is the user config; the defaults (code 2) are never
                        // written by this class.
                        MainContent.QuoteAPI.SetUserConfig(queryName, 1, riskSetting);
                        Func.SystemLogger(LogStatus.LOG, this, "[SetUserConfig] " + queryName + " " + riskSetting);
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raised by the quote API for three kinds of update, told apart by strQueryName: the login
        /// status, a DATAUPDATE notice that a named config changed, and the config content for
        /// queryName. Each update is moved to its own new thread so the API callback returns
        /// quickly, which also means two updates can be processed at the same time.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);

            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                return;

            new Thread(delegate ()
            {
                try
                {
                    if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
                    {
                        queryUserConfig_ready = true;
                        QueryUserConfig();
                    }
                    else if (strQueryName == "DCORE.DATAUPDATE")
                    {
                        // A DATAUPDATE payload looks like "name|code". "RiskSetting|2" re-queries
                        // the defaults and "RiskSetting|1" the user config; any other name or code
                        // is ignored.
                        string[] fields = strData.Split('|');
                        if (fields.Length > 1 && fields[0] == queryName)
                        {
                            int func_code = 0;
                            if (fields[1] == "2") // Default
                                func_code = 2;
                            else if (fields[1] == "1") // UserConfig
                                func_code = 1;

                            if (func_code > 0)
                            {
                                MainContent.QuoteAPI.QueryUserConfig(queryName, func_code);
                                Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig " + queryName + " " + func_code.ToString());
                            }
                        }
                    }
                    else if (strQueryName == queryName)
                    {
                        if (strData != null && strData != "")
                        {
                            // Config replies look like "code||json". Collapsing "||" to "|" and
                            // splitting puts the code in infos[0] and the JSON in infos[1].
                            // Example: "2||{"ALL":{}}" becomes "2|{"ALL":{}}" and then
                            // ["2","{"ALL":{}}"]. Only infos[1] is read as content.
                            strData = strData.Replace("||", "|");
                            string[] infos = strData.Split('|');
                            if (infos.Length > 1)
                            {
                                if (infos[0] == "2") // Default
                                {
                                    // An unchanged default payload is not parsed again, but the
                                    // received flag is still set and
                                    // CheckDefaultAndUserSetting(true) still runs, as it does at
                                    // the end of ReadDefaultConfig.
                                    if (m_userConfig_default != infos[1])
                                    {
                                        m_userConfig_default = infos[1];
                                        ReadDefaultConfig(infos[1]);
                                    }
                                    else
                                    {
                                        Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] m_userConfig_default 相同不處理");
                                        getDefaultSetting = true;
                                        CheckDefaultAndUserSetting(true);
                                    }

                                    // Only the first default reply requests the user config.
                                    // getUserSetting is reset first so CheckDefaultAndUserSetting
                                    // waits for that user reply instead of pushing the defaults
                                    // alone.
                                    if (isFirstTimeDefaultUserConfigUpdate)
                                    {
                                        isFirstTimeDefaultUserConfigUpdate = false;
                                        getUserSetting = false;
                                        int func_code = 1;
                                        if (!list_subUserConfig_funCode.Contains(func_code))
                                        {
                                            list_subUserConfig_funCode.Add(func_code);
                                            MainContent.QuoteAPI.SubUserConfig(queryName, func_code);
                                            Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] SubUserConfig " + queryName + " " + func_code.ToString());
                                        }
                                        MainContent.QuoteAPI.QueryUserConfig(queryName, func_code);
                                        Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig " + queryName + " " + func_code.ToString());
                                    }
                                }
                                else if (infos[0] == "1") // UserConfig
                                {
                                    // An unchanged user payload skips ReadUserConfig and calls
                                    // CheckDefaultAndUserSetting(false). Under SyncApConfig 1 or 2
                                    // that call returns without pushing, so identical repeats do
                                    // not re-send anything to TCore.
                                    if (m_userConfig != infos[1])
                                    {
                                        m_userConfig = infos[1];
                                        ReadUserConfig(infos[1]);
                                    }
                                    else
                                    {
                                        Func.SystemLogger(LogStatus.LOG, this, "[QuoteAPI_OnUserConfigUpdate] m_userConfig 相同不處理");
                                        getUserSetting = true;
                                        CheckDefaultAndUserSetting(false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Replaces both dictionaries with the server defaults, writing each product's setting as
        /// its own string into both, so later edits to dict_account_setting never reach the
        /// defaults. Clearing happens before the enable check, so a disabled panel still ends up
        /// with both maps empty. An early return (disabled, or JSON that is not an object) skips
        /// the flags below; a caught exception is logged and the flags are still set.
        /// </summary>
        private void ReadDefaultConfig(string data)
        {
            try
            {
                defaultSettingData = data;
                // Clearing also drops what ReadDefaultINI loaded, so the server defaults replace
                // the INI defaults as soon as this method runs.
                dict_account_setting_default.Clear();
                dict_account_setting.Clear();

                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                Func.SystemLogger(LogStatus.LOG, this, "[ReadDefaultConfig] data=" + data);

                // An empty payload leaves both dictionaries empty but still marks the defaults as
                // received.
                if (data != "")
                {
                    // JsonConvert.DeserializeObject returns a JArray or JValue for an array or
                    // scalar, so the as-cast gives null and the method returns without setting the
                    // flags.
                    Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(data) as Newtonsoft.Json.Linq.JObject;
                    if (jobj == null)
                        return;

                    List<string> Properties = jobj.Properties().Select(p => p.Name).ToList();
                    foreach (string account in Properties)
                    {
                        // Every account value must be a JSON object. Anything else makes
                        // jobj_products null, the next line throws, and the catch below ends the
                        // loop.
                        Newtonsoft.Json.Linq.JObject jobj_products = jobj[account] as Newtonsoft.Json.Linq.JObject;
                        List<string> productlist = jobj_products.Properties().Select(p => p.Name).ToList();

                        Dictionary<string, string> products = new Dictionary<string, string>();
                        foreach (string product in productlist)
                        {
                            string product_setting = (jobj_products[product] as Newtonsoft.Json.Linq.JObject).ToString(Newtonsoft.Json.Formatting.None, null);
                            products[product] = product_setting;
                        }
                        dict_account_setting_default[account] = products;

                        // A second dictionary is built instead of reusing products, so the two
                        // top-level maps never share an inner dictionary.
                        Dictionary<string, string> products2 = new Dictionary<string, string>();
                        foreach (string p in productlist)
                        {
                            string product_setting = (jobj_products[p] as Newtonsoft.Json.Linq.JObject).ToString(Newtonsoft.Json.Formatting.None, null);
                            products2[p] = product_setting;
                        }
                        dict_account_setting[account] = products2;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            getDefaultSetting = true;
            CheckDefaultAndUserSetting(true);
        }

        /// <summary>
        /// Merges the user config over the working dictionary. When there is content and
        /// SyncApConfig is 1 or 2, it first clears the local caches of items pushed to TCore, and
        /// also the alert accounts when the broker flag is ready; then it overlays each product's
        /// keys. An empty payload instead rebuilds the config from what TCore already holds. Both
        /// paths end by marking the user config as received and calling
        /// CheckDefaultAndUserSetting(true).
        /// </summary>
        private void ReadUserConfig(string data)
        {
            try
            {
                // Stored before the enable check, so CheckDefaultAndUserSetting can tell whether
                // any user data came, even when the payload is an empty string.
                userSettingData = data;

                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                Func.SystemLogger(LogStatus.LOG, this, "[ReadUserConfig] data=" + data);

                if (data != "")
                {
                    string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                    Func.SystemLogger(LogStatus.LOG, this, "[ReadUserConfig] SyncApConfig=" + SyncApConfig);

                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        // The alert account list and its persisted copy are cleared, and
                        // SetTradeAlert is sent with Action -2, only when
                        // TradeAccount.is_COMMAND_MSG_BROKER_READY is set. The three caches below
                        // are cleared either way.
                        if (TradeAccount.is_COMMAND_MSG_BROKER_READY)
                        {
                            lock (TradeAccount.list_tradeAlertAccount)
                                TradeAccount.list_tradeAlertAccount.Clear();
                            Func.SetAppPermanentData("TradeAlertAccount", ""); //清空永久保存的帳號

                            if (MainContent.TradeAccountAPI != null)
                            {
                                TCTradeAccountAPILib.TradeAlertItem TradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                TradeAlertItem.Action = -2;
                                MainContent.TradeAccountAPI.SetTradeAlert(TradeAlertItem);
                                Func.SystemLogger(LogStatus.LOG, this, "[ReadUserConfig] delete RiskSetting all Load item SetTradeAlert Action=" + TradeAlertItem.Action);
                            }
                        }

                        // These caches mirror what was pushed to TCore. CheckDefaultAndUserSetting
                        // refills them through SetToTCore once both configs are in.
                        lock (TradeAccount.dict_tradeAlertItem)
                            TradeAccount.dict_tradeAlertItem.Clear();

                        lock (TradeAccount.dict_tradeAlertSymbolList)
                            TradeAccount.dict_tradeAlertSymbolList.Clear();

                        lock (Setting.dict_orderSecurityItem)
                            Setting.dict_orderSecurityItem.Clear();
                    }

                    Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(data) as Newtonsoft.Json.Linq.JObject;
                    if (jobj == null)
                        return;

                    List<string> Properties = jobj.Properties().Select(p => p.Name).ToList();
                    foreach (string account in Properties)
                    {
                        // An account missing from the defaults gets a new product map; an existing
                        // map is edited in place.
                        Dictionary<string, string> products = null;
                        if (dict_account_setting.ContainsKey(account))
                        {
                            products = dict_account_setting[account];
                        }
                        else
                        {
                            products = new Dictionary<string, string>();
                            dict_account_setting[account] = products;
                        }

                        Newtonsoft.Json.Linq.JObject jobj_products = jobj[account] as Newtonsoft.Json.Linq.JObject;
                        List<string> productlist = jobj_products.Properties().Select(p => p.Name).ToList();
                        foreach (string product in productlist)
                        {
                            Newtonsoft.Json.Linq.JObject jobj_setting = jobj_products[product] as Newtonsoft.Json.Linq.JObject;

                            // A Name property is copied into Common.dict_product_name so the
                            // product list can show the product's name instead of its key.
                            if (jobj_setting["Name"] != null)
                            {
                                string product_name = jobj_setting["Name"].ToString();
                                Common.dict_product_name[product] = product_name;
                            }

                            // Merge rule: keys in the user setting overwrite stored keys, and the
                            // others keep their default. Example: stored
                            // {"TradeAlert_MaxQty":"10","TradeAlert_MaxQty_Enable":"0"} plus user
                            // {"TradeAlert_MaxQty_Enable":"1"} gives
                            // {"TradeAlert_MaxQty":"10","TradeAlert_MaxQty_Enable":"1"}.
                            if (products.ContainsKey(product))
                            {
                                Newtonsoft.Json.Linq.JObject old_jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(products[product]) as Newtonsoft.Json.Linq.JObject;
                                //看不到的欄位就先不動到
                                foreach (string setting_name in jobj_setting.Properties().Select(p => p.Name).ToList())
                                {
                                    // Values are stored as strings through ToString, so a numeric
                                    // 5 becomes "5". SetToTCore and LoadSetting parse them back
                                    // with int.TryParse.
                                    old_jobj_setting[setting_name] = jobj_setting[setting_name].ToString();
                                }
                                string product_setting = old_jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null);
                                products[product] = product_setting;
                            }
                            else
                            {
                                // A product with no stored setting is taken as it is, keeping its
                                // original JSON value types.
                                string product_setting = jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null);
                                products[product] = product_setting;
                            }
                        }
                    }
                }
                else //data=""
                {
                    //取TCore保存資料
                    string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                    Func.SystemLogger(LogStatus.LOG, this, "[ReadUserConfig] SyncApConfig=" + SyncApConfig);

                    // With an empty user config under SyncApConfig 1 or 2, settings are rebuilt
                    // from TCore. The alert settings and the order-security settings are each
                    // fetched only when their cache is empty and their ready flag is set.
                    // SetTCoreSavedSettingToApConfig then converts whatever the caches hold at
                    // that moment into dict_account_setting and queues a write.
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        if (TradeAccount.is_COMMAND_MSG_BROKER_READY || Setting.is_COMMAND_MSG_PERMISSION_READY)
                        {
                            if (TradeAccount.is_COMMAND_MSG_BROKER_READY && TradeAccount.dict_tradeAlertItem.Count == 0)
                            {
                                TradeAccount.self.GetTradeAlertSettingFromTCore();
                            }
                            if (Setting.is_COMMAND_MSG_PERMISSION_READY && Setting.dict_orderSecurityItem.Count == 0)
                            {
                                Setting.GetOrderSecuritySettingFromTCore();
                            }

                            SetTCoreSavedSettingToApConfig();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Reached after success or after a caught exception. The early returns above
            // (disabled, or JSON that is not an object) skip it.
            getUserSetting = true;
            CheckDefaultAndUserSetting(true);
        }

        /// <summary>
        /// Pushes the whole working configuration, or the defaults when it is empty, to TCore once
        /// both configs have been read. It acts only when SyncApConfig is 1 or 2,
        /// userSettingDataChanged is true, and at least one payload was non-empty. It sends
        /// SetTradeAlert with Action -1, clears the local caches, then queues every account/product
        /// for SetToTCore, registers each account as an alert account and records product names.
        /// </summary>
        public void CheckDefaultAndUserSetting(bool userSettingDataChanged)
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG, this, "[CheckDefaultAndUserSetting] getUserSetting=" + getUserSetting + " getDefaultSetting=" + getDefaultSetting);

                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                Func.SystemLogger(LogStatus.LOG, this, "[CheckDefaultAndUserSetting] SyncApConfig=" + SyncApConfig);

                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    //QuoteAPI_OnUserConfigUpdate 進來才做
                    if (!userSettingDataChanged)
                        return;

                    // Returns quietly until both replies have arrived, so the later of the two
                    // Read…Config calls does the push. Example: the defaults arrive and the user
                    // flag is reset to false, so nothing is pushed; the user config arrives, so
                    // everything is pushed.
                    if (getUserSetting && getDefaultSetting)
                    {
                        if (userSettingData != "" || defaultSettingData != "")
                        {
                            lock (TradeAccount.list_tradeAlertAccount)
                                TradeAccount.list_tradeAlertAccount.Clear();
                            Func.SetAppPermanentData("TradeAlertAccount", ""); //清空永久保存的帳號

                            // The caches are cleared only alongside the Action -1 request, that
                            // is, only when MainContent.TradeAccountAPI is set.
                            if (MainContent.TradeAccountAPI != null)
                            {
                                TCTradeAccountAPILib.TradeAlertItem TradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                TradeAlertItem.Action = -1;
                                MainContent.TradeAccountAPI.SetTradeAlert(TradeAlertItem);
                                Func.SystemLogger(LogStatus.LOG, this, "[CheckDefaultAndUserSetting] delete RiskSetting all item SetTradeAlert Action=" + TradeAlertItem.Action);

                                lock (TradeAccount.dict_tradeAlertItem)
                                    TradeAccount.dict_tradeAlertItem.Clear();

                                lock (TradeAccount.dict_tradeAlertSymbolList)
                                    TradeAccount.dict_tradeAlertSymbolList.Clear();

                                lock (Setting.dict_orderSecurityItem)
                                    Setting.dict_orderSecurityItem.Clear();
                            }

                            // dict_account_setting is used whenever it holds any account. The
                            // default-only branch runs only when the working map is empty while
                            // defaults still exist.
                            if (dict_account_setting.Count > 0)
                            {
                                foreach (string account in dict_account_setting.Keys.ToList())
                                {
                                    foreach (string product in dict_account_setting[account].Keys.ToList())
                                    {
                                        string product_setting = dict_account_setting[account][product];

                                        try
                                        {
                                            Newtonsoft.Json.Linq.JObject jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(product_setting) as Newtonsoft.Json.Linq.JObject;
                                            Func.SystemLogger(LogStatus.LOG, this, "[CheckDefaultAndUserSetting] do SetToTCore (user setting)");
                                            
                                            // Each product is queued with a 300 ms due time. It
                                            // only matters for the first item, which creates the
                                            // timer; the rest join the same drain.
                                            AddSetToTCoreQueue(account, product, jobj_setting, 300);

                                            // Each account is added to the shared alert account
                                            // list once, under the list's lock.
                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account))
                                                    TradeAccount.list_tradeAlertAccount.Add(account);
                                            }

                                            //讀取UserConfig商品名稱
                                            try
                                            {
                                                // A non-empty Name in the setting overwrites the
                                                // cached product name; an empty one is skipped so a
                                                // known name is not erased.
                                                if (jobj_setting["Name"] != null)
                                                {
                                                    string product_name = jobj_setting["Name"].ToString();
                                                    if (product_name != "")
                                                    {
                                                        Common.dict_product_name[product] = product_name;
                                                    }
                                                }
                                            }
                                            catch(Exception ex)
                                            {

                                            }

                                        }
                                        catch(Exception ex) { }
                                    }
                                }
                            }
                            else if (dict_account_setting_default.Count > 0)
                            {
                                // Same steps as the branch above but fed from the defaults; the
                                // "(default setting)" log line shows which source was used.
                                foreach (string account in dict_account_setting_default.Keys.ToList())
                                {
                                    foreach (string product in dict_account_setting_default[account].Keys.ToList())
                                    {
                                        string product_setting = dict_account_setting_default[account][product];

                                        try
                                        {
                                            Newtonsoft.Json.Linq.JObject jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(product_setting) as Newtonsoft.Json.Linq.JObject;
                                            Func.SystemLogger(LogStatus.LOG, this, "[CheckDefaultAndUserSetting] do SetToTCore (default setting)");

                                            AddSetToTCoreQueue(account, product, jobj_setting, 300);

                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account))
                                                    TradeAccount.list_tradeAlertAccount.Add(account);
                                            }

                                            //讀取UserConfig商品名稱
                                            try
                                            {
                                                if (jobj_setting["Name"] != null)
                                                {
                                                    string product_name = jobj_setting["Name"].ToString();
                                                    if (product_name != "")
                                                    {
                                                        Common.dict_product_name[product] = product_name;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }

                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                            }
                            Common.SaveProductName("","");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enqueues one push and starts a one-shot SetToTCore timer if none is pending. dueTime
        /// matters only for the call that creates the timer. For example, 20 products queued back
        /// to back all go out in the one drain that starts 300 ms after the first.
        /// </summary>
        private void AddSetToTCoreQueue(string account, string product, Newtonsoft.Json.Linq.JObject jobj_setting, int dueTime)
        {
            Func.SystemLogger(LogStatus.LOG, this, "[AddSetToTCoreQueue] account=" + account + " product=" + product + " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));
            try
            {
                myStruct mystruct;
                mystruct.account = account;
                mystruct.product = product;
                mystruct.jobj_setting = jobj_setting;
                setToTCoreQueue.Enqueue(mystruct);

                if (setToTCoreTimer == null)
                {
                    setToTCoreTimer = new Timer(SetToTCore, null, dueTime, 0);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback that drains the queue and turns each key of each setting into TCore
        /// items. Every key is tried against both categories. The first switch builds a
        /// TradeAlertItem for alert keys and nulls it for any other key; the second builds an
        /// OrderSecurityItem for TradeAlert_OpenLimit and TradeAlert_OcDelayTime. Keys such as
        /// Name, the *_Enable keys, TradeAlert_PlaceInterval and TradeAlert_CancelInterval hit both
        /// default cases and produce nothing.
        /// </summary>
        private void SetToTCore(object state)
        {
            try
            {
                while (setToTCoreQueue.Count > 0)
                {
                    myStruct mystruct = setToTCoreQueue.Dequeue();
                    string account = mystruct.account;
                    string product = mystruct.product;
                    Newtonsoft.Json.Linq.JObject jobj_setting = mystruct.jobj_setting;
                    Func.SystemLogger(LogStatus.LOG, this, "[SetToTCore] account=" + account + " product=" + product + " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));

                    // This returns from inside the loop while risk setting is disabled. The timer
                    // is still cleared on the way out, so a later enqueue starts a new one.
                    if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                        return;

                    List<string> keylist = jobj_setting.Properties().Select(p => p.Name).ToList();
                    foreach (string key in keylist)
                    {
                        /*
                        Trading Account Alert Category
                        Trading Account Alert ID      | Description
                        TradeAlert_Interval	        | 风控时间区间 1～9999"
                        TradeAlert_Frequency	     | 风控额度 交易量/毫秒
                        TradeAlert_TradesAlert      | 风控笔数预警
                        TradeAlert_TradesBlock	     | 风控笔数阻擋
                        TradeAlert_MaxQty           | 每次下單最多可以一次下多少量
                        TradeAlert_OCInterval       | 回補違規時間
                        TradeAlert_PlaceCount       | 違規次數
                        TradeAlert_CancelCount      | 違規次數

                        Order Security Category
                        Order Security ID		    | Description
                        TradeAlert_OpenLimit	    | €½À³÷后μ½ü²Ö¿ØÖÆ1～9999
                        TradeAlert_OcDelayTime	    | 平倉延遲時間1～9999
                        */

                        TCTradeAccountAPILib.TradeAlertItem TradeAlertItem = TradeAccount.self.NewTradeAlertItem(account, product);
                        // Every item built here uses Action 1. UserKey records which setting the
                        // item came from, and LoadSetting and SetTCoreSavedSettingToApConfig read
                        // it back to map the item to its control.
                        TradeAlertItem.Action = 1;
                        TradeAlertItem.UserKey = key;

                        int ivalue = 0;
                        // A value that is not an integer leaves ivalue at 0. svalue keeps the raw
                        // text, which Frequency needs because it is a string such as "50/1000".
                        int.TryParse(jobj_setting[key].ToString(), out ivalue);
                        string svalue = jobj_setting[key].ToString();

                        switch (key)
                        {
                            //Trading Account Alert Category*******************
                            case "TradeAlert_Interval":
                                TradeAlertItem.Interval = ivalue;
                                TradeAlertItem.ConditionType = 1;

                                int Interval_Enable = 0;
                                // Each alert case reads the matching *_Enable key from the same
                                // object without a null check, so the two keys must travel
                                // together; ConfirmChange always writes them as a pair.
                                int.TryParse(jobj_setting["TradeAlert_Interval_Enable"].ToString(), out Interval_Enable);
                                TradeAlertItem.Status = Interval_Enable;
                                break;
                            case "TradeAlert_Frequency":
                                TradeAlertItem.Frequency = svalue;
                                TradeAlertItem.ConditionType = 1;

                                int Frequency_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_Frequency_Enable"].ToString(), out Frequency_Enable);
                                TradeAlertItem.Status = Frequency_Enable;
                                break;
                            case "TradeAlert_TradesAlert":
                                TradeAlertItem.Trades = ivalue;
                                // Trades alert and trades block both fill Trades and differ only
                                // by ConditionType, 0 versus 1. LoadSetting relies on that
                                // difference when an item has no UserKey.
                                TradeAlertItem.ConditionType = 0;

                                int TradesAlert_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_TradesAlert_Enable"].ToString(), out TradesAlert_Enable);
                                TradeAlertItem.Status = TradesAlert_Enable;
                                break;
                            case "TradeAlert_TradesBlock":
                                TradeAlertItem.Trades = ivalue;
                                TradeAlertItem.ConditionType = 1;

                                int TradesBlock_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_TradesBlock_Enable"].ToString(), out TradesBlock_Enable);
                                TradeAlertItem.Status = TradesBlock_Enable;
                                break;
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW)
                                    break;

                                // MaxQty travels in Extend as a small JSON object; a value of 20
                                // gives Extend {"MaxQty":20}. LoadSetting and
                                // SetTCoreSavedSettingToApConfig parse it back from there.
                                Newtonsoft.Json.Linq.JObject jobj_extend = new Newtonsoft.Json.Linq.JObject();
                                jobj_extend["MaxQty"] = ivalue;
                                TradeAlertItem.Extend = jobj_extend.ToString(Newtonsoft.Json.Formatting.None, null);

                                TradeAlertItem.ConditionType = 1;

                                int MaxQty_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_MaxQty_Enable"].ToString(), out MaxQty_Enable);
                                TradeAlertItem.Status = MaxQty_Enable;
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW)
                                    break;

                                Newtonsoft.Json.Linq.JObject jobj_extend2 = new Newtonsoft.Json.Linq.JObject();
                                jobj_extend2["OCInterval"] = ivalue;
                                TradeAlertItem.Extend = jobj_extend2.ToString(Newtonsoft.Json.Formatting.None, null);

                                TradeAlertItem.ConditionType = 1;

                                int OCInterval_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OCInterval_Enable"].ToString(), out OCInterval_Enable);
                                TradeAlertItem.Status = OCInterval_Enable;
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW)
                                    break;

                                Newtonsoft.Json.Linq.JObject jobj_extend3 = new Newtonsoft.Json.Linq.JObject();
                                jobj_extend3["PlaceCount"] = ivalue;

                                // The interval is optional and floored at 1000 ms: stored "500"
                                // becomes 1000, "5000" stays 5000, and unparsable text makes
                                // TryParse give 0, which becomes 1000. Example: PlaceCount 3 with
                                // interval "5000" gives Extend
                                // {"PlaceCount":3,"PlaceInterval":5000}.
                                if (keylist.Contains("TradeAlert_PlaceInterval"))
                                {
                                    int TradeAlert_PlaceInterval = 1000;
                                    int.TryParse(jobj_setting["TradeAlert_PlaceInterval"].ToString(), out TradeAlert_PlaceInterval);
                                    if (TradeAlert_PlaceInterval < 1000)
                                        TradeAlert_PlaceInterval = 1000;

                                    jobj_extend3["PlaceInterval"] = TradeAlert_PlaceInterval;
                                }
                                TradeAlertItem.Extend = jobj_extend3.ToString(Newtonsoft.Json.Formatting.None, null);

                                TradeAlertItem.ConditionType = 1;

                                int PlaceCount_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_PlaceCount_Enable"].ToString(), out PlaceCount_Enable);
                                TradeAlertItem.Status = PlaceCount_Enable;
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW)
                                    break;

                                Newtonsoft.Json.Linq.JObject jobj_extend4 = new Newtonsoft.Json.Linq.JObject();
                                jobj_extend4["CancelCount"] = ivalue;

                                // Same 1000 ms floor as the place interval; CancelCount 2 with
                                // interval "300" gives Extend
                                // {"CancelCount":2,"CancelInterval":1000}.
                                if (keylist.Contains("TradeAlert_CancelInterval"))
                                {
                                    int TradeAlert_CancelInterval = 1000;
                                    int.TryParse(jobj_setting["TradeAlert_CancelInterval"].ToString(), out TradeAlert_CancelInterval);
                                    if (TradeAlert_CancelInterval < 1000)
                                        TradeAlert_CancelInterval = 1000;

                                    jobj_extend4["CancelInterval"] = TradeAlert_CancelInterval;
                                }
                                TradeAlertItem.Extend = jobj_extend4.ToString(Newtonsoft.Json.Formatting.None, null);

                                TradeAlertItem.ConditionType = 1;

                                int CancelCount_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_CancelCount_Enable"].ToString(), out CancelCount_Enable);
                                TradeAlertItem.Status = CancelCount_Enable;
                                break;
                            default:
                                // Any key not listed above produces no alert item.
                                TradeAlertItem = null;
                                break;
                        }
                        
                        if (TradeAlertItem != null)
                        {
                            // The item is sent first and then cached under its account, and the
                            // list is created on first use. DeleteAccount and DeleteSymbol walk
                            // this cache to delete items later.
                            TradeAccount.self.AddTradeAlertItem(TradeAlertItem);

                            lock (TradeAccount.dict_tradeAlertItem)
                            {
                                if (!TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                                {
                                    List<TCTradeAccountAPILib.TradeAlertItem> items = new List<TCTradeAccountAPILib.TradeAlertItem>();
                                    TradeAccount.dict_tradeAlertItem[account] = items;
                                }
                                TradeAccount.dict_tradeAlertItem[account].Add(TradeAlertItem);
                            }
                        }

                        //Order Security Category*****************************
                        TCTradeAdvAPILib.OrderSecurityItem OrderSecurityItem = Setting.NewOrderSecurityItem(account, product);
                        // Order-security items follow the same pattern, and for alert keys the
                        // default case below discards the item.
                        OrderSecurityItem.Action = 1;
                        OrderSecurityItem.UserKey = key;

                        ivalue = 0;
                        int.TryParse(jobj_setting[key].ToString(), out ivalue);
                        string evalue = "";

                        switch (key)
                        {
                            case "TradeAlert_OpenLimit":
                                OrderSecurityItem.OpenLimit = ivalue;

                                int OpenLimit_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OpenLimit_Enable"].ToString(), out OpenLimit_Enable);
                                OrderSecurityItem.Status = OpenLimit_Enable;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW)
                                    break;

                                OrderSecurityItem.OcDelayTime = ivalue;

                                int OcDelayTime_Enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OcDelayTime_Enable"].ToString(), out OcDelayTime_Enable);
                                OrderSecurityItem.Status = OcDelayTime_Enable;
                                break;
                            default:
                                OrderSecurityItem = null;
                                break;
                        }

                        if (OrderSecurityItem != null)
                        {
                            // Order-security items are also sent through TradeAccount.self and
                            // cached per account in Setting.dict_orderSecurityItem.
                            TradeAccount.self.AddOrderSecurity(OrderSecurityItem);

                            lock (Setting.dict_orderSecurityItem)
                            {
                                if (!Setting.dict_orderSecurityItem.ContainsKey(account))
                                {
                                    List<TCTradeAdvAPILib.OrderSecurityItem> items = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                                    Setting.dict_orderSecurityItem[account] = items;
                                }
                                Setting.dict_orderSecurityItem[account].Add(OrderSecurityItem);
                            }
                        }
                    }
                }

                if (setToTCoreTimer != null)
                {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // finally also covers the exception path. Clearing the timer in two places is
                // harmless because each block checks for null first.
                if (setToTCoreTimer != null)
                {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            }
        }

        /// <summary>
        /// Reads RiskSetting_default.ini from the app root. Each section becomes an account key,
        /// such as [ALL], and each key=value entry becomes a product with its setting string, which
        /// LoadSetting later parses as JSON. A missing file or a null section list leaves the
        /// defaults empty, and any exception is logged and stops the reading.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                string filename = Prop.AppRootPath + "RiskSetting_default.ini";
                if (System.IO.File.Exists(filename))
                {
                    string[] sections = Common.ReadSections(filename);
                    if (sections == null)
                        return;

                    for (int i = 0; i < sections.Length; i++)
                    {
                        string section = sections[i];

                        Dictionary<string, string> values = new Dictionary<string, string>();

                        string[] key_values = Common.ReadKeyValuePairs(section, filename);
                        if (key_values != null)
                        {
                            foreach (string key_value in key_values)
                            {
                                Func.SystemLogger(LogStatus.LOG, this, "[ReadDefaultINI] key_value=" + key_value);

                                // Each entry is split on '='. The first piece is the key and the
                                // second the value, so anything after a further '=' is not kept.
                                string[] keyvalue = key_value.Split('=');
                                string key = keyvalue[0];
                                string value = keyvalue[1];
                                values[key] = value;
                            }

                            // A section whose key list comes back null is not added at all.
                            dict_account_setting_default[section] = values;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The first load fills the account combo box through Reload, whose selection change then
        /// leads into LoadSetting.
        /// </summary>
        private void RiskSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                if (fistLoaded)
                {
                    fistLoaded = false;
                    Reload();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checkbox clicks pass the *_Enable key. ConfirmChange handles it exactly like the value
        /// key and re-sends both the value and the enabled flag.
        /// </summary>
        private void checkBox_interval_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Interval_Enable");
        }

        private void checkBox_frequency_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Frequency_Enable");
        }

        private void checkBox_trades_alert_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesAlert_Enable");
        }

        private void checkBox_trades_block_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesBlock_Enable");
        }

        private void checkBox_open_limit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OpenLimit_Enable");
        }

        /// <summary>
        /// On TW this key is never handled, and ConfirmChange skips it there as well.
        /// </summary>
        private void checkBox_oc_delay_time_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime_Enable");
            }
        }

        private void CheckBox_maxQty_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_MaxQty_Enable");
            }
        }

        private void CheckBox_oc_interval_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval_Enable");
            }
        }

        private void CheckBox_place_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount_Enable");
            }
        }

        private void CheckBox_cancel_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount_Enable");
            }
        }

        /// <summary>
        /// Reconfigures the controls for the chosen product and reloads its values. Stock items
        /// (the STOCK category, or symbols starting with TC.S.) hide the open-limit row, switch the
        /// unit text, step the spinners by 100 and cap max quantity at 1,000,000. Every other item
        /// shows the row, steps by 1 and allows up to int.MaxValue.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection, as comboBox_account_SelectionChanged and
                // btn_remove_Click do, ends here without reloading.
                if (listBox_product.SelectedItem == null)
                    return;

                ListBoxItem listBoxItem = listBox_product.SelectedItem as ListBoxItem;
                if (listBoxItem != null && listBoxItem.Tag != null)
                {
                    select_symbol = (listBoxItem.Tag.ToString());
                }

                if (select_symbol == "STOCK" || select_symbol.StartsWith("TC.S."))
                {
                    text_open_limit.Visibility = Visibility.Collapsed;
                    checkBox_open_limit.Visibility = Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = Visibility.Collapsed;
                    line1.Visibility = Visibility.Collapsed;

                    text_unit2.Text = Func.GetResource("APPM.k3614.2", "").ToString();

                    intUpDown_open_limit.Increment = 100;
                    intUpDown_frequency.Increment = 100;
                    if(Common.version_type != Common.VersionType.TW)
                        intUpDown_maxQty.Increment = 100;

                    intUpDown_maxQty.Maximum = 1000000;
                }
                else
                {
                    text_open_limit.Visibility = Visibility.Visible;
                    checkBox_open_limit.Visibility = Visibility.Visible;
                    stackPanel_open_limit.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Visible;

                    text_unit2.Text = Func.GetResource("APPM.k3614.1", "").ToString();

                    intUpDown_open_limit.Increment = 1;
                    intUpDown_frequency.Increment = 1;
                    if (Common.version_type != Common.VersionType.TW)
                        intUpDown_maxQty.Increment = 1;

                    intUpDown_maxQty.Maximum = int.MaxValue;
                }

                // TW hides the open/close delay row again on every selection, matching what the
                // constructor does.
                if (Common.version_type == Common.VersionType.TW)
                {
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                }

                // LoadSetting runs last so it sees the new select_symbol and the spinner limits
                // set above.
                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the garbage collector collects the control, and
        /// unregisters the APPM_AddRiskProduct group.
        /// </summary>
        ~RiskSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddRiskProduct");
        }

        /// <summary>
        /// Deletes the account chosen in the combo box, removes its entry and selects index 0,
        /// which raises SelectionChanged and reloads that entry. A selection that is not a
        /// ComboBoxItem is ignored.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object delete_item = comboBox_account.SelectedItem;
                ComboBoxItem cItem = delete_item as ComboBoxItem;
                if (cItem != null)
                {
                    string broker_acc = cItem.Tag.ToString();
                    DeleteAccount(broker_acc);
                    comboBox_account.Items.Remove(delete_item);
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes an account from everywhere it is tracked: the alert account list and its
        /// persisted comma-joined copy (A,B,C minus B gives "A,C"), and TCore, through a delete
        /// call for every cached item. It is also removed from the symbol list and from
        /// dict_account_setting. A user-config write is then queued so the removal is saved.
        /// </summary>
        private void DeleteAccount(string broker_acc)
        {
            try
            {
                lock (TradeAccount.list_tradeAlertAccount)
                {
                    if (TradeAccount.list_tradeAlertAccount.Contains(broker_acc))
                    {
                        TradeAccount.list_tradeAlertAccount.Remove(broker_acc);

                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                    }
                }

                lock (TradeAccount.dict_tradeAlertItem) //TCTradeAccountAPILib.TradeAlertItem
                {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        // Items are deleted in TCore before the cache entry is cleared and
                        // removed, all while the lock is held.
                        foreach (TCTradeAccountAPILib.TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
                        {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                        }
                        TradeAccount.dict_tradeAlertItem[broker_acc].Clear();
                        TradeAccount.dict_tradeAlertItem.Remove(broker_acc);
                    }
                }

                lock (Setting.dict_orderSecurityItem)
                {
                    if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            TradeAccount.self.DeleteOrderSecurity(item);
                        }
                        Setting.dict_orderSecurityItem[broker_acc].Clear();
                        Setting.dict_orderSecurityItem.Remove(broker_acc);
                    }
                }

                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                {
                    TradeAccount.dict_tradeAlertSymbolList.Remove(broker_acc);
                }

                if (dict_account_setting.ContainsKey(broker_acc))
                {
                    dict_account_setting.Remove(broker_acc);
                }

                //write to apconfig
                AddSetUserConfigQueue();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides the window instead of closing it, and only when this control is the window's
        /// direct content; otherwise nothing happens.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window parentWin = this.Parent as Window;
                if (parentWin != null)
                {
                    parentWin.Hide();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Central write path for one setting of the selected account and product. It adds the
        /// symbol and account to the shared lists, sends the value to TCore with
        /// ModifyTradeAlertItem or ModifyOrderSecurityItem, and stores the value and its *_Enable
        /// flag as strings in the product's JSON. It then queues a user-config write. Reading
        /// .Value.Value needs the spinner to hold a value; an empty spinner throws and the
        /// exception is logged.
        /// </summary>
        private void ConfirmChange(string value_key)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                if (select_symbol != "")
                {
                    // An account already in list_tradeAlertAccount gets the symbol in its own
                    // symbol list. Any other account, including "ALL", records it under the "ALL"
                    // key.
                    if (TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc)) //非ALL
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            List<string> slist = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc] = slist;
                        }

                        if (!TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Add(select_symbol);
                        }
                    }
                    else //ALL
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey("ALL"))
                        {
                            List<string> slist = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList["ALL"] = slist;
                        }

                        if (!TradeAccount.dict_tradeAlertSymbolList["ALL"].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList["ALL"].Add(select_symbol);
                        }
                    }
                }

                // The pseudo-account ALL is never added to the alert account list and gets no item
                // caches. A real account is added once, and the list is persisted comma-joined.
                if (select_broker_acc != "ALL")
                {
                    lock (TradeAccount.list_tradeAlertAccount)
                    {
                        if (!TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                        {
                            TradeAccount.list_tradeAlertAccount.Add(select_broker_acc);

                            Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                        }
                    }

                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (!TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            List<TCTradeAccountAPILib.TradeAlertItem> sitems = new List<TCTradeAccountAPILib.TradeAlertItem>();
                            TradeAccount.dict_tradeAlertItem[select_broker_acc] = sitems;
                        }
                    }

                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (!Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            List<TCTradeAdvAPILib.OrderSecurityItem> sitems = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                            Setting.dict_orderSecurityItem[select_broker_acc] = sitems;
                        }
                    }
                }

                // Starts from the stored JSON for this account and product so keys of the other
                // settings survive. A missing account gets an empty product map so the write at
                // the end has somewhere to go.
                Newtonsoft.Json.Linq.JObject jobj_setting = null;
                if (dict_account_setting.ContainsKey(select_broker_acc))
                {
                    if (dict_account_setting[select_broker_acc].ContainsKey(select_symbol))
                    {
                        jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(dict_account_setting[select_broker_acc][select_symbol]) as Newtonsoft.Json.Linq.JObject;
                    }
                }
                else
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    dict_account_setting[select_broker_acc] = values;
                }

                if (jobj_setting == null)
                    jobj_setting = new Newtonsoft.Json.Linq.JObject();

                //讀取UserConfig商品名稱
                if(Common.dict_product_name.ContainsKey(select_symbol))
                {
                    string product_name = Common.dict_product_name[select_symbol];
                    jobj_setting["Name"] = product_name;
                }

                switch (value_key)
                {
                    //Trading Account Alert Category
                    case "TradeAlert_Interval":
                    case "TradeAlert_Interval_Enable":
                        // Interval is only written on JALRELOR or TW builds. Elsewhere the control
                        // is hidden and this case does nothing, so the JSON is left without
                        // Interval keys.
                        if (!MainContent.TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Common.version_type != Common.VersionType.TW)
                            break;

                        int Interval = intUpDown_interval.Value.Value;
                        string Frequency = "";
                        int IntervalEnable = (checkBox_interval.IsChecked == true) ? 1 : 0;
                        string Key = "TradeAlert_Interval";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, Interval, Frequency, IntervalEnable, Key, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_Interval"] = Interval.ToString();
                        jobj_setting["TradeAlert_Interval_Enable"] = IntervalEnable.ToString();
                        break;
                    case "TradeAlert_Frequency":
                    case "TradeAlert_Frequency_Enable":
                        // Same build gate as the interval case: outside JALRELOR and TW, nothing
                        // is sent or stored for frequency.
                        if (!MainContent.TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Common.version_type != Common.VersionType.TW)
                            break;

                        int Interval2 = 0;
                        // Frequency is sent and stored as "n/1000", so a spinner value of 50 gives
                        // "50/1000". LoadSetting shows the part before the slash.
                        string Frequency2 = intUpDown_frequency.Value.Value.ToString() + "/1000";
                        int Frequency_Enable = (checkBox_frequency.IsChecked == true) ? 1 : 0;
                        string Key2 = "TradeAlert_Frequency";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, Interval2, Frequency2, Frequency_Enable, Key2, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_Frequency"] = Frequency2;
                        jobj_setting["TradeAlert_Frequency_Enable"] = Frequency_Enable.ToString();
                        break;
                    case "TradeAlert_TradesAlert":
                    case "TradeAlert_TradesAlert_Enable":
                        // Trades alert and trades block both go through ModifyTradeAlertItem with
                        // the count as the number and an empty extend string; their keys tell them
                        // apart.
                        int Trades = intUpDown_trades_alert.Value.Value;
                        string Extend = "";
                        int TradesAlertEnable = (checkBox_trades_alert.IsChecked == true) ? 1 : 0;
                        string Key3 = "TradeAlert_TradesAlert";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, Trades, Extend, TradesAlertEnable, Key3, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_TradesAlert"] = Trades.ToString();
                        jobj_setting["TradeAlert_TradesAlert_Enable"] = TradesAlertEnable.ToString();
                        break;
                    case "TradeAlert_TradesBlock":
                    case "TradeAlert_TradesBlock_Enable":
                        int Trades2 = intUpDown_trades_block.Value.Value;
                        string Extend2 = "";
                        int TradesBlockEnable = (checkBox_trades_block.IsChecked == true) ? 1 : 0;
                        string Key4 = "TradeAlert_TradesBlock";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, Trades2, Extend2, TradesBlockEnable, Key4, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_TradesBlock"] = Trades2.ToString();
                        jobj_setting["TradeAlert_TradesBlock_Enable"] = TradesBlockEnable.ToString();
                        break;

                    //Order Security Category
                    case "TradeAlert_OpenLimit":
                    case "TradeAlert_OpenLimit_Enable":
                        // The open limit is an order-security setting sent with
                        // ModifyOrderSecurityItem. Unlike most cases in this switch, it is written
                        // on every build.
                        int OpenLimit = intUpDown_open_limit.Value.Value;
                        string Symbol = "";
                        int OpenLimitEnable = (checkBox_open_limit.IsChecked == true) ? 1 : 0;
                        string Key5 = "TradeAlert_OpenLimit";
                        //write to tcore
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, OpenLimit, Symbol, OpenLimitEnable, Key5, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_OpenLimit"] = OpenLimit.ToString();
                        jobj_setting["TradeAlert_OpenLimit_Enable"] = OpenLimitEnable.ToString();
                        break;
                    case "TradeAlert_OcDelayTime":
                    case "TradeAlert_OcDelayTime_Enable":
                        // On TW nothing is sent and no delay keys are written, but the product
                        // JSON is still saved below with its name.
                        if (Common.version_type == Common.VersionType.TW)
                            break;
                            
                        int OcDelayTime = intUpDown_oc_delay_time.Value.Value;
                        string Symbol2 = "";
                        int OcDelayTimeEnable = (checkBox_oc_delay_time.IsChecked == true) ? 1 : 0;
                        string Key6 = "TradeAlert_OcDelayTime";
                        //write to tcore
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, OcDelayTime, Symbol2, OcDelayTimeEnable, Key6, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_OcDelayTime"] = OcDelayTime.ToString();
                        jobj_setting["TradeAlert_OcDelayTime_Enable"] = OcDelayTimeEnable.ToString();
                        break;
                    case "TradeAlert_MaxQty":
                    case "TradeAlert_MaxQty_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                            break;
                            
                        // ModifyTradeAlertItem gets the quantity as its number argument together
                        // with an empty extend string.
                        int MaxQty = intUpDown_maxQty.Value.Value;
                        string Extend3 = "";
                        int MaxQtyEnable = (checkBox_maxQty.IsChecked == true) ? 1 : 0;
                        string Key7 = "TradeAlert_MaxQty";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, MaxQty, Extend3, MaxQtyEnable, Key7, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_MaxQty"] = MaxQty.ToString();
                        jobj_setting["TradeAlert_MaxQty_Enable"] = MaxQtyEnable.ToString();
                        break;
                    case "TradeAlert_OCInterval":
                    case "TradeAlert_OCInterval_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                            break;

                        int OCInterval = intUpDown_oc_interval.Value.Value;
                        string Extend4 = "";
                        int OCIntervalEnable = (checkBox_oc_interval.IsChecked == true) ? 1 : 0;
                        string Key8 = "TradeAlert_OCInterval";
                        //write to tcore
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, OCInterval, Extend4, OCIntervalEnable, Key8, select_symbol);
                        //write to apconfig
                        jobj_setting["TradeAlert_OCInterval"] = OCInterval.ToString();
                        jobj_setting["TradeAlert_OCInterval_Enable"] = OCIntervalEnable.ToString();
                        break;
                    case "TradeAlert_PlaceCount":
                    case "TradeAlert_PlaceCount_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                            break;

                        int PlaceCount = intUpDown_place_count.Value.Value;

                        string Extend5 = "";
                        int PlaceCountEnable = (checkBox_place_count.IsChecked == true) ? 1 : 0;
                        string Key9 = "TradeAlert_PlaceCount";
                        //write to tcore
                        int PlaceInterval_ms = intUpDown_place_interval.Value.Value * 1000;
                        Extend5 = PlaceInterval_ms.ToString();  //送單區間0～999000 (1~999秒)
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, PlaceCount, Extend5, PlaceCountEnable, Key9, select_symbol);

                        //write to apconfig
                        jobj_setting["TradeAlert_PlaceCount"] = PlaceCount.ToString();
                        jobj_setting["TradeAlert_PlaceInterval"] = PlaceInterval_ms.ToString();
                        jobj_setting["TradeAlert_PlaceCount_Enable"] = PlaceCountEnable.ToString();
                        break;
                    case "TradeAlert_CancelCount":
                    case "TradeAlert_CancelCount_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                            break;

                        int CancelCount = intUpDown_cancel_count.Value.Value;
                        // Same seconds-to-milliseconds conversion as the place interval, so 3
                        // becomes 3000.
                        int CancelInterval_ms = intUpDown_cancel_interval.Value.Value * 1000;
                        string Extend6 = "";
                        int CancelCountEnable = (checkBox_cancel_count.IsChecked == true) ? 1 : 0;
                        string Key12 = "TradeAlert_CancelCount";
                        //write to tcore
                        Extend6 = CancelInterval_ms.ToString();  //撤單區間0～999000 (1~999秒)
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, CancelCount, Extend6, CancelCountEnable, Key12, select_symbol);

                        //write to apconfig
                        jobj_setting["TradeAlert_CancelCount"] = CancelCount.ToString();
                        jobj_setting["TradeAlert_CancelInterval"] = CancelInterval_ms.ToString();
                        jobj_setting["TradeAlert_CancelCount_Enable"] = CancelCountEnable.ToString();
                        break;
                    default:
                        break;
                }

                // Indexing by select_broker_acc is valid here because the account map was created
                // above if it was missing. The product entry is replaced whole.
                dict_account_setting[select_broker_acc][select_symbol] = jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null);

                AddSetUserConfigQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the controls for select_broker_acc and select_symbol. Handlers are detached first
        /// so setting values does not call ConfirmChange, and re-attached at the end. If a cached
        /// alert item exists for this account and symbol, the controls show the cached items.
        /// Otherwise they show the ALL defaults for the symbol's category and push them through
        /// ConfirmChange so TCore and the saved config match the screen.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG, this, "[LoadSetting] start");

                string EnableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false);
                if (EnableRiskSetting == "0")
                    return;

                #region 避免切換載入選項產生CLICK事件

                checkBox_open_limit.Click -= new RoutedEventHandler(checkBox_open_limit_Click);
                checkBox_interval.Click -= new RoutedEventHandler(checkBox_interval_Click);
                checkBox_frequency.Click -= new RoutedEventHandler(checkBox_frequency_Click);
                checkBox_oc_delay_time.Click -= new RoutedEventHandler(checkBox_oc_delay_time_Click);
                checkBox_trades_alert.Click -= new RoutedEventHandler(checkBox_trades_alert_Click);
                checkBox_trades_block.Click -= new RoutedEventHandler(checkBox_trades_block_Click);
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click -= new RoutedEventHandler(CheckBox_maxQty_Click);
                    checkBox_oc_interval.Click -= new RoutedEventHandler(CheckBox_oc_interval_Click);
                    checkBox_place_count.Click -= new RoutedEventHandler(CheckBox_place_count_Click);
                    checkBox_cancel_count.Click -= new RoutedEventHandler(CheckBox_cancel_count_Click);
                }
                intUpDown_open_limit.ValueChanged -= IntUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged -= IntUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged -= IntUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged -= IntUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged -= IntUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged -= IntUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                    intUpDown_oc_interval.ValueChanged -= IntUpDown_oc_interval_ValueChanged;
                    intUpDown_place_count.ValueChanged -= IntUpDown_place_count_ValueChanged;
                    intUpDown_place_interval.ValueChanged -= IntUpDown_place_interval_ValueChanged;
                    intUpDown_cancel_count.ValueChanged -= IntUpDown_cancel_count_ValueChanged;
                    intUpDown_cancel_interval.ValueChanged -= IntUpDown_cancel_interval_ValueChanged;
                }
                #endregion

                // Decided by dict_tradeAlertItem alone: an order-security item without an alert
                // item does not count as an existing setting.
                bool defaultValueFirst = true; //預設用第一次從TCore回來的資料

                if (select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }

                //找TCore已下過設定
                lock (TradeAccount.dict_tradeAlertItem)
                {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        // For ALL a match also needs a non-empty symbol. For a real account, an
                        // empty select_symbol can match an item whose Symbol is empty.
                        if (select_broker_acc == "ALL") //要特別找符合當前標的
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tradeItem in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (select_symbol != "")
                                {
                                    if (tradeItem.Symbol == select_symbol)
                                    {
                                        defaultValueFirst = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem TradeAlertItem in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (TradeAlertItem.Symbol == select_symbol)
                                {
                                    defaultValueFirst = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (defaultValueFirst)
                {
                    //設定值
                    string Interval = "0";
                    // Values are kept as strings because they come straight from the JSON, and
                    // they are parsed only when the controls are set.
                    string Frequency = "0";
                    string Trades_alert = "0";
                    string Trades_block = "0";
                    string Open_limit = "0";
                    string Oc_delay_time = "0";

                    string Max_qty = "0";
                    string Oc_interval = "0";
                    string Place_count = "0";
                    // The interval fallbacks are 1000 ms, the floor used everywhere, which shows
                    // as 1 second.
                    string Place_interval_ms = "1000";

                    string Cancel_count = "0";
                    string Cancel_interval_ms = "1000";

                    //Trading Account Alert Category
                    string Interval_Enable = "0";
                    string Frequency_Enable = "0";
                    string Trades_alert_Enable = "0";
                    string Trades_block_Enable = "0";

                    //Order Security Category
                    string Open_limit_Enable = "0";
                    string Oc_delay_time_Enable = "0";
                    string Max_qty_Enable = "0";
                    string Oc_interval_Enable = "0";
                    string Place_count_Enable = "0";
                    string Cancel_count_Enable = "0";

                    //读取从tac下来的默认值
                    if (dict_account_setting_default.ContainsKey("ALL"))
                    {
                        // Symbols map to their category for the default lookup: "TC.F.x" gives
                        // FUTURE, "TC.O.x" gives OPTION, "TC.S.x" gives STOCK, and an empty symbol
                        // gives ALL. A category tag such as FUTURE maps to itself. Only the "ALL"
                        // account's defaults are read, whatever account is selected.
                        string symbol_type = select_symbol;
                        Func.SystemLogger(LogStatus.LOG, this, "select_symbol=" + select_symbol);
                        if (select_symbol.StartsWith("TC.F."))
                            symbol_type = "FUTURE";
                        else if (select_symbol.StartsWith("TC.O."))
                            symbol_type = "OPTION";
                        else if (select_symbol.StartsWith("TC.S."))
                            symbol_type = "STOCK";
                        if (select_symbol == "")
                            symbol_type = "ALL";

                        if (dict_account_setting_default["ALL"].ContainsKey(symbol_type))
                        {
                            string product_setting = dict_account_setting_default["ALL"][symbol_type];
                            // A malformed default string is swallowed by the empty catch, leaving
                            // the fallbacks in place.
                            try
                            {
                                Newtonsoft.Json.Linq.JObject jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(product_setting) as Newtonsoft.Json.Linq.JObject;
                                if (jobj_setting["TradeAlert_OpenLimit_Enable"] != null)
                                    Open_limit_Enable = jobj_setting["TradeAlert_OpenLimit_Enable"].ToString();
                                if (jobj_setting["TradeAlert_OpenLimit"] != null)
                                    Open_limit = jobj_setting["TradeAlert_OpenLimit"].ToString();

                                if (jobj_setting["TradeAlert_Interval_Enable"] != null)
                                    Interval_Enable = jobj_setting["TradeAlert_Interval_Enable"].ToString();
                                if (jobj_setting["TradeAlert_Interval"] != null)
                                    Interval = jobj_setting["TradeAlert_Interval"].ToString();

                                if (jobj_setting["TradeAlert_Frequency_Enable"] != null)
                                    Frequency_Enable = jobj_setting["TradeAlert_Frequency_Enable"].ToString();
                                if (jobj_setting["TradeAlert_Frequency"] != null)
                                    Frequency = jobj_setting["TradeAlert_Frequency"].ToString();

                                //台股沒開發的功能要忽略*******************************
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    // Off TW only, the delay, max-quantity, open/close interval
                                    // and count defaults are read; on TW they stay at their
                                    // fallbacks.
                                    if (jobj_setting["TradeAlert_OcDelayTime_Enable"] != null)
                                        Oc_delay_time_Enable = jobj_setting["TradeAlert_OcDelayTime_Enable"].ToString();
                                    if (jobj_setting["TradeAlert_OcDelayTime"] != null)
                                        Oc_delay_time = jobj_setting["TradeAlert_OcDelayTime"].ToString();

                                    if (jobj_setting["TradeAlert_MaxQty_Enable"] != null)
                                        Max_qty_Enable = jobj_setting["TradeAlert_MaxQty_Enable"].ToString();
                                    if (jobj_setting["TradeAlert_MaxQty"] != null)
                                        Max_qty = jobj_setting["TradeAlert_MaxQty"].ToString();

                                    if (jobj_setting["TradeAlert_OCInterval_Enable"] != null)
                                        Oc_interval_Enable = jobj_setting["TradeAlert_OCInterval_Enable"].ToString();
                                    if (jobj_setting["TradeAlert_OCInterval"] != null)
                                        Oc_interval = jobj_setting["TradeAlert_OCInterval"].ToString();

                                    if (jobj_setting["TradeAlert_PlaceCount_Enable"] != null)
                                        Place_count_Enable = jobj_setting["TradeAlert_PlaceCount_Enable"].ToString();
                                    if (jobj_setting["TradeAlert_PlaceCount"] != null)
                                        Place_count = jobj_setting["TradeAlert_PlaceCount"].ToString();
                                    if (jobj_setting["TradeAlert_PlaceInterval"] != null)
                                        Place_interval_ms = jobj_setting["TradeAlert_PlaceInterval"].ToString();

                                    if (jobj_setting["TradeAlert_CancelCount_Enable"] != null)
                                        Cancel_count_Enable = jobj_setting["TradeAlert_CancelCount_Enable"].ToString();
                                    if (jobj_setting["TradeAlert_CancelCount"] != null)
                                        Cancel_count = jobj_setting["TradeAlert_CancelCount"].ToString();
                                    if (jobj_setting["TradeAlert_CancelInterval"] != null)
                                        Cancel_interval_ms = jobj_setting["TradeAlert_CancelInterval"].ToString();
                                }
                                //*****************************************************************

                                if (jobj_setting["TradeAlert_TradesAlert_Enable"] != null)
                                    Trades_alert_Enable = jobj_setting["TradeAlert_TradesAlert_Enable"].ToString();
                                if (jobj_setting["TradeAlert_TradesAlert"] != null)
                                    Trades_alert = jobj_setting["TradeAlert_TradesAlert"].ToString();

                                if (jobj_setting["TradeAlert_TradesBlock_Enable"] != null)
                                    Trades_block_Enable = jobj_setting["TradeAlert_TradesBlock_Enable"].ToString();
                                if (jobj_setting["TradeAlert_TradesBlock"] != null)
                                    Trades_block = jobj_setting["TradeAlert_TradesBlock"].ToString();
                            }
                            catch (System.Exception)
                            {

                            }
                        }
                    }

                    // On JALRELOR, app properties decide whether the interval and frequency
                    // checkboxes can be edited. They also set the interval minimum and the
                    // frequency maximum. Unparsable values fall back to 10 and 100.
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        string Interval_Block = Func.GetAppCommonProperty("TradeAlert_Interval_Block", "1").ToString();
                        string Frequency_Block = Func.GetAppCommonProperty("TradeAlert_Frequency_Block", "1").ToString();
                        string Interval_Min = Func.GetAppCommonProperty("TradeAlert_Interval_Min", "10").ToString();
                        string Frequency_Max = Func.GetAppCommonProperty("TradeAlert_Frequency_Max", "100").ToString();
                        if (Interval_Block == "1")
                        {
                            checkBox_interval.IsEnabled = false;
                        }
                        else
                        {
                            checkBox_interval.IsEnabled = true;
                        }
                        if (Frequency_Block == "1")
                        {
                            checkBox_frequency.IsEnabled = false;
                        }
                        else
                        {
                            checkBox_frequency.IsEnabled = true;
                        }
                        int min = 0;
                        if (!int.TryParse(Interval_Min, out min))
                        {
                            min = 10;
                        }
                        int max = 0;
                        if (!int.TryParse(Frequency_Max, out max))
                        {
                            max = 100;
                        }
                        intUpDown_interval.Minimum = min;
                        intUpDown_frequency.Maximum = max;
                    }

                    if (EnableRiskSetting == "0")
                    {
                        Interval_Enable = "0";
                        Frequency_Enable = "0";
                        Trades_alert_Enable = "0";
                        Trades_block_Enable = "0";
                        Open_limit_Enable = "0";
                        Oc_delay_time_Enable = "0";
                        Max_qty_Enable = "0";
                        Oc_interval_Enable = "0";
                        Place_count_Enable = "0";
                        Cancel_count_Enable = "0";
                    }

                    // Only the exact string "1" checks a box; "0", "true" or anything else
                    // unchecks it.
                    if (Interval_Enable == "1")
                        checkBox_interval.IsChecked = true;
                    else
                        checkBox_interval.IsChecked = false;

                    if (Frequency_Enable == "1")
                        checkBox_frequency.IsChecked = true;
                    else
                        checkBox_frequency.IsChecked = false;
                    
                    if (Trades_alert_Enable == "1")
                        checkBox_trades_alert.IsChecked = true;
                    else
                        checkBox_trades_alert.IsChecked = false;

                    if (Trades_block_Enable == "1")
                        checkBox_trades_block.IsChecked = true;
                    else
                        checkBox_trades_block.IsChecked = false;

                    if (Open_limit_Enable == "1")
                        checkBox_open_limit.IsChecked = true;
                    else
                        checkBox_open_limit.IsChecked = false;

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (Oc_delay_time_Enable == "1")
                            checkBox_oc_delay_time.IsChecked = true;
                        else
                            checkBox_oc_delay_time.IsChecked = false;

                        if (Max_qty_Enable == "1")
                            checkBox_maxQty.IsChecked = true;
                        else
                            checkBox_maxQty.IsChecked = false;

                        if (Oc_interval_Enable == "1")
                            checkBox_oc_interval.IsChecked = true;
                        else
                            checkBox_oc_interval.IsChecked = false;

                        if (Place_count_Enable == "1")
                            checkBox_place_count.IsChecked = true;
                        else
                            checkBox_place_count.IsChecked = false;

                        if (Cancel_count_Enable == "1")
                            checkBox_cancel_count.IsChecked = true;
                        else
                            checkBox_cancel_count.IsChecked = false;
                    }

                    int ivalue = 0;
                    if (int.TryParse(Interval, out ivalue))
                    {
                        intUpDown_interval.Value = ivalue;
                    }
                    else
                    {
                        intUpDown_interval.Value = 0;
                    }
                    // Frequency has the form "n/1000". Only a value with exactly two parts sets
                    // the spinner, so the fallback "0" (one part) leaves the spinner's current
                    // value.
                    string[] arrayFrequency = Frequency.Split('/');
                    if (arrayFrequency.Length == 2)
                    {
                        if (int.TryParse(arrayFrequency[0], out ivalue))
                        {
                            intUpDown_frequency.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_frequency.Value = 0;
                        }
                    }
                    if (int.TryParse(Trades_alert, out ivalue))
                    {
                        intUpDown_trades_alert.Value = ivalue;
                    }
                    else
                    {
                        intUpDown_trades_alert.Value = 0;
                    }
                    if (int.TryParse(Trades_block, out ivalue))
                    {
                        intUpDown_trades_block.Value = ivalue;
                    }
                    else
                    {
                        intUpDown_trades_block.Value = 0;
                    }
                    if (int.TryParse(Open_limit, out ivalue))
                    {
                        intUpDown_open_limit.Value = ivalue;
                    }
                    else
                    {
                        intUpDown_open_limit.Value = 0;
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (int.TryParse(Oc_delay_time, out ivalue))
                        {
                            intUpDown_oc_delay_time.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_oc_delay_time.Value = 0;
                        }
                        if (int.TryParse(Max_qty, out ivalue))
                        {
                            intUpDown_maxQty.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_maxQty.Value = 0;
                        }
                        if (int.TryParse(Oc_interval, out ivalue))
                        {
                            intUpDown_oc_interval.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_oc_interval.Value = 0;
                        }
                        if (int.TryParse(Place_count, out ivalue))
                        {
                            intUpDown_place_count.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_place_count.Value = 0;
                        }
                        // Stored intervals are milliseconds, floored at 1000 and shown in whole
                        // seconds: 2500 shows 2, 500 becomes 1000 and shows 1, and unparsable text
                        // shows 1.
                        if (int.TryParse(Place_interval_ms, out ivalue))
                        {
                            if (ivalue < 1000)
                                ivalue = 1000;

                            intUpDown_place_interval.Value = ivalue / 1000;
                        }
                        else
                        {
                            intUpDown_place_interval.Value = 1;
                        }
                        if (int.TryParse(Cancel_count, out ivalue))
                        {
                            intUpDown_cancel_count.Value = ivalue;
                        }
                        else
                        {
                            intUpDown_cancel_count.Value = 0;
                        }
                        if (int.TryParse(Cancel_interval_ms, out ivalue))
                        {
                            if (ivalue < 1000)
                                ivalue = 1000;

                            intUpDown_cancel_interval.Value = ivalue / 1000;
                        }
                        else
                        {
                            intUpDown_cancel_interval.Value = 1;
                        }
                    }

                    // With the handlers detached, these explicit calls push the shown defaults to
                    // TCore and into dict_account_setting and queue a user-config write. On TW the
                    // five non-TW keys are skipped.
                    ConfirmChange("TradeAlert_Interval");
                    ConfirmChange("TradeAlert_Frequency");
                    ConfirmChange("TradeAlert_TradesAlert");
                    ConfirmChange("TradeAlert_TradesBlock");
                    ConfirmChange("TradeAlert_OpenLimit");
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ConfirmChange("TradeAlert_OcDelayTime");
                        ConfirmChange("TradeAlert_MaxQty");
                        ConfirmChange("TradeAlert_OCInterval");
                        ConfirmChange("TradeAlert_PlaceCount");
                        ConfirmChange("TradeAlert_CancelCount");
                    }

                }
                else
                {
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                // Items with Action 3 are skipped, as are items for other symbols.
                                if (item != null && item.Action != 3 && item.Symbol == select_symbol)
                                {
                                    Func.SystemLogger(LogStatus.LOG, this, "[LoadSetting] TradeAlertItem Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend);

                                    // An item is matched to a control by UserKey, or, when UserKey
                                    // does not match, by which field is set: Interval > 0; a
                                    // Frequency other than empty or "/"; or Trades > 0 with
                                    // ConditionType 0 (alert) or 1 (block). The first match in
                                    // this chain wins.
                                    if (item.UserKey == "TradeAlert_Interval" || item.Interval > 0)
                                    {
                                        intUpDown_interval.Value = item.Interval;
                                        checkBox_interval.IsChecked = (item.Status == 1) ? true : false;
                                    }
                                    else if (item.UserKey == "TradeAlert_Frequency" || (item.Frequency != null && item.Frequency != "" && item.Frequency != "/"))
                                    {
                                        string[] arrayFrequency = item.Frequency.Split('/');
                                        if (arrayFrequency.Length > 1)
                                        {
                                            int ivalue = 0;
                                            if (int.TryParse(arrayFrequency[0], out ivalue))
                                            {
                                                intUpDown_frequency.Value = ivalue;
                                            }
                                            else
                                            {
                                                intUpDown_frequency.Value = 0;
                                            }
                                            checkBox_frequency.IsChecked = (item.Status == 1) ? true : false;
                                        }
                                    }
                                    else if (item.UserKey == "TradeAlert_TradesAlert" || (item.Trades > 0 && item.ConditionType == 0))
                                    {
                                        intUpDown_trades_alert.Value = item.Trades;
                                        checkBox_trades_alert.IsChecked = (item.Status == 1) ? true : false;
                                    }
                                    else if (item.UserKey == "TradeAlert_TradesBlock" || (item.Trades > 0 && item.ConditionType == 1))
                                    {
                                        intUpDown_trades_block.Value = item.Trades;
                                        checkBox_trades_block.IsChecked = (item.Status == 1) ? true : false;
                                    }

                                    // The Extend-based settings are checked outside the chain
                                    // above, so one item can update one of the first four controls
                                    // and these as well. For example, Extend {"MaxQty":20} sets
                                    // the spinner to 20.
                                    if (item.UserKey == "TradeAlert_MaxQty" || item.Extend.Contains("MaxQty"))
                                    {
                                        try
                                        {
                                            if(Common.version_type != Common.VersionType.TW)
                                            {
                                                Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                                if(jobj_extend["MaxQty"] != null)
                                                {
                                                    string value = jobj_extend["MaxQty"].ToString();
                                                    int ivalue = 0;
                                                    if(int.TryParse(value, out ivalue))
                                                    {
                                                        intUpDown_maxQty.Value = ivalue;
                                                        checkBox_maxQty.IsChecked = (item.Status == 1) ? true : false;
                                                    }
                                                }
                                            }
                                        }
                                        catch(Exception ex) { }
                                    }

                                    if (item.UserKey == "TradeAlert_OCInterval" || item.Extend.Contains("OCInterval"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                                if (jobj_extend["OCInterval"] != null)
                                                {
                                                    string value = jobj_extend["OCInterval"].ToString();
                                                    int ivalue = 0;
                                                    if (int.TryParse(value, out ivalue))
                                                    {
                                                        intUpDown_oc_interval.Value = ivalue;
                                                        checkBox_oc_interval.IsChecked = (item.Status == 1) ? true : false;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }

                                    if (item.UserKey == "TradeAlert_PlaceCount" || item.Extend.Contains("PlaceCount"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                                if (jobj_extend["PlaceCount"] != null)
                                                {
                                                    string value = jobj_extend["PlaceCount"].ToString();
                                                    int ivalue = 0;
                                                    if (int.TryParse(value, out ivalue))
                                                    {
                                                        intUpDown_place_count.Value = ivalue;
                                                        checkBox_place_count.IsChecked = (item.Status == 1) ? true : false;
                                                    }
                                                }

                                                // A missing or unparsable PlaceInterval shows 1
                                                // second; otherwise the milliseconds are floored at
                                                // 1000 and divided, so 7000 shows 7.
                                                if (jobj_extend["PlaceInterval"] != null)
                                                {
                                                    string value = jobj_extend["PlaceInterval"].ToString();
                                                    int ivalue = 0;
                                                    if (int.TryParse(value, out ivalue))
                                                    {
                                                        if (ivalue < 1000)
                                                            ivalue = 1000;

                                                        intUpDown_place_interval.Value = ivalue / 1000;
                                                    }
                                                    else
                                                    {
                                                        intUpDown_place_interval.Value = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    intUpDown_place_interval.Value = 1;
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }

                                    if (item.UserKey == "TradeAlert_CancelCount" || item.Extend.Contains("CancelCount"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                                if (jobj_extend["CancelCount"] != null)
                                                {
                                                    string value = jobj_extend["CancelCount"].ToString();
                                                    int ivalue = 0;
                                                    if (int.TryParse(value, out ivalue))
                                                    {
                                                        intUpDown_cancel_count.Value = ivalue;
                                                        checkBox_cancel_count.IsChecked = (item.Status == 1) ? true : false;
                                                    }
                                                }

                                                if (jobj_extend["CancelInterval"] != null)
                                                {
                                                    string value = jobj_extend["CancelInterval"].ToString();
                                                    int ivalue = 0;
                                                    if (int.TryParse(value, out ivalue))
                                                    {
                                                        if (ivalue < 1000)
                                                            ivalue = 1000;

                                                        intUpDown_cancel_interval.Value = ivalue / 1000;
                                                    }
                                                    else
                                                    {
                                                        intUpDown_cancel_interval.Value = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    intUpDown_cancel_interval.Value = 1;
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                            }
                        }
                    }

                    // Order-security items set the open limit or, off TW, the open/close delay.
                    // They are matched by UserKey, otherwise OpenLimit > 0 is checked before
                    // OcDelayTime > 0.
                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[select_broker_acc])
                            {
                                if (item != null && item.Action != 3 && item.Symbol == select_symbol)
                                {
                                    Func.SystemLogger(LogStatus.LOG, this, "[LoadSetting] OrderSecurityItem Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);

                                    if (item.UserKey == "TradeAlert_OpenLimit" || item.OpenLimit > 0)
                                    {
                                        intUpDown_open_limit.Value = item.OpenLimit;
                                        checkBox_open_limit.IsChecked = (item.Status == 1) ? true : false;
                                    }
                                    else if (item.UserKey == "TradeAlert_OcDelayTime" || item.OcDelayTime > 0)
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            intUpDown_oc_delay_time.Value = item.OcDelayTime;
                                            checkBox_oc_delay_time.IsChecked = (item.Status == 1) ? true : false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #region 260畫面載入完，重新加入click事件
                // Re-attaching here pairs with the removal at the start, keeping exactly one
                // subscription per control once loading finishes.
                checkBox_open_limit.Click += new RoutedEventHandler(checkBox_open_limit_Click);
                checkBox_interval.Click += new RoutedEventHandler(checkBox_interval_Click);
                checkBox_frequency.Click += new RoutedEventHandler(checkBox_frequency_Click);
                checkBox_oc_delay_time.Click += new RoutedEventHandler(checkBox_oc_delay_time_Click);
                checkBox_trades_alert.Click += new RoutedEventHandler(checkBox_trades_alert_Click);
                checkBox_trades_block.Click += new RoutedEventHandler(checkBox_trades_block_Click);
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click += new RoutedEventHandler(CheckBox_maxQty_Click);
                    checkBox_oc_interval.Click += new RoutedEventHandler(CheckBox_oc_interval_Click);
                    checkBox_place_count.Click += new RoutedEventHandler(CheckBox_place_count_Click);
                    checkBox_cancel_count.Click += new RoutedEventHandler(CheckBox_cancel_count_Click);
                }
                intUpDown_open_limit.ValueChanged += IntUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged += IntUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged += IntUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged += IntUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged += IntUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged += IntUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                    intUpDown_oc_interval.ValueChanged += IntUpDown_oc_interval_ValueChanged;
                    intUpDown_place_count.ValueChanged += IntUpDown_place_count_ValueChanged;
                    intUpDown_place_interval.ValueChanged += IntUpDown_place_interval_ValueChanged;
                    intUpDown_cancel_count.ValueChanged += IntUpDown_cancel_count_ValueChanged;
                    intUpDown_cancel_interval.ValueChanged += IntUpDown_cancel_interval_ValueChanged;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The "+" entry opens the account picker; any other entry rebuilds the product list for
        /// that account. Setting SelectedIndex inside this handler raises it again, so after the
        /// picker closes, the chosen entry or the first entry goes through the normal path.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null)
                    return;

                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem comboBoxItem = comboBox_account.SelectedItem as ComboBoxItem;
                    if (comboBoxItem != null && comboBoxItem.Tag != null)
                    {
                        select_broker_acc = comboBoxItem.Tag.ToString();
                    }

                    if (select_broker_acc == "+")
                    {
                        SelectTradeAlertAccountWindow SelectTradeAlertAccountWindow = new SelectTradeAlertAccountWindow();
                        Window parentWin = Window.GetWindow(this);
                        if (parentWin != null)
                        {
                            SelectTradeAlertAccountWindow.Owner = parentWin;
                        }
                        SelectTradeAlertAccountWindow.ShowDialog();

                        if (SelectTradeAlertAccountWindow.DialogResult != null)
                        {
                            if (SelectTradeAlertAccountWindow.DialogResult == true)
                            {
                                if (!string.IsNullOrEmpty(SelectTradeAlertAccountWindow.select_broker_acc))
                                {
                                    // An account already in the list is just selected. A new one
                                    // is inserted just before the last item: with items [ALL, A,
                                    // +] (count 3) it goes in at index 2, giving [ALL, A, B, +].
                                    int index = -1;
                                    foreach (Object obj in comboBox_account.Items)
                                    {
                                        ComboBoxItem item = obj as ComboBoxItem;
                                        if (item != null && item.Tag.ToString() == SelectTradeAlertAccountWindow.select_broker_acc)
                                        {
                                            index = comboBox_account.Items.IndexOf(obj);
                                            break;
                                        }
                                    }

                                    if (index < 0)
                                    {
                                        ComboBoxItem comboBoxItem2 = new ComboBoxItem();
                                        comboBoxItem2.Content = SelectTradeAlertAccountWindow.select_account_name;
                                        comboBoxItem2.Tag = SelectTradeAlertAccountWindow.select_broker_acc;
                                        index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(index, comboBoxItem2);
                                        comboBox_account.SelectedIndex = index;
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = index;
                                    }
                                }
                                else
                                {
                                    // Cancelling, or confirming with no account chosen, falls back
                                    // to index 0.
                                    comboBox_account.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // Clearing the selection first makes listBox_product_SelectionChanged
                        // return early while items are removed.
                        listBox_product.SelectedIndex = -1; //先清掉資訊。

                        // Only the built-in entries (ALL, FUTURE, OPTION, STOCK and the empty tag)
                        // stay; symbol entries from the previous account are removed. The items
                        // are copied with ToList because removing from Items while enumerating it
                        // would throw.
                        foreach (ListBoxItem listBoxItem in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            if (listBoxItem.Tag.ToString() != "ALL" &&
                                listBoxItem.Tag.ToString() != "" &&
                                listBoxItem.Tag.ToString() != "FUTURE" &&
                                listBoxItem.Tag.ToString() != "OPTION" &&
                                listBoxItem.Tag.ToString() != "STOCK")
                                listBox_product.Items.Remove(listBoxItem);
                        }

                        // Selecting the first entry triggers a LoadSetting for it. The account's
                        // symbols are then appended, shown by product name when one is known.
                        listBox_product.SelectedIndex = 0; //預設選第一

                        if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            foreach (string sss in TradeAccount.dict_tradeAlertSymbolList[select_broker_acc])
                            {
                                int index = -1;
                                foreach (ListBoxItem listBoxItem in listBox_product.Items)
                                {
                                    if (listBoxItem.Tag.ToString() == sss)
                                    {
                                        index = listBox_product.Items.IndexOf(listBoxItem);
                                        break;
                                    }
                                }

                                if (index < 0)
                                {
                                    ListBoxItem listBoxItem = new ListBoxItem();
                                    listBoxItem.Content = sss;
                                    if (Common.dict_product_name.ContainsKey(sss))
                                    {
                                        string product_name = Common.dict_product_name[sss];
                                        listBoxItem.Content = product_name;
                                    }

                                    listBoxItem.Tag = sss;
                                    listBox_product.Items.Add(listBoxItem);
                                }
                            }
                        }

                        // LoadSetting runs again once the symbols are added, for the entry that is
                        // still selected.
                        LoadSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the account combo box from TradeAccount.list_tradeAlertAccount, keeping the ALL
        /// and "+" entries. It re-selects the previously selected account if it still exists,
        /// otherwise index 0. Each selection raises comboBox_account_SelectionChanged, which
        /// reloads the product list and the settings.
        /// </summary>
        public void Reload()
        {
            try
            {
                string old_broker_acc = "";
                if (comboBox_account.SelectedIndex != -1)
                {
                    old_broker_acc = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                }
                // Deselecting first makes the selection handler return early while items are
                // removed and re-added.
                comboBox_account.SelectedIndex = -1;

                foreach (ComboBoxItem comboBoxItem in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (comboBoxItem.Tag.ToString() != "ALL" && comboBoxItem.Tag.ToString() != "+")
                        comboBox_account.Items.Remove(comboBoxItem);
                }

                foreach (string acc in TradeAccount.list_tradeAlertAccount)
                {
                    if (acc.Trim() != "" && acc.Trim() != "ALL")
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Tag = acc;

                        if (TradeAccount.dict_showName.ContainsKey(acc))
                        {
                            comboBoxItem.Content = TradeAccount.dict_showName[acc];
                        }
                        else
                        {
                            // Accounts without a display name show the text after the first "-"
                            // segment: "B1-12345" splits to "B1", and Replace("B1-", "") leaves
                            // "12345". Replace removes every occurrence of that prefix, not just
                            // the first.
                            string[] stringSeparators = new string[] { "-" };
                            string[] stringArray = acc.Split(stringSeparators, StringSplitOptions.None);
                            if (stringArray.Length > 0)
                            {
                                string showName = acc.Replace(stringArray[0] + "-", "");
                                comboBoxItem.Content = showName;
                            }
                            else
                            {
                                comboBoxItem.Content = acc;
                            }
                        }

                        // Each account is inserted before the last item, so that item stays at the
                        // end and the accounts keep their list order.
                        comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, comboBoxItem);
                    }
                }

                foreach (ComboBoxItem comboBoxItem in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (comboBoxItem.Tag.ToString() == old_broker_acc)
                    {
                        comboBox_account.SelectedItem = comboBoxItem;
                        return;
                    }
                }
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Spinner changes call ConfirmChange with the value key. These handlers are detached while
        /// LoadSetting fills the controls, so only user edits arrive here.
        /// </summary>
        private void IntUpDown_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Interval");
        }

        private void IntUpDown_frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Frequency");
        }

        private void IntUpDown_trades_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_TradesAlert");
        }

        private void IntUpDown_trades_block_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_TradesBlock");
        }

        private void IntUpDown_open_limit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_OpenLimit");
        }

        private void IntUpDown_oc_delay_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime");
            }
        }

        private void IntUpDown_maxQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_MaxQty");
            }
        }

        private void IntUpDown_oc_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval");
            }
        }

        private void IntUpDown_place_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        /// <summary>
        /// The place interval has no key of its own; it is stored and sent with
        /// TradeAlert_PlaceCount, so a change here re-sends the count together with the new
        /// interval.
        /// </summary>
        private void IntUpDown_place_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        private void IntUpDown_cancel_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// The cancel interval is likewise sent and stored with TradeAlert_CancelCount.
        /// </summary>
        private void IntUpDown_cancel_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// Reuses the product selection window through its static self when one exists, otherwise
        /// creates one with argument 1. On both paths m_type is set to 0 before the window is shown
        /// modally over this control's window.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow RiskSettingProductSelectWindow = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    RiskSettingProductSelectWindow = new RiskSettingProductSelectWindow(1);
                }
                else
                {
                    RiskSettingProductSelectWindow = RiskSettingProductSelectWindow.self;
                }
                RiskSettingProductSelectWindow.m_type = 0; 

                Window parentWin = Window.GetWindow(this);
                RiskSettingProductSelectWindow.parent_win = parentWin;
                RiskSettingProductSelectWindow.Owner = parentWin;
                RiskSettingProductSelectWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the selected symbol from the list, from TCore, from the caches and from the
        /// saved config. Category entries (ALL, FUTURE, OPTION, STOCK) and an empty selection
        /// cannot be removed. The entry above the removed one is selected next: removing index 5
        /// selects 4, and removing index 0 gives -1, so index 0 is selected.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (select_symbol == "" || select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK")
                    return;

                int select_index = 0;
                foreach (ListBoxItem listBoxItem in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (listBoxItem.Tag.ToString() == select_symbol)
                    {
                        select_index = (listBox_product.Items.IndexOf(listBoxItem) - 1);
                        listBox_product.Items.Remove(listBoxItem);
                    }
                }

                // Removing the selected item clears the selection and the handler returns early on
                // null, so select_symbol still names the removed symbol here.
                DeleteSymbol(select_broker_acc, select_symbol);

                if (select_index >= 0)
                    listBox_product.SelectedIndex = select_index;
                else
                    listBox_product.SelectedIndex = 0; //預設選第一
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes one account/symbol pair everywhere. TCore items are deleted and collected first,
        /// then removed from the cache, because removing from a List while foreach walks it throws.
        /// The symbol list entry and the product's JSON go next, and a user-config write is queued.
        /// </summary>
        private void DeleteSymbol(string broker_acc, string symbol)
        {
            try
            {
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAccountAPILib.TradeAlertItem> deleteitems = new List<TCTradeAccountAPILib.TradeAlertItem>();

                    foreach (TCTradeAccountAPILib.TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                            deleteitems.Add(item);
                        }
                    }

                    foreach (TCTradeAccountAPILib.TradeAlertItem item in deleteitems)
                    {
                        TradeAccount.dict_tradeAlertItem[broker_acc].Remove(item);
                    }
                }

                if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAdvAPILib.OrderSecurityItem> deleteitems = new List<TCTradeAdvAPILib.OrderSecurityItem>();

                    foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteOrderSecurity(item);
                            deleteitems.Add(item);
                        }
                    }

                    foreach (TCTradeAdvAPILib.OrderSecurityItem item in deleteitems)
                    {
                        Setting.dict_orderSecurityItem[broker_acc].Remove(item);
                    }
                }

                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc) && TradeAccount.dict_tradeAlertSymbolList[broker_acc].Contains(symbol))
                {
                    TradeAccount.dict_tradeAlertSymbolList[broker_acc].Remove(symbol);
                }

                if (dict_account_setting.ContainsKey(broker_acc) && dict_account_setting[broker_acc].ContainsKey(symbol))
                {
                    dict_account_setting[broker_acc].Remove(symbol);
                }

                //write to apconfig
                AddSetUserConfigQueue();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Handles the three groups registered in the constructor, told apart by Group.
        /// APPM_AddRiskProduct carries "symbol,name": an existing symbol is just selected, and a
        /// new one is appended with the name as its text, so "TC.F.X,Name" gets Tag TC.F.X.
        /// Selecting it raises listBox_product_SelectionChanged, which loads its settings.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddRiskProduct")
                {
                    string[] items = MsgData.ToString().Split(',');
                    int index = -1;
                    foreach (ListBoxItem listBoxItem in listBox_product.Items)
                    {
                        if (listBoxItem.Tag.ToString() == items[0])
                        {
                            index = listBox_product.Items.IndexOf(listBoxItem);
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        listBox_product.SelectedIndex = index;
                    }
                    else
                    {
                        ListBoxItem listBoxItem = new ListBoxItem();
                        listBoxItem.Content = items[1];
                        listBoxItem.Tag = items[0];
                        listBox_product.Items.Add(listBoxItem);
                        listBox_product.SelectedItem = listBoxItem;
                    }
                }
                else if (Group.ToString() == "APPM_RemoveAllAccountItem")
                {
                    // Keeps only the "+", ALL and empty-tag entries, then selects index 0 so the
                    // selection handler reloads ALL.
                    foreach (Object obj in comboBox_account.Items.Cast<object>().ToList())
                    {
                        ComboBoxItem cItem = obj as ComboBoxItem;
                        if (cItem != null)
                        {
                            if (cItem.Tag != null)
                            {
                                string val = cItem.Tag.ToString();
                                if (val != "+" && val != "ALL" && val != "")
                                {
                                    comboBox_account.Items.Remove(obj);
                                }
                            }
                        }
                    }
                    comboBox_account.SelectedIndex = 0; // select ALL
                }
                else if (Group.ToString() == "APPM_RemoveAllSymbolItem")
                {
                    // Keeps only the category entries and the empty tag, then selects the first
                    // entry so its settings load.
                    foreach (ListBoxItem listBoxItem in listBox_product.Items.Cast<ListBoxItem>().ToList())
                    {
                        if (listBoxItem.Tag.ToString() != "ALL" && listBoxItem.Tag.ToString() != "FUTURE" && listBoxItem.Tag.ToString() != "OPTION" && listBoxItem.Tag.ToString() != "STOCK" && listBoxItem.Tag.ToString() != "")
                        {
                            listBox_product.Items.Remove(listBoxItem);
                        }
                    }
                    listBox_product.SelectedIndex = 0; //預設選第一
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On Enter, warns with dialog 76 when the typed open/close interval is below the spinner's
        /// Minimum, putting that minimum in place of [VALUE] in the dialog text. It only warns and
        /// leaves the value to the control; text that is not an integer shows nothing.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int value = 0;
                    if (int.TryParse(intUpDown_oc_interval.Text, out value))
                    {
                        if (value < intUpDown_oc_interval.Minimum)
                        {
                            DialogWindow dialogWin = new DialogWindow(76, true, "", "", true);
                            dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());
                            Window parentWin = Window.GetWindow(this);
                            if (parentWin != null)
                            {
                                dialogWin.Owner = parentWin;
                            }
                            dialogWin.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same Enter check for the order count, this time against the spinner's Maximum and with
        /// dialog 77.
        /// </summary>
        private void IntUpDown_place_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int value = 0;
                    if (int.TryParse(intUpDown_place_count.Text, out value))
                    {
                        if (value > intUpDown_place_count.Maximum)
                        {
                            DialogWindow dialogWin = new DialogWindow(77, true, "", "", true);
                            dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());
                            Window parentWin = Window.GetWindow(this);
                            if (parentWin != null)
                            {
                                dialogWin.Owner = parentWin;
                            }
                            dialogWin.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same Enter check against Maximum for the cancel count, also with dialog 77.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int value = 0;
                    if (int.TryParse(intUpDown_cancel_count.Text, out value))
                    {
                        if (value > intUpDown_cancel_count.Maximum)
                        {
                            DialogWindow dialogWin = new DialogWindow(77, true, "", "", true);
                            dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());
                            Window parentWin = Window.GetWindow(this);
                            if (parentWin != null)
                            {
                                dialogWin.Owner = parentWin;
                            }
                            dialogWin.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same minimum check when focus leaves the field, so a value confirmed by tabbing away is
        /// warned about too.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int value = 0;
                if (int.TryParse(intUpDown_oc_interval.Text, out value))
                {
                    if (value < intUpDown_oc_interval.Minimum)
                    {
                        DialogWindow dialogWin = new DialogWindow(76, true, "", "", true);
                        dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());
                        Window parentWin = Window.GetWindow(this);
                        if (parentWin != null)
                        {
                            dialogWin.Owner = parentWin;
                        }
                        dialogWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focus-loss version of the order count's maximum check.
        /// </summary>
        private void IntUpDown_place_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int value = 0;
                if (int.TryParse(intUpDown_place_count.Text, out value))
                {
                    if (value > intUpDown_place_count.Maximum)
                    {
                        DialogWindow dialogWin = new DialogWindow(77, true, "", "", true);
                        dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());
                        Window parentWin = Window.GetWindow(this);
                        if (parentWin != null)
                        {
                            dialogWin.Owner = parentWin;
                        }
                        dialogWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focus-loss version of the cancel count's maximum check.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int value = 0;
                if (int.TryParse(intUpDown_cancel_count.Text, out value))
                {
                    if (value > intUpDown_cancel_count.Maximum)
                    {
                        DialogWindow dialogWin = new DialogWindow(77, true, "", "", true);
                        dialogWin.text3.Text = dialogWin.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());
                        Window parentWin = Window.GetWindow(this);
                        if (parentWin != null)
                        {
                            dialogWin.Owner = parentWin;
                        }
                        dialogWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverse of SetToTCore: converts the cached TCore items of each account back into product
        /// JSON in dict_account_setting, then queues a user-config write and calls
        /// Common.SaveProductName. Each item overlays its own keys on the product's existing JSON,
        /// so several items for one product build up one object. Accounts come only from
        /// dict_tradeAlertItem.
        /// </summary>
        public void SetTCoreSavedSettingToApConfig()
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG, this, "[SetTCoreSavedSettingToApConfig] start");

                foreach(string account in TradeAccount.dict_tradeAlertItem.Keys.ToList())
                {   
                    if (!dict_account_setting.ContainsKey(account))
                    {
                        Dictionary<string, string> products = new Dictionary<string, string>();
                        dict_account_setting[account] = products;
                    }

                    if(TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                    {
                        foreach(TCTradeAccountAPILib.TradeAlertItem item in TradeAccount.dict_tradeAlertItem[account])
                        {
                            // jobj_setting wraps the product's object under the product key, so
                            // the jobj_setting[product][...] writes edit that one object before it
                            // is serialised back.
                            Newtonsoft.Json.Linq.JObject jobj_setting = new Newtonsoft.Json.Linq.JObject();
                            Dictionary<string, string> products = dict_account_setting[account];
                            string product = item.Symbol;
                            if (products.ContainsKey(product))
                            {
                                Newtonsoft.Json.Linq.JObject old_jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(products[product]) as Newtonsoft.Json.Linq.JObject;
                                jobj_setting[product] = old_jobj_setting;
                            }
                            else
                            {
                                Newtonsoft.Json.Linq.JObject tmp_jobj_setting = new Newtonsoft.Json.Linq.JObject();
                                jobj_setting[product] = tmp_jobj_setting;
                            }

                            //讀取TCORE商品名稱
                            try
                            {
                                // Names come from the cache first, then from
                                // QuasaVan.Util.GetSymbolName for products that do not contain
                                // ".*". A name found that way is cached too, and lookup exceptions
                                // are ignored.
                                if (Common.dict_product_name.ContainsKey(product) && Common.dict_product_name[product] != "")
                                {
                                    jobj_setting[product]["Name"] = Common.dict_product_name[product];
                                }
                                else if(!product.Contains(".*"))
                                {
                                    string Name = QuasaVan.Util.GetSymbolName(product);
                                    if(Name != "")
                                    {
                                        jobj_setting[product]["Name"] = Name;
                                        Common.dict_product_name[product] = Name;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            string key = item.UserKey;
                            switch (key)
                            {
                                //Trading Account Alert Category*****************
                                case "TradeAlert_Interval":
                                    jobj_setting[product]["TradeAlert_Interval"] = item.Interval.ToString();
                                    jobj_setting[product]["TradeAlert_Interval_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_Frequency":
                                    jobj_setting[product]["TradeAlert_Frequency"] = item.Frequency.ToString();
                                    jobj_setting[product]["TradeAlert_Frequency_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_TradesAlert":
                                    jobj_setting[product]["TradeAlert_TradesAlert"] = item.Trades.ToString();
                                    jobj_setting[product]["TradeAlert_TradesAlert_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_TradesBlock":
                                    jobj_setting[product]["TradeAlert_TradesBlock"] = item.Trades.ToString();
                                    jobj_setting[product]["TradeAlert_TradesBlock_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_MaxQty":
                                    {
                                        // The Extend JSON is parsed back, so Extend {"MaxQty":20}
                                        // becomes "TradeAlert_MaxQty":"20".
                                        Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                        jobj_setting[product]["TradeAlert_MaxQty"] = jobj_extend["MaxQty"].ToString();
                                        jobj_setting[product]["TradeAlert_MaxQty_Enable"] = item.Status.ToString();
                                    }
                                    break;
                                case "TradeAlert_OCInterval":
                                    {
                                        Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                        jobj_setting[product]["TradeAlert_OCInterval"] = jobj_extend["OCInterval"].ToString();
                                        jobj_setting[product]["TradeAlert_OCInterval_Enable"] = item.Status.ToString();
                                    }
                                    break;
                                case "TradeAlert_PlaceCount":
                                    {
                                        Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                        jobj_setting[product]["TradeAlert_PlaceCount"] = jobj_extend["PlaceCount"].ToString();
                                        // The interval is copied only when Extend has it;
                                        // otherwise the product keeps any interval it already
                                        // stored.
                                        if (jobj_extend["PlaceInterval"] != null)
                                            jobj_setting[product]["TradeAlert_PlaceInterval"] = jobj_extend["PlaceInterval"].ToString();
                                        jobj_setting[product]["TradeAlert_PlaceCount_Enable"] = item.Status.ToString();
                                    }
                                    break;
                                case "TradeAlert_CancelCount":
                                    {
                                        Newtonsoft.Json.Linq.JObject jobj_extend = Newtonsoft.Json.JsonConvert.DeserializeObject(item.Extend) as Newtonsoft.Json.Linq.JObject;
                                        jobj_setting[product]["TradeAlert_CancelCount"] = jobj_extend["CancelCount"].ToString();
                                        if (jobj_extend["CancelInterval"] != null)
                                            jobj_setting[product]["TradeAlert_CancelInterval"] = jobj_extend["CancelInterval"].ToString();
                                        jobj_setting[product]["TradeAlert_CancelCount_Enable"] = item.Status.ToString();
                                    }
                                    break;
                                default:
                                    // continue skips the write below, so an item with an unknown
                                    // UserKey leaves its product's stored JSON as it was.
                                    continue;
                            }

                            products[product] = jobj_setting[product].ToString(Newtonsoft.Json.Formatting.None, null);
                            dict_account_setting[account] = products;
                        }
                    }

                    if (Setting.dict_orderSecurityItem.ContainsKey(account))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[account])
                        {
                            Newtonsoft.Json.Linq.JObject jobj_setting = new Newtonsoft.Json.Linq.JObject();
                            Dictionary<string, string> products = dict_account_setting[account];
                            string product = item.Symbol;
                            if (products.ContainsKey(product))
                            {
                                Newtonsoft.Json.Linq.JObject old_jobj_setting = Newtonsoft.Json.JsonConvert.DeserializeObject(products[product]) as Newtonsoft.Json.Linq.JObject;
                                jobj_setting[product] = old_jobj_setting;
                            }
                            else
                            {
                                Newtonsoft.Json.Linq.JObject tmp_jobj_setting = new Newtonsoft.Json.Linq.JObject();
                                jobj_setting[product] = tmp_jobj_setting;
                            }
                            
                            //讀取TCORE商品名稱
                            try
                            {
                                if (Common.dict_product_name.ContainsKey(product) && Common.dict_product_name[product] != "")
                                {
                                    jobj_setting[product]["Name"] = Common.dict_product_name[product];
                                }
                                else if (!product.Contains(".*"))
                                {
                                    string Name = QuasaVan.Util.GetSymbolName(product);
                                    if (Name != "")
                                    {
                                        jobj_setting[product]["Name"] = Name;
                                        Common.dict_product_name[product] = Name;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            string key = item.UserKey;
                            switch (key)
                            {
                                //Order Security Category
                                case "TradeAlert_OpenLimit":
                                    jobj_setting[product]["TradeAlert_OpenLimit"] = item.OpenLimit.ToString();
                                    jobj_setting[product]["TradeAlert_OpenLimit_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    // On TW, delay items are skipped entirely.
                                    if (Common.version_type == Common.VersionType.TW)
                                        continue;

                                    jobj_setting[product]["TradeAlert_OcDelayTime"] = item.OcDelayTime.ToString();
                                    jobj_setting[product]["TradeAlert_OcDelayTime_Enable"] = item.Status.ToString();
                                    break;
                                default:
                                    continue;
                            }

                            products[product] = jobj_setting[product].ToString(Newtonsoft.Json.Formatting.None, null);
                            dict_account_setting[account] = products;
                        }
                    }
                }

                // One queued write covers every account converted above.
                AddSetUserConfigQueue();
                Common.SaveProductName("", "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

/*
Trading Account Alert Category
Trading Account Alert ID	  | Description
TradeAlert_Interval	          | 风控时间区间 1～9999"
TradeAlert_Frequency	      | 风控额度 交易量/毫秒
TradeAlert_TradesAlert	      | 风控笔数预警
TradeAlert_TradesBlock	      | 风控笔数阻擋

Order Security Category
Order Security ID		| Description
TradeAlert_OpenLimit	| 多空成交后净开仓控制1～9999
TradeAlert_OcDelayTime	| 平倉延遲時間1～9999
*/
