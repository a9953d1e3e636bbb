/*
 * Connects the strategy order panel to the quote feed and keeps each order leg's prices, Greeks
 * and margin current. On load it obtains the QuoteAPI and QuoteAdvAPI objects, wires their
 * handlers, and keeps sending the custom Greeks setting from a worker thread until QuoteAPI
 * exists. QuoteAPI_OnQuoteData turns each Greeks update into a per-leg GreeksList, checks every
 * option leg's price curve against the shared TCore range before posting redraw messages, and then
 * writes formatted Greeks to the legs; plain quotes copy display prices instead. Margin replies
 * arrive through QuoteAPI_OnSetTopic, and ReSendOrder rebuilds the order, chart and analysis state
 * by posting messages. Handlers that change OrderData lock Common.orderDatas.
 */
using Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Timers;
using I4Framework;
using QuasaVan;
using TCQuoteAdvAPILib;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using Newtonsoft.Json;
using TCQuoteWrapperAPILib;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows;
using static I4Framework.Define;

namespace OptionTrader
{
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        #region 視窗事件
        /// <summary>
        /// Runs when the control is loaded and does all feed setup for the panel. The analysis
        /// button check comes first in both cases, but the else branch below collapses the button
        /// again, so with m_registerMessage false it stays hidden whatever StrategyAnalysis says.
        /// The try covers only this thread; exceptions raised inside the two worker delegates are
        /// not caught here.
        /// </summary>
        private void StrategyOrder_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The analysis button is shown only when the StrategyAnalysis property is "1".
                if (Func.GetAppCommonProperty("StrategyAnalysis", "0").ToString() == "1")
                {
                    this.btn_Analysis.Visibility = System.Windows.Visibility.Visible;
                }

                #region 風險指標Greeks
                // When m_registerMessage is set, each API object is created only while its field
                // is still null, so loading the control again after both fields are set adds no
                // second set of handlers.
                if (m_registerMessage)
                {
                    if (QuoteAPI == null)
                    {
                        // QuoteAPI is fetched on a worker thread, and the Greeks subscriber thread
                        // below polls for it every 100 ms.
                        Thread thGetOrderHistory = new Thread(delegate ()
                        {
                            // The three handlers are attached before the instance is stored in
                            // QuoteAPI, so the Greeks thread below, which stops polling as soon as
                            // QuoteAPI is non-null, does not see an instance whose OnQuoteData
                            // handler is not yet wired.
                            TCQuoteAPIEx api = Common.GetQuoteAPI();
                            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                            api.OnQuoteData += QuoteAPI_OnQuoteData;
                            // OnSetTopic delivers the RETURN_USEDMARGIN replies that
                            // QuoteAPI_OnCommandMsg subscribes to.
                            api.OnSetTopic += QuoteAPI_OnSetTopic;
                            QuoteAPI = api;
                        });
                        // The thread is started and not joined, so StrategyOrder_Loaded returns
                        // before QuoteAPI is set, and code that reads QuoteAPI has to allow for
                        // null until then.
                        thGetOrderHistory.Start();
                    }

                    //实时风险指标
                    if (QuoteAdvAPI == null)
                    {
                        // Unlike QuoteAPI, QuoteAdvAPI is fetched on the loading thread, so it is
                        // already set when the settings thread below first calls
                        // SetCustomGreeksSetting.
                        QuoteAdvAPI = Common.GetQuoteAdvAPI();
                        // Its command handler sends the same Greeks setting again when the server
                        // answers with TC_ERRNO_RESP_GREEKSDATA_USERING.
                        QuoteAdvAPI.OnCommandMsg += QuoteAdvAPI_OnCommandMsg;
                        //订阅选用的试算公式
                        Thread thQuoteAdvAPI = new Thread(delegate ()
                        {
                            // SetCustomGreeksSetting is sent again on every pass until QuoteAPI is
                            // available. A single early call could be lost, so repeating it keeps
                            // the subscription alive. The handler is attached only once, at the
                            // moment the loop breaks.
                            while (true)
                            {
                                //重複初始化，會訂不到，所以改成持續送
                                string setting = new JObject
                                { ["GreeksType"] = Common.TCoreGreeksType, ["PriceType"] = 0.0, ["Interval"] = 2.0, ["ChgIV"] = 0.0, ["ChgEndDate"] = 0.0 }
                                .ToString(Newtonsoft.Json.Formatting.None, null);
                                // GreeksType in this setting is Common.TCoreGreeksType, the same
                                // value QuoteAPI_OnQuoteData uses to filter incoming Greeks, so
                                // changing one without the other makes every update be ignored.
                                QuoteAdvAPI.SetCustomGreeksSetting(setting);
                                if (QuoteAPI != null)
                                {
                                    // Attaching the handler inside the loop just before break
                                    // means it is added exactly once per thread run, however many
                                    // times the setting was sent.
                                    QuoteAdvAPI.OnGreeksListUpadte += new TCQuoteAdvAPILib._DTMQuoteAdvAPIEvents_OnGreeksListUpadteEventHandler(QuoteAdvAPI_OnGreeksListUpadte);
                                    break;
                                }
                                else
                                {
                                    // The setting is resent about every 100 ms; if QuoteAPI takes
                                    // one second to appear, it goes out about eleven times, at 0,
                                    // 100 and so on up to 1000 ms.
                                    Thread.Sleep(100);
                                }
                            }
                        });
                        // As with the QuoteAPI thread, this one is not joined, and the loading
                        // method returns while the loop may still be running.
                        thQuoteAdvAPI.Start();
                    }
                }
                #endregion
                else
                {
                    //如果使用非主版登入，就不可以顯示這項資訊
                    this.btn_Analysis.Visibility = System.Windows.Visibility.Collapsed;
                    this.btn_NewOrder.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace and not rethrown, so a failure
                // leaves the control loaded with whatever setup ran before it.
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The handler is attached only as a subscription hook. The list payload is ignored, and
        /// the Greeks arrive through QuoteAPI_OnQuoteData.
        /// </summary>
        private void QuoteAdvAPI_OnGreeksListUpadte(string GreeksList)
        {

        }
        #endregion

        #region OnCommandMsg
        /// <summary>
        /// Handles command messages from QuoteAdvAPI. Only response-type messages with the code
        /// TC_ERRNO_RESP_GREEKSDATA_USERING do anything: the Greeks setting is sent again and the
        /// parameter string is logged at debug level. Every other type or code is ignored, and
        /// exceptions are logged instead of being passed to the caller.
        /// </summary>
        private void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)ConstnatValues.TC_CMD_MSGTYPE_RESPONSE)
                {
                    if (MsgCode != 0)
                        if (MsgCode == (int)ErrorCodeValues.TC_ERRNO_RESP_GREEKSDATA_USERING)
                        {
                            // The setting is rebuilt here with the same five fields and values as
                            // in the loader thread; if one copy changes, the other must change
                            // with it, or the two sends ask for different settings.
                            string strParam = new JObject
                            { ["GreeksType"] = Common.TCoreGreeksType, ["PriceType"] = 0.0, ["Interval"] = 2.0, ["ChgIV"] = 0.0, ["ChgEndDate"] = 0.0 }
                            .ToString(Newtonsoft.Json.Formatting.None, null);
                            QuoteAdvAPI.SetCustomGreeksSetting(strParam);
                            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAdvAPI_OnCommandMsg] param =" + strParam });
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles command messages from QuoteAPI. A response message whose code passes both checks
        /// subscribes to the RETURN_USEDMARGIN topic, and the replies come back through
        /// QuoteAPI_OnSetTopic, which raises each leg's Margin. Other messages are ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)ConstnatValues.TC_CMD_MSGTYPE_RESPONSE)
                {
                    if (MsgCode != 0)
                        if (MsgCode == (int)ErrorCodeValues.TC_SUCCESS)
                        {
                            // The topic name must match the string tested in QuoteAPI_OnSetTopic,
                            // or replies arrive but are only logged.
                            QuoteAPI.TopicSub("RETURN_USEDMARGIN");
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region OnQuoteData
        /// <summary>
        /// Handles two kinds of feed data. For option Greeks it first rebuilds GreeksList for the
        /// matching TC.O legs, then checks every option leg's scanned price set against the TCore
        /// range and either posts redraw messages or returns early; only after that are the
        /// single-point Greeks formatted and written to the matching legs. For plain quotes it
        /// copies display prices into the legs of the matching symbol. All OrderData writes happen
        /// under a lock on Common.orderDatas, and any exception is logged and swallowed.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Greeks updates take this branch, and price quotes take the else-if at the end.
                if (DataType == (int)ConstnatValues.TC_DATA_TYPE_OPTION_GREEKS)
                {
                    // A payload of another type throws an InvalidCastException here, which the
                    // outer catch logs, and the update is dropped.
                    OptionGreeks optionGreeks = (OptionGreeks)QuoteData;
                    // Updates computed with a different GreeksType are ignored, so only results
                    // for the setting sent by this panel reach the legs.
                    if (optionGreeks.GreeksType != null && optionGreeks.GreeksType == Common.TCoreGreeksType)
                    {
                        if (!false)
                        {
                            #region 自定义指定合约风险指标。利用取得的合约Greeks 建立GreeksList
                            // This lock covers both the list rebuild and the completeness check,
                            // so no other handler here that locks Common.orderDatas can change a
                            // leg between the two passes. It is released before the display
                            // strings are built and taken again further down.
                            lock (Common.orderDatas)
                            {
                                // Starts true and is cleared by any option leg whose list is
                                // missing or fails the range check; only a true value leads to the
                                // redraw messages.
                                Boolean check_needdraw_positionpl = true;
                                // Each leg of a TC.O option symbol gets a GreeksList built from
                                // this update. The list's positions are fixed, and readers such as
                                // the price scan below index into it directly, so items must not
                                // be inserted, removed or reordered.
                                foreach (OrderData orderData in Common.orderDatas.Cast<OrderData>().ToList())//0:val StrPos N1 IV BIV SIV PIV N2 Gamma Vega Theta N3 跟CONN N4 只有上下界
                                {
                                    // Legs whose symbol lacks the TC.O prefix never get a
                                    // GreeksList from this code, and the null check in the second
                                    // pass also tests the prefix, so such legs do not hold back
                                    // the redraw.
                                    if (orderData.Symbol == optionGreeks.Symbol && orderData.Symbol.StartsWith("TC.O"))
                                    {
                                        // The finished list has 2801 items: 11 header items at
                                        // positions 0 to 10, 990 from the first loop at positions
                                        // 11 to 1000, and 1800 from the second loop at positions
                                        // 1001 to 2800. Header position 8 holds
                                        // Common.target_price at the time of the update, not a
                                        // feed value.
                                        List<decimal> tlist = new List<decimal>();
                                        tlist.Add(0);
                                        // Every raw field is a fixed-point long scaled by 10^10,
                                        // and long.MinValue marks a missing value, which is stored
                                        // as 0 here. Delta and each j==1 slot are divided by a
                                        // further 100, so a raw 5,000,000,000,000 becomes 5.
                                        tlist.Add(optionGreeks.Delta == long.MinValue ? 0 : (decimal)optionGreeks.Delta / 10000000000 / 100);
                                        tlist.Add(optionGreeks.Gamma == long.MinValue ? 0 : (decimal)optionGreeks.Gamma / 10000000000);
                                        tlist.Add(optionGreeks.Vega == long.MinValue ? 0 : (decimal)optionGreeks.Vega / 10000000000);
                                        tlist.Add(optionGreeks.Theta == long.MinValue ? 0 : (decimal)optionGreeks.Theta / 10000000000);
                                        // Header positions 0, 5, 7 and 10 are fixed zeros, while
                                        // positions 6 and 9 hold raw indices 6 and 9 scaled by
                                        // 10^10.
                                        tlist.Add(0);
                                        tlist.Add(optionGreeks.GetValueFromIndex(6) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(6) / 10000000000);//6:valueatirsk
                                        tlist.Add(0);
                                        tlist.Add(Common.target_price);//8:valueatstock
                                        // This read is only a leftover initial value, because tval
                                        // is reassigned before every use in the loops below.
                                        long tval = optionGreeks.GetValueFromIndex(8);
                                        tlist.Add(optionGreeks.GetValueFromIndex(9) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(9) / 10000000000);
                                        tlist.Add(0);
                                        // Indices 1..990 go into the list in order. The first 12
                                        // items are added before the loop, so raw index i sits at
                                        // list position i + 11.
                                        for (int i = 1; i <= 990; i++)//1~990 變為一個List
                                        {
                                            // j is i mod 10, so j values 5, 7 and 0 fall to the
                                            // final else. Because the header holds 11 items, raw
                                            // index i lands at list position i + 10: raw 1 at 11,
                                            // raw 88 at 98, raw 990 at 1000.
                                            var j = i % 10;
                                            // Apart from the extra division by 100 for j == 1 and
                                            // the zero check at i == 88, every branch in this
                                            // chain applies the same 10^10 scaling, so the
                                            // branches differ only in their labels.
                                            if (j == 1)
                                            {
                                                // Example: a raw value of 3,000,000,000,000 at i =
                                                // 11 becomes 3 here, where the same raw value in any
                                                // other slot would give 300.
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000 / 100);
                                            }
                                            else if (j == 2)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                            else if (j == 3)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//P&L
                                            }
                                            else if (j == 4)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                            else if (j == 6)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }                                            
                                            else if (j == 8)
                                            {
                                                // tval holds the raw long, so the i == 88 test sees
                                                // the unscaled value: a raw 0 drops the update,
                                                // while long.MinValue (missing) is stored as 0 and
                                                // lets the update continue.
                                                tval = optionGreeks.GetValueFromIndex(i);
                                                // Index 88 is the first margin slot that the shown
                                                // checks look at. If it is exactly 0, the whole
                                                // update is dropped before GreeksList is assigned,
                                                // which leaves this leg's list as it was.
                                                if (i == 88 && tval == 0)//資金是0 就return不處理
                                                {
                                                    // The return leaves both the lock and the whole
                                                    // handler, so the display fields further down are
                                                    // not updated either. Legs earlier in
                                                    // Common.orderDatas that share this symbol have
                                                    // already received their new list by this point.
                                                    return;
                                                }
                                                tlist.Add(tval == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//initmargin
                                            }
                                            else if (j == 9)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//價值
                                            }
                                            else
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                        }
                                        // Indices 1001..2800 go into the list after the 990 from
                                        // the first loop, so raw index i sits at list position i -
                                        // 999. For example, raw 1008 lands at position 9.
                                        for (int i = 1001; i <= 2800; i++)//1001~2800 變為一個List
                                        {
                                            // j runs from 1 to 1800, and only j % 10 selects the
                                            // branch. The header and the first loop together hold
                                            // 1001 items, so raw index i lands at list position i:
                                            // raw 1001 at 1001, raw 1008 at 1008, raw 2800 at
                                            // 2800.
                                            var j = i - 1000;//訂閱0.1~0.9 的Greek值
                                            // As in the first loop, only the j % 10 == 1 slots get
                                            // the extra division by 100, and the zero-margin
                                            // return has no counterpart in this loop.
                                            if (j % 10 == 1)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000 / 100);
                                            }
                                            else if (j % 10 == 2)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                            else if (j % 10 == 3)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//P&L
                                            }
                                            else if (j % 10 == 4)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                            else if (j % 10 == 6)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                            else if (j % 10 == 8)
                                            {
                                                // These j % 10 == 8 slots, raw 1008, 1018 and so on
                                                // up to 2798, are the positions the price scan below
                                                // reads back as underlying prices.
                                                tval = optionGreeks.GetValueFromIndex(i);
                                                tlist.Add(tval == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//initmargin
                                            }
                                            else if (j % 10 == 9)
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);//價值
                                            }
                                            else
                                            {
                                                tlist.Add(optionGreeks.GetValueFromIndex(i) == long.MinValue ? 0 : (decimal)optionGreeks.GetValueFromIndex(i) / 10000000000);
                                            }
                                        }
                                        // A new list replaces the old one and the old one is not
                                        // changed in place, so a reader holding the previous
                                        // reference still has a complete list.
                                        orderData.GreeksList = tlist;
                                    }
                                }
                                // Both bounds use Math.Round's default banker's rounding, the same
                                // as the scanned prices, so the equality test compares like with
                                // like. With two digits, 100.125 becomes 100.12 and 100.135
                                // becomes 100.14.
                                decimal max_price = Math.Round(Common.max_TCore, Common.tick_size_len_underlying);
                                decimal min_price = Math.Round(Common.min_TCore, Common.tick_size_len_underlying);
                                // Stays empty unless some leg passes the range check; an empty
                                // list means no redraw even when the flag is still true.
                                List<decimal> tmplist_S2 = new List<decimal>();
                                // This pass looks at every leg, not only those matching the
                                // update's symbol, so legs filled by earlier updates still count
                                // toward the redraw decision.
                                foreach (OrderData orderData in Common.orderDatas)
                                {
                                    // Any option leg with no list yet holds back the redraw. The
                                    // code then returns without refreshing the displayed Greeks
                                    // for this update.
                                    if (orderData.GreeksList == null && orderData.Symbol.StartsWith("TC.O"))
                                    {
                                        Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] GreeksList is null " + orderData.Symbol });
                                        check_needdraw_positionpl = false;
                                        // The break stops the pass at the first missing option
                                        // list, so legs after it are neither checked nor
                                        // unsubscribed in this update.
                                        break;
                                    }
                                    else if (orderData.GreeksList != null)
                                    {
                                        List<decimal> tmplist_S = new List<decimal>();
                                        // This scan reads list positions 1008, 1018, ... up to
                                        // 2798. These are raw indices 2007 and onward, at every
                                        // tenth index, and each value is treated as an underlying
                                        // price. Zero and duplicate prices are skipped, so that
                                        // the set matches the rounded TCore price range below.
                                        for (int i = 1008; i <= 2800; i = i + 10)
                                        {
                                            // A list shorter than the index is only skipped, not
                                            // treated as an error.
                                            if (orderData.GreeksList.Count - 1 >= i)
                                            {
                                                // Lists built above have 2801 items, so every
                                                // position up to 2798 is present and the guard only
                                                // skips positions for a shorter list. Rounding uses
                                                // the same digit count as min_price and max_price.
                                                decimal add_price = Math.Round(orderData.GreeksList[i], Common.tick_size_len_underlying);
                                                // Prices of zero or below, including missing values
                                                // stored as 0, are left out, and a repeated price is
                                                // kept once; scanned values 0, 95, 95 and 100 give
                                                // the set {95, 100}.
                                                if (add_price > 0 && !tmplist_S.Contains(add_price))
                                                {
                                                    tmplist_S.Add(add_price);
                                                }
                                            }
                                        }
                                        // A leg whose scan yields no positive price is only logged
                                        // below; it does not clear the flag, so it does not hold
                                        // back the redraw.
                                        if (tmplist_S.Count > 0)
                                        {
                                            // A leg's curve counts as complete only when its price
                                            // set exactly spans Common.min_TCore..Common.max_TCore
                                            // after rounding to the underlying tick precision.
                                            // Once it is complete the leg is unsubscribed, so
                                            // further updates for it stop.
                                            if (tmplist_S.Min() == min_price && tmplist_S.Max() == max_price)
                                            {
                                                // Only the last leg that matches is kept. Since
                                                // every matching leg spans the same min..max, any of
                                                // them can supply the shared price axis.
                                                tmplist_S2 = tmplist_S;
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] UnSubCustomGreeks " + orderData.Symbol });
                                                UnSubCustomGreeks(orderData.Symbol);//GreeksList取得完畢 退訂
                                            }
                                            else
                                            {
                                                // The logged minimum and maximum come from this
                                                // leg's own set, not from tmplist_S2.
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] price not match!! " + orderData.Symbol });
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] tmplist_S2.Min=" + tmplist_S.Min() });
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] min_price=" + min_price });
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] tmplist_S2.Max=" + tmplist_S.Max() });
                                                Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] max_price=" + max_price });
                                                // A mismatched list is cleared, so the next update
                                                // rebuilds it. The chart is also held back until
                                                // every option leg has a matching list.
                                                orderData.GreeksList = null;
                                                check_needdraw_positionpl = false;//有任一GreeksList未取得 則重設為false 等待重劃
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] tmplist_S2.Count=0" });
                                        }
                                    }
                                }
                                if (check_needdraw_positionpl)
                                {
                                    // When the flag is true but no leg passed the range check,
                                    // nothing is posted, and the code still falls through to the
                                    // display update below.
                                    if (tmplist_S2.Count > 0)
                                    {
                                        Func.SystemLogger(LogStatus.COUNTER, this, new string[] { "[QuoteAPI_OnQuoteData] ReDrawOrderPLChart" });
                                        // Common.list_TCoreS is set before the redraw message is
                                        // sent, so whatever handles
                                        // OptionTrader_ReDrawOrderPLChart reads the new price
                                        // axis; ToList gives it its own copy.
                                        Common.list_TCoreS = tmplist_S2.ToList();
                                        Func.SendMessage(this, MessageType.Exit, null, "OptionTrader_ReDrawOrderPLChart");
                                        // The Greeks-update message is posted at ContextIdle
                                        // priority, so it runs after the redraw message and after
                                        // pending UI work.
                                        Func.SendMessage(this, MessageType.Exit, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_TCoreGreeksUpdate");
                                    }
                                }
                                else
                                {
                                    // This return also skips the display-field update below.
                                    // Per-leg Greeks strings are refreshed only once all curves
                                    // are complete.
                                    return;
                                }
                            }
                            #endregion
                            // Display strings round with MidpointRounding.AwayFromZero to the
                            // digit counts in Common, and a missing value shows as "-". Example:
                            // raw Delta 12,345,000,000 / 10^10 = 1.2345, then / 100 = 0.012345,
                            // which at frac_Delta 5 gives "0.01235", where banker's rounding would
                            // give 0.01234.
                            string d = optionGreeks.Delta == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Delta + "}", Math.Round((decimal)optionGreeks.Delta / 10000000000 / 100, Common.frac_Delta, MidpointRounding.AwayFromZero));
                            string g = optionGreeks.Gamma == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round((decimal)optionGreeks.Gamma / 10000000000, Common.frac_Gamma, MidpointRounding.AwayFromZero));
                            string t = optionGreeks.Theta == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Theta + "}", Math.Round((decimal)optionGreeks.Theta / 10000000000, Common.frac_Theta, MidpointRounding.AwayFromZero));
                            string v = optionGreeks.Vega == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_Vega + "}", Math.Round((decimal)optionGreeks.Vega / 10000000000, Common.frac_Vega, MidpointRounding.AwayFromZero));

                            // hv20, iv, biv, siv and piv all take their digit count from
                            // Common.frac_IV.
                            string hv20 = optionGreeks.HV_W4 == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)optionGreeks.HV_W4 / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                            string iv = optionGreeks.ImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)optionGreeks.ImpVol / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                            string biv = optionGreeks.BIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)optionGreeks.BIV / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                            string siv = optionGreeks.SIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)optionGreeks.SIV / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                            string piv = optionGreeks.PreImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)optionGreeks.PreImpVol / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                            // A missing theoretical value becomes an empty string instead of "-",
                            // and the value is not rounded to any of the Common digit counts.
                            string theory = optionGreeks.TheoVal == long.MinValue ? "" : (((decimal)optionGreeks.TheoVal) / 10000000000).ToString();

                            #region 期貨的Delta歸一。
                            // A future or stock contract counts in units of quantity, so its delta
                            // is fixed at 1 whatever the feed sends.
                            if ((SecurityType == (int)ConstnatValues.TC_SECTYPE_FUT) || SecurityType == (int)ConstnatValues.TC_SECTYPE_STK)//期貨或現貨 都以數量為單位  所以delta一單位都是1
                            {
                                // Only d is forced; g, t, v and the volatility strings keep the
                                // feed's values for these types.
                                d = "1";
                            }
                            #endregion

                            // The lock is taken again here, so between the two locked sections
                            // another handler that locks Common.orderDatas may have changed the
                            // legs.
                            lock (Common.orderDatas)
                            {
                                // The property is read once per update and reused for every leg in
                                // the loop.
                                String strategyAnalysis = Func.GetAppCommonProperty("StrategyAnalysis", "0").ToString();
                                // Iterates a ToList snapshot. There is no TC.O filter here, unlike
                                // the GreeksList pass, so future and stock legs with a matching
                                // symbol are updated too.
                                foreach (OrderData orderData in Common.orderDatas.ToList())
                                {
                                    if (orderData.Symbol == optionGreeks.Symbol)
                                    {
                                        Boolean check = false;
                                        // With StrategyAnalysis set to "1", only Entry legs take
                                        // Greeks from the feed. Other legs keep their values.
                                        if (strategyAnalysis == "1")
                                        {
                                            if (orderData.OrderType == (int)OrderTradeType.Entry)
                                            {
                                                check = true;
                                            }
                                        }
                                        else
                                        {
                                            // Without the StrategyAnalysis setting, every leg with
                                            // the matching symbol takes the feed values, whatever
                                            // its OrderType.
                                            check = true;
                                        }

                                        if (check)
                                        {
                                            #region 透過utility_option.ini 判斷Point_Rate在option_tab中*不*作處理
                                            // For options, Delta and Gamma are either passed
                                            // through or converted; Theta, Vega and the volatility
                                            // strings below are written unconverted for every
                                            // security type.
                                            if (SecurityType == (int)ConstnatValues.TC_SECTYPE_OPT)
                                            {
                                                // On GALAXY the option delta and gamma are shown as
                                                // quoted, without currency conversion.
                                                if (Common.TCSystemName == "GALAXY")//GALAXY左下試算不做換匯
                                                {
                                                    // On GALAXY the strings are stored exactly as
                                                    // formatted above, including "-" for a missing
                                                    // value.
                                                    orderData.Delta = d;
                                                    orderData.Gamma = g;
                                                }
                                                else
                                                {
                                                    decimal tmp_PointValue;
                                                    tmp_PointValue = 0;
                                                    //透過下單時存在OrderData的US存檔
                                                    if (!decimal.TryParse(orderData.PointValue, out tmp_PointValue))
                                                    {
                                                        // A missing or non-numeric PointValue on the leg
                                                        // falls back to Common.point_value.
                                                        tmp_PointValue = Common.point_value;//讀取不到則塞預設的USD
                                                    }

                                                    // The feed gives local-currency Greeks, and they are
                                                    // rescaled by leg point value / target point value.
                                                    // For example, delta 0.5 with target 50 and leg 10
                                                    // gives 0.5 / (50/10) = 0.1. When either point value
                                                    // is 0 the conversion is skipped and the previous
                                                    // Delta and Gamma stay in place.
                                                    if (Common.target_point_value != 0 && tmp_PointValue != 0)
                                                    {
                                                        //依greek商品報價給出的是本幣，顯示時需換算成USD
                                                        decimal val_Delta;
                                                        val_Delta = 0;
                                                        // If d is "-" (missing), parsing fails and the
                                                        // converted value becomes 0 instead of "-".
                                                        decimal.TryParse(d, out val_Delta);
                                                        // target_point_value / tmp_PointValue is computed
                                                        // first: with target 50 and leg 20 the divisor is
                                                        // 2.5, so a delta of 0.5 becomes 0.2.
                                                        decimal val_Delta_usd = val_Delta / (Common.target_point_value / tmp_PointValue);
                                                        // This rounding uses Math.Round's default banker's
                                                        // rounding, unlike the AwayFromZero rounding of the
                                                        // display strings, so 0.012345 at five digits
                                                        // becomes 0.01234 here.
                                                        orderData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", Math.Round(val_Delta_usd, Common.frac_Delta));

                                                        decimal val_Gamma;
                                                        val_Gamma = 0;
                                                        // A gamma shown as "-" fails to parse and is written
                                                        // as zero at Common.frac_Gamma digits.
                                                        decimal.TryParse(g, out val_Gamma);
                                                        decimal val_Gamma_usd = val_Gamma / (Common.target_point_value / tmp_PointValue);
                                                        orderData.Gamma = string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round(val_Gamma_usd, Common.frac_Gamma));
                                                    }
                                                }
                                            }
                                            #endregion
                                            else if (SecurityType == (int)ConstnatValues.TC_SECTYPE_FUT || SecurityType == (int)ConstnatValues.TC_SECTYPE_STK)
                                            {
                                                // Because d was set to "1" for these same two types
                                                // above, this always writes "1".
                                                orderData.Delta = d;
                                            }

                                            // Legs of any other security type still get these
                                            // fields, and they keep their previous Delta and
                                            // Gamma.
                                            orderData.Theta = t;
                                            orderData.Vega = v;

                                            orderData.HV20 = hv20;
                                            orderData.IV = iv;
                                            orderData.BIV = biv;
                                            orderData.SIV = siv;
                                            orderData.PIV = piv;
                                            orderData.Theory = theory;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (DataType == (int)ConstnatValues.TC_DATA_TYPE_QUOTE)//報價下來檢查
                {
                    // Future quotes are applied only for Common.target_symbol_future, and every
                    // other future symbol returns here.
                    if (SecurityType == (int)ConstnatValues.TC_SECTYPE_FUT)
                    {
                        QuoteDataFuture quoteData = (QuoteDataFuture)QuoteData;
                        if (Common.target_symbol_future != quoteData.Symbol)
                        {
                            return;
                        }

                        // Prices are converted for display by Util.ConvertToDisplay for the
                        // quote's symbol, and a missing value becomes an empty string; Mid is
                        // taken from raw index 1001.
                        string ask = quoteData.Ask == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                        string bid = quoteData.Bid == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                        string mid = quoteData.GetValueFromIndex(1001) == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.GetValueFromIndex(1001));
                        string trading = quoteData.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                        string upper = quoteData.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                        string lower = quoteData.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);
                                                
                        // Every leg with this symbol is updated, so two legs on the same future
                        // both receive the quote.
                        lock (Common.orderDatas)
                        {
                            foreach (OrderData orderData in Common.orderDatas)
                            {
                                if (orderData.Symbol == quoteData.Symbol)
                                {
                                    orderData.Mid = mid;
                                    orderData.Ask = ask;
                                    orderData.Bid = bid;
                                    orderData.TradingPrice = trading;
                                    orderData.UpperLimitPrice = upper;
                                    orderData.LowerLimitPrice = lower;
                                    orderData.AskVolume = quoteData.AskVolume;
                                    orderData.BidVolume = quoteData.BidVolume;
                                    // Unlike options, future legs get no default LimitPrice from
                                    // the quote.
                                    orderData.SetShowPrice(true, true);
                                }
                            }
                        }
                    }
                    else if (SecurityType == (int)ConstnatValues.TC_SECTYPE_OPT)
                    {
                        QuoteDataOption quoteData = (QuoteDataOption)QuoteData;
                        // Option quotes are applied only to symbols this panel subscribed to.
                        // Future and stock quotes are filtered by the single target symbol
                        // instead.
                        if (!list_sub_symbols.Contains(quoteData.Symbol))
                        {
                            return;
                        }

                        // The same display conversion and missing-value rule as in the future
                        // branch apply here.
                        string ask = quoteData.Ask == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                        string bid = quoteData.Bid == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                        string mid = quoteData.GetValueFromIndex(1001) == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.GetValueFromIndex(1001));
                        string trading = quoteData.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                        string upper = quoteData.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                        string lower = quoteData.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);

                        lock (Common.orderDatas)
                        {
                            foreach (OrderData orderData in Common.orderDatas)
                            {
                                // Non-matching legs are skipped with continue, and every matching
                                // leg receives the quote.
                                if (orderData.Symbol != quoteData.Symbol)
                                {
                                    continue;
                                }

                                orderData.Mid = mid;
                                orderData.Ask = ask;
                                orderData.Bid = bid;
                                orderData.TradingPrice = trading;
                                orderData.UpperLimitPrice = upper;
                                orderData.LowerLimitPrice = lower;

                                // An empty limit price is filled once from the market: a buy takes
                                // the ask and a sell takes the bid. A limit price the user has
                                // already set is never overwritten here. The ask or bid may itself
                                // be empty when there is no quote.
                                if (orderData.LimitPrice == null || orderData.LimitPrice == "")
                                {
                                    //init時,若limit是空白，看side塞值
                                    if (orderData.Side == (int)ConstnatValues.TC_SIDE_BUY)
                                    {
                                        // Example: a buy leg with an empty limit and ask "105"
                                        // gets LimitPrice "105", and later asks do not move it
                                        // because the limit is no longer empty. If the ask was
                                        // empty, LimitPrice stays empty and the next quote tries
                                        // again.
                                        orderData.LimitPrice = ask;
                                    }
                                    else
                                    {
                                        // Every side other than TC_SIDE_BUY takes the bid here.
                                        orderData.LimitPrice = bid;
                                    }
                                }

                                orderData.AskVolume = quoteData.AskVolume;
                                orderData.BidVolume = quoteData.BidVolume;
                                // Options pass false as the second flag, while futures and stocks
                                // pass true.
                                orderData.SetShowPrice(true, false);
                            }
                        }
                    }
                    else if (SecurityType == (int)ConstnatValues.TC_SECTYPE_STK)
                    {
                        // Stock quotes are filtered by Common.target_symbol_underlying in the same
                        // way that future quotes are filtered by their target symbol.
                        QuoteDataStock quoteData = (QuoteDataStock)QuoteData;
                        if (Common.target_symbol_underlying != quoteData.Symbol)
                        {
                            return;
                        }

                        string ask = quoteData.Ask == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                        string bid = quoteData.Bid == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                        string mid = quoteData.GetValueFromIndex(1001) == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.GetValueFromIndex(1001));
                        string trading = quoteData.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                        string upper = quoteData.UpperLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                        string lower = quoteData.LowerLimitPrice == long.MinValue ? "" : Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);

                        lock (Common.orderDatas)
                        {
                            foreach (OrderData orderData in Common.orderDatas)
                            {
                                if (orderData.Symbol == quoteData.Symbol)
                                {
                                    orderData.Mid = mid;
                                    orderData.Ask = ask;
                                    orderData.Bid = bid;
                                    orderData.TradingPrice = trading;
                                    orderData.UpperLimitPrice = upper;
                                    orderData.LowerLimitPrice = lower;
                                    orderData.AskVolume = quoteData.AskVolume;
                                    orderData.BidVolume = quoteData.BidVolume;
                                    // Stock legs, like future legs, pass true for both flags and
                                    // get no default LimitPrice.
                                    orderData.SetShowPrice(true, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// 儲存選擇且確認要下的價單
        /// </summary>
        private void ReSendOrder()
        {
            try
            {
                // Does nothing unless m_registerMessage is set, which is also the only case in
                // which the loader sets up the feed.
                if (!m_registerMessage)
                {
                    return;
                }
                // The delete message is sent before any of the per-leg add messages below.
                Func.SendMessage(this, MessageType.Exit, "", "OptionTrader_DeleteAllOrder");
                // tmpDay starts at the future days and switches to the option days as soon as a
                // leg has a CallPut other than ""; a null CallPut also counts, since null != "".
                int tmpDay = Common.left_day_future;
                List<OrderData> tmpInfoData = new List<OrderData>();
                foreach (OrderData carData in Common.orderDatas)
                {
                    // Any leg with a CallPut value switches the expiry basis to the option days.
                    // The basis stays on the future days only when every leg is a future.
                    if (carData.CallPut != "")//下一個OPTION的下 有一個期貨下 則為期貨
                    {
                        tmpDay = Common.left_day_option;
                    }

                    // The OptionData copies the leg's Greek strings and Position as they are at
                    // this moment, and its dataobj points back at itself.
                    OptionData optionData = new OptionData(carData.Symbol, carData.GetStrikePrice()) { CallPut = carData.CallPut, Delta = carData.Delta, Gamma = carData.Gamma, Theta = carData.Theta, Vega = carData.Vega, Position = carData.Position };
                    optionData.dataobj = optionData;
                    int tmpSide = carData.Side;
                    List<object> tmpMessage = new List<object>();
                    tmpMessage.Add(optionData);
                    tmpMessage.Add(tmpSide);
                    // The message list carries the option data, the side and the constant 1 in
                    // that order and is read by position, so the order must stay.
                    tmpMessage.Add(1);
                    Func.SendMessage(this, MessageType.Exit, tmpMessage, "OptionTrader_AddOrderToTQuote");

                    // Only legs flagged both IsAnalysis and IsDetail are considered for the P&L
                    // chart and, further down, for PositionPL.
                    if (carData.IsAnalysis && carData.IsDetail)
                    {
                        // A leg with no usable price, meaning no ask for a buy or no bid for a
                        // sell and no reference price, is left out of the P&L chart. A leg with
                        // both Position and Qty at 0 is left out too.
                        if (carData.Side == (int)ConstnatValues.TC_SIDE_BUY && carData.Ask == "" && carData.ReferencePrice == "")
                        {

                        }
                        else if (carData.Side == (int)ConstnatValues.TC_SIDE_SELL && carData.Bid == "" && carData.ReferencePrice == "")
                        {

                        }
                        else
                        {
                            Boolean check_Position = true;
                            Boolean check_Qty = true;
                            if (carData.Position != 0)
                            {
                                check_Position = false;
                            }
                            if (carData.Qty != 0)
                            {
                                check_Qty = false;
                            }

                            if (check_Position && check_Qty)
                            {

                            }
                            else
                            {
                                // A leg reaches this list only with a usable price and a non-zero
                                // Position or Qty; Position 0 with Qty 2 is added, and Position 0
                                // with Qty 0 is not.
                                tmpInfoData.Add(carData);
                            }
                        }
                    }
                }
                // The end date is changed and broadcast only when the days basis actually changes.
                // This avoids redundant recalculation messages.
                if (Common.left_day != tmpDay)
                {
                    // Common.left_day, Common.end_date and the ChangeEndDate message are updated
                    // together, so they agree with each other.
                    Common.left_day = tmpDay;
                    // If the future and option day counts are equal, this test picks the future
                    // end date even when option legs are present.
                    if (Common.left_day == Common.left_day_future)
                    {
                        Common.end_date = Common.end_date_future;
                        Func.SendMessage(this, MessageType.Exit, Common.end_date_future, "OptionTrader_ChangeEndDate");
                    }
                    else
                    {
                        Common.end_date = Common.end_date_option;
                        Func.SendMessage(this, MessageType.Exit, Common.end_date_option, "OptionTrader_ChangeEndDate");
                    }
                }
                // The chart legs are posted with ContextIdle priority after the end-date change
                // has been sent, the same priority the Greeks-update message uses in
                // QuoteAPI_OnQuoteData.
                Func.SendMessage(this, MessageType.Exit, tmpInfoData, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_AddOrderPLChart");
                // analysisData and self are created on first use and reused after that, so their
                // static state carries over from one resend to the next.
                if (StrategyAnalysis.analysisData == null)
                {
                    StrategyAnalysis.analysisData = new AnalysisData();
                }
                // PositionPL is rebuilt from zero on each resend. It sums DayPL for shown analysis
                // positions in the current trade account whose symbol matches an analysed leg with
                // a non-zero Position.
                StrategyAnalysis.analysisData.PositionPL = 0;
                if (StrategyAnalysis.self == null)
                {
                    StrategyAnalysis.self = new StrategyAnalysis();
                }
                // ClearData runs before PositionPL is summed and before the analysis message is
                // posted.
                StrategyAnalysis.self.ClearData();
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (orderData.IsAnalysis && orderData.IsDetail)
                    {
                        // Positions are read from a ToList snapshot while
                        // Order.Common.positionDatas is locked.
                        lock (Order.Common.positionDatas)
                        {
                            foreach (PositionData positionData in Order.Common.positionDatas.ToList())
                            {
                                // A position counts only if it is shown, marked for analysis,
                                // matches the leg's symbol and belongs to Common.m_trade_account's
                                // broker and account, and only if the leg's own Position is
                                // non-zero.
                                if (positionData.IsShow && positionData.IsAnalysis
                                && positionData.Symbol == orderData.Symbol
                                && positionData.BrokerID == Common.m_trade_account.BrokerID
                                && positionData.Account == Common.m_trade_account.Account
                                && orderData.Position != 0)
                                {
                                    // A symbol that appears in two analysed legs adds its
                                    // positions' DayPL once for each leg, so a DayPL of 120 with
                                    // two matching legs gives a PositionPL of 240.
                                    StrategyAnalysis.analysisData.PositionPL += positionData.DayPL;
                                }
                            }
                        }
                    }
                }
                // The analysis request is posted only after PositionPL is final, again at
                // ContextIdle priority.
                Func.SendMessage(this, MessageType.Exit, "", System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_CalcStrategyAnalysys");

                // The totals are refreshed directly on the calling thread after all messages have
                // been sent.
                UpdatePointAndMargin();
                UpdateGreeksTotal();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        
        #region QuoteAPI_OnSetTopic
        /// <summary>
        /// Logs every topic with its parameters before the try, then handles only
        /// RETURN_USEDMARGIN; any other topic is logged and otherwise ignored.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            Func.SystemLogger(LogStatus.Debug, this, new string[] {"[QuoteAPI_OnSetTopic] strTopic="+strTopic + " strParam="+strParam});
            try
            {
                if (strTopic == "RETURN_USEDMARGIN")
                {
                    // strParam is expected as symbol@status@margin. A shorter string throws inside
                    // the try and is only logged.
                    string[] carr = strParam.Split(new char[] { '@' });
                    string symbol = carr[0];
                    string status = carr[1];
                    string margin = carr[2];
                    decimal margin_val;
                    // A margin string that does not parse counts as 0, and so does the
                    // long.MinValue marker; any other value is scaled down by 10^10, so
                    // "5000000000000" becomes 500.
                    if (!decimal.TryParse(margin, out margin_val))
                    {
                        margin_val = 0;
                    }
                    else if (margin_val == long.MinValue)
                    {
                        margin_val = 0;
                    }
                    else
                    {
                        margin_val = margin_val / 10000000000;
                    }
                    // This is the same lock that QuoteAPI_OnQuoteData holds, so a margin update
                    // does not interleave with the leg updates there.
                    lock (Common.orderDatas)
                    {
                        foreach (OrderData orderData in Common.orderDatas)
                        {
                            if (orderData.Symbol == symbol)
                            {
                                decimal tmp_margin;
                                tmp_margin = 0;
                                // A leg Margin that is empty or not numeric parses as 0, so the
                                // first positive reply always replaces it.
                                decimal.TryParse(orderData.Margin, out tmp_margin);

                                //取隨時間變動的最大值
                                if (margin_val > tmp_margin)
                                {
                                    // Margin only rises here: with a stored 500, a later 450 is
                                    // ignored and 520 replaces it, and a zero or negative reply
                                    // leaves an empty Margin empty.
                                    orderData.Margin = margin_val.ToString();
                                }
                            }
                        }
                    }
                    // The totals are refreshed after every RETURN_USEDMARGIN reply, even when no
                    // leg matched the symbol.
                    UpdatePointAndMargin();
                    UpdateGreeksTotal();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.System, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
    }
}
