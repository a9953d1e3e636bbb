using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using QuasaVan;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace OptionTrader
{
    public partial class TQuote : UserControl
    {
        #region 報價連線
        /// <summary>Creates the board's quote API, attaches its handlers and connects it (the thread TQuote_Loaded starts).</summary>
        void ConnectQuoteAPI()
        {
            try
            {
                TCQuoteAPIEx api = new TCQuoteAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnSetTopic += QuoteAPI_OnSetTopic;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI = api;
                api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Puts the options' quotes (type 1) and greeks (type 6, not the page's own greeks type) into their rows;
        /// after each, the leverage and premium rate are worked out again. The first quote of a new chain also
        /// sets the ATM.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1 && SymbolType == 3)
                {
                    QuoteDataOption quote = (QuoteDataOption)QuoteData;
                    OptionData od;
                    if (!Common.dict_symbol_optionDatas.TryGetValue(quote.Symbol, out od))
                        return;
                    od.Bid = Display(quote.Symbol, quote.Bid);
                    od.Ask = Display(quote.Symbol, quote.Ask);
                    od.TradingPrice = Display(quote.Symbol, quote.TradingPrice);
                    od.ReferencePrice = Display(quote.Symbol, quote.ReferencePrice);
                    od.Change = quote.Change == long.MinValue ? "-" : quote.Change < 0 ? "▼" + Util.ConvertToDisplay(quote.Symbol, Math.Abs(quote.Change))
                        : quote.Change > 0 ? "▲" + Util.ConvertToDisplay(quote.Symbol, quote.Change) : "";
                    od.BidVolume = quote.BidVolume;
                    od.AskVolume = quote.AskVolume;
                    od.Volume = quote.TradeVolume;
                    od.OpenInterest = quote.OpenInterest;
                    decimal pointValue;
                    if (decimal.TryParse(Util.GetInstrumentInfo(quote.Symbol).PointValue, out pointValue) && pointValue > 0)
                        Common.point_value = pointValue;

                    if (Common.BarValueShowHide == "1")
                        ChangeBarValue();
                    if (first_time_quote_coming)
                    {
                        first_time_quote_coming = false;
                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(SetATM));
                    }
                }
                else if (DataType == 6)
                {
                    OptionGreeks greeks = (OptionGreeks)QuoteData;
                    OptionData od;
                    if (greeks.GreeksType != null && greeks.GreeksType == Common.TCoreGreeksType)
                        return;
                    if (!Common.dict_symbol_optionDatas.TryGetValue(greeks.Symbol, out od))
                        return;
                    od.IV = Value(greeks.ImpVol, Common.frac_IV);
                    od.PreIV = Value(greeks.PreImpVol, Common.frac_IV);
                    od.BIV = Value(greeks.BIV, Common.frac_IV);
                    od.SIV = Value(greeks.SIV, Common.frac_IV);
                    od.HV20 = Value(greeks.HV_W4, Common.frac_IV);
                    // The core gives the delta in percent.
                    od.Delta = greeks.Delta == long.MinValue ? "-" : Value(greeks.Delta / 100, Common.frac_Delta);
                    od.Gamma = Value(greeks.Gamma, Common.frac_Gamma);
                    od.Theta = Value(greeks.Theta, Common.frac_Theta);
                    od.Vega = Value(greeks.Vega, Common.frac_Vega);
                }
                else
                {
                    return;
                }
                if (!Common.IsM2)
                    UpdateLeverageAndPremiumRate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static string Display(string symbol, long price)
        {
            return price == long.MinValue ? "" : Util.ConvertToDisplay(symbol, price);
        }

        /// <summary>A value scaled by 10^10 as text with the digits given; "-" for none.</summary>
        private static string Value(long value, int digits)
        {
            return value == long.MinValue ? "-" : string.Format("{0:F" + digits + "}", Math.Round((decimal)value / 10000000000, digits, MidpointRounding.AwayFromZero));
        }
        #endregion

        #region 下單, 勾選
        /// <summary>Adds the option (action "Add") to the strategy legs, or takes it out ("Delete"), on side "1" buy or "2" sell.</summary>
        public void AddDeleteOrder(OptionData od, string side, string action)
        {
            try
            {
                List<object> data = new List<object> { od, side };
                Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, data, action == "Add" ? "OptionTrader_AddOrderToStrategyOrder" : "OptionTrader_DeleteOrder");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A buy or sell box of the board (Tag: side "1"/"2", call "C" or put "P") ticked adds its option to the
        /// strategy legs on that side, unticked takes it out; the opposite boxes then lock or free.
        /// </summary>
        void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                PriceData pd = checkBox.DataContext as PriceData;
                string[] tag = checkBox.Tag.ToString().Split(',');
                OptionData od;
                if (pd != null && (tag[1] == "C" ? Common.dict_optionDatas_call : Common.dict_optionDatas_put).TryGetValue(pd.Price, out od))
                    AddDeleteOrder(od, tag[0], checkBox.IsChecked == true ? "Add" : "Delete");
                LockBuySell();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// While legs are picked freely, an option may not be bought and sold at once: the box opposite a
        /// checked one is locked. Under the scenario picker the boxes stay as the scenario set them.
        /// </summary>
        void LockBuySell()
        {
            if (Common.scenarioType == (int)Define.ScenarioType.LEFT_SIDE)
                return;
            foreach (PriceData pd in Common.priceDatas.ToList())
            {
                pd.EnableBuyCall = !pd.CheckSellCall;
                pd.EnableSellCall = !pd.CheckBuyCall;
                pd.EnableBuyPut = !pd.CheckSellPut;
                pd.EnableSellPut = !pd.CheckBuyPut;
            }
        }

        /// <summary>Under the scenario picker, a two-leg strategy goes out as one spread order where spread orders may be placed.</summary>
        void SetOrderType()
        {
            Common.newOrderType = Common.enable_spread_order && Common.array_spread.Contains(Common.scenarioSelect) ? 1 : 0;
        }
        #endregion

        #region 欄位
        /// <summary>
        /// Shows the call and put grids' horizontal scroll bars when either grid is wider than its viewer, and
        /// hides both otherwise, so that the two sides keep the same height (after the layout is done).
        /// </summary>
        void SetScrollBarVisibility()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
            {
                try
                {
                    bool wide = scrollViewer_Call.ExtentWidth > scrollViewer_Call.ViewportWidth || scrollViewer_Put.ExtentWidth > scrollViewer_Put.ViewportWidth;
                    scrollViewer_Call.HorizontalScrollBarVisibility = wide ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
                    scrollViewer_Put.HorizontalScrollBarVisibility = wide ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion

        #region 槓桿, 溢價, 損平
        /// <summary>
        /// The price an option row is worked out with: its last price, else the middle of its bid and ask; 0
        /// for none.
        /// </summary>
        private static decimal RowPrice(OptionData od)
        {
            decimal last, bid, ask;
            if (decimal.TryParse(od.TradingPrice, out last) && last > 0)
                return last;
            if (decimal.TryParse(od.Bid, out bid) && decimal.TryParse(od.Ask, out ask) && bid > 0 && ask > 0)
                return (bid + ask) / 2;
            return 0;
        }

        /// <summary>
        /// For each option with a price P and the underlying's price S: the leverage S x |delta| / P (S / P
        /// without a delta), and the premium rate, the move of the underlying to the break-even price at
        /// expiry ((K + P - S) / S for a call, (S - K + P) / S for a put).
        /// </summary>
        void UpdateLeverageAndPremiumRate()
        {
            decimal s = Common.target_price_underlying;
            foreach (OptionData od in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
            {
                decimal p = RowPrice(od), delta;
                if (p <= 0 || s <= 0)
                {
                    od.Leverage = "";
                    od.PremiumRate = "";
                    continue;
                }
                decimal gearing = s / p * (decimal.TryParse(od.Delta, out delta) ? Math.Abs(delta) : 1);
                decimal premium = (od.CallPut == "C" ? od.StrikePrice + p - s : s - od.StrikePrice + p) / s;
                od.Leverage = gearing.ToString("0.00");
                od.PremiumRate = premium.ToString("0.00%");
            }
        }

        /// <summary>
        /// For each option, the chance that it ends past its break-even price (K + P for a call, K - P for a
        /// put) at expiry, with the underlying lognormal at the 26-week historical volatility (PLCommon.hv_w26)
        /// over the options' days left.
        /// </summary>
        void UpdateBreakEvenRate()
        {
            double s = (double)Common.target_price_underlying, sigma = PLCommon.hv_w26 / 100, t = Common.CalcTime(Common.left_day_option);
            NormalDist normal = new NormalDist(0, 1);
            foreach (OptionData od in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
            {
                double p = (double)RowPrice(od);
                double breakEven = od.CallPut == "C" ? (double)od.StrikePrice + p : (double)od.StrikePrice - p;
                if (p <= 0 || s <= 0 || sigma <= 0 || t <= 0)
                {
                    od.BreakEvenRate = "";
                    continue;
                }
                double chance = breakEven <= 0 ? 1
                    : normal.CDF((Math.Log(s / breakEven) - sigma * sigma * t / 2) / (sigma * Math.Sqrt(t)));
                od.BreakEvenRate = (od.CallPut == "C" ? chance : 1 - chance).ToString("0.0%");
            }
        }
        #endregion

        #region 部位
        /// <summary>
        /// Timer callback for the positions (as UpdateWorkBuySellQty): each option row gets the net quantity
        /// (long +, short -) the selected account and its group's members hold.
        /// </summary>
        private void UpdatePositionValue(object state)
        {
            try
            {
                if (queue_UpdatePositionValue.Count > 0)
                    queue_UpdatePositionValue.Clear();
                else
                    return;
                if (timer_UpdatePositionValue != null)
                {
                    timer_UpdatePositionValue.Dispose();
                    timer_UpdatePositionValue = null;
                }
                Dictionary<string, int> positions = new Dictionary<string, int>();
                if (Common.m_trade_account != null)
                {
                    string key = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                    List<string> accounts = new List<string> { key };
                    List<string> members;
                    if (AccountSelector.accountGroupDetail.TryGetValue(key, out members))
                        accounts.AddRange(members.Where(m => !accounts.Contains(m)));
                    foreach (string account in accounts)
                    {
                        Dictionary<string, ADIPosition> held;
                        if (!AccountSelector.dict_account_position.TryGetValue(account, out held))
                            continue;
                        foreach (ADIPosition position in held.Values)
                        {
                            int quantity;
                            positions.TryGetValue(position.Symbol, out quantity);
                            positions[position.Symbol] = quantity + (position.Side == 2 ? -position.Quantity : position.Quantity);
                        }
                    }
                }
                foreach (OptionData od in Common.optionDatasCall.Concat(Common.optionDatasPut).ToList())
                {
                    int quantity;
                    od.Position = positions.TryGetValue(od.Symbol, out quantity) ? quantity : 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
