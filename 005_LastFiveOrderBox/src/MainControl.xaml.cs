/*
 * Drives a set of order-box windows from live quote data through static state shared by every
 * window and callback. ShowOrderBox and ChangeSymbol route a requested symbol in one of three
 * ways: to the windows already showing it, to the first unlocked window, or (ShowOrderBox only) to
 * a newly created window added to list_orderBox. The quote callback turns futures, stock and
 * option trade records and option Greeks into display strings. It builds a four-tick price ladder
 * on each side of the best bid and ask through GetTickPrice, then writes values and getColorType
 * colour codes into every window whose m_symbol matches. A trade-API callback rebuilds accountMap
 * from scratch on each account-modify notice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using QuasaVan;
using TCTradeWrapperAPILib;
using TCQuoteWrapperAPILib;
using I4Framework;
using Define = I4Framework.Define;

namespace LastFiveOrderBox
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Account records keyed by their Account string, refilled from index 0 upward by
        /// TradeAPI_OnAccountUpdate. ConcurrentDictionary allows reads from other threads while a
        /// refill writes to it, but a reader can see a partly rebuilt map.
        /// </summary>
        public static ConcurrentDictionary<String, ADIAccount> accountMap = new ConcurrentDictionary<String, ADIAccount>();
        /// <summary>
        /// Every window created by ShowOrderBox, in creation order. The order matters: the first
        /// unlocked window in this list is the one reused for a new symbol, and quote callbacks
        /// scan the whole list to find the windows that show an incoming symbol.
        /// </summary>
        public static List<OrderBoxWindow> list_orderBox = new List<OrderBoxWindow>();
        /// <summary>
        /// A null value makes ShowOrderBox start a quote connection thread. The handle is also
        /// passed to the unsubscribe calls in QuoteAPI_OnQuoteData.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// A null value makes ShowOrderBox start a trade connection thread.
        /// TradeAPI_OnAccountUpdate reads account records through this handle.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// This class only reads the list. Membership decides whether a request brings existing
        /// windows forward instead of switching one, and incoming quotes for symbols absent from it
        /// are unsubscribed and dropped.
        /// </summary>
        public static List<String> list_symbol = new List<string>();
        /// <summary>
        /// Starts true. ChangeOrderBoxConfirmCheckBoxStatus copies it onto every open window's
        /// checkbox, so changing it alone does not update the windows.
        /// </summary>
        public static Boolean ShowConfirmWindow = true;
        /// <summary>
        /// Holds the account from the most recent ShowOrderBox call. It is assigned before any
        /// routing, so it changes even when the call only brings an existing window forward.
        /// </summary>
        public static String m_account = null;
        /// <summary>
        /// Raised only when ShowOrderBox creates a window and never lowered. Its value is appended
        /// to the window name, so the first window is named "LastFiveOrderBox_ChangeSymbol1", the
        /// second "...2", and so on. Names stay distinct even if windows are removed elsewhere.
        /// </summary>
        private static int group_count = 0;
        public MainControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Routes a symbol to a window like ShowOrderBox, but with three differences: it passes
        /// side 0, starts no connections and leaves m_account alone. It also never creates a
        /// window, so when list_orderBox is empty or every window is locked the call has no visible
        /// effect.
        /// </summary>
        public static void ChangeSymbol(String symbol)
        {
            try
            {
                if (list_symbol.Contains(symbol))  // 報價已存在OrderBox_List中，直接展示前台視窗。
                {
                    // Every window whose m_symbol matches is activated, not just the first, so if
                    // two windows show the same symbol both come forward.
                    foreach (OrderBoxWindow orderbox in list_orderBox)
                    {
                        if (orderbox.m_symbol == symbol)
                        {
                            orderbox.Activate();
                        }
                    }
                    return;
                }
                foreach (OrderBoxWindow orderbox in list_orderBox)  // 如未存在，則將未鎖定的OrderBox切換至此報價。
                {
                    // Only the first unlocked window in list order is retargeted; the break stops
                    // later unlocked windows from switching too.
                    if (!orderbox.isLock)
                    {
                        orderbox.ChangeSymbol(symbol, 0);
                        break;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and not rethrown, so callers cannot
                // tell whether the switch happened.
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Brings a symbol into view with a preferred side and account. It first makes sure
        /// connections are being opened, then checks three options in order: windows already
        /// showing the symbol, the first unlocked window, and finally a new window. The side value
        /// goes to whichever window ends up holding the symbol; when only existing windows are
        /// activated, side is ignored.
        /// </summary>
        public static void ShowOrderBox(String symbol, int side, String account)  // 連動觸發時可能會沒有TradeAPI等連線資訊，需要額外判斷。
        {
            try
            {
                // Each connect call runs on its own new thread and is not awaited. Routing below
                // continues at once while QuoteAPI or TradeAPI may still be null, and a repeat
                // call made before the field is set starts another thread.
                if (QuoteAPI == null)
                    new Thread(() => { Module.connectTCoreService(QuasaVan.Define.ConnectType.Quote); }).Start();
                if (TradeAPI == null)
                    new Thread(() => { Module.connectTCoreService(QuasaVan.Define.ConnectType.Trade); }).Start();
                m_account = account;
                // Membership is checked after m_account is stored, so the account choice applies
                // even when no window is switched or created.
                if (list_symbol.Contains(symbol))  // 報價已存在OrderBox_List中，直接展示前台視窗。
                {
                    foreach (OrderBoxWindow orderbox in list_orderBox)
                    {
                        if (orderbox.m_symbol == symbol)
                        {
                            orderbox.Activate();
                        }
                    }
                    return;
                }
                // flag stays true until an unlocked window accepts the symbol. It alone decides
                // whether the creation branch below runs.
                Boolean flag = true;

                foreach (OrderBoxWindow orderbox in list_orderBox)  // 如未存在，則將未鎖定的OrderBox切換至此報價。
                {
                    if (!orderbox.isLock)
                    {
                        // Unlike the static ChangeSymbol, the caller's side is forwarded here, so
                        // a reused window gets the same side a new window would.
                        orderbox.ChangeSymbol(symbol, side);
                        flag = false;
                        break;
                    }
                }

                if (flag)  // 若OrderBox都為鎖定則開啟新的OrderBox
                {
                    // Incremented before the name is built, so numbering starts at 1.
                    group_count++;
                    OrderBoxWindow window = new OrderBoxWindow(symbol, side, "LastFiveOrderBox_ChangeSymbol" + group_count);
                    // With its owner set to the application's main window, WPF keeps the order box
                    // above that window and minimises it along with it.
                    window.Owner = Application.Current.MainWindow;
                    window.Show();
                    // The window is added after Show and before ChangeSymbol. It is therefore
                    // already in the list the quote callback scans once its symbol is set, and
                    // later requests can find it as an unlocked candidate.
                    list_orderBox.Add(window);
                    // The symbol and side are given both to the constructor and again through
                    // ChangeSymbol, so the window goes through the same switch path as a reused
                    // one.
                    window.ChangeSymbol(symbol, side);
                }
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only eTC_TRADE_ACCOUNT_IS_MODIFY notices are handled; other update types return without
        /// touching the map. The map is cleared first and then refilled, one record per index from
        /// 0 to nCount-1, so nCount 0 leaves it empty. A repeated Account string overwrites the
        /// earlier entry, leaving the record with the highest index.
        /// </summary>
        private static void TradeAPI_OnAccountUpdate(int nType, string AcctMask, int nCount)
        {
            try
            {
                if (nType == (int)TCTradeAPIAccountUpdateType.eTC_TRADE_ACCOUNT_IS_MODIFY)
                {
                    LastFiveOrderBox.MainControl.accountMap.Clear();
                    // account 更新
                    for (int j = 0; j < nCount; j++)
                    {
                        // A new ADIAccount is created on each pass so every map entry is its own
                        // object; reusing one instance would make all keys point at the last
                        // record fetched.
                        var LastFiveOrderBox_ADIAccount = new ADIAccount();
                        // The record for index j is written into the object passed in. The update
                        // type is passed through, and the third argument is an empty string.
                        LastFiveOrderBox.MainControl.TradeAPI.GetAccountData((int)TCTradeAPIAccountUpdateType.eTC_TRADE_ACCOUNT_IS_MODIFY, j, "", LastFiveOrderBox_ADIAccount);
                        // Keying on the Account property read after the fetch means the key comes
                        // from the record itself, not from the loop index.
                        LastFiveOrderBox.MainControl.accountMap[LastFiveOrderBox_ADIAccount.Account] = LastFiveOrderBox_ADIAccount;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles quote pushes. DataType selects the path: Greeks records are used only for option
        /// symbols, and trade records are split by SymbolType into futures, stock and option
        /// branches. Any other combination falls through untouched. An exception anywhere is caught
        /// by the outer handler, which stops the update for all remaining windows and logs it.
        /// </summary>
        private static void QuoteAPI_OnQuoteData(Int32 SymbolType, Int32 DataType, Object QuoteData)
        {
            try
            {
                if (DataType == (int)TCQuote_DataType.TCDATATYPE_OPTIONGREEKS)  // Greeks資訊
                {
                    if (SymbolType == (int)TCQuoteWrapperAPILib.TC_PRODUCTTYPE.PRODUCTTYPE_OPTION)
                    {
                        // The payload arrives as object and is cast to the Greeks record. The
                        // DataType and SymbolType checks above are what make this cast valid.
                        TCQuoteWrapperAPILib.OptionGreeks OptionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                        // Int64.MinValue marks an absent value. Absent Delta, Gamma, Theta or Vega
                        // show "0", which keeps the decimal.Parse colour checks below from
                        // failing, while absent Rho shows "". Gamma, Theta and Vega are divided by
                        // 10000000000; Delta is also divided by 100. For example, a raw Gamma of
                        // 12345678901 becomes 1.2345678901 and then "1.2346" with frac_Gamma 4,
                        // and the same raw Delta becomes "0.0123".
                        String Delta = (OptionGreeks.Delta == Int64.MinValue) ? "0" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_Delta + "}", Math.Round((decimal)OptionGreeks.Delta / 10000000000 / 100, LastFiveOrderBox.MainControl.frac_Delta));
                        String Gamma = (OptionGreeks.Gamma == Int64.MinValue) ? "0" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_Gamma + "}", Math.Round((decimal)OptionGreeks.Gamma / 10000000000, LastFiveOrderBox.MainControl.frac_Gamma));
                        String Theta = (OptionGreeks.Theta == Int64.MinValue) ? "0" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_Theta + "}", Math.Round((decimal)OptionGreeks.Theta / 10000000000, LastFiveOrderBox.MainControl.frac_Theta));
                        String Vega = (OptionGreeks.Vega == Int64.MinValue) ? "0" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_Vega + "}", Math.Round((decimal)OptionGreeks.Vega / 10000000000, LastFiveOrderBox.MainControl.frac_Vega));
                        // Rho, ExtVal and IntVal are computed here, but none of them is written to
                        // a window in this method.
                        String Rho = (OptionGreeks.Rho == Int64.MinValue) ? "" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_Rho + "}", Math.Round((decimal)OptionGreeks.Rho / 10000000000, LastFiveOrderBox.MainControl.frac_Rho));
                        String ExtVal = (OptionGreeks.ExtVal == Int64.MinValue) ? "" : Util.ConvertToDisplay(OptionGreeks.Symbol, OptionGreeks.ExtVal);
                        String IntVal = (OptionGreeks.IntVal == Int64.MinValue) ? "" : Util.ConvertToDisplay(OptionGreeks.Symbol, OptionGreeks.IntVal);
                        // TheoVal is divided by Defines.PRICE_FACTOR and turned into a string. It
                        // is parsed back below so it can be rounded to the tick precision.
                        String theo = (OptionGreeks.TheoVal == Int64.MinValue) ? "" : ((decimal)OptionGreeks.TheoVal / Defines.PRICE_FACTOR).ToString();
                        if (theo != "")
                        {
                            // The tick size string comes from the instrument info for this symbol
                            // and sets how many decimals theo keeps.
                            Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(OptionGreeks.Symbol);
                            double dblTickSize = 0;
                            int iDecimalPlace = -1;
                            if (Double.TryParse(instrumentInfo.TickSize, out dblTickSize))
                            {
                                String tmp = dblTickSize.ToString();
                                // Example: TickSize "0.05" gives tmp "0.05", IndexOf('.') is 1,
                                // and 4 - 1 - 1 = 2, so theo keeps two decimals.
                                iDecimalPlace = tmp.Length - tmp.IndexOf('.') - 1;  // abc.length - index - 1 => 小數位數
                            }
                            else
                            {
                                // If the tick size does not parse as a double, theo is rounded to
                                // a whole number.
                                iDecimalPlace = 0;
                            }
                            // AwayFromZero rounding sends midpoints outward, so with two decimals
                            // 1.125 becomes 1.13 and -1.125 becomes -1.13.
                            theo = Math.Round(decimal.Parse(theo), iDecimalPlace, MidpointRounding.AwayFromZero).ToString();
                        }
                        // IV and HV both use frac_IV decimals and get a "%" suffix, and an absent
                        // value shows "0%". For example, a raw ImpVol of 2534000000 divided by
                        // 10000000000 is 0.2534, which rounds to "0.25%" with frac_IV 2.
                        String IV = (OptionGreeks.ImpVol == Int64.MinValue) ? "0%" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_IV + "}", Math.Round((decimal)OptionGreeks.ImpVol / 10000000000, LastFiveOrderBox.MainControl.frac_IV)) + "%";
                        // Open interest and previous open interest are cast to Int32 before being
                        // shown as plain integers.
                        Int32 OpenInterest = (Int32)OptionGreeks.OI;
                        Int32 YOpenInterest = (Int32)OptionGreeks.PreOI;
                        String HV = (OptionGreeks.HV_W13 == Int64.MinValue) ? "0%" : string.Format("{0:F" + LastFiveOrderBox.MainControl.frac_IV + "}", Math.Round((decimal)OptionGreeks.HV_W13 / 10000000000, LastFiveOrderBox.MainControl.frac_IV)) + "%";
                        // Every window showing this symbol receives the same strings. This branch
                        // writes the IV, HV, Greek and open-interest rows; price rows come from
                        // the trade branch.
                        foreach (var i in list_orderBox)
                        {
                            if (i.m_symbol == OptionGreeks.Symbol)
                            {
                                // productInfoDatas is indexed by Sorting values cast to int, so
                                // each Sorting member picks a fixed row.
                                i.productInfoDatas[(int)Sorting.IV].Value = IV;
                                i.productInfoDatas[(int)Sorting.HV].Value = HV;
                                i.productInfoDatas[(int)Sorting.Delta].Value = Delta;
                                i.productInfoDatas[(int)Sorting.Gamma].Value = Gamma;
                                i.productInfoDatas[(int)Sorting.Theta].Value = Theta;
                                i.productInfoDatas[(int)Sorting.Vega].Value = Vega;
                                i.productInfoDatas[(int)Sorting.OpenInterest].Value = OpenInterest.ToString();
                                i.productInfoDatas[(int)Sorting.OpenInterest_].Value = YOpenInterest.ToString();

                                // Colour code: 0 when the formatted value is zero, 1 when
                                // positive, 2 when negative. The value is parsed back from the
                                // display string, which is why absent Greeks above become "0"
                                // rather than "".
                                int Delta_color = decimal.Parse(Delta) == 0 ? 0 : (decimal.Parse(Delta) > 0 ? 1 : 2);
                                int Gamma_color = decimal.Parse(Gamma) == 0 ? 0 : (decimal.Parse(Gamma) > 0 ? 1 : 2);
                                int Theta_color = decimal.Parse(Theta) == 0 ? 0 : (decimal.Parse(Theta) > 0 ? 1 : 2);
                                int Vega_color = decimal.Parse(Vega) == 0 ? 0 : (decimal.Parse(Vega) > 0 ? 1 : 2);
                                i.productInfoDatas[(int)Sorting.Delta].Color = Delta_color;
                                i.productInfoDatas[(int)Sorting.Gamma].Color = Gamma_color;
                                i.productInfoDatas[(int)Sorting.Theta].Color = Theta_color;
                                i.productInfoDatas[(int)Sorting.Vega].Color = Vega_color;
                            }
                        }
                    }
                }
                else if (DataType == (int)TCQuote_DataType.TCDATATYPE_TRADE)
                {
                    // The three cases share one sequence: drop unwatched symbols, format the time,
                    // format prices, build the bid and ask ladders, mark the row matching the last
                    // trade, set volume ratios, then fill the info rows and their colours. Any
                    // other product type is ignored.
                    switch (SymbolType)
                    {
                        case (int)TCQuote_ProductType.PRODUCTTYPE_FUTURE:
                            // A futures trade record. This case also shows expiry date and open
                            // interest, which the stock case clears.
                            TCQuoteWrapperAPILib.QuoteDataFuture QuoteDataFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            // A quote for a symbol no window lists is answered by unsubscribing
                            // both its session quotes and its Greeks feed. The method then
                            // returns, so no window is touched and later pushes for that symbol
                            // should stop.
                            if (!list_symbol.Contains(QuoteDataFuture.Symbol))
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)TCQuoteTradingPeriod.TradingPeriod_Session, QuoteDataFuture.Symbol);
                                Quote.UnSubGreeks(QuoteAPI, QuoteDataFuture.Symbol, "");
                                return;
                            }
                            // TradeDate is an integer expected in yyyyMMdd form; when the string
                            // has at least 8 characters it is rebuilt as yyyy/MM/dd for
                            // DateTime.Parse.
                            String TradeDate = QuoteDataFuture.TradeDate.ToString();
                            String FilledTime = "";
                            try
                            {
                                if (TradeDate.Length >= 8)
                                {
                                    TradeDate = TradeDate.Substring(0, 4) + "/" + TradeDate.Substring(4, 2) + "/" + TradeDate.Substring(6, 2);
                                }
                                //Quote時間是UTC
                                FilledTime = String.Format("{0:00}:{1:00}:{2:00}", QuoteDataFuture.FilledTime / 10000 % 100, QuoteDataFuture.FilledTime / 100 % 100, QuoteDataFuture.FilledTime % 100);
                                // Before this line FilledTime, an HHmmss integer, is split into
                                // parts. For example, 93015 gives 93015/10000%100 = 9,
                                // 93015/100%100 = 30 and 93015%100 = 15, so "09:30:15". The date
                                // and time are parsed together, marked as UTC, and converted to
                                // the machine's local zone. This lets the shown time, and the day,
                                // move with the local offset.
                                DateTime date = DateTime.SpecifyKind(DateTime.Parse(TradeDate + " " + FilledTime), DateTimeKind.Utc);
                                DateTime date1 = date.ToLocalTime();
                                TradeDate = date1.ToShortDateString();
                                // TimeOfDay.ToString gives hh:mm:ss, with no date part, for the
                                // window's Time field.
                                FilledTime = date1.TimeOfDay.ToString();
                            }
                            catch (Exception)
                            {
                                // A parse failure only blanks the time; the rest of the update
                                // goes on. TradeDate keeps whatever form it had reached.
                                FilledTime = "";
                            }
                            // Every price follows one rule: an absent value (Int64.MinValue)
                            // becomes "", and any other value is formatted for this symbol by
                            // Util.ConvertToDisplay. The ladder and highlight logic below work on
                            // these strings.
                            String Ask = (QuoteDataFuture.Ask == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.Ask);
                            String Bid = (QuoteDataFuture.Bid == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.Bid);
                            String TradingPrice = (QuoteDataFuture.TradingPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.TradingPrice);
                            String ReferencePrice = (QuoteDataFuture.ReferencePrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.ReferencePrice);
                            String OpeningPrice = (QuoteDataFuture.OpeningPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.OpeningPrice);
                            String HighPrice = (QuoteDataFuture.HighPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.HighPrice);
                            String LowPrice = (QuoteDataFuture.LowPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.LowPrice);
                            String YClosedPrice = (QuoteDataFuture.YClosedPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.YClosedPrice);
                            String UpperLimitPrice = (QuoteDataFuture.UpperLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.UpperLimitPrice);
                            String LowerLimitPrice = (QuoteDataFuture.LowerLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.LowerLimitPrice);
                            // Quantity, vol and YVol are plain integer strings with no
                            // absent-value check.
                            String Quantity = QuoteDataFuture.TradeQuantity.ToString();
                            String vol = QuoteDataFuture.TradeVolume.ToString();
                            String YVol = QuoteDataFuture.YTradeVolume.ToString();
                            String SETPrice = (QuoteDataFuture.SettlementPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.SettlementPrice);
                            Int32 CPOInterest = QuoteDataFuture.OpenInterest;
                            Int32 YCPOInterest = QuoteDataFuture.YOpenInterest;
                            String EndDate = QuoteDataFuture.EndDate.ToString();
                            String EndDateShow = "";
                            // EndDate gets the same yyyyMMdd to yyyy/MM/dd formatting; shorter
                            // values are shown as they are.
                            if (EndDate.Length >= 8)
                            {
                                EndDateShow = EndDate.Substring(0, 4) + "/" + EndDate.Substring(4, 2) + "/" + EndDate.Substring(6, 2);
                            }
                            else
                            {
                                EndDateShow = EndDate;
                            }
                            String QChange_Change = "";
                            // A negative change becomes "▼" plus its absolute value, a positive
                            // one "▲" plus the value, and zero becomes "". An absent change also
                            // leaves "".
                            if (QuoteDataFuture.Change != Int64.MinValue)
                            {
                                QChange_Change = QuoteDataFuture.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(QuoteDataFuture.Symbol, Math.Abs(QuoteDataFuture.Change))) : QuoteDataFuture.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(QuoteDataFuture.Symbol, QuoteDataFuture.Change)) : "";
                            }
                            String QChange_ChangeRate = "";
                            // The rate needs both values present and a non-zero reference so the
                            // division is defined. Both are raw values in the same units, so the
                            // scale cancels: Change 5 with ReferencePrice 200 gives 2.5, shown as
                            // "2.50%".
                            if (QuoteDataFuture.Change != Int64.MinValue && QuoteDataFuture.ReferencePrice != Int64.MinValue && QuoteDataFuture.ReferencePrice != 0)
                            {
                                QChange_ChangeRate = string.Format("{0:0.00}%", (double)QuoteDataFuture.Change / QuoteDataFuture.ReferencePrice * 100);
                            }
                            // The display name is looked up once per push and shared by every
                            // matching window.
                            String showName = Util.GetProductShowName(QuoteDataFuture.Symbol);
                            foreach (var i in list_orderBox)
                            {
                                // Windows are matched by exact string equality on m_symbol.
                                if (i.m_symbol == QuoteDataFuture.Symbol)
                                {
                                    //前台
                                    i.obdata.Product = showName;
                                    // Futures have no call/put side and no strike, so those header
                                    // fields are blanked and zeroed; any option values left in a
                                    // reused window are overwritten.
                                    i.obdata.SecurityName = QuoteDataFuture.SecurityName;
                                    i.obdata.CallPut = "";
                                    i.obdata.TradingPrice = TradingPrice;
                                    i.obdata.EndDate = EndDateShow;
                                    i.obdata.StrikePrice = 0;
                                    i.obdata.Time = FilledTime;
                                    // The header totals add the best level and four deeper levels
                                    // on each side: BidVolume plus BidVolume1 to BidVolume4, and
                                    // the same for asks.
                                    i.obdata.TotalBidVolume = (QuoteDataFuture.BidVolume + QuoteDataFuture.BidVolume1 + QuoteDataFuture.BidVolume2 + QuoteDataFuture.BidVolume3 + QuoteDataFuture.BidVolume4).ToString();
                                    i.obdata.TotalAskVolume = (QuoteDataFuture.AskVolume + QuoteDataFuture.AskVolume1 + QuoteDataFuture.AskVolume2 + QuoteDataFuture.AskVolume3 + QuoteDataFuture.AskVolume4).ToString();
                                    // The ladder is filled from the Bid string as formatted above,
                                    // so an absent bid gives "" here.
                                    i.datas[(int)OrderBox.Bid].Price = Bid;
                                    // Four prices are returned, each one tick further below the
                                    // bid. The slot at index OrderBox.nBid4 gets the price one
                                    // tick below, and each higher index up to OrderBox.nBid1 gets
                                    // one tick more. For example, with tick 1 and bid 100 the
                                    // slots hold 99, 98, 97, 96 in that order.
                                    List<String> nBidlist = GetTickPrice(-4, QuoteDataFuture.Symbol, Bid);
                                    int index = 0;
                                    for (int j = (int)OrderBox.nBid4; j <= (int)OrderBox.nBid1; j++)
                                    {
                                        i.datas[j].Price = nBidlist[index++];
                                    }
                                    i.datas[(int)OrderBox.Ask].Price = Ask;
                                    // Four prices are returned, each one tick further above the
                                    // ask. The loop counts down, so OrderBox.nAsk1 gets one tick
                                    // above the ask and each lower index down to OrderBox.nAsk4
                                    // one tick more.
                                    List<String> nAsklist = GetTickPrice(4, QuoteDataFuture.Symbol, Ask);
                                    index = 0;
                                    for (int j = (int)OrderBox.nAsk1; j >= (int)OrderBox.nAsk4; j--)
                                    {
                                        i.datas[j].Price = nAsklist[index++];
                                    }
                                    // The best bid shows its volume and a hand cursor for any
                                    // price string except "0.0" or "-". For those two, the volume
                                    // is blank and the cursor is an arrow.
                                    if (i.datas[(int)OrderBox.Bid].Price != "0.0" && i.datas[(int)OrderBox.Bid].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = QuoteDataFuture.BidVolume.ToString();
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = "";
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Arrow;
                                    }
                                    // The best ask follows the same rule as the bid, using
                                    // AskVolume.
                                    if (i.datas[(int)OrderBox.Ask].Price != "0.0" && i.datas[(int)OrderBox.Ask].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = QuoteDataFuture.AskVolume.ToString();
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = "";
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Arrow;
                                    }
                                    // Each of the ten ladder cells gets PriceBG 1 when its price
                                    // string exactly equals TradingPrice, and 0 otherwise. The
                                    // test compares formatted text, so a match needs identical
                                    // formatting from ConvertToDisplay. Several cells can light up
                                    // at once if their strings are equal.
                                    if (i.datas[(int)OrderBox.nAsk1].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk2].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk3].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk4].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 0;
                                    }
                                    // The best ask and best bid cells are tested too, so the
                                    // highlight can land on the top of the book as well as on the
                                    // four-tick rows.
                                    if (i.datas[(int)OrderBox.Ask].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.Bid].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid1].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid2].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid3].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid4].Price == TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 0;
                                    }
                                    // Both ratios share the top-of-book total, so when it is
                                    // positive they add up to 1. For example, BidVolume 30 and
                                    // AskVolume 10 give 0.75 and 0.25.
                                    int allQty = (QuoteDataFuture.BidVolume + QuoteDataFuture.AskVolume);
                                    i.datas[(int)OrderBox.Bid].BidRatio = (double)QuoteDataFuture.BidVolume / allQty;
                                    i.datas[(int)OrderBox.Ask].AskRatio = (double)QuoteDataFuture.AskVolume / allQty;


                                    // These rows are written with their formatted strings.
                                    // ChangeRange holds the arrow-prefixed change, and the
                                    // open-interest and volume rows hold integer strings.
                                    i.productInfoDatas[(int)Sorting.TradingPrice].Value = TradingPrice;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Value = QChange_Change;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Value = OpeningPrice;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Value = HighPrice;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Value = LowPrice;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Value = YClosedPrice;
                                    i.productInfoDatas[(int)Sorting.OpenInterest].Value = CPOInterest.ToString();
                                    i.productInfoDatas[(int)Sorting.OpenInterest_].Value = YCPOInterest.ToString();
                                    i.productInfoDatas[(int)Sorting.Volume].Value = vol;
                                    i.productInfoDatas[(int)Sorting.Volume_].Value = YVol;

                                    // Trading, opening, high, low and previous-close prices are
                                    // coloured against reference and limits (type 1). ChangeRange
                                    // is coloured from the trading price with type 0, so it only
                                    // shows above or below reference and never a limit code.
                                    int TradingPriceColor = getColorType(1, QuoteDataFuture.TradingPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    int ChangeRangeColor = getColorType(0, QuoteDataFuture.TradingPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    int OpeningPriceColor = getColorType(1, QuoteDataFuture.OpeningPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    int HighPriceColor = getColorType(1, QuoteDataFuture.HighPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    int LowPriceColor = getColorType(1, QuoteDataFuture.LowPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    int YClosedPriceColor = getColorType(1, QuoteDataFuture.YClosedPrice, QuoteDataFuture.ReferencePrice, QuoteDataFuture.UpperLimitPrice, QuoteDataFuture.LowerLimitPrice);
                                    i.productInfoDatas[(int)Sorting.TradingPrice].Color = TradingPriceColor;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Color = ChangeRangeColor;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Color = OpeningPriceColor;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Color = HighPriceColor;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Color = LowPriceColor;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Color = YClosedPriceColor;
                                }
                            }
                            // Each case ends with break; C# does not allow falling through to the
                            // next case.
                            break;
                        // The stock case follows the futures steps. It leaves the expiry blank,
                        // clears the open-interest rows, and does not read a settlement price.
                        case (int)TCQuote_ProductType.PRODUCTTYPE_STOCK:
                            TCQuoteWrapperAPILib.QuoteDataStock QuoteDataStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            // As for futures, a stock symbol no window lists is unsubscribed from
                            // both feeds and the push is dropped.
                            if (!list_symbol.Contains(QuoteDataStock.Symbol))
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)TCQuoteTradingPeriod.TradingPeriod_Session, QuoteDataStock.Symbol);
                                Quote.UnSubGreeks(QuoteAPI, QuoteDataStock.Symbol, "");
                                return;
                            }
                            String _TradeDate = QuoteDataStock.TradeDate.ToString();
                            String _FilledTime = "";
                            try
                            {
                                if (_TradeDate.Length >= 8)
                                {
                                    _TradeDate = _TradeDate.Substring(0, 4) + "/" + _TradeDate.Substring(4, 2) + "/" + _TradeDate.Substring(6, 2);
                                }
                                // The time is split and moved to local time as in the futures
                                // case, for example 143005 becomes "14:30:05" before conversion.
                                _FilledTime = String.Format("{0:00}:{1:00}:{2:00}", QuoteDataStock.FilledTime / 10000 % 100, QuoteDataStock.FilledTime / 100 % 100, QuoteDataStock.FilledTime % 100);
                                DateTime date = DateTime.SpecifyKind(DateTime.Parse(_TradeDate + " " + _FilledTime), DateTimeKind.Utc);
                                DateTime date1 = date.ToLocalTime();
                                _TradeDate = date1.ToShortDateString();
                                _FilledTime = date1.TimeOfDay.ToString();
                            }
                            catch (Exception)
                            {
                                _FilledTime = "";
                            }
                            // Stock prices use the same absent-value rule: Int64.MinValue becomes
                            // "", and anything else is formatted by Util.ConvertToDisplay.
                            String _Ask = (QuoteDataStock.Ask == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.Ask);
                            String _Bid = (QuoteDataStock.Bid == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.Bid);
                            String _TradingPrice = (QuoteDataStock.TradingPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.TradingPrice);
                            String _ReferencePrice = (QuoteDataStock.ReferencePrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.ReferencePrice);
                            String _OpeningPrice = (QuoteDataStock.OpeningPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.OpeningPrice);
                            String _HighPrice = (QuoteDataStock.HighPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.HighPrice);
                            String _LowPrice = (QuoteDataStock.LowPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.LowPrice);
                            String _YClosedPrice = (QuoteDataStock.YClosedPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.YClosedPrice);
                            String _UpperLimitPrice = (QuoteDataStock.UpperLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.UpperLimitPrice);
                            String _LowerLimitPrice = (QuoteDataStock.LowerLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.LowerLimitPrice);
                            String _Quantity = QuoteDataStock.TradeQuantity.ToString();
                            String _vol = QuoteDataStock.TradeVolume.ToString();
                            String _YVol = QuoteDataStock.YTradeVolume.ToString();
                            String _QChange_Change = "";
                            // Same arrow formatting as futures: "▼" for a fall, "▲" for a rise, ""
                            // for zero or absent.
                            if (QuoteDataStock.Change != Int64.MinValue)
                            {
                                _QChange_Change = QuoteDataStock.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(QuoteDataStock.Symbol, Math.Abs(QuoteDataStock.Change))) : QuoteDataStock.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(QuoteDataStock.Symbol, QuoteDataStock.Change)) : "";
                            }
                            String _QChange_ChangeRate = "";
                            // The rate guard is the same as for futures, so a zero or absent
                            // reference price leaves the rate empty.
                            if (QuoteDataStock.Change != Int64.MinValue && QuoteDataStock.ReferencePrice != Int64.MinValue && QuoteDataStock.ReferencePrice != 0)
                            {
                                _QChange_ChangeRate = string.Format("{0:0.00}%", (double)QuoteDataStock.Change / QuoteDataStock.ReferencePrice * 100);
                            }
                            String _showName = Util.GetProductShowName(QuoteDataStock.Symbol);
                            foreach (var i in list_orderBox)
                            {
                                if (i.m_symbol == QuoteDataStock.Symbol)
                                {
                                    //前台
                                    i.obdata.Product = _showName;
                                    i.obdata.SecurityName = QuoteDataStock.SecurityName;
                                    i.obdata.CallPut = "";
                                    i.obdata.TradingPrice = _TradingPrice;
                                    // Stocks carry no expiry or strike here, so EndDate is blanked
                                    // and StrikePrice set to 0.
                                    i.obdata.EndDate = "";
                                    i.obdata.StrikePrice = 0;
                                    i.obdata.Time = _FilledTime;
                                    i.obdata.TotalBidVolume = (QuoteDataStock.BidVolume + QuoteDataStock.BidVolume1 + QuoteDataStock.BidVolume2 + QuoteDataStock.BidVolume3 + QuoteDataStock.BidVolume4).ToString();
                                    i.obdata.TotalAskVolume = (QuoteDataStock.AskVolume + QuoteDataStock.AskVolume1 + QuoteDataStock.AskVolume2 + QuoteDataStock.AskVolume3 + QuoteDataStock.AskVolume4).ToString();
                                    i.datas[(int)OrderBox.Bid].Price = _Bid;
                                    // The bid ladder is built as for futures: index nBid4 gets one
                                    // tick below the bid, and each higher index goes one tick
                                    // lower.
                                    List<String> nBidlist = GetTickPrice(-4, QuoteDataStock.Symbol, _Bid);
                                    int index = 0;
                                    for (int j = (int)OrderBox.nBid4; j <= (int)OrderBox.nBid1; j++)
                                    {
                                        i.datas[j].Price = nBidlist[index++];
                                    }
                                    i.datas[(int)OrderBox.Ask].Price = _Ask;
                                    // The ask ladder is built as for futures: nAsk1 gets one tick
                                    // above the ask, and each lower index down to nAsk4 goes one
                                    // tick higher.
                                    List<String> nAsklist = GetTickPrice(4, QuoteDataStock.Symbol, _Ask);
                                    index = 0;
                                    for (int j = (int)OrderBox.nAsk1; j >= (int)OrderBox.nAsk4; j--)
                                    {
                                        i.datas[j].Price = nAsklist[index++];
                                    }
                                    // The volume and cursor rule is the same as for futures; only
                                    // "0.0" and "-" count as no price.
                                    if (i.datas[(int)OrderBox.Bid].Price != "0.0" && i.datas[(int)OrderBox.Bid].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = QuoteDataStock.BidVolume.ToString();
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = "";
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Arrow;
                                    }
                                    if (i.datas[(int)OrderBox.Ask].Price != "0.0" && i.datas[(int)OrderBox.Ask].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = QuoteDataStock.AskVolume.ToString();
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = "";
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Arrow;
                                    }
                                    // As in the futures branch, every ladder cell whose string
                                    // equals _TradingPrice gets PriceBG 1 and the rest get 0.
                                    if (i.datas[(int)OrderBox.nAsk1].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk2].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk3].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk4].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.Ask].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.Bid].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid1].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid2].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid3].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid4].Price == _TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 0;
                                    }
                                    // Same top-of-book ratio as futures: bid and ask volume each
                                    // divided by their sum.
                                    int allQty = (QuoteDataStock.BidVolume + QuoteDataStock.AskVolume);
                                    i.datas[(int)OrderBox.Bid].BidRatio = (double)QuoteDataStock.BidVolume / allQty;
                                    i.datas[(int)OrderBox.Ask].AskRatio = (double)QuoteDataStock.AskVolume / allQty;

                                    i.productInfoDatas[(int)Sorting.TradingPrice].Value = _TradingPrice;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Value = _QChange_Change;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Value = _OpeningPrice;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Value = _HighPrice;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Value = _LowPrice;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Value = _YClosedPrice;
                                    // Both open-interest rows are set to "", clearing any
                                    // open-interest text the window still holds from a symbol it
                                    // showed before.
                                    i.productInfoDatas[(int)Sorting.OpenInterest].Value = "";
                                    i.productInfoDatas[(int)Sorting.OpenInterest_].Value = "";
                                    i.productInfoDatas[(int)Sorting.Volume].Value = _vol;
                                    i.productInfoDatas[(int)Sorting.Volume_].Value = _YVol;

                                    // Colour rules match the futures branch: type 1 for price
                                    // rows, type 0 for ChangeRange.
                                    int TradingPriceColor = getColorType(1, QuoteDataStock.TradingPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    int ChangeRangeColor = getColorType(0, QuoteDataStock.TradingPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    int OpeningPriceColor = getColorType(1, QuoteDataStock.OpeningPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    int HighPriceColor = getColorType(1, QuoteDataStock.HighPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    int LowPriceColor = getColorType(1, QuoteDataStock.LowPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    int YClosedPriceColor = getColorType(1, QuoteDataStock.YClosedPrice, QuoteDataStock.ReferencePrice, QuoteDataStock.UpperLimitPrice, QuoteDataStock.LowerLimitPrice);
                                    i.productInfoDatas[(int)Sorting.TradingPrice].Color = TradingPriceColor;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Color = ChangeRangeColor;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Color = OpeningPriceColor;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Color = HighPriceColor;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Color = LowPriceColor;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Color = YClosedPriceColor;
                                }
                            }
                            break;
                        // The option case differs from futures in four ways. It shows CallPut and
                        // a parsed strike. It falls back to the reference price when bid or ask is
                        // missing. It leaves open-interest rows alone, because the Greeks branch
                        // fills them, and it does not clear stale values.
                        case (int)TCQuote_ProductType.PRODUCTTYPE_OPTION:
                            TCQuoteWrapperAPILib.QuoteDataOption QuoteDataOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            // Unwatched option symbols are unsubscribed from the session quote and
                            // Greeks feeds, like the other product types.
                            if (!list_symbol.Contains(QuoteDataOption.Symbol))
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)TCQuoteTradingPeriod.TradingPeriod_Session, QuoteDataOption.Symbol);
                                Quote.UnSubGreeks(QuoteAPI, QuoteDataOption.Symbol, "");
                                return;
                            }
                            String _O_TradeDate = QuoteDataOption.TradeDate.ToString();
                            String _O_FilledTime = "";
                            try
                            {
                                if (_O_TradeDate.Length >= 8)
                                {
                                    _O_TradeDate = _O_TradeDate.Substring(0, 4) + "/" + _O_TradeDate.Substring(4, 2) + "/" + _O_TradeDate.Substring(6, 2);
                                }
                                // The option time follows the same HHmmss split and UTC-to-local
                                // conversion as the other branches.
                                _O_FilledTime = String.Format("{0:00}:{1:00}:{2:00}", QuoteDataOption.FilledTime / 10000 % 100, QuoteDataOption.FilledTime / 100 % 100, QuoteDataOption.FilledTime % 100);
                                DateTime date = DateTime.SpecifyKind(DateTime.Parse(_O_TradeDate + " " + _O_FilledTime), DateTimeKind.Utc);
                                DateTime date1 = date.ToLocalTime();
                                _O_TradeDate = date1.ToShortDateString();
                                _O_FilledTime = date1.TimeOfDay.ToString();
                            }
                            catch (Exception)
                            {
                                _O_FilledTime = "";
                            }
                            // An absent strike gives "". _O_StrikeOffSet is built from the same
                            // strike value.
                            String _O_StrikePrice = (QuoteDataOption.StrikePrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.StrikePrice);
                            String _O_CallPut = QuoteDataOption.CallPut;
                            String _O_StrikeOffSet = (QuoteDataOption.StrikePrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.StrikePrice);
                            String _O_Ask = (QuoteDataOption.Ask == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.Ask);
                            String _O_Bid = (QuoteDataOption.Bid == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.Bid);
                            String _O_TradingPrice = (QuoteDataOption.TradingPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.TradingPrice);
                            String _O_ReferencePrice = (QuoteDataOption.ReferencePrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.ReferencePrice);
                            String _O_OpeningPrice = (QuoteDataOption.OpeningPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.OpeningPrice);
                            String _O_HighPrice = (QuoteDataOption.HighPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.HighPrice);
                            String _O_LowPrice = (QuoteDataOption.LowPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.LowPrice);
                            String _O_YClosedPrice = (QuoteDataOption.YClosedPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.YClosedPrice);
                            String _O_UpperLimitPrice = (QuoteDataOption.UpperLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.UpperLimitPrice);
                            String _O_LowerLimitPrice = (QuoteDataOption.LowerLimitPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.LowerLimitPrice);
                            String _O_Quantity = QuoteDataOption.TradeQuantity.ToString();
                            String _O_vol = QuoteDataOption.TradeVolume.ToString();
                            String _O_YVol = QuoteDataOption.YTradeVolume.ToString();
                            String _O_SETPrice = (QuoteDataOption.SettlementPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.SettlementPrice);

                            String _O_EndDate = QuoteDataOption.EndDate.ToString();
                            String _O_EndDateShow = "";
                            // Option expiry uses the same yyyyMMdd to yyyy/MM/dd formatting;
                            // shorter strings pass through unchanged.
                            if (_O_EndDate.Length >= 8)
                            {
                                _O_EndDateShow = _O_EndDate.Substring(0, 4) + "/" + _O_EndDate.Substring(4, 2) + "/" + _O_EndDate.Substring(6, 2);
                            }
                            else
                            {
                                _O_EndDateShow = _O_EndDate;
                            }

                            String _O_QChange_Change = "";
                            if (QuoteDataOption.Change != Int64.MinValue)
                            {
                                // Same arrow formatting as the other branches: "▼" for a fall, "▲"
                                // for a rise, "" for zero or absent.
                                _O_QChange_Change = QuoteDataOption.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(QuoteDataOption.Symbol, Math.Abs(QuoteDataOption.Change))) : QuoteDataOption.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(QuoteDataOption.Symbol, QuoteDataOption.Change)) : "";
                            }
                            String _O_QChange_ChangeRate = "";
                            if (QuoteDataOption.Change != Int64.MinValue && QuoteDataOption.ReferencePrice != Int64.MinValue && QuoteDataOption.ReferencePrice != 0)
                            {
                                _O_QChange_ChangeRate = string.Format("{0:0.00}%", (double)QuoteDataOption.Change / QuoteDataOption.ReferencePrice * 100);
                            }
                            // The display name is computed once and shared by all matching
                            // windows.
                            String _O_showName = Util.GetProductShowName(QuoteDataOption.Symbol);
                            foreach (var i in list_orderBox)
                            {
                                if (i.m_symbol == QuoteDataOption.Symbol)
                                {
                                    //前台
                                    i.obdata.Product = _O_showName;
                                    i.obdata.SecurityName = QuoteDataOption.SecurityName;
                                    // CallPut is copied straight from the quote, with no
                                    // absent-value check.
                                    i.obdata.CallPut = QuoteDataOption.CallPut;
                                    i.obdata.TradingPrice = _O_TradingPrice;
                                    i.obdata.EndDate = _O_EndDateShow;
                                    // The strike must be present here: decimal.Parse on an empty
                                    // string throws. The outer catch then logs it and skips the
                                    // rest of this update, including any further windows.
                                    i.obdata.StrikePrice = decimal.Parse(_O_StrikePrice);
                                    i.obdata.Time = _O_FilledTime;
                                    i.obdata.TotalBidVolume = (QuoteDataOption.BidVolume + QuoteDataOption.BidVolume1 + QuoteDataOption.BidVolume2 + QuoteDataOption.BidVolume3 + QuoteDataOption.BidVolume4).ToString();
                                    i.obdata.TotalAskVolume = (QuoteDataOption.AskVolume + QuoteDataOption.AskVolume1 + QuoteDataOption.AskVolume2 + QuoteDataOption.AskVolume3 + QuoteDataOption.AskVolume4).ToString();
                                    // If either side is empty or "-", both sides take the
                                    // reference price. Both ladders then start from the reference
                                    // price, and equal bid and ask strings mean both best cells
                                    // can be highlighted together. An absent reference price
                                    // leaves both as "".
                                    if (_O_Bid == "" || _O_Bid == "-" || _O_Ask == "" || _O_Ask == "-")
                                    {
                                        _O_Bid = _O_ReferencePrice;
                                        _O_Ask = _O_ReferencePrice;
                                    }
                                    i.datas[(int)OrderBox.Bid].Price = _O_Bid;
                                    // The ladder steps from the possibly substituted bid, so with
                                    // the fallback the four lower rows sit one to four ticks below
                                    // the reference price.
                                    List<String> nBidlist = GetTickPrice(-4, QuoteDataOption.Symbol, _O_Bid);
                                    int index = 0;
                                    for (int j = (int)OrderBox.nBid4; j <= (int)OrderBox.nBid1; j++)
                                    {
                                        i.datas[j].Price = nBidlist[index++];
                                    }
                                    i.datas[(int)OrderBox.Ask].Price = _O_Ask;
                                    // Likewise, the ask ladder steps up from the possibly
                                    // substituted ask, one to four ticks.
                                    List<String> nAsklist = GetTickPrice(4, QuoteDataOption.Symbol, _O_Ask);
                                    index = 0;
                                    for (int j = (int)OrderBox.nAsk1; j >= (int)OrderBox.nAsk4; j--)
                                    {
                                        i.datas[j].Price = nAsklist[index++];
                                    }
                                    // The volume and cursor rule is the same as the other
                                    // branches, applied to the possibly substituted prices.
                                    if (i.datas[(int)OrderBox.Bid].Price != "0.0" && i.datas[(int)OrderBox.Bid].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = QuoteDataOption.BidVolume.ToString();
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].BidVolume = "";
                                        i.datas[(int)OrderBox.Bid].Cursor = Cursors.Arrow;
                                    }
                                    if (i.datas[(int)OrderBox.Ask].Price != "0.0" && i.datas[(int)OrderBox.Ask].Price != "-")
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = QuoteDataOption.AskVolume.ToString();
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Hand;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].AskVolume = "";
                                        i.datas[(int)OrderBox.Ask].Cursor = Cursors.Arrow;
                                    }
                                    // The highlight rule is the same as the other branches: an
                                    // exact string match with _O_TradingPrice sets PriceBG 1.
                                    if (i.datas[(int)OrderBox.nAsk1].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk2].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk3].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nAsk4].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nAsk4].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.Ask].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Ask].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.Bid].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.Bid].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid1].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid1].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid2].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid2].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid3].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid3].PriceBG = 0;
                                    }
                                    if (i.datas[(int)OrderBox.nBid4].Price == _O_TradingPrice)
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 1;
                                    }
                                    else
                                    {
                                        i.datas[(int)OrderBox.nBid4].PriceBG = 0;
                                    }
                                    // Same bid/ask ratio as the other branches, taken from the raw
                                    // volumes rather than from any substituted price.
                                    int allQty = (QuoteDataOption.BidVolume + QuoteDataOption.AskVolume);
                                    i.datas[(int)OrderBox.Bid].BidRatio = (double)QuoteDataOption.BidVolume / allQty;
                                    i.datas[(int)OrderBox.Ask].AskRatio = (double)QuoteDataOption.AskVolume / allQty;

                                    // Open-interest rows are not written in this branch; for
                                    // options they come from the Greeks records handled above.
                                    i.productInfoDatas[(int)Sorting.TradingPrice].Value = _O_TradingPrice;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Value = _O_QChange_Change;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Value = _O_OpeningPrice;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Value = _O_HighPrice;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Value = _O_LowPrice;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Value = _O_YClosedPrice;
                                    i.productInfoDatas[(int)Sorting.Volume].Value = _O_vol;
                                    i.productInfoDatas[(int)Sorting.Volume_].Value = _O_YVol;

                                    // The colour codes use raw prices with the same type 1 and
                                    // type 0 split as futures and stocks.
                                    int TradingPriceColor = getColorType(1, QuoteDataOption.TradingPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    int ChangeRangeColor = getColorType(0, QuoteDataOption.TradingPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    int OpeningPriceColor = getColorType(1, QuoteDataOption.OpeningPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    int HighPriceColor = getColorType(1, QuoteDataOption.HighPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    int LowPriceColor = getColorType(1, QuoteDataOption.LowPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    int YClosedPriceColor = getColorType(1, QuoteDataOption.YClosedPrice, QuoteDataOption.ReferencePrice, QuoteDataOption.UpperLimitPrice, QuoteDataOption.LowerLimitPrice);
                                    i.productInfoDatas[(int)Sorting.TradingPrice].Color = TradingPriceColor;
                                    i.productInfoDatas[(int)Sorting.ChangeRange].Color = ChangeRangeColor;
                                    i.productInfoDatas[(int)Sorting.OpeningPrice].Color = OpeningPriceColor;
                                    i.productInfoDatas[(int)Sorting.HighPrice].Color = HighPriceColor;
                                    i.productInfoDatas[(int)Sorting.LowPrice].Color = LowPriceColor;
                                    i.productInfoDatas[(int)Sorting.YClosedPrice].Color = YClosedPriceColor;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the first failure in a push is logged, because the exception ends the whole
                // callback.
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// type，0代表ChangeRange，1為其他欄位
        /// 實作以下條件式   
        /// 欄位值為基準：抬頭價（如商品是暫停報價則改為暫停前的最一筆報價）、漲停價、跌停價 3欄，暫停報價則為灰色（原色）。
        /// 當抬頭價小於漲停價且大於跌停價時，"紅色"。
        /// 當抬頭價等於漲停價或大於漲停價時，"背景紅色"。
        /// 當抬頭價等於跌停價或小於跌停價時，"背景綠色"。
        /// ChangeRange以抬頭價的變化基準，0結果為正常，1營造成紅色，2則為藍色。
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // 暫停報價時會拿到最小值，沒拿到資料時int32的值
            if (value == long.MinValue)
            {
                // An absent price gets the plain colour whatever the type, before limits or
                // reference are looked at.
                return 0;
            }
            // If either limit is zero or absent, the limit checks are skipped by switching to the
            // reference-only comparison of type 0.
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                type = 0;
            }

            if (type == 0)
            {
                // Zero counts as no price and gets code 0 before any comparison.
                if (value == 0)
                    return 0;
                if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    // Above reference gives 1, below gives 2, and equal gives 0.
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
            }
            else if (type == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                // Equality with the reference is checked before the limits. If the reference
                // equals a limit, a price at that level still gets 0.
                if (value == reference)
                {
                    return 0;
                }
                else if (value >= upper)
                {
                    // Limit hits come before the above/below-reference checks, so they take
                    // priority. With reference 100, upper 110 and lower 90: 105 gives 1, 110 or
                    // more gives 3, 95 gives 2, 90 or less gives 4, and 100 gives 0.
                    return 3;
                }
                else if (value <= lower)
                {
                    return 4;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
            }
            // Type values other than 0 and 1 reach this line and get 0.
            return 0;
        }

        /// <summary>
        /// Command messages from the quote API are received here; the body is empty, so they have
        /// no effect.
        /// </summary>
        private static void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Copies ShowConfirmWindow onto every window's confirm checkbox. Any change to that flag
        /// needs this call to reach open windows.
        /// </summary>
        public static void ChangeOrderBoxConfirmCheckBoxStatus()
        {
            try
            {
                foreach (var i in list_orderBox)
                {
                    // Checkboxes are WPF controls, so this assignment expects to run on the thread
                    // that owns the windows; an exception is logged and stops the remaining
                    // windows.
                    i.checkBox.IsChecked = ShowConfirmWindow;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns |diff| prices, each one more tick away from price: upward for positive diff,
        /// downward for negative. A tick size of zero or below, or a failure during stepping,
        /// fills the remaining entries with price. If the tick size cannot be read at all, every
        /// entry is price.
        /// </summary>
        private static List<string> GetTickPrice(int diff, String symbol, String price)
        {
            // Every path pads this list up to |diff| entries, so callers can index it 0 to
            // |diff|-1 without a count check. diff 0 gives an empty list.
            List<string> nTickList = new List<string>();
            try
            {
                // A tick size string that is not a decimal makes Parse throw. The outer catch then
                // fills every entry with price.
                decimal TickSize = decimal.Parse(Util.GetInstrumentInfo(symbol).TickSize);
                if (TickSize == 0)
                {
                    while (nTickList.Count < Math.Abs(diff)) nTickList.Add(price);
                    return nTickList;
                }
                else if (TickSize > 0)
                {
                    try
                    {
                        // Each pass starts again from the unchanged price, so the offset is i
                        // ticks, not a running total that could drift.
                        for (int i = 1; i <= Math.Abs(diff); i++)
                        {
                            long tprice = Util.ConvertToTrade(symbol, price);
                            // The tick is converted to the same integer units as tprice by
                            // multiplying with Defines.PRICE_FACTOR. Example: tick 0.05, price
                            // "100.00" and diff 4 give the values 100.05, 100.10, 100.15 and
                            // 100.20, as formatted by ConvertToDisplay; diff -4 gives 99.95 down
                            // to 99.80.
                            long nTickSize = (long)(TickSize * Defines.PRICE_FACTOR);
                            if (diff > 0)
                            {
                                // A positive diff steps up and is used for the ask ladder; a
                                // negative diff steps down and is used for the bid ladder.
                                tprice = tprice + i * nTickSize;
                            }
                            else
                            {
                                tprice = tprice - i * nTickSize;
                            }
                            // Each stepped value goes back through the symbol's display
                            // formatting, so ladder strings have the same form as the best bid,
                            // ask and trading price strings they are compared with.
                            String newPrice = Util.ConvertToDisplay(symbol, tprice);
                            nTickList.Add(newPrice);
                        }
                        return nTickList;
                    }
                    catch (Exception ex)
                    {
                        // If the price cannot be converted, for example when it is "", the entries
                        // already made stay and the rest repeat the original price, so the list
                        // still has |diff| entries.
                        Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        while (nTickList.Count < Math.Abs(diff)) nTickList.Add(price);
                        return nTickList;
                    }
                }
                else
                {
                    while (nTickList.Count < Math.Abs(diff)) nTickList.Add(price);
                    // A negative tick size is treated like zero: every entry is the original
                    // price.
                    return nTickList;
                }

            }
            catch (Exception ex)
            {
                // Failures reaching this handler are logged, and the padding below still returns a
                // full-length list.
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            while (nTickList.Count < Math.Abs(diff)) nTickList.Add(price);
            return nTickList;
        }
        /// <summary>
        /// Decimal places for Delta, used both as the Math.Round precision and in the "F" format so
        /// trailing zeros show. These are public and mutable, so changes apply to the next Greeks
        /// update; earlier displayed strings keep their old precision.
        /// </summary>
        public static int frac_Delta = 4;
        /// <summary>
        /// Decimal places for Gamma, used the same way as frac_Delta.
        /// </summary>
        public static int frac_Gamma = 4;
        /// <summary>
        /// Decimal places for Theta, used the same way as frac_Delta.
        /// </summary>
        public static int frac_Theta = 4;
        /// <summary>
        /// Decimal places for Vega, used the same way as frac_Delta.
        /// </summary>
        public static int frac_Vega = 4;
        /// <summary>
        /// Decimal places for Rho, used the same way as frac_Delta.
        /// </summary>
        public static int frac_Rho = 4;
        /// <summary>
        /// Shared by the IV and HV rows, so changing it changes both; the "%" suffix is added after
        /// formatting.
        /// </summary>
        public static int frac_IV = 2;
    }
}
