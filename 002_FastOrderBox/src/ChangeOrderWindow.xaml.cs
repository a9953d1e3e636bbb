/*
 * Dialog for changing the total working quantity at one price level of the parent order box. On
 * load it gathers the parent's working reports for the chosen account, symbol, price and side. It
 * sums their remaining quantities into the editable total and orders the reports newest first. OK
 * compares the edited total with that sum: a larger total adds quantity through a replace or a new
 * order, and a smaller one cancels or trims reports starting with the newest. OK, cancel and
 * losing focus all close the window and give the parent's price rows their normal cursors back,
 * and closing clears the parent's reference to the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using QuasaVan;
using TCTradeWrapperAPILib;
using I4Framework;
using System.Threading;

namespace FastOrderBox
{
    /// <summary>
    /// ChangeOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ChangeOrderWindow : Window
    {
        /// <summary>
        /// Owning order box; it supplies the account, symbol, selected price, report map, trading
        /// API and the price rows whose cursors this window changes.
        /// </summary>
        FOrderBox parent;
        /// <summary>
        /// Side that report Side is matched against; the constructor argument replaces this
        /// default.
        /// </summary>
        int m_side = 1;
        /// <summary>
        /// Sum of LeavesQty of the matching reports, filled in on load; OK compares the edited
        /// quantity with it.
        /// </summary>
        int m_qty;
        /// <summary>
        /// Reports are only collected when this is 0, so any other value leaves the report list
        /// empty and the starting total at 0.
        /// </summary>
        int m_synthetic;
        int[] orderType_synthetic = { 3, 12 };
        int[] orderType_synthetic_limit = { 4, 12 };
        /// <summary>
        /// Matching reports sorted by TransactTime, newest first; the reduce path cancels and trims
        /// reports in this order.
        /// </summary>
        List<RPTExecutionReport> list_report = new List<RPTExecutionReport>();
        /// <summary>
        /// TransactTime of each matching report, used only to put list_report in order.
        /// </summary>
        List<int> list_reportTime = new List<int>();
        /// <summary>
        /// Set by the lookups in the Loaded handler; tmpReportMap stays null if either lookup finds
        /// nothing.
        /// </summary>
        Dictionary<string, Dictionary<string, RPTExecutionReport>> tmpDict;
        Dictionary<string, RPTExecutionReport> tmpReportMap;

        /// <summary>
        /// Only stores the arguments and wires up events; reports are read later in the Loaded
        /// handler. Any exception is logged and not rethrown, so the window can be left partly set
        /// up.
        /// </summary>
        public ChangeOrderWindow(FOrderBox p, int side, int synthetic)
        {
            try
            {
               Func.SystemLogger(Define.LogStatus.LOG, this, "side=" + side + " synthetic=" + synthetic);
                InitializeComponent();
                parent = p;
                m_side = side;
                m_synthetic = synthetic;
                image_ok.MouseLeftButtonUp += new MouseButtonEventHandler(image_ok_MouseLeftButtonUp);
                image_cancel.MouseLeftButtonUp += new MouseButtonEventHandler(image_cancel_MouseLeftButtonUp);
                this.Loaded += new System.Windows.RoutedEventHandler(ChangeOrderWindow_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(ChangeOrderWindow_Closing);
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + System.Environment.NewLine + er.StackTrace);
            }
        }
        /// <summary>
        /// Clears the parent's reference so the parent no longer treats this window as open.
        /// </summary>
        void ChangeOrderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            parent.changeOrderWin = null;
        }

        void ChangeOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The outer key of reportMapbyPrice is "Account,BrokerID,Symbol"; the inner map is
                // keyed by the price string of the selected row.
                string SelAccount = parent.SelectedAccount.Account + "," + parent.SelectedAccount.BrokerID + "," + parent.strSymbol;

                if (parent.reportMapbyPrice.TryGetValue(SelAccount, out tmpDict))
                {
                    if (tmpDict.TryGetValue(parent.strRpWinPrice, out tmpReportMap))
                    {
                        foreach (RPTExecutionReport rp in tmpReportMap.Values.ToList())
                        {
                            // Only reports with OrderType 2 on the chosen side count, and only
                            // when m_synthetic is 0.
                            if (rp.Side == m_side && m_synthetic == 0 && rp.OrderType == 2)
                            {
                                m_qty += rp.LeavesQty;
                                list_reportTime.Add(rp.TransactTime);
                            }
                        }
                    }
                }

                // An ascending sort followed by a reverse gives newest first, e.g. times 900,
                // 1000, 950 become 1000, 950, 900.
                list_reportTime.Sort();
                list_reportTime.Reverse();
                // The map is scanned again for each time so reports come out in time order, and
                // the Contains check stops a report being added twice when several share one
                // TransactTime. If a lookup failed, the time list is empty and the null
                // tmpReportMap is never read.
                foreach (int time in list_reportTime)
                {
                    foreach (RPTExecutionReport rp in tmpReportMap.Values.ToList())
                    {
                        if (rp.TransactTime == time && rp.Side == m_side && m_synthetic == 0 && rp.OrderType == 2
                            && !list_report.Contains(rp))
                        {
                            list_report.Add(rp);
                        }
                    }
                }

                intUpDown_qty.Value = m_qty;

                // While the window is open the price rows show a pen cursor, except centre cells
                // already showing a hand.
                for (int i = 0; i < parent.Listdata.Count() - 1; i++)
                {
                    if (this.parent.Listdata[i].CenterCursor != Cursors.Hand)
                        this.parent.Listdata[i].CenterCursor = Cursors.Pen;
                    this.parent.Listdata[i].ChangePriceCursor = Cursors.Pen;
                }

                // Attached only once loading is done; from then on, losing focus closes the
                // window.
                this.Deactivated += new System.EventHandler(ChangeOrderWindow_Deactivated);
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + System.Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Losing focus works like cancel: it closes the window, clears changeVolumePrice, restores
        /// row cursors and reactivates the parent's window. Unlike cancel and OK, it leaves the
        /// enableChange flags unchanged.
        /// </summary>
        private void ChangeOrderWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // Deferred to ContextIdle so the close runs after the current focus change has
                // been processed; the Visible check skips the work if the window is no longer
                // shown by then.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if (this.Visibility == System.Windows.Visibility.Visible)
                    {
                        Close();
                        parent.changeVolumePrice = "";


                        for (int i = 0; i < parent.Listdata.Count() - 1; i++)
                        {
                            if (this.parent.Listdata[i].CenterCursor != Cursors.Hand)
                            {
                                this.parent.Listdata[i].CenterCursor = Cursors.Arrow;
                            }
                            // A row whose buy or sell cell shows a hand also gets a hand on its
                            // change-price cell; other rows go back to the arrow.
                            if (this.parent.Listdata[i].BuyCursor == Cursors.Hand || this.parent.Listdata[i].SellCursor == Cursors.Hand)
                            {
                                this.parent.Listdata[i].ChangePriceCursor = Cursors.Hand;
                            }
                            else
                            {
                                this.parent.Listdata[i].ChangePriceCursor = Cursors.Arrow;
                            }
                        }
                        Window.GetWindow(parent).Activate();
                    }
                }));
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + System.Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Detaches the Deactivated handler first so that Close does not also queue the deactivate
        /// path, then resets the parent's change flags and row cursors.
        /// </summary>
        private void image_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Deactivated -= new System.EventHandler(ChangeOrderWindow_Deactivated);
                Close();
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                for (int i = 0; i < parent.Listdata.Count() - 1; i++)
                {
                    if (this.parent.Listdata[i].CenterCursor != Cursors.Hand)
                    {
                        this.parent.Listdata[i].CenterCursor = Cursors.Arrow;
                    }
                    if (this.parent.Listdata[i].BuyCursor == Cursors.Hand || this.parent.Listdata[i].SellCursor == Cursors.Hand)
                    {
                        this.parent.Listdata[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        this.parent.Listdata[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + System.Environment.NewLine + er.StackTrace);
            }
        }

        private void image_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // .Value throws if the box is empty; the catch logs the error and the window stays
                // open because Close is never reached.
                int inputQty = intUpDown_qty.Value.Value;
                // When the quantities are equal nothing is sent and the window just closes.
                if (inputQty > m_qty)
                {
                    int addQty = inputQty - m_qty;

                    // When there is exactly one working report, the increase goes onto that
                    // report.
                    if (list_report.Count == 1)
                    {
                        RPTExecutionReport rp = list_report[0];

                        // For a synthetic report this sends the same replace request the reduce
                        // path uses, but with the added amount negated, e.g. raising 5 to 8 sends
                        // OrderQty -3.
                        if (rp.GetItemData("Synthetic") == "1")
                        {
                            NOPReplaceOrder replaceOrder = new NOPReplaceOrder();
                            replaceOrder.ReplaceExecType = 1;
                            replaceOrder.ReportID = rp.ReportID;
                            replaceOrder.OrderQty = -addQty;
                            parent.TradeAPI.ReplaceOrder(replaceOrder);

                            Func.SystemLogger(Define.LogStatus.LOG, this, "[ReplaceOrder] "
                                + "ReportID=" + replaceOrder.ReportID + " " + "ReplaceExecType=" + replaceOrder.ReplaceExecType + " " + "OrderQty=" + replaceOrder.OrderQty
                                + " " + "Price=" + replaceOrder.Price + " " + "StopPrice=" + replaceOrder.StopPrice);
                        }
                        else
                        {
                            // For a non-synthetic report this sends a separate new order for
                            // addQty that copies the report's symbol, account, side, type, time in
                            // force and prices.
                            NOPFutOpt NOP = new NOPFutOpt();
                            NOP.Symbol = rp.Symbol;
                            NOP.BrokerID = rp.BrokerID;
                            NOP.Account = rp.Account;
                            NOP.OrderQty = addQty;
                            NOP.Strategy = rp.Strategy;
                            NOP.UserKey1 = QuasaVan.Member.MemberID;
                            NOP.UserKey3 = "OrderTicket";
                            NOP.Side = rp.Side;
                            NOP.PositionEffect = rp.PositionEffect;
                            NOP.OrderType = rp.OrderType;
                            NOP.TimeInForce = rp.TimeInForce;
                            NOP.Price = rp.Price.ToString();
                            NOP.StopPrice = rp.StopPrice.ToString();
                            parent.TradeAPI.NewOrder2(9, NOP);
                            Func.SystemLogger(Define.LogStatus.LOG, this, "[New Order] "
                    + "●[Symbol]" + NOP.Symbol + " ●[BrokerID]" + NOP.BrokerID + " ●[Account]" + NOP.Account + " ●[OrderQty]" + NOP.OrderQty
                    + " ●[UserKey1]" + NOP.UserKey1 + " ●[UserKey2]" + NOP.UserKey2 + " ●[UserKey3]" + NOP.UserKey3
                    + " ●[Side]" + NOP.Side + " ●[OrderType]" + NOP.OrderType + " ●[PositionEffect]" + NOP.PositionEffect
                    + " ●[TimeInForce]" + NOP.TimeInForce + " ●[Price]" + NOP.Price + " ●[StopPrice]" + NOP.StopPrice
                    + " ●[TouchPrice]" + NOP.TouchPrice + " ●[TouchField]" + NOP.TouchField + " ●[TouchCondition]" + NOP.TouchCondition
                    + " ●[GroupType]" + NOP.GroupType + " ●[GroupID]" + NOP.GroupID + " ●[ExtCommands]" + NOP.ExtCommands
                    + " ●[SlicedType]" + NOP.SlicedType + " ●[DiscloseQty]" + NOP.DiscloseQty + " ●[Variance]" + NOP.Variance
                    + " ●[Interval]" + NOP.Interval + " ●[LeftoverAction]" + NOP.LeftoverAction + " ●[Synthetic]" + NOP.Synthetic
                    + " ●[Threshold]" + NOP.Threshold);
                        }
                    }
                    else
                    {
                        // With zero or several reports, i starts at Count as a not-found marker.
                        // The defaults below are replaced by the first report whose Price equals
                        // the converted selected price. If no report matches, i stays at Count and
                        // no order is sent.
                        int i = list_report.Count;
                        int side = 0;
                        int orderType = 2;
                        int timeInforce = 1;
                        int synthetic = 0;
                        int positionEffect = 4;

                        var newPrice = Util.ConvertToTrade(parent.strSymbol, parent.strRpWinPrice);

                        for (int j = 0; j < list_report.Count; j++)
                        {
                            if (list_report[j].Price == newPrice)
                            {
                                timeInforce = list_report[j].TimeInForce;
                                orderType = list_report[j].OrderType;
                                side = list_report[j].Side;
                                positionEffect = list_report[j].PositionEffect;
                                int.TryParse(list_report[j].GetItemData("Synthetic"), out synthetic);
                                i = j;
                                break;
                            }
                        }

                        Func.SystemLogger(Define.LogStatus.LOG, this, "[New Order] 增量 qty="
                            + inputQty.ToString() + " side=" + side.ToString() + " OrderType=" + orderType.ToString()
                            + "PositionEffect=" + positionEffect.ToString() + " TimeInForce="
                            + timeInforce.ToString() + " price=" + parent.strRpWinPrice + "synthetic" + synthetic);

                        // 確定要下單
                        if (inputQty > 0 && i < list_report.Count)
                        {
                            // Orders are routed by symbol prefix: stocks go to NewOrderStock, and
                            // futures and options go to NewOrderFutureOption with the position
                            // effect. Any other prefix sends nothing.
                            if (parent.strSymbol.StartsWith("TC.S."))
                            {
                                parent.NewOrderStock(addQty, side, orderType, timeInforce, parent.strRpWinPrice, synthetic);
                            }
                            else if (parent.strSymbol.StartsWith("TC.F.") || parent.strSymbol.StartsWith("TC.O."))
                            {
                                parent.NewOrderFutureOption(addQty, side, positionEffect, orderType, timeInforce, parent.strRpWinPrice, synthetic);
                            }
                        }
                    }
                }
                else if (inputQty < m_qty)
                {
                    // Reports are reduced newest first: whole reports are cancelled while the
                    // remainder covers their LeavesQty, then the next report is trimmed by what is
                    // left. E.g. leaves 3 then 5, total cut from 8 to 2: delQty 6 cancels the 3,
                    // leaving 3, and the 5 gets a replace with OrderQty 3.
                    int delQty = m_qty - inputQty;
                    foreach (RPTExecutionReport rp in list_report)
                    {
                        if (delQty <= 0)
                        {
                            break;
                        }
                        else if (delQty >= rp.LeavesQty)
                        {
                            parent.TradeAPI.CancelOrder(rp.ReportID, "");
                            Func.SystemLogger(Define.LogStatus.LOG, this, "[CancelOrder] ReportID=" + rp.ReportID);
                            delQty -= rp.LeavesQty;
                        }
                        else
                        {
                            NOPReplaceOrder replaceOrder = new NOPReplaceOrder();
                            replaceOrder.ReplaceExecType = 1;
                            replaceOrder.ReportID = rp.ReportID;
                            // A positive OrderQty here is the amount to take off, unlike the
                            // negated amount sent for an increase.
                            replaceOrder.OrderQty = delQty;
                            parent.TradeAPI.ReplaceOrder(replaceOrder);

                            Func.SystemLogger(Define.LogStatus.LOG, this, "[ReplaceOrder] "
                                + "ReportID=" + replaceOrder.ReportID + " " + "ReplaceExecType=" + replaceOrder.ReplaceExecType + " " + "OrderQty=" + replaceOrder.OrderQty
                                + " " + "Price=" + replaceOrder.Price + " " + "StopPrice=" + replaceOrder.StopPrice);

                            // Zero stops the loop at the next report.
                            delQty = 0;
                        }
                    }
                }
                // Same teardown as cancel, run after any orders have been sent.
                this.Deactivated -= new System.EventHandler(ChangeOrderWindow_Deactivated);
                Close();
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                for (int i = 0; i < parent.Listdata.Count() - 1; i++)
                {
                    if (this.parent.Listdata[i].CenterCursor != Cursors.Hand)
                    {
                        this.parent.Listdata[i].CenterCursor = Cursors.Arrow;
                    }
                    if (this.parent.Listdata[i].BuyCursor == Cursors.Hand || this.parent.Listdata[i].SellCursor == Cursors.Hand)
                    {
                        this.parent.Listdata[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        this.parent.Listdata[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + System.Environment.NewLine + er.StackTrace);
            }
        }
    }
}
