/*
 * Recomputes the color indices on the rows of Listdata and turns mouse clicks on the ladder's
 * report cells into trade requests. Each Update*Color method and UpdateListColor walks the rows,
 * resets some color fields, then picks new palette values from shared state: BidPrice, AskPrice,
 * bestBid, bestAsk, tradingPrice and the high, low and limit price strings. The click handlers
 * read a row's Tag, its price text. A left click while a change-volume mode is armed sends replace
 * requests, and a right click gathers report IDs to cancel through CancelReport. Both handlers
 * build reportMapbyPrice keys from the selected account or its account group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using I4Framework;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Linq;
using Xceed.Wpf.Toolkit;
using System.Dynamic;
using System.Collections.Concurrent;
using QuasaVan;
using TCTradeWrapperAPILib;
using static I4Framework.Define;
using QuasaVan.Define;


namespace FastOrderBox
{
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// Sets the bid/ask quote colors from MarketHighlightType and the bid/ask note colors from
        /// MarketNoteType. The loop runs to Count() - 1, so the last entry of Listdata is not
        /// visited.
        /// </summary>
        public void UpdateBidAskListColor()
        {//檢查 bidask list 的顏色狀態
            try
            {
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    
                    // Color_Bid and Color_Ask start at -1. They keep that value when
                    // MarketHighlightType is not "0", "1" or "2".
                    Listdata[i].Color_Bid = -1;
                    Listdata[i].Color_Ask = -1;
                    Listdata[i].Color_TBid = -1;
                    Listdata[i].Color_TAsk = -1;
                    Listdata[i].Color_TBid = 19;
                    Listdata[i].Color_TAsk = 18;
                    long price = Listdata[i].PriceLong;

                    // In mode "0" only the best price of each side is lit. A bid row is red only
                    // when its price is in BidPrice and equals bestBid, and every other bid row
                    // gets NONE_BUTTON2. Asks work the same way with bestAsk, GREEN_BUTTON and
                    // NONE_BUTTON.
                    if (MarketHighlightType == "0")
                    {//大單
                        if (BidPrice.Contains(price))
                        {
                            if (bestBid == price)
                            {
                                Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                            }
                            else
                            {
                                Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                            }
                        }
                        else
                        {
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                        }
                        if (AskPrice.Contains(price))
                        {
                            if (bestAsk == price)
                            {
                                Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                            }
                            else
                            {
                                Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                            }
                        }
                        else
                        {
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                        }
                    }
                    else if (MarketHighlightType == "1")
                    {//大量
                        // In mode "1" a bid row is lit when its snapshot and quantity text are
                        // both non-blank, the quantity parses to at least MarketHighlightFilter,
                        // and the price is in BidPrice. For example, Bid "25" with a filter of 20
                        // turns red, while "15" falls back to NONE_BUTTON2.
                        if (Listdata[i].BidSnapShot.Trim() != "" && Listdata[i].Bid.Trim() != "")
                        {
                            int snap_shot_qty = 0;
                            // A failed parse leaves snap_shot_qty at 0, so text that is not an
                            // integer only passes when MarketHighlightFilter is 0 or less.
                            Int32.TryParse(Listdata[i].Bid, out snap_shot_qty);
                            if (snap_shot_qty >= MarketHighlightFilter && BidPrice.Contains(Listdata[i].PriceLong))
                            {
                                Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                            } else
                            {
                                Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                            }
                        }
                        else
                        {
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                        }
                        // The ask side mirrors the bid test above, using AskSnapShot, Ask and
                        // AskPrice with GREEN_BUTTON and NONE_BUTTON.
                        if (Listdata[i].AskSnapShot.Trim() != "" && Listdata[i].Ask.Trim() != "")
                        {
                            int snap_shot_qty = 0;
                            Int32.TryParse(Listdata[i].Ask, out snap_shot_qty);
                            if (snap_shot_qty >= MarketHighlightFilter && AskPrice.Contains(Listdata[i].PriceLong))
                            {
                                Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                            }
                            else
                            {
                                Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                            }
                        }
                        else
                        {
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                        }
                    }
                    else if (MarketHighlightType == "2")
                    {//委託簿
                        // Mode "2" lights every price present in the book lists, with no size or
                        // best-price test.
                        if (BidPrice.Contains(Listdata[i].PriceLong))
                        {
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.RED_BUTTON;
                        }
                        else
                        {
                            Listdata[i].Color_Bid = (int)DGFQuoteDataColorType.NONE_BUTTON2;
                        }
                        if (AskPrice.Contains(Listdata[i].PriceLong))
                        {
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.GREEN_BUTTON;
                        }
                        else
                        {
                            Listdata[i].Color_Ask = (int)DGFQuoteDataColorType.NONE_BUTTON;
                        }
                    }
                    // Both branches set the note colors, so after this block Color_TAsk is 18 or
                    // 20 and Color_TBid is 19 or 21, chosen by whether the row's price is in
                    // AskPrice or BidPrice.
                    if (MarketNoteType == "1")
                    {//類五檔
                        if (AskPrice.Contains(price))
                        {//賣出的價位=>紅色
                            Listdata[i].Color_TAsk = 18;
                        }
                        else
                        {//不是賣出的價位=>黃色
                            Listdata[i].Color_TAsk = 20;
                        }
                        if (BidPrice.Contains(price))
                        {//買進的價位=>綠色
                            Listdata[i].Color_TBid = 19;
                        }
                        else
                        {//不是買進的價位=>淡藍
                            Listdata[i].Color_TBid = 21;
                        }


                    }
                    else
                    {
                        Listdata[i].Color_TAsk = 18;
                        Listdata[i].Color_TBid = 19;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// When a buy or sell change-volume mode is armed, moves the working orders found at
        /// changeVolumePrice to the clicked row's price by sending replace requests. The mode is
        /// one-shot and is disarmed at the end of a pass.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var grid = sender as System.Windows.Controls.Grid;
                if (grid == null)
                {
                    return;
                }
                if (enableChangeBuyVolume || enableChangeSellVolume)
                {
                    // Without a source price there is nothing to replace. The return also skips
                    // the flag reset and e.Handled, so the mode stays armed for the next click.
                    if (changeVolumePrice == "")
                    {
                        return;
                    }
                    Dictionary<string, Dictionary<string, RPTExecutionReport>> allPriceMap = null;
                    Dictionary<string, RPTExecutionReport> reportMap = null;
                    List<RPTExecutionReport> changeVolumeReports = new List<RPTExecutionReport>();
                    List<string> reportkeys = new List<string>();
                    // accountGroupDetail is keyed "broker-account". For a group, each member entry
                    // "broker:account" becomes a report key, so member "B1:A1" with symbol S gives
                    // "A1,B1,S". Entries with no colon are skipped.
                    if (accountGroupDetail.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                    {//群組
                        foreach (string strAccount in accountGroupDetail[SelectedAccount.BrokerID + "-" + SelectedAccount.Account])
                        {
                            var strAccountdetail = strAccount.Split(':');
                            if (strAccountdetail.Length > 1)
                            {
                                var BrokerId = strAccountdetail[0];
                                var account = strAccountdetail[1];
                                reportkeys.Add(account + "," + BrokerId + "," + strSymbol);
                            }
                        }
                    }
                    else
                    {//一般
                        // A plain account yields one key in the same account,broker,symbol order
                        // that reportMapbyPrice uses.
                        reportkeys.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);
                    }
                    foreach (string key in reportkeys)
                    {
                        // reportMapbyPrice maps a report key to a map from price text to the
                        // reports at that price. A key or price with no entry sends nothing for
                        // that key.
                        if (reportMapbyPrice.TryGetValue(key, out allPriceMap))
                        {
                            changeVolumeReports.Clear();
                            if (allPriceMap.TryGetValue(changeVolumePrice, out reportMap))
                            {
                                // ToList makes a new list of the values before iterating, so the
                                // loop does not walk the dictionary itself.
                                foreach (RPTExecutionReport rpt in reportMap.Values.ToList())
                                {
                                    // If both flags are set, only buy reports are taken, because
                                    // the sell test sits in an else branch.
                                    if (enableChangeBuyVolume)
                                    {
                                        if (rpt.Side == (int)E_TC_SIDE.SIDE_BUY)
                                        {
                                            changeVolumeReports.Add(rpt);
                                        }
                                    }
                                    else if (enableChangeSellVolume)
                                    {
                                        if (rpt.Side == (int)E_TC_SIDE.SIDE_SELL)
                                        {
                                            changeVolumeReports.Add(rpt);
                                        }
                                    }
                                }
                            }
                            // changeVolumeReports is cleared at the start of each key pass, so
                            // only the reports gathered for this key are sent here.
                            foreach (RPTExecutionReport report in changeVolumeReports)
                            {
                                var replaceOrder = new NOPReplaceOrder();
                                replaceOrder.ReplaceExecType = (int)TCTradeWrapperAPILib.E_REPLACE_EXEC_TYPE.ORDER_QTY_CHANGE;
                                replaceOrder.ReportID = report.ReportID;
                                // long.MinValue in StopPrice marks a report with no stop price.
                                // Reports with a stop price get the new price written to
                                // StopPrice, the others to Price. In both cases the clicked Tag
                                // text is converted by Util.ConvertToTrade for strSymbol.
                                if (report.StopPrice != long.MinValue)
                                {
                                    replaceOrder.StopPrice = QuasaVan.Util.ConvertToTrade(strSymbol, grid.Tag.ToString());
                                }
                                else
                                {
                                    replaceOrder.Price = QuasaVan.Util.ConvertToTrade(strSymbol, grid.Tag.ToString());
                                }
                                TradeAPI.ReplaceOrder(replaceOrder);
                                Func.SystemLogger(LogStatus.Information_, Application.Current, "[ReplaceOrder] ReportID=" + replaceOrder.ReportID + " ReplaceExecType=" + replaceOrder.ReplaceExecType + " OrderQty=" + replaceOrder.OrderQty+ " Price=" + replaceOrder.Price + " StopPrice=" + replaceOrder.StopPrice);
                            }
                        }

                    }
                    // The flags are cleared after every key is processed, even when no report
                    // matched, so the next click acts as a plain click. afterChangeVolume is set
                    // for other code in the class to read.
                    enableChangeBuyVolume = false;
                    enableChangeSellVolume = false;
                    afterChangeVolume = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached after the try block unless it returned early; exceptions are logged and
            // still reach here. Setting Handled stops further routing of the click.
            e.Handled = true;
        }
        /// <summary>
        /// Cancels the working orders at the clicked price. A blank row, whose Tag is two spaces,
        /// cancels every price for every report key found. A side of 0 matches both
        /// sides.
        /// </summary>
        private void MouseRightButtonDown_Report(object sender, MouseButtonEventArgs e, int side)
        {
            try
            {
                var grid = sender as System.Windows.Controls.Grid;
                string strPrice = "";
                // A null Tag leaves strPrice as an empty string, which is then looked up as a
                // price like any other text.
                if (grid.Tag != null)
                {
                    strPrice = grid.Tag.ToString();
                }
                Func.SystemLogger(LogStatus.Information_, this, "[MouseRightButtonDown_Report] Price = " + strPrice);
                List<string> reportkeys = new List<string>();
                // Report keys are built as in Grid_MouseLeftButtonDown_Report, so a group account
                // cancels across all its member accounts.
                if (accountGroupDetail.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                {//群組
                    foreach (string strAccount in accountGroupDetail[SelectedAccount.BrokerID + "-" + SelectedAccount.Account])
                    {
                        var strAccountdetail = strAccount.Split(':');
                        if (strAccountdetail.Length > 1)
                        {
                            var BrokerId = strAccountdetail[0];
                            var account = strAccountdetail[1];
                            reportkeys.Add(account + "," + BrokerId + "," + strSymbol);
                        }
                    }
                }
                else
                {//一般
                    reportkeys.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);
                }
                Dictionary<string, RPTExecutionReport> reportMap = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> allPriceMap = null;
                // cancelReports holds report IDs in the order they will be cancelled. The Contains
                // checks stop an ID found under more than one key or price from being cancelled
                // twice.
                List<string> cancelReports = new List<string>();
                foreach (string key in reportkeys)
                {
                    if (reportMapbyPrice.TryGetValue(key, out allPriceMap))
                    {
                        // Two spaces is the Tag of a blank row. For it, every price map under the
                        // key is scanned instead of a single price.
                        if (strPrice == "  ")
                        {
                            foreach (Dictionary<string, RPTExecutionReport> allreportMap in allPriceMap.Values.ToList())
                            {//全都撤
                                System.Windows.Controls.DataGrid dgr = sender as System.Windows.Controls.DataGrid;
                                Point posMousetest = e.GetPosition(dgr);

                                foreach (RPTExecutionReport report in allreportMap.Values.ToList())
                                {
                                    if (!cancelReports.Contains(report.ReportID))
                                    {
                                        // This log line runs before the side filter, so a logged
                                        // report ID is not always one that gets cancelled.
                                        Func.SystemLogger(LogStatus.Information_, this, "[MouseRightButtonDown_Report] ReportID=" + report.ReportID + " Group=" + report.Group);
                                        if (side == 0 || report.Side == side)
                                        {
                                            int sliceType = 0;
                                            int.TryParse(report.GetItemData("SlicedType"), out sliceType);
                                            // Reports whose SlicedType item parses above zero go
                                            // to the front of the list, and the others go to the
                                            // back. Collecting normal R1, sliced R2 and normal R3
                                            // gives R2, R1, R3. A missing or non-numeric
                                            // SlicedType counts as 0.
                                            if (sliceType > 0)
                                            {//當沖砍單要率先被刪除
                                                cancelReports.Insert(0, report.ReportID);
                                            }
                                            else
                                            {
                                                cancelReports.Add(report.ReportID);
                                            }
                                        }
                                    }
                                }
                            }
                            // The loop goes on to the next key, so in a group every account
                            // that has reports has its orders cancelled on a blank-row click.
                            continue;
                        }
                        else if (allPriceMap.TryGetValue(strPrice, out reportMap))
                        {
                            foreach (RPTExecutionReport report in reportMap.Values.ToList())
                            {
                                if (!cancelReports.Contains(report.ReportID))
                                {
                                    Func.SystemLogger(LogStatus.Information_, this, "[MouseRightButtonDown_Report] ReportID=" + report.ReportID + " Group=" + report.Group);
                                    if (side == 0 || report.Side == side)
                                    {
                                        int sliceType = 0;
                                        int.TryParse(report.GetItemData("SlicedType"), out sliceType);
                                        // Same ordering rule as in the blank-row branch: sliced
                                        // reports are put first so they are cancelled before the
                                        // rest.
                                        if (sliceType > 0)
                                        {//當沖砍單要率先被刪除
                                            cancelReports.Insert(0, report.ReportID);
                                        }
                                        else
                                        {
                                            cancelReports.Add(report.ReportID);
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
                }
                // Cancels run only after every key has been scanned, one at a time in list order.
                // A failing cancel that opens a modal dialog in CancelReport holds up the
                // remaining IDs until the dialog is closed.
                foreach (string reportID in cancelReports)
                {
                    Func.SystemLogger(LogStatus.Information_, this, "[CancelOrder] do CancelReport reportID=" + reportID );
                    CancelReport(reportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Asks TradeAPI to cancel one report and shows the matching error text when the call
        /// returns a negative code. With no TradeAPI, ret stays 0 and nothing is shown.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {
                int ret = 0;
                if (TradeAPI != null)
                {
                    ret = TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(LogStatus.Information_, this, "[CancelReport] reportID=" + reportID + " return=" + ret);
                }
                if (ret < 0)
                {
                    // The resource name is built from the return code, so -3 looks up
                    // "OrderError.k-3". When the lookup yields an empty string, no dialog is
                    // shown.
                    string bizError = Func.GetResource("OrderError.k" + ret, "").ToString();
                    if (bizError != "")
                    {
                        // The dialog is owned by the main window and shows only its OK button,
                        // with that button's margin cleared.
                        DialogWindow ChangeMsg = new DialogWindow(false);
                        ChangeMsg.Owner = Application.Current.MainWindow;
                        ChangeMsg.txtBlock1.Text = bizError;
                        ChangeMsg.btn_no.Visibility = Visibility.Collapsed;
                        ChangeMsg.btn_ok.Margin = new Thickness(0);
                        ChangeMsg.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Passes side 0, so a right click in the buy column cancels reports of both sides at the
        /// clicked price.
        /// </summary>
        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, 0);
        }

        /// <summary>
        /// Also passes side 0, so a right click in the sell column cancels buy reports at that
        /// price too.
        /// </summary>
        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(sender, e, 0);
        }

        /// <summary>
        /// Only logs the released row's price and marks the event handled. A Tag that does not
        /// parse as a decimal, including empty text and the two-space blank-row text, returns
        /// without marking it.
        /// </summary>
        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var grid = sender as System.Windows.Controls.Grid;
                if (grid.Tag != null)
                {
                    decimal d = 0;
                    if (!Decimal.TryParse(grid.Tag.ToString(), out d))
                    {
                        return;
                    }
                }
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }
                
                String strPrice = grid.Tag.ToString();
                Func.SystemLogger(LogStatus.Information_, this, "[Grid_MouseLeftButtonUp_Report] strPrice = " + strPrice);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the price text of the row under the pointer in strRpWinPrice, a field other code
        /// in the class can read. A row with a null Tag leaves the previous value in place.
        /// </summary>
        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
            try
            {
                var grid = sender as System.Windows.Controls.Grid;
                if (grid.Tag == null)
                {
                    return;
                }
                strRpWinPrice = grid.Tag.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Grid_MouseRightButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Resets the alert palette indices on each visited row and reapplies the fixed values 68
        /// to 71, 77 and 78. The highlight is chosen only for the row at tradingPrice.
        /// </summary>
        public void UpdateAlertColor()
        {//檢查訊號的顏色狀態
            try
            {
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    var data = Listdata[i];

                    data.Color_AlertBack = -1;
                    data.Color_AlertFront = -1;
                    data.Color_AlertHistogramBid = -1;
                    data.Color_AlertHistogramAsk = -1;
                    data.Color_MarketBidHistogram = -1;
                    data.Color_MarketAskHistogram = -1;
                    data.Color_AlertHighlight = -1;
                    data.Color_AlertBack = 68;
                    data.Color_AlertFront = 69;
                    data.Color_AlertHistogramBid = 70;
                    data.Color_AlertHistogramAsk = 71;
                    data.Color_MarketBidHistogram = 77;
                    data.Color_MarketAskHistogram = 78;
                    // At tradingPrice, m_flagOfBuySell 2 gives 75, 1 gives 76 and any other value
                    // gives 0. Every other row keeps the -1 highlight set above.
                    if (data.PriceLong == tradingPrice)
                    {
                        data.Color_AlertHighlight = -1;
                        if (m_flagOfBuySell == 2)
                        {
                            data.Color_AlertHighlight = 75;
                        }
                        else if (m_flagOfBuySell == 1)
                        {
                            data.Color_AlertHighlight = 76;
                        }
                        else
                        {
                            data.Color_AlertHighlight = 0;
                        }

                    }
                    
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the order-cell backgrounds side by side. A side's background changes only when that
        /// side has no order text, so rows showing orders keep whatever color they already had.
        /// </summary>
        public void UpdateOrderColor()
        {//檢查委託的顏色狀態
            try
            {
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    var data = Listdata[i];

                    if (Listdata[i].Color_OrderBack != 1 || Listdata[i].Color_OrderBack != 3)
                    {
                        // Color_OrderBack is reset only when all six order fields are empty. The
                        // ask background looks only at SellL, SellS and SellSL, and the bid
                        // background only at BuyL, BuyS and BuySL.
                        if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL) && String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            data.Color_OrderBack = -1;
                        }
                        if (String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                        {
                            data.Color_OrderBackAsk = -1;
                        }
                        if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL) )
                        {
                            data.Color_OrderBackBid = -1;
                        }
                        data.Color_OrderFrontAsk = -1;
                        data.Color_OrderFrontBid = -1;
                        // An empty side on the tradingPrice row gets BACKGRUOND_Actual, and on any
                        // other row BACKGRUOND. With an order only in BuyL at the trading price,
                        // the ask background becomes BACKGRUOND_Actual while the bid and shared
                        // backgrounds keep their values.
                        if (data.PriceLong == tradingPrice)
                        {
                            if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL) && String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                            {
                                Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                            }
                            if (String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                            {
                                Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                            }
                            if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL))
                            {
                                Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND_Actual;
                            }
                        } else
                        {
                            if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL) && String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                            {
                                Listdata[i].Color_OrderBack = (int)DGFQuoteDataColorType.BACKGRUOND;
                            }
                            if (String.IsNullOrEmpty(Listdata[i].SellL) && String.IsNullOrEmpty(Listdata[i].SellS) && String.IsNullOrEmpty(Listdata[i].SellSL))
                            {
                                Listdata[i].Color_OrderBackAsk = (int)DGFQuoteDataColorType.BACKGRUOND;
                            }
                            if (String.IsNullOrEmpty(Listdata[i].BuyL) && String.IsNullOrEmpty(Listdata[i].BuyS) && String.IsNullOrEmpty(Listdata[i].BuySL))
                            {
                                Listdata[i].Color_OrderBackBid = (int)DGFQuoteDataColorType.BACKGRUOND;
                            }

                        }
                    }
                    // These run for each visited row, so the front colors always end at 18 for ask
                    // and 19 for bid.
                    data.Color_OrderFrontAsk = 18;
                    data.Color_OrderFrontBid = 19;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Recolors the price column from the day's range and key prices, then calls
        /// ShowCenterLine(false). With needReset, the price colors are cleared to -1 and the
        /// position price colors to 0 first.
        /// </summary>
        public void UpdateListColor(bool needReset = false)
        {//檢查網格的顏色狀態
            try
            {
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    if (needReset)
                    {
                        Listdata[i].Color_Price = -1;
                        Listdata[i].Color_TPrice = -1;
                        Listdata[i].Color_Position_Long_Price = 0;
                        Listdata[i].Color_Position_Short_Price = 0;
                    }
                    int action = 0;
                    bool holdLong = false;
                    bool holdShort = false;
                    if(!holdLong)
                    {
                        this.Listdata[i].Color_Position_Long_Price = 0;
                    }
                    if (!holdShort)
                    {
                        this.Listdata[i].Color_Position_Short_Price = 0;
                    }
                    if (holdLong && holdShort)
                    {
                        this.Listdata[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        this.Listdata[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }
                    else if (holdLong)
                    {
                        this.Listdata[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        this.Listdata[i].Width_Position_Short = new GridLength(0);
                    }
                    else if (holdShort)
                    {

                        this.Listdata[i].Width_Position_Long = new GridLength(0);
                        this.Listdata[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }


                    if (action == 0)
                    {
                        // A price between lowPrice and highPrice, both ends included, gets 16 and
                        // 14. A price outside that range gets 17 and 15.
                        if (Listdata[i].PriceLong >= lowPrice && Listdata[i].PriceLong <= highPrice)
                        {
                            Listdata[i].Color_Price = 16;
                            Listdata[i].Color_TPrice = 14;
                        }
                        else
                        {
                            Listdata[i].Color_Price = 17;
                            Listdata[i].Color_TPrice = 15;
                        }
                        // Later tests override earlier ones. The tradingPrice row takes 2 and 13
                        // unless tradingPrice is long.MinValue. Otherwise a row whose text equals
                        // strHighPrice or strLowPrice changes only Color_TPrice, to 24 or 25. The
                        // != "" guards stop blank rows from matching an empty key price string.
                        if (Listdata[i].PriceLong == tradingPrice && Listdata[i].PriceLong != long.MinValue)
                        {
                            Listdata[i].Color_Price = 2;
                            Listdata[i].Color_TPrice = 13;
                        }
                        else if (Listdata[i].Price == strHighPrice && Listdata[i].Price != "")
                        {
                            Listdata[i].Color_TPrice = 24;
                        }
                        else if (Listdata[i].Price == strLowPrice && Listdata[i].Price != "")
                        {
                            Listdata[i].Color_TPrice = 25;
                        }
                        // Limit prices are tested last and win over everything above. A row at
                        // strUpperLimitPrice ends at 3 and 6 even when it is also the trading
                        // price, and a row at strLowerLimitPrice ends at 1 and 6.
                        if (Listdata[i].Price == strUpperLimitPrice && Listdata[i].Price != "")
                        {
                            Listdata[i].Color_Price = 3;
                            Listdata[i].Color_TPrice = 6;
                        }
                        else if (Listdata[i].Price == strLowerLimitPrice && Listdata[i].Price != "")
                        {
                            Listdata[i].Color_Price = 1;
                            Listdata[i].Color_TPrice = 6;
                        }

                    }
                }
                ShowCenterLine(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error_, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
