using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Linq;
using I4Framework;
using TCTradeWrapperAPILib;

namespace OptionTrader
{
    /// <summary>
    /// The option page's shared state and helpers: the board's rows (strikes, calls, puts) and the strategy
    /// legs, the target (underlying, future, hot contract) and its prices, the ATM and the days left, the
    /// selected trade account, the page's settings and modes, and the calls that open the order tickets and
    /// charts.
    /// </summary>
    public static class Common
    {
        #region 資料集合
        /// <summary>The strategy legs (order rows) of the page.</summary>
        public static ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        /// <summary>The board's rows, in strike order: strikes, calls and puts.</summary>
        public static ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public static ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public static ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();
        /// <summary>The same rows by strike key, and the options by symbol.</summary>
        public static ConcurrentDictionary<decimal, PriceData> dict_priceDatas = new ConcurrentDictionary<decimal, PriceData>();
        public static ConcurrentDictionary<decimal, OptionData> dict_optionDatas_call = new ConcurrentDictionary<decimal, OptionData>();
        public static ConcurrentDictionary<decimal, OptionData> dict_optionDatas_put = new ConcurrentDictionary<decimal, OptionData>();
        public static ConcurrentDictionary<string, OptionData> dict_symbol_optionDatas = new ConcurrentDictionary<string, OptionData>();
        /// <summary>The strike keys, ascending, and the strike text shown for each key (an adjusted contract's with its suffix).</summary>
        public static List<decimal> list_price = new List<decimal>();
        public static ConcurrentDictionary<decimal, string> strike_strikePrice_map = new ConcurrentDictionary<decimal, string>();
        /// <summary>The board's subscribed option symbols.</summary>
        public static List<string> list_sub_symbols = new List<string>();
        /// <summary>The adjustment suffixes of the chain's adjusted contracts.</summary>
        public static List<string> SetPRIADJ = new List<string>();
        /// <summary>The P/L and probability charts' price axis (chart and core greeks), densities and break-even prices.</summary>
        public static List<decimal> list_S = new List<decimal>();
        public static List<decimal> list_TCoreS = new List<decimal>();
        public static List<double> list_PDF = new List<double>();
        public static List<decimal> list_bep_price = new List<decimal>();
        /// <summary>The core's Greeks of the legs per chart price.</summary>
        public static Dictionary<decimal, decimal> Delta_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Gamma_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Theta_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Vega_dict_data = new Dictionary<decimal, decimal>();
        /// <summary>The two-leg strategies (scenario ids) that may go out as one spread order.</summary>
        public static string[] array_spread = new string[] { "5", "6", "7", "8", "9", "10", "11", "12" };
        /// <summary>The exchanges the selected account may trade, as the account gives them.</summary>
        public static string OrderExchange = "";
        #endregion

        #region 標的
        /// <summary>The target's quote model, the page header's data.</summary>
        public static TargetData target = new TargetData();
        public static string target_symbol_underlying = "";
        public static string target_symbol_future = "";
        public static string target_symbol_hot = "";
        public static string target_symbol_hotMonth = "";
        /// <summary>The chain's underlying and future, as the first option of the chain names them.</summary>
        public static string Underlying = "";
        public static string Future = "";
        public static decimal target_price = 0;
        public static decimal target_price_underlying = 0;
        public static decimal target_price_future = 0;
        public static decimal target_reference_underlying = 0;
        public static decimal target_upperlimit_underlying = 0;
        public static decimal target_lowerlimit_underlying = 0;
        public static decimal target_tick_underlying = 0;
        public static int tick_size_len_underlying = 0;
        public static decimal target_point_value = 0;
        /// <summary>The options' point value.</summary>
        public static decimal point_value = 1;
        public static double target_vix = 0;
        #endregion

        #region 價平, 天數, 利率
        public static decimal atm_price = 0;
        public static decimal atm_price_close = 0;
        public static decimal atm_price_prime1 = 0;
        public static decimal atm_price_prime2 = 0;
        public static double atm_iv = 0;
        /// <summary>The underlying's 4-week HV (percent) and the floor of the ATM IV (a fraction).</summary>
        public static double defalut_hv = 0;
        public static double defalut_iv = 0.01;
        /// <summary>The strike at the target price, and the next ones above and below it (see SetPrices).</summary>
        public static decimal price_S = 0;
        public static decimal price_H = 0;
        public static decimal price_L = 0;
        /// <summary>The interest rate of the chain (TAIFEX options take market_rate2, others market_rate1).</summary>
        public static double market_rate = 0.01;
        public static double market_rate1 = 0.01;
        public static double market_rate2 = 0.01;
        public static int YearDays = 365;
        public static int left_day = 0;
        public static int left_day_future = 0;
        public static int left_day_option = 0;
        public static int select_left_day = 0;
        /// <summary>End dates as "yy/MM/dd".</summary>
        public static string end_date = "";
        public static string end_date_future = "";
        public static string end_date_option = "";
        public static EndData enddata = new EndData();
        /// <summary>The server's date (yyyy/MM/dd) and its clock's difference from this one, in seconds.</summary>
        public static string server_date = "";
        public static int diff_servertime = 0;
        /// <summary>The charts' price range of the core's greeks.</summary>
        public static decimal max_TCore = 0;
        public static decimal min_TCore = 0;
        public static double max_barValue = 0;
        /// <summary>Decimals of the Greeks and the implied volatility.</summary>
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_IV = 2;
        public static int prob_digit = 2;
        /// <summary>The width (pixels) a price label takes on the charts' axis.</summary>
        public static double price_text_length = 40;
        public static int pre_plchart_ordercount = 0;
        #endregion

        #region 帳號, 模式, 設定
        /// <summary>The account the page trades with (AccountSelector sets it).</summary>
        public static ADIAccount m_trade_account = null;
        public static bool IsSSE = false;
        public static bool IsCFFEX = false;
        public static bool IsM2 = false;
        public static bool is_ETF_Ver = false;
        public static string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
        /// <summary>The name of the page's own (custom) greeks type; the header ignores greeks of this type.</summary>
        public static string TCoreGreeksType = "TCore";
        /// <summary>0: the ATM follows the underlying's price; else the target price (then the future's).</summary>
        public static int ATMPriceType = 0;
        /// <summary>Define.ScenarioType: 1 the legs come from the scenario picker, 2 custom.</summary>
        public static int scenarioType = (int)Define.ScenarioType.CUSTOM;
        public static string scenarioSelect = "";
        /// <summary>0 one order per leg, 1 one spread order.</summary>
        public static int newOrderType = 0;
        public static int analysis_type = 0;
        public static int undate_type = 0;
        public static string option_style = "0";
        public static bool enable_spread_order = false;
        public static bool enableSubUDQuote = false;
        public static bool futureMonthShift = false;
        public static bool isScrollIntoView = false;
        public static bool isreload = false;
        public static bool IsDeteleOrder = false;
        public static bool flag_RendSendOrder = false;
        public static string BarValuePropertyName = "";
        public static string BarValueShowHide = "1";
        public static string UpdateChangeColor = "0";
        public static string ShowSetPRIADJ = "1";
        public static string strAppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        public static string DollarSign = "$";
        private static int new_order_place_count = 0;
        #endregion

        #region 計算
        /// <summary>Days as a fraction of a year (YearDays).</summary>
        public static double CalcTime(double days)
        {
            return days / YearDays;
        }

        /// <summary>
        /// The premium of the option legs: price x quantity x point value, paid (+) on a buy and received (-)
        /// on a sell. A leg's price is its limit price, else its price, else its last price.
        /// </summary>
        public static decimal CalcCost(IEnumerable<OrderData> orders)
        {
            return orders.Where(od => od.Symbol.StartsWith("TC.O.")).Sum(od => Sign(od) * LegPrice(od) * od.Qty * PointValue(od));
        }

        /// <summary>
        /// The margin the legs take: each leg's margin (per lot, from the core) x quantity, for the sold
        /// options and for the futures legs on either side; a bought option takes none.
        /// </summary>
        public static decimal CalcUsedMargin(IEnumerable<OrderData> orders)
        {
            decimal total = 0;
            foreach (OrderData od in orders)
            {
                decimal margin;
                if ((od.Side == 2 || !od.Symbol.StartsWith("TC.O.")) && decimal.TryParse(od.Margin, out margin))
                    total += margin * od.Qty;
            }
            return total;
        }

        /// <summary>The market value of the stock legs: price x quantity x point value, + on a buy, - on a sell.</summary>
        public static decimal CalcMarketValue(List<OrderData> orders)
        {
            return orders.Where(od => od.Symbol.StartsWith("TC.S.")).Sum(od => Sign(od) * LegPrice(od) * od.Qty * PointValue(od));
        }

        private static decimal Sign(OrderData od)
        {
            return od.Side == 2 ? -1 : 1;
        }

        private static decimal LegPrice(OrderData od)
        {
            decimal price;
            if (decimal.TryParse(od.LimitPrice, out price) || decimal.TryParse(od.Price, out price) || decimal.TryParse(od.TradingPrice, out price))
                return price;
            return 0;
        }

        private static decimal PointValue(OrderData od)
        {
            decimal point;
            return decimal.TryParse(od.PointValue, out point) ? point : 1;
        }

        /// <summary>
        /// Sets price_S to the strike nearest the target price (the middle strike when there is no price),
        /// and price_H and price_L to the strikes above and below it (the same strike at either end).
        /// </summary>
        public static void SetPrices(decimal target_price)
        {
            List<decimal> prices = list_price.ToList();
            if (prices.Count == 0)
                return;
            decimal s = target_price > 0 ? prices.OrderBy(p => Math.Abs(p - target_price)).First() : prices[prices.Count / 2];
            int i = prices.IndexOf(s);
            price_S = s;
            price_H = prices[Math.Min(i + 1, prices.Count - 1)];
            price_L = prices[Math.Max(i - 1, 0)];
        }

        /// <summary>
        /// Empties the board's data of the previous chain, and the values kept only while unset (underlying,
        /// future, prices, tick and point value, ATM, option end date), so that the next chain sets them anew.
        /// </summary>
        public static void ClearData()
        {
            list_price.Clear();
            dict_priceDatas.Clear();
            dict_optionDatas_call.Clear();
            dict_optionDatas_put.Clear();
            dict_symbol_optionDatas.Clear();
            Underlying = "";
            Future = "";
            target_price = 0;
            target_price_underlying = 0;
            target_price_future = 0;
            target_tick_underlying = 0;
            target_point_value = 0;
            atm_price = 0;
            atm_price_close = 0;
            atm_price_prime1 = 0;
            atm_price_prime2 = 0;
            isScrollIntoView = false;
            futureMonthShift = false;
            end_date_option = "";
            left_day_option = 0;
            max_barValue = 0;
        }

        /// <summary>Picks the scenario type (Define.ScenarioType) and tells the page (OptionTrader_ChangeScenarioType).</summary>
        public static void ChangeScenarioType(int type)
        {
            scenarioType = type;
            Func.SendMessage(null, Define.MessageType.WPF_MESSAGE, type, "OptionTrader_ChangeScenarioType");
        }

        /// <summary>
        /// The colour code of a price against the reference and the limits: 0 par, 1 up, 2 down, 3 at the
        /// upper limit, 4 at the lower limit (the order part's rule).
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            return Order.Common.getColorType(type, value, reference, upper, lower);
        }
        #endregion

        #region 下單匣, 圖表
        /// <summary>
        /// Opens the program's order ticket (011) for the symbol with the selected account: side 1 buy,
        /// 2 sell, 0 none yet; qty 0 leaves the ticket's quantity; orderType is the ticket's order type;
        /// price is the limit price the ticket opens with (the ticket keeps it only for order type 2).
        /// </summary>
        public static void ShowOrderBox(string symbol, int side, int qty = 0, int orderType = 0, string price = "0")
        {
            string account = m_trade_account == null ? "" : m_trade_account.Account;
            string brokerid = m_trade_account == null ? "" : m_trade_account.BrokerID;
            NewOrderBox.MutilControl.ShowOrderBox(0, account, brokerid, symbol, qty, side, target_symbol_underlying, null, orderType, price);
        }

        /// <summary>Opens the five-level order box (005) for the symbol, side 1 buy or 2 sell, with the selected account.</summary>
        public static void ShowOrderBox2(string symbol, int side)
        {
            string account = m_trade_account == null ? "" : m_trade_account.Account;
            LastFiveOrderBox.MainControl.ShowOrderBox(symbol, side, account);
        }

        /// <summary>Switches the five-level order box (005) to the symbol.</summary>
        public static void ChangeOrderBoxSymbol(string symbol)
        {
            LastFiveOrderBox.MainControl.ChangeSymbol(symbol);
        }

        private static Charts.TechChartWindow win_TechChart;

        /// <summary>
        /// Shows the technical chart window (020's chart, following the ChangeSymbol1 messages) with the symbol
        /// in it; the target header's calls (isTarget) and the board's share the one window.
        /// </summary>
        public static void ShowTechWindow(string symbol, string name, bool isTarget = false)
        {
            if (win_TechChart == null || !win_TechChart.IsLoaded)
            {
                win_TechChart = new Charts.TechChartWindow();
                win_TechChart.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                win_TechChart.ShowInTaskbar = true;
                win_TechChart.Width = 800;
                win_TechChart.Height = 600;
                win_TechChart.Content = new TechTrader.UserControl1("ChangeSymbol1");
            }
            win_TechChart.Title = Func.GetResource("OptionTrader.k1203", "Tech Chart").ToString() + " - " + name;
            if (symbol != "")
            {
                QuasaVan.DataObject param = new QuasaVan.DataObject();
                param.Symbol = symbol;
                param.SecurityName = name;
                Func.SendMessage(null, Define.MessageType.Quote, param, "ChangeSymbol1");
            }
            win_TechChart.Show();
            if (win_TechChart.WindowState == System.Windows.WindowState.Minimized)
                win_TechChart.WindowState = System.Windows.WindowState.Normal;
            win_TechChart.Activate();
        }

        /// <summary>Counts the orders placed from the page and tells the count on the host's notification panel.</summary>
        public static void ShowNewOrderPlaceCountMessage()
        {
            new_order_place_count++;
            string text = Func.GetResource("OptionTrader.NewOrderPlaceCount", "Orders placed: [count]").ToString().Replace("[count]", new_order_place_count.ToString());
            Func.SendMessage(null, Define.MessageType.NotifyMessage, new List<string> { Prop.AppID, text }, "SystemNotification");
        }
        #endregion

        #region 連線, 工具
        /// <summary>A quote API connected to the trading core.</summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx GetQuoteAPI()
        {
            TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            return api;
        }

        /// <summary>The core's advanced quote API (custom greeks).</summary>
        public static TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            return new TCQuoteAdvAPILib.QuoteAdvAPI();
        }

        public static System.Windows.Media.ImageSource GetImageFromFile(string path, ImageFormat format)
        {
            return Func.GetImageFromFile(null, path, format, true);
        }

        public static bool IsTextAllowed_PosInt(string text)
        {
            return Order.Common.IsTextAllowed_PosInt(text);
        }

        public static bool IsTextAllowed_PosNum(string text)
        {
            return Order.Common.IsTextAllowed_PosNum(text);
        }

        /// <summary>The INI file's sections, a section's keys and a key's value (the price ladder's readers).</summary>
        public static string[] ReadSections(string path)
        {
            return FastOrderBox.FOrderBox.ReadSections(path);
        }

        public static string[] ReadKeys(string section, string path)
        {
            return FastOrderBox.FOrderBox.ReadKeys(section, path);
        }

        public static string ReadValue(string section, string key, string path, string defaultValue = "")
        {
            return FastOrderBox.FOrderBox.ReadValue(section, key, path, defaultValue);
        }

        public static void WriteLog(string message)
        {
            Func.SystemLogger(Define.LogStatus.Info, "OptionTrader.Common", message);
        }
        #endregion
    }
}
