/*
 * Handles a price-ladder control: it changes the ladder's compression level from the compress
 * button, starts the quote and trade services, and subscribes the symbol once the quote login is
 * confirmed. It also resets the grid rows and the cached market state. The handlers share control
 * state such as compressLevel, tradingPrice, strSymbol, nCenterPrice and Listdata. ClearDataGrid
 * sets tradingPrice to long.MinValue, so after a reset the compress handlers only change the
 * button image until a new trade price is stored. Quote login callbacks are moved onto the
 * control's dispatcher before they subscribe.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        #region [Define]

        /// <summary>
        /// Right-clicking steps the compression level down by one. Together with the left-click
        /// handler, this keeps compressLevel between 0 and 3.
        /// </summary>
        private void btn_compress_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At level 0 nothing happens: the grid is not rebuilt and the image is not
                // reloaded.
                if (compressLevel > 0)
                {
                    compressLevel--;

                    // long.MinValue means no trade price has arrived yet. Without a price or a
                    // symbol, only the button image is swapped.
                    if (tradingPrice != long.MinValue && !string.IsNullOrEmpty(strSymbol))
                    {
                        // Centres the ladder on the last trade price, so the rows for the new
                        // level are built around it.
                        nCenterPrice = tradingPrice;

                        // The price-unit update runs first. The later calls then refill trade
                        // price, quantities, bid/ask depth, the quote report and the row colours.
                        UpdateListPriceUnit(tradingPrice, strSymbol);
                        UpdateListTradePrice();
                        UpdateListQty();
                        UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                        ReportUpdateQuotelist();
                        UpdateListColor(false);
                    }

                    // GetImageBtn looks up the image inside myDataGrid. If none is found, the
                    // image swap is skipped but the level change remains.
                    var listimg = GetImageBtn(myDataGrid);

                    if (listimg != null)
                    {
                        // The dark theme uses the _white variant of the icon. For example, level 1
                        // loads compress1_white.png from the culture's Dictionaries/Images folder
                        // under the app root.
                        if (AppExtendedResources == "Dark")
                        {
                            listimg.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/compress" + compressLevel + "_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        }
                        else
                        {
                            listimg.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/compress" + compressLevel + ".png", System.Drawing.Imaging.ImageFormat.Png, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with message and stack trace and are not rethrown, so a
                // failed update leaves compressLevel already changed.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Left-clicking steps the compression level up by one, with 3 as the ceiling. For example,
        /// level 2 becomes 3 and loads compress3.png, and at 3 the click does nothing.
        /// </summary>
        private void btn_compress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (compressLevel < 3)
                {
                    compressLevel++;

                    // The same no-price and no-symbol guard as the right-click handler: the
                    // rebuild is skipped until a trade price and a symbol exist.
                    if (tradingPrice != long.MinValue && !string.IsNullOrEmpty(strSymbol))
                    {
                        nCenterPrice = tradingPrice;

                        UpdateListPriceUnit(tradingPrice, strSymbol);
                        UpdateListTradePrice();
                        UpdateListQty();
                        UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                        ReportUpdateQuotelist();
                        UpdateListColor(false);
                    }

                    var listimg = GetImageBtn(myDataGrid);

                    if (listimg != null)
                    {
                        if (AppExtendedResources == "Dark")
                        {
                            // The file name is built from the new level, e.g. level 1 gives
                            // compress1_white.png.
                            string pic = Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/compress" + compressLevel + "_white.png";

                            // The image is replaced only when the file exists. Otherwise the old
                            // icon stays even though the level has changed.
                            if (File.Exists(pic))
                            {
                                listimg.Source = Func.GetImageFromFile(this, pic, System.Drawing.Imaging.ImageFormat.Png, true);
                            }
                        }
                        else
                        {
                            string pic = Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/compress" + compressLevel + ".png";

                            if (File.Exists(pic))
                            {
                                listimg.Source = Func.GetImageFromFile(this, pic, System.Drawing.Imaging.ImageFormat.Png, true);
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
        /// Starts each missing service on its own new thread and returns without waiting for either
        /// one.
        /// </summary>
        public void Connect()
        {
            try
            {
                // With no quote service yet, ConnectQuoteAPI() creates it. The symbol is then subscribed later,
                // when the quote link reports that it is confirmed.
                if (QuoteAPI == null)
                {
                    // ConnectQuoteAPI runs off the caller's thread, so the caller does not wait
                    // for the quote connection.
                    new Thread(new ThreadStart(() =>
                    {
                        ConnectQuoteAPI();
                    })).Start();
                }
                else if (strSymbol != "")
                {
                    // When the quote service already exists, the current symbol is subscribed
                    // again right away on a background thread. An empty symbol skips this step.
                    new Thread(new ThreadStart(() =>
                    {
                        DoSubSymbol(strSymbol);
                    })).Start();
                }

                // Checked independently of the quote branch, so the trade service is started
                // whenever it is missing, whatever the quote state.
                if (TradeAPI == null)
                {
                    new Thread(new ThreadStart(() =>
                    {
                        ConnectTradeAPI();
                    })).Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region[old real time function]
        /// <summary>
        /// 跳動報價-Quote API
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only login messages with MsgType 2 are acted on. Any other message type passes
            // through without effect.
            try
            {
                // Quote API - 使用者驗證
                // MsgType:2
                // MsgCode:1

                #region[tcoresk]
                if (MsgType == 2)
                {
                    // MsgCode 0 clears the quote connection flag, 1 sets it and subscribes, and
                    // any other code changes nothing.
                    switch (MsgCode)
                    {
                        case 0:
                            bQutoeApiConnect = false;
                            break;
                        case 1:
                            bQutoeApiConnect = true;
                            Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, "QuoteAPI_OnCommandMsg and sub");
                            // The subscription is queued on the control's dispatcher at Background
                            // priority, so it runs on the UI thread after higher-priority work
                            // rather than on the callback's thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    new ThreadStart(delegate ()
                                                    {
                                                        try
                                                        {
                                                            // Uses strSymbol as it is when the queued work runs,
                                                            // not as it was when the message arrived.
                                                            DoSubSymbol(strSymbol);

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // An exception in the queued work is caught here,
                                                            // because the outer try has already finished by the
                                                            // time it runs.
                                                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                        }
                                                    }));
                            break;
                        default:
                            break;
                    }
                    // Every MsgType 2 message ends here, whatever its code.
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 開啟訂閱動作
        /// </summary>
        private void SubSymbol()
        {
            try
            {
                // An empty symbol is skipped, so nothing is sent to the quote service.
                if (strSymbol != "")
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, "SubSymbol:" + strSymbol);

                    // Subscribes through QuasaVan.Quote with the current QuoteAPI instance, after
                    // logging the symbol.
                    QuasaVan.Quote.SubSymbol(QuoteAPI, 1, strSymbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// 清除介面與參數
        /// </summary>
        private void ClearDataGrid()
        {
            // Rows are blanked in place rather than removed, so the grid keeps its row count and
            // bindings while prices, volumes, order marks and colours are cleared.
            try
            {
                // Clears the cached quote data before the rows, so no stored quote remains for the
                // blanked grid.
                saveQuoteData.Clear();

                if (Listdata != null)
                {
                    for (int i = 0; i < Listdata.Count; i++)
                    {
                        Listdata[i].PriceF = "";
                        Listdata[i].Price = "";
                        Listdata[i].PriceB = "";

                        // long.MinValue marks a row that has no price, matching the unset marker
                        // used for the price fields below.
                        Listdata[i].PriceLong = long.MinValue;

                        Listdata[i].BidProfileRatio = 0;
                        Listdata[i].AskProfileRatio = 0;

                        Listdata[i].BidCurrentTradesRatio = 0;
                        Listdata[i].AskCurrentTradesRatio = 0;

                        Listdata[i].BidSnapShot = "";
                        Listdata[i].AskSnapShot = "";

                        Listdata[i].PricebyVol = "";
                        Listdata[i].PriceVolBid = "";
                        Listdata[i].PriceVolAsk = "";

                        Listdata[i].CurrentTradesBid = "";
                        Listdata[i].CurrentTradesAsk = "";

                        Listdata[i].Bid = "";
                        Listdata[i].Ask = "";

                        Listdata[i].CurrentTradesMax = 0;
                        Listdata[i].PricebyVolMax = 0;
                        Listdata[i].PriceVolMax = 0;

                        // Centre-line and order-background colours return to their default or NA
                        // values, so no highlight survives the reset.
                        Listdata[i].Color_CenterLine = (int)CLR.Default;

                        Listdata[i].BuyWork = "";
                        Listdata[i].BuyWork2 = "";
                        Listdata[i].BuyMatch = "";
                        Listdata[i].BuyMatch2 = "";
                        Listdata[i].Alert = "";

                        Listdata[i].BidMarketRatio = 0;
                        Listdata[i].AskMarketRatio = 0;
                        Listdata[i].BidMarketRatio2 = 0;
                        Listdata[i].AskMarketRatio2 = 0;
                        Listdata[i].MarketMax = 0;

                        Listdata[i].TradeQuantity = 0;
                        Listdata[i].FlagOfBuySell = 0;

                        Listdata[i].Color_OrderBack = (int)ClrN.NA;
                        Listdata[i].Color_OrderBackBid = (int)ClrN.NA;
                        Listdata[i].Color_OrderBackAsk = (int)ClrN.NA;

                        Listdata[i].Color_OrderBackOCOBid = (int)CLR.Default;
                        Listdata[i].Color_OrderBackOCOAsk = (int)CLR.Default;

                        //加入成交量
                        Listdata[i].TradeVolume = "";
                    }
                }

                // Resets the first-time flags, so the next quote, bar and price are handled as the
                // first ones.
                isFirstQuote = true;
                isFirst1DK = true;
                isFirstSetPrice = true;

                strJumpPriceUpBuy = "";
                strJumpPriceDownBuy = "";
                strJumpPriceUpSell = "";
                strJumpPriceDownSell = "";

                // Clears the per-price time maps and the current-trade maps. The _old copies are
                // cleared too, so nothing from the previous symbol carries over.
                dict_price_time_ask.Clear();
                dict_price_time_bid.Clear();

                //Current Trades
                dictAskCurrentTrades.Clear();
                dictBidCurrentTrades.Clear();

                dictAskCurrentTrades_old.Clear();
                dictBidCurrentTrades_old.Clear();

                // -1 and long.MinValue serve as unset markers for the totals indexes and all
                // tracked prices.
                index_ask_total = -1;
                index_bid_total = -1;

                bestAsk = long.MinValue;
                bestBid = long.MinValue;

                // With tradingPrice unset, the compress handlers skip their grid rebuild until a
                // new trade price arrives.
                tradingPrice = long.MinValue;
                simPrice = long.MinValue;
                highPrice = long.MinValue;
                lowPrice = long.MinValue;
                yHighPrice = long.MinValue;
                yLowPrice = long.MinValue;
                centerLinePrice = long.MinValue;
                last_centerLinePrice = long.MinValue;

                tradeVolume = 0;

                // Running maxima and volume counters go back to 0, so the scaling of the bars
                // starts over with the next data.
                m_PriceVolMax = 0;
                m_PricebyVolMax = 0;
                m_MarketMax = 0;
                m_tradeVolume = 0;

                yesterdayDate = new DateTime(2000, 1, 1);
                // Clearing the centre price lets the next price recentre the ladder.
                nCenterPrice = long.MinValue;

                m_currentTradesMax = 0;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;
                tradingQuantity = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
