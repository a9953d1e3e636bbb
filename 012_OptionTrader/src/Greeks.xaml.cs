/*
 * Shows an option portfolio's Greeks in a WPF user control: summed Delta/Gamma/Theta/Vega, the PL
 * each implies for a set move, the summed delta shown as EqualQty, an estimated premium cost, four
 * model-priced comparison columns and the max/min of a PL curve. Framework messages drive it. An
 * order update stores the order list, clears the shared GreeksData, and runs CalcGreeksData and
 * then CalcUndateGreeksData. A recalc message repeats this on the stored list. Other messages
 * switch grids, set a tooltip or scan a PL curve. All results go into the static greeksData, so
 * every instance writes into the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Order;
using I4Framework;

using Newtonsoft.Json;

namespace OptionTrader
{
    public partial class Greeks : UserControl
    {
        /// <summary>
        /// Overwritten by each constructor call, so it refers to the most recently built instance.
        /// </summary>
        public static Greeks self = null;
        /// <summary>
        /// Last order list received with an OptionTrader_AddOrderPLChart message. It is null until
        /// then, or when that message carried something that isn't a List&lt;OrderData&gt;.
        /// </summary>
        private List<OrderData> list;
        /// <summary>
        /// Static and shared by all instances. The constructor makes it the DataContext, so XAML
        /// bindings read the values written here.
        /// </summary>
        public static GreeksData greeksData = new GreeksData();
        /// <summary>
        /// Running premium sum, rebuilt from zero on each CalcGreeksData pass that has a list. Buys
        /// add and sells subtract, so a positive value means net premium paid.
        /// </summary>
        public static decimal cost = 0m;

        /// <summary>
        /// Binds the shared greeksData, subscribes this instance to five message groups that
        /// OnFrameworkMessageEx handles, and starts in the plain totals view.
        /// </summary>
        public Greeks()
        {
            InitializeComponent();
            self = this;
            DataContext = greeksData;
            //デリゲート紐づけ
            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart", false);
            Func.RegisterMessage(this, "OptionTrader_ShowMaxMinPL", false);
            Func.RegisterMessage(this, "OptionTrader_CalcGreeksData", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeGreeksView", false);
            Func.RegisterMessage(this, "OptionTraderGreeks_ChangeExchange", false);
            // grid1 is the plain totals view. grid2 is the four-column comparison view that
            // OptionTrader_ChangeGreeksView switches to.
            grid1.Visibility = Visibility.Visible;
            grid2.Visibility = Visibility.Collapsed;
        }

        //Greeksデータの計算
        public void CalcGreeksData(bool reSetGreeks = true)
        {
            // Totals the Greeks of analysis rows in list, turns them into PL figures using the
            // change sizes held in greeksData, estimates option premium cost and sets EqualQty and
            // the cost titles. With reSetGreeks false, the stored totals are kept and reused
            // instead of being rebuilt from the rows. An exception is logged and leaves greeksData
            // partly updated.
            try
            {
                // With no order list, only the change sizes are seeded. Totals, PL, cost and
                // EqualQty are left as they are.
                if (list == null)
                {
                    // The PL formulas below multiply by these sizes: a 0.2 move for Delta and
                    // Gamma, and 1 for Theta and Vega.
                    greeksData.DeltaChange = 0.2m;
                    greeksData.GammaChange = 0.2m;
                    greeksData.ThetaChange = 1m;
                    greeksData.VegaChange = 1m;
               }
                else if (list != null)
                {
                    // Cost is static and read again after the loop for both the displayed amount
                    // and the choice of title, so it must start each pass at zero.
                    cost = 0m;

                    // Set when any option row has no parseable price. The cost cell then shows a
                    // dash instead of a partial sum.
                    bool anaBidAskFlg = false;

                    // Sums each row's delta, converted to target units under GALAXY, for the
                    // EqualQty text after the loop.
                    decimal const_Equal_qty = 0m;

                    //同額ヘッジ枚数（Delta）の初期化 ----------------------

                    if (reSetGreeks)
                    {
                        // Totals are zeroed only when they will be rebuilt. With reSetGreeks
                        // false, the loop reads them back, so they must survive.
                        greeksData.Delta = 0m;
                        greeksData.Gamma = 0m;
                        greeksData.Theta = 0m;
                        greeksData.Vega = 0m;
                    }
                    //Greeks別Riskデータの初期化 -----------------------------

                    greeksData.DeltaPL = 0m;
                    // The PL sums are always rebuilt, because both loop paths add into them.
                    greeksData.GammaPL = 0m;
                    greeksData.ThetaPL = 0m;
                    greeksData.VegaPL = 0m;

                    //Greeksデータ表示部への計算 -----------------------------
                    foreach (OrderData od in list)
                    {
                        // Rows not marked for analysis add nothing to totals, PL or cost.
                        if (od.IsAnalysis == true)
                        {//分析に加わった行だけを対象

                            // Per-row figures start at zero, so a Greek that a branch doesn't set,
                            // or that fails to parse, contributes zero.
                            decimal delta = 0m, gamma = 0m, theta = 0m, vega = 0m;

                            decimal outdelta = 0m, outgamma = 0m, outtheta = 0m, outvega = 0m;
                            decimal outDeltaPL = 0m, outGammaPL = 0m, outThetaPL = 0m, outVegaPL = 0m;

                            decimal E_qty = 0m;

                            // Rebuild path: a row's Greek is the per-unit value times order
                            // quantity, sign-flipped for sells, plus the per-unit value times the
                            // existing Position.
                            if (reSetGreeks)
                            {
                                //各行のGreeks合計=各委託注文のGreeks*数量*±-----------------------
                                if (od.CallPut == "")
                                {
                                    // An empty CallPut marks a non-option row: only Delta is read,
                                    // and Gamma, Theta and Vega stay zero for it.
                                    decimal d = 0m;
                                    decimal.TryParse(od.Delta, out d);
                                    delta += d * od.Qty;
                                    E_qty += d * od.Qty;
                                }
                                else
                                {
                                    // decimal.TryParse leaves the target at zero when the text
                                    // doesn't parse, so a blank Greek counts as zero instead of
                                    // throwing.
                                    decimal.TryParse(od.Delta, out delta);
                                    decimal.TryParse(od.Gamma, out gamma);
                                    decimal.TryParse(od.Theta, out theta);
                                    decimal.TryParse(od.Vega, out vega);

                                    // Example: Delta 0.45 with Qty 3 gives 1.35 before the side's
                                    // sign is applied.
                                    delta *= od.Qty;
                                    gamma *= od.Qty;
                                    theta *= od.Qty;
                                    vega *= od.Qty;
                                }

                                //売りは符号を反転 ------------------------
                                if (od.Side == (int)Define.OrderSide.Sell)
                                {
                                    // Only the order-quantity part is flipped for a sell. The
                                    // Position part is added afterwards with its own sign.
                                    // Example: Delta 0.45, Qty 3, Sell, Position 2 gives -1.35 +
                                    // 0.90 = -0.45.
                                    delta *= -1m;
                                    gamma *= -1m;
                                    theta *= -1m;
                                    vega *= -1m;
                                    E_qty *= -1m;
                                }
                                //ポジション分を加算 ----------

                                if (od.CallPut == "")
                                {
                                    // For non-option rows, Delta is parsed again and weighted by
                                    // Position.
                                    decimal deltaposi = 0m;
                                    decimal.TryParse(od.Delta, out deltaposi);
                                    delta += deltaposi * od.Position;
                                    E_qty += deltaposi * od.Position;
                                }
                                else
                                {
                                    // Option Greeks are parsed again into separate variables,
                                    // because delta..vega already hold the quantity-weighted,
                                    // signed values.
                                    decimal outDelta = 0m, outGamma = 0m, outTheta = 0m, outVega = 0m;

                                    decimal.TryParse(od.Delta, out outDelta);
                                    decimal.TryParse(od.Gamma, out outGamma);
                                    decimal.TryParse(od.Theta, out outTheta);
                                    decimal.TryParse(od.Vega, out outVega);

                                    delta += outDelta * od.Position;
                                    gamma += outGamma * od.Position;
                                    theta += outTheta * od.Position;
                                    vega += outVega * od.Position;
                                }

                                // Under GALAXY, the row's delta is divided by target_point_value /
                                // point_value before summing. Example: delta 10 with 10000 / 1000
                                // = 10 adds 1. A zero point_value makes this division throw, and
                                // the pass ends in the catch below.
                                if (Common.TCSystemName == "GALAXY")
                                {
                                    const_Equal_qty += delta / (Common.target_point_value / Common.point_value);
                                }
                                else
                                {
                                    // Other systems sum the delta unchanged.
                                    const_Equal_qty += delta;
                                }

                                //ポジションの記録 -----------------------------
                                greeksData.Delta += delta; //Delta合計
                                // Totals accumulate across all analysis rows of this pass.
                                greeksData.Gamma += gamma; //Gamma合計
                                greeksData.Theta += theta; //Theta合計
                                greeksData.Vega += vega; //Vega合計
                            }
                            else
                            {
                                //合計済みのGreeksを使う
                                delta = greeksData.Delta;
                                // Non-rebuild path: every analysis row takes the whole stored
                                // totals as its own figures, so each such row adds the full totals
                                // into the PL sums below.
                                gamma = greeksData.Gamma;
                                theta = greeksData.Theta;
                                vega = greeksData.Vega;
                            }

                            //Riskデータの計算 ---------------------------------- 
                            if (Common.TCSystemName == "GALAXY")
                            {
                                // GALAXY scales Delta and Gamma PL by point_value. Gamma is second
                                // order: 0.5 × gamma × change². Example: gamma 5, change 0.2 and
                                // point_value 1000 give 0.5 × 5 × 0.04 × 1000 = 100.
                                outdelta = delta * greeksData.DeltaChange * Common.point_value;
                                outgamma = (decimal)0.5 * gamma * greeksData.GammaChange * greeksData.GammaChange * Common.point_value;
                            }
                            else
                            {
                                // Other systems scale Delta and Gamma PL by target_point_value.
                                // Example: delta 10, change 0.2 and target_point_value 1000 give
                                // 2000.
                                outdelta = delta * greeksData.DeltaChange * Common.target_point_value;
                                outgamma = (decimal)0.5 * gamma * greeksData.GammaChange * greeksData.GammaChange * Common.target_point_value;
                            }

                            // Theta PL is theta × days × point_value. Example: -2 × 1 × 1000 =
                            // -2000.
                            outtheta = theta * greeksData.ThetaChange * Common.point_value;
                            // VegaChange is divided by 100 before scaling. Example: vega 3 with
                            // change 1 and point_value 1000 gives 30.
                            outvega = vega * greeksData.VegaChange / 100 * Common.point_value;
                            //Riskデータのポジションを計算後記録 -----------------------------
                            greeksData.DeltaPL += outdelta;
                            // PL sums add up across rows the same way the Greek totals do.
                            greeksData.GammaPL += outgamma;
                            greeksData.ThetaPL += outtheta;
                            greeksData.VegaPL += outvega;

                            //オプションならば概算コストを計算する
                            if (od.CallPut != "")
                            {
                                // Cost covers option rows only and uses order quantity only, not
                                // Position.
                                if (od.Side == (int)Define.OrderSide.Buy)
                                {//買いは増えていく
                                    decimal anaPrice = 0m;

                                    // Market buys are priced at Ask. Other order types are priced
                                    // at LimitPrice.
                                    if (od.OrderType == (int)Define.OrderType.Market)
                                    {
                                        if (decimal.TryParse(od.Ask, out anaPrice))
                                        {
                                            cost += anaPrice * od.Qty * Common.point_value;
                                        }
                                        else
                                        {
                                            // One unpriceable row is enough to hide the cost, but
                                            // the loop still adds the other rows into cost, which
                                            // decides the title below.
                                            anaBidAskFlg = true;
                                        }
                                    }
                                    else
                                    {
                                        // Non-market buys use the limit price. Example: 12.5 × Qty
                                        // 2 × point_value 1000 adds 25000.
                                        if (decimal.TryParse(od.LimitPrice, out anaPrice))
                                        {
                                            cost += anaPrice * od.Qty * Common.point_value;
                                        }
                                        else
                                        {
                                            anaBidAskFlg = true;
                                        }
                                    }
                                }
                                else
                                {//売りは減っていく
                                    // Sells subtract premium, priced at Bid for market orders and
                                    // at LimitPrice otherwise.
                                    decimal anaPrice = 0m;
                                    if (od.OrderType == (int)Define.OrderType.Market)
                                    {
                                        // A Bid that doesn't parse sets the flag, just as a
                                        // missing Ask does for buys.
                                        if (decimal.TryParse(od.Bid, out anaPrice))
                                        {
                                            cost -= anaPrice * od.Qty * Common.point_value;
                                        }
                                        else
                                        {
                                            anaBidAskFlg = true;
                                        }
                                    }
                                    else
                                    {
                                        if (decimal.TryParse(od.LimitPrice, out anaPrice))
                                        {
                                            cost -= anaPrice * od.Qty * Common.point_value;
                                        }
                                        else
                                        {
                                            anaBidAskFlg = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //EqualQtyデータへの計算 --------

                    if (reSetGreeks)
                    {
                        // EqualQty refreshes only on the rebuild path. A zero in either point
                        // value shows a dash instead of a number.
                        if (Common.point_value == 0 || Common.target_point_value == 0)
                        {
                            greeksData.EqualQty = "－";
                        }
                        else
                        {
                            // Rounds half away from zero to frac_Delta places and formats with
                            // that many places. Example: frac_Delta 2 turns 1.235 into "1.24" and
                            // -1.235 into "-1.24".
                            greeksData.EqualQty = string.Format("{0:F" + Common.frac_Delta + "}", Math.Round(const_Equal_qty, Common.frac_Delta, MidpointRounding.AwayFromZero));
                        }

                    }

                    //コストデータへの計算 ------------------------
                    if (anaBidAskFlg)
                    {
                        //価格を取得できない注文があった時
                        greeksData.Cost = "－";
                    }
                    else
                    {
                        // Only the magnitude is shown, because the title chosen below carries the
                        // direction. "N" uses the current culture's separators and decimal count.
                        greeksData.Cost = Math.Abs(cost).ToString("N");
                    }
                    // The cost title is also written into the strategy analysis view, so that view
                    // is created here if it doesn't exist yet.
                    if (StrategyAnalysis.self == null)
                    {
                        //戦略分析画面が未生成なので生成する
                        StrategyAnalysis.self = new StrategyAnalysis();
                    }

                    // Positive cost, meaning net paid, selects one pair of resource texts. Zero or
                    // negative cost selects the other pair, for both this control and the analysis
                    // view.
                    if (cost > 0)
                    {
                        text_costTitle.Text = ((string)Func.GetResource("OptionTrader.k13142", "")).ToString();
                        StrategyAnalysis.self.text_costTitle.Text = ((string)Func.GetResource("OptionTrader.k1711", "")).ToString();
                    }
                    else
                    {
                        text_costTitle.Text = ((string)Func.GetResource("OptionTrader.k13141", "")).ToString();
                        StrategyAnalysis.self.text_costTitle.Text = ((string)Func.GetResource("OptionTrader.k1702", "")).ToString();
                    }
                }

            }
            catch (Exception e)
            {
                // Logged with message and stack trace and not rethrown. Callers then carry on with
                // whatever greeksData already holds.
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        //変動率・日数ごとのGreeksの計算
        public void CalcUndateGreeksData(decimal price = 0m)
        {
            // Reprices the legs with a model for up to four comparison columns. Mode 0 gives one
            // column per list_sigma entry at the selected days left. Mode 1 gives one column per
            // list_t entry at base volatility m_sigma. It reads Common.orderDatas, not the list
            // field, and prices at price, or at target_price when price is 0. Other undate_type
            // values do nothing, and exceptions propagate to the caller.
            if (Common.undate_type == 0)
            {//変動率ごと
                // Entries beyond the fourth are priced but written nowhere, since only p from 0 to
                // 3 has columns.
                for (int p = 0; p < PLChartContainer.list_sigma.Count; p++)
                {
                    double delta = 0, gamma = 0, theta = 0, vega = 0;

                    double S;//指定価格のfloat版
                    // A price of 0 means use the current target price. No other value is treated
                    // specially.
                    if (price == (decimal)0)
                    {
                        S = (double)Common.target_price;
                    }
                    else
                    {
                        S = (double)price;
                    }

                    // Time to expiry is the same for every column in this mode. Only sigma varies.
                    double T = Common.CalcTime(Common.select_left_day);
                    double r = Common.market_rate;

                    foreach (OrderData od in Common.orderDatas)
                    {
                        if (od.IsAnalysis == true)
                        {
                            if (od.CallPut == "")
                            {
                                // Non-option rows add ±Qty to delta, a per-unit delta of 1, with
                                // no Position and no unit conversion.
                                int nagasa = 0;
                                if (od.Side == (int)Define.OrderSide.Buy)
                                {
                                    nagasa = 1;
                                }
                                else
                                {
                                    nagasa = -1;
                                }
                                var position = od.Qty * nagasa;
                                delta += position;
                            }
                            else
                            {
                                //ブラックショールズに計算
                                string callorput = od.CallPut == "C" ? "c" : "p";
                                // The strike comes from the order row. The model treats it as X in
                                // every pricing call for this leg.
                                double X = (double)od.GetStrikePrice();

                                int nagasa = 0;
                                if (od.Side == (int)Define.OrderSide.Buy)
                                {
                                    nagasa = 1;
                                }
                                else
                                {
                                    nagasa = -1;
                                }
                                // Signed order quantity. The existing position is then added from
                                // PositionString parsed as an int, which throws FormatException on
                                // a non-integer string.
                                var position = od.Qty * nagasa;
                                if (od.Position != 0)
                                {
                                    position += int.Parse(od.PositionString);
                                }

                                double _sigma = 0; //標準偏差の取り出し
                                // p picks this column's volatility, so every leg in the column is
                                // priced at the same sigma.
                                _sigma = PLChartContainer.list_sigma[p];
                                _sigma = _sigma / 100;//グラフ内表示のボラ値はパーセントだが(2.0で2%)、計算は倍で使う(0.02として)

                                // d1 is computed once per leg and shared by the four closed-form
                                // Greek calls below.
                                double d1 = PLCommon.D1(S, X, T, r, PLCommon.b, _sigma);

                                // option_style "0" uses closed-form Greeks and "1" uses finite
                                // differences of the American approximation. Any other value adds
                                // nothing for option rows.
                                if (Common.option_style == "0")
                                {
                                    //ブラックショールズ式によるオプション算定
                                    if (Common.TCSystemName == "GALAXY")
                                    {
                                        delta += PLCommon.GBSDelta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                    }
                                    else
                                    {
                                        // Outside GALAXY, option delta is divided by
                                        // target_point_value / point_value. In CalcGreeksData, the
                                        // GALAXY EqualQty sum is the one divided. A zero
                                        // point_value throws here.
                                        delta += PLCommon.GBSDelta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position / (double)(Common.target_point_value / Common.point_value);
                                    }

                                    gamma += PLCommon.GBSGamma(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                    theta += PLCommon.GBSTheta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) / Common.YearDays * position; //時間価値（1日は1/365年）
                                    vega += PLCommon.GBSVega(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                }
                                else if (Common.option_style == "1")
                                {
                                    //2002アメリカンアプロクオプション
                                    double dw = 0.01;
                                    // Prices the leg at S + 0.01, S - 0.01 and S for central
                                    // differences. Example: up 5.006 and dn 4.996 give delta
                                    // (5.006 - 4.996) / 0.02 = 0.5 per unit.
                                    double up = PLCommon.BSAmericanApproxOption2002(callorput, S + dw, X, T, r, PLCommon.b, _sigma);
                                    double dn = PLCommon.BSAmericanApproxOption2002(callorput, S - dw, X, T, r, PLCommon.b, _sigma);
                                    double no = PLCommon.BSAmericanApproxOption2002(callorput, S, X, T, r, PLCommon.b, _sigma);

                                    if (Common.TCSystemName == "GALAXY")
                                    {
                                        delta += (((up- dn) / (dw * 2)) * position);
                                    }
                                    else
                                    {
                                        delta += (((up - dn) / (dw * 2)) * position) / (double)(Common.target_point_value / Common.point_value);
                                    }

                                    // Second difference over 0.01². Example: 5.006 - 2 × 5.0005 +
                                    // 4.996 = 0.001, divided by 0.0001, gives gamma 10 per unit.
                                    gamma += (up - 2 * no + dn) / Math.Pow(dw, 2) * position;
                                    // Reprices with T shortened by a fixed step and floored at
                                    // that step, so time never reaches zero. The price change is
                                    // then multiplied by 1440 per unit of position.
                                    theta += (PLCommon.BSAmericanApproxOption2002(callorput, S, X, Math.Max(1.902587519025875e-06, T - 1.902587519025875e-06), r, PLCommon.b, _sigma) - no) * 1440 * position;
                                    // Vega comes from this leg's gamma, through vega =
                                    // gamma · S² · σ · T. No separate American vega is priced.
                                    vega += (up - 2 * no + dn) / Math.Pow(dw, 2) * position * T * Math.Pow(S, 2) * _sigma;
                                }
                            }
                        }
                    }

                    //表示するためのデータ入力
                    if (p == 0)
                    {//price1セットの変動変化
                        // Column p goes into the Delta/Gamma/Theta/Vega fields with suffix p + 1.
                        greeksData.Delta1 = (decimal)delta;
                        greeksData.Gamma1 = (decimal)gamma;
                        greeksData.Theta1 = (decimal)theta;
                        greeksData.Vega1 = (decimal)vega;
                    }
                    else if (p == 1)
                    {//price2セットの変動変化
                        greeksData.Delta2 = (decimal)delta;
                        greeksData.Gamma2 = (decimal)gamma;
                        greeksData.Theta2 = (decimal)theta;
                        greeksData.Vega2 = (decimal)vega;
                    }
                    else if (p == 2)
                    {//price3セットの変動変化
                        greeksData.Delta3 = (decimal)delta;
                        greeksData.Gamma3 = (decimal)gamma;
                        greeksData.Theta3 = (decimal)theta;
                        greeksData.Vega3 = (decimal)vega;
                    }
                    else if (p == 3)
                    {//price4セットの変動変化
                        greeksData.Delta4 = (decimal)delta;
                        greeksData.Gamma4 = (decimal)gamma;
                        greeksData.Theta4 = (decimal)theta;
                        greeksData.Vega4 = (decimal)vega;
                    }
                }
            }
            else if (Common.undate_type == 1)
            {//日数ごと
                // Each column takes its own days value from list_t. Volatility is the same for all
                // columns.
                for (int p = 0; p < PLChartContainer.list_t.Count; p++)
                {
                    double delta = 0, gamma = 0, theta = 0, vega = 0;
                    double S;//指定価格のfloat版
                    if (price == (decimal)0)
                    {
                        S = (double)Common.target_price;
                    }
                    else
                    {
                        S = (double)price;
                    }
                    // T is recomputed per column from that column's days.
                    double T = Common.CalcTime(PLChartContainer.list_t[p]);
                    double r = Common.market_rate;

                    foreach (OrderData od in Common.orderDatas)
                    {
                        if (od.IsAnalysis == true)
                        {
                            if (od.CallPut == "")
                            {
                                int nagasa = 0;
                                if (od.Side == (int)Define.OrderSide.Buy)
                                {
                                    nagasa = 1;
                                }
                                else
                                {
                                    nagasa = -1;
                                }
                                var position = od.Qty * nagasa;
                                delta += position;
                            }
                            else
                            {
                                //ブラックショールズに計算
                                string callorput = od.CallPut == "C" ? "c" : "p";
                                double X = (double)od.GetStrikePrice();

                                int nagasa = 0;
                                if (od.Side == (int)Define.OrderSide.Buy)
                                {
                                    nagasa = 1;
                                }
                                else
                                {
                                    nagasa = -1;
                                }
                                var position = od.Qty * nagasa;
                                if (od.Position != 0)
                                {
                                    position += int.Parse(od.PositionString);
                                }

                                // The base volatility m_sigma is used for every column. Only time
                                // varies between columns.
                                double _sigma = PLCommon.m_sigma;//基礎ボラの取り出し
                                _sigma = _sigma / 100;//グラフ内表示のボラ値はパーセントだが(2.0で2%)、計算は倍で使う(0.02として)

                                double d1 = PLCommon.D1(S, X, T, r, PLCommon.b, _sigma);

                                if (Common.option_style == "0")
                                {
                                    //ブラックショールズ式によるオプション算定
                                    if (Common.TCSystemName == "GALAXY")
                                    {
                                        delta += PLCommon.GBSDelta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                    }
                                    else
                                    {
                                        // The same non-GALAXY delta conversion as in the
                                        // volatility branch.
                                        delta += PLCommon.GBSDelta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position / (double)(Common.target_point_value / Common.point_value);
                                    }

                                    gamma += PLCommon.GBSGamma(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                    theta += PLCommon.GBSTheta(callorput, S, X, T, r, PLCommon.b, _sigma, d1) / Common.YearDays * position; //時間価値（1日は1/365年）
                                    vega += PLCommon.GBSVega(callorput, S, X, T, r, PLCommon.b, _sigma, d1) * position;
                                }
                                else if (Common.option_style == "1")
                                {
                                    //2002アメリカンアプロクオプション
                                    double dw = 0.01;
                                    double up = PLCommon.BSAmericanApproxOption2002(callorput, S + dw, X, T, r, PLCommon.b, _sigma);
                                    double dn = PLCommon.BSAmericanApproxOption2002(callorput, S - dw, X, T, r, PLCommon.b, _sigma);
                                    double no = PLCommon.BSAmericanApproxOption2002(callorput, S, X, T, r, PLCommon.b, _sigma);

                                    if (Common.TCSystemName == "GALAXY")
                                    {
                                        delta += (((up - dn) / (dw * 2)) * position);
                                    }
                                    else
                                    {
                                        delta += (((up - dn) / (dw * 2)) * position) / (double)(Common.target_point_value / Common.point_value);
                                    }

                                    gamma += (up - 2 * no + dn) / Math.Pow(dw, 2) * position;
                                    // The same one-step reprice as the volatility branch. A column
                                    // near expiry falls back to the floored time step.
                                    theta += (PLCommon.BSAmericanApproxOption2002(callorput, S, X, Math.Max(1.902587519025875e-06, T - 1.902587519025875e-06), r, PLCommon.b, _sigma) - no) * 1440 * position;
                                    // Same as the volatility branch: vega is taken from this
                                    // leg's gamma, not priced separately.
                                    vega += (up - 2 * no + dn) / Math.Pow(dw, 2) * position * T * Math.Pow(S, 2) * _sigma;
                                }
                            }
                        }
                    }

                    //表示するためのデータ入力
                    if (p == 0)
                    {//price1セットの変動変化
                        // Delta is cast directly. Gamma, Theta and Vega show 0 when NaN, because
                        // casting NaN to decimal throws OverflowException and would stop the
                        // remaining columns.
                        greeksData.Delta1 = (decimal)delta;
                        if (double.IsNaN(gamma))
                        {
                            greeksData.Gamma1 = 0m;

                        }
                        else
                        {
                            greeksData.Gamma1 = (decimal)gamma;
                        }
                        if (double.IsNaN(theta))
                        {
                            greeksData.Theta1 = 0m;

                        }
                        else
                        {
                            greeksData.Theta1 = (decimal)theta;
                        }
                        if (double.IsNaN(vega))
                        {
                            greeksData.Vega1 = 0m;

                        }
                        else
                        {
                            greeksData.Vega1 = (decimal)vega;
                        }
                       
                    }
                    else if (p == 1)
                    {//price2セットの変動変化
                        // Columns 2 to 4 repeat the same NaN-to-zero rule for their own fields.
                        greeksData.Delta2 = (decimal)delta;
                        if (double.IsNaN(gamma))
                        {
                            greeksData.Gamma2 = 0m;

                        }
                        else
                        {
                            greeksData.Gamma2 = (decimal)gamma;
                        }
                        if (double.IsNaN(theta))
                        {
                            greeksData.Theta2 = 0m;

                        }
                        else
                        {
                            greeksData.Theta2 = (decimal)theta;
                        }
                        if (double.IsNaN(vega))
                        {
                            greeksData.Vega2 = 0m;

                        }
                        else
                        {
                            greeksData.Vega2 = (decimal)vega;
                        }

                    }
                    else if (p == 2)
                    {//price3セットの変動変化
                        greeksData.Delta3 = (decimal)delta;
                        if (double.IsNaN(gamma))
                        {
                            greeksData.Gamma3 = 0m;

                        }
                        else
                        {
                            greeksData.Gamma3 = (decimal)gamma;
                        }
                        if (double.IsNaN(theta))
                        {
                            greeksData.Theta3 = 0m;

                        }
                        else
                        {
                            greeksData.Theta3 = (decimal)theta;
                        }
                        if (double.IsNaN(vega))
                        {
                            greeksData.Vega3 = 0m;

                        }
                        else
                        {
                            greeksData.Vega3 = (decimal)vega;
                        }

                    }
                    else if (p == 3)
                    {//price4セットの変動変化
                        greeksData.Delta4 = (decimal)delta;
                        if (double.IsNaN(gamma))
                        {
                            greeksData.Gamma4 = 0m;
                        }
                        else
                        {
                            greeksData.Gamma4 = (decimal)gamma;
                        }
                        if (double.IsNaN(theta))
                        {
                            greeksData.Theta4 = 0m;

                        }
                        else
                        {
                            greeksData.Theta4 = (decimal)theta;
                        }
                        if (double.IsNaN(vega))
                        {
                            greeksData.Vega4 = 0m;

                        }
                        else
                        {
                            greeksData.Vega4 = (decimal)vega;
                        }
                    }
                }
            }
        }
        //デリゲート
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Dispatches on the message group name registered in the constructor. The expected
            // type of MsgData depends on the group. Exceptions from any handler, including both
            // Calc methods, are logged here.
            try
            {
                // Modes 0 and 1 show grid2 with four column titles. Any other mode returns to
                // grid1.
                if (Group.ToString() == "OptionTrader_ChangeGreeksView")
                {
                    //ビューの切り替えを行う
                    if (Common.undate_type == 0 || Common.undate_type == 1)
                    {//変動比較を行うモード
                        grid1.Visibility = Visibility.Collapsed;
                        grid2.Visibility = Visibility.Visible;

                        if (Common.undate_type == 0)
                        {
                            // Titles are the OptionPLInfo labels, prefixed with "v" for volatility
                            // columns or "d" for day columns.
                            textTitle1.Text = "v" + OptionPLInfo.infoData.Vinfo1;
                            textTitle2.Text = "v" + OptionPLInfo.infoData.Vinfo2;
                            textTitle3.Text = "v" + OptionPLInfo.infoData.Vinfo3;
                            textTitle4.Text = "v" + OptionPLInfo.infoData.Vinfo4;
                        }
                        else if (Common.undate_type == 1)
                        {
                            textTitle1.Text = "d" + OptionPLInfo.infoData.Dinfo1;
                            textTitle2.Text = "d" + OptionPLInfo.infoData.Dinfo2;
                            textTitle3.Text = "d" + OptionPLInfo.infoData.Dinfo3;
                            textTitle4.Text = "d" + OptionPLInfo.infoData.Dinfo4;
                        }
                    }
                    else
                    {//通常
                        grid1.Visibility = Visibility.Visible;
                        grid2.Visibility = Visibility.Collapsed;
                    }
                }
                else if (Group.ToString() == "OptionTrader_AddOrderPLChart")
                {
                    //注文グリッドにより更新
                    ClearGreeksData();
                    // Greeks and max/min PL are reset before recomputing. If a later calculation
                    // throws, the cleared fields stay zero or dash instead of keeping old values.
                    ClearPLData();

                    // A MsgData that isn't a List<OrderData> makes list null. CalcGreeksData then
                    // only seeds the change sizes.
                    list = MsgData as List<OrderData>;
                    CalcGreeksData();
                    // The comparison columns are computed after the main totals. They read
                    // Common.orderDatas, not this list.
                    CalcUndateGreeksData();
                }
                else if(Group.ToString() == "OptionTraderGreeks_ChangeExchange")
                {
                    if(Common.IsSSE)
                    {
                        // The Vega tooltip resource key depends on whether Common.IsSSE is set.
                        VegaTool.ToolTip = ((string)Func.GetResource("OptionTrader.k130611", "Short Put")).ToString();
                    }
                    else
                    {
                        VegaTool.ToolTip = ((string)Func.GetResource("OptionTrader.k13061", "Short Put")).ToString();
                    }
                }
                else if (Group.ToString() == "OptionTrader_ShowMaxMinPL")
                {
                    //最大最小の計算
                    var data_d = MsgData as Dictionary<decimal, decimal>;
                    // MsgData is taken as a Dictionary<decimal, decimal>. If it is another type,
                    // data_d is null and Keys throws into the catch.
                    List<decimal> list_a = data_d.Keys.ToList<decimal>();

                    if (list_a.Count < 2)
                    {
                        //2件未満のPL計算なら、計算を行わない
                        return;
                    }
                    var list_e = list_a.Max();
                    var list_f = list_a.Min();

                    // The values in the dictionary's enumeration order form the curve. The max and
                    // min are judged against their neighbours in that order.
                    List<decimal> list_b = data_d.Values.ToList<decimal>();

                    var data_max = list_b.Max();
                    var data_min = list_b.Min();
                    int nagasa = -1;
                    decimal past_data = 0m;
                    decimal now_data = 0m;
                    decimal next_data = 0m;

                    // IndexOf returns the first occurrence, so with repeated maxima the leftmost
                    // one is tested.
                    nagasa = list_b.IndexOf(data_max);
                    // When the max is the first point, the three samples are it and the next two.
                    // now_data is then the second point, not the max.
                    if (nagasa == 0)
                    {
                        past_data = data_max; ;
                        now_data = list_b[nagasa + 1];
                        next_data = list_b[nagasa + 2];
                    }
                    else if (nagasa == (list_b.Count - 1))
                    {
                        // When the max is the last point, the samples are the two before it and
                        // the max, with now_data the point just before it.
                        past_data = list_b[nagasa - 2];
                        now_data = list_b[nagasa - 1];
                        next_data = data_max;
                    }
                    else
                    {
                        // An interior max is sampled with its two neighbours, with now_data the
                        // max itself.
                        past_data = list_b[nagasa - 1];
                        now_data = data_max;
                        next_data = list_b[nagasa + 1];
                    }

                    // A flat pair among the samples, or a strict peak, makes now_data the reported
                    // max. Otherwise the max is shown as unlimited. Example: [1, 5, 3] gives 5.00.
                    // For [1, 2, 5] the samples are 1, 2 and 5, so it shows the unlimited text.
                    if (past_data == now_data || now_data == next_data)
                    {
                        // now_data is rounded to two places as a double and then formatted with
                        // "N".
                        greeksData.MaxPL = Math.Round((double)now_data, 2).ToString("N");
                    }
                    else if (past_data < now_data && now_data > next_data)
                    {
                        greeksData.MaxPL = Math.Round((double)now_data, 2).ToString("N");
                    }
                    else
                    {
                        greeksData.MaxPL = ((string)Func.GetResource("OptionTrader.k1315", "Unlimit")).ToString();
                    }

                    // The minimum is tested the same way with the comparisons reversed. Example:
                    // [4, 1, 3] gives 1.00, and [3, 2, 0] shows unlimited.
                    nagasa = list_b.IndexOf(data_min);
                    if (nagasa == 0)
                    {
                        past_data = data_min; ;
                        now_data = list_b[nagasa + 1];
                        next_data = list_b[nagasa + 2];
                    }
                    else if (nagasa == (list_b.Count - 1))
                    {
                        past_data = list_b[nagasa - 2];
                        now_data = list_b[nagasa - 1];
                        next_data = data_min;
                    }
                    else
                    {
                        past_data = list_b[nagasa - 1];
                        now_data = data_min;
                        next_data = list_b[nagasa + 1];
                    }

                    if (past_data == now_data || now_data == next_data)
                    {
                        greeksData.MinPL = Math.Round((double)now_data, 2).ToString("N");
                    }
                    else if (past_data > now_data && now_data < next_data)
                    {
                        greeksData.MinPL = Math.Round((double)now_data, 2).ToString("N");
                    }
                    else
                    {
                        greeksData.MinPL = ((string)Func.GetResource("OptionTrader.k1315", "Unlimit")).ToString();
                    }

                }
                else if (Group.ToString() == "OptionTrader_CalcGreeksData")
                {
                    // Recalculates from the stored list and leaves MaxPL and MinPL untouched,
                    // unlike the order-update message.
                    ClearGreeksData();
                    CalcGreeksData();
                    CalcUndateGreeksData();
                }
            }
            catch (Exception e)
            {
                // Handler errors are logged and swallowed, so the framework's message dispatch is
                // not interrupted.
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Resets every computed Greek, PL, cost and comparison-column field. The change sizes,
        /// MaxPL and MinPL are left alone.
        /// </summary>
        private void ClearGreeksData()
        {
            greeksData.Delta = 0m;
            greeksData.Gamma = 0m;
            greeksData.Theta = 0m;
            greeksData.Vega = 0m;

            greeksData.DeltaPL = 0m;
            greeksData.GammaPL = 0m;
            greeksData.ThetaPL = 0m;
            greeksData.VegaPL = 0m;

            // Cost shows a formatted zero, while EqualQty shows a dash until CalcGreeksData
            // rebuilds it.
            greeksData.Cost = 0.ToString("N");
            greeksData.EqualQty = "－";

            greeksData.Delta1 = 0m;
            greeksData.Delta2 = 0m;
            greeksData.Delta3 = 0m;
            greeksData.Delta4 = 0m;

            greeksData.Gamma1 = 0m;
            greeksData.Gamma2 = 0m;
            greeksData.Gamma3 = 0m;
            greeksData.Gamma4 = 0m;

            greeksData.Theta1 = 0m;
            greeksData.Theta2 = 0m;
            greeksData.Theta3 = 0m;
            greeksData.Theta4 = 0m;

            greeksData.Vega1 = 0m;
            greeksData.Vega2 = 0m;
            greeksData.Vega3 = 0m;
            greeksData.Vega4 = 0m;
        }

        /// <summary>
        /// Puts dashes in MaxPL and MinPL until the next OptionTrader_ShowMaxMinPL message fills
        /// them.
        /// </summary>
        private void ClearPLData()
        {
            greeksData.MaxPL = "－";
            greeksData.MinPL = "－";
        }

    }

}
