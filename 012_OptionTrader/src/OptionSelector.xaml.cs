/*
 * Drives the cascading exchange, product and month combo boxes that pick an option series, and
 * turns the chosen series into quote subscriptions and option-chain rows. A quote API connection
 * is opened once, on the first load, and its classification queries fill each combo box in turn.
 * Setting a box's SelectedIndex raises its SelectionChanged handler, which calls GetData to query
 * the next level. Once the month and the CALL class are known, GetSymbolClassification stores the
 * symbol list in m_s, SetUnderlying subscribes the underlying and future on a worker thread, and
 * SetOptionData builds strike, call and put rows in Common and posts them to the UI through the
 * Dispatcher. Selections are saved as app properties so a later run can restore them.
 */
using I4Framework;
using Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using QuasaVan;
using TCQuoteWrapperAPILib;

namespace OptionTrader
{
    /// <summary>
    /// OptionSelector.xaml 的互動邏輯
    /// </summary>
    public partial class OptionSelector : UserControl
    {
        /// <summary>
        /// Set by every constructor, so it refers to the most recently created instance.
        /// </summary>
        public static OptionSelector self = null;
        /// <summary>
        /// Shared by all instances. Only a Loaded event that finds it still null creates the
        /// connection, and the layout options in OptionSelector_Loaded are applied only in that
        /// case.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// QuoteAPI_OnSymbolClassificationsUpdate sets this to false before a full reload. While it
        /// is false, GetSymbolClassification skips the delete-strategy messages. SetOptionData's
        /// worker later restores it to true and sends OptionTrader_ReSendOrder.
        /// </summary>
        public static bool needClearOrderDatas = true;   //true:清空已下單，false:不清空已下單

        /// <summary>
        /// Only QuoteAPI_OnCommandMsg changes this: status code 1 sets it true and code 0 sets it
        /// false. It starts false, so every classification query returns early until the connection
        /// reports code 1.
        /// </summary>
        private bool Beconnect;  //如果有連接進去才執行

        /// <summary>
        /// DefaultKey is a comma-separated list whose parts fill param1 to param5 in GetData, and a
        /// filled part overrides the matching combo box. The Default* values are configured
        /// fallbacks. The Select* values hold the last choice and are written back on each GetData.
        /// </summary>
        private string DefaultKey = "";
        private string DefaultExchange = "";
        private string DefaultProduct = "";
        private string DefaultMonth = "";
        private string SelectExchange = "";
        private string SelectProduct = "";
        private string SelectMonth = "";

        /// <summary>
        /// The month handler sets this to true. GetSymbolClassification expands the class list into
        /// one query per class only while it is true.
        /// </summary>
        private bool Isfirst = true;

        /// <summary>
        /// Remembers the last product chosen for each exchange tag, and the last month for each
        /// product tag. These are used when no saved selection matches, and are persisted as
        /// 'key:value' pairs joined by commas.
        /// </summary>
        private Dictionary<string, string> dict_exchange = new Dictionary<string, string>();
        private Dictionary<string, string> dict_product = new Dictionary<string, string>();

        /// <summary>
        /// Holds the raw '|'-separated symbol list from the last CALL query; in each entry, the
        /// text before the first comma is a symbol. SetUnderlying and SetOptionData both parse it,
        /// and the update handler compares a fresh query against it.
        /// </summary>
        private string m_s = "";
        /// <summary>
        /// The class name sent with that query. SetOptionData reads expiry dates only when it
        /// equals CALL, compared case-insensitively.
        /// </summary>
        private string m_param5 = "";

        /// <summary>
        /// Number of decimal places in the underlying tick, passed to every PriceData.
        /// SetOptionData resets it on each build and sets it to -1 once a strike without SSE or
        /// SZSE in its symbol is added.
        /// </summary>
        public static int digit_len = 0;
        /// <summary>
        /// True while the update handler's no-change pass runs. GetData then forces reflashtqute to
        /// false, so the combo box cascade refills the boxes without unsubscribing or rebuilding
        /// rows. The month handler clears it after its own GetData call.
        /// </summary>
        private static bool GetDataING = false;

        public OptionSelector()
        {
            InitializeComponent();

            self = this;
            this.Loaded += OptionSelector_Loaded;

            // GetSymbolClassification detaches and reattaches these handlers around every
            // programmatic refill, so these subscriptions are only the starting state.
            combobox_month.SelectionChanged += combobox_month_SelectionChanged;
            combobox_product.SelectionChanged += combobox_product_SelectionChanged;
            combobox_exchange.SelectionChanged += combobox_exchange_SelectionChanged;

            // Each setting reads as an empty string when it is absent.
            this.DefaultKey = I4Framework.Func.GetAppCommonProperty("DefaultKey", "").ToString();
            this.DefaultExchange = I4Framework.Func.GetAppCommonProperty("DefaultExchange", "").ToString();
            this.DefaultProduct = I4Framework.Func.GetAppCommonProperty("DefaultProduct", "").ToString();
            this.DefaultMonth = I4Framework.Func.GetAppCommonProperty("DefaultMonth", "").ToString();

            this.SelectExchange = I4Framework.Func.GetAppCommonProperty("SelectExchange", "").ToString();
            this.SelectProduct = I4Framework.Func.GetAppCommonProperty("SelectProduct", "").ToString();
            this.SelectMonth = I4Framework.Func.GetAppCommonProperty("SelectMonth", "").ToString();

            // A configured default exchange that differs from the saved one replaces all three
            // saved values. For example, saved exchange A with default B gives exchange B plus the
            // default product and month, and the saved product for A is discarded.
            if (this.DefaultExchange != "" && this.SelectExchange != this.DefaultExchange)
            {
                this.SelectExchange = DefaultExchange;
                this.SelectProduct = DefaultProduct;
                this.SelectMonth = DefaultMonth;
            }

            // Runs before any query, so the per-exchange and per-product memory is ready when the
            // combo boxes are first filled.
            LoadSelectExchangeProducMonthtHash();
        }

        /// <summary>加載上次選擇交易所品種月份
        /// 
        /// </summary>
        private void LoadSelectExchangeProducMonthtHash()
        {
            try
            {
                string SelectExchangeProductHash = I4Framework.Func.GetAppCommonProperty("SelectExchangeProductHash", "").ToString();
                string SelectProductMonthHash = I4Framework.Func.GetAppCommonProperty("SelectProductMonthHash", "").ToString();
                // An empty exchange hash returns before the product hash is read, so the product
                // memory is not loaded either in that case.
                if (SelectExchangeProductHash == "") return;
                string[] datas1 = SelectExchangeProductHash.Split(',');
                foreach (string data1 in datas1)
                {
                    string[] parts = data1.Split(':');
                    // Only the first two ':' parts are used, and a duplicate key keeps the last
                    // value. An entry without ':' throws here, and the catch leaves the remaining
                    // entries unloaded.
                    dict_exchange[parts[0]] = parts[1];
                }
                if (SelectProductMonthHash == "") return;
                string[] datas2 = SelectProductMonthHash.Split(',');
                foreach (string data2 in datas2)
                {
                    string[] parts = data2.Split(':');
                    dict_product[parts[0]] = parts[1];
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //伺服器與本機端時間差
        private void OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                // Receives the client/server clock difference in seconds. It is stored for
                // SetOptionData's expiry thread, which shifts DateTime.Now by the same number of
                // seconds.
                Common.diff_servertime = TimeDiff;
                Trace.WriteLine("[memberAPI_OnServerTimeDiff] " + TimeDiff);

                //得出client端與server端的時間，TimeDiff表示時間差，+表示client比server快，-表示server比較快
                DateTime today;
                DateTime d1 = DateTime.Now;
                // The local clock is shifted by TimeDiff seconds and cut to its date. For example,
                // 23:59:30 with TimeDiff 60 becomes 00:00:30, so today becomes the next date.
                DateTime updateTime = d1.AddSeconds(TimeDiff);
                today = Convert.ToDateTime(updateTime.ToString("yyyy/MM/dd"));
                Func.SystemLogger(Define.LogStatus.TRACE, this, "TimeDiff= " + TimeDiff +
                    "[today]=" + today.ToString("yyyy/MM/dd"));

                // Day counts are recomputed only when this date differs from the stored one, so
                // repeated callbacks within one day only record the difference.
                if (Common.server_date != today.ToString("yyyy/MM/dd"))
                {
                    Common.server_date = today.ToString("yyyy/MM/dd");

                    if (string.IsNullOrWhiteSpace(Common.target.EndDate_Underlying) == false)
                    {
                        // End dates are stored as yy/MM/dd, and prefixing '20' gives
                        // Convert.ToDateTime a four-digit year. Days counts whole days from today:
                        // an end date two days ahead gives 2, and a past date gives a negative
                        // number.
                        DateTime date = Convert.ToDateTime("20" + Common.target.EndDate_Underlying);
                        Common.target.LeftDay_Underlying = date.Subtract(today).Days.ToString();
                    }
                    if (string.IsNullOrWhiteSpace(Common.target.EndDate) == false)
                    {
                        DateTime date = Convert.ToDateTime("20" + Common.target.EndDate);
                        Common.target.LeftDay = date.Subtract(today).Days.ToString();

                        if (Common.target_symbol_underlying.StartsWith("TC.S.") ||
                            Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.target.LeftDay = date.Subtract(today).Days.ToString();
                        }
                    }
                    if (string.IsNullOrWhiteSpace(Common.end_date_future) == false)
                    {
                        DateTime date = Convert.ToDateTime("20" + Common.end_date_future);
                        // The comparison uses left_day_future from the previous call, before it is
                        // recomputed below. As a result, left_day lags one step behind, and the
                        // change message goes out only when the two differ.
                        if (Common.left_day != Common.left_day_future)
                        {
                            Common.left_day = Common.left_day_future;
                            Func.SendMessage(this, Define.MessageType.NotifyMessage, Common.end_date_future, "OptionTrader_ChangeEndDate");
                        }
                        Common.left_day_future = date.Subtract(today).Days;

                        // This runs after the EndDate block. So for TC.S. and TC.F.TWF.
                        // underlyings, LeftDay ends up counted to end_date_future rather than to
                        // EndDate.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") ||
                            Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.target.LeftDay =
                                date.Subtract(today).Days.ToString();
                        }
                    }
                    if (string.IsNullOrWhiteSpace(Common.end_date_option) == false)
                    {
                        // Unlike the future block, this sends the header end-date message on every
                        // date change while end_date_option is set.
                        DateTime date = Convert.ToDateTime("20" + Common.end_date_option);
                        Common.left_day_option = date.Subtract(today).Days;
                        Func.SendMessage(this, Define.MessageType.NotifyMessage, Common.end_date_option, "OptionTrader_ChangeHeaderEndDate");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first instance to load connects. Later instances skip both the
                // connection and the layout options inside this block.
                if (QuoteAPI == null)
                {
                    // The API is constructed and Connect is called on a separate thread, which
                    // keeps the UI thread free while connecting.
                    Thread thConnect = new Thread(() =>
                    {
                        TCQuoteAPIEx api = new TCQuoteAPIEx();
                        api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                        api.OnServerTimeDiff += OnServerTimeDiff;
                        api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                        // QuoteAPI is published before Connect, so other code sees a non-null
                        // value at once. Classification queries are still gated by Beconnect,
                        // which becomes true only when the status callback reports code 1.
                        QuoteAPI = api;
                        api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
                    });
                    thConnect.Start();

                    // A ShowExchange value of '1' shows the exchange box; any other value keeps
                    // its XAML visibility.
                    if (Func.GetAppCommonProperty("ShowExchange", "0").ToString() == "1")
                    {
                        this.combobox_exchange.Visibility = Visibility.Visible;
                    }
                    // A ProductMonthOrder value of 'v' stacks product above month with matching
                    // widths. The default 'h' keeps the XAML layout.
                    if (Func.GetAppCommonProperty("ProductMonthOrder", "h").ToString() == "v")
                    {
                        this.stackPanel.Orientation = Orientation.Vertical;
                        this.combobox_product.Margin = new Thickness(0, 0, 0, 1);
                        this.combobox_month.Margin = new Thickness(0, 1, 0, 0);
                        this.combobox_product.Height = 21;
                        this.combobox_month.Height = 20;
                        this.combobox_month.MinWidth = this.combobox_product.MinWidth;
                        this.combobox_product.FontSize = 13;
                        this.combobox_month.FontSize = 13;
                    }
                }
                // Tag '0' applies compact margins and minimum widths of 100 on every load,
                // independent of the connection branch above.
                if (Tag != null && Tag.ToString() == "0")
                {
                    this.combobox_exchange.Margin = new Thickness(0, 0, 2, 0);
                    this.combobox_product.Margin = new Thickness(0, 0, 2, 0);
                    this.combobox_month.Margin = new Thickness(0, 0, 2, 0);
                    this.combobox_exchange.MinWidth = 100;
                    this.combobox_product.MinWidth = 100;
                    this.combobox_month.MinWidth = 100;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 訊息提示事件
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only type 2 status messages are handled. Code 0 marks a disconnection and code 1
                // a connection; any other code leaves Beconnect unchanged.
                if (MsgType == 2)    //  ZCommAPI狀態訊息
                {
                    if (MsgCode == 0) //遠端斷線   
                    {
                        this.Beconnect = false;
                    }
                    else if (MsgCode == 1)
                        this.Beconnect = true;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The product handler is detached before clearing, so the clear does not start a
                // product query. GetSymbolClassification reattaches it after refilling the list.
                combobox_product.SelectionChanged -= combobox_product_SelectionChanged;
                combobox_product.Items.Clear();
                ComboBoxItem cbitem = combobox_exchange.SelectedItem as ComboBoxItem;
                // Tags containing SSE or SZSE select strategy type '1' and set Common.IsSSE; every
                // other exchange uses '0'.
                string strateg_type = "0";
                if (cbitem.Tag.ToString().Contains("SSE") || cbitem.Tag.ToString().Contains("SZSE"))
                {
                    strateg_type = "1";
                    Common.IsSSE = true;
                }
                else
                {
                    Common.IsSSE = false;
                }
                Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTrader_ChangeTargetQuoteTitleString");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTrader_TargetQuteChangeExange");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTrader_OrderChangeExchage");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTrader_ChangeExchange");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTraderGreeks_ChangeExchange");
                // The strategy message is sent only when Common.is_ETF_Ver is false.
                if (Common.is_ETF_Ver == false)
                {
                    Func.SendMessage(this, Define.MessageType.NotifyMessage, strateg_type, "OptionTrader_ChangeExchangeStrategy");
                }
                // If months were already listed, a loaded series is being replaced. The saved
                // product and month are then dropped, and the new lists are restored from
                // dict_exchange and dict_product instead. On the first fill the month list is
                // empty, so the saved values are kept.
                if (combobox_month.Items.Count > 0)
                {
                    SelectProduct = "";
                    SelectMonth = "";
                }
                combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                combobox_month.Items.Clear();
                // With the product and month boxes now empty, GetData leaves param3 blank unless
                // DefaultKey sets it. The query therefore lists the products for the new exchange.
                GetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // As in the exchange handler, a previously filled month list means a switch, so
                // the saved product and month give way to the remembered per-product month.
                if (combobox_month.Items.Count > 0)
                {
                    SelectProduct = "";
                    SelectMonth = "";
                }
                // Clearing the months leaves param4 blank, so GetData queries the month list for
                // the newly selected product.
                combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                combobox_month.Items.Clear();
                GetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void combobox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + "............................combobox_month_SelectionChanged");
                // Setting Isfirst to true lets GetSymbolClassification expand the class list for
                // this month into per-class queries.
                Isfirst = true;
                GetData();
                // Clears the flag set by the update handler's no-change pass. The month handler is
                // the last step of that cascade, so later selections refresh quotes again.
                GetDataING = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the five query parameters from DefaultKey and the combo boxes, records the
        /// choice, and hands them to GetSymbolClassification. When reflashtqute is true, it first
        /// tears down the current quote subscriptions and shared data.
        /// </summary>
        public void GetData(bool reflashtqute = true)
        {
            // While GetDataING is set, the caller's request is overridden, so no subscription is
            // dropped during the update handler's cascade.
            if (GetDataING) reflashtqute = false;
            try
            {
                //因為本來型態是兩個ComboBox 他會有反應 也會重送行情
                //只要一個ComboBox 就是等第三個ComboBox SelctionChange 才送
                //但這種寫法 就會改第一個時送兩次
                //也因為有特別的需求 所以按選第三個時才會送行情
                //也因為選一兩個時 會有兩個ComboBox Reset 所以要停掉他們的交換事件
                //停掉就是為什麼要用combobox_product.SelectionChanged -= combobox_product_SelectionChanged; 到需要時再用 SelectionChanged += combobox_product_SelectionChanged;
                List<string> list_unsub = Common.list_sub_symbols.ToList();
                // The hot contract is unsubscribed only for futures underlyings ("TC.F.").
                // The header is TargetQuote2; the first branch (once its older sibling TargetQuote's) is taken.
                if (reflashtqute)
                {
                    if (TargetQuote2.self != null)
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            TargetQuote2.self.UnSubHot();
                        }
                        TargetQuote2.self.UnSubFuture();
                        TargetQuote2.self.UnSubUnderlying();

                        // The lookup names are blanked, so the header shows nothing until
                        // SetUnderlying subscribes the new series.
                        Common.target.LookUpName = "";
                        Common.target.LookUpName_Future = "";
                        Common.target.LookUpName_Underlying = "";
                        Common.target.BidAskVisibility_Underlying = Visibility.Collapsed;
                    }
                    else if (TargetQuote2.self != null)
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            TargetQuote2.self.UnSubHot();
                        }
                        TargetQuote2.self.UnSubFuture();
                        TargetQuote2.self.UnSubUnderlying();

                        Common.target.LookUpName = "";
                        Common.target.LookUpName_Future = "";
                        Common.target.LookUpName_Underlying = "";
                        Common.target.BidAskVisibility_Underlying = Visibility.Collapsed;
                    }
                }
                if (reflashtqute)
                {
                    // The unsubscribe runs on its own thread over list_unsub. That copy was taken
                    // before list_sub_symbols is cleared below, so the clearing does not touch the
                    // symbols being released.
                    Thread thUnSubOptions = new Thread(() =>
                    {
                        try
                        {
                            if (TQuote.self != null)
                                TQuote.self.UnSubQuote(list_unsub);

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    thUnSubOptions.Start();
                }
                if (reflashtqute)
                {
                    // Cleared on the calling thread right after the unsubscribe thread starts.
                    // SetOptionData refills the list for the new series.
                    Common.list_sub_symbols.Clear();
                    Common.ClearData();
                }
                //下面是取值 分成 edfault
                string[] defaultKey = DefaultKey.Split(',');
                string param1 = "";
                string param2 = "";
                string param3 = "";
                string param4 = "";
                string param5 = "";
                if (defaultKey.Length > 0) param1 = defaultKey[0];
                if (defaultKey.Length > 1) param2 = defaultKey[1];
                if (defaultKey.Length > 2) param3 = defaultKey[2];
                if (defaultKey.Length > 3) param4 = defaultKey[3];
                if (defaultKey.Length > 4) param5 = defaultKey[4];
                //沒有預設
                if (param2 == "" && combobox_exchange.SelectedIndex >= 0)
                {
                    param2 = (combobox_exchange.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectExchange = param2;
                    Func.SetAppCommonProperty("SelectExchange", param2);
                }
                if (param3 == "" && combobox_product.SelectedIndex >= 0)
                {
                    param3 = (combobox_product.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectProduct = param3;
                    Func.SetAppCommonProperty("SelectProduct", param3);
                    // Remembers this product as the last one for the exchange, so returning to
                    // that exchange can reselect it.
                    dict_exchange[param2] = param3;
                }
                if (param4 == "" && combobox_month.SelectedIndex >= 0)
                {
                    param4 = (combobox_month.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectMonth = param4;
                    Func.SetAppCommonProperty("SelectMonth", param4);
                    // Remembers this month as the last one for the product, so reselecting the
                    // product can restore it.
                    dict_product[param3] = param4;
                }
                // The selection is persisted on every call, including calls that only list one
                // level.
                SaveSelectExchangeProductMonthHash();
                GetSymbolClassification(param1, param2, param3, param4, param5, reflashtqute);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>保存上次選擇交易所品種月份
        /// 
        /// </summary>
        private void SaveSelectExchangeProductMonthHash()
        {
            try
            {
                // Writes both dictionaries in the 'key:value,key:value' form that
                // LoadSelectExchangeProducMonthtHash reads back.
                string datas1 = "";
                foreach (string key in dict_exchange.Keys)
                {
                    if (datas1.Length > 0) datas1 += ",";
                    datas1 += key + ":" + dict_exchange[key];
                }
                Func.SetAppCommonProperty("SelectExchangeProductHash", datas1);
                string datas2 = "";
                foreach (string key in dict_product.Keys)
                {
                    if (datas2.Length > 0) datas2 += ",";
                    datas2 += key + ":" + dict_product[key];
                }
                Func.SetAppCommonProperty("SelectProductMonthHash", datas2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>把標的對應到資料中 更新某些行情值
        /// 
        /// 先把所有option訂閱 完成後再訂閱標的
        /// </summary>
        private void SetUnderlying()
        {
            try
            {
                // m_s is split on the calling thread, so a later CALL query that replaces m_s does
                // not change the list this worker walks.
                string[] ss = m_s.Split('|');
                Thread thTQuote2 = new Thread(() =>
                {
                    try
                    {
                        for (int i = 0; i < ss.Length; i++)
                        {
                            string s = ss[i].Split(',')[0];
                            // The first entry alone sets the market rate: a symbol containing
                            // '.TXO.' selects market_rate2, and any other symbol selects
                            // market_rate1.
                            if (i == 0)
                            {
                                if (s.Contains(".TXO."))
                                {
                                    Common.market_rate = Common.market_rate2;
                                }
                                else
                                {
                                    Common.market_rate = Common.market_rate1;
                                }
                                // A PLCommon.b property of 'r' or 'R' takes the market rate just
                                // chosen. Any other value is parsed as a number and falls back to
                                // 0 when parsing fails; for example, '0.015' gives 0.015.
                                string b = Func.GetAppCommonProperty("PLCommon.b", "0").ToString();
                                if (b.ToLower() == "r")
                                {
                                    PLCommon.b = Common.market_rate;
                                }
                                else
                                {
                                    double b1 = 0;
                                    double.TryParse(b, out b1);
                                    PLCommon.b = b1;
                                }
                            }
                            // Entries are examined only while Common.Underlying is empty. Once an
                            // entry yields an underlying, the remaining entries do nothing.
                            if (Common.Underlying == "")
                            {
                                string tempUnderlying = Util.GetUnderlying(s);
                                // An empty result leaves Underlying blank, and the next entry is
                                // tried.
                                if (tempUnderlying != "" && Common.Underlying != tempUnderlying)
                                {
                                    Common.Underlying = tempUnderlying;
                                    Common.target.Symbol_Underlying = Common.Underlying;

                                    // The option rows are built here right after subscribing to the
                                    // underlying (the first branch, once the older TargetQuote's, is
                                    // taken).
                                    if (TargetQuote2.self != null)
                                    {
                                        // The underlying is subscribed before SetOptionData starts
                                        // its own thread. SetOptionData is reached only when
                                        // TargetQuote2.self exists, so the option rows are built
                                        // once for each new underlying.
                                        TargetQuote2.self.needSetTQuoteData = true;
                                        TargetQuote2.self.SubUnderlying(Common.Underlying);
                                        SetOptionData();
                                        // IsSSE and IsCFFEX are reset from the entry that produced
                                        // the underlying. This overrides the IsSSE value set from
                                        // the exchange tag in the exchange handler.
                                        if (s.Contains(".SSE.") || s.Contains(".SZSE."))
                                            Common.IsSSE = true;
                                        else
                                            Common.IsSSE = false;
                                        if (s.Contains(".CFFEX."))
                                        {
                                            Common.IsCFFEX = true;
                                        }
                                        else
                                        {
                                            Common.IsCFFEX = false;
                                        }
                                        Func.SendMessage(this, Define.MessageType.NotifyMessage, null, "OptionTrader_ChangeTargetQuoteTitleString");
                                    }
                                    else if (TargetQuote2.self != null)
                                    {
                                        TargetQuote2.self.needSetTQuoteData = true;
                                        TargetQuote2.self.SubUnderlying(Common.Underlying);
                                        TargetQuote2.self.StartSetOptionTimer();
                                    }
                                }
                                // In the same pass, the future comes from the first entry examined
                                // while Future is blank. That can be an entry whose underlying
                                // lookup came back empty.
                                if (Common.Future == "")
                                {
                                    Common.Future = Util.GetUnderlying_F(s);
                                    Common.target.Symbol = Common.Future;

                                    if (TargetQuote2.self != null)
                                    {
                                        TargetQuote2.self.SubFuture(Common.Future);
                                        // The hot contract is subscribed only when the underlying
                                        // symbol starts with TC.F.
                                        if (Common.Underlying.StartsWith("TC.F."))
                                            TargetQuote2.self.SubHot(Common.Future);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                thTQuote2.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the strike, call and put rows from m_s on a worker thread and subscribes every
        /// option leg. Changes to the UI-bound collections go through the Dispatcher, while the
        /// Common dictionaries and lists are written on the worker.
        /// </summary>
        public void SetOptionData()
        {
            Thread thSetOption = new Thread(() =>
            {
                // These clears are queued at Normal priority before any add below. BeginInvoke
                // calls at the same priority run in order, so the UI collections are emptied
                // before the new rows arrive.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    Common.priceDatas.Clear();
                    Common.optionDatasCall.Clear();
                    Common.optionDatasPut.Clear();
                }));

                try
                {
                    string[] ss = m_s.Split('|');
                    Dictionary<decimal, PriceData> pricetemp = new Dictionary<decimal, PriceData>();
                    Dictionary<decimal, OptionData> calloptiontemp = new Dictionary<decimal, OptionData>();
                    Dictionary<decimal, OptionData> putoptiontemp = new Dictionary<decimal, OptionData>();

                    Common.SetPRIADJ.Clear();

                    // The tick size is read from instrument info only when it is not yet known.
                    // TryParse leaves 0 on failure.
                    if (Common.target_tick_underlying <= 0)
                        decimal.TryParse(Util.GetInstrumentInfo(Common.Underlying).TickSize, out Common.target_tick_underlying);

                    // Counts the digits after the point in the tick's string form: a tick of 0.05
                    // gives 2, and a tick of 1 gives 0. A decimal keeps its scale, so a tick
                    // parsed from '0.050' gives 3.
                    digit_len = 0;
                    string ss1 = Common.target_tick_underlying.ToString();
                    if (ss1.IndexOf('.') > 0)
                    {
                        ss1 = ss1.Substring(ss1.IndexOf('.') + 1);
                        digit_len = ss1.Length;
                    }
                    // Kept for rescaling adjusted strikes, since digit_len may be set to -1 below.
                    int tick_digits = digit_len;

                    for (int i = 0; i < ss.Length; i++)
                    {
                        try
                        {
                            // Collects each distinct non-empty SetPRIADJ suffix into
                            // Common.SetPRIADJ. A failing entry is logged and skipped.
                            if (ss[i] == "") continue;
                            string s = ss[i].Split(',')[0];
                            string SetPRIADJ = Util.GetInstrumentInfo(s).SetPRIADJ;
                            if (SetPRIADJ != "" && Common.SetPRIADJ.Contains(SetPRIADJ) == false)
                                Common.SetPRIADJ.Add(SetPRIADJ);
                            Trace.WriteLine(s + " SetPRIADJ=" + SetPRIADJ);

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // PointValue1 comes from plain contracts and PointValue2 from contracts with a
                    // SetPRIADJ suffix. Each matching entry overwrites its value until both are
                    // positive, and a failed parse stores 0.
                    decimal PointValue1 = 0, PointValue2 = 0;
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (ss[i] == "") continue;
                        if (PointValue1 > 0 && PointValue2 > 0) break;

                        string s = ss[i].Split(',')[0];
                        string SetPRIADJ = "";
                        SetPRIADJ = Util.GetInstrumentInfo(s).SetPRIADJ;
                        string PointValue = Util.GetInstrumentInfo(s).PointValue;

                        if (SetPRIADJ == "")
                            decimal.TryParse(PointValue, out PointValue1);
                        else
                            decimal.TryParse(PointValue, out PointValue2);
                    }

                    Common.list_price.Clear();
                    Common.strike_strikePrice_map.Clear();
                    for (int i = 0; i < ss.Length; i++)
                    {
                        try
                        {
                            if (ss[i] != "")
                            {
                                string s = ss[i].Split(',')[0];
                                string s2 = ss[i].Split(',')[1];

                                // The strike is the last dot-separated part. With more than seven
                                // parts, parts 6 and 7 are joined, so parts '25' and '5' give
                                // 25.5. A part that is not a number makes decimal.Parse throw, and
                                // the catch below skips the entry.
                                string[] tempsplit = s.Split('.');
                                decimal tempint = decimal.Parse(tempsplit[tempsplit.Length - 1]);
                                if (tempsplit.Length > 7)
                                {
                                    //有小數點
                                    tempint = decimal.Parse(tempsplit[6] + "." + tempsplit[7]);
                                }

                                string SetPRIADJ = "";
                                SetPRIADJ = Util.GetInstrumentInfo(s).SetPRIADJ;

                                // Set when this contract has a SetPRIADJ suffix and the entry
                                // directly before or after it has the same strike. Only adjacent
                                // entries are compared. Plain contracts never get this flag, so
                                // they keep their exact strike as the key.
                                bool bSetend = false;

                                if (i < ss.Length - 1)
                                {
                                    string[] tempsplit2 = ss[i + 1].Split(',')[0].Split('.');
                                    decimal tempint2 = decimal.Parse(tempsplit2[tempsplit2.Length - 1]);
                                    if (tempsplit2.Length > 7)
                                    {
                                        tempint2 = decimal.Parse(tempsplit2[6] + "." + tempsplit2[7]);
                                    }
                                    if (tempint == tempint2)
                                    {
                                        if (SetPRIADJ != "")
                                        {
                                            bSetend = true;
                                        }
                                        else
                                        {
                                            bSetend = false;
                                        }
                                    }
                                }
                                if (i > 0)
                                {
                                    string[] tempsplit2 = ss[i - 1].Split(',')[0].Split('.');
                                    decimal tempint2 = decimal.Parse(tempsplit2[tempsplit2.Length - 1]);
                                    if (tempsplit2.Length > 7)
                                    {
                                        //有小數點
                                        tempint2 = decimal.Parse(tempsplit2[6] + "." + tempsplit2[7]);
                                    }
                                    if (tempint == tempint2)
                                    {
                                        if (SetPRIADJ != "")
                                        {
                                            bSetend = true;
                                        }
                                        else
                                        {
                                            bSetend = false;
                                        }
                                    }
                                }
                                if (bSetend)
                                {
                                    decimal tempint_old = tempint;
                                    if (PointValue1 > 0 && PointValue2 > 0)
                                    {
                                        // Rescales an adjusted strike so it gets its own key next
                                        // to the plain contract that shares the same number. For
                                        // example, with strike 100, PointValue1 = 1000,
                                        // PointValue2 = 1010 and tick_digits = 1: 100 × 1010 / 1000
                                        // = 101.0, rounded to 101.0, then × 1000 / 1010 ≈
                                        // 100.0990. That key sorts just above 100, and the
                                        // original 100 plus the SetPRIADJ suffix is kept in
                                        // strike_strikePrice_map for display.
                                        tempint = Math.Round(tempint * PointValue2 / PointValue1, tick_digits, MidpointRounding.AwayFromZero) * PointValue1 / PointValue2;
                                    }
                                    else
                                    {
                                        // Without both point values, the key is nudged up by one
                                        // twentieth of the underlying tick: a tick of 0.05 adds
                                        // 0.0025. When the tick cannot be parsed, the key is
                                        // nudged by 0.00005 instead.
                                        string ss2 = Util.GetInstrumentInfo(Common.Underlying).TickSize;
                                        decimal basedev = 0;
                                        if (decimal.TryParse(ss2, out basedev))
                                        {
                                            tempint += basedev / 20;
                                        }
                                        else
                                        {
                                            tempint += 0.00005M;
                                        }
                                    }

                                    // The shifted key maps back to the original strike plus its
                                    // suffix, for display.
                                    Common.strike_strikePrice_map[tempint] = tempint_old + SetPRIADJ;
                                }
                                else
                                {
                                    // Unshifted keys map to the strike itself, with the suffix
                                    // appended for adjusted contracts.
                                    if (SetPRIADJ != "")
                                        Common.strike_strikePrice_map[tempint] = tempint + SetPRIADJ;
                                    else
                                        Common.strike_strikePrice_map[tempint] = tempint.ToString();
                                }

                                // Adjusted contracts get rows only when Common.ShowSetPRIADJ is
                                // '1'. Otherwise they still get a strike map entry, but no row and
                                // no subscription.
                                if (Common.ShowSetPRIADJ == "1" || string.IsNullOrEmpty(SetPRIADJ))
                                {
                                    Common.list_price.Add(tempint);
                                    // digit_len is static and is not restored inside the loop.
                                    // After one strike without SSE or SZSE in its symbol, every
                                    // later PriceData in this build also gets -1.
                                    if (s.Contains("SSE") == false && s.Contains("SZSE") == false)
                                    {
                                        digit_len = -1;
                                    }
                                    PriceData priceData = new PriceData(tempint, TQuote.fontsize, digit_len);
                                    pricetemp[tempint] = priceData;

                                    Common.dict_priceDatas[tempint] = priceData;

                                    // Each strike gets both legs from a single entry by swapping
                                    // '.P.' and '.C.' in its symbol, so whichever side appears
                                    // first creates the pair. An existing entry for the key is
                                    // kept.
                                    if (Common.dict_optionDatas_call.ContainsKey(tempint) == false)
                                    {
                                        string call_s = s.Replace(".P.", ".C.");
                                        OptionData od = new OptionData(call_s, tempint);

                                        Common.dict_optionDatas_call[tempint] = od;
                                        Common.dict_symbol_optionDatas[call_s] = od;
                                        calloptiontemp[tempint] = od;
                                    }
                                    if (Common.dict_optionDatas_put.ContainsKey(tempint) == false)
                                    {
                                        string put_s = s.Replace(".C.", ".P.");
                                        OptionData od = new OptionData(put_s, tempint);

                                        Common.dict_optionDatas_put[tempint] = od;
                                        Common.dict_symbol_optionDatas[put_s] = od;
                                        putoptiontemp[tempint] = od;
                                    }

                                    // Both legs are queued for subscription only when
                                    // TQuote.QuoteAPI exists, and a symbol already in the list is
                                    // never added twice.
                                    if (Common.list_sub_symbols.Contains(s) == false)
                                    {
                                        string p_s = s.Replace(".C.", ".P.");
                                        if (Common.list_sub_symbols.Contains(p_s) == false)
                                        {
                                            if (TQuote.QuoteAPI != null) Common.list_sub_symbols.Add(p_s);
                                        }
                                        string c_s = s.Replace(".P.", ".C.");
                                        if (Common.list_sub_symbols.Contains(c_s) == false)
                                        {
                                            if (TQuote.QuoteAPI != null) Common.list_sub_symbols.Add(c_s);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    // Subscribes the whole collected set in one call, when the quote panel is
                    // open. Later refreshes unsubscribe a snapshot of this list.
                    if (TQuote.self != null) TQuote.self.SubQuote(Common.list_sub_symbols.ToList());
                    Common.list_price.Sort();
                    PriceData point = null;
                    // Finds the row to scroll to: the strike equal to target_price_underlying, or
                    // the lower strike of the pair that brackets it. For strikes 100, 105 and 110
                    // with price 107, this picks 105. The last strike is never chosen here, and
                    // isScrollIntoView is set only in the bracketing case.
                    foreach (decimal key in Common.list_price)
                    {
                        int i = Common.list_price.IndexOf(key);
                        if (i < Common.list_price.Count - 1 && point == null)
                        {
                            decimal temp = Common.list_price[i];
                            decimal temp2 = Common.list_price[i + 1];
                            if (temp == Common.target_price_underlying)
                            {
                                point = Common.dict_priceDatas[temp];
                            }
                            else if (temp < Common.target_price_underlying && temp2 > Common.target_price_underlying)
                            {
                                point = Common.dict_priceDatas[temp];
                                Common.isScrollIntoView = true;
                            }
                        }

                        PriceData data = null;
                        if (pricetemp.ContainsKey(key))
                        {
                            data = pricetemp[key];
                            // Rows are posted in sorted strike order, so the UI collections fill
                            // in ascending strike order.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                Common.priceDatas.Add(data);
                            }));
                        }

                        OptionData dataC = null;
                        if (calloptiontemp.TryGetValue(key, out dataC))
                        {
                            if (Common.optionDatasCall.Contains(dataC) == false)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    Common.optionDatasCall.Add(dataC);
                                }));
                            }
                        }
                        OptionData dataP = null;
                        if (putoptiontemp.TryGetValue(key, out dataP))
                        {
                            if (Common.optionDatasPut.Contains(dataP) == false)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    Common.optionDatasPut.Add(dataP);
                                }));
                            }
                        }
                    }
                    // Hides the loading overlay shown by GetSymbolClassification and calls SetATM
                    // on the UI thread, after the row adds already queued.
                    if (TQuote.self != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            TQuote.self.border_loading.Visibility = Visibility.Collapsed;
                            TQuote.self.SetATM();
                        }));
                    }
                    Func.SendMessage(this, Define.MessageType.NotifyMessage, Common.list_price, "OptionTrader_ChangeStrikePrices");
                    Func.SendMessage(this, Define.MessageType.NotifyMessage, null, DispatcherPriority.ContextIdle, "OptionTrader_UpdateWorkBuySellQty");
                    // Expiry dates are filled only for a CALL build. This happens on a further
                    // thread that returns at once if the connection is down.
                    if (m_param5.ToUpper() == "CALL")
                    {
                        List<string> list_symbol = Common.list_sub_symbols.ToList();
                        if (list_symbol.Count > 0)
                        {
                            Thread th = new Thread(() =>
                            {
                                try
                                {
                                    if (!Beconnect) return;

                                    string EndDate = "";
                                    //略過第一個月份資訊 因為TRADABLE會因時區不一致 SERVER記錄的日期有時時差1 所以不準確
                                    string EndDate2 = Util.GetExpirationDate(list_symbol[list_symbol.Count / 2]);
                                    // The expiry string is read as yyyyMMdd. If the middle
                                    // symbol's string is shorter than eight characters, the next
                                    // symbol's string is used instead.
                                    if (EndDate2.Length < 8) EndDate2 = Util.GetExpirationDate(list_symbol[list_symbol.Count / 2 + 1]);
                                    try
                                    {
                                        if (EndDate2.Length >= 8)
                                        {
                                            // Characters 2 to 7 of the yyyyMMdd string give
                                            // yy/MM/dd, the form that the day counts prefix with
                                            // '20'.
                                            EndDate = EndDate2.Substring(2, 2) + "/" + EndDate2.Substring(4, 2) + "/" + EndDate2.Substring(6, 2);
                                            // left_day_option and the header message change only
                                            // when the end date changes. Here, today is the
                                            // server-shifted date, as in OnServerTimeDiff.
                                            if (Common.end_date_option != EndDate)
                                            {
                                                Common.end_date_option = EndDate;
                                                DateTime today;
                                                DateTime dd1 = DateTime.Now;
                                                DateTime udTime = dd1.AddSeconds(Common.diff_servertime);
                                                today = Convert.ToDateTime(udTime.ToString("yyyy/MM/dd"));
                                                DateTime date = Convert.ToDateTime("20" + EndDate);
                                                Common.left_day_option = date.Subtract(today).Days;
                                                Trace.WriteLine(Util.GetInstrumentInfo(list_symbol[list_symbol.Count / 2]).TradableTime);
                                                Func.SendMessage(this, Define.MessageType.NotifyMessage, EndDate, "OptionTrader_ChangeHeaderEndDate");
                                            }
                                        }
                                        else
                                        {
                                            EndDate = EndDate2;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Common.end_date_option = "";
                                        Common.left_day_option = 0;
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "Symbol=" + list_symbol[0] + " EndDate=" + EndDate2);
                                        Func.SendMessage(this, Define.MessageType.NotifyMessage, EndDate, "OptionTrader_ChangeHeaderEndDate");

                                    }

                                    // Each symbol's own expiry is written to its OptionData.
                                    // EndDateString is the day count followed by the localized
                                    // 'Day' text, so an expiry three days ahead shows 3 and then
                                    // that text.
                                    Parallel.ForEach(list_symbol, symbol =>
                                    {
                                        try
                                        {
                                            string EndDate3 = Util.GetExpirationDate(symbol);
                                            string EndDate_day = "";
                                            try
                                            {
                                                if (EndDate3.Length >= 8)
                                                {
                                                    EndDate = EndDate3.Substring(2, 2) + "/" + EndDate3.Substring(4, 2) + "/" + EndDate3.Substring(6, 2);
                                                    DateTime today;
                                                    DateTime TodayShow = DateTime.Now;
                                                    DateTime updateTime = TodayShow.AddSeconds(Common.diff_servertime);
                                                    today = Convert.ToDateTime(updateTime.ToString("yyyy/MM/dd"));
                                                    DateTime date = Convert.ToDateTime("20" + EndDate);
                                                    EndDate_day = date.Subtract(today).Days + Func.GetResource("OptionTrader.k0247", "Day").ToString();

                                                    if (Common.dict_symbol_optionDatas.TryGetValue(symbol, out OptionData od))
                                                    {
                                                        od.EndDate = EndDate;
                                                        od.EndDateString = EndDate_day;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A bad date for any one symbol clears the shared
                                                // option end date and day count.
                                                Common.end_date_option = "";
                                                Common.left_day_option = 0;
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, "Symbol=" + symbol + " EndDate=" + EndDate3);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            th.Start();
                        }
                    }
                    Common.list_price.Sort();
                    if (TQuote.self != null)
                    {
                        // Centers the grid on the strike found above, or on the middle strike when
                        // none matched. An empty strike list makes the index read throw, and the
                        // outer catch then skips every step below.
                        if (point != null)
                        {
                            TQuote.self.dataGrid_Price.ScrollToCenterOfView(point);
                            TQuote.self.dataGrid_Price.ScrollToCenterOfView(point);
                        }
                        else
                        {
                            //避免沒對到物件時 ScrollToCenterOfView() 會當掉
                            decimal key1 = Common.list_price[Common.list_price.Count / 2];
                            point = Common.dict_priceDatas[key1];
                            TQuote.self.dataGrid_Price.ScrollToCenterOfView(point);
                            TQuote.self.dataGrid_Price.ScrollToCenterOfView(point);
                        }
                        if (TQuote.self != null)
                        {
                            if (TargetQuote2.self != null)
                            {
                                // Passes TargetQuote2's high and low to the price grid.
                                TQuote.self.SetHighLowPrice(TargetQuote2.self.m_high, TargetQuote2.self.m_low);
                            }
                            else if (TargetQuote2.self != null)
                            {
                                TQuote.self.SetHighLowPrice(TargetQuote2.self.m_high, TargetQuote2.self.m_low);
                            }
                        }
                    }

                    // Iterates over a copy of the position list. Scenario type 1 turns analysis
                    // off for every position. Otherwise a position is analysed when its symbol is
                    // subscribed, or, with futureMonthShift false, when it is the target
                    // underlying itself, since && binds tighter than ||.
                    foreach (Order.PositionData pd in Order.Common.list_all_position.ToList())
                    {
                        if (Common.scenarioType == 1)
                        {
                            pd.EnableAnalysis = false;
                        }
                        else if (Common.list_sub_symbols.Contains(pd.Symbol) ||
                            Common.futureMonthShift == false && Common.target_symbol_underlying == pd.Symbol)
                        {
                            if (pd.EnableAnalysis == false)
                            {
                                pd.EnableAnalysis = true;
                            }
                        }
                        else
                        {
                            if (pd.EnableAnalysis == true)
                            {
                                pd.EnableAnalysis = false;
                            }
                        }
                    }

                    if (MaximumPainChart.self != null && MaximumPainChart.self.calcPainTimer != null)
                    {
                        // Reschedules the pain calculation timer with a due time of 1000 and a
                        // period of 2000, when the chart exists and has a timer.
                        MaximumPainChart.self.calcPainTimer.Change(1000, 2000);
                    }

                    Func.SendMessage(this, Define.MessageType.NotifyMessage, null, DispatcherPriority.ContextIdle, "OrderManager_UpdatePosition");

                    // A reload started by QuoteAPI_OnSymbolClassificationsUpdate arrives here with
                    // the flag false. The flag is set back to true before the resend message goes
                    // out, so later queries send the delete messages again.
                    if (needClearOrderDatas == false)//有更新行情代表是第一次初始化
                    {
                        needClearOrderDatas = true;
                        Func.SendMessage(this, Define.MessageType.NotifyMessage, "", "OptionTrader_ReSendOrder");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            thSetOption.Start();
        }

        /// <summary>不做任何事 只做主動查詢 下面部份會更新
        /// 
        /// </summary>
        private string OnlyGetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                // Runs the query without touching the combo boxes or the loading overlay; the
                // update handler uses it to compare the current CALL list with m_s. PUT and a
                // disconnected API return null.
                if (param5.ToUpper() == "PUT")
                {
                    return null;
                }

                Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] start");

                if (!Beconnect) return null;

                string s = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                if (param5 == "")
                {
                    Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                        param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s);
                }
                else
                {
                    if (s != "")
                    {
                        String[] v = s.Split('|');
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                            param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " count=" + v.Length);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                           param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s);
                    }
                }

                // Only a CALL query returns its list. An empty class, and any other class, gives
                // null.
                if (param5 != "")
                {
                    if (param5.ToUpper() == "CALL")
                    {
                        return s;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>累加下去 只要填期貨交易所 就會一次把所有股票全部帶內容 造成無法指定、月份或品種
        /// 
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5, bool reflashtquote = true)
        {
            try
            {
                // Answers one level of the series cascade, chosen by the first blank parameter. A
                // blank param2 fills exchanges, a blank param3 products, a blank param4 months,
                // and a blank param5 expands the class list. A CALL class stores m_s and starts
                // SetUnderlying. PUT returns here, so its list is never loaded; SetOptionData
                // builds put rows by swapping the call symbols.
                if (param5.ToUpper() == "PUT")
                {
                    return;
                }

                // The loading overlay is shown before the blocking query. When Beconnect is false
                // the method returns right after this and leaves the overlay visible.
                if (reflashtquote)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (TQuote.self != null)
                            {
                                TQuote.self.border_loading.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.TRACE, this, "TQuote.self is null");
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] start");

                if (!Beconnect) return;

                // The query runs synchronously on the caller's thread; when reached from a combo
                // box handler, that is the UI thread.
                string s = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                // A blank answer sets the overlay text to the localized 'Failed'; otherwise it
                // shows 'Loading...'.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        if (TQuote.self != null)
                        {
                            if (string.IsNullOrWhiteSpace(s))
                            {
                                TQuote.self.border_loading.Visibility = Visibility.Visible;
                                TQuote.self.text_loading.Text = Func.GetResource("OptionTrader.k0251", "Failed").ToString();
                            }
                            else
                            {
                                TQuote.self.text_loading.Text = Func.GetResource("OptionTrader.k0250", "Loading...").ToString();
                            }
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.TRACE, this, "TQuote.self is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                if (param5 == "")
                {
                    Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                        param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s);
                }
                else
                {
                    if (s != "")
                    {
                        string[] v = s.Split('|');
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                            param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " count=" + v.Length);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "[GetSymbolClassification] " +
                            param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s);
                    }
                }

                // When a class is given, only a quote refresh does anything. A CALL answer becomes
                // m_s and starts SetUnderlying. While needClearOrderDatas is true, every non-PUT
                // class also sends the messages that drop strategies and the scenario selection.
                if (param5 != "")
                {
                    if (reflashtquote)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                if (TQuote.self != null)
                                {
                                    if (string.IsNullOrWhiteSpace(s))
                                    {
                                        TQuote.self.border_loading.Visibility = Visibility.Visible;
                                        TQuote.self.text_loading.Text = Func.GetResource("OptionTrader.k0251", "Failed").ToString();
                                    }
                                    else
                                    {
                                        TQuote.self.text_loading.Text = Func.GetResource("OptionTrader.k0250", "Loading...").ToString();
                                    }
                                }
                                else
                                {
                                    Func.SystemLogger(Define.LogStatus.TRACE, this, "TQuote.self is null");
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        if (param5.ToUpper() == "CALL")
                        {
                            m_s = s;
                            Func.SystemLogger(Define.LogStatus.TRACE, this, "m_s= " + m_s);
                            m_param5 = param5;
                            SetUnderlying();
                        }

                        if (needClearOrderDatas)
                        {
                            Func.SendMessage(this, Define.MessageType.NotifyMessage, "", "OptionTrader_DeleteAllStrategy");
                            Func.SendMessage(this, Define.MessageType.NotifyMessage, "", "OptionTrader_DisableSelectScenario");
                        }
                    }
                }
                else
                {
                    // Answers starting with 'TC.O.', and empty answers, skip the combo box filling
                    // entirely.
                    if (s != "" && s.StartsWith("TC.O.") == false)
                    {
                        if (param2 == "")
                        {
                            // The exchange handler is detached while the list is rebuilt and
                            // reattached before SelectedIndex is set. Only that final assignment
                            // raises it, which continues the cascade with the product query.
                            combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                            combobox_exchange.Items.Clear();
                            string[] ss = s.Split('|');
                            int index = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem temp = new ComboBoxItem();
                                // Each entry is 'tag,name': the tag is stored for the next query
                                // and the name is shown. An entry without a comma throws at the
                                // [1] index, and the outer catch logs it.
                                temp.Tag = ss[i].Split(',')[0];
                                temp.Content = ss[i].Split(',')[1];
                                combobox_exchange.Items.Add(temp);
                                if (index < 0 && SelectExchange != "" && temp.Tag.ToString() == SelectExchange)
                                {
                                    index = i;
                                }
                            }

                            // A saved exchange that is not listed falls back to DefaultExchange
                            // and drops the saved product and month. If neither is found, the
                            // first entry is chosen.
                            if (index < 0 && DefaultExchange != "")
                            {
                                SelectExchange = "";
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach (ComboBoxItem itemH in combobox_exchange.Items)
                                {
                                    if (itemH.Tag.ToString() == DefaultExchange)
                                    {
                                        index = combobox_exchange.Items.IndexOf(itemH);
                                        break;
                                    }
                                }
                            }

                            combobox_exchange.SelectionChanged += combobox_exchange_SelectionChanged;
                            if (combobox_exchange.Items.Count > 0)
                            {
                                if (index >= 0)
                                {
                                    combobox_exchange.SelectedIndex = index;
                                }
                                else
                                {
                                    combobox_exchange.SelectedIndex = 0;
                                }
                            }

                        }
                        else if (param3 == "")
                        {
                            combobox_product.Items.Clear();
                            string[] ss = s.Split('|');
                            int index = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem temp = new ComboBoxItem();
                                temp.Tag = ss[i].Split(',')[0];
                                temp.Content = ss[i].Split(',')[1];
                                combobox_product.Items.Add(temp);
                                // Products are matched first against the saved SelectProduct when
                                // it is set, and otherwise against the product remembered in
                                // dict_exchange for the selected exchange. A saved value that is
                                // not listed does not fall through to the remembered one.
                                if (index < 0)
                                {
                                    if (SelectProduct != "")
                                    {
                                        if (temp.Tag.ToString() == SelectProduct)//TC.F.TWF.FTX.F0 =TC.F.TWF.FTX2302.F0
                                        {
                                            index = i;
                                        }
                                    }
                                    else
                                    {
                                        ComboBoxItem cbitem = combobox_exchange.SelectedItem as ComboBoxItem;
                                        if (dict_exchange.ContainsKey(cbitem.Tag.ToString()))
                                        {
                                            string ex = cbitem.Tag.ToString();
                                            if (temp.Tag.ToString() == dict_exchange[ex])
                                            {
                                                index = i;
                                            }
                                        }
                                    }
                                }
                            }
                            // An unmatched product falls back to DefaultProduct and drops the
                            // saved product and month; otherwise the first product is chosen.
                            if (index < 0 && DefaultProduct != "")
                            {
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach (ComboBoxItem itemH in combobox_product.Items)
                                {
                                    if (itemH.Tag.ToString() == DefaultProduct)
                                    {
                                        index = combobox_product.Items.IndexOf(itemH);
                                        break;
                                    }
                                }
                            }

                            // Reattaching before SelectedIndex is set lets the assignment raise
                            // the product handler, which clears the months and queries them for
                            // this product.
                            combobox_product.SelectionChanged += combobox_product_SelectionChanged;
                            if (combobox_product.Items.Count > 0)
                            {
                                if (index >= 0)
                                {
                                    combobox_product.SelectedIndex = index;
                                }
                                else
                                {
                                    combobox_product.SelectedIndex = 0;
                                }
                            }

                        }
                        else if (param4 == "")
                        {
                            combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                            combobox_month.Items.Clear();
                            string[] ss = s.Split('|');
                            int index = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem temp = new ComboBoxItem();
                                temp.Tag = ss[i].Split(',')[0];
                                temp.Content = ss[i].Split(',')[1];
                                combobox_month.Items.Add(temp);
                                if (index < 0)
                                {
                                    // Months are matched first against the saved SelectMonth, and
                                    // otherwise against the month remembered in dict_product for
                                    // the selected product.
                                    if (SelectMonth != "")
                                    {
                                        if (temp.Tag.ToString() == SelectMonth)//TC.F.TWF.FTX.F0 =TC.F.TWF.FTX2302.F0
                                        {
                                            index = i;
                                        }
                                    }
                                    else
                                    {
                                        ComboBoxItem cbitem = combobox_product.SelectedItem as ComboBoxItem;
                                        if (dict_product.ContainsKey(cbitem.Tag.ToString()))
                                        {
                                            string pro = cbitem.Tag.ToString();
                                            if (temp.Tag.ToString() == dict_product[pro])
                                            {
                                                index = i;
                                            }
                                        }
                                    }
                                }
                            }
                            // An unmatched month falls back to DefaultMonth, clearing only the
                            // saved month; otherwise the first month is chosen.
                            if (index < 0 && DefaultMonth != "")
                            {
                                SelectMonth = "";
                                foreach (ComboBoxItem itemH in combobox_month.Items)
                                {
                                    if (itemH.Tag.ToString() == DefaultMonth)
                                    {
                                        index = combobox_month.Items.IndexOf(itemH);
                                        break;
                                    }
                                }
                            }

                            // Setting the month raises the month handler, which sets Isfirst and
                            // calls GetData with all four levels filled, reaching the class
                            // expansion below.
                            combobox_month.SelectionChanged += combobox_month_SelectionChanged;
                            if (combobox_month.Items.Count > 0)
                            {
                                if (index >= 0)
                                {
                                    combobox_month.SelectedIndex = index;
                                }
                                else
                                {
                                    combobox_month.SelectedIndex = 0;
                                }
                            }
                        }
                        else if (param5 == "")
                        {
                            // Each class in the answer gets its own query through recursion. For
                            // example, classes CALL and PUT lead to a CALL query that loads the
                            // series and a PUT query that returns at once.
                            if (Isfirst)
                            {
                                string[] ss = s.Split('|');
                                foreach (string cc in ss)
                                {
                                    string cc1 = cc.Split(',')[0];
                                    GetSymbolClassification(param1, param2, param3, param4, cc1, reflashtquote);
                                }
                            }
                        }
                        else if (param5 != "")
                        {
                            Isfirst = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // Raised by the quote API, so the work is posted to the Dispatcher at Background
            // priority. Nothing happens unless DefaultKey is set.
            Func.SystemLogger(Define.LogStatus.TRACE, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                try
                {
                    if (DefaultKey != "")
                    {
                        needClearOrderDatas = false;
                        // All three boxes are emptied with their handlers detached, so GetData
                        // starts from a blank exchange level and the cascade refills every box in
                        // order.
                        combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                        combobox_exchange.Items.Clear();
                        combobox_product.SelectionChanged -= combobox_product_SelectionChanged;
                        combobox_product.Items.Clear();
                        combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                        combobox_month.Items.Clear();

                        Func.SystemLogger(Define.LogStatus.TRACE, this, "DefaultKey = " + DefaultKey);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "DefaultExchange = " + DefaultExchange);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "DefaultProduct = " + DefaultProduct);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "DefaultMonth = " + DefaultMonth);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "SelectExchange = " + SelectExchange);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "SelectProduct = " + SelectProduct);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, "SelectMonth = " + SelectMonth);

                        // The saved selection is queried for its CALL list. A changed list, or no
                        // target underlying yet, triggers a full reload with the change messages.
                        // An unchanged list runs the cascade with GetDataING set, so quotes and
                        // rows stay as they are.
                        string s = OnlyGetSymbolClassification(DefaultKey, SelectExchange, SelectProduct, SelectMonth, "Call");
                        bool fullReload = false;
                        if (m_s != s || string.IsNullOrWhiteSpace(Common.target_symbol_underlying))
                        {
                            Func.SendMessage(this, Define.MessageType.NotifyMessage, null, DispatcherPriority.ContextIdle, "OptionTrader_SymbolClassificationsUpdate");
                            Func.SendMessage(this, Define.MessageType.NotifyMessage, null, DispatcherPriority.ContextIdle, "OptionTrader_TQuoteClassificationsUpdate");

                            // When GetDataING is already set, this reload runs without a quote
                            // refresh, so the order flag is restored right away below.
                            fullReload = !GetDataING;
                            GetData();
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.TRACE, this, "QuoteAPI_OnSymbolClassificationsUpdate No Change" + s);
                            GetDataING = true;
                            GetData(false);
                        }
                        // A full reload rebuilds the rows on SetOptionData's worker, which resends
                        // the orders and then restores the flag itself.
                        if (!fullReload) needClearOrderDatas = true;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Simulates a status message of type 2 with code 4 on a worker thread. Code 4 matches
            // neither branch, so Beconnect is unchanged.
            Thread th = new Thread(() =>
            {
                QuoteAPI_OnCommandMsg(2, 4, "TOCOM,OSE,");
            });
            th.Start();
        }
    }
}
