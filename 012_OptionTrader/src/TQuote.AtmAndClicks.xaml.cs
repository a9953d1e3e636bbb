/*
 * Code-behind for the strike grid that chooses an at-the-money strike, highlights it in the strike
 * rows, derives the at-the-money implied volatility and reports changes through Func.SendMessage.
 * It also subscribes and unsubscribes quote and Greeks feeds through the shared QuoteAPI, and
 * routes clicks on bid/ask cells, buttons, chart images and position cells to order boxes, charts
 * or a custom-mode prompt. All of this reads and writes static state in Common: list_price,
 * dict_priceDatas, the call and put dictionaries keyed by strike, and the atm_* fields. SetATM
 * needs those collections to hold an entry for every strike in list_price, and its range and
 * bracketing tests treat list_price as ascending. Position and working-quantity refreshes are
 * coalesced by putting a token in a queue and arming a single one-shot timer.
 */
using I4Framework;
using QuasaVan;
using Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for TQuote.xaml
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// These fields are static, so every TQuote instance and any other code reading them
        /// through the class share one value.
        /// </summary>
        public static TQuote self = null;
        /// <summary>
        /// Every subscribe and unsubscribe call in SubQuote and UnSubQuote goes through this shared
        /// instance.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;

        public static ListCollectionView view1 = null;
        public static ListCollectionView view2 = null;
        public static ListCollectionView view3 = null;
        public static int fontsize = 14;
        public static int rowhight = 30;
        public static string enddate = "";

        public static ColumnSettingWindow setting_win = null;


        public void SetATM()
        {
            try
            {
                decimal target_price = 0;
                // When the underlying symbol contains "TC.S.", ATMPriceType 0 uses the underlying
                // price. Any other value prefers target_price, then target_price_future, and
                // leaves 0 when both are 0, which sends control to the price_S branch below. Every
                // other underlying uses its own price.
                if (Common.target_symbol_underlying.Contains("TC.S."))
                {
                    if (Common.ATMPriceType == 0)
                    {
                        target_price = Common.target_price_underlying;
                    }
                    else
                    {
                        if (Common.target_price != 0)
                        {
                            target_price = Common.target_price;
                        }
                        else if (Common.target_price_future != 0)
                        {
                            target_price = Common.target_price_future;
                        }
                    }
                }
                else
                {
                    target_price = Common.target_price_underlying;
                }

                Common.SetPrices(target_price);

                // A target of zero or less falls back to the strike price_S, but only if it has a
                // row. Otherwise control continues to the range checks, where a zero target below
                // the first positive strike lands in the below-range branch.
                if (target_price <= 0 && Common.dict_priceDatas.ContainsKey(Common.price_S))
                {
                    var pd = Common.dict_priceDatas[Common.price_S];
                    pd.PriceBG = Brushes.Orange;
                    Common.atm_price = Common.price_S;
                    Common.atm_price_close = Common.price_S;
                    // This needs price_S to have a strike on each side in list_price. At either
                    // end the indexer throws, the outer catch logs the exception, and the steps
                    // after this line are skipped.
                    var idx = Common.list_price.IndexOf(Common.price_S);
                    Common.atm_price_prime1 = Common.list_price[idx - 1];
                    Common.atm_price_prime2 = Common.list_price[idx + 1];
                    var od = Common.dict_optionDatas_call[pd.Price];
                    var opd = Common.dict_optionDatas_put[pd.Price];

                    // The ATM IV is the mean of the call and put IV strings with "%" removed,
                    // converted to a fraction. For example, "20.5%" and "19.5%" give (20.5 + 19.5)
                    // / 2 = 20, so 0.20. A string TryParse cannot read counts as 0, so "25%"
                    // paired with an unreadable value gives 0.125.
                    double iv = 0;
                    if (od.IV != null && opd.IV != null)
                    {
                        double d1 = 0;
                        double d2 = 0;
                        double.TryParse(od.IV.Replace("%", "").Trim(), out d1);
                        double.TryParse(opd.IV.Replace("%", "").Trim(), out d2);
                        iv = ((d1 + d2) / 2) / 100;
                    }
                    // This floor also covers a null IV on either side, which leaves iv at 0 and so
                    // always takes Common.defalut_iv.
                    if (iv < Common.defalut_iv)                     
                    {
                        iv = Common.defalut_iv;
                    }
                    // The exact comparison means listeners are told only when the value really
                    // changes, so repeated calls with the same quotes send no message.
                    if (Common.atm_iv != iv)
                    {
                        Common.atm_iv = iv;
                        Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, "OptionTrader_ChangeATMIV");
                    }

                    // Unlike the other branches, this one scrolls every time and does not check or
                    // set isScrollIntoView.
                    this.JumpToATM();

                    // With futureMonthShift set, the future target price is computed once from
                    // this single call/put pair, and only while target_price_future is still 0.
                    if (Common.futureMonthShift)
                    {
                        var ps = new List<OptionData>();
                        ps.Add(od);
                        var ss = new List<OptionData>();
                        ss.Add(opd);

                        if (Common.target_price_future == 0)
                        {
                            Common.target_price_future = this.FindTargetPrice(ps, ss);
                            Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, DispatcherPriority.ContextIdle, "OptionTrader_SetPLPriceList");
                        }
                    }

                    // Returning here skips the hv_w26 seeding at the end of the method.
                    return;
                }

                // buyLst gathers call rows and sellLst gathers put rows at the chosen strike or
                // strikes. They are passed to FindTargetPrice after the loop.
                var buyLst = new List<OptionData>();
                var sellLst = new List<OptionData>();

                // With an empty list_price both range checks and the loop are skipped, so
                // FindTargetPrice receives two empty lists.
                if (Common.list_price.Count > 0)
                {
                    // A target below the lowest strike clamps the ATM strike to the first entry.
                    if (Common.list_price.First() > target_price)
                    {
                        var price = Common.list_price.First();
                        var pd = Common.dict_priceDatas[price];
                        pd.PriceBG = Brushes.DarkOrange;
                        pd.PriceFG = Brushes.White;

                        Common.atm_price = price;
                        Common.atm_price_close = price;
                        var i = 0;
                        // The neighbour pair becomes the first two strikes, so this branch needs
                        // at least two strikes. With one strike, index 1 throws into the outer
                        // catch.
                        Common.atm_price_prime1 = Common.list_price[i];
                        Common.atm_price_prime2 = Common.list_price[i + 1];
                        var call_od = Common.dict_optionDatas_call[pd.Price];
                        var put_od = Common.dict_optionDatas_put[pd.Price];

                        double iv = 0;
                        if (call_od.IV != null && put_od.IV != null)
                        {
                            double d1 = 0;
                            double d2 = 0;
                            double.TryParse(call_od.IV.Replace("%", "").Trim(), out d1);
                            double.TryParse(put_od.IV.Replace("%", "").Trim(), out d2);
                            iv = ((d1 + d2) / 2) / 100;
                        }
                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }
                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }
                        // The grid scrolls to the ATM row only while isScrollIntoView is false.
                        // Nothing in this method clears the flag again, so later calls only move
                        // the highlight.
                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        buyLst.Add(call_od);
                        sellLst.Add(put_od);

                        // This early return skips both the hv_w26 seeding and the future target
                        // price computation.
                        return;
                    }
                    else if (Common.list_price.Last() < target_price)
                    {
                        // A target above the highest strike clamps the ATM strike to the last
                        // entry, and the neighbour pair becomes the last two strikes.
                        var price = Common.list_price.Last();
                        var pd = Common.dict_priceDatas[price];
                        pd.PriceBG = Brushes.DarkOrange;
                        pd.PriceFG = Brushes.White;

                        Common.atm_price = price;
                        Common.atm_price_close = price;
                        var i = Common.list_price.Count - 1;
                        Common.atm_price_prime1 = Common.list_price[i - 1];
                        Common.atm_price_prime2 = Common.list_price[i];
                        var call_od = Common.dict_optionDatas_call[pd.Price];
                        var put_od = Common.dict_optionDatas_put[pd.Price];

                        double iv = 0;
                        if (call_od.IV != null && put_od.IV != null)
                        {
                            double d1 = 0;
                            double d2 = 0;
                            double.TryParse(call_od.IV.Replace("%", "").Trim(), out d1);
                            double.TryParse(put_od.IV.Replace("%", "").Trim(), out d2);
                            iv = ((d1 + d2) / 2) / 100;
                        }
                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }
                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }
                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        buyLst.Add(call_od);
                        sellLst.Add(put_od);

                        return;
                    }
                }

                // Each pass pairs a strike with the next one. It either marks an exact match,
                // marks a bracketing pair, or restores the default colours, so highlights left by
                // earlier calls are cleared.
                for (var i = 0; i < Common.list_price.Count; i++)
                {
                    decimal realTime = 0, timeNext = 0;
                    // The last strike is paired with itself, so the bracketing test below can
                    // never succeed on it.
                    if (i < Common.list_price.Count - 1)
                    {
                        realTime = Common.list_price[i];
                        timeNext = Common.list_price[i + 1];
                    }
                    else
                    {
                        realTime = Common.list_price[i];
                        timeNext = Common.list_price[i];
                    }
                    // An exact match can only occur once in a list of distinct strikes.
                    if (realTime == target_price)
                    {
                        // This lookup and the bracketing lookups below use the indexer without
                        // ContainsKey. A strike missing from dict_priceDatas throws into the outer
                        // catch.
                        var pd = Common.dict_priceDatas[realTime];
                        pd.PriceBG = Brushes.DarkOrange;
                        pd.PriceFG = Brushes.White;

                        Common.atm_price = realTime;
                        Common.atm_price_close = realTime;
                        // At either end of the list an index is out of range and the exception is
                        // swallowed. At i = 0 the first read throws before prime2 is assigned, so
                        // both neighbour fields keep their previous values.
                        try
                        {
                            Common.atm_price_prime1 = Common.list_price[i - 1];
                            Common.atm_price_prime2 = Common.list_price[i + 1];
                        }
                        catch (Exception)
                        {
                        }
                        var call_od = Common.dict_optionDatas_call[pd.Price];
                        var put_od = Common.dict_optionDatas_put[pd.Price];

                        double iv = 0;
                        if (call_od.IV != null && put_od.IV != null)
                        {
                            double d1 = 0;
                            double d2 = 0;
                            double.TryParse(call_od.IV.Replace("%", "").Trim(), out d1);
                            double.TryParse(put_od.IV.Replace("%", "").Trim(), out d2);
                            iv = ((d1 + d2) / 2) / 100;
                        }
                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }
                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }
                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        buyLst.Add(call_od);
                        sellLst.Add(put_od);

                        continue;
                    }
                    else if (realTime < target_price && timeNext > target_price)
                    {
                        // The target lies strictly between two strikes. For example, strikes 100
                        // and 105 with a target of 103 mark 100 as atm_price, and the two rows get
                        // different background brushes.
                        var pd1 = Common.dict_priceDatas[realTime];
                        var pd2 = Common.dict_priceDatas[timeNext];

                        pd1.PriceBG = new System.Windows.Media.BrushConverter()
                            .ConvertFromString("#E8A420") as SolidColorBrush;
                        pd2.PriceBG = new System.Windows.Media.BrushConverter()
                            .ConvertFromString("#009FE8") as SolidColorBrush;
                        pd1.PriceFG = Brushes.White;
                        pd2.PriceFG = Brushes.White;

                        Common.atm_price = realTime;
                        // atm_price_close is the nearer of the two strikes, and a tie goes to the
                        // lower one. With a target of 103: |103 − 100| = 3 and |103 − 105| = 2, so
                        // the result is 105. With a target of 102.5 both distances are 2.5, so the
                        // result is 100.
                        if (Math.Abs(target_price - realTime) <= Math.Abs(target_price - timeNext))
                        {
                            Common.atm_price_close = realTime;
                        }
                        else
                        {
                            Common.atm_price_close = timeNext;
                        }
                        // Here the neighbour pair is the bracketing pair itself, not the strikes
                        // on either side of atm_price.
                        Common.atm_price_prime1 = realTime;
                        Common.atm_price_prime2 = timeNext;
                        var call_od_1 = Common.dict_optionDatas_call[pd1.Price];
                        var put_od_1 = Common.dict_optionDatas_put[pd1.Price];

                        // Only the lower strike's call and put feed the ATM IV, even though both
                        // strikes are added to the lists.
                        double iv = 0;
                        if (call_od_1.IV != null && put_od_1.IV != null)
                        {
                            double d1 = 0;
                            double d2 = 0;
                            double.TryParse(call_od_1.IV.Replace("%", "").Trim(), out d1);
                            double.TryParse(put_od_1.IV.Replace("%", "").Trim(), out d2);
                            iv = ((d1 + d2) / 2) / 100;
                        }
                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }
                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }
                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        // The upper strike is skipped on purpose. Without this, the next pass
                        // would treat it as realTime, fall into the reset branch and overwrite the
                        // highlight just applied.
                        i++;

                        var call_od_2 = Common.dict_optionDatas_call[pd2.Price];
                        var put_od_2 = Common.dict_optionDatas_put[pd2.Price];

                        buyLst.Add(call_od_1);
                        buyLst.Add(call_od_2);
                        sellLst.Add(put_od_1);
                        sellLst.Add(put_od_2);

                        continue;
                    }
                    else
                    {
                        // Strikes that are not at the money get the theme resources back. The
                        // ContainsKey guard lets a strike without a row pass silently.
                        if (Common.dict_priceDatas.ContainsKey(realTime))
                        {
                            var pd = Common.dict_priceDatas[realTime];
                            pd.PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background") as SolidColorBrush;
                            pd.PriceFG = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
                        }
                    }
                }

                // hv_w26 is seeded once from the ATM IV as a percentage, for example 0.20 → 20.
                // After that it keeps whatever value it holds while non-zero.
                if (PLCommon.hv_w26 == 0)
                {
                    PLCommon.hv_w26 = Common.atm_iv * 100;
                }

                // The future target price is computed only while it is still 0. The follow-up
                // message is sent at ContextIdle priority, so it runs after pending layout and
                // render work.
                if (Common.target_price_future == 0)
                {
                    Common.target_price_future = this.FindTargetPrice(buyLst, sellLst);
                    Func.SendMessage(this, Define.MessageType.RefreshTQuote, Common.atm_iv, DispatcherPriority.ContextIdle, "OptionTrader_SetPLPriceList");
                }
            }
            catch (Exception error)
            {
                // Any failure above, including a missing dictionary key or an index out of range,
                // ends the method here after logging. Highlights and atm_* fields already set keep
                // their values.
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        public void SubQuote(List<string> list_symbol)
        {
            // Subscriptions run one symbol at a time on a new thread, so the caller returns at
            // once. For each symbol the quote subscription is requested before the Greeks
            // subscription.
            new Thread(
            () =>
            {
                foreach (var symbol in list_symbol)
                {
                    Quote.SubSymbol(QuoteAPI, 1, symbol);
                    Func.SystemLogger(Define.LogStatus.MESSAGE, this, "-------SubSymbol " + symbol);

                    Quote.SubGreeks(QuoteAPI, symbol, "");
                }
            }
            ).Start();
        }
        public void UnSubQuote(List<string> list_symbol)
        {
            try
            {
                // Parallel.ForEach blocks until every symbol is processed, with no fixed order.
                // Exceptions from the callbacks arrive together as one AggregateException, which
                // the catch logs.
                Parallel.ForEach(list_symbol, symbol =>
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                    Func.SystemLogger(Define.LogStatus.MESSAGE, this, "-------UnSubSymbol " + symbol);

                    Quote.UnSubGreeks(QuoteAPI, symbol, "");
                });


                // The flag is set only after every unsubscribe has returned without an exception.
                // A failure skips this line.
                this.first_time_quote_coming = true;
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// Clicking an ask cell opens an order box for that row's symbol with side flag 1.
        /// </summary>
        void Ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var od = g.Tag as OptionData;
                    if (od != null)
                    {
                        // The app setting UseLastFiveOrderBox equal to "1" selects ShowOrderBox2.
                        // Any other value, including the default "0", uses ShowOrderBox. The same
                        // switch appears in every order-opening handler below.
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox","0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(od.Symbol, 1);
                        }
                        else
                        {
                            Common.ShowOrderBox(od.Symbol, 1);
                        }
                    }
                    // The event is marked handled whenever the grid has a Tag, even when that Tag
                    // is not an OptionData.
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as the ask cell, but with side flag 2.
        /// </summary>
        void Bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var od = g.Tag as OptionData;
                    if (od != null)
                    {
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox","0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(od.Symbol, 2);
                        }
                        else
                        {
                            Common.ShowOrderBox(od.Symbol, 2);
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// The image Tag holds a strike price. A Tag that does not parse leaves the price at 0,
        /// which opens a chart only if 0 is a key in the call dictionary.
        /// </summary>
        void Image_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var image = sender as Image;
                if (image != null && image.Tag != null)
                {
                    decimal price = 0;
                    decimal.TryParse(image.Tag.ToString(), out price);
                    if (Common.dict_optionDatas_call.ContainsKey(price))
                    {
                        // The day-trend chart is opened for the call at that strike, together with
                        // the name of Common.target.
                        TargetQuote2.ShowDayTrendChart(Common.dict_optionDatas_call[price].Symbol, Common.target.Name);
                    }
                }
                e.Handled = true;
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Same as the call image handler, but the strike is looked up in the put dictionary.
        /// </summary>
        void Image_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var image = sender as Image;
                if (image != null && image.Tag != null)
                {
                    decimal price = 0;
                    decimal.TryParse(image.Tag.ToString(), out price);
                    if (Common.dict_optionDatas_put.ContainsKey(price))
                    {
                        TargetQuote2.ShowDayTrendChart(Common.dict_optionDatas_put[price].Symbol, Common.target.Name);
                    }
                }
                e.Handled = true;
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// The button counterpart of the bid cell, using side flag 2.
        /// </summary>
        void BidButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    var od = btn.Tag as OptionData;
                    if (od != null)
                    {
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(od.Symbol, 2);
                        }
                        else
                        {
                            Common.ShowOrderBox(od.Symbol, 2);
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// The button counterpart of the ask cell, using side flag 1.
        /// </summary>
        void AskButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    var od = btn.Tag as OptionData;
                    if (od != null)
                    {
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(od.Symbol, 1);
                        }
                        else
                        {
                            Common.ShowOrderBox(od.Symbol, 1);
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// The confirmation dialog is modal and owned by the main window, so ShowDialog blocks
        /// until it closes. The scenario switches to CUSTOM only on an explicit true result.
        /// </summary>
        void AskChangeToCustomMode()
        {
            try
            {
                QuasaVan.DialogWindow dp = new QuasaVan.DialogWindow(false);
                dp.Owner = Application.Current.MainWindow;
                // The prompt text comes from the resource key, with the English text as the
                // fallback.
                dp.txtBlock1.Text = Func.GetResource("OptionTrader.k1405", "Change to custom mode?").ToString();

                dp.ShowDialog();

                if (dp.DialogResult == true)
                {
                    Common.ChangeScenarioType((int)Define.ScenarioType.CUSTOM);
                }

            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// These checks apply only in the LEFT_SIDE scenario; in every other scenario the click
        /// passes through untouched.
        /// </summary>
        void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Common.scenarioType == (int)Define.ScenarioType.LEFT_SIDE)
                {
                    var checkBox = sender as CheckBox;
                    // A sender that is not a CheckBox makes checkBox null. The
                    // NullReferenceException is caught and logged.
                    if (!checkBox.IsEnabled)
                    {
                        AskChangeToCustomMode();
                    }
                    else
                    {
                        // In LEFT_SIDE mode an enabled, checked box swallows the press, so it
                        // cannot be unchecked by clicking it.
                        if (checkBox.IsChecked == true)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Clicking a position cell opens an order box whose side comes from the held position.
        /// This lets the order box pick the side without asking.
        /// </summary>
        void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var od = g.Tag as OptionData;
                    if (od != null)
                    {
                        // A positive position maps to 2 and anything else maps to 1. For example,
                        // Position 3 → 2, while 0 and −2 → 1.
                        var buySellFlag = od.Position > 0 ? 2 : 1;

                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(od.Symbol, buySellFlag);
                        }
                        else
                        {
                            Common.ShowOrderBox(od.Symbol, buySellFlag);
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// These four preview handlers run in the tunnelling phase, before the click reaches the
        /// cell. When the matching EnableBuyCall, EnableSellCall, EnableBuyPut or EnableSellPut
        /// flag on the strike row is false, they prompt for custom mode and mark the event handled
        /// so the cell does not react.
        /// </summary>
        void Grid_PreviewMouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var pd = g.Tag as PriceData;
                    if (pd != null)
                    {
                        if (!pd.EnableBuyCall)
                        {
                            AskChangeToCustomMode();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Checks EnableSellCall for the strike row in the grid Tag.
        /// </summary>
        void Grid_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var pd = g.Tag as PriceData;
                    if (pd != null)
                    {
                        if (!pd.EnableSellCall)
                        {
                            AskChangeToCustomMode();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Checks EnableBuyPut for the strike row in the grid Tag.
        /// </summary>
        void Grid_PreviewMouseLeftButtonDown3(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var pd = g.Tag as PriceData;
                    if (pd != null)
                    {
                        if (!pd.EnableBuyPut)
                        {
                            AskChangeToCustomMode();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Checks EnableSellPut for the strike row in the grid Tag.
        /// </summary>
        void Grid_PreviewMouseLeftButtonDown4(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var g = sender as Grid;
                if (g != null && g.Tag != null)
                {
                    var pd = g.Tag as PriceData;
                    if (pd != null)
                    {
                        if (!pd.EnableSellPut)
                        {
                            AskChangeToCustomMode();
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Only a double-click scrolls back to the ATM row; a single click does nothing here.
        /// </summary>
        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                this.JumpToATM();
            }
        }



        /// <summary>
        /// Each call adds one token. A timer is created only while the field is null, so calls made
        /// while it is set just add another token for UpdatePositionValue to find.
        /// </summary>
        void AddUpdatePositionValueQueue()
        {
            try
            {
                queue_UpdatePositionValue.Enqueue("UpdatePositionValue");
                if (timer_UpdatePositionValue == null)
                {
                    // A period of 0 makes the System.Threading.Timer fire once, 500 ms later, on a
                    // thread-pool thread rather than the UI thread.
                    timer_UpdatePositionValue = new Timer(UpdatePositionValue, null, 500, 0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works the same way as the position-value queue, but feeds UpdateWorkBuySellQty through
        /// its own queue and timer.
        /// </summary>
        void AddUpdateWorkBuySellQtyQueue()
        {
            try
            {
                queue_UpdateWorkBuySellQty.Enqueue("UpdateWorkBuySellQty");
                if (timer_UpdateWorkBuySellQty == null)
                {
                    timer_UpdateWorkBuySellQty = new Timer(UpdateWorkBuySellQty, null, 500, 0);
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Subscribes the symbols held in Common.list_sub_symbols through the same
        /// background-thread path as SubQuote.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            this.SubQuote(Common.list_sub_symbols);
        }
    }
}
