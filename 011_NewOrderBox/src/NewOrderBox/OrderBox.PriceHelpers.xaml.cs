/*
 * Adds pricing and quote-display helpers to the order box control, all reading shared fields such
 * as m_symbol, symbol_underlying, m_brokerid, m_account, m_priceInterval and symbolData. One
 * helper sends a COVER_QTY query for the underlying of an SSE symbol through
 * MutilControl.TradeAPI. Another derives a default order price from bid, ask and last trade on the
 * tick grid. The rest show or hide depth rows on the UI thread, map a price to a color code, and
 * enable buy or sell buttons for the chosen position effect. Failures are logged through
 * Func.SystemLogger rather than rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Windows.Interop;
using System.Windows.Ink;
using QuasaVan;
using NewOrderBox;

namespace NewOrderBox
{   
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        public void DoCoverQty_Underlying()
        {
            try
            {
                // The flag is reset before any check, so a value from an earlier call does not
                // survive when no query is sent (non-SSE symbol, empty underlying, or missing
                // broker or account).
                enable_cover_qty_underlying = -1;
                if (m_symbol.Contains(".SSE.") && symbol_underlying != ""
                    && !string.IsNullOrEmpty(m_brokerid) && !string.IsNullOrEmpty(m_account))
                {
                    // The account mask joins broker and account with a hyphen, e.g. broker "B1"
                    // and account "123" give "B1-123".
                    string accMask = m_brokerid + "-" + m_account;
                    string param = $"SYMBOL={symbol_underlying}";
                    string query = "COVER_QTY";
                    if (MutilControl.TradeAPI != null)
                    {
                        // The query goes out only when TradeAPI exists; otherwise the call ends
                        // with the flag left at -1.
                        MutilControl.TradeAPI.GeneralQuery(0, query, param, 1, accMask);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { $"[DoCoverQty_Underlying] GeneralQuery queryName={query} param={param} accMask={accMask}" });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { $"{ex.Message}{Environment.NewLine}{ex.StackTrace}" });
            }
        }

        /// <summary>
        /// Returns a display string for a default price near the bid/ask midpoint, or "-" when any
        /// input is null or an exception interrupts the calculation.
        /// </summary>
        string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
        {
            if (TradingPrice == null || Bid == null || Ask == null || Symbol == null)
                return "-";

            string result = "-";
            //// 在成交与最佳买使中间，计算委价预设值
            try
            {
                decimal trade, bid, ask, mid;
                trade = default(decimal);
                bid = default(decimal);
                ask = default(decimal);
                mid = default(decimal);

                // Each price from Util.ConvertToTrade is divided by 1e10 as a double, turned into
                // text and parsed back to decimal; a failed parse leaves that price at zero.
                decimal.TryParse((Util.ConvertToTrade(Symbol, Bid) / (10000000000.0)).ToString(), out bid);
                decimal.TryParse((Util.ConvertToTrade(Symbol, Ask) / (10000000000.0)).ToString(), out ask);
                decimal.TryParse((Util.ConvertToTrade(Symbol, TradingPrice) / (10000000000.0)).ToString(), out trade);

                mid = (bid + ask) / new decimal(2.0);
                // Tick counts are truncated toward zero, so difftick is the number of whole
                // intervals between bid and mid. E.g. interval 0.05, bid 10.00 and ask 10.05 give
                // mid 10.025, midTick 200 and bidTick 200, so difftick is 0. A zero
                // m_priceInterval throws here, and the method returns "-".
                int midTick = (int)(mid / this.m_priceInterval);
                int bidTick = (int)(bid / this.m_priceInterval);

                decimal pwb, pwb_a, mTwb;
                pwb = default(decimal);
                pwb_a = default(decimal);
                mTwb = default(decimal);

                int difftick = midTick - bidTick;
                int count = 0;
                do
                {
                    ++count;
                    // pwb and pwb_a are the prices Util.GetPriceByTick gives for difftick and
                    // difftick + 1 ticks from the bid, so mid is tested against a pair of
                    // neighbouring grid prices.
                    pwb = Util.GetPriceByTick(Symbol, bid, difftick);
                    pwb_a = Util.GetPriceByTick(Symbol, bid, difftick + 1);
                    // When either neighbour lands exactly on mid, mid itself becomes the result.
                    if (pwb == mid)
                    {
                        // The chosen price is multiplied by Defines.PRICE_FACTOR and truncated to
                        // long before Util.ConvertToDisplay formats it for the symbol.
                        long convert_price_long = (long)(mid * Defines.PRICE_FACTOR);
                        result = Util.ConvertToDisplay(Symbol, convert_price_long);
                        break;
                    }
                    else if (pwb_a == mid)
                    {
                        long convert_price_long = (long)(mid * Defines.PRICE_FACTOR);
                        result = Util.ConvertToDisplay(Symbol, convert_price_long);
                        break;
                    }
                    else if (pwb > mid)
                    {
                        // pwb already lies above mid, so the result is whichever of bid and pwb is
                        // nearer the last trade, with ties going to bid.
                        decimal TmB, BwB;
                        TmB = Math.Abs(bid - trade);
                        BwB = Math.Abs(pwb - trade);
                        if (TmB > BwB)
                        {
                            long convert_price_long = (long)(pwb * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else if (TmB < BwB)
                        {
                            long convert_price_long = (long)(bid * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else
                        {
                            long convert_price_long = (long)(bid * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                    }
                    else if (pwb_a < mid)
                    {
                        decimal TmA, AwB;
                        TmA = Math.Abs(ask - trade);
                        AwB = Math.Abs(pwb_a - trade);
                        if (TmA > AwB)
                        {
                            long convert_price_long = (long)(pwb_a * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else if (TmA < AwB)
                        {
                            long convert_price_long = (long)(bid * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else
                        {
                            long convert_price_long = (long)(bid * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                    }
                    else if (pwb < mid && pwb_a > mid)
                    {
                        // Mid lies strictly between the two grid prices, so the one nearer the
                        // last trade wins, with ties going to the lower pwb. Continuing the
                        // example, if the prices come back as 10.00 and 10.05 and the trade is
                        // 10.05, BwT is 0.05 and ATwB is 0, so 10.05 is shown.
                        decimal BwT, ATwB;
                        BwT = Math.Abs(pwb - trade);
                        ATwB = Math.Abs(pwb_a - trade);
                        if (BwT > ATwB)
                        {
                            long convert_price_long = (long)(pwb_a * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else if (BwT < ATwB)
                        {
                            long convert_price_long = (long)(pwb * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                        else
                        {
                            long convert_price_long = (long)(pwb * Defines.PRICE_FACTOR);
                            result = Util.ConvertToDisplay(Symbol, convert_price_long);
                            break;
                        }
                    }
                    else
                        ++difftick;

                } while (pwb <= ask && count < 10);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // result is still "-" here if an exception stopped the calculation before a price was
            // chosen.
            return result;
        }

        void ShowHideBidAsk()
        {
            // BeginInvoke queues the update on the control's dispatcher and returns at once, so
            // callers may be on a non-UI thread. The rows change later, not by the time this
            // method returns.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // Rows 5 to 8 of grid_quote follow levels 1 to 4 of symbolData. A row
                    // collapses to zero height only when both its bid and ask are empty strings,
                    // so a null side keeps the row at Auto height.
                    if (symbolData.Bid1 == "" && symbolData.Ask1 == "")
                    {
                        grid_quote.RowDefinitions[5].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid2 == "" && symbolData.Ask2 == "")
                    {
                        grid_quote.RowDefinitions[6].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid3 == "" && symbolData.Ask3 == "")
                    {
                        grid_quote.RowDefinitions[7].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[7].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid4 == "" && symbolData.Ask4 == "")
                    {
                        grid_quote.RowDefinitions[8].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Auto);
                    }
                }
                catch (Exception ex)
                {
                    // A grid with fewer than nine row definitions throws inside the queued action,
                    // and the error is only logged.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// 取得符合AnyTrader的顏色與波形類型
        /// </summary>
        /// <param name="type">0 一般 1 漲停 跌停</param>
        /// <param name="value">0 LimitUp ; 1 LimitDown not have price</param>
        /// <param name="upper"></param>
        /// <param name="lower"></param>
        /// <returns>color type: * 0 no color * 1 red * 2 green</returns> 
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // long.MinValue marks a missing price and yields 0 before any other test.
            if (value == long.MinValue)
                return 0;

            // A limit that is zero or long.MinValue forces the plain comparison against reference,
            // so codes 3 and 4 can come only from type 1 with both limits set.
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
            {
                type = 0;   //因為漲停待買時，漲跌價不正確，因此若漲跌價有為0時，則以顯示黑色為主                
            }

            // Type 0 returns 0 for a zero value or one equal to reference, 1 above reference and 2
            // below it.
            if (type == 0)
            {
                if (value == 0)
                    return 0;
                else if (value == reference)
                    return 0;
                else if (value > reference)
                    return 1;
                else if (value < reference)
                    return 2;
                else
                    return 0;
            }
            else if (type == 1)
            {
                // The zero and reference checks run first, so a value equal to reference gives 0
                // even when it also touches a limit. After them, a value at or above upper gives 3
                // and one at or below lower gives 4. E.g. reference 100, upper 110, lower 90:
                // value 110 gives 3, 105 gives 1 and 90 gives 4.
                if (value == 0)
                    return 0;
                else if (value == reference)
                    return 0;
                else if (value >= upper)
                    return 3;
                else if (value <= lower)
                    return 4;
                else if (value > reference)
                    return 1;
                else if (value < reference)
                    return 2;
                else
                    return 0;
            }

            // Any type other than 0 or 1 yields 0.
            return 0;
        }

        private void combobox_PositionEffect_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var obj = combobox_PositionEffect.SelectedItem as System.Windows.Controls.ComboBoxItem;
                // With no selected item or no Tag, both buttons keep their current state.
                if (obj != null && obj.Tag != null)
                {
                    // Tag "10" leaves only sell enabled, "11" leaves only buy enabled, and any
                    // other tag enables both.
                    if (obj.Tag.ToString() == "10")
                    {
                        btn_buy.IsEnabled = false;
                        btn_sell.IsEnabled = true;
                    }
                    else if (obj.Tag.ToString() == "11")
                    {
                        btn_buy.IsEnabled = true;
                        btn_sell.IsEnabled = false;
                    }
                    else
                    {
                        btn_buy.IsEnabled = true;
                        btn_sell.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
