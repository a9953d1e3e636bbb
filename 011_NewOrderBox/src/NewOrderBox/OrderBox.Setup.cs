/*
 * Builds the order ticket, routes framework messages into it, and keeps its quote and account
 * state current. The constructors bind the contract lookup list and the lower quote-grid rows,
 * then load the ticket through SetData. Quotes take a fixed path: Connect creates the quote API
 * once and connects, the link-up message posts SubscribeProduct, and each real-time quote is
 * posted to the Dispatcher and into UpdateQuote, which fills orderData and symbolData. ClearData
 * arms needSetPrice, so the first quote after a symbol change resets the price once. An account
 * change runs the combobox selection, the position sum, the order-type matrix read and the
 * order-type list rebuild, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using QuasaVan;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;

namespace NewOrderBox
{
    /// <summary>
    /// The order ticket's state, its construction and message handler, its quote connection, and the
    /// account, position and order-type lookups the other OrderBox files call.
    /// </summary>
    public partial class OrderBox : UserControl
    {
        #region fields
        /// <summary>
        /// The ticket's bound values. The quote and subscribe paths return early while this is
        /// null; the account, position and message paths do not check it, so a null one ends in
        /// their catch, which only logs.
        /// </summary>
        private OrderBoxData orderData;
        /// <summary>Depth levels 1-4 of the symbol's quote; rows 5-8 of grid_quote show them.</summary>
        private FiveData symbolData = new FiveData();
        /// <summary>
        /// Items of textBox_contract, which the constructor binds to it.
        /// </summary>
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        /// <summary>
        /// Created once by Connect and kept for the box's life; UnSubProduct does nothing while it
        /// is null.
        /// </summary>
        private TCQuoteAPIEx QuoteAPI;
        /// <summary>Order types and their times in force ("LIMIT" -> ROD, IOC ...) of the exchange and of the synthetic engine.</summary>
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix_synthetic = new Dictionary<string, List<string>>();
        /// <summary>Symbols subscribed by this box (UnSubAll drops them).</summary>
        private List<string> m_list_subSymbol = new List<string>();
        private Dictionary<string, string> Dic_quotesymbol = new Dictionary<string, string>();

        internal string m_symbol;
        private string m_account = "", m_brokerid = "", symbol_underlying = "";
        private string m_delta = "", m_end_date = "";
        private string textprice = "", price = "0", OrderType, PageSelectedValue = "1";
        private string NewOrderBox_Jalrelor, NewOrderBox_BondsSetting;
        private int m_side, m_type, m_covered, m_orderType, m_OrderTypeSelect, ordertype;
        /// <summary>
        /// m_left_day stays -1 until a quote brings a parsable end date; UpdateQuote's expiry test
        /// needs 0 or more, so -1 keeps the notice hidden.
        /// </summary>
        private int m_left_day = -1, m_long_qty, m_short_qty, qtymin = 1, sliceqtymin = 1;
        private int price_list_flag, listResultCount = 20, PageCount, TotalCount;
        /// <summary>
        /// -1 until a NewOrderBox_UpdateEnableCoverQty message arrives; an unparsable message sets
        /// it to 0, because int.TryParse writes 0 on failure.
        /// </summary>
        private int enable_cover_qty_underlying = -1;
        private int nowenable, nowtype, nowqty = 1;
        private int now_iceberg_enable, now_iceberg_type, now_iceberg_qty = 1, now_iceberg_ratio = 1;
        /// <summary>
        /// The raw bid and ask of the last quote, before display conversion; ClearData sets them to
        /// 0.
        /// </summary>
        private long m_ask, m_bid;
        private decimal m_priceInterval;
        /// <summary>
        /// needSetPrice is armed by ClearData and consumed by the first matching quote; acclock
        /// makes NewOrderBox_ChangeAccount messages ignored.
        /// </summary>
        private bool needSetPrice, auto_close_order_window, AutoHide, acclock, symbollock, isDoSymbolLookup, isComboboxAccountDropDown;
        #endregion

        #region INI (kernel32)
        /// <summary>
        /// Win32 INI readers. GetPrivateProfileString returns the number of characters copied into
        /// the buffer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] value, int size, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);
        /// <summary>
        /// GetPrivateProfileSection fills the buffer with the section's key=value strings, each
        /// ended by a null character and the list ended by a second null.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string section, IntPtr keyValue, int size, string filePath);
        #endregion

        /// <summary>The ticket the host shows when it starts the order box as an app: no account or symbol yet.</summary>
        public OrderBox() : this(0, "", "", "", 0, 1)
        {
            // The chained constructor body, including SetData, runs before this line, so the trade
            // API is initialised only after the ticket is first loaded.
            MutilControl.InitTradeAPI();
        }

        /// <summary>type 0 limit / 1 market / 2 cover, for an account (broker, account) and a symbol.</summary>
        public OrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0", bool SymLock = false)
        {
            // Must come first: grid_quote and textBox_contract exist only after
            // InitializeComponent.
            InitializeComponent();
            // Both settings fall back to "0" when the global store has no value.
            NewOrderBox_Jalrelor = Func.GetAppGlobalPermanentData("NewOrderBox_Jalrelor", "0", false);
            NewOrderBox_BondsSetting = Func.GetAppGlobalPermanentData("NewOrderBox_BondsSetting", "0", false);
            textBox_contract.ItemsSource = symbolList;
            // Only cells in row 5 and below get symbolData; the rows above keep whatever
            // DataContext they inherit.
            foreach (FrameworkElement cell in grid_quote.Children)
            {
                if (Grid.GetRow(cell) >= 5)
                {
                    cell.DataContext = symbolData;
                }
            }
            // Called last, so the bindings set above already point at the lists and symbolData
            // that SetData and the quotes fill.
            SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price, SymLock);
        }

        /// <summary>
        /// NewOrderBox_ChangeSymbol (a DataObject) loads its symbol unless the symbol is locked;
        /// NewOrderBox_ChangeAccount ("BrokerID-Account") selects that account unless the account is locked;
        /// NewOrderBox_OnAccountUpdate (the data type) reloads the accounts (1, 31) or the position (6, 7);
        /// NewOrderBox_UpdateEnableCoverQty (a number) is the underlying's quantity free for covered opening; while the
        /// lock grid shows (DoCoverQty), the symbol's locked shares: the most to unlock, and the long held beyond them the most to lock.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null or non-string Group matches no case, so such a message does nothing.
                switch (Group as string)
                {
                    case "NewOrderBox_ChangeSymbol":
                        {
                            QuasaVan.DataObject data = MsgData as QuasaVan.DataObject;
                            // The symbol lock is read from textBox_contract.IsEnabled here, not
                            // from symbollock.
                            if (data == null || !textBox_contract.IsEnabled)
                                return;
                            // Only a different symbol drops the old subscriptions and clears the
                            // quote state; the same symbol reloads without ClearData, so its
                            // prices and notices stay.
                            if (m_symbol != data.Symbol)
                            {
                                UnSubProduct();
                                UnSubAll();
                                ClearData();
                            }
                            // The pushed symbol is loaded with quantity 0, no underlying, order
                            // type 0 and price "0", keeping the current type, account and side.
                            SetData(m_type, m_account, m_brokerid, data.Symbol, 0, m_side, "", null, 0, "0", symbollock);
                        }
                        break;
                    case "NewOrderBox_ChangeAccount":
                        {
                            ADIAccount acc;
                            if (acclock || MsgData == null)
                                return;
                            // The key is looked up among single accounts first, then among account
                            // groups; an unknown key changes nothing.
                            if (MutilControl.accountMap.TryGetValue(MsgData.ToString(), out acc) || MutilControl.accountGroupMap.TryGetValue(MsgData.ToString(), out acc))
                            {
                                // orderData gets the new account before UpdateComboboxAccount,
                                // because that method selects the item whose Tag matches
                                // orderData's "BrokerID-Account".
                                m_brokerid = orderData.BrokerID = acc.BrokerID;
                                m_account = orderData.Account = acc.Account;
                                // The order matters. The combobox may fall back to the first shown
                                // account and overwrite orderData. The matrix reads
                                // orderData.BrokerID and Account. RestoreOrderTypeOption rebuilds
                                // the list from the matrix just read, so it must come after
                                // GetOrderTypeMatrix.
                                UpdateComboboxAccount("NewOrderBox_ChangeAccount");
                                UpdatePositionQty(MsgData.ToString());
                                ShowHideLock(m_brokerid, m_account, m_symbol);
                                GetOrderTypeMatrix();
                                RestoreOrderTypeOption();
                            }
                        }
                        break;
                    case "NewOrderBox_OnAccountUpdate":
                        {
                            // A null MsgData converts to 0, which matches neither branch;
                            // non-numeric data throws and is only logged by the catch.
                            int dataType = Convert.ToInt32(MsgData);
                            if (dataType == 1 || dataType == 31)
                            {
                                // The reload starts the box's data afresh; subscribing again brings the quote back into it.
                                SetData(m_type, m_account, m_brokerid, m_symbol, 0, m_side, symbol_underlying, null, ordertype, price, symbollock);
                                Connect();
                            }
                            else if (dataType == 6 || dataType == 7)
                            {
                                // Uses orderData's account key, not the m_ fields, so a fallback
                                // account chosen by the combobox is the one summed.
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                        }
                        break;
                    case "NewOrderBox_UpdateEnableCoverQty":
                        // Convert.ToString(null) gives "", which parses to nothing and leaves 0.
                        int.TryParse(Convert.ToString(MsgData), out enable_cover_qty_underlying);
                        if (LockGrid.Visibility == Visibility.Visible)
                        {
                            orderData.MAXUnLockVolumn = enable_cover_qty_underlying.ToString();
                            // With SumBuyQty 1000 and 300 shares locked: MAXUnLockVolumn "300" and
                            // MaxLockVolumn "700". If the locked count exceeds the long, the
                            // result is negative.
                            orderData.MaxLockVolumn = (orderData.SumBuyQty - enable_cover_qty_underlying).ToString();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region quote
        /// <summary>Creates and connects the box's quote API once; later calls subscribe the current symbol.</summary>
        private void Connect()
        {
            try
            {
                // The events are attached only on the first call, so each quote arrives once per
                // box.
                if (QuoteAPI == null)
                {
                    QuoteAPI = new TCQuoteAPIEx();
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    // Subscribing does not happen here; it waits for the 2,1 command message. The
                    // host defaults to "." and the system name to "".
                    QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
                }
                else
                {
                    SubscribeProduct();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // 2,1: the quote link is up, so the symbol can be subscribed.
            if (MsgType == 2 && MsgCode == 1)
            {
                // Posted through the Dispatcher so SubscribeProduct runs on the control's thread,
                // at Background priority.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SubscribeProduct));
            }
        }

        private void SubscribeProduct()
        {
            try
            {
                // With no symbol loaded there is nothing to subscribe, and nothing is recorded.
                if (orderData == null || string.IsNullOrEmpty(orderData.Symbol))
                    return;
                SubscribeSymbol();
                // Each symbol is recorded once, however often subscribing repeats.
                if (!m_list_subSymbol.Contains(orderData.Symbol))
                    m_list_subSymbol.Add(orderData.Symbol);
                if (!string.IsNullOrEmpty(symbol_underlying))
                {
                    SubscribeUnderlying();
                    if (!m_list_subSymbol.Contains(symbol_underlying))
                        m_list_subSymbol.Add(symbol_underlying);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Drops the current symbol's and its underlying's subscriptions.</summary>
        public void UnSubProduct()
        {
            try
            {
                // Without a quote API this box subscribed nothing, so there is nothing to drop.
                if (QuoteAPI == null || orderData == null || string.IsNullOrEmpty(orderData.Symbol))
                    return;
                // Only the subscriptions are dropped; m_list_subSymbol keeps its entries.
                UnSubQuoteUpdate();
                if (!string.IsNullOrEmpty(symbol_underlying))
                {
                    UnSubQuoteUpdate_underlying();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            TCQuoteWrapperAPILib.QuoteData quote = QuoteData as TCQuoteWrapperAPILib.QuoteData;
            // Only real-time data that really is a QuoteData is shown; other data types and shapes
            // are ignored.
            if (DataType == Defines.DATA_TYPE_REALTIME && quote != null)
            {
                // The quote is captured now but handled later. UpdateQuote checks the symbol
                // again, because the ticket may have changed symbol in between.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateQuote(quote)));
            }
            else if (DataType == Defines.DATA_OPTION_GREEKS && QuoteData is TCQuoteWrapperAPILib.OptionGreeks greeks)
            {
                // The delta the notices show (ShowGreek, the out-of-the-money notice): scaled by 10^10 and in
                // percent, as 005's box reads it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // long.MinValue marks no delta and gives "". Example: 45,000,000,000 / 10^10 =
                    // 4.5, and / 100 = 0.045, which gives "0.0450".
                    if (orderData != null && greeks.Symbol == orderData.Symbol)
                        m_delta = greeks.Delta == long.MinValue ? "" : string.Format("{0:F4}", Math.Round((decimal)greeks.Delta / 10000000000 / 100, 4));
                }));
            }
        }

        /// <summary>
        /// Shows a real-time quote of the ticket's symbol: last, limits, best bid/ask and depth levels 1-4,
        /// the expiry notice within 6 days of the end date, and, on the first quote after a load, the prices
        /// the order type takes from the quote.
        /// </summary>
        private void UpdateQuote(TCQuoteWrapperAPILib.QuoteData quote)
        {
            try
            {
                // Drops quotes of a symbol the ticket no longer shows.
                if (orderData == null || quote.Symbol != orderData.Symbol)
                    return;
                string symbol = quote.Symbol;
                // Raw longs are kept for the checks; the fields below get display strings through
                // Util.ConvertToDisplay.
                m_ask = quote.Ask;
                m_bid = quote.Bid;
                orderData.TradingPrice = Util.ConvertToDisplay(symbol, quote.TradingPrice);
                orderData.ReferencePrice = Util.ConvertToDisplay(symbol, quote.ReferencePrice);
                orderData.UpperLimitPrice = Util.ConvertToDisplay(symbol, quote.UpperLimitPrice);
                orderData.LowerLimitPrice = Util.ConvertToDisplay(symbol, quote.LowerLimitPrice);
                orderData.HighPrice = Util.ConvertToDisplay(symbol, quote.HighPrice);
                orderData.LowPrice = Util.ConvertToDisplay(symbol, quote.LowPrice);
                orderData.OpeningPrice = Util.ConvertToDisplay(symbol, quote.OpeningPrice);
                orderData.Bid = Util.ConvertToDisplay(symbol, quote.Bid);
                orderData.Ask = Util.ConvertToDisplay(symbol, quote.Ask);
                orderData.BidVolume = quote.BidVolume;
                orderData.AskVolume = quote.AskVolume;

                // Depth levels go through DepthPrice, which blanks empty levels; the top-level Bid
                // and Ask above are converted directly, without that blanking.
                symbolData.Bid1 = DepthPrice(symbol, quote.Bid1);
                symbolData.Bid2 = DepthPrice(symbol, quote.Bid2);
                symbolData.Bid3 = DepthPrice(symbol, quote.Bid3);
                symbolData.Bid4 = DepthPrice(symbol, quote.Bid4);
                symbolData.Ask1 = DepthPrice(symbol, quote.Ask1);
                symbolData.Ask2 = DepthPrice(symbol, quote.Ask2);
                symbolData.Ask3 = DepthPrice(symbol, quote.Ask3);
                symbolData.Ask4 = DepthPrice(symbol, quote.Ask4);
                symbolData.BidVolume1 = quote.BidVolume1;
                symbolData.BidVolume2 = quote.BidVolume2;
                symbolData.BidVolume3 = quote.BidVolume3;
                symbolData.BidVolume4 = quote.BidVolume4;
                symbolData.AskVolume1 = quote.AskVolume1;
                symbolData.AskVolume2 = quote.AskVolume2;
                symbolData.AskVolume3 = quote.AskVolume3;
                symbolData.AskVolume4 = quote.AskVolume4;
                // Called after every level is set, so the shown rows match the whole quote.
                ShowHideBidAsk();

                DateTime endDate;
                // EndDate must print as yyyyMMdd. Otherwise m_end_date and m_left_day keep their
                // earlier values, which ClearData resets on a symbol change.
                if (DateTime.TryParseExact(quote.EndDate.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
                {
                    m_end_date = endDate.ToString("yyyy/MM/dd");
                    // The whole days left: 0 on the end date itself, negative after it.
                    m_left_day = (endDate - DateTime.Today).Days;
                }
                // The window is 0 to 6 days inclusive: 6 days left shows the notice, 7 hides it.
                // Only symbols starting "TC.F." or "TC.O." get it.
                if (m_left_day >= 0 && m_left_day <= 6 && (symbol.StartsWith("TC.F.") || symbol.StartsWith("TC.O.")))
                {
                    ShowExpiryWarning();
                }
                else
                {
                    HideExpiryWarning();
                }

                if (needSetPrice)
                {
                    // Cleared before the reset, so only the first quote after ClearData moves the
                    // price; later quotes leave the user's price alone.
                    needSetPrice = false;
                    ResetPriceByOrderType();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>A depth price as shown; "" where the level is empty, so its row collapses.</summary>
        private static string DepthPrice(string symbol, long value)
        {
            // long.MinValue marks an empty level.
            return value == long.MinValue ? "" : Util.ConvertToDisplay(symbol, value);
        }

        /// <summary>Forgets the previous symbol's quote state (prices the checks compare with, notices).</summary>
        public void ClearData()
        {
            m_ask = 0;
            m_bid = 0;
            m_delta = "";
            m_end_date = "";
            m_left_day = -1;
            // Arms the one-time price reset that the next matching quote performs.
            needSetPrice = true;
            HideExpiryWarning();
            HideGreek();
            ClearFiveData();
        }

        private void ClearFiveData()
        {
            // Blank prices and zero volumes make every depth row collapse until a quote arrives.
            symbolData.Bid1 = symbolData.Bid2 = symbolData.Bid3 = symbolData.Bid4 = "";
            symbolData.Ask1 = symbolData.Ask2 = symbolData.Ask3 = symbolData.Ask4 = "";
            symbolData.BidVolume1 = symbolData.BidVolume2 = symbolData.BidVolume3 = symbolData.BidVolume4 = 0;
            symbolData.AskVolume1 = symbolData.AskVolume2 = symbolData.AskVolume3 = symbolData.AskVolume4 = 0;
            ShowHideBidAsk();
        }
        #endregion

        #region accounts, positions, order types
        /// <summary>
        /// Selects the account of orderData in combobox_account, else the first shown one, and takes the
        /// selected account into orderData.
        /// </summary>
        public void UpdateComboboxAccount(string from)
        {
            try
            {
                // The same "BrokerID-Account" form as the Tags and the accountMap keys.
                string key = orderData.BrokerID + "-" + orderData.Account;
                // Hidden items are never chosen, even when their Tag matches.
                List<ComboBoxItem> shown = combobox_account.Items.Cast<ComboBoxItem>().Where(i => i.Visibility == Visibility.Visible).ToList();
                // Falls back to the first shown account; with none shown, SelectedItem becomes
                // null.
                ComboBoxItem selected = shown.FirstOrDefault(i => i.Tag.ToString() == key) ?? shown.FirstOrDefault();
                combobox_account.SelectedItem = selected;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UpdateComboboxAccount] from=" + from + " account=" + (selected == null ? "" : selected.Tag.ToString()));
                if (selected == null)
                    return;
                ADIAccount acc;
                // After a fallback, orderData takes the fallback account; m_brokerid and m_account
                // are not changed here.
                if (MutilControl.accountMap.TryGetValue(selected.Tag.ToString(), out acc) || MutilControl.accountGroupMap.TryGetValue(selected.Tag.ToString(), out acc))
                {
                    orderData.BrokerID = acc.BrokerID;
                    orderData.Account = acc.Account;
                    orderData.AccountName = acc.AccountName;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The net position of the symbol in an account ("BrokerID-Account"), summed over a group's members.</summary>
        private void UpdatePositionQty(string accountKey)
        {
            try
            {
                int qty = 0;
                // A group key expands into its member keys; any other key counts as a single
                // account.
                List<string> accounts = MutilControl.accountGroupDetail.ContainsKey(accountKey) ? MutilControl.accountGroupDetail[accountKey] : new List<string> { accountKey };
                foreach (string account in accounts)
                {
                    List<PositionData> positions;
                    if (MutilControl.dict_position.TryGetValue(account, out positions))
                    {
                        // Searches a copy of the list and takes only the first entry with the
                        // symbol in each account.
                        PositionData pd = positions.ToList().FirstOrDefault(p => p.Symbol == orderData.Symbol);
                        if (pd != null)
                            qty += pd.Qty;
                    }
                }
                // Members holding +5 and -8 give qty -3, so SumBuyQty is 0 and SumSellQty is 3.
                orderData.SumBuyQty = qty > 0 ? qty : 0;
                orderData.SumSellQty = qty < 0 ? -qty : 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Reads the order types the account may use on the symbol, at the exchange (0) and in the synthetic engine (1).</summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                // Cleared first, so a missing trade API or a failed read leaves no stale order
                // types.
                dict_orderTypeMatrix.Clear();
                dict_orderTypeMatrix_synthetic.Clear();
                if (MutilControl.TradeAPI == null)
                    return;
                // Kind 0 fills the exchange matrix and kind 1 the synthetic one. Both read
                // m_symbol, not orderData.Symbol.
                FillOrderTypeMatrix(MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, m_symbol, 0), dict_orderTypeMatrix);
                FillOrderTypeMatrix(MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, m_symbol, 1), dict_orderTypeMatrix_synthetic);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] symbol=" + m_symbol + " types=" + string.Join(",", dict_orderTypeMatrix.Keys));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>"TYPE:TIF,TIF;TYPE:..." into TYPE -> [TIF, ...], upper case.</summary>
        private static void FillOrderTypeMatrix(string matrix, Dictionary<string, List<string>> dict)
        {
            // "limit:rod,ioc;market:ioc" gives LIMIT -> [ROD, IOC] and MARKET -> [IOC]. An empty
            // piece, such as one after a trailing ';', is skipped. A repeated type overwrites the
            // earlier one. A piece without ':' throws, which the caller catches.
            foreach (string str in matrix.ToUpper().Split(';'))
            {
                if (str != "")
                {
                    string[] pair = str.Split(':');
                    dict[pair[0]] = pair[1].Split(',').ToList();
                }
            }
        }

        /// <summary>
        /// Rebuilds the order type list from the matrix and selects the user's preferred price type
        /// (m_OrderTypeSelect, from the trade preferences); the selection handler then sets the rest.
        /// </summary>
        private void RestoreOrderTypeOption()
        {
            // All the work happens in LoadOrderTypeComboxDataNew.
            LoadOrderTypeComboxDataNew();
        }

        /// <summary>Makes sure an order type and a shown time in force are selected.</summary>
        private void SetOrderTypeAndTimeInForce()
        {
            try
            {
                // Picks the first type only when nothing is selected and the list is not empty.
                if (combobox_OrderType.SelectedIndex < 0 && combobox_OrderType.Items.Count > 0)
                {
                    combobox_OrderType.SelectedIndex = 0;
                }
                ComboBoxItem tif = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                // A selected time in force that is now hidden is replaced by the first visible
                // one, or by null when none is visible.
                if (tif == null || tif.Visibility != Visibility.Visible)
                {
                    combobox_TimeInForce.SelectedItem = combobox_TimeInForce.Items.Cast<ComboBoxItem>().FirstOrDefault(i => i.Visibility == Visibility.Visible);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>Keeps the selected lookup page within 1..PageCount.</summary>
        private void CheckPageNum()
        {
            int page = 0;
            // Unparsable text gives 0, which the lower bound lifts to 1. With PageCount 3, "5"
            // becomes "3". With PageCount 0, every value becomes "1", because the lower bound is
            // applied last.
            int.TryParse(PageSelectedValue, out page);
            if (page > PageCount)
                page = PageCount;
            if (page < 1)
                page = 1;
            PageSelectedValue = page.ToString();
        }

        /// <summary>
        /// Ticking stop loss or take profit asks to confirm (unless "don't show again" was chosen) and enables
        /// the tick count; unticking disables it.
        /// </summary>
        private void checkBox_stopLossProfit_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            // Any sender other than checkBox_stopLoss is treated as the take-profit box.
            IntegerUpDown ticks = box == checkBox_stopLoss ? intUpDown_stopLoss : intUpDown_stopProfit;
            // The confirmation is skipped when the common property is "1".
            if (box.IsChecked == true && Func.GetAppCommonProperty("DontShowStopLossProfitOrderAlert", "0").ToString() != "1")
            {
                DialogWindow dialog = new DialogWindow();
                dialog.Owner = Window.GetWindow(this);
                // ShowDialog returns a nullable bool; anything but true, such as cancelling or
                // closing, unticks the box.
                if (dialog.ShowDialog() != true)
                {
                    box.IsChecked = false;
                }
            }
            // The tick count follows the box's final state, after any untick above.
            ticks.IsEnabled = box.IsChecked == true;
        }

        /// <summary>
        /// The iceberg default text for an account and symbol from IcebergSetting_default.ini, searched in the
        /// order of GetDefauleSlicedSetting: the account's section (else "ALL"), then the symbol, its product
        /// ("A.B.C.D.*"), and its kind (FUTURE, OPTION, STOCK, BOND, the repurchase prefixes). "" when none.
        /// </summary>
        private string GetDefauleIcebergSetting(string brokerid, string account, string symbol)
        {
            // The file name is appended directly, so AppManagerPath must already end with a
            // separator.
            string path = Prop.AppManagerPath + "IcebergSetting_default.ini";
            try
            {
                string[] sections = ReadSections(path);
                // ReadSections runs before the existence test; either a null result or a missing
                // file gives "".
                if (sections == null || !File.Exists(path))
                    return "";
                string section = brokerid + "-" + account;
                // Empty broker and account make "-", which falls back to "ALL", as does an account
                // with no section of its own.
                if (section == "-" || !sections.Any(s => s == section))
                    section = "ALL";
                string[] keys = ReadKeys(section, path);
                if (keys == null)
                    return "";
                List<string> parts = symbol.Split('.').ToList();
                // "TC.O.A.B.C" has five parts and gives "TC.O.A.B.*"; a symbol with fewer than
                // four parts is its own product.
                string product = parts.Count < 4 ? symbol : parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3] + ".*";
                // Keys are matched by substring, and the value is then read under the exact
                // symbol.
                if (keys.Any(s => s.Contains(symbol)))
                    return ReadValue(section, symbol, path, "");
                if (keys.Any(s => s.Contains(product)))
                    return ReadValue(section, product, path, "");
                string kind = "";
                // Tested as "TC.F" and "TC.O" without the trailing dot that UpdateQuote's expiry
                // test uses.
                if (symbol.StartsWith("TC.F"))
                    kind = "FUTURE";
                else if (symbol.StartsWith("TC.O"))
                    kind = "OPTION";
                else if (symbol.StartsWith("TC.S."))
                {
                    string stock_type = Util.GetBondsType(symbol);
                    if (stock_type == "")
                        kind = "STOCK";
                    else if (stock_type == "0")
                        kind = "BOND";
                    else if (stock_type == "1")
                    {
                        if (symbol.Contains("TC.S.SSE.204"))
                            return ReadValue(section, "TC.S.SSE.204", path, "");
                        if (symbol.Contains("TC.S.SZSE.131"))
                            return ReadValue(section, "TC.S.SZSE.131", path, "");
                    }
                }
                // The kind is read only when some key contains it.
                if (kind != "" && keys.Any(s => s.Contains(kind)))
                    return ReadValue(section, kind, path, "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Every miss, and every logged exception, ends here with "".
            return "";
        }
    }
}
