using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using Define = QuasaVan.Define;
using QuasaVan;

namespace FastOrderBox
{
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// Returns whether price p_long gets a row under compressLevel. Level 0 keeps every price.
        /// Level 1 drops prices inside the ask or bid range that carry no positive volume. Level 2
        /// drops prices strictly between BidPrice[0] and AskPrice[0] unless they equal
        /// tradingPrice. Level 3 keeps a price only if both tests pass. Any other compressLevel
        /// returns false.
        /// </summary>
        private bool CheckCompressLevel(long p_long)
        {
            bool bOK = false;
            try
            {
                // Becomes false only when AskPrice and BidPrice are both non-empty and both their
                // index-1 entries are 0 or long.MinValue. An empty AskPrice array leaves it true.
                bool bHaveAskBid = true;//是否 AskPrice,BidPrice[1]有資料
                #region 價位壓縮

                #region 是否有AskPrice,BidPrice資料
                if (AskPrice.Length != 0)
                {
                    if (AskPrice[1] == 0 || AskPrice[1] == long.MinValue)
                    {
                        if (BidPrice.Length != 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] == long.MinValue)
                            {
                                bHaveAskBid = false;
                            }
                        }
                    }
                }
                #endregion

                #region 判斷壓縮等級
                // No compression: the price is always shown.
                if (compressLevel == 0) //不壓縮
                {
                    bOK = true;
                }
                else if (compressLevel == 1) //委託壓縮
                {
                    // The range test runs only when all four bounds are positive.
                    // GetBidAskMaxMinPrice writes 0 for an empty volume dictionary, and in that
                    // case nothing is hidden.
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        // A price outside both the ask range and the bid range is kept. Only the
                        // empty gaps between quoted levels are removed. Example: asks quoted from
                        // 101 to 105 and bids from 95 to 99. Price 103 is inside the ask range and
                        // is dropped unless it has positive volume, while 110 is outside both
                        // ranges and is kept.
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            // While index-1 data exists, the price must also appear in the
                            // AskPrice or BidPrice array, not only as a volume key.
                            if (bHaveAskBid)
                            {
                                if ((AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    bOK = true;
                                }
                            }
                            else
                            {
                                // Without index-1 data, a positive entry in either volume
                                // dictionary is enough.
                                if ((AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    bOK = true;
                                }
                            }
                        }
                        else
                        {
                            bOK = true;
                        }
                    }
                    else
                    {
                        bOK = true;
                    }
                }
                else if (compressLevel == 2) //成交價壓縮
                {
                    // Applied only when both ask and bid volumes exist; otherwise every price is
                    // kept.
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        // Example: BidPrice[0] 98, AskPrice[0] 102, trade 100. Prices 98, 100 and
                        // 102 and everything outside 98..102 are shown, while 99 and 101 are
                        // hidden.
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            bOK = true;
                        }
                    }
                    else
                    {
                        bOK = true;
                    }
                }
                else if (compressLevel == 3) //委託與成交價壓縮
                {
                    // isOK1 repeats the level 1 volume test exactly, and isOK2 the level 2
                    // trade-price test.
                    bool isOK1 = false;
                    if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)
                    {
                        if ((ask_p_max >= p_long && ask_p_min <= p_long) || (bid_p_max >= p_long && bid_p_min <= p_long))
                        {
                            if (bHaveAskBid)
                            {
                                if ((AskPrice.Contains(p_long) && AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPrice.Contains(p_long) && BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    isOK1 = true;
                                }
                            }
                            else
                            {
                                if ((AskPriceVolume.ContainsKey(p_long) && AskPriceVolume[p_long] > 0) || (BidPriceVolume.ContainsKey(p_long) && BidPriceVolume[p_long] > 0))
                                {
                                    isOK1 = true;
                                }
                            }
                        }
                        else
                        {
                            isOK1 = true;
                        }
                    }
                    else
                    {
                        isOK1 = true;
                    }

                    bool isOK2 = false;
                    if (ask_p_min > 0 && bid_p_max > 0)
                    {
                        if (p_long >= AskPrice[0] || p_long <= BidPrice[0] || p_long == tradingPrice)
                        {
                            isOK2 = true;
                        }
                    }
                    else
                    {
                        isOK2 = true;
                    }

                    // Level 3 keeps a price only when both the volume test and the trade-price
                    // test keep it.
                    bOK = isOK1 && isOK2;
                }
                #endregion

                #endregion

            }
            catch (Exception e)
            {
                // After a logged exception the method returns whatever bOK held at the throw,
                // which is false unless a branch had already set it.
                Func.SystemLogger(LogStatus.RUN, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            return bOK;
        }

        /// <summary>
        /// When the last trade has reached the top or bottom edge of the window, rewrites three
        /// rows there so the trade price shows with one tick on each side. It also moves the
        /// QuoteColor.StopPrice marker beside those rows. Along the way it recomputes bPriceUp,
        /// bPriceDown, bOnOrder and bUnderOrder.
        /// </summary>
        private void UpdateListTradePrice()
        {
            try
            {
                // Without a centre or a trade price nothing is placed, and the four flags keep
                // their values from the previous call.
                if (nCenterPrice == long.MinValue || tradingPrice == long.MinValue) return;
                this.bOnOrder = false;
                this.bUnderOrder = false;
                long upperPrice = long.MinValue;
                long lowerPrice = long.MinValue;
                long tradingPricelong = long.MinValue;
                long upper = long.MinValue;
                long lower = long.MinValue;
                long tickBelowTrade = long.MinValue;
                long tickAboveTrade = long.MinValue;
                String strPrice = "";
                // Row count captured before any edits; offsets such as all - 2 count back from the
                // last row.
                int all = Listdata.Count();

                upper = Util.ConvertToTrade(this.strSymbol, this.strUpperLimitPrice);
                lower = Util.ConvertToTrade(this.strSymbol, this.strLowerLimitPrice);
                int nTemp = 0;
                // nTemp becomes half the grid rounded up, then minus one. Example: 20 rows give 10
                // then 9; 21 rows give 11 then 10.
                if (nGridDataCount % 2 == 0)
                {
                    nTemp = nGridDataCount / 2;
                }
                else
                {
                    nTemp = (nGridDataCount + 1) / 2;
                }

                nTemp--;
                // Edge prices measured in ticks from the centre. With 20 rows and nTemp 9,
                // lowerPrice is 20 - 9 - 2 = 9 ticks below nCenterPrice and upperPrice is 9 ticks
                // above.
                lowerPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, this.nGridDataCount - nTemp - 1 - 1);
                upperPrice = GetUpPrice(strSymbol, nCenterPrice, nTemp - 1 + 1);

                bool bIsTradingPriceMiddle = false;
                bool bIsTradingPriceBottom = false;
                if (tradingPrice != long.MinValue)
                {
                    Util.ConvertToDisplay2(strSymbol, tradingPrice, true, 0);
                    tradingPricelong = tradingPrice;
                    // bIsTradingPriceBottom is set when the trade is at or above the price in row
                    // 1. Row 0 holds the highest price, so this is the top end of the list.
                    if ((Listdata[1].PriceLong <= tradingPricelong) && Listdata[1].PriceLong != long.MinValue)
                    {
                        bIsTradingPriceBottom = true;
                    }
                    // bIsTradingPriceMiddle is set when the trade is at or below the row three
                    // places from the end of the grid, which is the low end of the list.
                    if (Listdata[nGridDataCount - 3].PriceLong >= tradingPricelong)
                    {
                        bIsTradingPriceMiddle = true;
                    }
                }

                // Receives a map from price text to quantity for one account and symbol. It is
                // found under the key "account,symbol".
                Dictionary<string, int> mapAccPriceQty = null;//mapSellQty mapBuyQty

                // One tick on each side of the trade. Stop prices beyond these ticks are the ones
                // that move the edges.
                tickBelowTrade = GetDownPrice(this.strSymbol, this.tradingPrice, 1);
                tickAboveTrade = GetUpPrice(this.strSymbol, this.tradingPrice, 1);
                // bPriceDown means the trade has reached lowerPrice; bPriceUp below means it has
                // reached upperPrice.
                if (tradingPricelong <= lowerPrice)
                {
                    bPriceDown = true;
                }
                else
                {
                    bPriceDown = false;
                }

                if (tradingPricelong >= upperPrice)
                {
                    bPriceUp = true;
                }
                else
                {
                    bPriceUp = false;
                }
                #region 檢查當前停損點
                // Buy quantities for the selected account are scanned first. A stop price beyond
                // the trade on a side where the trade sits at the edge sets bOnOrder or
                // bUnderOrder. For the upper side it also pulls upperPrice in from nTemp to nTemp
                // - 2 ticks above the centre. Those flags later shift the trade rows one row
                // inward.
                if (mapBuyQty != null && SelectedAccount != null)
                {
                    if (mapBuyQty.TryGetValue(SelectedAccount.Account + "," + this.strSymbol, out mapAccPriceQty))
                    {
                        // Keys are copied with ToList, so the loop reads a snapshot of the map's
                        // keys.
                        foreach (string price in mapAccPriceQty.Keys.ToList())
                        {
                            long nPrice_Triggerlong = Util.ConvertToTrade(this.strSymbol, price);

                            if (nPrice_Triggerlong > tickAboveTrade && bPriceUp == true)//停損點在上
                            {
                                upperPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, nTemp - 2);
                                bOnOrder = true;
                            }

                            if (nPrice_Triggerlong < tickBelowTrade && bPriceDown == true)//停損點在下
                            {
                                lowerPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, nGridDataCount - nTemp - 2);
                                bUnderOrder = true;
                            }
                        }
                    }
                    // Sell quantities are scanned only while at least one of the two flags is
                    // still unset.
                    if (!bUnderOrder || !bOnOrder)
                    {
                        if (mapSellQty.TryGetValue(SelectedAccount.Account + "," + this.strSymbol, out mapAccPriceQty))
                        {
                            foreach (string price in mapAccPriceQty.Keys.ToList())
                            {
                                long nPrice_Triggerlong = Util.ConvertToTrade(this.strSymbol, price);
                                if (nPrice_Triggerlong > tickAboveTrade && bPriceUp == true)//停損點在上
                                {
                                    upperPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, nTemp - 2);
                                    bOnOrder = true;
                                }
                                if (nPrice_Triggerlong < tickBelowTrade && bPriceDown == true)//停損點在下
                                {
                                    lowerPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, nGridDataCount - nTemp - 2);
                                    bUnderOrder = true;
                                }
                            }
                        }
                    }
                }
                #endregion
                // Nothing below runs on an empty list.
                if (Listdata.Count == 0) return;

                #region 檢查是否需要清除上次紅色停損點
                // Clears markers a previous call may have placed before new ones are set: Color_Up
                // on rows all - 4 and all - 5, and Color_Down on rows 2 and 3.
                if (Listdata.Count - 4 >= 0)
                {
                    Listdata[Listdata.Count - 4].Color_Up = (int)Define.QuoteColor.None;
                }
                if (Listdata.Count - 5 >= 0)
                {
                    Listdata[Listdata.Count - 5].Color_Up = (int)Define.QuoteColor.None;
                }
                if (Listdata.Count > 0)
                {
                    Listdata[2].Color_Down = (int)Define.QuoteColor.None;
                    Listdata[3].Color_Down = (int)Define.QuoteColor.None;//修正停損在下時，最下面一格沒有被清除顏色的問題
                }
                #endregion

                #region 更新成交價
                // Trade at the low end: rows all - 4 to all - 2 get one tick above the trade, the
                // trade, and one tick below. The three rows move up by one when bUnderOrder
                // reserved the bottom row. Example: 20 rows, trade 100 above the lower limit, no
                // stop below: row 18 = 99, row 17 = 100, row 16 = 101.
                if (bIsTradingPriceMiddle)
                {
                    int temp1 = 0;
                    if (bUnderOrder) { temp1 = 1; }

                    // A tick below the trade is shown only while the trade is above the lower
                    // limit. At or below the limit, the trade goes on row all - 2 with the next
                    // two ticks above it.
                    if (tradingPricelong > lower)
                    {
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetDownPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[all - 2 - temp1].Price = strPrice;
                        Listdata[all - 2 - temp1].PriceLong = this.GetDownPrice(this.strSymbol, this.tradingPrice, 1);
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.tradingPrice, true, 0);
                        Listdata[all - 3 - temp1].Price = strPrice;
                        Listdata[all - 3 - temp1].PriceLong = this.tradingPrice;
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetUpPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[all - 4 - temp1].Price = strPrice;
                        Listdata[all - 4 - temp1].PriceLong = this.GetUpPrice(this.strSymbol, this.tradingPrice, 1);
                    }
                    else
                    {
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.tradingPrice, true, 0);
                        Listdata[all - 2].Price = strPrice;
                        Listdata[all - 2].PriceLong = this.tradingPrice;
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetUpPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[all - 3].Price = strPrice;
                        Listdata[all - 3].PriceLong = this.GetUpPrice(this.strSymbol, this.tradingPrice, 1);
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetUpPrice(this.strSymbol, this.tradingPrice, 2), true, 0);
                        Listdata[all - 4].Price = strPrice;
                        Listdata[all - 4].PriceLong = this.GetUpPrice(this.strSymbol, this.tradingPrice, 2);
                    }

                    // The top row of the three gets the StopPrice colour while lowerPrice is still
                    // above the lower limit; otherwise it is cleared.
                    if (lowerPrice > lower)
                    {
                        Listdata[all - 4 - temp1].Color_Up = (int)Define.QuoteColor.StopPrice;
                    }
                    else
                    {
                        Listdata[all - 4 - temp1].Color_Up = (int)Define.QuoteColor.None;
                    }
                    // bPriceDown is forced true whenever rows were placed at the low end,
                    // replacing the earlier comparison.
                    bPriceDown = true;
                }
                else
                {
                    // Trade not at the low end: clear the row that would hold the marker, using
                    // the same bUnderOrder offset.
                    if (bUnderOrder)
                    {
                        Listdata[all - 5].Color_Up = (int)Define.QuoteColor.None;
                    }
                    else
                    {
                        Listdata[all - 4].Color_Up = (int)Define.QuoteColor.None;
                    }
                    bPriceDown = false;
                }
                // Mirror case for the top of the list: rows temp1 to 2 + temp1 get one tick above,
                // the trade, and one tick below. They shift down one row when bOnOrder reserved
                // the top row.
                if (bIsTradingPriceBottom)
                {
                    int temp1 = 0;
                    if (bOnOrder) { temp1 = 1; }
                    // At or above the upper limit there is no higher tick, so the trade goes on
                    // row 0 with the next two ticks below it.
                    if (tradingPricelong < upper)
                    {
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetUpPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[temp1].Price = strPrice;
                        Listdata[temp1].PriceLong = this.GetUpPrice(this.strSymbol, this.tradingPrice, 1);
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.tradingPrice, true, 0);
                        Listdata[1 + temp1].Price = strPrice;
                        Listdata[1 + temp1].PriceLong = this.tradingPrice;
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetDownPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[2 + temp1].Price = strPrice;
                        Listdata[2 + temp1].PriceLong = this.GetDownPrice(this.strSymbol, this.tradingPrice, 1);
                    }
                    else
                    {
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.tradingPrice, true, 0);
                        Listdata[0].Price = strPrice;
                        Listdata[0].PriceLong = this.tradingPrice;
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetDownPrice(this.strSymbol, this.tradingPrice, 1), true, 0);
                        Listdata[1].Price = strPrice;
                        Listdata[1].PriceLong = this.GetDownPrice(this.strSymbol, this.tradingPrice, 1);
                        strPrice = Util.ConvertToDisplay2(this.strSymbol, this.GetDownPrice(this.strSymbol, this.tradingPrice, 2), true, 0);
                        Listdata[2].Price = strPrice;
                        Listdata[2].PriceLong = this.GetDownPrice(this.strSymbol, this.tradingPrice, 2);
                    }

                    // The lowest of the three rows gets the Color_Down marker while upperPrice is
                    // below the upper limit.
                    if (upperPrice < upper)
                    {
                        Listdata[2 + temp1].Color_Down = (int)Define.QuoteColor.StopPrice;
                    }
                    else
                    {
                        Listdata[2 + temp1].Color_Down = (int)Define.QuoteColor.None;
                    }
                    // bPriceUp is forced true once rows were placed at the top end.
                    bPriceUp = true;
                }
                else
                {
                    // Trade not at the top: clear the row that would hold the marker, using the
                    // bOnOrder offset.
                    if (bOnOrder)
                    {
                        Listdata[3].Color_Down = (int)Define.QuoteColor.None;
                    }
                    else
                    {
                        Listdata[2].Color_Down = (int)Define.QuoteColor.None;
                    }
                    bPriceUp = false;
                }
                #endregion
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.RUN, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }
        /// <summary>
        /// Marks the centre-line row with CenterLineCurrentPrice. That is the row whose price
        /// equals last_centerLinePrice, or, when that price falls between two rows, the row just
        /// above the gap. All other visited rows are cleared. The loop stops before the last two
        /// rows, so their colour is left as it is.
        /// </summary>
        private void ShowCenterLine(bool useNewPrice)
        {
            try
            {
                // A value of 0 means not yet set, so the first call copies centerLinePrice. Later
                // calls keep the stored value.
                if (last_centerLinePrice == 0) last_centerLinePrice = centerLinePrice;
                for (int i = 0; i < Listdata.Count - 2; i++)
                {
                    QuoteData CurrentQuoteData = Listdata[i];
                    QuoteData NextQuoteData = Listdata[i + 1];

                    // Rows with no price, or an unset centre-line price, lose the highlight.
                    if (CurrentQuoteData.PriceLong == long.MinValue || last_centerLinePrice == long.MinValue)
                    {
                        CurrentQuoteData.Color_CenterLine = (int)Define.QuoteColor.None;//取消螢藍色中間區塊
                        continue;
                    }
                    long CurrentPriceLong = CurrentQuoteData.PriceLong;
                    long NextPriceLong = NextQuoteData.PriceLong;
                    if (CurrentPriceLong == last_centerLinePrice)
                    {
                        CurrentQuoteData.Color_CenterLine = (int)Define.QuoteColor.CenterLineCurrentPrice;
                        continue;
                    }
                    // Example: rows at 101 then 99 with centre 100. The 101 row is highlighted
                    // because 101 > 100 > 99.
                    if (CurrentPriceLong > last_centerLinePrice && NextPriceLong < last_centerLinePrice)
                    {
                        CurrentQuoteData.Color_CenterLine = (int)Define.QuoteColor.CenterLineCurrentPrice;
                    }
                    else
                    {
                        CurrentQuoteData.Color_CenterLine = (int)Define.QuoteColor.None;//取消螢藍色中間區塊
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.RUN, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// The wheel moves the centre price instead of scrolling the DataGrid. Any open
        /// changeOrderWin is closed first. e.Handled stops the grid's own scrolling. ResetDatagrid
        /// returns false only from the same guards checked here.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                #region 檢查不符條件
                if (strSymbol == "") return;
                if (QuoteAPI == null) return;
                if (nCenterPrice == long.MinValue)
                {
                    return;
                }
                #endregion
                if (changeOrderWin != null)
                {
                    changeOrderWin.Close();
                }
                if (ResetDatagrid(e.Delta))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.RUN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Moves nCenterPrice by WheelScrollLine ticks, down for a negative nCount and up for a
        /// positive one. It keeps stepping past prices that compressLevel hides, clamps to the
        /// price limit, and rebuilds the grid; nCount 0 rebuilds at the current centre. Returns
        /// false only when symbol, QuoteAPI or centre price is missing. Every other path, including
        /// a logged exception, returns true.
        /// </summary>
        private bool ResetDatagrid(int nCount = 0)
        {
            try
            {
                #region 檢查不符條件
                if (strSymbol == "") return false;
                if (QuoteAPI == null) return false;
                if (nCenterPrice == long.MinValue)
                {
                    return false;
                }
                #endregion

                // Both values are overwritten in either branch below before they are read.
                decimal lowerLimit = -1;
                decimal upperLimit = 100000;
                int nTemp = 0;

                // get upper, lower
                long lowers = 0;
                // uppers and lowers hold the limits on the long price scale. long.MinValue stands
                // for an absent limit and later skips the clamp.
                long uppers = 0;
                if (this.strUpperLimitPrice.IndexOf("/") >= 0 || this.strLowerLimitPrice.IndexOf("/") >= 0) // upper, lower limit price with denominator "/"
                {
                    uppers = Util.ConvertToTrade(this.strSymbol, this.strUpperLimitPrice);
                    lowers = Util.ConvertToTrade(this.strSymbol, this.strLowerLimitPrice);
                    // When either limit carries a "/" fraction, both limits go through
                    // ConvertToTrade. The wheel branches below compare the centre with these: scrolling
                    // down requires it to be above lowerLimit, and scrolling up below upperLimit.
                    upperLimit = (decimal)uppers / (decimal)10000000000;
                    lowerLimit = (decimal)lowers / (decimal)10000000000;
                }
                else
                {
                    // A limit text that does not parse becomes long.MinValue, the no-limit marker.
                    if (!Decimal.TryParse(this.strUpperLimitPrice, out upperLimit))
                        upperLimit = long.MinValue;
                    if (!Decimal.TryParse(this.strLowerLimitPrice, out lowerLimit))
                        lowerLimit = long.MinValue;
                    // Example: "105.5" parses to 105.5 and becomes 1,055,000,000,000.
                    uppers = upperLimit == long.MinValue ? long.MinValue : (long)(upperLimit * 10000000000);
                    lowers = lowerLimit == long.MinValue ? long.MinValue : (long)(lowerLimit * 10000000000);
                }

                if (nGridDataCount % 2 == 0)
                {
                    nTemp = nGridDataCount / 2;
                }
                else
                {
                    nTemp = (nGridDataCount + 1) / 2;
                }

                nTemp--;

                // Must run before the walks below, which read ask_p_max, ask_p_min, bid_p_max and
                // bid_p_min.
                GetBidAskMaxMinPrice();

                // Centre converted to the decimal scale so it can be compared with upperLimit and
                // lowerLimit.
                decimal currentCenterPrice = (decimal)nCenterPrice / (decimal)10000000000;
                // 使用滑鼠中鍵滾輪
                if (nCount < 0)
                {
                    // Moves down only while the centre is above the lower limit or there is none.
                    // At the limit the centre stays, yet the refresh calls after the branch still
                    // run and true is returned, so the wheel event is consumed.
                    if (currentCenterPrice > lowerLimit || lowerLimit == long.MinValue)
                    {
                        nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                        // Here bHaveAskBid is false when AskPrice[1] and BidPrice[1] are both 0 or
                        // negative, which includes long.MinValue.
                        bool bHaveAskBid = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bHaveAskBid = false;
                            }
                        }
                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)//委託壓縮
                            {
                                // Keeps stepping down while the centre sits inside the ask or bid
                                // range on a price without positive volume. It stops on a quoted
                                // level, on leaving both ranges, or when GetDownPrice returns
                                // long.MinValue. Example: WheelScrollLine 1, asks quoted at 101
                                // and 105. The centre goes 105 to 104, then past 103 and 102, and
                                // stops at 101.
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)) break;
                                    if (bHaveAskBid)
                                    {
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                    else
                                    {
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }

                                }
                            }
                        }
                        else if (compressLevel == 2)
                        {
                            #region 成交價壓縮
                            // Steps down past prices strictly between BidPrice[0] and AskPrice[0].
                            // It stops at AskPrice[0] or above, at BidPrice[0] or below, or on the
                            // trade price.
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                        break;
                                    nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                }
                            }
                            #endregion
                        }
                        else if (compressLevel == 3)
                        {
                            #region 委託成交價壓縮
                            // Level 3 runs the order walk first, then the trade-price walk from
                            // wherever the first stopped.
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)//委託壓縮
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice)) break;
                                    if (bHaveAskBid)
                                    {
                                        if ((AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) || (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                    else
                                    {
                                        if ((AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) || (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }

                                }
                            }
                            #region 成交價壓縮
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                        break;
                                    nCenterPrice = GetDownPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                }
                            }
                            #endregion
                            #endregion
                        }
                        // Clamps only when a lower limit exists; the long.MinValue marker is
                        // negative and skips this.
                        if (lowers >= 0 && nCenterPrice < lowers)
                        {
                            nCenterPrice = lowers;
                        }
                        // Rows are rebuilt around the new centre.
                        UpdateListPriceUnit(nCenterPrice, this.strSymbol);
                    }
                }
                // 往上
                else if (nCount > 0)
                {
                    // Mirror of the downward move: allowed only while the centre is below the
                    // upper limit or there is none.
                    if (currentCenterPrice < upperLimit || upperLimit == long.MinValue)
                    {
                        nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                        bool bHaveAskBid = true;
                        if (AskPrice[1] == 0 || AskPrice[1] < 0)
                        {
                            if (BidPrice[1] == 0 || BidPrice[1] < 0)
                            {
                                bHaveAskBid = false;
                            }
                        }
                        if (compressLevel == 1)
                        {
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)//委託壓縮
                            {
                                int nDeep = 0;
                                // Upward order walk: one combined test breaks when the centre is
                                // outside both ranges or on a level with positive volume;
                                // otherwise it steps up WheelScrollLine ticks.
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nDeep > 100) break;
                                    if (bHaveAskBid)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice) ||
                                            (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) ||
                                            (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice) ||
                                            (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) ||
                                            (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                }
                            }
                        }
                        else if (compressLevel == 2)//成交價壓縮
                        {
                            // Steps up until the centre is at or above AskPrice[0], at or below
                            // BidPrice[0], or on the trade price.
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int nDeep = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nDeep > 100 || nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                        break;
                                    nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                }
                            }
                        }
                        else if (compressLevel == 3)
                        {
                            #region 委託成交價壓縮
                            // Level 3 upward: the order walk first, then the trade-price walk from
                            // its result.
                            if (ask_p_max > 0 && ask_p_min > 0 && bid_p_max > 0 && bid_p_min > 0)//委託壓縮
                            {
                                int nDeep = 0;
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nDeep > 100) break;
                                    if (bHaveAskBid)
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice) ||
                                            (AskPrice.Contains(nCenterPrice) && AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) ||
                                            (BidPrice.Contains(nCenterPrice) && BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                    else
                                    {
                                        if ((ask_p_max < nCenterPrice || ask_p_min > nCenterPrice) && (bid_p_max < nCenterPrice || bid_p_min > nCenterPrice) ||
                                            (AskPriceVolume.ContainsKey(nCenterPrice) && AskPriceVolume[nCenterPrice] > 0) ||
                                            (BidPriceVolume.ContainsKey(nCenterPrice) && BidPriceVolume[nCenterPrice] > 0)) break;
                                        nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                    }
                                }
                            }
                            //成交價壓縮
                            if (ask_p_min > 0 && bid_p_max > 0)
                            {
                                int nDeep = 0;
                                // The trade-price walk continues upward from where the order walk
                                // stopped.
                                while (nCenterPrice != long.MinValue)
                                {
                                    if (nDeep > 100 || nCenterPrice >= AskPrice[0] || nCenterPrice <= BidPrice[0] || nCenterPrice == tradingPrice)
                                        break;
                                    nCenterPrice = GetUpPrice(this.strSymbol, this.nCenterPrice, WheelScrollLine);
                                }
                            }
                            #endregion
                        }
                        // Clamps only when an upper limit exists; long.MinValue fails the
                        // non-negative test.
                        if (uppers >= 0 && nCenterPrice > uppers)
                        {
                            nCenterPrice = uppers;
                        }
                        UpdateListPriceUnit(nCenterPrice, this.strSymbol);
                    }
                }
                else
                {
                    // nCount 0: rebuild the rows at the unchanged centre.
                    UpdateListPriceUnit(nCenterPrice, this.strSymbol);
                }
                // These run after every branch, including when a limit blocked the move.
                UpdateListQty();
                UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                // nGridDataCount is refreshed from the rebuilt list, so the later index arithmetic
                // that uses it matches the real row count.
                nGridDataCount = Listdata.Count();
                UpdateListColor(false);
                return true;
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.RUN, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            // After a logged exception the method still returns true, so the wheel event is marked
            // handled.
            return true;
        }
        /// <summary>
        /// Recomputes the highest and lowest price keys of AskPriceVolume and BidPriceVolume. An
        /// empty dictionary yields 0 for both of its bounds, and the compression tests treat 0 as
        /// no data.
        /// </summary>
        private void GetBidAskMaxMinPrice()
        {
            // LINQ Max and Min throw on an empty sequence, so the count check supplies 0 instead.
            List<long> AskPriceKeys = AskPriceVolume.Keys.ToList();
            ask_p_max = AskPriceKeys.Count > 0 ? AskPriceKeys.Max() : 0;
            ask_p_min = AskPriceKeys.Count > 0 ? AskPriceKeys.Min() : 0;
            List<long> BidPriceKeys = BidPriceVolume.Keys.ToList();
            bid_p_max = BidPriceKeys.Count > 0 ? BidPriceKeys.Max() : 0;
            bid_p_min = BidPriceKeys.Count > 0 ? BidPriceKeys.Min() : 0;
        }

        public void UpdateBidAskCurrentTrades()
        {

        }
    }
}
