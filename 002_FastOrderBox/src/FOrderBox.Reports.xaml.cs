/*
 * Keeps in-memory indexes of execution reports from TradeAPI and turns them into per-price buy and
 * sell quantity totals that label and enable the cancel buttons, plus load-time setup and
 * right-click editing of the quick quantity buttons. TradeAPI_OnExecutionReport (one report) and
 * TradeAPI_OnReportReset (full reload) fill reportMap (id to report), reportMapbySymbol (key
 * "account,broker,symbol" to id to report) and reportMapbyPrice (same key, then display price,
 * then id). After a price bucket changes, CalBuySellQty recomputes that one level into the six
 * aggregate maps, so buckets must be updated before it runs. ReportUpdate is then queued on the
 * Dispatcher; it picks the keys for the selected account or account group and calls
 * ReportUpdateOrder, which sums mapBuyQty and mapSellQty into the button labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using QuasaVan;
using I4Framework;
using System.Windows.Controls.Primitives;
using System.Threading;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;
using System.Drawing;
using Microsoft.Win32;
using System.ComponentModel;
using LogStatus = I4Framework.Define.LogStatus;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// 回報當下作Map新增調整
        /// </summary>
        /// <param name="report"></param>
        private void CalBuySellQty(TCTradeWrapperAPILib.RPTExecutionReport report)
        {
            try
            {
                // Recomputes the totals of a single price level, the one at report.Price, from
                // whatever reports reportMapbyPrice currently files there, and writes them into
                // the six aggregate maps.
                string strPriceMapKey = "";
                string price = "0";
                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> map_PriceMap = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> map_P = null;
                // Same key format as every other map here, e.g. Account "A1", BrokerID "B2",
                // Symbol "TXF" gives "A1,B2,TXF".
                strPriceMapKey = report.Account + "," + report.BrokerID + "," + report.Symbol;

                // An unset limit price stops the method before anything is removed, so such a
                // report leaves all existing level totals untouched.
                if (report.Price == long.MinValue)
                {
                    Func.SystemLogger(LogStatus.Normal, this, "Report ID = " + report.ReportID + "report.Price <=0");
                    return;
                }
                // The level key is the display string from Util.ConvertToDisplay2, the same
                // conversion used for reportMapbyPrice bucket keys; both must agree or the bucket
                // lookup below misses.
                price = Util.ConvertToDisplay2(report.Symbol, report.Price);

                // The level is first cleared in all six maps; if no bucket is found below, or its
                // totals are all zero, the level stays absent and drops out of every later sum.
                if (mapBuyQty.ContainsKey(strPriceMapKey)) mapBuyQty[strPriceMapKey].Remove(price);
                if (mapBuyMatchQty.ContainsKey(strPriceMapKey))
                    mapBuyMatchQty[strPriceMapKey].Remove(price);
                if (mapSellQty.ContainsKey(strPriceMapKey)) mapSellQty[strPriceMapKey].Remove(price);
                if (mapSellMatchQty.ContainsKey(strPriceMapKey))
                    mapSellMatchQty[strPriceMapKey].Remove(price);
                if (mapBuyQty_L.ContainsKey(strPriceMapKey)) mapBuyQty_L[strPriceMapKey].Remove(price);
                if (mapSellQty_L.ContainsKey(strPriceMapKey)) mapSellQty_L[strPriceMapKey].Remove(price);

                // Only reports filed under this exact key and price string are counted; reports at
                // other prices are not read.
                if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P) && map_P.TryGetValue(price, out map_PriceMap))
                {
                    int buyQty = 0;
                    int sellQty = 0;
                    int matchbuyQty = 0;
                    int matchSellQty = 0;
                    int buyLimit = 0;
                    int sellLimit = 0;

                    // The bucket values are copied to a list before the loop, so the sum runs over
                    // a snapshot.
                    var list = map_PriceMap.Values.ToList();
                    foreach (TCTradeWrapperAPILib.RPTExecutionReport item in list)
                    {
                        // Side 1 feeds the buy totals and Side 2 the sell totals; reports with any
                        // other Side value add nothing.
                        if (item.Side == 1)
                        {
                            // LeavesQty is the resting quantity; OrderType 2 reports are also
                            // added to the separate limit total, so buyLimit never exceeds buyQty.
                            if (item.LeavesQty > 0)
                            {
                                buyQty += item.LeavesQty;
                                if (item.OrderType == 2)
                                {
                                    buyLimit += item.LeavesQty;
                                }
                            }
                            // CumQty is counted even when LeavesQty is zero, so a fully filled
                            // order still adds to the matched total.
                            if (item.CumQty > 0)
                            {
                                matchbuyQty += item.CumQty;
                            }
                        }
                        else if (item.Side == 2)
                        {
                            if (item.LeavesQty > 0)
                            {
                                sellQty += item.LeavesQty;
                                if (item.OrderType == 2)
                                {
                                    sellLimit += item.LeavesQty;
                                }
                            }
                            if (item.CumQty > 0)
                            {
                                matchSellQty += item.CumQty;
                            }
                        }
                    }
                    // Each key gets its inner dictionaries before the indexing below, which would
                    // otherwise throw on a missing key.
                    if (!mapBuyQty.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapBuyQty[strPriceMapKey] = map1;
                    }
                    if (!mapSellQty.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapSellQty[strPriceMapKey] = map1;
                    }
                    if (!mapBuyMatchQty.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapBuyMatchQty[strPriceMapKey] = map1;
                    }
                    if (!mapSellMatchQty.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapSellMatchQty[strPriceMapKey] = map1;
                    }
                    if (!mapBuyQty_L.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapBuyQty_L[strPriceMapKey] = map1;
                    }
                    if (!mapSellQty_L.ContainsKey(strPriceMapKey))
                    {
                        Dictionary<string, int> map1 = new Dictionary<string, int>();
                        mapSellQty_L[strPriceMapKey] = map1;
                    }
                    // Example: buy A with LeavesQty 3 and OrderType 2, buy B with LeavesQty 2 and
                    // CumQty 1, sell C with LeavesQty 0 and CumQty 4 give buyQty 5, buyLimit 3,
                    // matchbuyQty 1, and on the sell side 0, 0 and 4.
                    if (buyQty > 0 || matchbuyQty > 0)
                    {
                        // The price entry was removed above, so each level ends up holding just
                        // the fresh sum from this pass.
                        if (mapBuyQty[strPriceMapKey].ContainsKey(price))
                            mapBuyQty[strPriceMapKey][price] += buyQty;
                        else
                            mapBuyQty[strPriceMapKey][price] = buyQty;

                        if (mapBuyMatchQty[strPriceMapKey].ContainsKey(price))
                            mapBuyMatchQty[strPriceMapKey][price] += matchbuyQty;
                        else
                            mapBuyMatchQty[strPriceMapKey][price] = matchbuyQty;

                        if (mapBuyQty_L[strPriceMapKey].ContainsKey(price))
                            mapBuyQty_L[strPriceMapKey][price] += buyLimit;
                        else
                            mapBuyQty_L[strPriceMapKey][price] = buyLimit;
                    }
                    // The sell side is written whenever it has resting or matched quantity, so
                    // sell C above stores sellQty 0, sellLimit 0 and matchSellQty 4.
                    if (sellQty > 0 || matchSellQty > 0)
                    {
                        if (mapSellQty[strPriceMapKey].ContainsKey(price))
                            mapSellQty[strPriceMapKey][price] += sellQty;
                        else
                            mapSellQty[strPriceMapKey][price] = sellQty;

                        if (mapSellMatchQty[strPriceMapKey].ContainsKey(price))
                            mapSellMatchQty[strPriceMapKey][price] += matchSellQty;
                        else
                            mapSellMatchQty[strPriceMapKey][price] = matchSellQty;

                        if (mapSellQty_L[strPriceMapKey].ContainsKey(price))
                            mapSellQty_L[strPriceMapKey][price] += sellLimit;
                        else
                            mapSellQty_L[strPriceMapKey][price] = sellLimit;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; maps already changed before the exception stay as they
                // are.
                Func.SystemLogger(LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            string ReportID = strReportID;
            try
            {
                // A fresh report object is created for each callback and filled in by
                // GetReportData. The maps keep this instance, so it must never be reused between
                // calls.
                TCTradeWrapperAPILib.RPTExecutionReport arg = new TCTradeWrapperAPILib.RPTExecutionReport();
                TCTradeWrapperAPILib.RPTExecutionReport arg1 = null;
                // A return of 1 is handled as a new or updated report and -1 as a removal; any
                // other value changes no map but the UI refresh at the end is still queued.
                int ret = TradeAPI.GetReportData(0, ReportID, arg);
                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> map = null;

                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> map_P = null;
                string price = "";
                // The key comes from the freshly fetched report, so all map updates below use the
                // account, broker and symbol it now carries.
                string strPriceMapKey = arg.Account + "," + arg.BrokerID + "," + arg.Symbol;
                if (ret == 1)
                {//new or update
                    // reportMapbySymbol holds every report for the key whatever its ExecType,
                    // overwritten by id on each update.
                    if (reportMapbySymbol.ContainsKey(strPriceMapKey))
                    {
                        map = reportMapbySymbol[strPriceMapKey];
                    }
                    else
                    {
                        map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                        reportMapbySymbol[strPriceMapKey] = map;
                    }
                    map[strReportID] = arg;

                    // arg1 is the previous version of this report, still in reportMap; this block
                    // works out the old price level to take the report out of when its price
                    // changed.
                    if (reportMap.TryGetValue(strReportID, out arg1))
                    {
                        // For these order types the level is the old StopPrice, used only when
                        // StopPrice changed and the old value was set.
                        if (arg.OrderType == 3 || arg.OrderType == 4 || arg.OrderType == 5 || arg.OrderType == 6 || arg.OrderType == 12 ||
                            arg.OrderType == 13)
                        {
                            if (arg1.StopPrice != arg.StopPrice && arg1.StopPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg1.Symbol, arg1.StopPrice);
                            }
                        }
                        else if (arg.OrderType == 7 || arg.OrderType == 8)
                        {
                            // TouchPrice is read as item text; a failed parse leaves 0, not
                            // long.MinValue, so only an explicit MinValue leads to the
                            // TouchCondition fallback.
                            long oldPrice = 0;
                            long newPrice = 0;
                            long.TryParse(arg1.GetItemData("TouchPrice"), out oldPrice);
                            long.TryParse(arg.GetItemData("TouchPrice"), out newPrice);
                            
                            if (oldPrice == long.MinValue)
                            {
                                // The fallback is the last space-separated token of
                                // TouchCondition, kept as raw text only if it parses as a decimal;
                                // it is not passed through ConvertToDisplay2.
                                var touchs = arg1.TouchCondition.Split(' ');
                                if (touchs.Length > 0)
                                {
                                    decimal touchPrice = 0;
                                    if (decimal.TryParse(touchs[touchs.Length - 1], out touchPrice))
                                    {
                                        price = touchs[touchs.Length - 1];
                                    }
                                }
                            }
                            // The new report's condition is checked after the old one, so when
                            // both touch prices are unset the new report's token is the one used.
                            if (newPrice == long.MinValue)
                            {
                                var touchs = arg.TouchCondition.Split(' ');
                                if (touchs.Length > 0)
                                {
                                    decimal touchPrice = 0;
                                    if (decimal.TryParse(touchs[touchs.Length - 1], out touchPrice))
                                    {
                                        price = touchs[touchs.Length - 1];
                                    }
                                }
                            }

                            // A numeric change with a set old value overrides both fallbacks and
                            // names the old touch price's level.
                            if (oldPrice != newPrice && oldPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg1.Symbol, oldPrice);
                            }
                        }
                        else
                        {
                            // Other order types move levels only when the limit price changed; the
                            // old Price names the level, or the old StopPrice when Price was
                            // unset.
                            if (arg1.Price != arg.Price)
                            {
                                if (arg1.Price != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(arg1.Symbol, arg1.Price);
                                }
                                else if (arg1.StopPrice != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(arg1.Symbol, arg1.StopPrice);
                                }
                            }
                        }
                        // This only takes the report out of its old level; placing it at its new
                        // level happens in the ExecType branch below.
                        if (price != "")
                        {
                            if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                            {
                                if (map_P.TryGetValue(price, out map) && map.ContainsKey(strReportID))
                                {
                                    map.Remove(strReportID);                                    
                                }                                
                            }
                        }
                        // Cleared so the old level's string cannot be mistaken for the new price
                        // below.
                        price = "";
                    }
                    // Reports with these ExecType values are kept in a price bucket; any other
                    // ExecType takes the report out of every bucket in the else branch.
                    if (arg.ExecType == 0 || arg.ExecType == 13 || arg.ExecType == 11 || arg.ExecType == 4 || arg.ExecType == 6 || arg.ExecType == 16 || arg.ExecType == 20 || arg.ExecType == 23)
                    {                        
                        // Only Price is used for placement here, so with Price unset the string
                        // stays empty and the report is not moved.
                        if (arg.Price != long.MinValue)
                        {
                            price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                        }
                        if (price != "")
                        {
                            if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                            {
                                // Every bucket is swept so the report sits in at most one level:
                                // moving from "100" to "101" removes it from "100", and "101" gets
                                // the new object below.
                                foreach (string itemKey in map_P.Keys)
                                {
                                    map = map_P[itemKey];                                    
                                    if (map.ContainsKey(strReportID))
                                    {
                                        if (itemKey != price)
                                        {
                                            map.Remove(strReportID);
                                        } else
                                        {
                                            map[strReportID] = arg;
                                        }
                                    }
                                }

                                // Adds or replaces the report in its current level, creating the
                                // level when it is the first one at that price.
                                if (map_P.TryGetValue(price, out map))
                                {
                                    map[strReportID] = arg;
                                }
                                else
                                {
                                    map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                    map[strReportID] = arg;
                                    map_P[price] = map;
                                }

                            }
                            else
                            {
                                // First report for this key: both dictionary levels are created
                                // together.
                                map_P = new Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>>();
                                map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                map[strReportID] = arg;
                                map_P[price] = map;
                                reportMapbyPrice[strPriceMapKey] = map_P;
                            }
                        }
                        else
                        {
                            // Without a price the report is only refreshed in whichever bucket
                            // already holds it; it is not moved or added.
                            if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                            {
                                foreach (string itemKey in map_P.Keys)
                                {
                                    map = map_P[itemKey];
                                    if (map.ContainsKey(strReportID))
                                    {
                                        map[strReportID] = arg;                                        
                                    }
                                }
                            }
                        }

                        
                    }
                    else
                    {
                        // Both branches below end by removing the report id from every bucket of
                        // the key, whether or not a price was found.
                        if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                        {
                            if (arg.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                            }
                            if (price != "")
                            {
                                if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                                {
                                    foreach (string itemKey in map_P.Keys)
                                    {
                                        map = map_P[itemKey];
                                        if (map.ContainsKey(strReportID))
                                        {
                                            map.Remove(strReportID);
                                        }
                                    }
                                }

                                if (map_P.TryGetValue(price, out map) && map.ContainsKey(strReportID))
                                {
                                    map.Remove(strReportID);
                                }
                            }
                            else
                            {
                                if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                                {
                                    foreach (string itemKey in map_P.Keys)
                                    {
                                        map = map_P[itemKey];
                                        if (map.ContainsKey(strReportID))
                                        {
                                            map.Remove(strReportID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The old level is recomputed first, because the report may have just left it
                    // and its totals would otherwise stay stale; if arg1's Price is unset
                    // CalBuySellQty returns at once.
                    if (arg1 != null)
                    {
                        CalBuySellQty(arg1);
                    }
                    // The new level is recomputed after the buckets hold the new object.
                    CalBuySellQty(arg);
                    // reportMap is updated last so the next callback for this id finds this
                    // version as arg1.
                    reportMap[strReportID] = arg;
                }
                else if (ret == -1)
                {//Remove
                    // Takes the removed report out of the per-symbol map by its full id.
                    if (reportMapbySymbol.TryGetValue(strPriceMapKey, out map) && map.ContainsKey(strReportID))
                    {
                        map.Remove(strReportID);
                        reportMapbySymbol[strPriceMapKey] = map;
                    }
                    // On removal, the level to clear is worked out with the same price field the
                    // insert used: the limit price when set, with StopPrice or the touch price as
                    // the fallback for those order types.
                    if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                    {
                        // The price picked here follows the order type: Price then StopPrice for
                        // these types, TouchPrice then the TouchCondition token for 7 and 8, and
                        // Price alone for the rest.
                        if (arg.OrderType == 3 || arg.OrderType == 4 || arg.OrderType == 5 || arg.OrderType == 6 || arg.OrderType == 12 ||
                            arg.OrderType == 13)
                        {
                            if (arg.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                            }
                            else if (arg.StopPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, arg.StopPrice);
                            }
                        }
                        else if (arg.OrderType == 7 || arg.OrderType == 8)
                        {                            
                            long newPrice = 0;
                            // Unlike the update path, this requires a successful parse and a value
                            // other than long.MinValue before using TouchPrice.
                            if (long.TryParse(arg.GetItemData("TouchPrice"), out newPrice) && newPrice != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, newPrice);
                            }
                            else
                            {
                                var touchs = arg.TouchCondition.Split(' ');
                                if (touchs.Length > 0)
                                {
                                    decimal touchPrice = 0;
                                    if (decimal.TryParse(touchs[touchs.Length - 1], out touchPrice))
                                    {
                                        price = touchs[touchs.Length - 1];
                                    }
                                }
                            }
                        }
                        else if (arg.Price != long.MinValue)
                        {
                            price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                        }
                        // If no price was found the string is empty, and only a bucket stored
                        // under the empty string could match.
                        if (map_P.TryGetValue(price, out map) && map.ContainsKey(strReportID))
                        {
                            map.Remove(strReportID);
                        }
                    }

                    // The level is recomputed before the id leaves reportMap; CalBuySellQty reads
                    // only reportMapbyPrice, so this order does not change its result.
                    CalBuySellQty(arg);
                    if (reportMap.ContainsKey(strReportID))
                        reportMap.Remove(strReportID);
                }
                // The refresh is queued at ContextIdle, so it runs later on the Dispatcher thread
                // after the maps are changed; passing arg lets ReportUpdate ignore reports for
                // another symbol or account.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    ReportUpdate(arg);
                }));
            }
            catch (Exception e)
            {
                // Any exception is logged and the UI refresh for this report is not queued.
                Func.SystemLogger(LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 依回報更新總委託筆數、總委託數量
        /// </summary>
        /// <param name="report"></param>
        public void ReportUpdate(TCTradeWrapperAPILib.RPTExecutionReport report = null)
        {
            try
            {
                // With no symbol, or with Account and BrokerID both empty, the buttons and quote
                // list are reset instead of filtered.
                if (strSymbol == string.Empty || this.SelectedAccount.Account + this.SelectedAccount.BrokerID == "")
                {
                    ReportUpdateOrder(null);
                    ReportUpdateQuotelist();
                    return;
                }
                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> map = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> map_P = null;
                List<string> keys = new List<string>();
                // An account group is stored under "BrokerID-Account" with entries
                // "broker:account", turned into map keys with the order swapped: entry "B1:A9"
                // with symbol "TXF" gives "A9,B1,TXF". Entries without a colon are skipped.
                if (accountGroupDetail.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account))
                {
                    foreach (string item in accountGroupDetail[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account])
                    {
                        var arrKeys = item.Split(':');
                        if (arrKeys.Length > 1)
                        {
                            string broker = arrKeys[0];
                            string account = arrKeys[1];
                            keys.Add(account + "," + broker + "," + strSymbol);
                        }
                    }
                } else
                {
                    // Without a group only the selected account's own key is used.
                    keys.Add(this.SelectedAccount.Account + "," + this.SelectedAccount.BrokerID + "," + strSymbol);
                }
                

                // A null report means a full refresh; ReportUpdateOrder and ReportUpdateQuotelist
                // both run once per key, so a group with three members refreshes three times.
                if (report == null)
                {
                    foreach (string key in keys)
                    {
                        if (reportMapbyPrice != null)
                        {
                            if (reportMapbyPrice.TryGetValue(key, out map_P))
                            {
                                ReportUpdateOrder(map_P);
                            }
                            else
                            {
                                ReportUpdateOrder(null);
                            }
                        }
                        else
                        {
                            ReportUpdateOrder(null);
                        }
                        ReportUpdateQuotelist();
                    }
                    return;
                }

                // Reports for another symbol, or for an account outside the selection or group,
                // cause no refresh.
                if (strSymbol != report.Symbol) return;
                if (!keys.Contains(report.Account + "," + report.BrokerID + "," + report.Symbol)) return;
                foreach (string key in keys)
                {
                    if (reportMapbyPrice != null)
                    {
                        if (reportMapbyPrice.TryGetValue(key, out map_P))
                        {
                            ReportUpdateOrder(map_P);
                        }
                        else
                        {
                            ReportUpdateOrder(null);
                        }
                    }
                    else
                    {
                        ReportUpdateOrder(null);
                    }

                    // The quote list is refreshed only for keys that have at least one report in
                    // reportMapbySymbol.
                    if (reportMapbySymbol != null && reportMapbySymbol.TryGetValue(key, out map))
                    {
                        ReportUpdateQuotelist();
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with a null source rather than this control.
                Func.SystemLogger(LogStatus.Error, null, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }        

        /// <summary>
        /// 總委託筆數、總委託數量
        /// </summary>
        public void ReportUpdateOrder(Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> report = null)
        {
            try
            {
                int nBuyOrder = 0;
                int nSellOrder = 0;

                // With no account or symbol all three cancel buttons are disabled and show their
                // plain labels.
                if (this.SelectedAccount == null || strSymbol == string.Empty)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            btn_CancelSell.IsEnabled = false;
                            // k004 labels the sell-side cancel button, k001 the buy side and k002
                            // the cancel-all button; the same resources are reused below with a
                            // count suffix.
                            btn_CancelSell.Content = (Func.GetResource("FastOrderBox.k004") as String).ToString();

                            btn_CancelBuy.IsEnabled = false;
                            btn_CancelBuy.Content = (Func.GetResource("FastOrderBox.k001") as String).ToString();

                            btn_CancelALL.IsEnabled = false;
                            btn_CancelALL.Content = (Func.GetResource("FastOrderBox.k002") as String).ToString();
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(LogStatus.Error, this, err.Message + System.Environment.NewLine + err.StackTrace);
                        }
                    }));
                    return;
                }

                Dictionary<string, int> map = null;
                List<string> keys = new List<string>();
                // Builds the same key list as ReportUpdate, so a group's totals cover every member
                // account.
                if (accountGroupDetail.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account))
                {
                    foreach (string item in accountGroupDetail[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account])
                    {
                        var arrKeys = item.Split(':');
                        if (arrKeys.Length > 1)
                        {
                            string broker = arrKeys[0];
                            string account = arrKeys[1];
                            keys.Add(account + "," + broker + "," + strSymbol);
                        }
                    }
                } else
                {
                    keys.Add(this.SelectedAccount.Account + "," + this.SelectedAccount.BrokerID + "," + strSymbol);
                }
                

                // The totals sum the resting LeavesQty of every price level of every key, so the
                // figure shown is open quantity, not a count of orders.
                foreach (string key in keys)
                {
                    if (mapBuyQty.TryGetValue(key, out map))
                    {
                        // Values are copied to a list before summing.
                        foreach (int qty in map.Values.ToList())
                        {
                            nBuyOrder += qty;
                        }
                    }
                    if (mapSellQty.TryGetValue(key, out map))
                    {
                        foreach (int qty in map.Values.ToList())
                        {
                            nSellOrder += qty;
                        }
                    }

                }               

                // The totals are computed on the calling thread and captured by the delegate,
                // which applies them on the Dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        // Example: buy 5 and sell 3 give the sell button "(3)", the buy button
                        // "(5)" and cancel-all "(8)"; a side with 0 is disabled and keeps its
                        // plain label.
                        if (nSellOrder > 0)
                        {
                            btn_CancelSell.IsEnabled = true;
                            btn_CancelSell.Content = (Func.GetResource("FastOrderBox.k004") as String).ToString() + "(" + nSellOrder.ToString() + ")";
                        }
                        else
                        {
                            btn_CancelSell.IsEnabled = false;
                            btn_CancelSell.Content = (Func.GetResource("FastOrderBox.k004") as String).ToString();
                        }
                        if (nBuyOrder > 0)
                        {
                            btn_CancelBuy.IsEnabled = true;
                            btn_CancelBuy.Content = (Func.GetResource("FastOrderBox.k001") as String).ToString() + "(" + nBuyOrder.ToString() + ")";
                        }
                        else
                        {
                            btn_CancelBuy.IsEnabled = false;
                            btn_CancelBuy.Content = (Func.GetResource("FastOrderBox.k001") as String).ToString();
                        }
                        if (nBuyOrder > 0 || nSellOrder > 0)
                        {
                            btn_CancelALL.IsEnabled = true;
                            btn_CancelALL.Content = (Func.GetResource("FastOrderBox.k002") as String).ToString() + "(" + (nBuyOrder + nSellOrder).ToString() + ")";
                        }
                        else
                        {
                            btn_CancelALL.IsEnabled = false;
                            btn_CancelALL.Content = (Func.GetResource("FastOrderBox.k002") as String).ToString();
                        }
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(LogStatus.Error, this, err.Message + System.Environment.NewLine + err.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        #region Template
        /// <summary>
        /// The override has an empty body, so applying the template runs no logic here.
        /// </summary>
        public override void OnApplyTemplate()
        {
        }
        #endregion

        private void TradeAPI_OnReportReset()
        {
            
            // Without a TradeAPI instance the reset leaves all maps as they are.
            if (TradeAPI == null) return;
            try
            {
                // The three report indexes are emptied before the reload; the six aggregate maps
                // are not cleared here, only recomputed level by level through CalBuySellQty
                // below.
                reportMap.Clear();
                reportMapbySymbol.Clear();
                reportMapbyPrice.Clear();

                TCTradeWrapperAPILib.RPTReports reportlist = new TCTradeWrapperAPILib.RPTReports();

                // Mode 3 fills reportlist with the ids of all current reports; each one is then
                // fetched with mode 0, as in the live callback.
                TradeAPI.GetReportData(3, "", reportlist);
                
                Func.SystemLogger(LogStatus.Normal, this, "[TradeAPI_OnReportReset] reports.Count = " + reportlist.Count);

                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> map = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> map_P = null;

                for (int i = 0; i < reportlist.Count; i++)
                {                    
                    string strReportID = reportlist.GetReportID(i);
                    // ReportID is the part before the first '-', e.g. "12345-2" gives "12345"; it
                    // is used only when removing from reportMapbySymbol below, and the full id is
                    // used everywhere else.
                    string ReportID = strReportID.Split('-')[0];
                    TCTradeWrapperAPILib.RPTExecutionReport arg = new TCTradeWrapperAPILib.RPTExecutionReport();

                    var ret = TradeAPI.GetReportData(0, strReportID, arg);
                    string price = "";
                    string strPriceMapKey = arg.Account + "," + arg.BrokerID + "," + arg.Symbol;
                    if (ret == 1)
                    {
                        // Order matters: the report goes into reportMap, reportMapbySymbol and its
                        // price bucket before CalBuySellQty reads the bucket.
                        reportMap[strReportID] = arg;

                        if (reportMapbySymbol.TryGetValue(strPriceMapKey, out map))
                        {
                            map[strReportID] = arg;
                            reportMapbySymbol[strPriceMapKey] = map;
                        }
                        else
                        {
                            map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                            map[strReportID] = arg;
                            reportMapbySymbol[strPriceMapKey] = map;
                        }

                        // This list matches the one in TradeAPI_OnExecutionReport.
                        if (arg.ExecType == 0 || arg.ExecType == 13 || arg.ExecType == 11 || arg.ExecType == 4 || arg.ExecType == 6 || arg.ExecType == 16 || arg.ExecType == 20 || arg.ExecType == 23)
                        {

                            // With Price unset the string stays empty and the report is filed
                            // under the empty-string level, unlike the live callback, which does
                            // not place it; CalBuySellQty returns early for such reports.
                            if (arg.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                            }

                            if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                            {
                                if (map_P.TryGetValue(price, out map))
                                {
                                    map[strReportID] = arg;
                                    map_P[price] = map;
                                    reportMapbyPrice[strPriceMapKey] = map_P;
                                }
                                else
                                {
                                    map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                    map[strReportID] = arg;
                                    map_P[price] = map;
                                    reportMapbyPrice[strPriceMapKey] = map_P;
                                }

                            }
                            else
                            {
                                map_P = new Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>>();
                                map = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
                                map[strReportID] = arg;
                                map_P[price] = map;
                                reportMapbyPrice[strPriceMapKey] = map_P;
                            }

                            
                        }
                        else
                        {
                            // Other ExecType values are removed only from the bucket at their own
                            // Price, with no sweep of all levels.
                            if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                            {
                                if (arg.Price != long.MinValue)
                                {
                                    price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                                }
                                if (map_P.TryGetValue(price, out map) && map.ContainsKey(strReportID))
                                {
                                    map.Remove(strReportID);
                                }
                            }
                        }

                        // A level is recomputed each time one of its reports is added, so its
                        // totals are complete after the last report at that price.
                        CalBuySellQty(arg);
                    }
                    else if (ret == -1)
                    {
                        // Removal here uses the shortened id, while the price bucket and reportMap
                        // use the full id.
                        if (reportMapbySymbol.TryGetValue(strPriceMapKey, out map) && map.ContainsKey(ReportID))
                        {
                            map.Remove(ReportID);
                            reportMapbySymbol[strPriceMapKey] = map;
                        }

                        if (reportMapbyPrice.TryGetValue(strPriceMapKey, out map_P))
                        {
                            if (arg.Price != long.MinValue)
                            {
                                price = Util.ConvertToDisplay2(arg.Symbol, arg.Price);
                            }

                            if (map_P.TryGetValue(price, out map) && map.ContainsKey(strReportID))
                            {
                                map.Remove(strReportID);
                            }
                        }
                        CalBuySellQty(arg);
                        if (reportMap.ContainsKey(strReportID))
                            reportMap.Remove(strReportID);
                    }
                }

                // One full refresh is queued after the whole list is processed, with no report so
                // every key of the selection is redrawn.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    ReportUpdate();
                }));

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// use in wpf LightSpeed window header align
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        private static System.Windows.Controls.Image GetImageBtn(System.Windows.DependencyObject dep)
        {
            // Depth-first search: children are visited in order and each child's subtree is
            // searched before the next sibling, so the first Image met is returned, or null when
            // there is none.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(dep, i);
                if (child != null && child is System.Windows.Controls.Image)
                {
                    return child as System.Windows.Controls.Image;
                }
                else
                {
                    System.Windows.Controls.Image resultChild = GetImageBtn(child);
                    if (resultChild != null)
                        return resultChild;
                }
            }
            return null;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can be raised more than once; isloaded is set after the catch, so setup
                // runs at most once even when it fails partway.
                if (isloaded) return;
                SettingFontSize();
                // The first Image in the grid's visual tree gets the left and right click handlers
                // of the compress button.
                System.Windows.Controls.Image compress_Btn = GetImageBtn(myDataGrid);
                if (compress_Btn != null)
                {
                    compress_Btn.MouseLeftButtonDown += new MouseButtonEventHandler(btn_compress_MouseLeftButtonDown);
                    compress_Btn.MouseRightButtonDown += new MouseButtonEventHandler(btn_compress_MouseRightButtonDown);
                    // The dark theme swaps that image for the white icon, and the six quantity
                    // buttons get the ButtonSquare style below.
                    if (AppExtendedResources == "Dark")
                    {                        
                        compress_Btn.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + @"/Dictionaries/Images/compress0_white.png", System.Drawing.Imaging.ImageFormat.Png);
                    }
                }

                if (AppExtendedResources == "Dark")
                {
                    btn_1.Style = Func.GetResource("ButtonSquare") as Style;
                    btn_5.Style = Func.GetResource("ButtonSquare") as Style;
                    btn_10.Style = Func.GetResource("ButtonSquare") as Style;
                    btn_20.Style = Func.GetResource("ButtonSquare") as Style;
                    btn_50.Style = Func.GetResource("ButtonSquare") as Style;
                    btn_100.Style = Func.GetResource("ButtonSquare") as Style;
                }
                // SetData runs with the stored account, broker and symbol before Connect.
                SetData(m_account, m_brokerid, strSymbol);
                Connect();
                //取Trading 的Window 屬性值，若尚未用Function 改過WindowTitle 名稱，則進入使用修改窗口
                if (Func.GetAppCommonProperty("FastOrderWindow_isWindowTitleNotChanged", "0").ToString() == "0")
                {
                    changeWindowTitle();
                }
                // Thanks to the isloaded guard the Closing handler is attached once per control.
                Window.GetWindow(this).Closing += new CancelEventHandler(Window_Closing);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            isloaded = true;
        }

        /// <summary>
        /// 按著右鍵 Key in data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tags "1" to "6" pair each quantity button with textBox_qty1 to textBox_qty6; any
                // other tag opens no editor.
                if ((sender as Button).Tag != null)
                {
                    switch ((sender as Button).Tag.ToString())
                    {
                        case "1":
                            // The editor is prefilled with the button's current Content, shown,
                            // focused and fully selected, so typing replaces the old quantity.
                            textBox_qty1.Text = (sender as Button).Content.ToString();
                            textBox_qty1.Visibility = Visibility.Visible;
                            textBox_qty1.Focus();
                            textBox_qty1.SelectAll();
                            break;
                        case "2":
                            textBox_qty2.Text = (sender as Button).Content.ToString();
                            textBox_qty2.Visibility = Visibility.Visible;
                            textBox_qty2.Focus();
                            textBox_qty2.SelectAll();
                            break;
                        case "3":
                            textBox_qty3.Text = (sender as Button).Content.ToString();
                            textBox_qty3.Visibility = Visibility.Visible;
                            textBox_qty3.Focus();
                            textBox_qty3.SelectAll();
                            break;
                        case "4":
                            textBox_qty4.Text = (sender as Button).Content.ToString();
                            textBox_qty4.Visibility = Visibility.Visible;
                            textBox_qty4.Focus();
                            textBox_qty4.SelectAll();
                            break;
                        case "5":
                            textBox_qty5.Text = (sender as Button).Content.ToString();
                            textBox_qty5.Visibility = Visibility.Visible;
                            textBox_qty5.Focus();
                            textBox_qty5.SelectAll();
                            break;
                        case "6":
                            textBox_qty6.Text = (sender as Button).Content.ToString();
                            textBox_qty6.Visibility = Visibility.Visible;
                            textBox_qty6.Focus();
                            textBox_qty6.SelectAll();
                            break;
                    }
                }
                // The press is marked handled for every tag, so the right-button press goes no
                // further than this handler.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
