/*
 * Maintains a price-ladder grid (Listdata) for one symbol. UpdateBidAskList fills each row's
 * ask/bid volume and order count, colours the best bid/ask and last-traded rows, and writes totals
 * into the last row. UpdateListQty marks rows where the selected account has working quantities.
 * DoUpArrow, DoDownArrow and DoBrush prune the per-price trade markers when the best prices move.
 * The Sub/UnSub methods manage quote and chart subscriptions through QuoteAPI. Prices are carried
 * as longs scaled by 10^10 and compared with each row's PriceLong, while several dictionaries are
 * keyed by the row's display string instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;
using System.Collections.ObjectModel;
using System.Diagnostics;
using QuasaVan.Define;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        // 議價下單
        public AccountData SelectedAccount = null;   // 帳號物件

        // API 
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// Reset to false by DoUnSubSymbol.
        /// </summary>
        public bool bSub = false;
        /// <summary>
        /// Shown in the TradeQuantityString of the row whose PriceLong equals tradingPrice.
        /// </summary>
        long tradingQuantity = 0;   // 成交數量
        /// <summary>
        /// Copied into MarketMax of each row that has an ask or bid volume; rows with neither get
        /// 0.
        /// </summary>
        public int m_MarketMax = 20;  // 預設為 20 口
        /// <summary>
        /// Symbols passed to Quote.SubSymbol, keyed and valued by the same string; DoSubSymbol
        /// checks it to skip repeat subscriptions, and DoUnSubSymbol unsubscribes every entry and
        /// then clears it.
        /// </summary>
        public Dictionary<string, string> dic_subsymbol = new Dictionary<string, string>();  //FOrderBox 訂閱過的商品編號


        /// <summary>
        /// One row per price level. The last row is reserved for ask and bid totals, so the main
        /// loop in UpdateBidAskList stops before it.
        /// </summary>
        public ObservableCollection<QuoteData> Listdata = new ObservableCollection<QuoteData>();   // 議價資料
        public string strSymbol;      // 商品代碼

        /// <summary>
        /// Price levels present in the current book snapshot, as scaled longs. Their membership
        /// decides snapshot blanking and highlight modes "1" and "2".
        /// </summary>
        public long[] AskPrice = new long[] { };        // 賣方報價
        public long[] BidPrice = new long[] { };        // 買方報價
        /// <summary>
        /// Keyed by scaled long price. UpdateBidAskList matches a key to a row by converting it
        /// with Util.ConvertToDisplay2 and comparing the result with the row's Price string.
        /// </summary>
        public Dictionary<long, int> AskPriceVolume = new Dictionary<long, int>();     // 賣價所有委託口數
        public Dictionary<long, int> BidPriceVolume = new Dictionary<long, int>();     // 買價所有委託口數
        public Dictionary<long, int> AskPriceCount = new Dictionary<long, int>();      // 賣價所有委託筆數
        public Dictionary<long, int> BidPriceCount = new Dictionary<long, int>();      // 買價所有委託筆數
        
        /// <summary>
        /// Compared with each row's PriceLong to pick the best-price text and background colours.
        /// DoUpArrow, DoDownArrow and DoBrush also read them to decide which trade markers to drop.
        /// </summary>
        public long bestBid;       // 最佳買價
        public long bestAsk;       // 最佳賣價
        /// <summary>
        /// long.MinValue means no trade yet: no row matches, and GetUpPrice/GetDownPrice return 0
        /// for it.
        /// </summary>
        long tradingPrice = long.MinValue;    // 成交價


        bool bSetScoll;

        /// <summary>
        /// Trade-marker counts keyed by the row's Price display string, not by long price. The
        /// pruning methods lock each dictionary and convert keys back with Util.ConvertToTrade.
        /// </summary>
        public Dictionary<string, int> dictBidCurrentTrades = new Dictionary<string, int>();
        public Dictionary<string, int> dictAskCurrentTrades = new Dictionary<string, int>();

        // 進場執行
        private void UpdateBidAskList(string symbol, Dictionary<long, int> askPriceVolume, Dictionary<long, int> bidPriceVolume)
        {
            try
            {
                // Row count is captured before any row is touched.
                nGridDataCount = Listdata.Count();

                string priceStr = "";

                // 進場郵單清單
                if (askPriceVolume == null || bidPriceVolume == null)
                {
                    return;
                }

                int totalAskVolume = 0, totalBidVolume = 0;

                int firstvisible = -1;

                // Stops at Count-1 so the totals row is not matched against prices. With zero or
                // one row the loop body never runs.
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    int intCBidLast = 0, intCBidNow = 0, intCAskLast = 0, intCAskNow = 0;

                    int.TryParse(Listdata[i].CurrentTradesBid, out intCBidLast);
                    int.TryParse(Listdata[i].CurrentTradesAsk, out intCAskLast);

                    // Only priced rows get trade markers. A price missing from the dictionary ends
                    // up as "" rather than the temporary "0".
                    if (Listdata[i].Price != null && Listdata[i].Price != "")
                    {
                        // 先設定為 0
                        Listdata[i].CurrentTradesBid = "0";
                        if (dictBidCurrentTrades.ContainsKey(Listdata[i].Price))
                            Listdata[i].CurrentTradesBid = dictBidCurrentTrades[Listdata[i].Price].ToString();
                        else
                            Listdata[i].CurrentTradesBid = "";

                        // 先設定為 0
                        Listdata[i].CurrentTradesAsk = "0";
                        if (dictAskCurrentTrades.ContainsKey(Listdata[i].Price))
                            Listdata[i].CurrentTradesAsk = dictAskCurrentTrades[Listdata[i].Price].ToString();
                        else
                            Listdata[i].CurrentTradesAsk = "";
                    }

                    int.TryParse(Listdata[i].CurrentTradesBid, out intCBidNow);
                    int.TryParse(Listdata[i].CurrentTradesAsk, out intCAskNow);

                    // All ask and bid matching below is done on this display string.
                    priceStr = Listdata[i].Price;

                    // 賣價
                    bool emptyAsk = true;
                    try
                    {
                        // Keys are sorted ascending for asks and descending for bids, and the
                        // first key whose display string equals the row price wins (then break).
                        // The list is rebuilt and sorted for every row.
                        List<long> AskPriceSortList = AskPriceVolume.Keys.ToList();
                        AskPriceSortList.Sort();
                        foreach (long price in AskPriceSortList)
                        {
                            int intAskPriceIndex = AskPrice.ToList().IndexOf(price);
                            int askVolume = AskPriceVolume[price];
                            int askCount = 0;
                            if (AskPriceCount.ContainsKey(price))
                                askCount = AskPriceCount[price];

                            // Only a positive volume counts. A zero-volume key falls through,
                            // leaving emptyAsk true so the row is blanked below.
                            if (askVolume > 0 && Util.ConvertToDisplay2(symbol, price, true, 0) == priceStr)
                            {
                                // 找到了
                                int showValue = askVolume;
                                totalAskVolume += showValue;

                                // 設定成可見物件
                                if (firstvisible == -1)
                                {
                                    firstvisible = i;
                                }

                                Listdata[i].Ask = showValue.ToString();
                                Listdata[i].MarketMax = m_MarketMax;
                                // Ratios are reset to 0 whenever a volume is shown.
                                Listdata[i].AskMarketRatio = 0;

                                emptyAsk = false;
                                // A missing or zero count shows as blank rather than "0".
                                if (askCount > 0)
                                {
                                    Listdata[i].AskCount = askCount.ToString();
                                }
                                else
                                {
                                    Listdata[i].AskCount = "";
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // 買價
                    bool emptyBid = true;




                    // Mirror of the ask block, with keys in descending order. Each block has its
                    // own try, so a failure in one does not stop the other from running.
                    try
                    {
                        List<long> BidPriceSortList = BidPriceVolume.Keys.ToList();
                        BidPriceSortList.Sort();
                        BidPriceSortList.Reverse();
                        foreach (long price in BidPriceSortList)
                        {
                            int intBidPriceIndex = BidPrice.ToList().IndexOf(price);
                            int bidVolume = BidPriceVolume[price];
                            int bidCount = 0;
                            if (BidPriceCount.ContainsKey(price))
                                bidCount = BidPriceCount[price];

                            if (bidVolume > 0 && Util.ConvertToDisplay2(symbol, price, true, 0) == priceStr)
                            {

                                // 找到了
                                int showValue = bidVolume;
                                totalBidVolume += showValue;

                                Listdata[i].Bid = showValue.ToString();
                                Listdata[i].MarketMax = m_MarketMax;
                                Listdata[i].BidMarketRatio = 0;

                                emptyBid = false;
                                if (bidCount > 0)
                                {
                                    Listdata[i].BidCount = bidCount.ToString();
                                }
                                else
                                {
                                    Listdata[i].BidCount = "";
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // The long price is used from here on for membership and best-price tests,
                    // because the arrays and best prices are longs.
                    long priceLong = Listdata[i].PriceLong;

                    // 價位
                    if (AskPrice != null && !AskPrice.Contains(priceLong))
                    {
                        Listdata[i].AskSnapShot = "";
                    }

                    if (BidPrice != null && !BidPrice.Contains(priceLong))
                    {
                        Listdata[i].BidSnapShot = "";
                    }

                    // 將 Price 對應不到的顯示為空白
                    if (emptyAsk)
                    {
                        Listdata[i].Ask = "";
                        Listdata[i].AskCount = "";
                        Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                        Listdata[i].AskMarketRatio = 0;
                        Listdata[i].AskMarketRatio2 = 0;
                    }
                    if (emptyBid)
                    {
                        Listdata[i].Bid = "";
                        Listdata[i].BidCount = "";
                        Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                        Listdata[i].BidMarketRatio = 0;
                        Listdata[i].BidMarketRatio2 = 0;
                    }

                    if (emptyAsk && emptyBid)
                    {
                        Listdata[i].MarketMax = 0;
                    }
                    // 委託清單背景色
                    if (priceLong == tradingPrice)
                    {
                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].BuyS) && string.IsNullOrEmpty(Listdata[i].BuySL) &&
                            string.IsNullOrEmpty(Listdata[i].SellL) && string.IsNullOrEmpty(Listdata[i].SellS) && string.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                        }
                        if (string.IsNullOrEmpty(Listdata[i].SellL) && string.IsNullOrEmpty(Listdata[i].SellS) && string.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                        }

                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].BuyS) && string.IsNullOrEmpty(Listdata[i].BuySL))
                        {
                            Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].BuyS) && string.IsNullOrEmpty(Listdata[i].BuySL) &&
                            string.IsNullOrEmpty(Listdata[i].SellL) && string.IsNullOrEmpty(Listdata[i].SellS) && string.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND;
                        }

                        if (string.IsNullOrEmpty(Listdata[i].SellL) && string.IsNullOrEmpty(Listdata[i].SellS) && string.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND;
                        }

                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].BuyS) && string.IsNullOrEmpty(Listdata[i].BuySL))
                        {
                            Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND;
                        }
                    }

                    // 最佳買賣價價格文字顏色
                    if (MarketHighlightType == "0")
                    {
                        if (bestBid == priceLong)
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                        else
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;


                        if (bestAsk == priceLong)
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                        else
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                    }
                    else if (MarketHighlightType == "1")
                    {
                        int bidValue = 0, askValue = 0;
                        int.TryParse(Listdata[i].Bid, out bidValue);
                        int.TryParse(Listdata[i].Ask, out askValue);

                        if (bidValue >= MarketHighlightFilter && BidPrice.Contains(Listdata[i].PriceLong))
                        {
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                        }
                        else
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;

                        if (askValue >= MarketHighlightFilter && AskPrice.Contains(Listdata[i].PriceLong))
                        {
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                        }
                        else
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;

                    }
                    else if (MarketHighlightType == "2")
                    {
                        if (BidPrice.Contains(Listdata[i].PriceLong))
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                        else
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;

                        if (AskPrice.Contains(Listdata[i].PriceLong))
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                        else
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                    }
                    // 最佳買賣價價格背景色
                    if (bestAsk == priceLong)
                        Listdata[i].Color_SnapshotBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_BLANK_RED;
                    else
                        Listdata[i].Color_SnapshotBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_BLANK_GREEN;

                    if (bestBid == priceLong)
                        Listdata[i].Color_SnapshotBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_BLANK_RED2;
                    else
                        Listdata[i].Color_SnapshotBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_BLANK_GREEN2;

                    // When MarketNoteType is not "1", these fixed colour codes are written on
                    // every row.
                    if (MarketNoteType != "1")
                    {
                        Listdata[i].Color_TAsk = 18;
                        Listdata[i].Color_TBid = 19;
                    }

                }

                int allVolume = 0;

                // 檔位列表
                if (AskPriceVolume.Count > 0)
                {
                    List<int> askVolumelist = askPriceVolume.Values.ToList();
                    foreach (int value in askVolumelist)
                    {
                        allVolume += value;
                    }

                    if (Listdata.Count - 1 >= 0)
                    {
                        Listdata[Listdata.Count - 1].Ask = allVolume.ToString();
                    }
                }

                // Reset so the bid total does not include the ask sum.
                allVolume = 0;
                if (BidPriceVolume.Count > 0)
                {
                    List<int> bidVolumelist = BidPriceVolume.Values.ToList();
                    foreach (int value in bidVolumelist)
                    {
                        allVolume += value;
                    }

                    if (Listdata.Count - 1 >= 0)
                    {
                        Listdata[Listdata.Count - 1].Bid = allVolume.ToString();
                    }
                }

                // 成交量
                for (int i = 0; i < Listdata.Count; i++)
                {
                    if (Listdata[i].PriceLong == tradingPrice)
                    {
                        Listdata[i].TradeQuantityString = tradingQuantity.ToString();
                    }
                    else
                    {
                        Listdata[i].TradeQuantityString = "";
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 黑紅黑 框
        private void DoUpArrow()
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[DoUpArrow]");
                // Snapshot so every comparison in this call uses one value even if bestAsk changes
                // meanwhile.
                long tmpBestAsk = bestAsk;

                lock (dictBidCurrentTrades)
                {
                    // Iterates a copy of the keys so entries can be removed inside the loop.
                    foreach (string priceStr in dictBidCurrentTrades.Keys.ToList())
                    {
                        if (Util.ConvertToTrade(strSymbol, priceStr) >= tmpBestAsk)
                        {
                            // 刪除成交框
                            if (dictBidCurrentTrades.ContainsKey(priceStr))
                                dictBidCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                lock (dictAskCurrentTrades)
                {
                    foreach (string priceStr in dictAskCurrentTrades.Keys.ToList())
                    {
                        if (Util.ConvertToTrade(strSymbol, priceStr) > tmpBestAsk)
                        {
                            // 刪除成交框
                            if (dictAskCurrentTrades.ContainsKey(priceStr))
                                dictAskCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                // Called after both dictionaries are pruned and their locks released.
                UpdateBidAskCurrentTrades();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 紅黑紅 框
        private void DoDownArrow()
        {

            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[DoDownArrow]");
                long tmpBestBid = bestBid;

                lock (dictBidCurrentTrades)
                {
                    foreach (string priceStr in dictBidCurrentTrades.Keys.ToList())
                    {
                        if (Util.ConvertToTrade(strSymbol, priceStr) < tmpBestBid)
                        {
                            // 刪除成交框
                            if (dictBidCurrentTrades.ContainsKey(priceStr))
                                dictBidCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                lock (dictAskCurrentTrades)
                {
                    foreach (string priceStr in dictAskCurrentTrades.Keys.ToList())
                    {
                        if (Util.ConvertToTrade(strSymbol, priceStr) <= tmpBestBid)
                        {
                            // 刪除成交框
                            if (dictAskCurrentTrades.ContainsKey(priceStr))
                                dictAskCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                UpdateBidAskCurrentTrades();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        // 黑紅黑 框-漲
        private void DoBrush()
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[DoBrush]");
                long tmpBestBid = bestBid;
                long tmpBestAsk = bestAsk;

                lock (dictBidCurrentTrades)
                {
                    foreach (string priceStr in dictBidCurrentTrades.Keys.ToList())
                    {
                        long priceLong = Util.ConvertToTrade(strSymbol, priceStr);

                        if ((priceLong != tmpBestBid) && (priceLong != tmpBestAsk))
                        {
                            // 刪除成交框
                            if (dictBidCurrentTrades.ContainsKey(priceStr))
                                dictBidCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                lock (dictAskCurrentTrades)
                {
                    foreach (string priceStr in dictAskCurrentTrades.Keys.ToList())
                    {
                        long priceLong = Util.ConvertToTrade(strSymbol, priceStr);

                        if ((priceLong != tmpBestBid) && (priceLong != tmpBestAsk))
                        {
                            // 刪除成交框
                            if (dictAskCurrentTrades.ContainsKey(priceStr))
                                dictAskCurrentTrades.Remove(priceStr);
                        }
                    }
                }

                UpdateBidAskCurrentTrades();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Set to Listdata's count at the start of each UpdateBidAskList call.
        /// </summary>
        int nGridDataCount = 0;

        /// <summary>
        /// Set to true on the chart-subscription thread just before DoSub1DK.
        /// </summary>
        bool isFirst1DK = true;

        // 市場深度跳動色
        public string MarketHighlightType = "0";   // 最佳五檔; 篩選口數; 全部
        /// <summary>
        /// Minimum displayed volume for highlighting in mode "1".
        /// </summary>
        public int MarketHighlightFilter = 0;     // 篩選口數

        /// <summary>
        /// Only the value "1" skips the fixed Color_TAsk/Color_TBid assignment.
        /// </summary>
        public string MarketNoteType = "0";   // 0:跳動,1:固定
        
        /// <summary>
        /// DoSubSymbol returns without subscribing while this is false.
        /// </summary>
        private bool bQutoeApiConnect;

        // 註冊
        public void ReportUpdateQuotelist()
        {
            // Failures in UpdateListQty are caught and logged here as well as inside it.
            try
            {
                UpdateListQty();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 賣方資金水位處理筆數
        public Dictionary<string, Dictionary<string, int>> mapSellQty_L = new Dictionary<string, Dictionary<string, int>>();

        // 委託掛出處理筆數
        public Dictionary<string, Dictionary<string, int>> mapBuyQty_L = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Marks each row with the selected account's quantities at that price and colours the
        /// order columns.
        /// </summary>
        public void UpdateListQty()
        {
            try
            {

                // With no account selected, every row's order text, report colours and
                // cursors-related colours are reset, and nothing is looked up.
                if (SelectedAccount == null)
                {
                    for (int i = 0; i <= Listdata.Count() - 1; i++)
                    {
                        Listdata[i].BuyMatch = "";
                        Listdata[i].BuyWork = "";

                        Listdata[i].BuyMatch2 = "";
                        Listdata[i].BuyWork2 = "";

                        Listdata[i].Color_Report = 0;
                        Listdata[i].Color_Report2 = 0;

                        Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND;
                        Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND;
                        Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND;

                        Listdata[i].Color_OrderBackOCOBid = (int)DGFQuoteDataColorType.NONE;
                        Listdata[i].Color_OrderBackOCOAsk = (int)DGFQuoteDataColorType.NONE;

                        Listdata[i].BuyL = "";
                        Listdata[i].SellL = "";
                    }
                    return;
                }

                List<string> strlistType = new List<string>();
                // The lookup key must match the maps' outer key format exactly: account, broker ID
                // and the current strSymbol joined by commas.
                strlistType.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);

                for (int i = 0; i <= this.Listdata.Count() - 1; i++)
                {
                    // Rows with a null Price are left untouched. An empty Price only clears BuyL
                    // and SellL.
                    if (Listdata[i].Price != null)
                    {
                        if (Listdata[i].Price == "")
                        {
                            Listdata[i].BuyL = "";
                            Listdata[i].SellL = "";
                        }
                        else
                        {
                            string strPrice2 = Listdata[i].Price;

                            long priceLong2 = Listdata[i].PriceLong;

                            int outIntBuy = 0, outIntSell = 0;

                            // Sums positive entries only, so zero or negative quantities show as
                            // blank. The list holds a single key, so each sum comes from at most
                            // one inner dictionary.
                            foreach (string str in strlistType)
                            {
                                // 委託 buy
                                if (mapBuyQty_L.ContainsKey(str))
                                {
                                    Dictionary<string, int> BuyPriceQty = mapBuyQty_L[str];
                                    if (BuyPriceQty.ContainsKey(strPrice2))
                                    {
                                        if (BuyPriceQty[strPrice2] > 0)
                                        {
                                            outIntBuy += BuyPriceQty[strPrice2];
                                        }
                                    }
                                }

                                // 成交 sell L
                                if (mapSellQty_L.ContainsKey(str))
                                {
                                    Dictionary<string, int> SellPriceQty = mapSellQty_L[str];
                                    if (SellPriceQty.ContainsKey(strPrice2))
                                    {
                                        if (SellPriceQty[strPrice2] > 0)
                                        {
                                            outIntSell += SellPriceQty[strPrice2];
                                        }

                                    }
                                }

                            }

                            // A zero-width GridLength collapses the report column, and Auto sizes
                            // it to the content.
                            if (outIntBuy > 0)
                            {
                                Listdata[i].ReportBuyLWidth = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                            }
                            else
                            {
                                Listdata[i].ReportBuyLWidth = new System.Windows.GridLength(0);
                            }

                            if (outIntSell > 0)
                            {
                                Listdata[i].ReportSellLWidth = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                            }
                            else
                            {
                                Listdata[i].ReportSellLWidth = new System.Windows.GridLength(0);
                            }

                            if (outIntBuy > 0)
                            {
                                // Shown as the count with an "L" suffix, for example 3 becomes
                                // "3L", with a hand cursor on that side.
                                Listdata[i].BuyL = outIntBuy + "L";
                                Listdata[i].BuyCursor = System.Windows.Input.Cursors.Hand;
                                // When both sides have quantities, the sell branch runs last, so
                                // Color_OrderBack ends up NONE_BUTTON.
                                Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                                Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                            }
                            else
                            {
                                Listdata[i].BuyL = "";
                            }

                            if (outIntSell > 0)
                            {
                                Listdata[i].SellL = outIntSell + "L";
                                Listdata[i].SellCursor = System.Windows.Input.Cursors.Hand;
                                Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.NONE_BUTTON;
                                Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.NONE_BUTTON;
                            }
                            else
                            {
                                Listdata[i].SellL = "";
                            }

                            // Sides with no quantity fall back to the plain background, or to
                            // BACKGRUOND_Actual on the last-traded row, matching the colours
                            // UpdateBidAskList uses.
                            if (outIntBuy == 0 && outIntSell == 0)
                            {
                                Listdata[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                                Listdata[i].SellCursor = System.Windows.Input.Cursors.Arrow;
                                if (priceLong2 == tradingPrice)
                                {
                                    Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                                    Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                                    Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                                }
                                else
                                {
                                    Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND;
                                    Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND;
                                    Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND;
                                }
                            }
                            else if (outIntBuy == 0)
                            {
                                Listdata[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                                if (priceLong2 == tradingPrice)
                                {
                                    Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                                }
                                else
                                {
                                    Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND;
                                }
                            }
                            else if (outIntSell == 0)
                            {
                                Listdata[i].SellCursor = System.Windows.Input.Cursors.Arrow;
                                if (priceLong2 == tradingPrice)
                                {
                                    Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                                }
                                else
                                {
                                    Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND;
                                }
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns early for an empty symbol, a missing QuoteAPI or a disconnected API.
        /// </summary>
        public void DoSubSymbol(string symbol)
        {
            try
            {
                if (symbol == "" || QuoteAPI == null)
                    return;
                if (!bQutoeApiConnect)
                {
                    return;
                }

                Func.SystemLogger(LogStatus.Debug, this, "[DoSubSymbol] symbol" + symbol);

                // Every row's Symbol is set from the strSymbol field, not from the argument.
                foreach (QuoteData data in Listdata)
                {
                    data.Symbol = strSymbol; 
                }
                // 檢查是否訂閱過
                if (!dic_subsymbol.ContainsKey(symbol))
                {
                    System.Threading.Thread t = new System.Threading.Thread(() =>
                    {
                        string states = Quote.SubSymbol(this.QuoteAPI, 1, symbol);
                        dic_subsymbol[symbol] = symbol;
                        Func.SystemLogger(LogStatus.Debug, this, "[SubSymbol] states" + states);
                    });
                    t.Start();
                }

                // The chart subscription always starts, even when the symbol was already
                // subscribed. It uses strSymbol rather than the argument.
                System.Threading.Thread t2 = new System.Threading.Thread(() =>
                {

                    isFirst1DK = true;
                    string states = DoSub1DK(strSymbol);
                    Func.SystemLogger(LogStatus.Debug, this, "[Sub1DK] states" + states);
                });
                t2.Start();

                // 設置視窗
                bSetScoll = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }


        /// <summary>
        /// Empty body; callers get no effect.
        /// </summary>
        public void DoSubPositionSymbol(string symbol)
        {
        }

        /// <summary>
        /// Subscribes the chart feed for strSymbol; the symbol argument is not read. Returns the
        /// API's status string, or "" if the call throws.
        /// </summary>
        public string DoSub1DK(string symbol)
        {
            try
            {
                TCQuoteWrapperAPILib.DataParameters param = new TCQuoteWrapperAPILib.DataParameters();
                param.SecurityType = 9;
                param.Symbol = strSymbol;
                param.StartTime = 5;
                param.EndTime = 5;
                return this.QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.SubscribeType.COMMON_SYMBOL_CHART, param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Uses the same parameter values as DoSub1DK so the unsubscription targets the same chart
        /// feed.
        /// </summary>
        public void DoUnSub1DK(string symbol)
        {
            try
            {
                TCQuoteWrapperAPILib.DataParameters param = new TCQuoteWrapperAPILib.DataParameters();
                param.SecurityType = 9;
                param.Symbol = strSymbol;
                param.StartTime = 5;
                param.EndTime = 5;
                this.QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.SubscribeType.COMMON_SYMBOL_CHART, param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 清除訂閱
        public void DoUnSubSymbol(string symbol)
        {
            // Full teardown: unsubscribes the given symbol, the chart for strSymbol and every
            // symbol left in dic_subsymbol, then clears the map and the grid.
            if (symbol == "" || QuoteAPI == null)
                return;

            try
            {
                bSub = false;

                dic_subsymbol.Remove(symbol);
                string states = Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);

                Func.SystemLogger(LogStatus.Debug, this, "[DoUnSubSymbol] " + symbol);

                DoUnSub1DK(strSymbol);

                // The given symbol was removed above, so it is not unsubscribed twice. Each log
                // line here records the argument rather than item.Key.
                foreach (KeyValuePair<string, string> item in dic_subsymbol)
                {
                    states = Quote.UnSubSymbol(this.QuoteAPI, 1, item.Key);

                    Func.SystemLogger(LogStatus.Debug, this, "[DoUnSubSymbol] " + symbol);
                }
                dic_subsymbol.Clear();
                ClearDataGrid();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 清除訂閱
        public void DoUnSubSymbol2(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;

            try
            {
                dic_subsymbol.Remove(symbol);
                string states = Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);

                Func.SystemLogger(LogStatus.Debug, this, "[DoUnSubSymbol2] " + symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //    Purpose:     Get the up tick price
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return 0;
                }

                // Stored prices are scaled by 10^10. Example: 185000000000000 becomes 18500.0; if
                // GetPriceByTick returns 18501, the result is 185010000000000.
                decimal tickprice = (decimal)price / 10000000000.0M;
                // Steps one tick per iteration, so a jump of 0 or less returns the price unchanged
                // after the round trip through decimal.
                for (int i = 1; i <= jump; i++)
                    tickprice = QuasaVan.Util.GetPriceByTick(symbol, tickprice, 1);  // 檔位價格往上 +1

                // The cast to long truncates any fraction left after scaling back.
                return (long)(tickprice * 10000000000.0M);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


            return price;
        }

        //    Purpose:     Get the down tick price
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return 0;
                }

                // Same 10^10 scaling as GetUpPrice; the result is scaled back and truncated the
                // same way.
                decimal tickprice = (decimal)price / 10000000000.0M;

                for (int i = 1; i <= jump; i++)
                    tickprice = QuasaVan.Util.GetPriceByTick(symbol, tickprice, -1);  // 檔位價格往下 -1
                return (long)(tickprice * 10000000000.0M);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return price;
        }

    }
}
