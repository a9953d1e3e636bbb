/*
 * Draws one order's, or a set of orders', profit-and-loss or Greek values against the underlying
 * price on a WPF canvas. Each order chart first fills dict_data from its orderData over the price
 * grid Common.list_TCoreS, using CalcData, CalcTCorePL_Current, CalcData2_1 or CalcData2_2, and
 * appends that dictionary to the container's list_dict_data or list_dict_data2, chosen by
 * chart_type. An aggregate chart then sums those lists into dict_total with CalcData(list) or
 * CalcData2, pads its value range and widens the container's shared pl_max/pl_min. DoDraw or
 * DoTCoreDraw then sizes the canvas to the container's scroll viewer and maps dict_total to pixels
 * against that shared range, so drawing has to come after every contributing chart has aggregated.
 * The static pre_type, locker and list_color, together with Common's Greek dictionaries, are
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// OptionPLChart.xaml 的互動邏輯
    /// </summary>
    public partial class OptionPLChart : UserControl
    {
        /// <summary>
        /// Shared cache flags for the four Greek names used by CalcTCoreGreeksData. A value of 1
        /// means that Greek was already served since the last reset. All four start at 1, so the
        /// very first request goes through the order-count check and a reset. A name that is not
        /// one of these four keys makes the indexer throw, which the method's outer catch logs.
        /// </summary>
        private static Dictionary<string, int> pre_type = new Dictionary<string, int>() {
            { "Delta", 1 },
            { "Gamma", 1 },
            { "Theta", 1 },
            { "Vega" , 1 }
        };
        /// <summary>
        /// Static, so it serializes CalcTCoreGreeksData across every chart instance; that method
        /// rewrites the static pre_type and the shared Common Greek dictionaries.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// The single order whose values the per-order calc methods compute. Only CalcData()
        /// returns early when it is null; the other calc methods dereference it directly.
        /// </summary>
        public OrderData orderData = null;
        /// <summary>
        /// Price-to-value map for one order or one Greek, replaced by a new dictionary on each
        /// calc. The same instance is appended to the container's list, so the container keeps a
        /// reference to it rather than a snapshot. When this is non-null, DoDraw only sends the
        /// max/min message and draws nothing.
        /// </summary>
        public Dictionary<decimal, decimal> dict_data = null;
        /// <summary>
        /// Running sum of every dictionary passed to CalcData(list) or CalcData2. Nothing in this
        /// class clears it, so each aggregation call adds onto the totals it already holds.
        /// </summary>
        public Dictionary<decimal, decimal> dict_total = new Dictionary<decimal, decimal>();
        /// <summary>
        /// Geometry for the main curve. The constructor attaches it to path0 once, and each draw
        /// clears and refills its segments instead of building a new figure.
        /// </summary>
        private PathFigure pathFig0 = new PathFigure();
        private PathGeometry pathGeo0 = new PathGeometry();
        /// <summary>
        /// One brush per shaded region between break-even prices. It is static, so all chart_type 0
        /// instances share it. DrawData clears and rebuilds it and then broadcasts it in the
        /// ChangePDFChartColor message.
        /// </summary>
        public static List<Brush> list_color = new List<Brush>();

        /// <summary>
        /// This chart's own value range. ChangePLMaxAndMinRang pads it and merges it into the
        /// container's range, and the drawing code reads the container's range, not these fields.
        /// </summary>
        decimal PL_max = 0;
        decimal PL_min = 0;
        /// <summary>
        /// Horizontal axis bounds. A price X maps to the pixel width*(X-S_min)/(S_max-S_min); for
        /// example width 600, S_min 100, S_max 200 and X 150 give x = 300. CalcData() resets them
        /// from Common.min_TCore/max_TCore, and DrawTCoreData resets them to rounded copies of the
        /// same values.
        /// </summary>
        public decimal S_min = PLChartContainer.price_min;
        public decimal S_max = PLChartContainer.price_max;
        /// <summary>
        /// Canvas size cached from the scroll viewer by DoDraw/DoTCoreDraw. A height of 0 makes
        /// both draw methods return before drawing anything.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Marks the aggregate chart. It turns on break-even shading, markers and the zero line in
        /// DrawData, and the ChangePLValue message in CalcData().
        /// </summary>
        public bool isTotalChart = false;
        public int chart_index = -1;

        /// <summary>
        /// 0 or 1. Selects which container list receives this chart's data (list_dict_data or
        /// list_dict_data2) and whether DrawData manages the shared list_color.
        /// </summary>
        public int chart_type = 0;
        public decimal volShock = 0;

        NormalDist normal = new NormalDist(0, 1);
        /// <summary>
        /// Greek name taken from Tag on first load. A non-empty value on the parent switches
        /// DrawData to a fill that closes down to the zero line instead of break-even regions.
        /// </summary>
        public string m_greeks_type = "";
        /// <summary>
        /// Owning container. When it is null, every method falls back to the static
        /// PLChartContainer.self for sizes, lists and ranges.
        /// </summary>
        public PLChartContainer parent = null;

        /// <summary>
        /// The geometry has to be linked to path0 here, because the draw methods only write
        /// segments into pathFig0 and never reattach it.
        /// </summary>
        public OptionPLChart(int charttype = 0)
        {
            InitializeComponent();
            chart_type = charttype;
            path0.Data = pathGeo0;
            pathGeo0.Figures.Add(pathFig0);
            this.Loaded += OptionPLChart_Loaded;
            this.Unloaded += OptionPLChart_Unloaded;
        }

        private void OptionPLChart_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        bool isFirstLoad = true;
        /// <summary>
        /// Loaded can fire every time the control re-enters the visual tree. The flag restricts the
        /// Tag read to the first load, so a Tag changed later is not picked up.
        /// </summary>
        private void OptionPLChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                if (this.Tag != null)
                {
                    this.m_greeks_type = this.Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Sizes the canvas and then either reports dict_data or draws and reports dict_total. The
        /// dict_data check comes first, so a chart holding per-order data never reaches DrawData.
        /// Exceptions are logged and swallowed, so a failed draw leaves whatever geometry was
        /// already on the canvas.
        /// </summary>
        public void DoDraw(bool clearData = true)
        {
            try
            {
                if (parent == null)
                {
                    // With no parent, the size comes from the container singleton's scroll viewer.
                    width = PLChartContainer.self.myScrollViewer.ActualWidth;
                    height = PLChartContainer.self.myScrollViewer.ActualHeight;
                }
                else
                {
                    width = parent.myScrollViewer.ActualWidth;
                    height = parent.myScrollViewer.ActualHeight;
                }
                // The canvas is set to the same width and height that the pixel mapping in
                // DrawData uses, so points line up with the visible viewport.
                this.myCanvas.Width = width;
                this.myCanvas.Height = height;
                if (this.dict_data != null)
                {
                    // The max/min message goes out only for chart_type 0, and only when
                    // Common.analysis_type is 0 or Common.undate_type is 0 or -1.
                    if (chart_type == 0 && (Common.analysis_type == 0 || Common.undate_type == 0 || Common.undate_type == -1))
                    {
                        Func.SendMessage(this, Define.MessageType.Odinary, dict_data, "OptionTrader_ShowMaxMinPL");
                    }
                }
                else if (this.dict_total != null)
                {
                    // Drawing happens before the message, so receivers see a canvas that already
                    // shows dict_total.
                    DrawData(this.dict_total, false, clearData);
                    if (chart_type == 0)
                    {
                        if (Common.analysis_type == 0 || Common.undate_type == 0 || Common.undate_type == -1)
                        {
                            Func.SendMessage(this, Define.MessageType.Odinary, dict_total, "OptionTrader_ShowMaxMinPL");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }


        /// <summary>
        /// Same sizing as DoDraw, but only dict_total is drawn, through DrawTCoreData, and no
        /// max/min message is sent.
        /// </summary>
        public void DoTCoreDraw(bool clearData = true)
        {
            try
            {
                if (parent == null)
                {
                    width = PLChartContainer.self.myScrollViewer.ActualWidth;
                    height = PLChartContainer.self.myScrollViewer.ActualHeight;
                }
                else
                {
                    width = parent.myScrollViewer.ActualWidth;
                    height = parent.myScrollViewer.ActualHeight;
                }
                this.myCanvas.Width = width;
                this.myCanvas.Height = height;
                if (this.dict_total != null)
                {
                    DrawTCoreData(this.dict_total, false, clearData);
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        public void CalcGreeksData(string greeks_type)
        {
        }

        /// <summary>
        /// Fills dict_data with one Greek over the price grid, serving the four Greeks from one
        /// shared computation. It recomputes only for the first Greek requested after a reset, and
        /// a reset happens only when the order count changed, an order was deleted or a reload was
        /// flagged. Trace: all flags at 1, request Delta with a new order count → reset to 0, set
        /// Delta = 1, exactly one flag is set → recompute all four. Then request Gamma → flag 0,
        /// set to 1, two flags set → reuse the cached Gamma. Then request Delta again with no
        /// change → early return.
        /// </summary>
        public void CalcTCoreGreeksData(string greeks_type)
        {
            try
            {
                lock (locker)
                {
                    // A flag of 0 means the Greek has not been served since the reset, so it skips
                    // straight to use of the cache. A flag of 1, or a pending delete or reload,
                    // forces the order-count check.
                    if (pre_type[greeks_type] != 0 || Common.IsDeteleOrder == true || Common.isreload)
                    {
                        if (Common.pre_plchart_ordercount != Common.orderDatas.Count() || Common.IsDeteleOrder == true || Common.isreload)
                        {
                            pre_type = new Dictionary<string, int>() {
                            { "Delta", 0 },
                            { "Gamma", 0 },
                            { "Theta", 0 },
                            { "Vega" , 0 }
                        };
                            // Recording the count and clearing both flags makes the next request
                            // for an already-served Greek return early until the order set changes
                            // again.
                            Common.pre_plchart_ordercount = Common.orderDatas.Count();
                            Common.IsDeteleOrder = false;
                            Common.isreload = false;
                        }
                        else
                        {
                            // This return leaves dict_data and the container's lists untouched, so
                            // the chart keeps its earlier data.
                            return;
                        }
                    }
                    pre_type[greeks_type] = 1;
                    this.dict_data = new Dictionary<decimal, decimal>();
                    // Exactly one flag set means this is the first Greek requested since the
                    // reset. Only that request rebuilds all four shared dictionaries, and it skips
                    // the rebuild when Common.orderDatas is null.
                    if (pre_type.Where(x => x.Value == 1).ToList().Count == 1 && Common.orderDatas != null)
                    {
                        Common.Delta_dict_data = new Dictionary<decimal, decimal>();
                        Common.Gamma_dict_data = new Dictionary<decimal, decimal>();
                        Common.Theta_dict_data = new Dictionary<decimal, decimal>();
                        Common.Vega_dict_data = new Dictionary<decimal, decimal>();
                        try
                        {
                            // For grid position i the index arguments are 1001+10i, 1002+10i,
                            // 1004+10i and 1003+10i; for i = 2 that is 1021, 1022, 1024, 1023. The
                            // four returned values are stored in the order Delta, Gamma, Theta,
                            // Vega.
                            for (int i = 0; i < Common.list_TCoreS.Count; i++)
                            {
                                List<decimal> greeks_data = PLChartContainer.CalcTCoreGreeksData(2, 1001 + i * 10, 1002 + i * 10, 1004 + i * 10, 1003 + i * 10, Common.list_TCoreS[i]);
                                Common.Delta_dict_data[Common.list_TCoreS[i]] = greeks_data[0];
                                Common.Gamma_dict_data[Common.list_TCoreS[i]] = greeks_data[1];
                                Common.Theta_dict_data[Common.list_TCoreS[i]] = greeks_data[2];
                                Common.Vega_dict_data[Common.list_TCoreS[i]] = greeks_data[3];
                            }
                        }
                        catch (Exception exc)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
                        }
                    }
                    switch (greeks_type)
                    {
                        case "Delta":
                            // dict_data points at the shared Common dictionary itself. A later
                            // recompute assigns new dictionaries to Common, and this chart keeps
                            // the old one.
                            this.dict_data = Common.Delta_dict_data;
                            break;
                        case "Gamma":
                            this.dict_data = Common.Gamma_dict_data;
                            break;
                        case "Theta":
                            this.dict_data = Common.Theta_dict_data;
                            break;
                        case "Vega":
                            this.dict_data = Common.Vega_dict_data;
                            break;
                    }

                    PL_max = dict_data.Values.Min();
                    PL_min = dict_data.Values.Max();

                    // Registers the Greek data for aggregation. With a parent, a chart_type other
                    // than 0 or 1 registers nothing.
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data.Add(dict_data);
                    }
                    else
                    {
                        if (chart_type == 0)
                        {
                            parent.list_dict_data.Add(dict_data);
                        }
                        else if (chart_type == 1)
                        {
                            parent.list_dict_data2.Add(dict_data);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }



        /// <summary>
        /// Computes this order's end-date P/L at each grid price through CalcTCorePL_Enddate and
        /// stores it in a fresh dict_data. Only chart_type 0 registers the result. When
        /// isTotalChart is set, a ChangePLValue message is queued at ContextIdle priority so
        /// listeners react after pending layout work.
        /// </summary>
        public void CalcData()
        {
            try
            {
                if (orderData == null) return;
                // The axis bounds follow the same grid extremes that the loop below walks.
                this.S_min = Common.min_TCore;
                this.S_max = Common.max_TCore;
                dict_data = new Dictionary<decimal, decimal>();
                decimal pl_tmp = 0;
                string THEORY_PL_PRICE_TYPE = "0";
                // With the EnableTheoryPLPriceType setting on (its default is "1"), the symbol's
                // trade preference picks the reference-price method. An empty preference falls
                // back to "0", the mid price.
                if (Func.GetAppGlobalPermanentData("EnableTheoryPLPriceType", "1", false) == "1")
                {
                    THEORY_PL_PRICE_TYPE = QuasaVan.Util.GetTradePreferenceSetting(orderData.Symbol).THEORY_PL_PRICE_TYPE;
                }
                if (string.IsNullOrEmpty(THEORY_PL_PRICE_TYPE))
                {
                    THEORY_PL_PRICE_TYPE = "0";
                }
                if (orderData.CallPut == "" && Common.list_TCoreS.Count == 0)
                {
                    foreach (decimal S in Common.list_TCoreS)
                    {
                        pl_tmp = this.CalcTCorePL_Enddate(S, orderData, THEORY_PL_PRICE_TYPE);
                        dict_data[S] = pl_tmp;
                    }
                }
                else {
                    // Each price in Common.list_TCoreS becomes one key, so dict_data has exactly
                    // the grid's prices. An empty grid gives an empty dictionary.
                    foreach (decimal S in Common.list_TCoreS)
                    {
                        pl_tmp = this.CalcTCorePL_Enddate(S, orderData, THEORY_PL_PRICE_TYPE);
                        dict_data[S] = pl_tmp;
                    }
                }

                // With no parent, the data goes to the container singleton's list instead.
                if (chart_type == 0)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data.Add(dict_data);
                    }
                    else
                    {
                        parent.list_dict_data.Add(dict_data);
                    }
                }

                if (isTotalChart)
                {
                    Func.SendMessage(this, Define.MessageType.Odinary, "", System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_ChangePLValue");
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Static P/L at underlying price S for one order, added up from two parts: the order
        /// quantity valued against a current price (pl) and the existing position valued against
        /// its AvgPrice (pl_premium). usePointValue switches between money amounts and raw
        /// price-unit amounts. Any exception in the valuation part is logged and the sum computed
        /// so far is still returned.
        /// </summary>
        public static decimal CalcPL(decimal S, decimal bid, decimal ask, decimal limit, OrderData od, bool usePointValue = true, string THEORY_PL_PRICE_TYPE = "0")
        {
            decimal pl = 0;
            decimal pl_premium = 0;

            decimal X = 0;
            decimal maxOrNot_C = 0;
            decimal maxOrNot_P = 0;
            decimal theoryPrice = 0;
            decimal curPrice = 0;
            // Symbols starting with "TC.O." accept price types "0" to "4". Other symbols accept
            // "0" to "2", and any other value leaves curPrice at 0.
            if (od.Symbol.StartsWith("TC.O."))
            {
                if (THEORY_PL_PRICE_TYPE == "0")
                {
                    // CalcMidPrice returns text. An unparsable or non-positive result falls back
                    // to ReferencePrice.
                    decimal.TryParse(QuasaVan.Util.CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice), out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "1")
                {
                    decimal cbd = 0;
                    decimal cpr = 0;
                    decimal cpr2 = 0;
                    decimal.TryParse(od.Bid, out cbd);
                    decimal.TryParse(od.Ask, out cpr);
                    decimal.TryParse(od.TradingPrice, out cpr2);
                    if (cbd <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cbd);
                    }
                    if (cpr <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr);
                    }
                    if (cpr2 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr2);
                    }
                    // Ask and bid each weigh 10 and the last trade weighs 1. For example bid 10,
                    // ask 12, trade 11 give (120+100+11)/21 = 11. Any non-positive input is first
                    // replaced by ReferencePrice.
                    curPrice = ((10 * cpr) + (10 * cbd) + cpr2) / 21;
                }
                else if (THEORY_PL_PRICE_TYPE == "2")
                {
                    decimal cbd = 0;
                    decimal cpr1 = 0;
                    decimal cpr2 = 0;
                    decimal.TryParse(od.Bid, out cbd);
                    decimal.TryParse(od.Ask, out cpr1);
                    decimal.TryParse(od.TradingPrice, out cpr2);
                    if (cbd <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cbd);
                    }
                    if (cpr1 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr1);
                    }
                    if (cpr2 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr2);
                    }
                    // Plain mean of ask, bid and last trade, each first replaced by ReferencePrice
                    // when non-positive; 10, 12 and 11 give 11.
                    curPrice = (cpr1 + cbd + cpr2) / 3;
                }
                else if (THEORY_PL_PRICE_TYPE == "3")
                {
                    // Uses the order's Theory value, falling back to ReferencePrice when it is not
                    // positive.
                    decimal.TryParse(od.Theory, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "4")
                {
                    decimal.TryParse(od.TradingPrice, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
            }
            else
            {
                if (THEORY_PL_PRICE_TYPE == "0")
                {
                    decimal.TryParse(QuasaVan.Util.CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice), out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "1")
                {
                    decimal.TryParse(od.TradingPrice, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "2")
                {
                    // Side 1 is priced at the ask and side 2 at the bid. Any other side leaves 0,
                    // which then falls back to ReferencePrice.
                    if (od.Side == 1)
                    {
                        decimal.TryParse(od.Ask, out curPrice);
                    }
                    else if (od.Side == 2)
                    {
                        decimal.TryParse(od.Bid, out curPrice);
                    }
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "3")
                {

                }
            }
            try
            {
                // TryParse writes 0 into pv when the instrument's PointValue does not parse.
                // Common.point_value therefore stays only if the instrument lookup returns nothing
                // to parse, never after a failed parse.
                decimal pv = Common.point_value;
                decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(od.Symbol).PointValue, out pv);
                // An empty CallPut gets a linear payoff. Side 1 gains when S rises and any other
                // side gains when it falls. Example: S 105, curPrice 100, Qty 2,
                // target_point_value 50 → (105-100)*2*50 = 500.
                if (od.CallPut == "")
                {
                    if (od.Side == 1)
                    {
                        pl = S - curPrice;
                    }
                    else
                    {
                        pl = curPrice - S;
                    }
                    if (usePointValue)
                    {
                        pl = pl * od.Qty * Common.target_point_value;
                    }
                    else
                    {
                        pl = pl * od.Qty;
                    }
                }
                else
                {
                    // Options are valued at intrinsic value. For X 100 and S 110 the call value is
                    // 10 and the put value is 0; a side-1 call against a curPrice of 3 gives 7 per
                    // unit before multiplying by Qty and pv.
                    X = od.GetStrikePrice();
                    maxOrNot_C = Math.Max(S - X, 0);
                    maxOrNot_P = Math.Max(X - S, 0);
                    if (od.Side == 1)
                    {
                        if (od.CallPut.ToLower() == "c")
                        {
                            pl = maxOrNot_C - curPrice;
                        }
                        else
                        {
                            pl = maxOrNot_P - curPrice;
                        }
                    }
                    else
                    {
                        if (od.CallPut.ToLower() == "c")
                        {
                            pl = -maxOrNot_C + curPrice;
                        }
                        else
                        {
                            pl = -maxOrNot_P + curPrice;
                        }
                    }
                    if (usePointValue)
                    {
                        pl = pl * od.Qty * pv;
                    }
                    else
                    {
                        pl = pl * od.Qty;
                    }
                }

                int position = 0;
                // Position P/L uses the parsed PositionString for the sign and size, but
                // od.Position for the non-zero check. If PositionString does not parse, no
                // position P/L is added.
                if (int.TryParse(od.PositionString, out position))
                {
                    if (od.CallPut == "")
                    {
                        // For an empty CallPut, a non-positive parsed position takes the short
                        // formula, but with od.Position of 0 it adds nothing.
                        if (position > 0)
                        {
                            if (od.Position != 0)
                            {
                                decimal fLimitPrice = 0;
                                if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                    pl_premium = S - fLimitPrice;
                            }
                        }
                        else
                        {
                            if (od.Position != 0)
                            {
                                decimal fLimitPrice = 0;
                                if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                    pl_premium = fLimitPrice - S;
                            }
                        }
                        // The absolute position scales the per-unit P/L, since the sign was
                        // already handled by the formula choice above.
                        if (usePointValue)
                        {
                            pl_premium = pl_premium * Math.Abs(position) * Common.target_point_value;
                        }
                        else
                        {
                            pl_premium = pl_premium * Math.Abs(position);
                        }
                    }
                    else
                    {
                        // For options a parsed position of exactly 0 leaves pl_premium at 0.
                        if (position > 0)
                        {
                            if (od.CallPut.ToLower() == "c")
                            {
                                if (od.Position != 0)
                                {
                                    decimal fLimitPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                        pl_premium = maxOrNot_C - fLimitPrice;
                                }
                            }
                            else
                            {
                                if (od.Position != 0)
                                {
                                    decimal fLimitPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                        pl_premium = maxOrNot_P - fLimitPrice;
                                }
                            }
                        }
                        else if (position < 0)
                        {
                            if (od.CallPut.ToLower() == "c")
                            {
                                if (od.Position != 0)
                                {
                                    decimal fLimitPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                        pl_premium = -maxOrNot_C + fLimitPrice;
                                }
                            }
                            else
                            {
                                if (od.Position != 0)
                                {
                                    decimal fLimitPrice = 0;
                                    if (decimal.TryParse(od.AvgPrice, out fLimitPrice))
                                        pl_premium = -maxOrNot_P + fLimitPrice;
                                }
                            }
                        }

                        // Options use the instrument's pv here, while the empty-CallPut branch
                        // uses Common.target_point_value.
                        if (usePointValue)
                        {
                            pl_premium = pl_premium * Math.Abs(position) * pv;
                        }
                        else
                        {
                            pl_premium = pl_premium * Math.Abs(position);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, exc.Message + Environment.NewLine + exc.StackTrace);
            }
            pl += pl_premium;
            return pl;
        }

        /// <summary>
        /// End-date P/L at grid price S, with the same reference-price selection as CalcPL. An
        /// empty CallPut is valued linearly against S. Options are valued only when IsAnalysis is
        /// true and GreeksList is present, and otherwise return 0. The option value at S is not
        /// intrinsic value but a figure read from GreeksList for S's position in the grid.
        /// </summary>
        public decimal CalcTCorePL_Enddate(decimal S, OrderData od, string THEORY_PL_PRICE_TYPE)
        {
            decimal curPrice = 0;
            if (od.Symbol.StartsWith("TC.O."))
            {
                if (THEORY_PL_PRICE_TYPE == "0")
                {
                    decimal.TryParse(QuasaVan.Util.CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice), out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "1")
                {
                    decimal cbd = 0;
                    decimal cpr = 0;
                    decimal cpr2 = 0;
                    decimal.TryParse(od.Bid, out cbd);
                    decimal.TryParse(od.Ask, out cpr);
                    decimal.TryParse(od.TradingPrice, out cpr2);
                    if (cbd <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cbd);
                    }
                    if (cpr <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr);
                    }
                    if (cpr2 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr2);
                    }
                    curPrice = ((10 * cpr) + (10 * cbd) + cpr2) / 21;
                }
                else if (THEORY_PL_PRICE_TYPE == "2")
                {
                    decimal cbd = 0;
                    decimal cpr1 = 0;
                    decimal cpr2 = 0;
                    decimal.TryParse(od.Bid, out cbd);
                    decimal.TryParse(od.Ask, out cpr1);
                    decimal.TryParse(od.TradingPrice, out cpr2);
                    if (cbd <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cbd);
                    }
                    if (cpr1 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr1);
                    }
                    if (cpr2 <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out cpr2);
                    }
                    curPrice = (cpr1 + cbd + cpr2) / 3;
                }
                else if (THEORY_PL_PRICE_TYPE == "3")
                {
                    decimal.TryParse(od.Theory, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "4")
                {
                    decimal.TryParse(od.TradingPrice, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
            }
            else
            {
                if (THEORY_PL_PRICE_TYPE == "0")
                {
                    decimal.TryParse(QuasaVan.Util.CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice), out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "1")
                {
                    decimal.TryParse(od.TradingPrice, out curPrice);
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "2")
                {
                    if (od.Side == 1)
                    {
                        decimal.TryParse(od.Ask, out curPrice);
                    }
                    else if (od.Side == 2)
                    {
                        decimal.TryParse(od.Bid, out curPrice);
                    }
                    if (curPrice <= 0.0m)
                    {
                        decimal.TryParse(od.ReferencePrice, out curPrice);
                    }
                }
                else if (THEORY_PL_PRICE_TYPE == "3")
                {

                }
            }
            // The position side uses od.Position directly and the order side treats anything other
            // than 1 as the opposite direction. Both parts are scaled by
            // Common.target_point_value.
            if (od.CallPut == "")
            {
                decimal pl_premium = 0;
                decimal pl = 0;
                decimal fLimitPrice = 0;
                // An unparsable AvgPrice becomes 0, so position P/L is measured from zero in that
                // case.
                decimal.TryParse(od.AvgPrice, out fLimitPrice);
                if (od.Position > 0)
                {
                    pl_premium = (S - fLimitPrice) * Math.Abs(od.Position) * Common.target_point_value;
                }
                else if (od.Position < 0)
                {
                    pl_premium = (fLimitPrice - S) * Math.Abs(od.Position) * Common.target_point_value;
                }

                if (od.Side == 1)
                {
                    pl = (S - curPrice) * od.Qty * Common.target_point_value;
                }
                else
                {
                    pl = (curPrice - S) * od.Qty * Common.target_point_value;
                }
                return pl_premium + pl;
            }
            else
            {
                decimal pv = Common.point_value;
                decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(od.Symbol).PointValue, out pv);

                // Options not marked for analysis contribute nothing to the curve at any price.
                if (od.IsAnalysis == false)
                {
                    return 0;
                }

                if (od.GreeksList == null)
                {
                    return 0;
                }

                Decimal greeksPrice = 0;
                // IndexOf needs an exact decimal match. A price missing from the grid gives -1 and
                // reads index 999. For grid position 3 the index is 1009 + 30 = 1039.
                int S_index = Common.list_TCoreS.IndexOf(S);
                greeksPrice = od.GreeksList[1009 + (S_index * 10)];

                decimal pl_premium = 0;
                decimal pl = 0;
                if (od.Position != 0)
                {
                    decimal fLimitPrice = 0;
                    decimal.TryParse(od.AvgPrice, out fLimitPrice);
                    if (od.Position > 0)
                    {
                        pl_premium = (greeksPrice - fLimitPrice) * Math.Abs(od.Position) * pv;
                    }
                    else if (od.Position < 0)
                    {
                        pl_premium = (fLimitPrice - greeksPrice) * Math.Abs(od.Position) * pv;
                    }
                }
                // Unlike the empty-CallPut branch, a side other than 1 or 2 leaves the order part
                // at 0.
                if (od.Side == 1)
                {
                    pl = (greeksPrice - curPrice) * od.Qty * pv;
                }
                else if (od.Side == 2)
                {
                    pl = (curPrice - greeksPrice) * od.Qty * pv;
                }
                return pl_premium + pl;
            }
        }

        /// <summary>
        /// Fills dict_data with this order's P/L at every grid price. Options are valued from the
        /// GreeksList column picked by index: base 1006, 1506 or 2006, plus 10 per grid position.
        /// It has no try/catch, so exceptions reach the caller, and it registers the result only
        /// for chart_type 1.
        /// </summary>
        public void CalcTCorePL_Current(int index)
        {
            dict_data = new Dictionary<decimal, decimal>();
            string THEORY_PL_PRICE_TYPE = "0";
            if (Func.GetAppGlobalPermanentData("EnableTheoryPLPriceType", "1", false) == "1")
            {
                THEORY_PL_PRICE_TYPE = QuasaVan.Util.GetTradePreferenceSetting(orderData.Symbol).THEORY_PL_PRICE_TYPE;
            }
            if (string.IsNullOrEmpty(THEORY_PL_PRICE_TYPE))
            {
                THEORY_PL_PRICE_TYPE = "0";
            }
            // Any index other than 0, 1 or 2 keeps the default base 1006. For index 1 at grid
            // position 2 the lookup is 1506 + 20 = 1526.
            int PVIndex = 1006;
            if (index == 0)
            {
                PVIndex = 1006;
            }
            else if (index == 1)
            {
                PVIndex = 1506;
            }
            else if (index == 2)
            {
                PVIndex = 2006;
            }
            for (int i=0;i<Common.list_TCoreS.Count;i++)
            {
                decimal S = Common.list_TCoreS[i];
                decimal curPrice = 0;
                if (orderData.Symbol.StartsWith("TC.O."))
                {
                    if (THEORY_PL_PRICE_TYPE == "0")
                    {
                        decimal.TryParse(QuasaVan.Util.CalcMidPrice(orderData.Symbol, orderData.Bid, orderData.Ask, orderData.TradingPrice), out curPrice);
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                    else if (THEORY_PL_PRICE_TYPE == "1")
                    {
                        decimal cbd = 0;
                        decimal cpr = 0;
                        decimal cpr2 = 0;
                        decimal.TryParse(orderData.Bid, out cbd);
                        decimal.TryParse(orderData.Ask, out cpr);
                        decimal.TryParse(orderData.TradingPrice, out cpr2);
                        if (cbd <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cbd);
                        }
                        if (cpr <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cpr);
                        }
                        if (cpr2 <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cpr2);
                        }
                        curPrice = ((10 * cpr) + (10 * cbd) + cpr2) / 21;
                    }
                    else if (THEORY_PL_PRICE_TYPE == "2")
                    {
                        decimal cbd = 0;
                        decimal cpr1 = 0;
                        decimal cpr2 = 0;
                        decimal.TryParse(orderData.Bid, out cbd);
                        decimal.TryParse(orderData.Ask, out cpr1);
                        decimal.TryParse(orderData.TradingPrice, out cpr2);
                        if (cbd <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cbd);
                        }
                        if (cpr1 <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cpr1);
                        }
                        if (cpr2 <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out cpr2);
                        }
                        curPrice = (cpr1 + cbd + cpr2) / 3;
                    }
                    else if (THEORY_PL_PRICE_TYPE == "3")
                    {
                        decimal.TryParse(orderData.Theory, out curPrice);
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                    else if (THEORY_PL_PRICE_TYPE == "4")
                    {
                        decimal.TryParse(orderData.TradingPrice, out curPrice);
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                }
                else
                {
                    if (THEORY_PL_PRICE_TYPE == "0")
                    {
                        decimal.TryParse(QuasaVan.Util.CalcMidPrice(orderData.Symbol, orderData.Bid, orderData.Ask, orderData.TradingPrice), out curPrice);
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                    else if (THEORY_PL_PRICE_TYPE == "1")
                    {
                        decimal.TryParse(orderData.TradingPrice, out curPrice);
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                    else if (THEORY_PL_PRICE_TYPE == "2")
                    {
                        if (orderData.Side == 1)
                        {
                            decimal.TryParse(orderData.Ask, out curPrice);
                        }
                        else if (orderData.Side == 2)
                        {
                            decimal.TryParse(orderData.Bid, out curPrice);
                        }
                        if (curPrice <= 0.0m)
                        {
                            decimal.TryParse(orderData.ReferencePrice, out curPrice);
                        }
                    }
                    else if (THEORY_PL_PRICE_TYPE == "3")
                    {

                    }
                }

                // IsAnalysis does not change inside the loop, so an order not marked for analysis
                // returns at the first price. dict_data then stays empty and nothing is
                // registered.
                if (!orderData.IsAnalysis) { return; }

                if (orderData.CallPut == "")
                {
                    decimal pl_premium = 0;
                    decimal pl = 0;
                    if (orderData.Position != 0)
                    {
                        decimal fLimitPrice = 0;
                        decimal.TryParse(orderData.AvgPrice, out fLimitPrice);
                        if (orderData.Position > 0)
                        {
                            // Position P/L is measured from AvgPrice, and an unparsable AvgPrice
                            // is treated as 0.
                            pl_premium = (S - fLimitPrice) * Math.Abs(orderData.Position) * Common.target_point_value;
                        }
                        else if (orderData.Position < 0)
                        {
                            pl_premium = (fLimitPrice - S) * Math.Abs(orderData.Position) * Common.target_point_value;
                        }
                    }
                    if (orderData.Side == 1)
                    {
                        pl = (S - curPrice) * orderData.Qty * Common.target_point_value;
                    }
                    else if (orderData.Side == 2)
                    {
                        pl = (curPrice - S) * orderData.Qty * Common.target_point_value;
                    }
                    dict_data[S] = pl_premium + pl;
                }
                else
                {
                    // A missing GreeksList also returns at the first grid price, with the same
                    // effect as the IsAnalysis check.
                    if (orderData.GreeksList == null) { return; }
                    decimal pv = Common.point_value;
                    // As in CalcPL, an unparsable PointValue makes pv 0.
                    decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(orderData.Symbol).PointValue, out pv);

                    Decimal greeksPrice = 0;
                    greeksPrice = orderData.GreeksList[PVIndex + (i * 10)];

                    decimal pl_premium = 0;
                    decimal pl = 0;
                    if (orderData.Position != 0)
                    {
                        decimal fLimitPrice = 0;
                        decimal.TryParse(orderData.AvgPrice, out fLimitPrice);
                        if (orderData.Position > 0)
                        {
                            pl_premium = (greeksPrice - fLimitPrice) * Math.Abs(orderData.Position) * pv;
                        }
                        else if (orderData.Position < 0)
                        {
                            pl_premium = (fLimitPrice - greeksPrice) * Math.Abs(orderData.Position) * pv;
                        }
                    }
                    if (orderData.Side == 1)
                    {
                        pl = (greeksPrice - curPrice) * orderData.Qty * pv;
                    }
                    else if (orderData.Side == 2)
                    {
                        pl = (curPrice - greeksPrice) * orderData.Qty * pv;
                    }
                    dict_data[S] = pl_premium + pl;
                }
            }

            // Only chart_type 1 charts publish this data, into list_dict_data2.
            if (chart_type == 1)
            {
                if (parent == null)
                {
                    PLChartContainer.self.list_dict_data2.Add(dict_data);
                }
                else
                {
                    parent.list_dict_data2.Add(dict_data);
                }
            }
        }

        /// <summary>
        /// Aggregates per-order dictionaries into dict_total. The first list seeds it when it is
        /// empty, and later lists are added price by price over dict_total's own keys, so prices
        /// only in a later list are ignored. Then it sets PL_max/PL_min, pads them through
        /// ChangePLMaxAndMinRang and queues ChangePLValue at Background priority.
        /// </summary>
        public void CalcData(List<Dictionary<decimal, decimal>> list_dict)
        {
            try
            {
                decimal pl_tmp = 0;
                foreach (Dictionary<decimal, decimal> obj_dict in list_dict)
                {
                    // The emptiness check runs once per list, so only the first list seeds the
                    // total and every later list adds onto it.
                    if (dict_total.Count == 0)
                    {
                        foreach (decimal S in obj_dict.Keys)
                        {
                            dict_total[S] = obj_dict[S];
                        }
                    }
                    else
                    {
                        // Walking a snapshot of the keys lets the loop assign into dict_total
                        // while it enumerates them.
                        foreach (decimal S in dict_total.Keys.Cast<decimal>().ToList())
                        {
                            if (!obj_dict.ContainsKey(S))
                            {
                                // A price in the total but not in this list is logged at verbose
                                // level before the sum is attempted.
                                Func.SystemLogger(Define.LogStatus.Verbose, this, S.ToString());
                            }
                            pl_tmp = dict_total[S] + obj_dict[S];
                            dict_total[S] = pl_tmp;
                        }
                    }
                }

                if (dict_total.Values.Count > 0)
                {
                    PL_max = dict_total.Values.Max();
                    PL_min = dict_total.Values.Min();
                    // A flat curve would give a zero range, so it is mirrored around zero: all
                    // values at 50 give max 50 and min -50, and all at -30 give max 30 and min
                    // -30. All zeros stay at 0 and 0.
                    if (PL_max == PL_min)
                    {
                        if (PL_max > 0)
                            PL_min = -PL_min;
                        else if (PL_max < 0)
                            PL_max = Math.Abs(PL_max);
                    }
                }
                else
                {
                    PL_max = 0;
                    PL_min = 0;
                }

                // Pads the range by 20% on each side and widens the container's shared range.
                ChangePLMaxAndMinRang(false, 0.2);

                Func.SendMessage(this, Define.MessageType.Odinary, "", System.Windows.Threading.DispatcherPriority.Background, "OptionTrader_ChangePLValue");
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Theoretical P/L over the grid at a time horizon t, with a volatility shift sigma given
        /// in percent points. An empty CallPut is valued linearly. Options are valued by
        /// PLCommon.GBSOption with each leg's own implied volatility plus the shift. Both the
        /// existing position and the pending order quantity count, and only chart_type 1 registers
        /// the result.
        /// </summary>
        public void CalcData2_1(double t, double sigma)
        {
            try
            {
                string cp = orderData.CallPut.ToLower();
                double r = Common.market_rate;
                // Converts the percent shift: 5 becomes 0.05. Added to an order IV of "20%" (0.20)
                // this gives 0.25 as the volatility used below.
                sigma = sigma / 100.0;
                // t arrives as an integer count and is replaced by Common.CalcTime's result before
                // use in the pricing formulas.
                t = Common.CalcTime((int)t);
                dict_data = new Dictionary<decimal, decimal>();
                decimal bid = 0;
                decimal ask = 0;
                decimal price = 0;
                decimal avgPrice = 0;
                decimal.TryParse(orderData.Bid, out bid);
                decimal.TryParse(orderData.Ask, out ask);
                decimal.TryParse(orderData.LimitPrice, out price);
                decimal.TryParse(orderData.AvgPrice, out avgPrice);
                // Non-positive bid or ask fall back to ReferencePrice. LimitPrice and AvgPrice
                // have no fallback and are 0 when unparsable.
                if (bid <= 0.0m)
                {
                    decimal.TryParse(orderData.ReferencePrice, out bid);
                }
                if (ask <= 0.0m)
                {
                    decimal.TryParse(orderData.ReferencePrice, out ask);
                }
                for (int i=0;i<Common.list_TCoreS.Count;i++)
                {
                    decimal pl_total = 0;
                    decimal pl = 0;
                    decimal S = Common.list_TCoreS[i];
                    decimal K = orderData.GetStrikePrice();
                    if (cp == "")
                    {
                        if (orderData.Position != 0)
                        {
                            if (orderData.Position > 0)
                            {
                                pl = S - avgPrice;
                            }
                            else
                            {
                                pl = -S + avgPrice;
                            }
                            pl = pl * Math.Abs(orderData.Position) * Common.target_point_value;
                        }
                        if (orderData.Qty != 0)
                        {
                            // OrderType 1 is priced against the live ask for side 1 or bid
                            // otherwise. Any other order type is priced against LimitPrice.
                            if (orderData.OrderType == 1)
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = S - ask;
                                }
                                else
                                {
                                    pl_total = -S + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = S - price;
                                }
                                else
                                {
                                    pl_total = -S + price;
                                }
                            }
                            pl_total = pl_total * orderData.Qty * Common.target_point_value;
                        }
                    }
                    else
                    {

                        if (orderData.Position != 0)
                        {
                            double pl_iv = 0;
                            // The position leg uses the order's IV with any "%" stripped. A
                            // missing or unparsable IV leaves 0, so the shift alone sets the
                            // volatility.
                            if (orderData.IV != null)
                            {
                                double.TryParse(orderData.IV.Replace("%", ""), out pl_iv);
                            }
                            double per_newsigma = sigma + (pl_iv / 100);
                            // d1 is computed once and passed into GBSOption, with PLCommon.b as
                            // the carry term.
                            double d1 = PLCommon.D1((double)S, (double)K, t, r, PLCommon.b, per_newsigma);
                            double pl_Value = PLCommon.GBSOption(cp, (double)S, (double)K, t, r, PLCommon.b, per_newsigma, d1);
                            if (orderData.Position > 0)
                            {
                                pl = (decimal)pl_Value - avgPrice;
                            }
                            else
                            {
                                pl = -(decimal)pl_Value + avgPrice;
                            }
                            // Option legs are scaled by Common.point_value, not by the
                            // instrument's own PointValue as in CalcPL.
                            pl = pl * Math.Abs(orderData.Position) * Common.point_value;
                        }
                        if (orderData.Qty != 0)
                        {
                            double pl_iv = 0;
                            // The pending leg starts from SIV for side 1 and BIV otherwise.
                            if (orderData.Side == 1)
                            {
                                if (orderData.SIV != null)
                                {
                                    double.TryParse(orderData.SIV.Replace("%", ""), out pl_iv);
                                }
                            }
                            else
                            {
                                if (orderData.BIV != null)
                                {
                                    double.TryParse(orderData.BIV.Replace("%", ""), out pl_iv);
                                }
                            }

                            // Fallback chain: side-specific IV, then PIV, then the target's
                            // PIV_Underlying. Each step runs only while pl_iv is still exactly 0.
                            if (pl_iv == 0)
                            {
                                if (orderData.PIV != null)
                                {
                                    double.TryParse(orderData.PIV.Replace("%", ""), out pl_iv);
                                }
                            }
                            if (pl_iv == 0)
                            {
                                double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out pl_iv);
                            }

                            double per_newsigma = sigma + (pl_iv / 100);
                            double d1 = PLCommon.D1((double)S, (double)K, t, r, PLCommon.b, per_newsigma);
                            double pl_Value = PLCommon.GBSOption(cp, (double)S, (double)K, t, r, PLCommon.b, per_newsigma, d1);
                            if (orderData.OrderType == 1)
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = (decimal)pl_Value - ask;
                                }
                                else
                                {
                                    pl_total = -(decimal)pl_Value + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = (decimal)pl_Value - price;
                                }
                                else
                                {
                                    pl_total = -(decimal)pl_Value + price;
                                }
                            }

                            pl_total = pl_total * orderData.Qty * Common.point_value;
                        }
                    }
                    // The value at each price is the position leg plus the pending-order leg; a
                    // zero Position or Qty leaves its leg at 0.
                    dict_data[S] = pl + pl_total;
                }

                if (chart_type == 1)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data2.Add(dict_data);
                    }
                    else
                    {
                        parent.list_dict_data2.Add(dict_data);
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as CalcData2_1, but options are valued with PLCommon.BSAmericanCallApprox2002
        /// instead of GBSOption. The strike is read once before the loop.
        /// </summary>
        public void CalcData2_2(double Time, double sigma)
        {
            try
            {
                string cp = orderData.CallPut.ToLower();
                double r = Common.market_rate;
                sigma = sigma / 100.0;
                Time = Common.CalcTime((int)Time);
                dict_data = new Dictionary<decimal, decimal>();
                decimal X = orderData.GetStrikePrice();
                decimal bid = 0;
                decimal ask = 0;
                decimal price = 0;
                decimal avgPrice = 0;
                decimal.TryParse(orderData.Bid, out bid);
                decimal.TryParse(orderData.Ask, out ask);
                decimal.TryParse(orderData.LimitPrice, out price);
                decimal.TryParse(orderData.AvgPrice, out avgPrice);
                if (bid <= 0.0m)
                {
                    decimal.TryParse(orderData.ReferencePrice, out bid);
                }
                if (ask <= 0.0m)
                {
                    decimal.TryParse(orderData.ReferencePrice, out ask);
                }
                for (int i=0;i<Common.list_TCoreS.Count;i++)
                {
                    decimal pl_total = 0;
                    decimal pl = 0;
                    decimal S = Common.list_TCoreS[i];
                    if (cp == "")
                    {
                        if (orderData.Position != 0)
                        {
                            if (orderData.Position > 0)
                            {
                                pl = S - avgPrice;
                            }
                            else
                            {
                                pl = -S + avgPrice;
                            }
                            pl = pl * Math.Abs(orderData.Position) * Common.target_point_value;
                        }
                        if (orderData.Qty != 0)
                        {
                            if (orderData.OrderType == 1)
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = S - ask;
                                }
                                else
                                {
                                    pl_total = -S + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = S - price;
                                }
                                else
                                {
                                    pl_total = -S + price;
                                }
                            }
                            pl_total = pl_total * orderData.Qty * Common.target_point_value;
                        }
                    }
                    else
                    {
                        if (orderData.Position != 0)
                        {
                            double pl_iv = 0;
                            if (orderData.IV != null)
                            {
                                double.TryParse(orderData.IV.Replace("%", ""), out pl_iv);
                            }
                            double per_newsigma = sigma + (pl_iv / 100);
                            double pl_Value = 0;
                            if (cp == "c")
                            {
                                pl_Value = PLCommon.BSAmericanCallApprox2002((double)S, (double)X, Time, r, PLCommon.b, per_newsigma);
                            }
                            else
                            {
                                // Puts reuse the call approximation with S and X swapped, rate r −
                                // b and carry −b, the usual put–call transformation for this
                                // approximation.
                                pl_Value = PLCommon.BSAmericanCallApprox2002((double)X, (double)S, Time, r - PLCommon.b, -PLCommon.b, per_newsigma);
                            }
                            // A NaN result is set to 0, because casting NaN to decimal throws
                            // OverflowException.
                            if (double.IsNaN(pl_Value))
                            {
                                pl_Value = 0;
                            }
                            if (orderData.Position > 0)
                            {
                                pl = (decimal)pl_Value - avgPrice;
                            }
                            else
                            {
                                pl = -(decimal)pl_Value + avgPrice;
                            }
                            pl = pl * Math.Abs(orderData.Position) * Common.point_value;
                        }
                        if (orderData.Qty != 0)
                        {
                            double pl_iv = 0;
                            if (orderData.Side == 1)
                            {
                                if (orderData.SIV != null)
                                {
                                    double.TryParse(orderData.SIV.Replace("%", ""), out pl_iv);
                                }
                            }
                            else
                            {
                                if (orderData.BIV != null)
                                {
                                    double.TryParse(orderData.BIV.Replace("%", ""), out pl_iv);
                                }
                            }

                            if (pl_iv == 0)
                            {
                                if (orderData.PIV != null)
                                {
                                    double.TryParse(orderData.PIV.Replace("%", ""), out pl_iv);
                                }
                            }
                            if (pl_iv == 0)
                            {
                                double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out pl_iv);
                            }

                            double per_newsigma = sigma + (pl_iv / 100);
                            double pl_Value = 0;
                            if (cp == "c")
                            {
                                pl_Value = PLCommon.BSAmericanCallApprox2002((double)S, (double)X, Time, r, PLCommon.b, per_newsigma);
                            }
                            else
                            {
                                pl_Value = PLCommon.BSAmericanCallApprox2002((double)X, (double)S, Time, r - PLCommon.b, -PLCommon.b, per_newsigma);
                            }
                            if (double.IsNaN(pl_Value))
                            {
                                pl_Value = 0;
                            }

                            if (orderData.OrderType == 1)
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = (decimal)pl_Value - ask;
                                }
                                else
                                {
                                    pl_total = -(decimal)pl_Value + bid;
                                }
                            }
                            else
                            {
                                if (orderData.Side == 1)
                                {
                                    pl_total = (decimal)pl_Value - price;
                                }
                                else
                                {
                                    pl_total = -(decimal)pl_Value + price;
                                }
                            }

                            // As in CalcData2_1, both option legs are scaled by
                            // Common.point_value.
                            pl_total = pl_total * orderData.Qty * Common.point_value;
                        }
                    }
                    dict_data[S] = pl + pl_total;
                }

                if (chart_type == 1)
                {
                    if (parent == null)
                    {
                        PLChartContainer.self.list_dict_data2.Add(dict_data);
                    }
                    else
                    {
                        parent.list_dict_data2.Add(dict_data);
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Aggregates chart_type 1 lists into dict_total. Unlike CalcData(list), it walks each
        /// incoming dictionary's own keys. The range is computed and published only when a parent
        /// is set, and no message is sent.
        /// </summary>
        public void CalcData2(List<Dictionary<decimal, decimal>> list_dict)
        {
            try
            {
                foreach (Dictionary<decimal, decimal> obj_dict in list_dict)
                {
                    if (dict_total.Count == 0)
                    {
                        foreach (decimal S in obj_dict.Keys)
                        {
                            dict_total[S] = obj_dict[S];
                        }
                    }
                    else
                    {
                        foreach (decimal S in obj_dict.Keys)
                        {
                            decimal pl_tmp = dict_total[S] + obj_dict[S];
                            dict_total[S] = pl_tmp;
                        }
                    }
                }

                if (parent != null)
                {
                    if (dict_total.Count > 0)
                    {
                        PL_max = dict_total.Values.Max();
                        PL_min = dict_total.Values.Min();
                        // Same flat-curve mirroring as in CalcData(list), so the padded range is
                        // never zero for non-zero data.
                        if (PL_max == PL_min)
                        {
                            if (PL_max > 0)
                                PL_min = -PL_min;
                            else if (PL_max < 0)
                                PL_max = Math.Abs(PL_max);
                        }
                        ChangePLMaxAndMinRang(false, 0.2);
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged and the method returns, leaving dict_total with whatever was
                // summed before the failure.
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Black–Scholes d1 = (ln(S/K) + (r + σ²/2)t)/(σ√t). Example: S = K = 100, r = 0, σ = 0.2,
        /// t = 1 gives 0.02/0.2 = 0.1. Division by zero in double arithmetic gives Infinity or NaN
        /// instead of an exception, so the catch does not cover σ or t of 0.
        /// </summary>
        private double D1(double S, double t, double r, double sigma, double K)
        {
            double d1 = 0;
            try
            {
                d1 = (Math.Log(S / K, Math.E) + (r + (0.5) * Math.Pow(sigma, 2)) * t) / (sigma * Math.Sqrt(t));
            }
            catch (Exception) { d1 = 0; }
            return d1;
        }

        /// <summary>
        /// d2 = d1 − σ√t; continuing the example, 0.1 − 0.2 = −0.1.
        /// </summary>
        private double D2(double d1, double t, double sigma)
        {
            double d2 = 0;
            try
            {
                d2 = d1 - sigma * Math.Sqrt(t);
            }
            catch (Exception) { d2 = 0; }
            return d2;
        }

        /// <summary>
        /// Keeps the unpadded range in the static pl_max_ori/pl_min_ori, pads both ends by percent
        /// of the range, and forces the range to include zero. It then only widens the container's
        /// pl_max/pl_min, never narrowing them. Example: max 1000 and min −200 pad by 240 to 1240
        /// and −440; max 500 and min 100 pad to 580 and 20, and the min is then clamped to 0.
        /// </summary>
        private void ChangePLMaxAndMinRang(bool forceToChange = false, double percent = 0.2)
        {
            try
            {
                PLChartContainer.pl_max_ori = PL_max;
                PLChartContainer.pl_min_ori = PL_min;
                decimal pl_range = PL_max - PL_min;
                PL_max = PL_max + (pl_range * (decimal)percent);
                PL_min = PL_min - (pl_range * (decimal)percent);
                // The clamps keep the zero line inside the drawn range, so the pixel Y computed
                // for 0 always lies on the canvas.
                if (PL_max < 0)
                {
                    PL_max = 0;
                }
                if (PL_min > 0)
                {
                    PL_min = 0;
                }

                
                // The container's range only grows here, so it has to be reset elsewhere before a
                // smaller one can appear.
                if (parent == null)
                {
                    if (PLChartContainer.self.pl_max < PL_max)
                    {
                        PLChartContainer.self.pl_max = PL_max;
                    }
                    if (PLChartContainer.self.pl_min > PL_min)
                    {
                        PLChartContainer.self.pl_min = PL_min;
                    }
                }
                else
                {
                    if (parent.pl_max < PL_max)
                    {
                        parent.pl_max = PL_max;
                    }
                    if (parent.pl_min > PL_min)
                    {
                        parent.pl_min = PL_min;
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Makes the range symmetric around zero when it straddles zero, then merges it into the
        /// container's range. Example: max 300 and min −100 become 300 and −300. A container range
        /// of exactly 0 and 0 is treated as unset and replaced outright; otherwise it is only
        /// widened.
        /// </summary>
        private void ChangePLMaxAndMinWithSameRange()
        {
            try
            {
                //先判斷極大值與極小值都不為零時，先來對調
                if (PL_max > 0 && PL_min < 0)
                {
                    if (Math.Abs(PL_max) > Math.Abs(PL_min))
                    {
                        PL_min = -PL_max;
                    }
                    else
                    {
                        PL_max = -PL_min;
                    }
                }
                if (parent == null)
                {
                    if (PLChartContainer.self.pl_max == 0 && PLChartContainer.self.pl_min == 0)
                    {
                        PLChartContainer.self.pl_max = PL_max;
                        PLChartContainer.self.pl_min = PL_min;
                    }
                    else
                    {
                        if (PLChartContainer.self.pl_max < PL_max)
                        {
                            PLChartContainer.self.pl_max = PL_max;
                        }
                        if (PLChartContainer.self.pl_min > PL_min)
                        {
                            PLChartContainer.self.pl_min = PL_min;
                        }
                    }
                }
                else
                {
                    if (parent.pl_max == 0 && parent.pl_min == 0)
                    {
                        parent.pl_max = PL_max;
                        parent.pl_min = PL_min;
                    }
                    else
                    {
                        if (parent.pl_max < PL_max)
                        {
                            parent.pl_max = PL_max;
                        }
                        if (parent.pl_min > PL_min)
                        {
                            parent.pl_min = PL_min;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Parallel lists: entry i of list_path draws list_pathGeo[i], which holds list_pathFig[i],
        /// the filled region i. They grow as needed and never shrink, so their paths stay on the
        /// canvas between draws.
        /// </summary>
        public List<Path> list_path = new List<Path>();
        private List<PathFigure> list_pathFig = new List<PathFigure>();
        private List<PathGeometry> list_pathGeo = new List<PathGeometry>();
        /// <summary>
        /// Break-even markers and price labels, rebuilt on every DrawData call, one pair per
        /// Common.list_bep_price entry.
        /// </summary>
        private List<Border> list_bep_point = new List<Border>();
        private List<TextBlock> list_text_bep = new List<TextBlock>();

        /// <summary>
        /// Maps dict (price → value) to pixels: x as for S_min/S_max, and y = height − height*(v −
        /// pl_min)/(pl_max − pl_min), inverted because canvas y grows downward. It draws the main
        /// curve and, for the aggregate chart, shaded regions between break-even prices coloured by
        /// the sign of the values, plus markers and the zero line. The vertical range is the
        /// container's shared one, so all charts share one scale.
        /// </summary>
        private void DrawData(Dictionary<decimal, decimal> dict, bool isTotal = false, bool clearData = true)
        {
            // list_color is cleared before the height check, so a call with zero height still
            // leaves the shared list empty.
            if (chart_type == 0)
            {
                list_color.Clear();
            }
            if (height == 0)
            {
                return;
            }
            try
            {
                pathFig0.Segments.Clear();


                // n break-even prices split the curve into n + 1 regions, so at least that many
                // fill paths must exist. New ones are unfilled, transparent-ish at 0.3 opacity,
                // closed and not hit-testable.
                for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                {
                    if (list_path.Count < i)
                    {
                        Path p = new Path();
                        p.IsHitTestVisible = false;
                        p.StrokeThickness = 0;
                        p.Opacity = 0.3;
                        this.myCanvas.Children.Add(p);

                        PathFigure pF = new PathFigure();
                        PathGeometry pG = new PathGeometry();
                        p.Data = pG;
                        pF.IsClosed = true;
                        pG.Figures.Add(pF);

                        list_path.Add(p);
                        list_pathFig.Add(pF);
                        list_pathGeo.Add(pG);
                    }
                    // Each region's brush is reset to Transparent; the point loop later colours it
                    // from the sign of its first non-zero value.
                    if (chart_type == 0)
                    {
                        Brush b = Brushes.Transparent;
                        list_color.Add(b);
                        list_path[i - 1].Fill = list_color[i - 1];
                    }
                }

                // Region figures are cleared only when clearData is set and Common.analysis_type
                // is 0; otherwise new segments are appended to the existing outlines.
                if (clearData && Common.analysis_type == 0)
                {
                    foreach (PathFigure pF in list_pathFig)
                    {
                        pF.Segments.Clear();
                    }
                }

                // Per-region baseline y. Each region closes back to this line, and the next region
                // starts from it.
                List<double> y_list = new List<double>();
                for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                {
                    y_list.Add(0);
                }
                decimal pl_max = 0;
                decimal pl_min = 0;
                if (parent == null)
                {
                    pl_max = PLChartContainer.self.pl_max;
                    pl_min = PLChartContainer.self.pl_min;
                }
                else
                {
                    pl_max = parent.pl_max;
                    pl_min = parent.pl_min;
                }
                // Iterates a snapshot because removing children while enumerating the live
                // collection throws. Every TextBlock and Border on the canvas is removed.
                foreach (object o in myCanvas.Children.Cast<object>().ToList())
                {
                    TextBlock tb = o as TextBlock;
                    if (tb != null)
                    {
                        this.myCanvas.Children.Remove(tb);
                    }
                    else
                    {
                        Border bo = o as Border;
                        if (bo != null)
                        {
                            this.myCanvas.Children.Remove(bo);
                        }
                    }
                }

                list_text_bep.Clear();
                list_bep_point.Clear();
                for (int i = 1; i <= Common.list_bep_price.Count; i++)
                {
                    TextBlock tb = new TextBlock();
                    Canvas.SetBottom(tb, 1);
                    Canvas.SetLeft(tb, -100);
                    tb.FontSize = 12;
                    tb.Foreground = new BrushConverter().ConvertFromString("#FF4E00") as SolidColorBrush;
                    tb.Width = 50;
                    this.myCanvas.Children.Add(tb);
                    Panel.SetZIndex(tb, 999);
                    list_text_bep.Add(tb);

                    Border bo = new Border();
                    Canvas.SetTop(bo, 0);
                    Canvas.SetLeft(bo, 0);
                    bo.Height = 9;
                    bo.Width = 9;
                    bo.Background = new BrushConverter().ConvertFromString("#FFD800") as SolidColorBrush;
                    bo.CornerRadius = new CornerRadius(5);
                    bo.BorderBrush = new BrushConverter().ConvertFromString("#FD9419") as SolidColorBrush;
                    bo.BorderThickness = new Thickness(1);
                    bo.Visibility = System.Windows.Visibility.Hidden;
                    this.myCanvas.Children.Add(bo);
                    Panel.SetZIndex(bo, 999);
                    list_bep_point.Add(bo);
                }

                foreach (Border bo in list_bep_point)
                {
                    bo.Visibility = System.Windows.Visibility.Hidden;
                }
                foreach (TextBlock tb in list_text_bep)
                {
                    tb.Text = "";
                }

                // Pixel y of the zero value. Example: height 400, pl_max 1000, pl_min −1000 → Y =
                // 400 − 400*1000/2000 = 200. A zero range gives Y = height.
                decimal Y = (decimal)height - ((pl_max - pl_min) == 0 ? 0 : (decimal)height * (0 - pl_min) / (pl_max - pl_min));
                decimal w = 0;
                decimal h = 0;
                int bep_index = 0;
                // Enumeration order is taken as ascending price: next_X is the key after X in that
                // order, and the Min/Max comparisons mark the two ends of the curve.
                foreach (decimal X in dict.Keys)
                {
                    h = dict[X];
                    decimal next_X = 0;
                    // At the largest key next_X stays 0, so the crossing test below cannot match
                    // on the last point.
                    if (X < dict.Keys.Max())
                    {
                        next_X = dict.Keys.ToList()[dict.Keys.ToList().IndexOf(X) + 1];
                    }
                    decimal x = S_max - S_min == 0 ? 0 : (decimal)width * (X - S_min) / (S_max - S_min);
                    // Example with the numbers above: a value of 500 gives w = 400 − 400*1500/2000
                    // = 100, a quarter of the way down.
                    w = (decimal)height - ((pl_max - pl_min) == 0 ? 0 : (decimal)height * (h - pl_min) / (pl_max - pl_min));
                    if (X == dict.Keys.Min())
                    {
                        // In Greek mode the curve starts on the zero line at the left edge and
                        // runs to the first point, so together with the closing segment it
                        // outlines the area between the curve and zero.
                        if (parent != null && parent.m_greeks_type != "")
                        {
                            pathFig0.StartPoint = new Point(0, (double)Y);
                            LineSegment l1 = new LineSegment(new Point((double)x, (double)w), true);
                            pathFig0.Segments.Add(l1);
                        }
                        else
                        {
                            pathFig0.StartPoint = new Point((double)x, (double)w);
                        }
                        // The first region always starts at the first point's x on the zero line,
                        // whatever mode is drawn.
                        list_pathFig[0].StartPoint = new Point((double)x, (double)Y);
                    }
                    else
                    {
                        LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                        pathFig0.Segments.Add(l);
                    }

                    if (parent != null && parent.m_greeks_type != "")
                    {
                        // In Greek mode the last point drops back to the zero line to close the
                        // outline.
                        if (X == dict.Keys.Max())
                        {
                            LineSegment l = new LineSegment(new Point((double)x, (double)Y), true);
                            pathFig0.Segments.Add(l);
                        }
                    }
                    else if (isTotalChart && chart_type == 0)
                    {
                        if (m_greeks_type != "")
                        { Func.SystemLogger(Define.LogStatus.Verbose, this, " isTotalChart&&  chart_type == 0"); }

                        // With break-even prices, points are handed to region bep_index until the
                        // walk passes that price, and then to the next region.
                        if (Common.list_bep_price.Count > 0)
                        {
                            if (m_greeks_type != "")
                            { Func.SystemLogger(Define.LogStatus.Verbose, this, " 有損益兩平點 "); }
                            if (bep_index <= Common.list_bep_price.Count - 1)
                            {
                                decimal bep_price = Common.list_bep_price[bep_index];
                                PathFigure pF = list_pathFig[bep_index];
                                Border bo = list_bep_point[bep_index];
                                TextBlock tb = list_text_bep[bep_index];

                                if (bep_index <= Common.list_bep_price.Count - 1)
                                {
                                    // Points at or left of the current break-even price belong to
                                    // region bep_index.
                                    if (X <= bep_price)
                                    {
                                        //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色
                                        if (X <= bep_price)
                                        {
                                            // A region's colour comes from its first non-zero
                                            // value: 0 gives Gray, positive Red, negative Green,
                                            // and Red or Green is then kept. Values 0, 0, −50 give
                                            // Gray, Gray, then Green.
                                            if (list_color[bep_index] == Brushes.Transparent || list_color[bep_index] == Brushes.Gray)
                                            {
                                                if (h == 0)
                                                {
                                                    list_color[bep_index] = Brushes.Gray;
                                                }
                                                else if (h > 0)
                                                {
                                                    list_color[bep_index] = Brushes.Red;
                                                }
                                                else
                                                {
                                                    list_color[bep_index] = Brushes.Green;
                                                }
                                            }
                                        }
                                        //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色

                                        LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                                        pF.Segments.Add(l);
                                        // A crossing is X equal to the break-even price, or X
                                        // below it with the next key above it. The region is then
                                        // closed along the baseline back to the left edge, and the
                                        // next region starts at this x on the same baseline.
                                        if (X == bep_price || (X < bep_price && next_X > bep_price))
                                        {
                                            // Only the first region drops vertically to the zero
                                            // line at the crossing x and sets its baseline to Y;
                                            // later regions inherit the baseline copied below.
                                            if (bep_index == 0)
                                            {
                                                h = 0;
                                                x = S_max - S_min == 0 ? 0 : (decimal)width * (X - S_min) / (S_max - S_min);
                                                y_list[bep_index] = (double)Y;
                                                l = new LineSegment(new Point((double)x, y_list[bep_index]), true);
                                                pF.Segments.Add(l);
                                            }
                                            l = new LineSegment(new Point(0, y_list[bep_index]), true);
                                            pF.Segments.Add(l);
                                            list_pathFig[bep_index + 1].StartPoint = new Point((double)x, y_list[bep_index]);
                                            y_list[bep_index + 1] = y_list[bep_index];
                                            bep_index += 1;

                                            if (isTotalChart && chart_type == 0)
                                            {
                                                // The marker sits at the exact break-even price, not
                                                // at the grid point, and is centred by subtracting
                                                // half its 9-pixel size.
                                                decimal bep_x = S_max - S_min == 0 ? 0 : (decimal)width * (bep_price - S_min) / (S_max - S_min);
                                                decimal bep_y = Y;
                                                bo.Visibility = Visibility.Visible;
                                                Canvas.SetLeft(bo, (double)bep_x - (bo.Width / 2));
                                                Canvas.SetTop(bo, (double)bep_y - (bo.Height / 2));

                                                tb.Text = ((double)bep_price).ToString();
                                                // The label goes 16 pixels above the marker when the
                                                // region just closed is Red, and 2 pixels below
                                                // otherwise.
                                                if (bep_index % 2 == 1)
                                                {
                                                    if (list_color[bep_index - 1] == Brushes.Red)
                                                    {
                                                        Canvas.SetLeft(tb, (double)bep_x + 4);
                                                        Canvas.SetTop(tb, (double)bep_y - 16);
                                                    }
                                                    else
                                                    {
                                                        Canvas.SetLeft(tb, (double)bep_x + 4);
                                                        Canvas.SetTop(tb, (double)bep_y + 2);
                                                    }
                                                }
                                                else
                                                {
                                                    if (list_color[bep_index - 1] == Brushes.Red)
                                                    {
                                                        Canvas.SetLeft(tb, (double)bep_x + 4);
                                                        Canvas.SetTop(tb, (double)bep_y - 16);
                                                    }
                                                    else
                                                    {
                                                        Canvas.SetLeft(tb, (double)bep_x + 4);
                                                        Canvas.SetTop(tb, (double)bep_y + 2);
                                                    }
                                                }
                                            }
                                        }
                                        else if (X == dict.Keys.Max())
                                        {
                                            // The largest key closes the current region down to
                                            // the zero line at its own x.
                                            l = new LineSegment(new Point((double)x, (double)Y), true);
                                            pF.Segments.Add(l);
                                        }
                                    }
                                    else
                                    {
                                        // A point already right of the current break-even price
                                        // without a detected crossing moves the walk to the next
                                        // region, starting on the zero line.
                                        list_pathFig[bep_index + 1].StartPoint = new Point((double)x, (double)Y);
                                        y_list[bep_index + 1] = (double)Y;
                                        bep_index += 1;
                                    }
                                }
                                else
                                {
                                    //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色
                                    if (list_color[bep_index] == Brushes.Transparent || list_color[bep_index] == Brushes.Gray)
                                    {
                                        if (h == 0)
                                        {
                                            list_color[bep_index] = Brushes.Gray;
                                        }
                                        else if (h > 0)
                                        {
                                            list_color[bep_index] = Brushes.Red;
                                        }
                                        else
                                        {
                                            list_color[bep_index] = Brushes.Green;
                                        }
                                    }
                                    //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色

                                    LineSegment l = new LineSegment(new Point((double)x, y_list[bep_index]), true);
                                    list_pathFig[bep_index + 1].Segments.Add(l);
                                    if (X == PLChartContainer.price_max)
                                    {
                                        l = new LineSegment(new Point((double)x, y_list[bep_index]), true);
                                        list_pathFig[bep_index + 1].Segments.Add(l);
                                    }
                                }
                            }
                            else
                            {
                                //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色
                                if (list_color[bep_index] == Brushes.Transparent || list_color[bep_index] == Brushes.Gray)
                                {
                                    if (h == 0)
                                    {
                                        list_color[bep_index] = Brushes.Gray;
                                    }
                                    else if (h > 0)
                                    {
                                        list_color[bep_index] = Brushes.Red;
                                    }
                                    else
                                    {
                                        list_color[bep_index] = Brushes.Green;
                                    }
                                }
                                //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色

                                LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                                // After the last break-even price, every remaining point goes into
                                // the final region, which closes to its baseline at the largest
                                // key.
                                list_pathFig[Common.list_bep_price.Count].Segments.Add(l);
                                if (X == dict.Keys.Max())
                                {
                                    l = new LineSegment(new Point((double)x, y_list[Common.list_bep_price.Count]), true);
                                    list_pathFig[Common.list_bep_price.Count].Segments.Add(l);
                                }
                            }
                        }
                        else
                        {
                            // With no break-even prices, the whole curve fills region 0.
                            if (m_greeks_type != "")
                            { Func.SystemLogger(Define.LogStatus.Verbose, this, " 無損益兩平點 "); }
                            PathFigure pF;
                            if (list_path.Count == 0)
                            {
                                Path p = new Path();
                                p.IsHitTestVisible = false;
                                p.StrokeThickness = 0;
                                p.Opacity = 0.3;
                                this.myCanvas.Children.Add(p);

                                PathFigure pF2 = new PathFigure();
                                PathGeometry pG = new PathGeometry();
                                p.Data = pG;
                                pF2.IsClosed = true;
                                pG.Figures.Add(pF2);

                                list_path.Add(p);
                                list_pathFig.Add(pF2);
                                list_pathGeo.Add(pG);
                            }
                            pF = list_pathFig[0];

                            //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色
                            if (list_color[bep_index] == Brushes.Transparent || list_color[bep_index] == Brushes.Gray)
                            {
                                if (h == 0)
                                {
                                    list_color[bep_index] = Brushes.Gray;
                                }
                                else if (h > 0)
                                {
                                    list_color[bep_index] = Brushes.Red;
                                }
                                else
                                {
                                    list_color[bep_index] = Brushes.Green;
                                }
                            }
                            //2020-04-07 當損益平衡點的顏色為透明自已見離bep_price兩邊的0的顏色

                            if (X == dict.Keys.Min())
                            {
                                Point StartPoint;
                                // The fill starts at the top edge when every value is at most 0,
                                // at the bottom edge when every value is at least 0, and otherwise
                                // on the zero line. The shaded area therefore runs between the
                                // curve and zero or the nearest edge.
                                if (pl_max <= 0)
                                {
                                    StartPoint = new Point(0, 0);
                                }
                                else if (pl_min >= 0)
                                {
                                    StartPoint = new Point(0, height);
                                }
                                else
                                {
                                    StartPoint = new Point(0, (double)Y);
                                }
                                pF.StartPoint = StartPoint;
                                LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                                pF.Segments.Add(l);
                            }
                            else if (X == dict.Keys.Max())
                            {
                                LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                                pF.Segments.Add(l);
                                // The right edge closes at the same baseline choice as the start
                                // point, so the closed figure has a flat bottom or top.
                                if (pl_max <= 0)
                                {
                                    l = new LineSegment(new Point(width, 0), true);
                                }
                                else if (pl_min >= 0)
                                {
                                    l = new LineSegment(new Point(width, height), true);
                                }
                                else
                                {
                                    l = new LineSegment(new Point(width, (double)Y), true);
                                }
                                pF.Segments.Add(l);
                            }
                            else
                            {
                                LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                                pF.Segments.Add(l);
                            }
                        }
                    }
                }

                // The zero line is drawn only for the aggregate chart in chart_type 0 or in Greek
                // mode, and only when the range straddles zero; otherwise it is moved off-canvas
                // to (−10, −10).
                bool DrawZero = false;
                if (isTotalChart && chart_type == 0)
                {
                    DrawZero = true;
                }
                else if (isTotalChart && m_greeks_type != "")
                {
                    DrawZero = true;
                }

                if (DrawZero)
                {
                    if (pl_max > 0 && pl_min < 0)
                    {
                        string pathData = "M 0 " + Y + " L " + width + " " + Y;
                        path_zero.Data = Geometry.Parse(pathData);
                    }
                    else
                    {
                        string pathData = "M -10 -10 L -10 -10";
                        path_zero.Data = Geometry.Parse(pathData);
                    }
                }

                // Listeners get the same shared list_color instance, with one brush per region.
                if (chart_type == 0)
                    Func.SendMessage(this, Define.MessageType.Odinary, list_color, "OptionTrader_ChangePDFChartColor");
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws dict_total as a single curve with no fills, markers or region colours. For
        /// chart_type 0 it empties list_color and does not refill it. The horizontal bounds are
        /// reset from Common.min_TCore/max_TCore rounded to Common.tick_size_len_underlying decimal
        /// places; with 0 places, 16743.256 becomes 16743.
        /// </summary>
        private void DrawTCoreData(Dictionary<decimal, decimal> dict, bool isTotal = false, bool clearData = true)
        {
            if (chart_type == 0)
            {
                list_color.Clear();
            }
            if (height == 0)
            {
                return;
            }
            try
            {
                pathFig0.Segments.Clear();

                // Fill figures left from DrawData are cleared under the same clearData and
                // analysis_type rule, so no stale regions remain.
                if (clearData && Common.analysis_type == 0)
                {
                    foreach (PathFigure pF in list_pathFig)
                    {
                        pF.Segments.Clear();
                    }
                }

                decimal pl_max = 0;
                decimal pl_min = 0;
                if (parent == null)
                {
                    pl_max = PLChartContainer.self.pl_max;
                    pl_min = PLChartContainer.self.pl_min;
                }
                else
                {
                    pl_max = parent.pl_max;
                    pl_min = parent.pl_min;
                }
                decimal Y = (decimal)height - ((pl_max - pl_min) == 0 ? 0 : (decimal)height * (0 - pl_min) / (pl_max - pl_min));
                decimal w = 0;
                decimal h = 0;
                S_max = Math.Round(Common.max_TCore, Common.tick_size_len_underlying);
                S_min = Math.Round(Common.min_TCore, Common.tick_size_len_underlying);
                foreach (decimal X in dict.Keys.ToList())
                {
                    h = dict[X];
                    decimal x = S_max - S_min == 0 ? 0 : ((decimal)width * (X - S_min)) / (S_max - S_min);
                    w = (decimal)height - ((pl_max - pl_min) == 0 ? 0 : (decimal)height * (h - pl_min) / (pl_max - pl_min));
                    // The smallest key sets the start point and each middle key adds a segment.
                    // The largest key adds nothing, so the line stops at the key before it.
                    if (X == dict.Keys.Min())
                    {
                        pathFig0.StartPoint = new Point((double)x, (double)w);
                    }
                    else if(X != dict.Keys.Max())
                    {
                        LineSegment l = new LineSegment(new Point((double)x, (double)w), true);
                        pathFig0.Segments.Add(l);
                    }
                }

                // Unlike DrawData, this always updates the zero line: drawn when the range
                // straddles zero, otherwise moved off-canvas.
                if (pl_max > 0 && pl_min < 0)
                {
                    string pathData = "M 0 " + Y + " L " + width + " " + Y;
                    path_zero.Data = Geometry.Parse(pathData);
                }
                else
                {
                    string pathData = "M -10 -10 L -10 -10";
                    path_zero.Data = Geometry.Parse(pathData);
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
    }
}
