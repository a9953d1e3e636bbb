/*
 * Keeps an options-chain quote board in step with orders and settings. It totals working buy and
 * sell quantities per option symbol on a background thread, routes framework messages (keyed by a
 * group string) to display, checkbox and setting updates, derives an average underlying price from
 * paired call and put quotes, and places high/low arrow markers on the strike rows. The methods
 * share state held in Common: the call and put option lists, the strike rows in priceDatas, and
 * the strike-keyed dict_priceDatas with its ordered list_price. The working-quantity totals also
 * read the per-account report tables in Order.Common. Both work-quantity messages go through
 * AddUpdateWorkBuySellQtyQueue, and UpdateWorkBuySellQty only recomputes while
 * queue_UpdateWorkBuySellQty holds entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using I4Framework;
using static I4Framework.Define;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using QuasaVan;
using System.Text.RegularExpressions;
using Order;
using System.Windows.Controls.Primitives;
using FastOrderBox;
using NewOrderBox;

namespace OptionTrader
{
    public partial class TQuote : UserControl
    {
        #region 主動取報價功能

        /// <summary>
        /// Recomputes each option's WorkBuyQty and WorkSellQty from the working-order tables of the
        /// trade account and its group members. The object state parameter is not used. Queue
        /// entries act only as a signal, so several pending requests are answered by a single
        /// recompute.
        /// </summary>
        private void UpdateWorkBuySellQty(object state)
        {
            try
            {
                // The queue is cleared before any work starts, so requests that arrive later are
                // not lost in this pass. With nothing queued the call returns at once and the
                // timer is left running.
                if (queue_UpdateWorkBuySellQty.Count > 0)
                {
                    queue_UpdateWorkBuySellQty.Clear();
                }
                else
                {
                    return;
                }
                // 停止更新timer
                if (timer_UpdateWorkBuySellQty != null)
                {
                    // Disposing the timer and setting the field to null stops further callbacks,
                    // so this batch is handled once.
                    timer_UpdateWorkBuySellQty.Dispose();
                    timer_UpdateWorkBuySellQty = null;
                }
                // The totals are built on a separate thread, so the caller returns without
                // waiting. That thread writes option properties directly. Any exception inside it
                // is swallowed and not logged, which leaves the quantities as far as they had been
                // written.
                Thread thread_UpdateWorkBuySellQty = new Thread(() =>
                {
                    try
                    {
                        // Only call quantities are zeroed here. If no trade account is set, calls
                        // show 0 while puts keep their earlier values.
                        foreach (var option in Common.optionDatasCall)
                        {
                            option.WorkBuyQty = 0;
                            option.WorkSellQty = 0;
                        }
                        if (Common.m_trade_account != null)
                        {

                            // Accounts are keyed as "BrokerID-Account". For example, broker "B1"
                            // with account "123" gives "B1-123", and that same key is used to look
                            // up group membership.
                            List<string> list_accountlist = new List<string>();
                            list_accountlist.Add(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account);
                            
                            // When the trade account heads a group, its member keys are added. The
                            // Contains check skips a member equal to the main key or listed twice,
                            // so no account's orders are counted twice.
                            if (AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                            {
                                foreach (var account_list in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                                {
                                    if (!list_accountlist.Contains(account_list))
                                    {
                                        list_accountlist.Add(account_list);
                                    }
                                }
                            }
                            // Totals are summed per symbol across all collected accounts. Each
                            // account maps report IDs to quantities, and a report ID is turned
                            // into a symbol through dict_reportID_symbol; IDs with no symbol
                            // mapping are skipped. Example: account A has R1 (qty 2) and R2 (qty
                            // 3) on symbol S, and member B has R3 (qty 1) on S, giving
                            // dict_workbuyqty[S] = 6.
                            Dictionary<string, int> dict_workbuyqty = new Dictionary<string, int>();
                            Dictionary<string, int> dict_worksellqty = new Dictionary<string, int>();
                            foreach (var account in list_accountlist)
                            {
                                if (Order.Common.dict_acc_reportID_workBuyQty.ContainsKey(account))
                                {
                                    foreach (var reportID in Order.Common.dict_acc_reportID_workBuyQty[account].Keys)
                                    {
                                        if (Order.Common.dict_reportID_symbol.ContainsKey(reportID))
                                        {
                                            var symbol = Order.Common.dict_reportID_symbol[reportID];
                                            if (dict_workbuyqty.ContainsKey(symbol))
                                            {
                                                dict_workbuyqty[symbol] += Order.Common.dict_acc_reportID_workBuyQty[account][reportID];
                                            }
                                            else
                                            {
                                                dict_workbuyqty[symbol] = Order.Common.dict_acc_reportID_workBuyQty[account][reportID];
                                            }
                                        }

                                    }
                                }
                                // The sell side is built the same way from
                                // dict_acc_reportID_workSellQty, into its own dictionary.
                                if (Order.Common.dict_acc_reportID_workSellQty.ContainsKey(account))
                                {
                                    foreach (var reportID in Order.Common.dict_acc_reportID_workSellQty[account].Keys)
                                    {
                                        if (Order.Common.dict_reportID_symbol.ContainsKey(reportID))
                                        {
                                            var symbol = Order.Common.dict_reportID_symbol[reportID];
                                            if (dict_worksellqty.ContainsKey(symbol))
                                            {
                                                dict_worksellqty[symbol] += Order.Common.dict_acc_reportID_workSellQty[account][reportID];
                                            }
                                            else
                                            {
                                                dict_worksellqty[symbol] = Order.Common.dict_acc_reportID_workSellQty[account][reportID];
                                            }
                                        }

                                    }
                                }
                            }

                            // Every call option gets its total, and 0 when its symbol has no
                            // working orders. This is how stale quantities from earlier passes are
                            // cleared.
                            foreach (var option in Common.optionDatasCall)
                            {
                                if (dict_workbuyqty.ContainsKey(option.Symbol))
                                {
                                    option.WorkBuyQty = dict_workbuyqty[option.Symbol];
                                }
                                else
                                {
                                    option.WorkBuyQty = 0;
                                }
                                if (dict_worksellqty.ContainsKey(option.Symbol))
                                {
                                    option.WorkSellQty = dict_worksellqty[option.Symbol];
                                }
                                else
                                {
                                    option.WorkSellQty = 0;
                                }

                            }
                            // Puts are assigned the same way. This is the only place in the method
                            // where put quantities are reset.
                            foreach (var option in Common.optionDatasPut)
                            {
                                if (dict_workbuyqty.ContainsKey(option.Symbol))
                                {
                                    option.WorkBuyQty = dict_workbuyqty[option.Symbol];
                                }
                                else
                                {
                                    option.WorkBuyQty = 0;
                                }
                                if (dict_worksellqty.ContainsKey(option.Symbol))
                                {
                                    option.WorkSellQty = dict_worksellqty[option.Symbol];
                                }
                                else
                                {
                                    option.WorkSellQty = 0;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
                // The thread is started and not joined, so nothing here waits for or observes its
                // outcome.
                thread_UpdateWorkBuySellQty.Start();
            }
            catch (Exception ex)
            {
                // Only failures in the queue and timer handling reach this log; failures inside
                // the worker thread never do.
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region 行情通知 - M
        /// <summary>
        /// Dispatches on Group.ToString(); sender and MsgType are not read. MsgData means something
        /// different in each case. Unmatched groups do nothing. A return inside a case leaves the
        /// whole method, and any exception, including bad MsgData casts or parses, is logged below.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string Message = Group.ToString();
                switch (Message)
                {
                    case "ChangeStyle":
                        {
                            // MsgData "0" clears AppExtendedResources and any other value sets it
                            // to "A". Each branch returns early when the stored value already
                            // matches its target, so no dialog appears.
                            if (MsgData.ToString() == "0")  //scenario type tradebook.
                            {
                                if (Common.strAppExtendedResources == "") return;
                                var win = new QuasaVan.DialogWindow(false)
                                {
                                    Owner = Application.Current.MainWindow,
                                    btn_no = { Visibility = Visibility.Collapsed },
                                    txtBlock1 = { Text = Func.GetResource("OptionTrader.k1410", "Style setting will take effect next time APP starting.").ToString() },
                                    Width = 350
                                };
                                win.ShowDialog();
                                var win_result = win.DialogResult;
                                // DialogResult is a nullable bool, so closing the window without
                                // confirming (null or false) leaves the setting unchanged. The
                                // dialog hides its "no" button, so only confirming leads to the
                                // write.
                                if (win_result != null && win_result == true)
                                {
                                    Func.SetAppCommonProperty("AppExtendedResources", "", false);
                                }
                                
                            }
                            else
                            {
                                if (Common.strAppExtendedResources != "") return;
                                var win = new QuasaVan.DialogWindow(false)
                                {
                                    Owner = Application.Current.MainWindow,
                                    btn_no = { Visibility = Visibility.Collapsed },
                                    txtBlock1 = { Text = Func.GetResource("OptionTrader.k1410", "Style setting will work next time start app.").ToString() },
                                    Width = 350
                                };
                                win.ShowDialog();
                                var win_result = win.DialogResult;
                                if (win_result != null && win_result == true)
                                {
                                    Func.SetAppCommonProperty("AppExtendedResources", "A", false);
                                }
                               
                            }
                        }
                        break;
                    // Restores defaults by reading each one with GetAppCommonDefaultProperty,
                    // storing it with SetAppCommonProperty, then applying it. The five column
                    // settings are all stored before RestoreColumnSetting runs, and the sync and
                    // symmetry flags before SetColumnOrderFromCall.
                    case "OptionTrader_ResetToDefault":
                        //ColumnCall
                        var columnvisiblecall = Func.GetAppCommonDefaultProperty("ColumnVisibleCall", "").ToString();
                        //ColumnPut
                        var columnvisibleput = Func.GetAppCommonDefaultProperty("ColumnVisiblePut", "").ToString();
                        //ColumnCordCall
                        var columnordercall = Func.GetAppCommonDefaultProperty("ColumnOrderCall", "").ToString();
                        //ColumnCordPut
                        var columnorderput = Func.GetAppCommonDefaultProperty("ColumnOrderPut", "").ToString();
                        //fontsize
                        var columnfontsize = Func.GetAppCommonDefaultProperty("ColumnFontSize", "").ToString();
                        Func.SetAppCommonProperty("ColumnVisibleCall", columnvisiblecall, false);
                        Func.SetAppCommonProperty("ColumnVisiblePut", columnvisibleput, false);

                        Func.SetAppCommonProperty("ColumnOrderCall", columnordercall, false);
                        Func.SetAppCommonProperty("ColumnOrderPut", columnorderput, false);
                        Func.SetAppCommonProperty("ColumnFontSize", columnfontsize, false);
                        RestoreColumnSetting();

                        ColumnSync = Func.GetAppCommonDefaultProperty("ColumnSync", "").ToString();
                        ColumnSymmetry = Func.GetAppCommonDefaultProperty("ColumnSymmetry", "").ToString();
                        Func.SetAppCommonProperty("ColumnSync", ColumnSync, false);
                        Func.SetAppCommonProperty("ColumnSymmetry", ColumnSymmetry, false);

                        SetColumnOrderFromCall();
                        SetScrollBarVisibility();
                        // The sort type is applied through the same ChangeStrikePriceSort call
                        // that the strike-sort message uses.
                        var strikepricesorttype = Func.GetAppCommonDefaultProperty("StrikePriceSortType", "").ToString();      //確認無此Property時，給default
                        Func.SetAppCommonProperty("StrikePriceSortType", strikepricesorttype, false);
                        ChangeStrikePriceSort(strikepricesorttype);

                        // Unlike the column defaults, these two use non-empty fallbacks: "1" for
                        // showing bar values and "OpenInterest" as the bar property. They are kept
                        // in Common before ChangeBarValue reads the display state.
                        Common.BarValueShowHide = Func.GetAppCommonDefaultProperty("TQuoteBarValueShowHide", "1").ToString();
                        Common.BarValuePropertyName = Func.GetAppCommonDefaultProperty("BarValuePropertyName", "OpenInterest").ToString();
                        Func.SetAppCommonProperty("TQuoteBarValueShowHide", Common.BarValueShowHide, false);
                        Func.SetAppCommonProperty("BarValuePropertyName", Common.BarValuePropertyName, false);
                        ChangeBarValue();

                        Common.UpdateChangeColor = Func.GetAppCommonDefaultProperty("TQuoteUpdateChangeColor", "0").ToString();
                        Func.SetAppCommonProperty("TQuoteUpdateChangeColor", Common.UpdateChangeColor, false);

                        // The font-size and column show/hide cases read setting_win, so after a
                        // reset they need it assigned again; until then those cases fail and are
                        // only logged.
                        setting_win = null;
                        SaveColumnSetting();
                        break;
                    case "OrderManager_UpdatePosition":
                        AddUpdatePositionValueQueue();
                        break;
                    case "OptionTrader_ChangeFontSize":
                        {
                            // Reads the size straight from the open settings window's int_fontsize
                            // control rather than from MsgData.
                            var value = setting_win.int_fontsize.Value;
                            fontsize = (int)value;
                            dataGrid_Price.FontSize = fontsize;
                            dataGrid_Call.FontSize = fontsize;
                            dataGrid_Put.FontSize = fontsize;
                            // Button heights on price rows and option rows follow the font size,
                            // so buttons scale with the text.
                            foreach (var price in Common.priceDatas)
                            {
                                price.TechButtonHeight = fontsize;
                            }
                            foreach (var option in Common.optionDatasCall)
                            {
                                option.BidAskButtonMaxHeight = fontsize;
                            }
                            foreach (var option in Common.optionDatasPut)
                            {
                                option.BidAskButtonMaxHeight = fontsize;
                            }
                            SaveColumnSetting();
                            // The delegate is queued at ApplicationIdle, so it runs after layout
                            // pending from the font change. Columns 2 and 4 are first set to zero
                            // width and then back to Auto, which makes them measure again. Columns
                            // 0, 1, 5 and 6 take equal star shares of the remaining width, and
                            // column 3 is left alone. The grid needs at least seven columns;
                            // otherwise the index error is logged inside the delegate.
                            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    //強制重正寬度，否則中間價的欄位會有右邊有空位的問題。
                                    dataGrid_Price.Columns[2].Width = new DataGridLength(0);
                                    dataGrid_Price.Columns[4].Width = new DataGridLength(0);
                                    dataGrid_Price.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                                    dataGrid_Price.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                                    dataGrid_Price.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                    dataGrid_Price.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                    dataGrid_Price.Columns[5].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                                    dataGrid_Price.Columns[6].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                                    dataGrid_Price.UpdateLayout();
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));

                            // This runs immediately, before the queued width reset above has
                            // executed.
                            SetScrollBarVisibility();
                        }
                        break;
                    case "OptionTrader_ChangeColumnShowHide":
                        // IsChecked is a nullable bool, so only true maps to "1"; both null and
                        // false store "0".
                        ColumnSync = setting_win.checkbox_sync.IsChecked == true ? "1" : "0";
                        ColumnSymmetry = setting_win.checkbox_symmetry.IsChecked == true ? "1" : "0";
                        ChangeColumnShowHide(ColumnSync, ColumnSymmetry);
                        break;
                    case "OptionTrader_ChangeStrikePriceSort":
                        {
                            string sort = MsgData.ToString();
                            ChangeStrikePriceSort(sort);
                        }
                        break;
                    // MsgData must be a List<object> holding an OptionData at [0] and a buy/sell
                    // code at [1]; 1 means buy and any other number means sell. An option with a
                    // non-zero Position leaves at once, so no checkbox is set and SetOrderType and
                    // LockBuySell are skipped.
                    case "OptionTrader_AddOrderToTQuote":
                        {
                            List<object> objlist = MsgData as List<object>;
                            OptionData data = objlist[0] as OptionData;
                            if (data.Position != 0)
                            {
                                return;
                            }
                            // int.Parse throws on text that is not an integer, and the outer
                            // handler only logs it, so no checkbox is marked.
                            int buysell = int.Parse(objlist[1].ToString());
                            if (data != null)
                            {
                                foreach (var price in Common.priceDatas)
                                {
                                    // The strike row is matched by exact equality. The loop stops
                                    // at the first matching row whose CallPut is set. A CallPut of
                                    // "c" (any case) marks the call side and any other value marks
                                    // the put side; a null CallPut moves on to later rows.
                                    if (price.Price == data.StrikePrice)
                                    {
                                        if (data.CallPut != null)
                                        {
                                            if (data.CallPut.ToLower() == "c")
                                            {
                                                if (buysell == 1)
                                                {
                                                    price.CheckBuyCall = true;
                                                }
                                                else
                                                {
                                                    price.CheckSellCall = true;
                                                }
                                            }
                                            else
                                            {
                                                if (buysell == 1)
                                                {
                                                    price.CheckBuyPut = true;
                                                }
                                                else
                                                {
                                                    price.CheckSellPut = true;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            // SetOrderType only runs for scenarioType 1; LockBuySell runs after
                            // any marking that got this far.
                            if (Common.scenarioType == 1)
                            {
                                SetOrderType();
                            }
                            LockBuySell();
                        }
                        break;
                    case "OptionTrader_TQuoteClassificationsUpdate":
                        LockBuySell();
                        Common.isreload = true;
                        break;
                    case "OptionTrader_DeleteOrder":
                        {
                            // MsgData is "price,callput,buysell". For example, "17500,C,2" clears
                            // CheckSellCall on the 17500 row. If the price does not parse it
                            // becomes 0, so only a row priced 0 could match. Fewer than three
                            // parts throw, and the error is logged.
                            string[] delete_info = MsgData.ToString().Split(',');
                            decimal price;
                            decimal.TryParse(delete_info[0], out price);
                            string callput = delete_info[1];
                            int buysell = int.Parse(delete_info[2]);
                            foreach (var data in Common.priceDatas)
                            {
                                if (data.Price == price)
                                {
                                    if (callput.ToLower() == "c")
                                    {
                                        if (buysell == 1)
                                        {
                                            data.CheckBuyCall = false;
                                        }
                                        else
                                        {
                                            data.CheckSellCall = false;
                                        }
                                    }
                                    else
                                    {
                                        if (buysell == 1)
                                        {
                                            data.CheckBuyPut = false;
                                        }
                                        else
                                        {
                                            data.CheckSellPut = false;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    // Clears all four selection flags on every strike row, with no price or side
                    // filter.
                    case "OptionTrader_DeleteAllOrder":
                        foreach (var price in Common.priceDatas)
                        {
                            price.CheckBuyCall = false;
                            price.CheckSellCall = false;
                            price.CheckBuyPut = false;
                            price.CheckSellPut = false;
                        }
                        break;
                    case "OptionTrader_UnSubSymbols":
                        {
                            List<string> unsubSymbols = MsgData as List<string>;
                            UnSubQuote(unsubSymbols);
                        }
                        break;
                    // Enabling applies to every row and all four actions, with no scenario check.
                    case "OptionTrader_EnableBuySell":
                        foreach (var data in Common.priceDatas)
                        {
                            data.EnableBuyCall = true;
                            data.EnableSellCall = true;
                            data.EnableBuyPut = true;
                            data.EnableSellPut = true;
                        }
                        break;
                    case "OptionTrader_DisableBuySell":
                        // Disabling is skipped entirely while noDisableCheckBox is set, and
                        // otherwise only applies when scenarioType is 1.
                        if (noDisableCheckBox) return;
                        if (Common.scenarioType == 1)     //group type
                        {
                            foreach (var data in Common.priceDatas)
                            {
                                data.EnableBuyCall = false;
                                data.EnableSellCall = false;
                                data.EnableBuyPut = false;
                                data.EnableSellPut = false;
                            }
                        }
                        break;
                    case "OptionTrader_SetATM":
                        // In M2 mode the leverage and premium refresh is skipped. The same check
                        // guards the HV_W26 case below.
                        if (Common.IsM2)
                            return;
                        UpdateLeverageAndPremiumRate();
                        break;
                    case "OptionTrader_ChangeExchange":
                        RestoreColumnSetting();
                        break;
                    case "OptionTrader_ChangeBarValue":
                        ChangeBarValue();
                        break;
                    case "OptionTrader_ClearBarValue":
                        foreach (var option in Common.optionDatasCall)
                        {
                            option.BarValue = 0;
                        }
                        foreach (var option in Common.optionDatasPut)
                        {
                            option.BarValue = 0;
                        }
                        break;
                    case "OptionTrader_UpdateHV_W26":
                        if (Common.IsM2)
                            return;
                        UpdateBreakEvenRate();
                        break;
                    // The header of price-grid column 3 is built from Common.left_day_option plus
                    // the localized "Day" word, not from MsgData. MsgData is only stored in
                    // enddate and Common.enddata.EndDateValue.
                    case "OptionTrader_ChangeHeaderEndDate":
                        enddate = MsgData.ToString();
                        string str = Common.left_day_option + Func.GetResource("OptionTrader.k0247", "Day").ToString();
                        dataGrid_Price.Columns[3].Header = str;
                        Common.enddata.EndDateValue = enddate;
                        break;
                    // Notifications from the option screen and the order manager are handled the
                    // same way, so both lead to the same queued recompute in UpdateWorkBuySellQty.
                    case "OptionTrader_UpdateWorkBuySellQty":
                    case "OrderManager_UpdateWorkBuySellQty":
                        AddUpdateWorkBuySellQtyQueue();
                        break;
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        #region 計算執行均價
        /// <summary>
        /// Averages the underlying price implied by put-call parity, (C − P)·e^(r·t) + K, over the
        /// pairs. list_call[i] and list_put[i] are paired by index, so the lists must line up by
        /// strike; a shorter put list throws here, uncaught. Only the call's strike is used as K.
        /// An empty call list returns 0.
        /// </summary>
        public decimal FindTargetPrice(List<OptionData> list_call, List<OptionData> list_put)
        {
            decimal target = 0;
            decimal total_value = 0;
            for(int i=0; i<list_call.Count; i++)
            {
                OptionData call = list_call[i];
                OptionData put = list_put[i];

                decimal call_value = 0;
                // Each premium comes from TradingPrice. When that is 0 or does not parse, the
                // bid/ask midpoint is used if both sides are non-zero, and ReferencePrice
                // otherwise. For example, an empty TradingPrice with Bid 10 and Ask 12 gives 11.
                // If ReferencePrice also fails to parse, the value stays 0.
                decimal.TryParse(call.TradingPrice, out call_value);
                if(call_value == 0)
                {                                
                    decimal Bid = 0;
                    decimal Ask = 0;
                    decimal.TryParse(call.Bid, out Bid);
                    decimal.TryParse(call.Ask, out Ask);
                    if (Bid != 0 && Ask != 0)
                    {
                        call_value = (Bid + Ask) / 2;
                    }
                    else
                    {
                        decimal.TryParse(call.ReferencePrice, out call_value);
                    }
                }

                // The put is priced the same way as the call.
                decimal put_value = 0;
                decimal.TryParse(put.TradingPrice, out put_value);
                if (put_value == 0)
                {
                    decimal Bid = 0;
                    decimal Ask = 0;
                    decimal.TryParse(put.Bid, out Bid);
                    decimal.TryParse(put.Ask, out Ask);
                    if (Bid != 0 && Ask != 0)
                    {
                        put_value = (Bid + Ask) / 2;
                    }
                    else
                    {
                        decimal.TryParse(put.ReferencePrice, out put_value);
                    }
                }

                // t and r are the same for every pair, and Math.Exp returns a double that is cast
                // to decimal. Worked example: C 120, P 80, K 17400, r 0.01, t 0.1 gives 40 ×
                // e^0.001 ≈ 40.04, so the term is about 17440.04.
                double t = Common.CalcTime(Common.select_left_day);
                double r = Common.market_rate;
                total_value += ((call_value - put_value) * (decimal)Math.Exp(r * t) + call.StrikePrice);
            }
            // The count check avoids a division by zero, so an empty input returns 0.
            if (list_call.Count != 0)
            {
                target = total_value / list_call.Count;
            }          
            return target;
        }
        #endregion

        #region set high value, low value

        /// <summary>
        /// Places high and low arrow markers on the strike rows. All four markers on every row are
        /// hidden first, in parallel over a ToList snapshot of dict_priceDatas. The walk then uses
        /// list_price in index order, and every price in it must be a key of dict_priceDatas.
        /// </summary>
        public void SetHighLowPrice (decimal high, decimal low) 
        {
            try
            {
                Parallel.ForEach(Common.dict_priceDatas.Values.ToList(),
                (priceData) =>
                {
                    priceData.HighVisibility1 = Visibility.Collapsed;
                    priceData.HighVisibility2 = Visibility.Collapsed;
                    priceData.LowVisibility1 = Visibility.Collapsed;
                    priceData.LowVisibility2 = Visibility.Collapsed;
                });
                //巡覽期權報價列，比對收盤解算報價高，指示箭頭
                if (high <= 0 || low <= 0)
                {
                    return; //都為0都表示無收盤解算報價，整條都不要顯示
                }
                bool setcheckhigh = false;
                bool setchecklow = false;
                // The range tests assume list_price ascends. High: an exact match shows
                // HighVisibility2 on that row; below the first price shows HighVisibility1 on the
                // first row; above the last shows HighVisibility2 on the last row; between two
                // prices shows HighVisibility1 on the upper row. Example: prices 100, 200, 300,
                // 400 and high 350 show HighVisibility1 on row 400.
                for (int i = 0; i < Common.list_price.Count; i++)
                {
                    decimal price = Common.list_price[i];
                    //H case
                    if (price == high)
                    {
                        Common.dict_priceDatas[price].HighVisibility2 = Visibility.Visible;
                    }
                    else if (i == 0)
                    {
                        if (high < price)
                        {
                            Common.dict_priceDatas[price].HighVisibility1 = Visibility.Visible;
                            setcheckhigh = true;
                        }
                    }
                    else if (i == Common.list_price.Count - 1)
                    {
                        if (price < high)
                        {
                            Common.dict_priceDatas[price].HighVisibility2 = Visibility.Visible;
                            setcheckhigh = true;
                        }
                    }
                    else
                    {
                        decimal next_price = Common.list_price[i + 1];
                        if (price < high && high < next_price)
                        {
                            Common.dict_priceDatas[next_price].HighVisibility1 = Visibility.Visible;
                            setcheckhigh = true;
                        }
                    }

                    //L case
                    if (price == low)
                    {
                        Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                    }
                    else if (i == 0)
                    {
                        if (low < price)
                        {
                            Common.dict_priceDatas[price].LowVisibility1 = Visibility.Visible;
                            setchecklow = true;
                        }
                    }
                    else if (i == Common.list_price.Count - 1)
                    {
                        if (price < low)
                        {
                            Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                            setchecklow = true;
                        }
                    }
                    else
                    {
                        decimal next_price = Common.list_price[i + 1];
                        if (price < low && low < next_price)
                        {
                            Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                            setchecklow = true;
                        }
                    }

                    // The walk stops early only when both markers came from range cases. Exact
                    // matches do not set these flags, so the loop then runs to the end.
                    if (setcheckhigh && setchecklow)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
