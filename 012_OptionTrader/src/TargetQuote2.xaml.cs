using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// TargetQuote2.xaml 的互動邏輯
    /// </summary>
    public partial class TargetQuote2 : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance. Each construction overwrites it, so if
        /// more than one header exists, only the last one can be reached through this field.
        /// </summary>
        public static TargetQuote2 self = null;
        /// <summary>
        /// Static, so it applies to every instance. TargetQuote_Loaded sets it to false when a
        /// loaded instance has Tag "0", and nothing in this class sets it back to true. While it is
        /// false, the bid/ask buttons open no order box.
        /// </summary>
        public static bool showTechChartButton = true;

        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Set by QuoteAPI_OnCommandMsg: true on MsgType 2 with MsgCode 1, false on MsgCode 0.
        /// SubFuture returns before doing anything while it is false. SubUnderlying and SubHot
        /// record the new symbol first and only then return.
        /// </summary>
        private bool tcoreIsConnected = false;
        /// <summary>
        /// Static bookkeeping of the symbols subscribed for price quotes, shared by all instances.
        /// The Sub methods check it before adding so a symbol appears at most once. The UnSub
        /// methods remove the symbol after unsubscribing. The list only mirrors calls already made;
        /// it does not drive the API itself.
        /// </summary>
        private static List<string> list_sub_quote = new List<string>();
        /// <summary>
        /// Static bookkeeping of the symbols subscribed for greeks. It is kept the same way as
        /// list_sub_quote, and SubFuture, SubUnderlying and SubHot consult it to skip a repeated
        /// SubGreeks call.
        /// </summary>
        private static List<string> list_sub_greek = new List<string>();

        /// <summary>
        /// Holds the underlying's last high and low, parsed from the display strings (0 when the
        /// text is "-" or empty). The quote handlers compare new values against these so they call
        /// TQuote.self.SetHighLowPrice only on a change. ClearData_Underlying resets both to 0.
        /// </summary>
        public decimal m_high = 0;
        public decimal m_low = 0;

        /// <summary>
        /// Nothing in this class sets this flag to true. The two quote paths and SetOptionData
        /// clear it, but only once OptionSelector.self exists; until then it stays set.
        /// </summary>
        public bool needSetTQuoteData = false;

        /// <summary>
        /// Static, so one day-trend chart window is shared by all callers of ShowDayTrendChart. A
        /// new window is built only when this is null or the window is no longer loaded, for
        /// example after it has been closed.
        /// </summary>
        public static OptionTrader.Charts.TechChartWindow win_TechChart1 = null;

        /// <summary>
        /// A one-shot timer. StartSetOptionTimer disposes any previous instance before creating a
        /// new one, so at most one SetOptionData call is pending.
        /// </summary>
        private System.Threading.Timer setOptionDataTimer;
        public TargetQuote2()
        {
            InitializeComponent();
            self = this;

            // Setting the data context to the shared Common.target is why the quote handlers write
            // into Common.target properties instead of touching controls: the XAML bindings carry
            // every assignment to the screen.
            this.DataContext = Common.target;
            this.Loaded += new System.Windows.RoutedEventHandler(TargetQuote_Loaded);
            btn_bid_underlying.Click += new System.Windows.RoutedEventHandler(btn_bid_underlying_Click);
            btn_ask_underlying.Click += new System.Windows.RoutedEventHandler(btn_ask_underlying_Click);
            // Seven text blocks of the underlying row share one handler, so a click anywhere on
            // that row broadcasts the underlying symbol to both chart groups.
            text_name_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_tradingprice_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_iv_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_highprice_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_lowprice_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_tradingvolume_underlying.MouseLeftButtonUp +=new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            text_time_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.text_underlying_MouseLeftButtonUp);
            // The two chart images open different charts: the first opens the static day-trend
            // window, and the second opens the general tech window through Common.ShowTechWindow.
            image_techchart2_1.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_1_MouseLeftButtonUp);
            image_techchart2_2.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_2_MouseLeftButtonUp);


            // The right-click menu is attached to the name block only when Common.IsM2 is false,
            // so in the M2 setup the "Flash" item is never offered.
            if (!Common.IsM2)
                text_name_underlying.ContextMenu = CreateContextMenu();
        }

        #region 右鍵目錄
        /// <summary>
        /// 創建右鍵點選項目
        /// </summary>
        /// <returns>目錄對象</returns>
        private ContextMenu CreateContextMenu()
        {
            // The menu is returned even if building the item throws. In that case the catch logs
            // the error and the caller receives an empty menu, not null.
            ContextMenu menuList = new ContextMenu();

            try
            {
                MenuItem item1 = new MenuItem();
                // "Flash" is the fallback header used when the resource key cannot be resolved.
                item1.Header = I4Framework.Func.GetResource("OptionTrader.k0508", "Flash").ToString();
                // item_Click switches on this Tag string, so it must match the case label there
                // exactly or the click does nothing.
                item1.Tag = "Flash";
                item1.FontSize = 14;
                Image img = new Image();
                // The icon file is read from the application dictionary path. If loading throws,
                // control jumps to the catch and item1 is never added to the menu.
                img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + @"Images/A00026.png", ImageFormat.Png, true);
                img.Height = 16;
                img.Width = 16;
                item1.Icon = img;
                item1.Click += new System.Windows.RoutedEventHandler(this.item_Click);

                menuList.Items.Add(item1);                
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }

            return menuList;
        }

        /// <summary>
        /// (右鍵)點選項目的事件
        /// </summary>
        /// <param name="sender">發出者</param>
        /// <param name="e">事件參數</param>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The "as" cast gives null for any other sender, and the null and Tag checks below
                // turn such clicks into no-ops without an exception.
                MenuItem item = sender as MenuItem;
                if (item != null && item.Tag != null)
                {
                    string type = item.Tag.ToString();

                    switch (type)
                    {
                        case "Flash":
                            string symbol = Common.target.Symbol_Underlying;
                            // I4_AddSymbol is sent only for a non-empty underlying, but I4_ExecApp
                            // below is sent in every case. With no underlying set, its argument is
                            // just the prefix followed by "?" and nothing after it.
                            if (symbol != "")
                            {
                                QuasaVan.DataObject param = new QuasaVan.DataObject();
                                param.Symbol = symbol;
                                I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "I4_AddSymbol");
                            }
                            string start = @"A00026?" + symbol;
                            // This message uses Application.Current as sender, not this control,
                            // unlike the I4_AddSymbol message above.
                            I4Framework.Func.SendMessage(Application.Current, Define.MessageType.Quote, start, "I4_ExecApp");
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// Static, so callers can open the day-trend chart without an instance. For the same
        /// reason, errors are logged with a null sender. The window is created once and reused;
        /// each call may retarget it to a new symbol and then brings it to the front.
        /// </summary>
        public static void ShowDayTrendChart(string symbol, string name)
        {
            try
            {
                // IsLoaded turns false once the window has been closed, so a closed window is
                // replaced by a fresh one instead of being shown again.
                if (win_TechChart1 == null || !win_TechChart1.IsLoaded)
                {
                    UserControl tcw;
                    // The chart control type depends on the setup: UserControl5 with argument 0
                    // for M2. Otherwise it is UserControl4, with argument 1 when TCSystemName is
                    // "GALAXY" and 0 in every other case. Each is built with the "ChangeSymbol1"
                    // group string that the symbol message below uses.
                    if (Common.IsM2)
                    {
                        tcw = new TechApp.UserControl5("ChangeSymbol1", 0);
                    }
                    else if (Common.TCSystemName == "GALAXY")
                        tcw = new TechApp.UserControl4("ChangeSymbol1", 1);
                    else
                        tcw = new TechApp.UserControl4("ChangeSymbol1", 0);
                    tcw.Tag = "1";

                    win_TechChart1 = new OptionTrader.Charts.TechChartWindow();
                    win_TechChart1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_TechChart1.ShowInTaskbar = true;
                    win_TechChart1.Icon = Application.Current.MainWindow.Icon;
                    // The separator is appended to the window's existing title. This happens only
                    // when the window is built, so repeated calls do not stack up separators.
                    win_TechChart1.Title += " - ";
                    win_TechChart1.Content = tcw;
                }
                // The symbol change is broadcast only after the content exists, whether it was
                // just built or reused. An empty symbol sends nothing and simply shows the window
                // as it was.
                if (symbol != "")
                {
                    QuasaVan.DataObject param = new QuasaVan.DataObject();
                    param.Symbol = symbol;
                    param.SecurityName = name;
                    I4Framework.Func.SendMessage(null, Define.MessageType.Quote, param, "ChangeSymbol1");
                }

                // Show alone does not restore a minimized window, so the state is reset to Normal
                // before Activate brings it to the foreground.
                win_TechChart1.Show();
                if (win_TechChart1.WindowState == WindowState.Minimized)
                {
                    win_TechChart1.WindowState = WindowState.Normal;
                }
                win_TechChart1.Activate();
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, null, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        void image_techchart2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the underlying symbol together with its looked-up name (Name_Underlying),
                // the same pair that SubUnderlying broadcasts.
                TargetQuote2.ShowDayTrendChart(Common.target_symbol_underlying, Common.target.Name_Underlying);
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        void image_techchart2_2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The tech window is opened with Common.target.Name, but the ChangeSymbol1
                // broadcast after it carries Name_Underlying as the security name for the same
                // underlying symbol.
                Common.ShowTechWindow(Common.target_symbol_underlying, Common.target.Name, true);
                QuasaVan.DataObject param = new QuasaVan.DataObject();
                param.Symbol = Common.target_symbol_underlying;
                param.SecurityName = Common.target.Name_Underlying;
                I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol1");
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void text_underlying_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing is sent while no underlying is set. Otherwise the same parameter goes to
                // both the ChangeSymbol1 and ChangeSymbol2 groups, matching what SubUnderlying
                // broadcasts after a switch.
                if (Common.target_symbol_underlying != "")
                {
                    QuasaVan.DataObject param = new QuasaVan.DataObject();
                    param.Symbol = Common.target_symbol_underlying;
                    param.SecurityName = Common.target.Name_Underlying;
                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol1");
                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol2");
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// side is 1 from the ask button and 2 from the bid button. When the app property
        /// UseLastFiveOrderBox is "1", ShowOrderBox2 is used, otherwise ShowOrderBox. Stock and
        /// TC.F.TWF. underlyings trade themselves, while any other TC.F. underlying is routed to
        /// the hot contract. An underlying with neither prefix opens nothing.
        /// </summary>
        private void ShowOrderBoxWindow(int side)
        {
            try
            {
                if (showTechChartButton)
                {
                    // The property defaults to "0" when it is not set, which selects the
                    // ShowOrderBox branch.
                    if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        // The TC.F.TWF. test must come before the general TC.F. test, because TWF
                        // symbols also start with "TC.F." and would otherwise be routed to the hot
                        // contract.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox2(Common.target_symbol_underlying, side);
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            Common.ShowOrderBox2(Common.target_symbol_hot, side);
                        }
                    }
                    else
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_underlying, side);
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_hot, side);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void btn_ask_underlying_Click(object sender, RoutedEventArgs e)
        {
            ShowOrderBoxWindow(1);
        }

        private void btn_bid_underlying_Click(object sender, RoutedEventArgs e)
        {
            ShowOrderBoxWindow(2);
        }

        /// <summary>
        /// Picks the chart symbol with the same prefix table as the order box, but the stock/TWF
        /// case uses the future contract instead of the underlying. If neither prefix matches, an
        /// empty symbol goes to ShowTechWindow and into the ChangeSymbol1 broadcast.
        /// </summary>
        private void btn_techline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string symbol = "";
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    symbol = Common.target_symbol_future;
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    symbol = Common.target_symbol_hot;
                }

                Common.ShowTechWindow(symbol, Common.target.Name, true);
                QuasaVan.DataObject param = new QuasaVan.DataObject();
                param.Symbol = symbol;
                param.SecurityName = Common.target.Name;
                I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol1");
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void TargetQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // QuoteAPI is assigned only inside the worker thread, so this check keeps a Loaded
                // event that fires after the API exists from starting a second connection.
                if (this.QuoteAPI == null)
                {
                    // Connecting runs on a separate thread so the Connect call never blocks the UI
                    // thread that raises Loaded.
                    Thread tthread = new Thread(new ThreadStart(this.ConnectQuoteAPI));
                    tthread.Start();
                }
                // A Tag of "0" set on this control in XAML hides the order-box behaviour. Because
                // showTechChartButton is static, it then applies to every header instance.
                if (this.Tag != null && this.Tag.ToString() == "0")
                {
                    showTechChartButton = false;
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
        
        /// <summary>Creates the header's quote API, attaches its handlers and connects it (the thread TargetQuote_Loaded starts).</summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                // Both handlers are attached and the field is assigned before Connect. The
                // connection notification can then arrive at any point after Connect starts, and
                // its handler still finds a usable QuoteAPI for its subscriptions.
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                this.QuoteAPI = api;
                // The host and system name come from the permanent global data, with "." and "" as
                // the defaults.
                api.Connect(I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", "."), I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Only MsgType 2 is acted on. MsgCode 0 marks the link as down. MsgCode 1 marks it as up
        /// and subscribes everything the current Common symbols need, so symbols chosen while
        /// disconnected (SubUnderlying stores them first) are picked up here.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    if (MsgCode == 0)
                    {
                        this.tcoreIsConnected = false;
                    }
                    else if (MsgCode == 1)
                    {
                        this.tcoreIsConnected = true;
                        // Same routing table as the order box and chart: future for stock/TWF
                        // underlyings, hot for other TC.F. ones. If neither matches, an empty
                        // string is subscribed.
                        string symbol = "";
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            symbol = Common.target_symbol_future;
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            symbol = Common.target_symbol_hot;
                        }
                        // SubSymbol here is called unconditionally; only the list update is
                        // guarded. After a reconnect, every symbol is therefore subscribed again
                        // even though it is already in the list.
                        QuasaVan.Quote.SubSymbol(QuoteAPI, 1, symbol);

                        if (!list_sub_quote.Contains(symbol))
                            list_sub_quote.Add(symbol);
                        QuasaVan.Quote.SubSymbol(QuoteAPI, 1, Common.target_symbol_underlying);

                        if (!list_sub_quote.Contains(Common.target_symbol_underlying))
                            list_sub_quote.Add(Common.target_symbol_underlying);
                        // Greeks are requested for the underlying, future and hot symbols alike.
                        // Which of these the greeks handler actually displays depends on the
                        // underlying's prefix.
                        QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");

                        if (!list_sub_greek.Contains(Common.target_symbol_underlying))
                            list_sub_greek.Add(Common.target_symbol_underlying);
                        QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_future, "");

                        if (!list_sub_greek.Contains(Common.target_symbol_future))
                            list_sub_greek.Add(Common.target_symbol_future);

                        // Passing Common.target_symbol_hotMonth stores it back into itself and
                        // subscribes the user-defined quote, but only when Common.enableSubUDQuote
                        // is set.
                        SubUDQuote(Common.target_symbol_hotMonth);
                        QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");

                        if (!list_sub_greek.Contains(Common.target_symbol_hot))
                            list_sub_greek.Add(Common.target_symbol_hot);
                    }
                }                
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #region SetOptionData
        /// <summary>
        /// Each call replaces the pending timer, so calls less than a second apart push the single
        /// SetOptionData run further back instead of queuing several.
        /// </summary>
        public void StartSetOptionTimer()
        {
            try
            {
                if (setOptionDataTimer != null)
                {
                    setOptionDataTimer.Dispose();
                }

                //繼續建立新的回呼資料  
                setOptionDataTimer = new Timer(SetOptionData, null, 1000, 0);
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Runs on the timer's thread. The flag is cleared only once OptionSelector.self exists;
        /// otherwise it stays set, and a later quote or a later timer run can clear it.
        /// </summary>
        private void SetOptionData(object state)
        {
            try
            {
                if (needSetTQuoteData)
                {
                    if (OptionSelector.self != null)
                    {                        
                        needSetTQuoteData = false;
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// Routes every callback by DataType: 7 is read as a UsedefQuote, 6 as OptionGreeks, and 1
        /// as a price quote split by SecurityType (1 stock, 2 future). Any other combination is
        /// ignored. A cast or parse failure anywhere lands in the outer catch and is only logged,
        /// leaving earlier assignments from the same call in place.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 7)
                {
                    TCQuoteWrapperAPILib.UsedefQuote quote = (TCQuoteWrapperAPILib.UsedefQuote)QuoteData;
                    // Index 1 holds the symbol. Only the user-defined quote for the current hot
                    // month symbol is applied.
                    string symbol = quote.GetStringFromIndex(1);

                    // SubUDQuote builds its subscription symbol as "UD.AEQ." plus the hot month,
                    // so this comparison accepts only data for the current subscription. Data for
                    // a hot month that UnSubUDQuote has already cleared is ignored.
                    if (symbol == "UD.AEQ." + Common.target_symbol_hotMonth)
                    {
                        // Indices 20–22 are stored as MA5/MA10/MA20 and 40–42 as GVX MA3/MA5/MA10.
                        // The raw long values are stored without scaling, and the
                        // OptionTrader_SetHelpStraregy message tells listeners to reread them.
                        long ma5 = quote.GetValueFromIndex(20);
                        long ma10 = quote.GetValueFromIndex(21);
                        long ma20 = quote.GetValueFromIndex(22);
                        long gvx3 = quote.GetValueFromIndex(40);
                        long gvx5 = quote.GetValueFromIndex(41);
                        long gvx10 = quote.GetValueFromIndex(42);
                        Common.target.MA5_Underlying = ma5;
                        Common.target.MA10_Underlying = ma10;
                        Common.target.MA20_Underlying = ma20;
                        Common.target.GVX_MA3_Underlying = gvx3;
                        Common.target.GVX_MA5_Underlying = gvx5;
                        Common.target.GVX_MA10_Underlying = gvx10;
                        I4Framework.Func.SendMessage(this, Define.MessageType.Quote, null, "OptionTrader_SetHelpStraregy");
                    }
                }
                else if (DataType == 6)
                {
                    TCQuoteWrapperAPILib.OptionGreeks greekData = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                    // Greeks whose GreeksType equals Common.TCoreGreeksType are dropped entirely.
                    // A null GreeksType is always processed.
                    if (greekData.GreeksType != null && greekData.GreeksType == Common.TCoreGreeksType)
                        return;

                    // current_future uses the same routing table as elsewhere. Only greeks for
                    // this symbol drive the default HV, the PLCommon HV figures and VIX. When
                    // neither prefix matches it stays "", and that block is reached only if
                    // greekData.Symbol is also "".
                    string current_future = "";
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        current_future = Common.target_symbol_underlying;
                    }
                    else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                    {
                        current_future = Common.target_symbol_hot;
                    }

                    {
                        // Each raw value is divided by 10^10, rounded away from zero to
                        // Common.frac_IV places, and formatted with that many decimals. For
                        // example, ImpVol 2,345,000,000 with frac_IV 2 gives 0.2345, which becomes
                        // "0.23". long.MinValue marks a missing value and is shown as "-".
                        string impv = greekData.ImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greekData.ImpVol / 10000000000), Common.frac_IV, MidpointRounding.AwayFromZero));
                        string d_impv = greekData.PreImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greekData.PreImpVol / 10000000000), Common.frac_IV, MidpointRounding.AwayFromZero));

                        string impv_bid = greekData.BIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greekData.BIV / 10000000000), Common.frac_IV, MidpointRounding.AwayFromZero));
                        string impv_ask = greekData.SIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greekData.SIV / 10000000000), Common.frac_IV, MidpointRounding.AwayFromZero));
                        // HV_W4 is the value displayed in the HV20 properties below.
                        string hv = greekData.HV_W4 == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)greekData.HV_W4 / 10000000000), Common.frac_IV, MidpointRounding.AwayFromZero));

                        // Parsing the formatted strings back means a "-" fails to parse and counts
                        // as 0. When both the current and previous IV are missing, the comparison
                        // below therefore gives Keep.
                        double impv_double = 0;
                        double d_impv_double = 0;
                        double.TryParse(impv, out impv_double);
                        double.TryParse(d_impv, out d_impv_double);
                        // The main IV/HV20 fields follow the future contract for stock/TWF
                        // underlyings. For every other underlying, including ones with neither
                        // prefix, they follow the hot contract.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            if (greekData.Symbol == Common.target_symbol_future)
                            {
                                Common.target.IV = impv;
                                Common.target.HV20 = hv;

                                // Colour is set by comparing today's IV with the previous one. For
                                // example, "0.25" against "0.23" gives Rise, and equal values give
                                // Keep.
                                if (impv_double == d_impv_double) Common.target.ColorIV = (int)ColorType.Keep;
                                else if (impv_double > d_impv_double) Common.target.ColorIV = (int)ColorType.Rise;
                                else Common.target.ColorIV = (int)ColorType.Fall;
                            }
                        }
                        else
                        {
                            if (greekData.Symbol == Common.target_symbol_hot)
                            {
                                Common.target.IV = impv;
                                Common.target.HV20 = hv;

                                if (impv_double == d_impv_double) Common.target.ColorIV = (int)ColorType.Keep;
                                else if (impv_double > d_impv_double) Common.target.ColorIV = (int)ColorType.Rise;
                                else Common.target.ColorIV = (int)ColorType.Fall;
                            }
                        }
                        // This test is independent of the ones above, so a symbol that is both the
                        // underlying and the future (or hot) contract updates both sets of fields
                        // from one callback.
                        if (greekData.Symbol == Common.target_symbol_underlying)
                        {
                            Common.target.IV_Underlying = impv;
                            Common.target.BIV_Underlying = impv_bid;
                            Common.target.SIV_Underlying = impv_ask;
                            Common.target.PIV_Underlying = d_impv;
                            Common.target.HV20_Underlying = hv;

                            if (impv_double == d_impv_double) Common.target.ColorIV_Underlying = (int)ColorType.Keep;
                            else if (impv_double > d_impv_double) Common.target.ColorIV_Underlying = (int)ColorType.Rise;
                            else Common.target.ColorIV_Underlying = (int)ColorType.Fall;
                        }
                        if (greekData.Symbol == current_future)
                        {
                            // The stored default HV is compared against the raw, unscaled HV_W4.
                            // When they differ, it is replaced by HV_W4 divided by 10^10 (0 when
                            // missing) and broadcast as OptionTrader_ChangeDefaultHV.
                            if (Common.defalut_hv != greekData.HV_W4)
                            {
                                Common.defalut_hv = (double)(greekData.HV_W4 == long.MinValue ? 0 : greekData.HV_W4) / 10000000000;
                                I4Framework.Func.SendMessage(this, Define.MessageType.Quote, Common.defalut_hv, "OptionTrader_ChangeDefaultHV");
                            }

                            // hv26 falls back from W26 to W13, then W8, then W4, taking the first
                            // value that is not missing. For example, W26 and W13 missing with W8
                            // = 2,000,000,000 gives 0.2. If all are missing, the next line uses 0.
                            long hv26 = (greekData.HV_W26 == long.MinValue ? greekData.HV_W13 : greekData.HV_W26);
                            hv26 = hv26 == long.MinValue ? greekData.HV_W13 : hv26;
                            hv26 = hv26 == long.MinValue ? greekData.HV_W8 : hv26;
                            hv26 = hv26 == long.MinValue ? greekData.HV_W4 : hv26;
                            PLCommon.hv_w26 = (hv26 == long.MinValue ? 0 : hv26) / 10000000000.0;
                            PLCommon.hv_w52 = (greekData.HV_W52 == long.MinValue ? 0 : greekData.HV_W52) / 10000000000.0;
                            // A zero W52 (missing or actually 0) falls back to the W26 figure
                            // computed above, so hv_w52 is 0 only when both are.
                            PLCommon.hv_w52 = PLCommon.hv_w52 == 0 ? PLCommon.hv_w26 : PLCommon.hv_w52;
                            // Missing entries are long.MinValue, so they lose to any value that is
                            // present when the maximum of the five raw HV fields is taken.
                            long hv_max = Math.Max(Math.Max(Math.Max(Math.Max(greekData.HV_W4, greekData.HV_W8), greekData.HV_W13), greekData.HV_W26), greekData.HV_W52);
                            PLCommon.hv_max = hv_max / 10000000000.0;

                            // If no HV window supplied a value, hv_w26 is taken from the already
                            // scaled and rounded IV string. For example, "0.23" gives 0.23, and
                            // "-" leaves it at 0.
                            if (PLCommon.hv_w26 == 0)
                            {
                                double impv_tmp = 0;
                                double.TryParse(impv, out impv_tmp);
                                PLCommon.hv_w26 = impv_tmp;
                            }
                            // OptionTrader_UpdateHV_W26 is sent on every greeks callback for
                            // current_future, after all the PLCommon HV fields have been written.
                            I4Framework.Func.SendMessage(this, Define.MessageType.Quote, null, "OptionTrader_UpdateHV_W26");                        
                            // A zero VIX is ignored. Otherwise the stored double is compared
                            // against the raw VIX; when they differ, the scaled value is written
                            // both to Common.target_vix and to PLCommon.m_sigma and broadcast.
                            if (Common.target_vix != greekData.VIX && greekData.VIX != 0)
                            {
                                Common.target_vix = (double)greekData.VIX / 10000000000;
                                PLCommon.m_sigma = Common.target_vix;
                                I4Framework.Func.SendMessage(this, Define.MessageType.Quote, Common.target_vix, "OptionTrader_ChangeTargetVIX");
                            }
                        }
                    }
                }
                else if (DataType == 1)
                {
                    switch (SecurityType)
                    {
                        case 1:
                            TCQuoteWrapperAPILib.QuoteDataStock quoteS = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            // Stock quotes for any symbol other than the underlying are dropped
                            // here, so everything below in this case describes the underlying.
                            if (quoteS.Symbol != Common.target_symbol_underlying)
                                return;

                            Common.target.BidAskVisibility_Underlying = System.Windows.Visibility.Visible;

                            Common.target.SecurityName_Underlying = quoteS.SecurityName;

                            // TradeDate is an int in yyyyMMdd form and FilledTime an int in HHmmss
                            // form. For example, FilledTime 93005 gives "09:30:05". The combined
                            // text is read as UTC and converted to local time; if parsing fails,
                            // the time shown is blank.
                            int tradeDate = quoteS.TradeDate;
                            string sdate = tradeDate.ToString();
                            string stime = "";
                            try
                            {
                                if (sdate.Length >= 8)
                                {
                                    sdate = sdate.Substring(0, 4) + "/" + sdate.Substring(4, 2) + "/" + sdate.Substring(6, 2);
                                }
                                stime = string.Format("{0:00}:{1:00}:{2:00}", quoteS.FilledTime / 10000 % 100, quoteS.FilledTime / 100 % 100, quoteS.FilledTime % 100);
                                DateTime utc_tiime_1 = DateTime.SpecifyKind(DateTime.Parse(sdate + " " + stime), DateTimeKind.Utc);
                                DateTime local_time_1 = utc_tiime_1.ToLocalTime();
                                sdate = local_time_1.ToString("yyyy/MM/dd");
                                stime = local_time_1.ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                stime = "";
                            }

                            Common.target.Time_Underlying = stime;
                            // Every price uses the same rule: long.MinValue becomes an empty
                            // string, and any other value is formatted for that symbol by
                            // QuasaVan.Util.ConvertToDisplay.
                            Common.target.BestBuyPrice_Underlying = quoteS.Bid == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.Bid);
                            Common.target.BestSellPrice_Underlying = quoteS.Ask == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.Ask);
                            Common.target.BuyVolume_Underlying = quoteS.BidVolume;
                            Common.target.SellVolume_Underlying = quoteS.AskVolume;

                            QuasaVan.Util.InstrumentInfo iinfoS = QuasaVan.Util.GetInstrumentInfo(quoteS.Symbol);

                            Common.target.TradingPrice_Underlying = quoteS.TradingPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.TradingPrice);

                            {
                                // target_price_underlying is parsed from the display string, so it
                                // carries the displayed precision. An empty or non-positive price
                                // falls back to the reference price. For example, before any trade
                                // the trading price is "" and the reference "100.5" is used.
                                if (Common.target.TradingPrice_Underlying != "")
                                    decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                                else
                                    Common.target_price_underlying = 0;

                                if (Common.target_price_underlying <= 0)
                                    decimal.TryParse(quoteS.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.ReferencePrice), out Common.target_price_underlying);

                                PainInfo.infoData.TargetPrice = Common.target_price_underlying;
                            }

                            // yclose is stored twice: as the display string and, parsed, in
                            // PainInfo. A missing value gives "" and 0.
                            string syclose = quoteS.YClosedPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.YClosedPrice);
                            Common.target.YClosedPrice_Underlying = syclose;

                            decimal dyclose = 0;
                            decimal.TryParse(syclose, out dyclose);
                            PainInfo.infoData.TargetYClosedPrice = dyclose;

                            Common.target.ReferencePrice_Underlying = quoteS.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.ReferencePrice);

                            // The defaults "-" and "0.00%" remain when Change is missing. A zero
                            // change shows as an empty string. Percent uses the reference price,
                            // or yclose when the reference is missing. For example, Change 150
                            // against reference 10000 gives "1.50%".
                            string schange = "-";
                            string spercent = "0.00%";
                            if (quoteS.Change != long.MinValue)
                            {
                                schange = quoteS.Change < 0 ? string.Format("▼{0}", QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, Math.Abs(quoteS.Change))) : quoteS.Change > 0 ? string.Format("▲{0}", QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.Change)) : "";
                                if (quoteS.ReferencePrice != long.MinValue)
                                    spercent = string.Format("{0:0.00}%", ((double)quoteS.Change / (double)quoteS.ReferencePrice * 100));
                                else if (quoteS.YClosedPrice != long.MinValue)
                                    spercent = string.Format("{0:0.00}%", ((double)quoteS.Change / (double)quoteS.YClosedPrice * 100));

                                // When both bases are 0, the division above would give infinity or
                                // NaN, so "-" replaces the percentage.
                                if (quoteS.ReferencePrice == 0 && quoteS.YClosedPrice == 0)
                                    spercent = "-";
                            }
                            Common.target.Change_Underlying = schange;
                            Common.target.ChangePercent_Underlying = spercent;

                            Common.target.TradingVolume_Underlying = quoteS.TradeVolume;
                            // Missing high/low prices show "-" here but "" in the future path.
                            // Both fail decimal.TryParse and count as 0 in the high/low check
                            // below.
                            Common.target.HighPrice_Underlying = quoteS.HighPrice == long.MinValue ? "-" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.HighPrice);
                            Common.target.LowPrice_Underlying = quoteS.LowPrice == long.MinValue ? "-" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.LowPrice);
                            // When Common.list_price has entries, TQuote.self.SetHighLowPrice is
                            // called only when the parsed high or low changed. Otherwise the
                            // values are just cached, so no notification is sent until that list
                            // is filled.
                            if (Common.list_price.Count > 0)
                            {
                                decimal m_high_now = 0;
                                decimal.TryParse(Common.target.HighPrice_Underlying, out m_high_now);

                                decimal m_low_now = 0;
                                decimal.TryParse(Common.target.LowPrice_Underlying, out m_low_now);

                                if (m_high != m_high_now || m_low != m_low_now)
                                {
                                    m_high = m_high_now;
                                    m_low = m_low_now;
                                    if (TQuote.self != null)
                                    {
                                        TQuote.self.SetHighLowPrice(m_high, m_low);
                                    }
                                }
                            }
                            else
                            {
                                decimal m_high_now = 0;
                                decimal.TryParse(Common.target.HighPrice_Underlying, out m_high_now);

                                decimal m_low_now = 0;
                                decimal.TryParse(Common.target.LowPrice_Underlying, out m_low_now);

                                m_high = m_high_now;
                                m_low = m_low_now;
                            }

                            decimal.TryParse(quoteS.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.ReferencePrice), out Common.target_reference_underlying);

                            // The tick size falls back when the underlying's own info gives 0 or
                            // less. The hot contract is used for a TC.F. underlying that is not
                            // TWF, and the future contract otherwise. This test reads
                            // Common.Underlying, not target_symbol_underlying.
                            iinfoS = QuasaVan.Util.GetInstrumentInfo(quoteS.Symbol);
                            decimal.TryParse(iinfoS.TickSize, out Common.target_tick_underlying);

                            if (Common.target_tick_underlying <= 0)
                            {
                                if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                                {
                                    iinfoS = QuasaVan.Util.GetInstrumentInfo(Common.target_symbol_hot);
                                    decimal.TryParse(iinfoS.TickSize, out Common.target_tick_underlying);
                                }
                                else
                                {
                                    iinfoS = QuasaVan.Util.GetInstrumentInfo(Common.target_symbol_future);
                                    decimal.TryParse(iinfoS.TickSize, out Common.target_tick_underlying);
                                }
                            }
                            // Counts the digits after the dot in the tick. For example, 0.05 gives
                            // "0.05", so 4 − 1 − 1 = 2. A whole tick such as 5 has no dot; IndexOf
                            // returns −1 and the result is the string length, 1.
                            Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;

                            if (Common.tick_size_len_underlying < 0)
                                Common.tick_size_len_underlying = 0;

                            string sup_1 = quoteS.UpperLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.UpperLimitPrice);
                            string sdown_1 = quoteS.LowerLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quoteS.Symbol, quoteS.LowerLimitPrice);
                            decimal.TryParse(sup_1, out Common.target_upperlimit_underlying);
                            decimal.TryParse(sdown_1, out Common.target_lowerlimit_underlying);
                            // A missing or unparsable limit becomes 0 and is replaced by ±10% of
                            // the underlying price. For example, a price of 100 gives limits of
                            // 110 and 90.
                            if (Common.target_upperlimit_underlying == 0)
                                Common.target_upperlimit_underlying = Common.target_price_underlying * 1.1M;

                            if (Common.target_lowerlimit_underlying == 0)
                                Common.target_lowerlimit_underlying = Common.target_price_underlying * 0.9M;

                            // The colour reference is the reference price, or yesterday's close
                            // when the reference is missing. All five colours come from
                            // Common.getColorType with the same reference and limits.
                            long ref_price = quoteS.ReferencePrice == long.MinValue ? quoteS.YClosedPrice : quoteS.ReferencePrice;
                            int color_bid = Common.getColorType(1, quoteS.Bid, ref_price, quoteS.UpperLimitPrice, quoteS.LowerLimitPrice);
                            int color_ask = Common.getColorType(1, quoteS.Ask, ref_price, quoteS.UpperLimitPrice, quoteS.LowerLimitPrice);
                            int color_trading = Common.getColorType(1, quoteS.TradingPrice, ref_price, quoteS.UpperLimitPrice, quoteS.LowerLimitPrice);
                            int color_high = Common.getColorType(1, quoteS.HighPrice, ref_price, quoteS.UpperLimitPrice, quoteS.LowerLimitPrice);
                            int color_low = Common.getColorType(1, quoteS.LowPrice, ref_price, quoteS.UpperLimitPrice, quoteS.LowerLimitPrice);
                            Common.target.ColorAsk_Underlying = color_ask;
                            Common.target.ColorBid_Underlying = color_bid;
                            Common.target.ColorTradingPrice_Underlying = color_trading;
                            Common.target.ColorHigh_Underlying = color_high;
                            Common.target.ColorLow_Underlying = color_low;

                            // Writes the future and the incoming symbol to the system log, at
                            // Error level, on every stock quote that reaches this point.
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "Get_target_symbol_future:" + Common.target_symbol_future + "Symbol= " + quoteS.Symbol });
                            // Non-matching symbols returned earlier, so every stock quote here
                            // copies its prices into the future fields. A stock underlying thus
                            // also acts as its own future price.
                            if (quoteS.Symbol == Common.target_symbol_underlying)
                            {
                                // The point value is read only once, while it is still 0. An empty
                                // PointValue is treated as "1".
                                if (Common.target_point_value == 0)
                                {
                                    string point_value = iinfoS.PointValue;
                                    if (point_value == "")
                                        point_value = "1";
                                    decimal.TryParse(point_value, out Common.target_point_value);
                                }

                                Common.target_price_future = Common.target_price_underlying;

                                Common.target.TradingPrice_Future = Common.target.TradingPrice_Underlying;
                                Common.target.ReferencePrice_Future = Common.target.ReferencePrice_Underlying;
                                Common.target.BestBuyPrice_Future = Common.target.BestBuyPrice_Underlying;
                                Common.target.BestSellPrice_Future = Common.target.BestSellPrice_Underlying;
                            }

                            // SetATM is queued on the control's dispatcher at Loaded priority
                            // instead of being called directly. Its errors, including a null
                            // TQuote.self, are caught and logged inside the lambda because the
                            // surrounding try has already finished by the time it runs.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                                new ThreadStart(() =>
                                {
                                    try
                                    {
                                        TQuote.self.SetATM();
                                    }
                                    catch (Exception err)
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                                    }
                                })
                                );

                            if (needSetTQuoteData)
                            {
                                if (OptionSelector.self != null)
                                {
                                    needSetTQuoteData = false;
                                }
                            }

                            break;
                        case 2:
                            // A future quote is kept only when it matches the hot, underlying or
                            // future symbol. One quote can match more than one of these and feed
                            // each matching block below in turn.
                            TCQuoteWrapperAPILib.QuoteDataFuture quote = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                            if (quote.Symbol != Common.target_symbol_hot && quote.Symbol != Common.target_symbol_underlying && quote.Symbol != Common.target_symbol_future)
                            {
                                return;
                            }

                            tradeDate = quote.TradeDate;
                            sdate = tradeDate.ToString();
                            stime = "";
                            try
                            {
                                if (sdate.Length >= 8)
                                {
                                    sdate = sdate.Substring(0, 4) + "/" + sdate.Substring(4, 2) + "/" + sdate.Substring(6, 2);
                                }
                                stime = string.Format("{0:00}:{1:00}:{2:00}", quote.FilledTime / 10000 % 100, quote.FilledTime / 100 % 100, quote.FilledTime % 100);
                                DateTime utc_tiime_2 = DateTime.SpecifyKind(DateTime.Parse(sdate + " " + stime), DateTimeKind.Utc);
                                DateTime local_time_2 = utc_tiime_2.ToLocalTime();
                                sdate = local_time_2.ToString("yyyy/MM/dd");
                                stime = local_time_2.ToString("HH:mm:ss");
                            }
                            catch (Exception)
                            {
                                stime = "";
                            }

                            string schange_2 = "-";
                            string spercent_2 = "0.00%";
                            if (quote.Change != long.MinValue)
                            {
                                schange_2 = quote.Change < 0 ? string.Format("▼{0}", QuasaVan.Util.ConvertToDisplay(quote.Symbol, Math.Abs(quote.Change))) : quote.Change > 0 ? string.Format("▲{0}", QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Change)) : "";

                                if (quote.ReferencePrice != long.MinValue)
                                    spercent_2 = string.Format("{0:0.00}%", ((double)quote.Change / (double)quote.ReferencePrice * 100));
                                else if (quote.YClosedPrice != long.MinValue)
                                    spercent_2 = string.Format("{0:0.00}%", ((double)quote.Change / (double)quote.YClosedPrice * 100));

                                if (quote.ReferencePrice == 0 && quote.YClosedPrice == 0)
                                    spercent_2 = "-";
                            }
                            // The seven colours are computed once per quote and shared by the hot,
                            // underlying and future blocks. Unlike the stock path, they include
                            // the best bid and best ask.
                            long ref_price_2 = quote.ReferencePrice == long.MinValue ? quote.YClosedPrice : quote.ReferencePrice;
                            int color_bid_2 = Common.getColorType(1, quote.Bid, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_ask_2 = Common.getColorType(1, quote.Ask, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_trading_2 = Common.getColorType(1, quote.TradingPrice, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_bestbid_2 = Common.getColorType(1, quote.BestBid, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_bestask_2 = Common.getColorType(1, quote.BestAsk, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_high_2 = Common.getColorType(1, quote.HighPrice, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);
                            int color_low_2 = Common.getColorType(1, quote.LowPrice, ref_price_2, quote.UpperLimitPrice, quote.LowerLimitPrice);

                            // The hot contract drives the main target fields only for a TC.F.
                            // underlying that is not TWF. For stock/TWF underlyings, the future
                            // block further down fills the same fields.
                            if (quote.Symbol == Common.target_symbol_hot && Common.target_symbol_underlying.StartsWith("TC.F.") && !Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                            {
                                Common.target.Time = stime;
                                Common.target.BestBuyPrice = quote.Bid == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                                Common.target.BestSellPrice = quote.Ask == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                                Common.target.BuyVolume = quote.BidVolume;
                                Common.target.SellVolume = quote.AskVolume;
                                if (quote.TradingPrice == long.MinValue)
                                    Common.target.TradingPrice = "";
                                else
                                    Common.target.TradingPrice = QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);

                                // Remembering whether target_price was 0 before this update means
                                // OptionTrader_ChangeTargetPrice is broadcast on the first usable
                                // price. It is broadcast again after a quote without a trading
                                // price resets the value to 0.
                                bool need_set_text = false;
                                if (Common.target_price == 0)
                                {
                                    need_set_text = true;
                                }

                                if (Common.target.TradingPrice != "")
                                    decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                else
                                    Common.target_price = 0;

                                if (need_set_text)
                                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, "", "OptionTrader_ChangeTargetPrice");

                                Common.target.Change = schange_2;
                                Common.target.ChangePercent = spercent_2;

                                Common.target.TradingVolume = quote.TradeVolume;
                                Common.target.HighPrice = quote.HighPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                                Common.target.LowPrice = quote.LowPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                                Common.target.YClosedPrice = quote.YClosedPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                                Common.target.OpeningPrice = quote.OpeningPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);

                                // This prefix test does not hold inside the enclosing
                                // condition, so the limits are not written from the hot
                                // contract.
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    string sup = quote.UpperLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                                    string sdown = quote.LowerLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                                    decimal.TryParse(sup, out Common.target_upperlimit_underlying);
                                    decimal.TryParse(sdown, out Common.target_lowerlimit_underlying);
                                }

                                Common.target.ColorAsk = color_ask_2;
                                Common.target.ColorBid = color_bid_2;
                                Common.target.ColorTradingPrice = color_trading_2;
                                Common.target.ColorBestBuy = color_bestbid_2;
                                Common.target.ColorBestSell = color_bestask_2;
                                Common.target.ColorHigh = color_high_2;
                                Common.target.ColorLow = color_low_2;

                                // While no default HV has been set by the greeks handler, every
                                // hot quote broadcasts OptionTrader_ChangeDefaultHV with a null
                                // payload.
                                if (Common.defalut_hv == 0)
                                {
                                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, null, "OptionTrader_ChangeDefaultHV");
                                }
                            }

                            // This mirrors the stock-path update of the underlying fields. Here,
                            // however, a missing limit stays 0 with no ±10% fallback, and missing
                            // high/low prices show "" instead of "-".
                            if (quote.Symbol == Common.target_symbol_underlying)
                            {
                                Common.target.BidAskVisibility_Underlying = System.Windows.Visibility.Visible;

                                Common.target.Time_Underlying = stime;
                                Common.target.TradingPrice_Underlying = quote.TradingPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                                if (Common.target.TradingPrice_Underlying != "")
                                    decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                                else
                                    Common.target_price_underlying = 0;

                                if (Common.target_price_underlying <= 0)
                                    decimal.TryParse(quote.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice), out Common.target_price_underlying);

                                Common.target.BestBuyPrice_Underlying = quote.Bid == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                                Common.target.BestSellPrice_Underlying = quote.Ask == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                                Common.target.BuyVolume_Underlying = quote.BidVolume;
                                Common.target.SellVolume_Underlying = quote.AskVolume;

                                string sup = quote.UpperLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                                string sdown = quote.LowerLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                                decimal.TryParse(sup, out Common.target_upperlimit_underlying);
                                decimal.TryParse(sdown, out Common.target_lowerlimit_underlying);

                                decimal.TryParse(quote.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice), out Common.target_reference_underlying);

                                // Same tick fallback as the stock path, using Common.Underlying to
                                // choose between the hot and the future contract. The digit count
                                // below follows the same arithmetic.
                                decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(quote.Symbol).TickSize, out Common.target_tick_underlying);
                                if (Common.target_tick_underlying <= 0)
                                {
                                    if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                                    {
                                        decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(Common.target_symbol_hot).TickSize, out Common.target_tick_underlying);
                                    }
                                    else
                                    {
                                        decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(Common.target_symbol_future).TickSize, out Common.target_tick_underlying);
                                    }
                                }
                                Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;

                                if (Common.tick_size_len_underlying < 0)
                                    Common.tick_size_len_underlying = 0;

                                PainInfo.infoData.TargetPrice = Common.target_price_underlying;

                                string syclose_3 = quote.YClosedPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                                Common.target.YClosedPrice_Underlying = syclose_3;

                                decimal dyclose_3 = 0;
                                decimal.TryParse(syclose_3, out dyclose_3);

                                PainInfo.infoData.TargetYClosedPrice = dyclose_3;

                                Common.target.ReferencePrice_Underlying = quote.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);

                                Common.target.Change_Underlying = schange_2;
                                Common.target.ChangePercent_Underlying = spercent_2;

                                Common.target.TradingVolume_Underlying = quote.TradeVolume;
                                Common.target.HighPrice_Underlying = quote.HighPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                                Common.target.LowPrice_Underlying = quote.LowPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);

                                // Same high/low change detection as the stock path, using the
                                // instance fields m_high and m_low.
                                if (Common.list_price.Count > 0)
                                {
                                    decimal m_high_now = 0;
                                    decimal.TryParse(Common.target.HighPrice_Underlying, out m_high_now);

                                    decimal m_low_now = 0;
                                    decimal.TryParse(Common.target.LowPrice_Underlying, out m_low_now);

                                    if (m_high != m_high_now || m_low != m_low_now)
                                    {
                                        m_high = m_high_now;
                                        m_low = m_low_now;
                                        if (TQuote.self != null)
                                        {
                                            TQuote.self.SetHighLowPrice(m_high, m_low);
                                        }
                                    }
                                }
                                else
                                {
                                    decimal m_high_now = 0;
                                    decimal.TryParse(Common.target.HighPrice_Underlying, out m_high_now);

                                    decimal m_low_now = 0;
                                    decimal.TryParse(Common.target.LowPrice_Underlying, out m_low_now);

                                    m_high = m_high_now;
                                    m_low = m_low_now;
                                }

                                Common.target.ColorAsk_Underlying = color_ask_2;
                                Common.target.ColorBid_Underlying = color_bid_2;
                                Common.target.ColorTradingPrice_Underlying = color_trading_2;
                                Common.target.ColorHigh_Underlying = color_high_2;
                                Common.target.ColorLow_Underlying = color_low_2;

                                // Queued exactly as in the stock path. A future quote that is also
                                // the underlying therefore schedules SetATM here, and possibly
                                // again in the future block below.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                                new ThreadStart(() =>
                                {
                                    try
                                    {
                                        TQuote.self.SetATM();
                                    }
                                    catch (Exception err)
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                                    }
                                })
                                );

                                if (needSetTQuoteData)
                                {
                                    if (OptionSelector.self != null)
                                    {
                                        needSetTQuoteData = false;
                                    }
                                }
                            }

                            if (quote.Symbol == Common.target_symbol_future)
                            {
                                {
                                    // The point value is loaded once, from the future contract's
                                    // instrument info, with "1" used when the info field is empty.
                                    if (Common.target_point_value == 0)
                                    {
                                        string point_value = QuasaVan.Util.GetInstrumentInfo(quote.Symbol).PointValue;
                                        if (point_value == "")
                                            point_value = "1";

                                        decimal.TryParse(point_value, out Common.target_point_value);
                                    }
                                }

                                Common.target.TradingPrice_Future = quote.TradingPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                                Common.target.ReferencePrice_Future = quote.ReferencePrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);

                                // Common.futureMonthShift is set by SubFuture when it rolled to a
                                // later contract month. In that case target_price_future is not
                                // taken from this quote, and only a SetATM run is queued.
                                if (!Common.futureMonthShift)
                                {
                                    if (Common.target.TradingPrice_Future != "")
                                        decimal.TryParse(Common.target.TradingPrice_Future, out Common.target_price_future);
                                    else
                                        Common.target_price_future = 0;
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                                        new ThreadStart(() =>
                                        {
                                            try
                                            {
                                                TQuote.self.SetATM();
                                            }
                                            catch (Exception err)
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                                            }
                                        })
                                        );
                                }

                                Common.target.BestBuyPrice_Future = quote.Bid == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                                Common.target.BestSellPrice_Future = quote.Ask == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Ask);

                                // For stock/TWF underlyings, the future's limits overwrite the
                                // underlying limits. Any values written by the underlying block
                                // above for the same quote are replaced.
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    string sup = quote.UpperLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                                    string sdown = quote.LowerLimitPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                                    decimal.TryParse(sup, out Common.target_upperlimit_underlying);
                                    decimal.TryParse(sdown, out Common.target_lowerlimit_underlying);
                                }

                                // For stock/TWF underlyings, the future contract fills the main
                                // target fields that the hot block fills for other TC.F.
                                // underlyings, including the first-price broadcast and the
                                // default-HV request.
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    Common.target.Time = stime;
                                    Common.target.BestBuyPrice = quote.Bid == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                                    Common.target.BestSellPrice = quote.Ask == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                                    Common.target.BuyVolume = quote.BidVolume;
                                    Common.target.SellVolume = quote.AskVolume;
                                    if (quote.TradingPrice == long.MinValue)
                                        Common.target.TradingPrice = "";
                                    else
                                        Common.target.TradingPrice = QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);

                                    bool need_set_text = false;
                                    if (Common.target_price == 0)
                                    {
                                        need_set_text = true;
                                    }

                                    if (Common.target.TradingPrice != "")
                                        decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                    else
                                        Common.target_price = 0;

                                    if (need_set_text)
                                        I4Framework.Func.SendMessage(this, Define.MessageType.Quote, "", "OptionTrader_ChangeTargetPrice");

                                    Common.target.Change = schange_2;
                                    Common.target.ChangePercent = spercent_2;

                                    Common.target.TradingVolume = quote.TradeVolume;
                                    Common.target.HighPrice = quote.HighPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                                    Common.target.LowPrice = quote.LowPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                                    Common.target.YClosedPrice = quote.YClosedPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                                    Common.target.OpeningPrice = quote.OpeningPrice == long.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);

                                    Common.target.ColorAsk = color_ask_2;
                                    Common.target.ColorBid = color_bid_2;
                                    Common.target.ColorTradingPrice = color_trading_2;
                                    Common.target.ColorBestBuy = color_bestbid_2;
                                    Common.target.ColorBestSell = color_bestask_2;
                                    Common.target.ColorHigh = color_high_2;
                                    Common.target.ColorLow = color_low_2;

                                    if (Common.defalut_hv == 0)
                                    {
                                        I4Framework.Func.SendMessage(this, Define.MessageType.Quote, null, "OptionTrader_ChangeDefaultHV");
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Stops the future's quote and greeks, drops it from both lists and clears the symbol.
        /// Both the future and the hot display fields are then reset, because for stock/TWF
        /// underlyings the main fields are fed by the future. An empty symbol only writes a log
        /// line.
        /// </summary>
        public void UnSubFuture()
        {
            try
            {
                if (Common.target_symbol_future != "")
                {
                    {
                        QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_future);

                        if (list_sub_quote.Contains(Common.target_symbol_future))
                            list_sub_quote.Remove(Common.target_symbol_future);
                    }
                    QuasaVan.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future, "");
                    if (list_sub_greek.Contains(Common.target_symbol_future))
                        list_sub_greek.Remove(Common.target_symbol_future);

                    Common.target_symbol_future = "";
                    ClearData_Future();
                    ClearData_Hot();
                }
                else
                {
                    Common.WriteLog("UnSubFuture Fail:Current_Symbol is empty");
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// This method has no try/catch, so an exception from the unsubscribe calls reaches the
        /// caller, and the symbol and display fields then stay as they were.
        /// </summary>
        public void UnSubUnderlying()
        {
            if (Common.target_symbol_underlying != "")
            {
                QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_underlying);

                if (list_sub_quote.Contains(Common.target_symbol_underlying))
                    list_sub_quote.Remove(Common.target_symbol_underlying);
                QuasaVan.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                if (list_sub_greek.Contains(Common.target_symbol_underlying))
                    list_sub_greek.Remove(Common.target_symbol_underlying);
                Common.target_symbol_underlying = "";
                ClearData_Underlying();
            }
            else
            {
                Common.WriteLog("UnSubUnderlying Fail:Current_Symbol is empty");
            }
        }

        /// <summary>
        /// UnSubUDQuote runs first, while target_symbol_hotMonth is still set, so it can build the
        /// matching parameters. The hot quote and greeks follow, and then the hot and future
        /// displays are reset.
        /// </summary>
        public void UnSubHot()
        {
            try
            {
                if (Common.target_symbol_hot != "")
                {
                    UnSubUDQuote();

                    QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_hot);

                    if (list_sub_quote.Contains(Common.target_symbol_hot))
                        list_sub_quote.Remove(Common.target_symbol_hot);
                    QuasaVan.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                    if (list_sub_greek.Contains(Common.target_symbol_hot))
                        list_sub_greek.Remove(Common.target_symbol_hot);

                    Common.target_symbol_hot = "";
                    ClearData_Hot();
                    ClearData_Future();
                }
                else
                {
                    Common.WriteLog("UnSubHot Fail:Current_Symbol is empty");
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        public void SubFuture(string symbol)
        {
            try
            {
                // A repeated call with the current symbol does nothing. While disconnected, the
                // call returns without storing the symbol, unlike SubUnderlying and SubHot.
                if (Common.target_symbol_future != symbol)
                {
                    if (!this.tcoreIsConnected)
                        return;

                    // Each lookup result is a comma-separated string, and its second field is used
                    // as the display name. Only the first result is read.
                    List<string> res = QuasaVan.Quote.SymbolLookup(QuoteAPI, 0, symbol);

                    if (res.Count > 0)
                    {
                        string[] slookup = res[0].Split(',');
                        if (slookup.Length > 1)
                            Common.target.LookUpName_Future = slookup[1];
                    }
                    else
                    {
                        Common.target.LookUpName_Future = "";

                        // If the lookup finds nothing and the fifth dot-separated part is a
                        // number, the symbol is moved to the next quarter month. For example,
                        // month 2411 gives year 24 and month 11, then (11/3 + 1) × 3 = 12, so
                        // "2412". Month 2412 gives (4 + 1) × 3 = 15, which becomes 3 of year 25,
                        // so "2503".
                        string[] ss = symbol.Split('.');
                        int month = 0;
                        if (ss.Length > 4 && int.TryParse(ss[4], out month))
                        {
                            int year = month / 100;
                            int next_month = month % 100;
                            next_month = (next_month / 3 + 1) * 3;
                            if (next_month > 12)
                            {
                                next_month -= 12;
                                year++;
                            }
                            symbol = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3] + "." + year + next_month.ToString("D2");

                            // This is the only place the shift flag is set. When the symbol has
                            // fewer than five parts or a non-numeric month, the symbol is kept and
                            // the flag is left unchanged.
                            Common.futureMonthShift = true;
                        }

                        res = QuasaVan.Quote.SymbolLookup(QuoteAPI, 0, symbol);

                        if (res.Count > 0)
                        {
                            ss = res[0].Split(',');
                            if (ss.Length > 1)
                                Common.target.LookUpName_Future = ss[1];
                        }
                    }

                    // The name comes from whichever lookup succeeded. When both fail, it is empty.
                    Common.target.Name_Future = Common.target.LookUpName_Future;

                    if (Common.scenarioType == 2)
                    {
                        StrategyOrder.sodata.AddTargetButtonEnable = true;
                    }

                    // The symbol is stored before subscribing, so future quotes that arrive for it
                    // immediately match Common.target_symbol_future in the quote handler.
                    Common.target_symbol_future = symbol;

                    I4Framework.Func.SystemLogger(Define.LogStatus.Normal, this, new string[] { "SUB_target_symbol_future:" + Common.target_symbol_future });
                    // When the future equals the underlying, its quote and greeks are dropped and
                    // removed from both lists, then subscribed again below. The list-guarded
                    // SubGreeks then fires too, because the entry was just removed.
                    if (Common.target_symbol_future == Common.target_symbol_underlying)
                    {
                        QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_future);

                        if (list_sub_quote.Contains(Common.target_symbol_future))
                            list_sub_quote.Remove(Common.target_symbol_future);
                        QuasaVan.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future, "");
                        if (list_sub_greek.Contains(Common.target_symbol_future))
                            list_sub_greek.Remove(Common.target_symbol_future);
                    }

                    {
                        QuasaVan.Quote.SubSymbol(QuoteAPI, 1, Common.target_symbol_future);

                        if (!list_sub_quote.Contains(Common.target_symbol_future))
                            list_sub_quote.Add(Common.target_symbol_future);
                    }
                    if (!list_sub_greek.Contains(Common.target_symbol_future))
                    {
                        QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_future, "");
                        list_sub_greek.Add(Common.target_symbol_future);
                    }

                    // The expiration string is expected in yyyyMMdd form and is cut to "yy/MM/dd".
                    // "20" is then prefixed to parse it. The days left are counted from today's
                    // date shifted by Common.diff_servertime seconds. Because both values are
                    // truncated to dates, the result is whole calendar days.
                    string sEnd_date = QuasaVan.Util.GetExpirationDate(symbol);
                    try
                    {
                        if (sEnd_date.Length >= 8)
                        {
                            string sdate = sEnd_date.Substring(2, 2) + "/" + sEnd_date.Substring(4, 2) + "/" + sEnd_date.Substring(6, 2);
                            Common.target.EndDate_Future = sdate;
                            // Days left and the stock/TWF EndDate/LeftDay are recomputed only when
                            // the expiration differs from the stored one. EndDate_Future is still
                            // written on every call.
                            if (Common.end_date_future != sdate)
                            {
                                Common.end_date_future = sdate;
                                DateTime sysdate = DateTime.Now;
                                sysdate = sysdate.AddSeconds(Common.diff_servertime);
                                DateTime dt_now = Convert.ToDateTime(sysdate.ToString("yyyy/MM/dd"));
                                DateTime dt_end = Convert.ToDateTime("20" + sdate);
                                Common.left_day_future = dt_end.Subtract(dt_now).Days;

                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    Common.target.EndDate = sdate;
                                    Common.target.LeftDay = dt_end.Subtract(dt_now).Days.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // On a parse failure, both the stored expiration and the days left are
                        // reset, so the next call with a valid date recomputes them.
                        Common.end_date_future = "";
                        Common.left_day_future = 0;
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "Symbol=" + symbol + " EndDate=" + sEnd_date });
                    }

                    // For stock/TWF underlyings, the main display name follows the future
                    // contract. For other underlyings, SubHot sets it from the hot contract.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        Common.target.Name = QuasaVan.Util.GetProductShowName(Common.target_symbol_future);
                    }

                    StrategyOrder.ChangePositionEnableAnalysis();
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// The new symbol is stored before the connection check. While disconnected, the call ends
        /// there, and the connect handler later subscribes whatever symbol is stored.
        /// </summary>
        public void SubUnderlying(string symbol)
        {
            try
            {
                if (Common.target_symbol_underlying != symbol)
                {
                    Common.target_symbol_underlying = symbol;

                    if (!this.tcoreIsConnected)
                        return;

                    {
                        if (!list_sub_quote.Contains(Common.target_symbol_underlying))
                        {
                            QuasaVan.Quote.SubSymbol(QuoteAPI, 1, Common.target_symbol_underlying);
                            list_sub_quote.Add(Common.target_symbol_underlying);
                        }

                        // Greeks for the underlying itself are requested here only for stock/TWF
                        // underlyings.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            if (!list_sub_greek.Contains(Common.target_symbol_underlying))
                            {
                                QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                                list_sub_greek.Add(Common.target_symbol_underlying);
                            }
                        }

                        // The expiration is formatted as in SubFuture, but it is recomputed on
                        // every call, with no comparison against a stored value.
                        string sEnd_date = QuasaVan.Util.GetExpirationDate(symbol);
                        try
                        {
                            if (sEnd_date.Length >= 8)
                            {
                                string sdate = sEnd_date.Substring(2, 2) + "/" + sEnd_date.Substring(4, 2) + "/" + sEnd_date.Substring(6, 2);
                                DateTime sysdate = DateTime.Now;
                                sysdate = sysdate.AddSeconds(Common.diff_servertime);
                                DateTime dt_now = Convert.ToDateTime(sysdate.ToString("yyyy/MM/dd"));
                                DateTime dt_end = Convert.ToDateTime("20" + sdate);
                                Common.target.EndDate_Underlying = sdate;
                                Common.target.LeftDay_Underlying = dt_end.Subtract(dt_now).Days.ToString();
                            }
                        }
                        catch (Exception err)
                        {
                            Common.target.EndDate_Underlying = "";
                            Common.target.LeftDay_Underlying = "0";
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "Symbol=" + symbol + " EndDate=" + sEnd_date });
                        }

                        // For stock/TWF underlyings, the name comes from lookup entries whose
                        // first field equals the symbol; the last match wins. If entries exist but
                        // none matches, the previous Name_Underlying is left in place. Other
                        // underlyings use the product show name.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            List<string> list = QuasaVan.Quote.SymbolLookup(QuoteAPI, 0, Common.target_symbol_underlying);
                            if (list.Count > 0)
                            {
                                foreach (string s in list)
                                {
                                    string[] ss = s.Split(',');
                                    if (ss.Length > 1 && ss[0] == Common.target_symbol_underlying)
                                    {
                                        Common.target.Name_Underlying = ss[1];
                                    }
                                }
                            }
                            else
                            {
                                Common.target.Name_Underlying = QuasaVan.Util.GetProductShowName(Common.target_symbol_underlying);
                            }
                        }
                        else
                        {
                            Common.target.Name_Underlying = QuasaVan.Util.GetProductShowName(Common.target_symbol_underlying);
                        }                        

                        QuasaVan.DataObject param = new QuasaVan.DataObject();
                        param.Symbol = Common.target_symbol_underlying;
                        param.SecurityName = Common.target.Name_Underlying;
                        I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol1");
                        I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol2");

                        // Run after the symbol switch so the position shown belongs to the new
                        // underlying.
                        UpdatePositionValue();
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        public void SubHot(string symbol)
        {
            try
            {
                // The hot symbol is stored and subscribed before the connection check, and its
                // greeks are requested only for a TC.F. underlying that is not TWF. Only the
                // expiration lookup and the broadcasts wait for a connection.
                if (Common.target_symbol_hot != symbol)
                {
                    Common.target_symbol_hot = symbol;
                    {
                        if (!list_sub_quote.Contains(Common.target_symbol_hot))
                        {
                            QuasaVan.Quote.SubSymbol(QuoteAPI, 1, Common.target_symbol_hot);
                            list_sub_quote.Add(Common.target_symbol_hot);
                        }
                        if (Common.target_symbol_underlying.StartsWith("TC.F.") && !Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            if (!list_sub_greek.Contains(Common.target_symbol_hot))
                            {
                                QuasaVan.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                                list_sub_greek.Add(Common.target_symbol_hot);
                            }
                        }
                    }

                    Common.target.Name = QuasaVan.Util.GetProductShowName(Common.target_symbol_hot);

                    if (!this.tcoreIsConnected)
                        return;

                    // Unlike SubFuture and SubUnderlying, the expiration here is read straight
                    // from QuoteAPI instead of through QuasaVan.Util.
                    string sEnd_date = QuoteAPI.GetExpirationDate(symbol);
                    I4Framework.Func.SystemLogger(Define.LogStatus.Success, this, new string[] { "[SubHot] GetExpirationDate " + symbol + " enddate=" + sEnd_date });
                    try
                    {
                        // A short expiration string is only logged. EndDate and LeftDay keep their
                        // previous values, which differs from the exception path that blanks them.
                        if (sEnd_date.Length >= 8)
                        {
                            string sdate = sEnd_date.Substring(2, 2) + "/" + sEnd_date.Substring(4, 2) + "/" + sEnd_date.Substring(6, 2);
                            DateTime sysdate = DateTime.Now;
                            sysdate = sysdate.AddSeconds(Common.diff_servertime);
                            DateTime dt_now = Convert.ToDateTime(sysdate.ToString("yyyy/MM/dd"));
                            DateTime dt_end = Convert.ToDateTime("20" + sdate);
                            Common.target.EndDate = sdate;
                            Common.target.LeftDay = dt_end.Subtract(dt_now).Days.ToString();
                        }
                        else
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "EndDate invalid!!  Symbol=" + symbol + " EndDate=" + sEnd_date });
                        }
                    }
                    catch (Exception err)
                    {
                        Common.target.EndDate = "";
                        Common.target.LeftDay = "0";
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
                        I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "Symbol=" + symbol + " EndDate=" + sEnd_date });
                    }

                    QuasaVan.DataObject param = new QuasaVan.DataObject();
                    param.Symbol = Common.target_symbol_hot;
                    param.SecurityName = Common.target.Name;
                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "ChangeSymbol1");
                    // Besides ChangeSymbol1, the hot contract is also sent to the
                    // TimeTable_ChangeSymbol group.
                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, param, "TimeTable_ChangeSymbol");
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void ClearData_Hot()
        {
            try
            {
                // Resets every hot-side text field to "-" and the volumes to 0. The next quote or
                // greeks callback for the matching symbol refills them.
                Common.target.BestBuyPrice = "-";
                Common.target.BestSellPrice = "-";
                Common.target.Change = "-";
                Common.target.ChangePercent = "-";
                Common.target.Delta = "-";
                Common.target.HighPrice = "-";
                Common.target.LowPrice = "-";
                Common.target.MarketPosition = "-";
                Common.target.Month = "-";
                Common.target.Name = "-";
                Common.target.Position = "-";
                Common.target.Time = "-";
                Common.target.TradingPrice = "-";
                Common.target.TradingVolume = 0;
                Common.target.EndDate = "-";
                Common.target.LeftDay = "-";
                Common.target.BuyVolume = 0;
                Common.target.SellVolume = 0;
                Common.target.IV = "-";
                Common.target.HV20 = "-";
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void ClearData_Underlying()
        {
            try
            {
                // Besides blanking the underlying row, this resets the cached high and low to 0
                // and pushes them to TQuote.self whenever it exists. The quote path, by contrast,
                // does so only when list_price has entries.
                Common.target.Change_Underlying = "-";
                Common.target.ChangePercent_Underlying = "-";
                Common.target.HighPrice_Underlying = "-";
                Common.target.LowPrice_Underlying = "-";
                Common.target.Name_Underlying = "-";
                Common.target.Time_Underlying = "-";
                Common.target.TradingPrice_Underlying = "-";
                Common.target.TradingVolume_Underlying = 0;
                Common.target.EndDate_Underlying = "-";
                Common.target.LeftDay_Underlying = "-";
                Common.target.BuyVolume_Underlying = 0;
                Common.target.SellVolume_Underlying = 0;
                Common.target.IV_Underlying = "-";
                Common.target.HV20_Underlying = "-";
                m_high = 0;
                m_low = 0;
                if (TQuote.self != null)
                {
                    TQuote.self.SetHighLowPrice(m_high, m_low);
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void ClearData_Future()
        {
            try
            {
                // MarketPosition is blanked here as well as in ClearData_Hot, so either clear
                // resets it.
                Common.target.BestBuyPrice_Future = "-";
                Common.target.BestSellPrice_Future = "-";
                Common.target.MarketPosition = "-";
                Common.target.Name_Future = "-";
                Common.target.TradingPrice_Future = "-";
                Common.target.EndDate_Future = "-";
                Common.target.ReferencePrice_Future = "-";
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void image_techchart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // btn_techline_Click reads neither of its arguments, so passing null for both is
            // enough.
            btn_techline_Click(null, null);
        }

        /// <summary>
        /// 其他Framework訊息的處理
        /// </summary>
        /// <param name="sender">訊息發出者的物件</param>
        /// <param name="MsgType">訊息類型</param>
        /// <param name="MsgData">訊息內容</param>
        /// <param name="Group">訊息群組</param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {

        }

        /// <summary>
        /// Shows the selected account's position in the underlying, or 0 when there is no account
        /// entry or no position for that symbol.
        /// </summary>
        private void UpdatePositionValue()
        {
            try
            {
                if (Common.m_trade_account != null)
                {
                    Common.target.Position_Underlying = 0;
                    Common.target.Available_Underlying = 0;

                    // Positions are keyed by "BrokerID-Account" and then by symbol, so both
                    // lookups must succeed before a quantity is read.
                    string acc_key = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                    
                    if (AccountSelector.dict_account_position.ContainsKey(acc_key) && AccountSelector.dict_account_position[acc_key].ContainsKey(Common.target_symbol_underlying))
                    {
                        int pos = AccountSelector.dict_account_position[acc_key][Common.target_symbol_underlying].Quantity;
                        int use = AccountSelector.dict_account_position[acc_key][Common.target_symbol_underlying].LongFrozen;
                        // Side 2 turns the quantity negative. For example, Quantity 10 with
                        // LongFrozen 3 gives position 10 and available 7 on side 1, and position
                        // −10 and available −13 on side 2.
                        if(AccountSelector.dict_account_position[acc_key][Common.target_symbol_underlying].Side == 2)
                        {
                            pos *= -1;
                        }
                        int avai = pos - use;
                        Common.target.Position_Underlying = pos;
                        Common.target.Available_Underlying = avai;
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        public void SubUDQuote(string symbol)
        {
            try
            {
                // When Common.enableSubUDQuote is off, nothing is stored or subscribed, and
                // target_symbol_hotMonth keeps its old value.
                if (Common.enableSubUDQuote)
                {
                    // The month is stored even when it is empty. An empty value skips the
                    // subscription and makes a later UnSubUDQuote do nothing.
                    Common.target_symbol_hotMonth = symbol;

                    if (Common.target_symbol_hotMonth != "")
                    {
                        // The symbol, SecurityType 9 and ExtParam here must match UnSubUDQuote's
                        // exactly, so the unsubscribe addresses the same request. The "UD.AEQ."
                        // prefix is also what the quote handler filters on.
                        TCQuoteWrapperAPILib.DataParameters data = new TCQuoteWrapperAPILib.DataParameters();
                        data.Symbol = "UD.AEQ." + Common.target_symbol_hotMonth;
                        data.SecurityType = 9;
                        data.ExtParam = "TargetSymbol=" + Common.target_symbol_hotMonth + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                        // Data type 7 is the same value that QuoteAPI_OnQuoteData reads as a
                        // UsedefQuote, so this subscription feeds the moving-average branch.
                        QuoteAPI.SubQuote(7, data);
                        I4Framework.Func.SystemLogger(Define.LogStatus.Normal, this, new string[] { "SubQuote DATA_USEDEF_QUOTE " + Common.target_symbol_hotMonth });
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void UnSubUDQuote()
        {
            try
            {
                // An empty hot month means no user-defined quote is active, so a second call after
                // the one that cleared it does nothing.
                if (Common.target_symbol_hotMonth != "")
                {
                    TCQuoteWrapperAPILib.DataParameters data = new TCQuoteWrapperAPILib.DataParameters();
                    data.Symbol = "UD.AEQ." + Common.target_symbol_hotMonth;
                    data.SecurityType = 9;
                    data.ExtParam = "TargetSymbol=" + Common.target_symbol_hotMonth + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                    QuoteAPI.UnsubQuote(7, data);
                    I4Framework.Func.SystemLogger(Define.LogStatus.Normal, this, new string[] { "UnsubQuote DATA_USEDEF_QUOTE " + Common.target_symbol_hotMonth });

                    // Zeroing the six averages and sending OptionTrader_SetHelpStraregy lets
                    // listeners drop values that no longer belong to any subscribed month.
                    Common.target.MA5_Underlying = 0;
                    Common.target.MA10_Underlying = 0;
                    Common.target.MA20_Underlying = 0;
                    Common.target.GVX_MA3_Underlying = 0;
                    Common.target.GVX_MA5_Underlying = 0;
                    Common.target.GVX_MA10_Underlying = 0;
                    I4Framework.Func.SendMessage(this, Define.MessageType.Quote, null, "OptionTrader_SetHelpStraregy");

                    // Cleared last, because the parameters above are built from the stored month.
                    Common.target_symbol_hotMonth = "";
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
    }
}
