/*
 * Works out a what-if profit/loss and Greeks for the strategy orders marked for analysis, using
 * the underlying price, days and IV change typed into the panel. The constructor places a
 * StrategyOrder grid in the panel, binds the result controls to the shared Greeks.greeksData and
 * analysisData objects, and wires the input boxes. Enter in any box, the analysis button, or the
 * framework message group "OptionTrader_CalcStrategyAnalysys" each run CalcData. CalcData resets
 * analysisData, walks Common.orderDatas, prices futures-like orders by their price and options
 * through the PLCommon model, then writes the summed P/L and Greeks back into analysisData.
 */
using System.Linq;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Ctrl = System.Windows.Controls;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Windows.Markup;
using I4Framework;
using static I4Framework.Define;
using Order;

namespace OptionTrader
{
    /// <summary>
    /// StrategyAnalysis.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyAnalysis : UserControl
    {
        /// <summary>
        /// Set by the constructor to the instance most recently built, so code holding no reference
        /// can reach the panel.
        /// </summary>
        public static StrategyAnalysis self = null;
        public StrategyOrder strategyOrder;
        /// <summary>
        /// Static, so every instance shares one result object; the P/L text and result panel bind
        /// to it, and CalcData overwrites its values on each run.
        /// </summary>
        public static AnalysisData analysisData = new AnalysisData();
        /// <summary>
        /// Base underlying price that CalcData shifts by the tick offset typed into the target
        /// price box; it stays 0 until assigned.
        /// </summary>
        public decimal target_price;

        public StrategyAnalysis()
        {
            // InitializeComponent must run first because grid, grid2 and the text boxes used below
            // are created by it.
            InitializeComponent();

            self = this;
            
            StrategyOrder sorder = new StrategyOrder(false);
            sorder.Tag = "1";
            // Only the margin of the embedded order grid is set here; it goes into row 0 of the
            // panel grid.
            sorder.grid.Margin = new Thickness(8d, 8d, 10d, 10d);
            Grid.SetRow(sorder, 0);
            grid.Children.Add(sorder);

            // The Greeks area and cost text show the live Greeks.greeksData, while the P/L and
            // result panel show the what-if analysisData.
            grid2.DataContext = Greeks.greeksData;
            text_cost.DataContext = Greeks.greeksData;
            text_positionPL.DataContext = analysisData;
            stackPanel_result.DataContext = analysisData;

            btn_analysis.Click += Btn_analysis_Click;
            textBox_ivChange.KeyDown += TextBox_KeyDown;
            textBox_targetPrice.KeyDown += TextBox_KeyDown;
            textBox_day.KeyDown += TextBox_KeyDown;

            textBox_targetPrice.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            textBox_day.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            textBox_ivChange.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            // Subscribes this control to the named message group, which OnFrameworkMessageEx
            // matches to recalculate.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_CalcStrategyAnalysys", false);
        }

        /// <summary>
        /// Rewrites all three boxes whenever any of them loses focus, whichever box fired the
        /// event, so CalcData reads only numbers; text that does not parse becomes 0.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            double dtest1 = 0;
            double.TryParse(textBox_targetPrice.Text, out dtest1);
            textBox_targetPrice.Text = dtest1.ToString();

            double dtest2 = 0;
            double.TryParse(textBox_day.Text, out dtest2);            
            // A negative day shift is clamped to 0, so the box never shows days going backwards.
            if (dtest2 < 0)
            {
                dtest2 = 0;
            }
            textBox_day.Text = dtest2.ToString();

            double dtest3 = 0;
            double.TryParse(textBox_ivChange.Text, out dtest3);
            textBox_ivChange.Text = dtest3.ToString();
        }

        /// <summary>
        /// Normalizes the three boxes exactly as the focus handler does, then recalculates; keys
        /// other than Enter are ignored.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                double dtest1 = 0;
                double.TryParse(textBox_targetPrice.Text, out dtest1);
                textBox_targetPrice.Text = dtest1.ToString();

                double dtest2 = 0;
                double.TryParse(textBox_day.Text, out dtest2);
                if (dtest2 < 0)
                {
                    dtest2 = 0;
                }
                textBox_day.Text = dtest2.ToString();

                double dtest3 = 0;
                double.TryParse(textBox_ivChange.Text, out dtest3);
                textBox_ivChange.Text = dtest3.ToString();

                CalcData();
            }
        }

        private void Btn_analysis_Click(object sender, RoutedEventArgs e)
        {
            CalcData();
        }

        /// <summary>
        /// Resets every analysis output before a run, so an early return from CalcData leaves zeros
        /// and a dash instead of stale numbers.
        /// </summary>
        public void ClearData()
        {
            analysisData.PL = 0;
            analysisData.Delta = 0;
            analysisData.Gamma = 0;
            analysisData.Theta = 0;
            analysisData.Vega = 0;
            analysisData.EqualQty = "－";
            analysisData.DeltaChange = "";
            analysisData.GammaChange = "";
            analysisData.ThetaChange = "";
            analysisData.VegaChange = "";
            analysisData.ColorDelta = 0;
            analysisData.ColorGamma = 0;
            analysisData.ColorTheta = 0;
            analysisData.ColorVega = 0;
        }

        /// <summary>
        /// Any exception, including int.Parse failing on a PositionString, is logged and stops the
        /// run, leaving only the values written so far.
        /// </summary>
        public void CalcData()
        {
            try
            {
                ClearData();

                // With no orders at all the cleared values from ClearData remain on screen.
                if (Common.orderDatas.Count == 0)
                {
                    return;
                }

                decimal dTotal_CallPutPL = 0;
                double dTotal_Delta = 0;
                double dTotal_Gamma = 0;
                double dTotal_Theta = 0;
                double dTotal_Vega = 0;
                decimal dTotal_PositionPL = 0;
                decimal dTotal_CashTotal = 0;
                decimal dTotal_ThroughCommission = 0;
                decimal dTemp = 0;
                decimal dTargetPrice = 0;

                // 標的物價格變動              
                decimal.TryParse(textBox_targetPrice.Text, out dTemp);

                QuasaVan.Util.InstrumentInfo target_instrumentInfo = QuasaVan.Util.GetInstrumentInfo(Common.target_symbol_future);
                decimal dTickSize_Target = 0;
                decimal.TryParse(target_instrumentInfo.TickSize, out dTickSize_Target);

                // For example, target_price 18000, 5 in the box and tick size 1 give dTargetPrice
                // 18005; a tick size that does not parse gives 0 and leaves the price unchanged.
                dTargetPrice = target_price + (dTemp * dTickSize_Target);

                // 天數
                int idays = 0;
                // Read with int.TryParse, so a fractional entry such as 2.5, which the focus
                // handler keeps, yields 0 days.
                int.TryParse(textBox_day.Text, out idays);

                // Days remaining after the shift; for example left_day 10 and 3 entered give 7,
                // while 15 entered clamps to 0.
                int iTime_left = Common.left_day - idays;
                if (iTime_left < 0)
                {
                    iTime_left = 0;
                }

                double dT = Common.CalcTime(iTime_left);
                double dr = Common.market_rate;

                // IV Change
                double d_iv_change = 0;
                double.TryParse(textBox_ivChange.Text, out d_iv_change);
                // The box is in percentage points; 5 becomes 0.05 and is added to each option's
                // own IV below.
                d_iv_change = d_iv_change / 100;

                // 等值口數
                int i_qty_all = 0;
                // Only orders flagged IsAnalysis contribute, and each adds its Qty, without sign,
                // to i_qty_all.
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (orderData.IsAnalysis == false)
                    {
                        continue;
                    }

                    double dDelta_analysis = 0;
                    double dGamma_analysis = 0;
                    double dTheta_analysis = 0;
                    double dVega_analysis = 0;

                    i_qty_all += orderData.Qty;
                    // An empty CallPut marks a futures-like order valued directly at the target
                    // price with target_point_value; every other value takes the option branch.
                    if (orderData.CallPut == "")        // 一般
                    {
                        // 持倉 P/L
                        int action0 = 0;
                        if (orderData.Side == (int)Define.enumSide.Buy)
                        {
                            action0 = 1;
                        }
                        else
                        {
                            action0 = -1;
                        }
                        // Signed quantity: buys count positive and sells negative, plus the
                        // existing position parsed from PositionString when Position is non-zero.
                        int qty0 = orderData.Qty * action0;
                        if (orderData.Position != 0)
                        {
                            qty0 = qty0 + int.Parse(orderData.PositionString);
                        }
                        // Value of the futures-like holding at the target price; for example qty0
                        // 2, price 18005 and point value 200 add 7,202,000.
                        dTotal_PositionPL += dTargetPrice * qty0 * Common.target_point_value;

                        // 成交P/L
                        if (orderData.Qty != 0)
                        {
                            if (orderData.Side == (int)Define.enumSide.Buy)
                            {
                                action0 = 1;
                            }
                            else
                            {
                                action0 = -1;
                            }
                            int qty2 = orderData.Qty * action0;

                            decimal dPrice = 0;
                            // Limit orders use LimitPrice and other order types use Price; either
                            // one left unparsed counts as 0.
                            if (orderData.OrderType2 == (int)Define.enumOrderType2.Limit)
                            {
                                decimal.TryParse(orderData.LimitPrice, out dPrice);
                            }
                            else
                            {
                                decimal.TryParse(orderData.Price, out dPrice);
                            }

                            // Value of the order itself at its order price, later subtracted so
                            // only the move from that price counts.
                            dTotal_ThroughCommission += (dPrice) * qty2 * Common.target_point_value;
                        }

                        // 目前庫存
                        if (orderData.Position != 0)
                        {
                            ObservableCollection<PositionData> dList = Order.Common.positionDatas;
                            // Locks the shared position list and iterates over a ToList copy, so
                            // the loop does not run over the live collection.
                            lock (dList)
                            {
                                foreach (PositionData item in Order.Common.positionDatas.ToList())
                                {
                                    // The first position matching the trading account's broker,
                                    // account and symbol supplies the average price; later matches
                                    // are skipped by the break.
                                    if (item.BrokerID == Common.m_trade_account.BrokerID && item.Account == Common.m_trade_account.Account && orderData.Symbol == item.Symbol)
                                    {
                                        decimal avgPrice = (decimal)item.AvgPrice / 10000000000m;

                                        // Cost of the held position at its average price, later
                                        // subtracted from the P/L.
                                        dTotal_CashTotal += avgPrice * orderData.Position * Common.target_point_value;

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else    // 選擇權
                    {
                        // Only "C" maps to a call; any other non-empty CallPut is priced as a put.
                        string cp = (orderData.CallPut == "C") ? "c" : "p";
                        double K = (double)orderData.GetStrikePrice();

                        // 持倉 P/L
                        int action0 = 0;
                        if (orderData.Side == (int)Define.enumSide.Buy)
                        {
                            action0 = 1;
                        }
                        else
                        {
                            action0 = -1;
                        }
                        int qty0 = orderData.Qty * action0;
                        if (orderData.Position != 0)
                        {
                            qty0 = qty0 + int.Parse(orderData.PositionString);
                        }

                        double iv = 0;
                        if (orderData.IV != null)
                        {
                            // IV may carry a percent sign, which is removed before parsing; a null
                            // or unparsable IV counts as 0, so only the typed IV change remains.
                            double.TryParse(orderData.IV.Replace("%", "").Trim(), out iv);
                        }
                        // For example, an IV of "20%" with a 5 in the change box gives 0.20 + 0.05
                        // = 0.25.
                        iv = (iv / 100) + d_iv_change;

                        // d1 is computed once from the shifted price, remaining time, rate and IV,
                        // and the same value is passed to the option price and to every Greek.
                        double d1 = PLCommon.D1((double)dTargetPrice, K, dT, dr, PLCommon.b, iv);

                        // 即時P/L
                        dTotal_CallPutPL += (decimal)PLCommon.GBSOption(cp, (double)dTargetPrice, K, dT, dr, PLCommon.b, iv, d1) * qty0 * Common.point_value;


                        // Each Greek is multiplied by the signed quantity, so short legs reduce
                        // the strategy totals.
                        dDelta_analysis = PLCommon.GBSDelta(cp, (double)dTargetPrice, K, dT, dr, PLCommon.b, iv, d1) * qty0;
                        dGamma_analysis = PLCommon.GBSGamma(cp, (double)dTargetPrice, K, dT, dr, PLCommon.b, iv, d1) * qty0;
                        // Theta is divided by Common.YearDays, and vega is divided by 100 to match
                        // the percentage-point IV scale.
                        dTheta_analysis = PLCommon.GBSTheta(cp, (double)dTargetPrice, K, dT, dr, PLCommon.b, iv, d1) / Common.YearDays * qty0;
                        dVega_analysis = PLCommon.GBSVega(cp, (double)dTargetPrice, K, dT, dr, PLCommon.b, iv, d1) * qty0 / 100;

                        // 目前庫存
                        if (orderData.Position != 0)
                        {
                            ObservableCollection<PositionData> dList = Order.Common.positionDatas;
                            lock (dList)
                            {
                                foreach (PositionData item in Order.Common.positionDatas.ToList())
                                {
                                    if (item.BrokerID == Common.m_trade_account.BrokerID && item.Account == Common.m_trade_account.Account && orderData.Symbol == item.Symbol)
                                    {
                                        decimal avgPrice = (decimal)item.AvgPrice / 10000000000m;

                                        // Same average-price cost lookup as the futures-like
                                        // branch, but valued with the option point_value.
                                        dTotal_CashTotal += avgPrice * orderData.Position * Common.point_value;

                                        break;
                                    }
                                }
                            }
                        }

                        // 成交 P/L
                        decimal d3 = 0;
                        decimal d4 = 0;
                        decimal dLimitPrice = 0;
                        decimal.TryParse(orderData.Ask, out d3);
                        decimal.TryParse(orderData.Bid, out d4);
                        decimal.TryParse(orderData.LimitPrice, out dLimitPrice);

                        // The order's own amount is subtracted later, as in the futures-like
                        // branch; qty0 is reset here to the order quantity alone, without the held
                        // position.
                        if (orderData.Qty != 0)
                        {
                            if (orderData.Side == (int)Define.enumSide.Buy)
                            {
                                action0 = 1;
                            }
                            else
                            {
                                action0 = -1;
                            }
                            qty0 = orderData.Qty * action0;

                            decimal dPrice = 0;
                            if (orderData.OrderType2 == (int)Define.enumOrderType2.Limit)
                            {
                                decimal.TryParse(orderData.LimitPrice, out dPrice);
                            }
                            else
                            {
                                decimal.TryParse(orderData.Price, out dPrice);
                            }

                            dTotal_ThroughCommission += (dPrice) * qty0 * Common.point_value;
                        }
                    }

                    dTotal_Delta += dDelta_analysis;
                    dTotal_Gamma += dGamma_analysis;
                    dTotal_Theta += dTheta_analysis;
                    dTotal_Vega += dVega_analysis;
                }

                // When no inputs were changed and the analyzed orders have no quantity, P/L is
                // shown as 0 instead of the formula result.
                if (dTemp == 0 && idays == 0 && d_iv_change == 0 && i_qty_all == 0)
                {
                    analysisData.PL = 0;
                }
                else
                {
                    // What-if P/L is the value at the target price minus the amounts at order
                    // price and average cost, less the current PositionPL already shown in the
                    // same analysisData.
                    analysisData.PL = dTotal_CallPutPL + dTotal_PositionPL - dTotal_ThroughCommission - dTotal_CashTotal - analysisData.PositionPL;
                }

                // For one TCSystemName value, the equivalent quantity rescales delta by the ratio
                // of point values; for example delta 2.5 with point values 200 and 50 gives 2.5 /
                // 4 = 0.625.
                if (Common.TCSystemName == "GALAXY")
                {
                    // A zero point value would make the ratio divide by zero, so raw delta is used
                    // in that case.
                    if (Common.point_value == 0 || Common.target_point_value == 0)
                    {
                        analysisData.EqualQty = Math.Round(dTotal_Delta, 4, MidpointRounding.AwayFromZero).ToString();
                    }
                    else
                    {
                        analysisData.EqualQty = Math.Round(((decimal)dTotal_Delta) / (Common.target_point_value / Common.point_value), 4, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                else
                {
                    analysisData.EqualQty = Math.Round(dTotal_Delta, 4, MidpointRounding.AwayFromZero).ToString();
                }

                analysisData.Delta = (decimal)dTotal_Delta;

                // NaN totals for gamma, theta and vega are shown as 0, because casting NaN to
                // decimal would throw.
                if (double.IsNaN(dTotal_Gamma))
                {
                    analysisData.Gamma = 0;
                }
                else
                {
                    analysisData.Gamma = (decimal)dTotal_Gamma;
                }

                if (double.IsNaN(dTotal_Theta))
                {
                    analysisData.Theta = 0;
                }
                else
                {
                    analysisData.Theta = (decimal)dTotal_Theta;
                }

                if (double.IsNaN(dTotal_Vega))
                {
                    analysisData.Vega = 0;
                }
                else
                {
                    analysisData.Vega = (decimal)dTotal_Vega;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reacts only to the group registered in the constructor; messages for other groups are
        /// ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionTrader_CalcStrategyAnalysys")
                {
                    CalcData();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
