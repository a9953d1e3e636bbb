/*
 * Draws profit/loss or Greek curves for the current order list across a price range, shows a
 * crosshair readout under the mouse, and can refresh itself on a timer. Framework messages arrive
 * in OnFrameworkMessageEx, which keeps the order list and resets the vertical bounds. It then
 * calls AddScale followed by AddChart in P/L mode (empty Tag) or AddGreeksChart in Greek mode (Tag
 * names a Greek). Both builders reuse pooled OptionPLChart instances per order and hand the shared
 * list_dict_data / list_dict_data2 to total charts, and only those totals are placed in myGrid.
 * Mouse moves snap the pointer to the nearest price in Common.list_TCoreS and read each total's
 * dict_total to place the crosshair and fill the PLInfo, OptionPLInfo and Greeks panels. Static
 * fields such as self, price_min and price_max are shared by every instance of the control.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// PLChartContainer.xaml 的互動邏輯
    /// </summary>
    public partial class PLChartContainer : UserControl
    {
        /// <summary>
        /// Set in the Loaded handler, and only by the instance whose Tag is empty (P/L mode).
        /// Greek-mode instances never assign it, so it points at the P/L chart.
        /// </summary>
        public static PLChartContainer self = null;

        public static decimal price_interval = 50;
        public static decimal pl_max_ori = 0;
        public static decimal pl_min_ori = 0;
        /// <summary>
        /// Horizontal price span of the chart; DrawCross maps the pointer's X onto it, and reused
        /// charts copy it into S_min/S_max. OptionTrader_ClearPLChart resets both ends to 0.
        /// </summary>
        public static decimal price_max = 0;
        public static decimal price_min = 0;
        /// <summary>
        /// Filled by AddChart from Common.target_price_underlying, falling back to Common.price_S
        /// when that is not positive.
        /// </summary>
        public static decimal target_price = 0;
        /// <summary>
        /// Parsed by AddChart from Common.target's best buy and sell strings; a string that fails
        /// to parse leaves 0.
        /// </summary>
        public static decimal target_bid = 0;
        public static decimal target_ask = 0;
        public static List<double> list_t = new List<double>();
        public static List<double> list_sigma = new List<double>();
        /// <summary>
        /// Net money cost of the last order list received in P/L mode, computed in
        /// OnFrameworkMessageEx. Buys add, sells subtract, and held positions add at their average
        /// price.
        /// </summary>
        public static decimal m_cost = 0;
        /// <summary>
        /// Last order list received through OptionTrader_AddOrderPLChart. Resize, reload and the
        /// redraw messages rebuild the charts from this list.
        /// </summary>
        public List<OrderData> list_orderData;
        /// <summary>
        /// One price-to-value dictionary per order, read by the P/L total chart. AddChart indexes
        /// it by the order's position in the list. Every redraw path clears it first so entries
        /// from an earlier list are never summed in.
        /// </summary>
        public List<Dictionary<decimal, decimal>> list_dict_data = new List<Dictionary<decimal, decimal>>();
        /// <summary>
        /// Per-order series for one vol-shock scenario, passed to a total chart's CalcData2.
        /// AddTotalChartTCoreGreeks clears it right after each total so the next scenario starts
        /// empty.
        /// </summary>
        public List<Dictionary<decimal, decimal>> list_dict_data2 = new List<Dictionary<decimal, decimal>>();
        /// <summary>
        /// Taken from Tag on first load. An empty string selects the P/L chart; otherwise the text
        /// names the Greek and is matched against "Delta", "Gamma", "Theta" and "Vega" in
        /// AddTotalChart.
        /// </summary>
        public string m_greeks_type = "";
        /// <summary>
        /// Vertical value range used to turn a value into a Y coordinate in DrawCross, with pl_max
        /// at the top edge. Several message cases reset it to 0 before a redraw.
        /// </summary>
        public decimal pl_max;
        public decimal pl_min;
        /// <summary>
        /// Looked up by name on the main page during the first load and shared by all instances.
        /// Its selected index gates the timer refresh (index 1), the switch to tab 1 on new orders
        /// (from index 0) and Greek drawing (index 2).
        /// </summary>
        static TabControl tabControl_pl = null;
        /// <summary>
        /// Loaded fires again each time the control re-enters the visual tree. This flag confines
        /// the one-time setup to the first time.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Stroke colours for per-order curves, picked by the order's index modulo the array length
        /// (6). AddTotalChart also takes fixed entries from it for the Greek total.
        /// </summary>
        Brush[] brushes1 = new Brush[]
        {
            Brushes.Red,
            Brushes.Green,
            Brushes.Blue,
            Brushes.DarkOrange,
            Brushes.Purple,
            Brushes.Brown
        };

        /// <summary>
        /// Partly transparent ARGB fills in the same order as brushes1. AddTotalChart uses them to
        /// fill the Greek total curve.
        /// </summary>
        Brush[] brushes_fill = new Brush[]
        {
            (SolidColorBrush)new BrushConverter().ConvertFromString("#55FF0000"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#55008000"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#550000FF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#55FF8C00"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#55800080"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#55A52A2A")
        };

        /// <summary>
        /// Stroke per vol-shock scenario index, passed to AddTotalChartTCoreGreeks. Index 0 is the
        /// unshocked curve; the builders produce at most three scenarios, so the fourth entry is
        /// not reached by them.
        /// </summary>
        public static Brush[] brushes2 = new Brush[]
        {
            Brushes.SteelBlue,
            Brushes.Red,
            Brushes.Green,
            Brushes.Purple
        };

        /// <summary>
        /// list_usedChart1 and list_usedChart2 keep every chart created so far, and each redraw
        /// reuses them by position. list_chart1 and list_chart2 hold only the charts used in the
        /// current draw.
        /// </summary>
        List<OptionPLChart> list_chart1 = new List<OptionPLChart>();
        List<OptionPLChart> list_usedChart1 = new List<OptionPLChart>();
        List<OptionPLChart> list_chart2 = new List<OptionPLChart>();
        List<OptionPLChart> list_usedChart2 = new List<OptionPLChart>();

        /// <summary>
        /// The total P/L curve. It is created on first use with chart type 0, which DrawCross
        /// treats as the curve that owns the crosshair and info boxes.
        /// </summary>
        OptionPLChart pl_chart_total1 = null;
        /// <summary>
        /// Totals for vol-shock scenario indices 0, 1 and 2 (no shock, +shock, −shock). They are
        /// created lazily in AddTotalChartTCoreGreeks and reused afterwards.
        /// </summary>
        OptionPLChart pl_chart_total2_1 = null;
        OptionPLChart pl_chart_total2_2 = null;
        OptionPLChart pl_chart_total2_3 = null;
        OptionPLChart pl_chart_total2_4 = null;

        /// <summary>
        /// Thread-pool timer for auto refresh. Its callback runs off the UI thread, so
        /// PleaseReSendOrderDataList marshals its work through the Dispatcher.
        /// </summary>
        public System.Threading.Timer refreshTimer;

        public PLChartContainer()
        {
            // Named elements from the XAML are created here and must exist before any handler
            // below is attached.
            InitializeComponent();

            // Loaded does the first-time setup. SizeChanged rebuilds the curves because their
            // geometry depends on the control's actual size.
            this.Loaded += PLChartContainer_Loaded;
            this.Unloaded += PLChartContainer_Unloaded;
            this.SizeChanged += PLChartContainer_SizeChanged;

            // Mouse-wheel scrolling is swallowed in the handler, so the view does not scroll with
            // the wheel.
            myScrollViewer.PreviewMouseWheel += myScrollViewer_PreviewMouseWheel;

            // Pointer movement over the plot area drives the crosshair, and leaving the area
            // clears it.
            myGrid.MouseMove += myGrid_MouseMove;
            myGrid.MouseLeave += myGrid_MouseLeave;

            // The check box and the seconds combo box together control the auto-refresh timer.
            check_refresh.Click += Check_refresh_Click;
            combobox_sec.SelectionChanged += Combobox_sec_SelectionChanged;

            // Each registered group name is delivered to OnFrameworkMessageEx, whose switch acts
            // on the names it has a case for.
            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_ReDrawOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_TCoreReDrawOrderPLChart");
            Func.RegisterMessage(this, "OptionTrader_ChangePLPriceRange");
            Func.RegisterMessage(this, "OptionTrader_DrawScale");
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset");
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset2");
            Func.RegisterMessage(this, "OptionTrader_ClearPLChart");
            Func.RegisterMessage(this, "OptionTrader_ChangeProduct");
            Func.RegisterMessage(this, "OptionTrader_ChangeSigma");
            Func.RegisterMessage(this, "OptionTrader_ChangeLeftDay");

            // Shows the default historical volatility rounded to one decimal, e.g. 23.46 becomes
            // 23.5.
            decimal_sigma.Value = Convert.ToDecimal(Math.Round(Common.defalut_hv, 1));
            // The tooltip opens to the left of myGrid; MouseMove only moves it vertically
            // afterwards.
            floatingTip.Placement = PlacementMode.Left;
            floatingTip.PlacementTarget = myGrid;
        }

        private void Combobox_sec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new interval takes effect only while auto refresh is checked; otherwise the
            // selection is just remembered for the next start.
            try
            {
                if (check_refresh.IsChecked == true)
                {
                    StartTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Check_refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking (re)creates the timer at the selected interval. Unchecking disposes it
                // and stores an empty "AutoRefreshTimer", which the Loaded handler reads as auto
                // refresh being off.
                if (check_refresh.IsChecked == true)
                {
                    StartTimer();
                }
                else
                {
                    refreshTimer.Dispose();
                    Func.SetAppCommonProperty("AutoRefreshTimer", "", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// timer開始計時
        /// </summary>
        private void StartTimer()
        {
            // Any previous timer is disposed first so only one timer ticks at a time. The interval
            // is then saved so the next load can restore it.
            try
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                }
                // The item text is read as whole seconds and turned into milliseconds, e.g. "5"
                // gives 5000. Text that is not an integer throws, and the exception is logged
                // without a timer being created.
                int second = int.Parse(((ComboBoxItem)combobox_sec.SelectedItem).Content.ToString()) * 1000;
                // Due time and period are equal, so the first tick comes one full interval after
                // starting.
                refreshTimer = new System.Threading.Timer(PleaseReSendOrderDataList, null, second, second);

                // Stored in milliseconds; the Loaded handler compares each item's value times 1000
                // against this string to reselect it.
                Func.SetAppCommonProperty("AutoRefreshTimer", second.ToString(), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void PleaseReSendOrderDataList(object state)
        {
            // Runs on a thread-pool thread. The work is queued to the UI thread at ContextIdle
            // priority because tabControl_pl and the message bus are UI objects.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // The tab control is found only on first load, and the resend request is sent
                    // only while tab index 1 is selected, so ticks on other tabs do nothing.
                    if (tabControl_pl != null)
                    {
                        if (tabControl_pl.SelectedIndex == 1)
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.Private, null, "OptionTrader_ReSendOrderDataList");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void myGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Clears the crosshair here and on the PDF chart, which follows the same pointer,
                // so neither keeps a stale line.
                ClearCross();
                PDFChartContainer.self.ClearCross();
                // The Greeks panel is recomputed with true and then given price 0, returning it
                // from the hover readout to its default values.
                if (Greeks.self != null)
                {
                    Greeks.self.CalcGreeksData(true);
                    Greeks.self.CalcUndateGreeksData(0);
                }
                floatingTip.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Without the price grid there is nothing to snap to, so the crosshair and tooltip
                // stay hidden.
                if (Common.list_TCoreS.Count == 0)
                {
                    return;
                }
                Point pos = e.GetPosition(this.myGrid);
                // The same position goes to the PDF chart so both crosshairs stay aligned on the
                // same X.
                DrawCross(pos);
                PDFChartContainer.self.DrawCross(pos);
                if (Greeks.self != null)
                {
                    // Passing false here, where MouseLeave passes true, lets the Greeks panel tell
                    // hover updates from the reset on leaving.
                    Greeks.self.CalcGreeksData(false);
                }

                if (!floatingTip.IsOpen)
                {
                    floatingTip.IsOpen = true;
                }
                // Keeps the tooltip 30 pixels above the pointer; its horizontal place stays fixed
                // by the left placement set in the constructor.
                floatingTip.VerticalOffset = pos.Y - 30;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

      

        /// <summary>
        /// 清除十字線
        /// </summary>
        public void ClearCross()
        {
            try
            {
                // Parsing an empty string gives an empty geometry, which removes both crosshair
                // lines.
                this.path_cross.Data = Geometry.Parse("");
                border1.Visibility = Visibility.Collapsed;
                border2.Visibility = Visibility.Collapsed;
                // The four scenario P/L values are zeroed so the info panel shows no values from
                // the last hover.
                OptionPLInfo.infoData.PL1 = 0;
                OptionPLInfo.infoData.PL2 = 0;
                OptionPLInfo.infoData.PL3 = 0;
                OptionPLInfo.infoData.PL4 = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static List<decimal> CalcTCoreGreeksData(int type, int DeltaIndex, int GammaIndex, int ThetaIndex, int VegaIndex, decimal Price)
        {
            // Sums position and pending-order Greeks over matching rows of Common.orderDatas, with
            // the indices telling where each Greek sits in a row's GreeksList. It returns [delta ×
            // Price, scaled gamma, theta × point value, vega × point value, raw delta]. The list
            // is five zeros if a matching row lacks GreeksList and empty if an exception is
            // thrown. It also writes the totals and the equivalent quantity into Greeks.greeksData
            // when the Greeks panel exists.
            List<decimal> list_data = new List<decimal>();
            try
            {
                decimal sumDelta = 0;
                decimal sumGamma = 0;
                decimal sumTheta = 0;
                decimal sumVega = 0;
                decimal total = 0;
                decimal eqqty = 0;
                decimal sum2 = 0;
                // Iterates a ToList copy, so changes made to the shared list during the loop do
                // not disturb this enumeration.
                foreach (OrderData data in Common.orderDatas.ToList())
                {
                    // Only rows whose symbol starts with "TC.O" and that are flagged for analysis
                    // count; other rows are skipped entirely.
                    if (data.Symbol.StartsWith("TC.O") && data.IsAnalysis)
                    {
                        // Returns five zeros as soon as one matching row has no Greeks list. Sums
                        // gathered from earlier rows are dropped and Greeks.greeksData is not
                        // updated.
                        if (data.GreeksList == null)
                        {
                            list_data.Add(0);
                            list_data.Add(0);
                            list_data.Add(0);
                            list_data.Add(0);
                            list_data.Add(0);
                            return list_data;
                        }
                        decimal d = 0;
                        decimal g = 0;
                        decimal t = 0;
                        decimal v = 0;
                        decimal d2 = 0;
                        decimal g2 = 0;
                        decimal t2 = 0;
                        decimal v2 = 0;
                        // Rows flagged for analysis but not detail still reach the sums below,
                        // with every per-row Greek left at 0.
                        if (data.IsAnalysis && data.IsDetail)
                        {
                            // An empty CallPut marks an underlying row, which adds delta only: its
                            // held position plus its pending quantity, signed by side.
                            if (data.CallPut == "")
                            {
                                if (data.Position != 0)
                                {
                                    // Underlying rows count one delta per unit of position; Qty is
                                    // signed by side.
                                    d = int.Parse(data.PositionString);
                                }
                                if (data.Qty != 0)
                                {
                                    d2 = data.Qty * (data.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy ? 1 : -1);
                                }
                            }
                            else
                            {
                                // +1 for a buy and −1 otherwise; it signs the pending quantity
                                // below and not the held position, which is read already signed
                                // from PositionString.
                                int callput = 0;
                                if (data.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy)
                                {
                                    callput = 1;
                                }
                                else
                                {
                                    callput = -1;
                                }

                                // The caller's Price is replaced by the value stored five slots
                                // after VegaIndex. The final scaling therefore uses the value from
                                // the last option row processed, e.g. with VegaIndex 3 it reads
                                // GreeksList[8].
                                int index = VegaIndex + 5;
                                Price = data.GreeksList[index];

                                // The held part multiplies each Greek by the integer in
                                // PositionString, e.g. delta 0.4 and position −3 add −1.2. A
                                // non-integer string throws into the outer catch.
                                if (data.Position != 0)
                                {
                                    int temp_p = int.Parse(data.PositionString);
                                    g = data.GreeksList[GammaIndex] * temp_p;
                                    d = data.GreeksList[DeltaIndex] * temp_p;
                                    t = data.GreeksList[ThetaIndex] * temp_p;
                                    v = data.GreeksList[VegaIndex] * temp_p;
                                }

                                // The pending part has its own catch: if GreeksList is too short,
                                // its count is logged and only this row's pending Greeks are
                                // skipped, while the held part stays in the sums.
                                try
                                {
                                    if (data.Qty != 0)
                                    {
                                        int temp_q = data.Qty * callput;

                                        g2 = data.GreeksList[GammaIndex] * temp_q;
                                        d2 = data.GreeksList[DeltaIndex] * temp_q;
                                        t2 = data.GreeksList[ThetaIndex] * temp_q;
                                        v2 = data.GreeksList[VegaIndex] * temp_q;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "CalcGreeksList Count = " + data.GreeksList.Count);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                        // Only delta is weighted by each row's own point value. A point value that
                        // fails to parse stays 0 and removes the row's delta from the total, while
                        // its gamma, theta and vega still count.
                        decimal point_value_underlying;
                        decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(data.Symbol).PointValue,
                            out point_value_underlying);
                        sumDelta += (d + d2) * point_value_underlying;
                        sumGamma += g + g2;
                        sumTheta += t + t2;
                        sumVega += v + v2;
                    }
                }

                sum2 = sumDelta;

                // With the system name "GALAXY", the equivalent quantity divides delta by the
                // ratio of target to row point value, e.g. delta 100 with values 50 and 10 gives
                // 100 / 5 = 20. Any other system uses delta as is.
                if (Common.TCSystemName == "GALAXY")
                {
                    if (Common.point_value != 0 && Common.target_point_value != 0)
                    {
                        eqqty = sumDelta / (Common.target_point_value / Common.point_value);
                    }
                }
                else
                {
                    if (sumDelta != long.MinValue)
                    {
                        eqqty = sumDelta;
                    }
                }

                if (Greeks.self != null)
                {
                    Greeks.greeksData.Delta = sumDelta;
                    Greeks.greeksData.Gamma = sumGamma;
                    Greeks.greeksData.Theta = sumTheta;
                    Greeks.greeksData.Vega = sumVega;
                    // A full-width dash is shown when either point value is zero; otherwise the
                    // quantity is rounded to Common.frac_Delta decimals and formatted with that
                    // many digits.
                    if (Common.point_value == 0 || Common.target_point_value == 0)
                    {
                        Greeks.greeksData.EqualQty = "－";
                    }
                    else
                    {
                        Greeks.greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta + "}",
                            Math.Round(eqqty, Common.frac_Delta));
                    }
                }

                // Scaling for the returned list only, since Greeks.greeksData already holds the
                // raw sums. Gamma is multiplied by Price² × 100, e.g. 0.002 at Price 100 gives
                // 2000; theta and vega are multiplied by Common.point_value.
                sumGamma = sumGamma * Price * Price * 100;
                sumTheta *= Common.point_value;
                sumVega *= Common.point_value;
                // The raw delta is kept as the fifth entry before delta is turned into a money
                // amount by multiplying by Price.
                total = sumDelta;
                sumDelta = sumDelta * Price;

                // Each entry that equals long.MinValue is replaced with 0 before being returned.
                list_data.Add(sumDelta == long.MinValue ? 0 : sumDelta);
                list_data.Add(sumGamma == long.MinValue ? 0 : sumGamma);
                list_data.Add(sumTheta == long.MinValue ? 0 : sumTheta);
                list_data.Add(sumVega == long.MinValue ? 0 : sumVega);
                list_data.Add(total == long.MinValue ? 0 : total);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return list_data;
        }

        public static List<decimal> CalcGreeksData(decimal price, decimal volShock = 0)
        {
            // Only undate_type −1 computes Greeks here and returns four values. For 0 or 1 the
            // work goes to Greeks.self.CalcUndateGreeksData and null is returned, as it is for any
            // other value or an exception, so callers must handle null.
            try
            {
                if (Common.undate_type == -1)
                {
                    double total = 0;
                    double gamma = 0;
                    double theata = 0;
                    double vega = 0;
                    decimal eqqty = 0;
                    double mktprice = (double)price;
                    double tof = 0.00001;
                    // The literal is overwritten at once; PLCommon.tof decides the time step used
                    // for the American-style theta.
                    tof = PLCommon.tof;
                    double s = 0;
                    // Time to expiry comes from the remaining days minus the PassDay setting, so
                    // moving PassDay forward shortens the horizon of every Greek below.
                    s = Common.CalcTime(Common.left_day - PricePLList.settingData.PassDay);
                    double tf = 0;
                    double mktrfrrate = Common.market_rate;
                    // Walks the shared list directly, unlike CalcTCoreGreeksData, which iterates a
                    // copy.
                    foreach (OrderData _order in Common.orderDatas)
                    {
                        double _delta = 0;
                        double _gamma = 0;
                        double _total = 0;
                        double _delta2 = 0;
                        double _gamma2 = 0;
                        double _total2 = 0;
                        double _gamma3 = 0;
                        double _vega3 = 0;
                        if (_order.IsAnalysis && _order.IsDetail)
                        {
                            // Underlying rows add delta only: the held position from
                            // PositionString plus the pending quantity signed by side.
                            if (_order.CallPut == "")
                            {
                                int callput = 0;
                                if (_order.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy)
                                {
                                    callput = 1;
                                }
                                else
                                {
                                    callput = -1;
                                }
                                if (_order.Position != 0)
                                {
                                    _delta = int.Parse(_order.PositionString);
                                }
                                if (_order.Qty != 0)
                                {
                                    _delta2 = _order.Qty * callput;
                                }
                            }
                            else
                            {
                                // Any CallPut other than "C" is priced as a put. The lower-case
                                // flag is the form passed to the PLCommon pricing calls.
                                string cp = (_order.CallPut == "C" ? "c" : "p");
                                double strikeprice = (double)_order.GetStrikePrice();
                                int callput = 0;
                                if (_order.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy)
                                {
                                    callput = 1;
                                }
                                else
                                {
                                    callput = -1;
                                }
                                if (_order.Position != 0)
                                {
                                    int temp_p = int.Parse(_order.PositionString);
                                    double unit_iv = 0;
                                    // Held-position volatility comes from the row's IV string with
                                    // any percent sign removed, plus volShock in percentage
                                    // points, then divided by 100, e.g. "20%" with shock 5 gives
                                    // 0.25. An unparsable or missing IV leaves 0 before the shock
                                    // is added.
                                    if (_order.IV != null)
                                    {
                                        double.TryParse(_order.IV.Replace("%", ""), out unit_iv);
                                    }
                                    double sig = (double)volShock + unit_iv;
                                    sig = sig / 100;
                                    double d1 = PLCommon.D1(mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                    // Style "0" uses the closed-form GBS Greeks, sharing one d1,
                                    // and divides theta by Common.YearDays to turn an annual
                                    // figure into a daily one.
                                    if (Common.option_style == "0")
                                    {
                                        _delta = PLCommon.GBSDelta(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_p;
                                        _gamma = PLCommon.GBSGamma(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_p;
                                        _total = PLCommon.GBSTheta(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) / Common.YearDays * temp_p;
                                        _vega3 = PLCommon.GBSVega(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_p;
                                    }
                                    else if (Common.option_style == "1")
                                    {
                                        double dlt = 0.01;

                                        double temp1 = PLCommon.BSAmericanApproxOption2002(cp, mktprice + dlt, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                        double temp2 = PLCommon.BSAmericanApproxOption2002(cp, mktprice - dlt, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                        double temp3 = PLCommon.BSAmericanApproxOption2002(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig);

                                        _delta = (temp1 - temp2) / (dlt * 2) * temp_p;
                                        _gamma = (temp1 - 2 * temp3 + temp2) / (Math.Pow(dlt, 2)) * temp_p;
                                        // Theta reprices with time shortened by tof, floored at
                                        // tof so it never goes to zero or below, takes the change
                                        // from the current value and multiplies it by 60 × 24.
                                        _total = (PLCommon.BSAmericanApproxOption2002(cp, mktprice, strikeprice, Math.Max(tof, s - tof), mktrfrrate, PLCommon.b, sig) - temp3) * 60 * 24 * temp_p;
                                        // Vega is derived from gamma by the Black-Scholes relation
                                        // gamma × T × S² × σ rather than by repricing.
                                        _vega3 = _gamma * s * Math.Pow(mktprice, 2) * sig;
                                    }
                                }
                                // The pending quantity uses the side's own implied volatility: SIV
                                // for a buy, BIV for a sell. If that is zero it falls back to PIV,
                                // then to the underlying's PIV.
                                if (_order.Qty != 0)
                                {
                                    int temp_q = _order.Qty * callput;

                                    double iv2 = 0;
                                    if (_order.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy)
                                    {
                                        if (_order.SIV != null)
                                        {
                                            double.TryParse(_order.SIV.Replace("%", ""), out iv2);
                                        }
                                    }
                                    else
                                    {
                                        if (_order.BIV != null)
                                        {
                                            double.TryParse(_order.BIV.Replace("%", ""), out iv2);
                                        }
                                    }
                                    if (iv2 == 0)
                                    {
                                        if (_order.PIV != null)
                                        {
                                            double.TryParse(_order.PIV.Replace("%", ""), out iv2);
                                        }
                                        if (iv2 == 0)
                                        {
                                            double.TryParse(Common.target.PIV_Underlying.Replace("%", ""), out iv2);
                                        }
                                    }

                                    // Same shock and percent-to-fraction step as for the held
                                    // position, but on the volatility chosen for the pending
                                    // order.
                                    double sig = (double)volShock + iv2;
                                    sig = sig / 100;
                                    double d1 = PLCommon.D1(mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                    if (Common.option_style == "0")
                                    {
                                        _delta2 = PLCommon.GBSDelta(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_q;
                                        _gamma2 = PLCommon.GBSGamma(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_q;
                                        _total2 = PLCommon.GBSTheta(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) / Common.YearDays * temp_q;
                                        // For the pending part the vega result goes into _gamma3,
                                        // while the held part's vega is in _vega3; both are added
                                        // into vega below.
                                        _gamma3 = PLCommon.GBSVega(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig, d1) * temp_q;
                                    }
                                    else if (Common.option_style == "1")
                                    {
                                        double dlt = 0.01;

                                        double temp1 = PLCommon.BSAmericanApproxOption2002(cp, mktprice + dlt, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                        double temp2 = PLCommon.BSAmericanApproxOption2002(cp, mktprice - dlt, strikeprice, s, mktrfrrate, PLCommon.b, sig);
                                        double temp3 = PLCommon.BSAmericanApproxOption2002(cp, mktprice, strikeprice, s, mktrfrrate, PLCommon.b, sig);

                                        _delta2 = (temp1 - temp2) / (dlt * 2) * temp_q;
                                        _gamma2 = (temp1 - 2 * temp3 + temp2) / (Math.Pow(dlt, 2)) * temp_q;
                                        _total2 = (PLCommon.BSAmericanApproxOption2002(cp, mktprice, strikeprice, Math.Max(tof, s - tof), mktrfrrate, PLCommon.b, sig) - temp3) * 60 * 24 * temp_q;
                                        _gamma3 = _gamma2 * s * Math.Pow(mktprice, 2) * sig;
                                    }
                                }
                            }
                        }
                        decimal point_value_underlying;
                        decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(_order.Symbol).PointValue,
                            out point_value_underlying);
                        // As in CalcTCoreGreeksData, only delta is weighted by the row's own point
                        // value; gamma, theta and vega are summed raw.
                        total += (_delta + _delta2) * (double)point_value_underlying;
                        gamma += _gamma + _gamma2;
                        theata += _total + _total2;
                        vega += _gamma3 + _vega3;
                    }

                    tf += total;
                    if (Common.TCSystemName == "GALAXY")
                    {
                        if (Common.point_value != 0 && Common.target_point_value != 0)
                        {
                            eqqty = (decimal)tf / (Common.target_point_value / Common.point_value);
                        }
                    }
                    else
                    {
                        // The NaN check stands before the double-to-decimal cast because
                        // converting NaN to decimal throws.
                        if (!double.IsNaN(tf))
                        {
                            eqqty = (decimal)tf;
                        }
                    }

                    if (Greeks.self != null)
                    {
                        Greeks.greeksData.Delta = (decimal)tf;
                        Greeks.greeksData.Gamma = (decimal)gamma;
                        Greeks.greeksData.Theta = (decimal)theata;
                        Greeks.greeksData.Vega = (decimal)vega;
                        // Same display rule as the other Greek calculation: a full-width dash when
                        // either point value is zero, otherwise rounded to frac_Delta decimals.
                        if (Common.point_value == 0 || Common.target_point_value == 0)
                        {
                            Greeks.greeksData.EqualQty = "－";
                        }
                        else
                        {
                            Greeks.greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta + "}",
                                Math.Round(eqqty, Common.frac_Delta));
                        }
                    }

                    List<decimal> list_data = new List<decimal>();
                    // Returned values are scaled differently from the panel values. Gamma is
                    // multiplied by point value × 0.5, e.g. 0.004 × 50 × 0.5 = 0.1; theta by point
                    // value; and vega is divided by 100 before the point value is applied.
                    gamma = gamma * (double)Common.point_value * 0.5;
                    theata = theata * (double)Common.point_value;
                    vega = (vega / 100) * (double)Common.point_value;

                    // Delta is returned unscaled here. CalcTCoreGreeksData instead multiplies it
                    // by the price and adds a fifth entry.
                    list_data.Add((decimal)((double.IsNaN(tf)) ? 0 : tf));
                    list_data.Add((decimal)((double.IsNaN(gamma)) ? 0 : gamma));
                    list_data.Add((decimal)((double.IsNaN(theata)) ? 0 : theata));
                    list_data.Add((decimal)((double.IsNaN(vega)) ? 0 : vega));

                    return list_data;
                }
                else if (Common.undate_type == 0 || Common.undate_type == 1)
                {
                    if (Greeks.self != null)
                    {
                        Greeks.self.CalcUndateGreeksData(price);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// 畫十字線
        /// </summary>
        /// <param name="currentPos"></param>
        public void DrawCross(Point currentPos)
        {
            try
            {
                // Nothing is drawn without the price grid, because every value shown is looked up
                // at one of its prices.
                if (Common.list_TCoreS.Count == 0)
                {
                    return;
                }
                // Line geometry uses the live mouse position; the currentPos argument only places
                // the bottom price box.
                Point pos = Mouse.GetPosition(myGrid);
                // The foreach casts every child to OptionPLChart, so myGrid must hold only chart
                // objects. Only total charts are processed, and per-order charts are never added
                // to the grid.
                foreach (OptionPLChart chart in myGrid.Children)
                {
                    if (chart.isTotalChart)
                    {
                        // Maps X linearly onto the price span, e.g. a span of 16000–18000, X 300
                        // and width 1200 give 16000 + 2000 × 0.25 = 16500.
                        decimal sub_price = (price_max - price_min) * (Convert.ToDecimal(pos.X / myGrid.ActualWidth)) + price_min;

                        decimal price;
                        if (m_greeks_type != "")
                        {
                            if (Common.list_TCoreS.Count > 0)
                            {
                                // Snaps to the grid price with the smallest distance; OrderBy is
                                // stable, so a tie goes to the price listed first. Both branches
                                // give the same result because the list was checked as non-empty
                                // above.
                                price = Common.list_TCoreS.OrderBy(item => Math.Abs((sub_price - item))).First();
                            }
                            else
                            {
                                price = 0;
                            }
                        }
                        else
                        {
                            price = Common.list_TCoreS.OrderBy(item => Math.Abs((sub_price - item))).First();
                        }

                        // A snapped price missing from this total's data leaves the whole method,
                        // so any totals after it in the grid are not updated for this move.
                        if (!chart.dict_total.ContainsKey(price))
                        {
                            return;
                        }

                        decimal sum = 0;
                        if (chart.dict_total.ContainsKey(price))
                        {
                            sum = chart.dict_total[price];
                        }
                        // P/L values are rounded to whole units and Greek values to two decimals,
                        // both with midpoint rounding away from zero.
                        if (m_greeks_type == "")
                        {
                            sum = Math.Round(sum, 0, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            sum = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
                        }

                        PLInfo.infoData.VolShock = PricePLList.settingData.VolShock;

                        // Chart type 0 is the main P/L total, which owns the crosshair and the two
                        // info boxes. Y puts pl_max at the top, e.g. range −1000..1000, sum 0 and
                        // height 400 give y = 200.
                        if (chart.chart_type == 0)
                        {
                            string cross_path = " M " + pos.X + " 0 " + " L " + pos.X + " " + myGrid.ActualHeight;
                            double y = 0;
                            if ((pl_max - pl_min) != 0)
                            {
                                y = myGrid.ActualHeight * (double)((pl_max - (sum)) / (pl_max - pl_min));
                            }

                            cross_path += " M " + (0) + " " + y + " L " + (myGrid.ActualWidth) + " " + y;
                            this.path_cross.Data = Geometry.Parse(cross_path);

                            #region 設置左邊損益info視窗

                            // The price text uses the tick-size decimals worked out in AddChart.
                            this.text_price2.Text = Math.Round(price, PLCommon.digit_len, MidpointRounding.AwayFromZero).ToString();
                            // A positive P/L gets a leading plus sign, and the colour resource
                            // follows the sign: up, down or unchanged.
                            this.text_pl2.Text = (sum > 0 ? "+" : "") + sum.ToString("#,#.#");
                            if (sum > 0)
                            {
                                this.text_pl2.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                            }
                            else if (sum < 0)
                            {
                                this.text_pl2.Foreground = Func.GetResource("OptionTrader_FG_Down") as SolidColorBrush;
                            }
                            else
                            {
                                this.text_pl2.Foreground = Func.GetResource("OptionTrader_FG_Par") as SolidColorBrush;
                            }

                            // The left box follows the horizontal line and the bottom box follows
                            // the pointer's X.
                            Canvas.SetTop(border1, y);
                            Canvas.SetLeft(border1, 0);

                            Canvas.SetBottom(border2, 1);
                            Canvas.SetLeft(border2, currentPos.X);
                            #endregion

                            border1.Visibility = Visibility.Visible;
                            border2.Visibility = Visibility.Visible;

                            // Recomputes the Greeks at the snapped price only for their side
                            // effect on the Greeks panel; the returned list is not used.
                            if (Greeks.self != null)
                            {
                                CalcGreeksData(price, 0);
                            }

                            PLInfo.infoData.Price = price;
                            PLInfo.infoData.PLDate = sum;
                        }
                        else if (m_greeks_type == "")
                        {
                            switch (chart.chart_index)
                            {
                                case 0:
                                    OptionPLInfo.infoData.PL1 = sum;
                                    break;
                                case 1:
                                    OptionPLInfo.infoData.PL2 = sum;
                                    break;
                                case 2:
                                    OptionPLInfo.infoData.PL3 = sum;
                                    break;
                                case 3:
                                    OptionPLInfo.infoData.PL4 = sum;
                                    break;
                                default:
                                    break;
                            }
                            if (chart.volShock > 0)
                            {
                                PLInfo.infoData.PLVolPlus = sum;
                            }
                            else if (chart.volShock < 0)
                            {
                                PLInfo.infoData.PLVolMinus = sum;
                            }
                            else
                            {
                                PLInfo.infoData.PLNow = sum;
                            }
                        }
                        else
                        {
                            // In Greek mode only the unshocked total draws the crosshair line,
                            // while every total writes its value to the info panel by the sign of
                            // its volShock.
                            if (chart.volShock == 0)
                            {
                                string cross_path = " M " + pos.X + " 0 " + " L " + pos.X + " " + myGrid.ActualHeight;
                                double y = 0;
                                if ((pl_max - pl_min) != 0)
                                {
                                    y = myGrid.ActualHeight * (double)((pl_max - (sum)) / (pl_max - pl_min));
                                }
                                cross_path += " M " + (0) + " " + y + " L " + (myGrid.ActualWidth) + " " + y;
                                this.path_cross.Data = Geometry.Parse(cross_path);
                            }

                            PLInfo.infoData.Price = price;

                            if (chart.volShock > 0)
                            {
                                PLInfo.infoData.PLVolPlus = sum;
                            }
                            else if (chart.volShock < 0)
                            {
                                PLInfo.infoData.PLVolMinus = sum;
                            }
                            else
                            {
                                PLInfo.infoData.PLNow = sum;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定PLInfo視窗的項目可視性
        /// </summary>
        private void ChangePLInfoVisibility()
        {
            try
            {
                // Undate type −1 shows only the first scenario row; any other type shows all four.
                if (Common.undate_type == -1)
                {
                    OptionPLInfo.infoData.Visibility1 = System.Windows.Visibility.Visible;
                    OptionPLInfo.infoData.Visibility2 = System.Windows.Visibility.Collapsed;
                    OptionPLInfo.infoData.Visibility3 = System.Windows.Visibility.Collapsed;
                    OptionPLInfo.infoData.Visibility4 = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    OptionPLInfo.infoData.Visibility1 = System.Windows.Visibility.Visible;
                    OptionPLInfo.infoData.Visibility2 = System.Windows.Visibility.Visible;
                    OptionPLInfo.infoData.Visibility3 = System.Windows.Visibility.Visible;
                    OptionPLInfo.infoData.Visibility4 = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void SetSigma(double sigma_value = double.MinValue)
        {
        }

        private void myScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks the wheel event handled in the preview phase so the scroll viewer never
            // scrolls the chart.
            e.Handled = true;
        }

        private void PLChartContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Per-order data is rebuilt from scratch for the new size, and the price range is
                // not recomputed (calcS is false).
                list_dict_data.Clear();
                AddScale();
                if (m_greeks_type == "")
                {
                    AddChart(list_orderData, false);
                }
                else
                {
                    // Greek mode is deferred to ContextIdle so the new size has been laid out
                    // before the curves are measured against it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            AddGreeksChart(list_orderData);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                // The target-price marker is placed again because its position depends on the new
                // size.
                targetPrice.ShowTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void PLChartContainer_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void PLChartContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // First load: find the shared tab control, create the scale, read the mode from
                // Tag and, in P/L mode, restore auto refresh.
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    if (tabControl_pl == null)
                    {
                        tabControl_pl = Prop.MainPage.FindName("tabControl_pl") as TabControl;
                    }
                    AddScale();

                    if (this.Tag != null)
                    {
                        // A non-empty Tag switches this instance into Greek mode and hides the
                        // plan-date row, auto-refresh and settings panels, which apply only to
                        // P/L.
                        m_greeks_type = this.Tag.ToString();
                        if (m_greeks_type != "")
                        {
                            this.plinfo2.stackPanel_plDate.Visibility = Visibility.Collapsed;
                        }
                        this.text_left.Text = m_greeks_type;
                        this.stackPanel_autoRefresh.Visibility = Visibility.Collapsed;
                        this.grid_setting.Visibility = Visibility.Collapsed;
                        // Forces a layout pass so the collapsed panels are gone before any chart
                        // measures the space left.
                        this.UpdateLayout();
                    }
                    if (m_greeks_type == "")
                    {
                        // Only the P/L instance becomes the shared self and reads the stored
                        // refresh interval.
                        self = this;
                        string second_str = Func.GetAppCommonProperty("AutoRefreshTimer", "").ToString();
                        // A non-empty stored interval re-checks auto refresh and selects the item
                        // whose seconds × 1000 match it. If none matches, StartTimer uses whatever
                        // item is already selected.
                        if (second_str != "")
                        {
                            this.check_refresh.IsChecked = true;
                            foreach (ComboBoxItem item in combobox_sec.Items)
                            {
                                if ((int.Parse(item.Content.ToString()) * 1000).ToString() == second_str)
                                {
                                    combobox_sec.SelectedItem = item;
                                    break;
                                }
                            }
                            StartTimer();
                        }
                    }
                }
                else
                {
                    // On later loads only Greek mode rebuilds, again at ContextIdle so layout has
                    // settled. P/L mode keeps its existing curves.
                    if (m_greeks_type != "")
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                        {
                            try
                            {
                                list_dict_data.Clear();
                                AddScale();
                                AddGreeksChart(list_orderData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group carries the message name the control was registered for in the
                // constructor; names without a case fall through and do nothing.
                string group_str = Group.ToString();
                switch (group_str)
                {
                    case "OptionTrader_AddOrderPLChart":
                        // AddOrderPLChart carries the new List<OrderData>; a null payload leaves
                        // the charts as they are.
                        if (MsgData == null)
                        {
                            return;
                        }

                        #region 加入Greeks圖表
                        if (m_greeks_type == "")
                        {
                            if ((MsgData as List<OrderData>).Count > 0)
                            {
                                // Scenario type 1 moves the tab from index 0 to index 1 when a
                                // non-empty order list arrives, unless the second account grid
                                // window is visible.
                                if (Common.scenarioType == 1)
                                {
                                    if (tabControl_pl != null)
                                    {
                                        if (tabControl_pl.SelectedIndex == 0)
                                        {
                                            if (AccountSelector.self.win_grid2 == null ||
                                                AccountSelector.self.win_grid2.Visibility != Visibility.Visible)
                                            {
                                                tabControl_pl.SelectedIndex = 1;
                                            }
                                        }
                                    }
                                }
                            }

                            m_cost = 0;

                            List<OrderData> list_newOrderData = MsgData as List<OrderData>;
                            if (list_newOrderData == null)
                            {
                                return;
                            }

                            foreach (OrderData data in list_newOrderData)
                            {
                                // EndDate values longer than 8 characters lose their first two
                                // characters. Because the loop below walks the same list again, a
                                // value of 11 or more characters is shortened twice.
                                if (!string.IsNullOrWhiteSpace(data.EndDate) && data.EndDate.Length > 8)
                                {
                                    data.EndDate = data.EndDate.Substring(2);
                                }
                            }

                            #region 計算成本
                            // A single-order list is logged in full, pricing inputs and Greeks
                            // included.
                            if (list_newOrderData.Count == 1)
                            {
                                OrderData first = list_newOrderData[0];
                                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this,
                                    "[Symbol] " + first.Symbol + "[Side] " + first.Side + "[TradingPrice] " + first.TradingPrice +
                                    "[AvgPriceString] " + first.AvgPrice + "[StrikePrice] " + first.GetStrikePrice() +
                                    "[CallPut] " + first.CallPut + "[EndDate] " + first.EndDate + "[IV] " + first.IV +
                                    "[BIV] " + first.BIV + "[SIV] " + first.SIV + "[delta] " + first.Delta +
                                    "[gamma] " + first.Gamma + "[Theta] " + first.Theta + "[Vega] " + first.Vega +
                                    "[Bid] " + first.Bid + "[Ask] " + first.Ask +
                                    "[BidVolume] " + first.BidVolume.ToString() + "[AskVolume] " + first.AskVolume.ToString() +
                                    "[QtyString] " + first.Qty + "[ReferencePrice] " + first.ReferencePrice +
                                    "[HV20] " + first.HV20 + "[PIV] " + first.PIV);
                            }
                            if (list_newOrderData != null)
                            {
                                this.myGrid_info.Visibility = Visibility.Visible;

                                // Net cost: a buy adds and a sell subtracts price × qty ×
                                // Common.point_value. Market orders take Ask for a buy and Bid for
                                // a sell, limit orders take LimitPrice, and a non-positive price
                                // falls back to ReferencePrice. E.g. buying 2 at 50 and selling 1
                                // at 80 with point value 50 gives 5000 − 4000 = 1000.
                                decimal amt = 0;
                                foreach (OrderData od in list_newOrderData)
                                {
                                    if (od.Side == (int)QuasaVan.Define.OBTraden_BuySell.Buy)
                                    {
                                        decimal unitPrice = 0;

                                        if (od.OrderType == (int)QuasaVan.Define.OBTraden_OrderType.Market)
                                        {
                                            // If the price string does not parse at all, the
                                            // pending part of the row adds nothing to the cost,
                                            // ReferencePrice included.
                                            if (decimal.TryParse(od.Ask, out unitPrice))
                                            {
                                                if (unitPrice <= 0)
                                                {
                                                    decimal.TryParse(od.ReferencePrice, out unitPrice);
                                                }
                                                amt += unitPrice * od.Qty * Common.point_value;
                                            }
                                        }
                                        else
                                        {
                                            if (decimal.TryParse(od.LimitPrice, out unitPrice))
                                            {
                                                if (unitPrice <= 0)
                                                {
                                                    decimal.TryParse(od.ReferencePrice, out unitPrice);
                                                }
                                                amt += unitPrice * od.Qty * Common.point_value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        decimal unitPrice = 0;

                                        if (od.OrderType == (int)QuasaVan.Define.OBTraden_OrderType.Market)
                                        {
                                            if (decimal.TryParse(od.Bid, out unitPrice))
                                            {
                                                if (unitPrice <= 0)
                                                {
                                                    decimal.TryParse(od.ReferencePrice, out unitPrice);
                                                }
                                                amt -= unitPrice * od.Qty * Common.point_value;
                                            }
                                        }
                                        else
                                        {
                                            if (decimal.TryParse(od.LimitPrice, out unitPrice))
                                            {
                                                if (unitPrice <= 0)
                                                {
                                                    decimal.TryParse(od.ReferencePrice, out unitPrice);
                                                }
                                                amt -= unitPrice * od.Qty * Common.point_value;
                                            }
                                        }
                                    }

                                    // A held position adds average price × position × point value,
                                    // the same term for either side.
                                    if (od.Position != 0)
                                    {
                                        decimal unit = 0;
                                        if (decimal.TryParse(od.AvgPrice, out unit))
                                        {
                                            amt += unit * od.Position * Common.point_value;
                                        }
                                    }
                                }
                                m_cost = amt;
                            }
                            else
                            {
                                this.myGrid_info.Visibility = Visibility.Collapsed;
                            }
                            #endregion

                            // Break-even prices and per-order data are cleared before the new list
                            // is stored, so the drawing below starts from empty.
                            Common.list_bep_price.Clear();
                            list_dict_data.Clear();
                            list_orderData = MsgData as List<OrderData>;
                            foreach (OrderData orderdata in list_orderData)
                            {
                                if (orderdata.EndDate != null && orderdata.EndDate.Length > 8)
                                {
                                    orderdata.EndDate = orderdata.EndDate.Substring(2);
                                }
                            }
                            // Scenario type 1 resets the vertical bounds directly. In the other
                            // branch list_dict_data was just cleared, so its condition holds and
                            // the bounds are reset there too.
                            if (Common.scenarioType == 1)
                            {
                                pl_max = 0;
                                pl_min = 0;
                            }
                            else
                            {
                                if (list_orderData == null || list_orderData.Count == 0 || list_dict_data.Count == 0)
                                {
                                    pl_max = 0;
                                    pl_min = 0;
                                }
                            }
                            AddScale();
                            // calcS is true only here and in the clear case, so the price range is
                            // recomputed for a new order list; resize and redraw keep the existing
                            // range.
                            AddChart(list_orderData, true);
                        }
                        else
                        {
                            // Greek-mode path: stores the list, trims EndDate, resets the bounds
                            // in the same way and builds the Greek curves without any cost
                            // calculation.
                            list_dict_data.Clear();
                            list_orderData = MsgData as List<OrderData>;
                            if (list_orderData == null)
                            {
                                return;
                            }
                            foreach (OrderData data in list_orderData)
                            {
                                if (!string.IsNullOrWhiteSpace(data.EndDate) && data.EndDate.Length > 8)
                                {
                                    data.EndDate = data.EndDate.Substring(2);
                                }
                            }
                            if (Common.scenarioType == 1)
                            {
                                pl_max = 0;
                                pl_min = 0;
                            }
                            else
                            {
                                if (list_orderData == null || list_orderData.Count == 0 || list_dict_data.Count == 0)
                                {
                                    pl_max = 0;
                                    pl_min = 0;
                                }
                            }
                            AddScale();
                            AddGreeksChart(list_orderData);
                        }

                        #endregion
                        break;
                    case "OptionTrader_DrawScale":
                        // Rebuilds only the scale; the curves are left as they are.
                        AddScale();
                        break;
                    case "OptionTrader_ReDrawOrderPLChart":
                        // A full redraw from the stored order list with bounds and both data lists
                        // reset. The PDF chart is redrawn too only when the payload asks for it.
                        pl_max = 0;
                        pl_min = 0;
                        this.list_dict_data.Clear();
                        this.list_dict_data2.Clear();
                        AddScale();
                        if (m_greeks_type == "")
                        {
                            AddChart(list_orderData, false);
                        }
                        else
                        {
                            AddGreeksChart(list_orderData);
                        }

                        if (MsgData != null)
                        {
                            if (MsgData.ToString() == "OptionTrader_ReDrawPDFChart")
                            {
                                Func.SendMessage(this, I4Framework.Define.MessageType.Private, null, "OptionTrader_ReDrawPDFChart");
                            }
                        }
                        break;
                    case "OptionTrader_TCoreReDrawOrderPLChart":
                        // Only Greek-mode instances act on this message; the P/L instance ignores
                        // it.
                        if (m_greeks_type != "")
                        {
                            AddScale();
                            AddGreeksChart(list_orderData);
                        }
                        break;
                    case "OptionTrader_ChangePLPriceRange":
                        AddScale();
                        break;
                    case "OptionTrader_ClearPLChart":
                        // Clears the data and the price range and hides the info grid. AddChart
                        // with null then empties the plot, while Greek mode redraws from its
                        // stored list.
                        this.myGrid_info.Visibility = Visibility.Collapsed;
                        ClearData();
                        price_max = 0;
                        price_min = 0;
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, "OptionTrader_ClearPLChart");
                        AddScale();
                        if (m_greeks_type == "")
                        {
                            AddChart(null, true);
                        }
                        else
                        {
                            AddGreeksChart(list_orderData);
                        }

                        break;
                    case "OptionTrader_ChangeProduct":
                        // A product change drops the computed data and bounds but does not redraw;
                        // the next order message rebuilds everything.
                        ClearData();
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, "OptionTrader_ChangeProduct");
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ClearData()
        {
            try
            {
                pl_max = 0;
                pl_min = 0;
                list_dict_data.Clear();
                list_dict_data2.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddScale()
        {
            try
            {
                // Exactly one ScaleChart is created, the first time; later calls only clear its
                // data, so scaleGrid's first child must stay a ScaleChart.
                if (this.scaleGrid.Children.Count == 0)
                {
                    ScaleChart s = new ScaleChart(0);
                    s.parent = this;
                    this.scaleGrid.Children.Add(s);
                }
                else
                {
                    (this.scaleGrid.Children[0] as ScaleChart).ClearData();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void FindBepPrice(List<OrderData> list)
        {
            // Break-even prices are found segment by segment. For each candidate price, at 0 and
            // at each distinct strike, the code gets the slope of the expiry payoff and the P/L at
            // that price. Where their signs differ, zero P/L lies at price + |P/L ÷ slope|.
            Common.list_bep_price.Clear();
            try
            {
                List<decimal> lastlist = new List<decimal>();
                List<decimal> pricelist = new List<decimal>();
                Dictionary<decimal, List<decimal>> dictionary = new Dictionary<decimal, List<decimal>>();
                Dictionary<decimal, decimal> inner_or_outer_intrinsic_value = new Dictionary<decimal, decimal>();
                Dictionary<decimal, decimal> realTimePLDict = new Dictionary<decimal, decimal>();
                List<decimal> totalValueList = new List<decimal>();
                // Price 0 is seeded as a candidate so the segment below the lowest strike is also
                // tested.
                dictionary[0] = totalValueList;
                pricelist.Add(0);
                bool bUnderly = false;
                bool bHaveOption = false;
                foreach (OrderData item in list)
                {
                    if (!dictionary.ContainsKey(item.GetStrikePrice()))
                    {
                        List<decimal> data = new List<decimal>();
                        dictionary[item.GetStrikePrice()] = data;
                        pricelist.Add(item.GetStrikePrice());
                    }
                    // An empty or null CallPut marks an underlying row. A list made only of
                    // underlying rows is scaled differently both for the slope and for the P/L
                    // below.
                    if ((item.CallPut == null || item.CallPut == "")) //Underly
                    {
                        bUnderly = true;
                    }
                    else if (item.CallPut == "C" || item.CallPut == "P")
                    {
                        bHaveOption = true;
                    }
                }
                pricelist.Sort();
                foreach (decimal price in pricelist)
                {
                    decimal totalRealPL = 0;
                    foreach (OrderData od in list)
                    {
                        decimal point_value;
                        decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(od.Symbol).PointValue, out point_value);
                        decimal qty = Convert.ToDecimal(od.Qty);
                        // Pending quantity is negated for a sell and added to the held position,
                        // giving the net units the payoff is built from.
                        if (od.Side == (int)QuasaVan.Define.OBTraden_BuySell.Sell)
                        {
                            qty = -qty;
                        }
                        decimal pos = Convert.ToDecimal(od.Position);
                        decimal qty_pos = qty + pos;
                        decimal value = 0;

                        // Slope contributions: underlying rows contribute at every price, calls
                        // only at or above their strike, puts only below theirs. E.g. 2 long puts
                        // with point value 50 give −100 below the strike and 0 above it.
                        if (od.CallPut == null || od.CallPut == "")
                        {
                            // With only underlying rows the slope is in target point units: qty ×
                            // (target point value ÷ row point value).
                            if (bUnderly && !bHaveOption)
                            {
                                value = qty_pos * (Common.target_point_value / point_value);
                            }
                            else
                            {
                                value = qty_pos * point_value;
                            }
                        }
                        else if (od.CallPut == "C")
                        {
                            decimal ss = od.GetStrikePrice();
                            if (price >= ss)
                            {
                                value = 1 * qty_pos * point_value;
                            }
                        }
                        else if (od.CallPut == "P")
                        {
                            if (price < od.GetStrikePrice())
                            {
                                value = -1 * qty_pos * point_value;
                            }
                        }
                        dictionary[price].Add(value);
                        decimal bid = 0;
                        decimal ask = 0;
                        decimal limitPrice = 0;
                        decimal.TryParse(od.Bid, out bid);
                        decimal.TryParse(od.Ask, out ask);
                        decimal.TryParse(od.LimitPrice, out limitPrice);
                        // Missing or non-positive bid, ask or limit prices fall back to
                        // ReferencePrice before the P/L call.
                        if (bid <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out bid);
                        }
                        if (ask <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out ask);
                        }
                        if (limitPrice <= 0)
                        {
                            decimal.TryParse(od.ReferencePrice, out limitPrice);
                        }

                        // The theoretical P/L price type defaults to "0". When the global setting
                        // is "1" (its default), the symbol's trade preference supplies it, and an
                        // empty preference falls back to "0".
                        string EnableTheoryPLPriceType = "0";
                        string pl_price_type = Func.GetAppGlobalPermanentData("EnableTheoryPLPriceType", "1");
                        if (pl_price_type == "1")
                        {
                            EnableTheoryPLPriceType = QuasaVan.Util.GetTradePreferenceSetting(od.Symbol).THEORY_PL_PRICE_TYPE;
                        }
                        if (string.IsNullOrEmpty(EnableTheoryPLPriceType))
                        {
                            EnableTheoryPLPriceType = "0";
                        }
                        decimal temp = OptionPLChart.CalcPL(price, bid, ask, limitPrice, od, true, EnableTheoryPLPriceType);

                        // For underlying-only lists the underlying P/L is divided by the row's
                        // point value, matching the target-point slope used above.
                        if (bUnderly && !bHaveOption)
                        {
                            if (od.CallPut == null || od.CallPut == "") //Underly
                            {
                                temp /= point_value;
                            }
                        }
                        totalRealPL += temp;
                    }

                    realTimePLDict[price] = totalRealPL;
                }
                // The slope at each candidate price is the sum of every order's contribution at
                // that price.
                foreach (decimal item in pricelist)
                {
                    decimal total = 0;
                    foreach (decimal inner_or_outer_intrinsic_value2 in dictionary[item])
                    {
                        total += inner_or_outer_intrinsic_value2;
                    }

                    inner_or_outer_intrinsic_value[item] = total;
                }

                for (int pi = 0; pi < pricelist.Count; pi++)
                {
                    decimal price = pricelist[pi];
                    decimal inner_or_outer_intrinsic_value2 = inner_or_outer_intrinsic_value[price];
                    decimal realTimePLD = realTimePLDict[price];

                    // The last candidate has no next strike, so a root found above it is accepted
                    // without an upper bound.
                    if (pi == pricelist.Count - 1)
                    {
                        // Zero slope is skipped. E.g. one long call at strike 100, point value 50
                        // and a P/L of −250 at 100 gives 100 + 250 ÷ 50 = 105.
                        if (Math.Sign(inner_or_outer_intrinsic_value2) != Math.Sign(realTimePLD) && inner_or_outer_intrinsic_value2 != 0)
                        {
                            decimal bep_price = price + Math.Abs(realTimePLD / inner_or_outer_intrinsic_value2);
                            if (Common.tick_size_len_underlying >= 0)
                            {
                                // Break-even prices are rounded to one more decimal than the
                                // underlying's tick size when that length is known (0 or more).
                                bep_price = Math.Round(bep_price, (Common.tick_size_len_underlying + 1));
                            }
                            lastlist.Add(bep_price);
                        }
                    }
                    else
                    {
                        decimal nextStrikePrice = pricelist[pi + 1];

                        if (Math.Sign(inner_or_outer_intrinsic_value2) != Math.Sign(realTimePLD) && inner_or_outer_intrinsic_value2 != 0)
                        {
                            decimal bep_price = price + Math.Abs(realTimePLD / inner_or_outer_intrinsic_value2);
                            // A root past the next strike is dropped, because the slope changes at
                            // that strike and the next segment is tested on its own.
                            if (bep_price > nextStrikePrice)
                            {
                                continue;
                            }
                            else
                            {
                                if (Common.tick_size_len_underlying >= 0)
                                {
                                    bep_price = Math.Round(bep_price, (Common.tick_size_len_underlying + 1));
                                }
                                lastlist.Add(bep_price);
                            }
                        }
                    }
                }
                // Results are sorted in ascending order and pass through double before landing in
                // the shared break-even list.
                lastlist.Sort();
                foreach (decimal item in lastlist)
                {
                    double f = (double)item;
                    decimal decimal_f = (decimal)f;
                    Common.list_bep_price.Add(decimal_f);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddGreeksChart(List<OrderData> list)
        {
            try
            {
                // Builds only while the Greek tab (index 2) is selected or the third account grid
                // window is visible; otherwise the last Greek drawing stays.
                if (tabControl_pl != null)
                {
                    if (tabControl_pl.SelectedIndex != 2)
                    {
                        if (AccountSelector.self.win_grid3 == null ||
                            AccountSelector.self.win_grid3.Visibility != Visibility.Visible)
                            return;
                    }
                }

                // Per-order charts are only computed and never added to myGrid; only the totals
                // added by AddTotalChartTCoreGreeks are shown and hovered.
                this.myGrid.Children.Clear();
                list_chart1.Clear();
                int count1 = 0;
                if (list == null)
                {
                    return;
                }

                // Scenario list: no shock, then +shock and −shock when the setting is non-zero,
                // giving one or three totals.
                List<double> list_vol_shock_value = new List<double>();
                list_vol_shock_value.Add(0);
                if (PricePLList.settingData.VolShock != 0)
                {
                    list_vol_shock_value.Add((double)PricePLList.settingData.VolShock);
                    list_vol_shock_value.Add((double)-PricePLList.settingData.VolShock);
                }

                if (m_greeks_type != "")
                {
                    if (Common.list_TCoreS.Count <= 0)
                    {
                        return;
                    }

                    for (int vi = 0; vi < list_vol_shock_value.Count; vi++)
                    {
                        foreach (OrderData order in list)
                        {
                            // count1 runs across all scenarios, so 3 orders and 3 scenarios use 9
                            // pooled charts; reused charts have their dictionaries cleared before
                            // recalculation.
                            count1++;
                            OptionPLChart oChart1;
                            if (list_usedChart1.Count >= count1)
                            {
                                oChart1 = list_usedChart1[count1 - 1];
                                if (oChart1.dict_data != null)
                                {
                                    oChart1.dict_data.Clear();
                                }
                                if (oChart1.dict_total != null)
                                {
                                    oChart1.dict_total.Clear();
                                }
                            }
                            else
                            {
                                oChart1 = new OptionPLChart(1);
                                list_usedChart1.Add(oChart1);
                            }
                            // In the grid branch every per-order chart spans the full range of
                            // Common.list_TCoreS, checked as non-empty above.
                            oChart1.S_min = Common.list_TCoreS.Min();
                            oChart1.S_max = Common.list_TCoreS.Max();
                            oChart1.parent = this;
                            list_chart1.Add(oChart1);

                            oChart1.orderData = order;
                            // Colour follows the order's index modulo 6, so the same order keeps
                            // its colour in every scenario.
                            oChart1.path0.Stroke = brushes1[list.IndexOf(order) % brushes1.Length];
                            oChart1.volShock = (decimal)list_vol_shock_value[vi];
                            oChart1.CalcTCoreGreeksData(m_greeks_type);
                        }
                        // Each scenario's per-order series are totalled right after computing
                        // them, because AddTotalChartTCoreGreeks empties list_dict_data2
                        // afterwards.
                        AddTotalChartTCoreGreeks(brushes2[vi], vi, false, (decimal)list_vol_shock_value[vi]);
                    }
                    Common.isreload = true;

                    // Greek totals are drawn only after every scenario has been computed; during
                    // the build the totals skip drawing because m_greeks_type is not empty.
                    if (list_vol_shock_value.Count >= 1)
                    {
                        pl_chart_total2_1.DoTCoreDraw();
                    }

                    if (list_vol_shock_value.Count >= 2)
                    {
                        pl_chart_total2_2.DoTCoreDraw();
                    }

                    if (list_vol_shock_value.Count >= 3)
                    {
                        pl_chart_total2_3.DoTCoreDraw();
                    }
                }
                else
                {
                    for (int vi = 0; vi < list_vol_shock_value.Count; vi++)
                    {
                        foreach (OrderData order in list)
                        {
                            count1++;
                            OptionPLChart oChart1;
                            if (list_usedChart1.Count >= count1)
                            {
                                oChart1 = list_usedChart1[count1 - 1];
                                if (oChart1.dict_data != null)
                                {
                                    oChart1.dict_data.Clear();
                                }
                                if (oChart1.dict_total != null)
                                {
                                    oChart1.dict_total.Clear();
                                }
                                // In this branch reused charts take the static price span, while
                                // newly created charts keep their own defaults.
                                oChart1.S_min = price_min;
                                oChart1.S_max = price_max;
                            }
                            else
                            {
                                oChart1 = new OptionPLChart(1);
                                list_usedChart1.Add(oChart1);
                            }
                            oChart1.parent = this;
                            list_chart1.Add(oChart1);

                            oChart1.orderData = order;
                            oChart1.path0.Stroke = brushes1[list.IndexOf(order) % brushes1.Length];
                            oChart1.volShock = (decimal)list_vol_shock_value[vi];
                            oChart1.CalcGreeksData(m_greeks_type);
                        }
                        AddTotalChartTCoreGreeks(brushes2[vi], vi, false, (decimal)list_vol_shock_value[vi]);
                    }
                    Common.isreload = true;

                    if (list_vol_shock_value.Count >= 1)
                    {
                        pl_chart_total2_1.DoDraw();
                    }

                    if (list_vol_shock_value.Count >= 2)
                    {
                        pl_chart_total2_2.DoDraw();
                    }

                    if (list_vol_shock_value.Count >= 3)
                    {
                        pl_chart_total2_3.DoDraw();
                    }

                    if (list_vol_shock_value.Count >= 4)
                    {
                        pl_chart_total2_4.DoDraw();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddChart(List<OrderData> list, bool calcS)
        {
            try
            {
                // The plot is emptied first; a null or empty list leaves it blank, which is how
                // the clear message removes every curve.
                this.myGrid.Children.Clear();
                if (list != null && list.Count > 0)
                {
                    #region 計算d_max與d_min
                    decimal d_max = 0;
                    decimal d_min = 0;

                    #region 比較order的價格
                    // Underlying-only means every CallPut is exactly ""; a null CallPut counts as
                    // an option row in this test.
                    bool isUnderly_only = true;
                    foreach (OrderData data in list)
                    {
                        if (data.CallPut != "")
                        {
                            isUnderly_only = false;
                            break;
                        }
                    }

                    target_price = Common.target_price_underlying;
                    if (target_price <= 0)
                    {
                        target_price = Common.price_S;
                    }

                    target_bid = 0;
                    target_ask = 0;
                    decimal.TryParse(Common.target.BestBuyPrice, out target_bid);
                    decimal.TryParse(Common.target.BestSellPrice, out target_ask);

                    PLCommon.total_qty = 0;
                    int countStrikePrice = 0;
                    decimal sumStrikePrice = 0;
                    // Break-even prices are found first so they take part in the average price
                    // below along with the strikes or trading prices.
                    FindBepPrice(list);
                    foreach (decimal data in Common.list_bep_price)
                    {
                        sumStrikePrice += data;
                        countStrikePrice++;
                    }
                    if (isUnderly_only) //只有現貨
                    {
                        foreach (OrderData data in list)
                        {
                            decimal TradingPrice = 0;
                            decimal.TryParse(data.TradingPrice, out TradingPrice);
                            sumStrikePrice += TradingPrice;
                            countStrikePrice++;

                            // The first non-zero trading price starts the range, and a zero first
                            // price falls back to the target price. Later rows widen the range
                            // with decimal.Parse, which throws on text that does not parse.
                            if (d_max == 0 && d_min == 0)
                            {
                                d_max = TradingPrice;
                                d_min = TradingPrice;

                                if (d_max == 0)
                                {
                                    d_max = target_price;
                                    d_min = target_price;
                                }
                            }
                            else
                            {
                                if (decimal.Parse(data.TradingPrice) < d_min)
                                {
                                    d_min = decimal.Parse(data.TradingPrice);
                                }
                                if (decimal.Parse(data.TradingPrice) > d_max)
                                {
                                    d_max = decimal.Parse(data.TradingPrice);
                                }
                            }
                            PLCommon.total_qty += data.Qty;
                        }
                    }
                    else
                    {
                        
                        foreach (OrderData data in list)
                        {
                            QuasaVan.Util.InstrumentInfo info = QuasaVan.Util.GetInstrumentInfo(data.Symbol);
                            double d = 0;
                            int point = -1;
                            // Decimal places are counted from the tick size's text, e.g. 0.05
                            // gives 2 and 1 gives 0. PLCommon.digit_len ends up with the value
                            // from the last row whose tick size parses.
                            if (double.TryParse(info.TickSize, out d))
                            {
                                string str = d.ToString();
                                if (str.IndexOf('.') > 0)
                                {
                                    point = str.Length - str.IndexOf('.') - 1;
                                }
                                else
                                {
                                    point = 0;
                                }
                                PLCommon.digit_len = point;
                            }
                            else
                            {
                                point = 0;
                            }

                            // In a mixed list only option rows set the strike range, the average
                            // and the total quantity; underlying rows are skipped.
                            if (data.CallPut != "")
                            {
                                sumStrikePrice += data.GetStrikePrice();
                                countStrikePrice++;
                                if (d_max == 0 && d_min == 0)
                                {
                                    d_max = data.GetStrikePrice();
                                    d_min = data.GetStrikePrice();
                                }
                                else
                                {
                                    if (data.GetStrikePrice() < d_min)
                                    {
                                        d_min = data.GetStrikePrice();
                                    }
                                    if (data.GetStrikePrice() > d_max)
                                    {
                                        d_max = data.GetStrikePrice();
                                    }
                                }
                                PLCommon.total_qty += data.Qty;
                            }
                        }
                    }
                    #endregion

                    // Mean of all break-even prices plus strikes (or trading prices), stored for
                    // shared use.
                    PLCommon.strike_price_avg = sumStrikePrice / countStrikePrice;
                    #endregion

                    //draw chart
                    list_chart1.Clear();
                    if (calcS)
                    {
                        // The price range is recomputed only when calcS is true; other redraws
                        // keep the previous price_min/price_max.
                        PLCommon.CalcS();
                    }

                    int count1 = 0;
                    int count2 = 0;
                    foreach (OrderData order in list)
                    {
                        count1++;
                        OptionPLChart oChart1;
                        if (list_usedChart1.Count >= count1)
                        {
                            oChart1 = list_usedChart1[count1 - 1];
                            if (oChart1.dict_data != null)
                            {
                                oChart1.dict_data.Clear();
                            }
                            if (oChart1.dict_total != null)
                            {
                                oChart1.dict_total.Clear();
                            }
                            // Reused charts take the current price span; newly created ones keep
                            // their own defaults.
                            oChart1.S_min = price_min;
                            oChart1.S_max = price_max;
                        }
                        else
                        {
                            oChart1 = new OptionPLChart(0);
                            list_usedChart1.Add(oChart1);
                        }
                        list_chart1.Add(oChart1);

                        oChart1.orderData = order;
                        oChart1.path0.Stroke = brushes1[list.IndexOf(order) % brushes1.Length];
                        oChart1.CalcData();
                    }

                    // With several orders, each chart's data is replaced by the entry at the same
                    // index in list_dict_data. This needs each CalcData call above to have added
                    // one entry, in order. With analysis type 1 the per-order curves are hidden.
                    if (list_chart1.Count > 1)
                    {
                        foreach (OptionPLChart oChart1 in list_chart1)
                        {
                            int index1 = list_chart1.IndexOf(oChart1);

                            oChart1.dict_data = list_dict_data[index1];
                            if (Common.analysis_type == 1)
                            {
                                oChart1.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // Sums list_dict_data into the main P/L total, which is the curve DrawCross
                    // treats as chart type 0.
                    AddTotalChart();

                    List<double> list_vol_shock_value = new List<double>();
                    list_vol_shock_value.Add(0);
                    if (PricePLList.settingData.VolShock != 0)
                    {
                        list_vol_shock_value.Add((double)PricePLList.settingData.VolShock);
                        list_vol_shock_value.Add((double)-PricePLList.settingData.VolShock);
                    }
                    list_chart2.Clear();
                    // Vol-shock scenarios use a second pool. Each scenario's per-order current P/L
                    // is computed with the scenario index, then totalled by
                    // AddTotalChartTCoreGreeks with that scenario's brush.
                    for (int vi = 0; vi < list_vol_shock_value.Count; vi++)
                    {
                        foreach (OrderData order in list)
                        {
                            count2++;
                            OptionPLChart oChart2;
                            if (list_usedChart2.Count >= count2)
                            {
                                oChart2 = list_usedChart2[count2 - 1];
                                if (oChart2.dict_data != null)
                                {
                                    oChart2.dict_data.Clear();
                                }
                                if (oChart2.dict_total != null)
                                {
                                    oChart2.dict_total.Clear();
                                }
                            }
                            else
                            {
                                oChart2 = new OptionPLChart(1);
                                list_usedChart2.Add(oChart2);
                            }
                            list_chart2.Add(oChart2);

                            oChart2.orderData = order;

                            oChart2.CalcTCorePL_Current(vi);
                        }
                        AddTotalChartTCoreGreeks(brushes2[vi], vi, false, (decimal)list_vol_shock_value[vi]);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddTotalChart()
        {
            #region 計算總和
            try
            {
                // Created once with chart type 0 and marked as a total. The stroke comes from the
                // data-grid foreground in P/L mode, or from a fixed colour and fill per Greek
                // name.
                if (pl_chart_total1 == null)
                {
                    pl_chart_total1 = new OptionPLChart(0);
                    pl_chart_total1.isTotalChart = true;
                    if (m_greeks_type == "")
                    {
                        pl_chart_total1.path0.Stroke = Func.GetResource("DataGridFG") as SolidColorBrush;
                    }
                    else
                    {
                        switch (m_greeks_type)
                        {
                            case "Delta":
                                pl_chart_total1.path0.Stroke = brushes1[0];
                                pl_chart_total1.path0.Fill = brushes_fill[0];
                                break;
                            case "Gamma":
                                pl_chart_total1.path0.Stroke = brushes1[1];
                                pl_chart_total1.path0.Fill = brushes_fill[1];
                                break;
                            case "Theta":
                                pl_chart_total1.path0.Stroke = brushes1[2];
                                pl_chart_total1.path0.Fill = brushes_fill[2];
                                break;
                            case "Vega":
                                pl_chart_total1.path0.Stroke = brushes1[4];
                                pl_chart_total1.path0.Fill = brushes_fill[4];
                                break;
                        }
                    }
                    pl_chart_total1.path0.StrokeThickness = 1;
                    pl_chart_total1.path0.StrokeDashArray = null;
                }
                else
                {
                    // On reuse the old dictionaries are cleared and the current static price span
                    // is applied before the new data is summed.
                    if (pl_chart_total1.dict_data != null)
                    {
                        pl_chart_total1.dict_data.Clear();
                    }
                    if (pl_chart_total1.dict_total != null)
                    {
                        pl_chart_total1.dict_total.Clear();
                    }
                    pl_chart_total1.S_min = price_min;
                    pl_chart_total1.S_max = price_max;
                }
                if (m_greeks_type != "")
                {
                    pl_chart_total1.parent = this;
                }
                // Callers empty myGrid before calling, so the reused chart is not added twice in
                // one redraw.
                this.myGrid.Children.Add(pl_chart_total1);
                // Sums the per-order dictionaries into this chart and draws it at once.
                pl_chart_total1.CalcData(list_dict_data);
                pl_chart_total1.DoDraw();

                // Analysis type 1 hides every path of the total, matching the hidden per-order
                // curves in AddChart.
                if (Common.analysis_type == 1)
                {
                    foreach (Path path in pl_chart_total1.list_path)
                    {
                        path.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            #endregion
        }

        private void AddTotalChartTCoreGreeks(Brush brush, int index = 0, bool clearData = true, decimal volShock = 0)
        {
            #region 計算總和
            try
            {
                // Picks the total for scenario index 0, 1 or 2; any other index does nothing.
                switch (index)
                {
                    case 0:
                        // Chart index, mode and stroke are set only when the chart is first
                        // created, so a later call with another brush leaves its colour unchanged.
                        if (pl_chart_total2_1 == null)
                        {
                            pl_chart_total2_1 = new OptionPLChart(1);
                            pl_chart_total2_1.m_greeks_type = m_greeks_type;
                            pl_chart_total2_1.chart_index = index;
                            pl_chart_total2_1.isTotalChart = true;
                            pl_chart_total2_1.path0.Stroke = brush;
                            pl_chart_total2_1.path0.StrokeThickness = 1;
                            pl_chart_total2_1.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_1.dict_data != null)
                            {
                                pl_chart_total2_1.dict_data.Clear();
                            }
                            if (pl_chart_total2_1.dict_total != null)
                            {
                                pl_chart_total2_1.dict_total.Clear();
                            }
                            // On reuse the span comes from Common.list_TCoreS. Min and Max of an
                            // empty sequence throw, and that exception is caught and logged below.
                            pl_chart_total2_1.S_min = Common.list_TCoreS.Min();
                            pl_chart_total2_1.S_max = Common.list_TCoreS.Max();
                        }
                        pl_chart_total2_1.volShock = volShock;
                        if (m_greeks_type != "")
                        {
                            pl_chart_total2_1.parent = this;
                        }
                        this.myGrid.Children.Add(pl_chart_total2_1);
                        // Takes this scenario's per-order series and then empties the list, so the
                        // next scenario's charts fill it from empty.
                        pl_chart_total2_1.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        // Only P/L mode draws at once; Greek mode draws all totals together at the
                        // end of AddGreeksChart.
                        if (m_greeks_type == "")
                        {
                            pl_chart_total2_1.DoDraw(clearData);
                        }
                        break;
                    case 1:
                        if (pl_chart_total2_2 == null)
                        {
                            pl_chart_total2_2 = new OptionPLChart(1);
                            pl_chart_total2_2.m_greeks_type = m_greeks_type;
                            pl_chart_total2_2.chart_index = index;
                            pl_chart_total2_2.isTotalChart = true;
                            pl_chart_total2_2.path0.Stroke = brush;
                            pl_chart_total2_2.path0.StrokeThickness = 1;
                            pl_chart_total2_2.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_2.dict_data != null)
                            {
                                pl_chart_total2_2.dict_data.Clear();
                            }
                            if (pl_chart_total2_2.dict_total != null)
                            {
                                pl_chart_total2_2.dict_total.Clear();
                            }
                            pl_chart_total2_2.S_min = Common.list_TCoreS.Min();
                            pl_chart_total2_2.S_max = Common.list_TCoreS.Max();
                        }
                        pl_chart_total2_2.volShock = volShock;
                        if (m_greeks_type != "")
                        {
                            pl_chart_total2_2.parent = this;
                        }
                        this.myGrid.Children.Add(pl_chart_total2_2);
                        pl_chart_total2_2.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        if (m_greeks_type == "")
                        {
                            pl_chart_total2_2.DoDraw(clearData);
                        }
                        break;
                    case 2:
                        if (pl_chart_total2_3 == null)
                        {
                            pl_chart_total2_3 = new OptionPLChart(1);
                            pl_chart_total2_3.m_greeks_type = m_greeks_type;
                            pl_chart_total2_3.chart_index = index;
                            pl_chart_total2_3.isTotalChart = true;
                            pl_chart_total2_3.path0.Stroke = brush;
                            pl_chart_total2_3.path0.StrokeThickness = 1;
                            pl_chart_total2_3.path0.StrokeDashArray = null;
                        }
                        else
                        {
                            if (pl_chart_total2_3.dict_data != null)
                            {
                                pl_chart_total2_3.dict_data.Clear();
                            }
                            if (pl_chart_total2_3.dict_total != null)
                            {
                                pl_chart_total2_3.dict_total.Clear();
                            }
                            pl_chart_total2_3.S_min = Common.list_TCoreS.Min();
                            pl_chart_total2_3.S_max = Common.list_TCoreS.Max();
                        }
                        pl_chart_total2_3.volShock = volShock;
                        if (m_greeks_type != "")
                        {
                            pl_chart_total2_3.parent = this;
                        }
                        this.myGrid.Children.Add(pl_chart_total2_3);
                        pl_chart_total2_3.CalcData2(list_dict_data2);
                        list_dict_data2.Clear();
                        if (m_greeks_type == "")
                        {
                            pl_chart_total2_3.DoDraw(clearData);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            #endregion
        }

        private void comboBox_undate_type_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks the wheel event handled so it goes no further.
            e.Handled = true;
        }
    }
}
