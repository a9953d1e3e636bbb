/*
 * Feeds a multi-row chart from a quote API and keeps track of the parts placed in it. Technical
 * lines, real-time listeners, main K bars, scales and row containers are kept in lists and
 * row-keyed maps, and rows are re-keyed when one is removed. The connect, disconnect and
 * product-clear messages and the symbol lookup updates drive the flags isSetSubscriptionLevel,
 * isQuoteApiConnected and isOnSymbolLookupUpdate. These flags decide when TC_GetKData reloads
 * history. Each tick for m_symbol or m_symbol2 is turned into a KData, checked against the trading
 * sessions, merged through setNowData and then redrawn, while the first row of todayData_db is
 * updated on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Reflection;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;
using TechLine.Components.Base;
using TechLine.Components;
using TechLine.Container;
using TCQuoteWrapperAPILib;
using System.Windows.Media.Animation;

namespace TechLine.Controller
{
    /// <summary>
    /// 多技術線容器
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Loads the type "TechLine.Components.TimeScale" from the assembly named "TechLine" and
        /// creates it. It links the new control back to this container, applies the style and binds
        /// its background to the global chart background setting. It then places the control in
        /// column 0 of the given row of grid_time. If the created object is not a TimeScale, the
        /// as-cast yields null and nothing is added.
        /// </summary>
        public void AddTimeScale(Grid grid_time, Style style, int irow = 0)
        {
            string fullName = "TechLine.Components.TimeScale";
            // Assembly.Load throws when no assembly with this name can be resolved, and GetType
            // returns null when the full name is not found in it.
            Assembly assembly =Assembly.Load("TechLine");
            Type type = assembly.GetType(fullName);

            // timeLine is a single field, so each call replaces the reference, while any earlier
            // instance stays in the grid it was added to.
            timeLine = Activator.CreateInstance(type) as TimeScale;
            if (timeLine != null)
            {
                timeLine.setComponet(this);
                timeLine.Style = style;
                TC_SetGlobalBinding(timeLine, TimeScale.BackgroundProperty, GlobalSettingKey.ChartBackground);
                Grid.SetColumn(timeLine, 0);
                Grid.SetRow(timeLine, irow);
                grid_time.Children.Add(timeLine);
            }
        }
        /// <summary>
        /// Each listener in RTList receives its own clone of every tick shown in the day summary
        /// row. The list does not check for duplicates, so adding the same listener twice makes it
        /// receive each tick twice.
        /// </summary>
        public void TC_AddRTcontrol(RealTimeInterface rt)
        {
            RTList.Add(rt);
        }

        /// <summary>
        /// Duplicates are allowed in techList. After each add, IsNeedGreeksUpdate is recomputed
        /// over the whole list, so it is true exactly when at least one OptGreeks, OptMA or OptVol
        /// component is present.
        /// </summary>
        public void TC_AddComponent(BaseControl tech)
        {
            techList.Add(tech);

            this.IsNeedGreeksUpdate = false;
            foreach (var tTech in this.techList)
            {
                if (tTech is OptGreeks || tTech is OptMA || tTech is OptVol)
                {
                    this.IsNeedGreeksUpdate = true;
                    break;
                }
            }
        }
        /// <summary>
        /// List.Remove drops only the first occurrence of tech. The Greeks flag is recomputed only
        /// when something was removed, so an unknown component leaves it unchanged.
        /// </summary>
        public void TC_RemoveComponent(BaseControl tech)
        {
            if (techList.Contains(tech))
            {
                techList.Remove(tech);
                this.IsNeedGreeksUpdate = false;
                foreach (var tTech in this.techList)
                {
                    if (tTech is OptGreeks || tTech is OptMA || tTech is OptVol)
                    {
                        this.IsNeedGreeksUpdate = true;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Row keys in the maps are spaced icnt apart, and key / icnt gives the logical row. The
        /// method lowers TC_TechLineRowCount and, when the removed row was the last one, drops only
        /// its container. Otherwise it shifts every later row down by icnt. Example with icnt 2 and
        /// keys 0, 2, 4 (count 3), removing irow 2: the count becomes 2, and 2 / 2 = 1 is not 2, so
        /// the loop copies key 4 to key 2 and then deletes key 4.
        /// </summary>
        public void TC_RemoveRow(int irow, int icnt = 2)
        {
            TC_TechLineRowCount -= 1;
            if (TC_TechLineRowCount == irow / icnt)
            {
                mapTechContainers.Remove(irow);
                return;
            }
            int ir = 0;
            // The loop is driven by ir, not by i. The condition computes the key reached so far,
            // irow + icnt * ir, and keeps going while its logical row is below the new count.
            for (int i = irow; TC_TechLineRowCount > (irow + icnt * ir) / icnt; i += icnt)
            {
                ir++;
                int j = irow + icnt * ir;
                if (mapScaleMaxList.ContainsKey(j))
                {
                    // The scale limits stored under key j are moved to the row above through the
                    // getter and setter pair. Keys without a stored value are skipped, so they do
                    // not overwrite the target.
                    TC_SetScaleMax(j - icnt, TC_GetScaleMax(j));
                }
                if (mapScaleMinList.ContainsKey(j))
                {
                    TC_SetScaleMin(j - icnt, TC_GetScaleMin(j));
                }

                if (mapTechContainers.ContainsKey(j))
                {
                    // The container object itself moves to the lower key. Its own rowIndex field
                    // is not changed here.
                    mapTechContainers[j - icnt] = mapTechContainers[j];
                }

                //末尾
                if (TC_TechLineRowCount == j / icnt)
                {
                    // Once j is the last old key, its entries are removed, so that no map keeps a
                    // key at or beyond the new count times icnt.
                    mapScaleMaxList.Remove(j);
                    mapScaleMinList.Remove(j);
                    mapTechContainers.Remove(j);
                }
            }
        }
        /// <summary>
        /// Containers are keyed by their own rowIndex, so adding another container with the same
        /// rowIndex replaces the earlier one.
        /// </summary>
        public void TC_AddTechContainer(TechLineContainer techcontainer)
        {
            mapTechContainers[techcontainer.rowIndex] = techcontainer;
        }
        public TechLineContainer TC_GetTechContainer(int row)
        {
            // Returns null for a row that has no container, so callers must check the result.
            if (mapTechContainers.ContainsKey(row))
            {
                return mapTechContainers[row];
            }
            else
            {
                return null;
            }
        }
        public BaseControl TC_GetMainKBar(int row = 0)
        {
            // Row 0 is the default. A row without a registered main K bar yields null.
            if (mapMainKBar.ContainsKey(row))
            {
                return mapMainKBar[row];
            }
            else
            {
                return null;
            }
        }
        public void TC_AddMainKBar(BaseControl tech)
        {
            // Keyed by the bar's TC_row, so the last bar added for a row wins.
            mapMainKBar[tech.TC_row] = tech;
        }
        public void TC_AddMainScale(BaseScale techScale)
        {
            mapScaleList[techScale.TC_row] = techScale;
        }
        public void TC_RemoveMainScale(BaseScale techScale)
        {
            // Removing a scale also discards the maximum and minimum values stored for that row,
            // so a new scale on that row starts without stored limits.
            int row = techScale.TC_row;
            mapScaleList.Remove(row);
            mapScaleMaxList.Remove(row);
            mapScaleMinList.Remove(row);
        }
        public BaseScale TC_GetMainScale(int row)
        {
            // Returns null when no scale is registered for the row.
            if(mapScaleList.ContainsKey(row))
            {
                return mapScaleList[row];
            }
            else
            {
                return null;
            }
        }

        #region method
        public void TC_SendMessage(TechInterface tech, string message)
        {
            // Sends the message as a DataMessage to the M_GroupName group, with tech as the
            // sender.
            Func.SendMessage(tech, MessageType.DataMessage, message, M_GroupName);
        }
        
        /// <summary>
        /// 訂閱Topic
        /// </summary>
        public void subTopic()
        {
            SystemLogger(LogStatus.INFO, this, "QuoteAPI_subTopic");

            // The topic name comes from the app common property lookup. QuoteAPI_OnSetTopic
            // repeats the same lookup to recognise incoming messages on this topic.
            string topic = Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString();

            // The topic is recorded even when the API is not connected, because
            // QuoteAPI_OnSetTopic ignores any topic missing from quoteSubTopicList. Repeated calls
            // add repeated entries.
            quoteSubTopicList.Add(topic);
            // The subscription is sent to the API only while connected and not closing.
            if (QuoteAPI != null && isQuoteApiConnected && !isCloseing)
            {
                QuoteAPI.TopicSub(topic);
            }
        }

        /// <summary>
        /// publish Topic
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="iParam"></param>
        /// <param name="strParam"></param>
        public void PublicTopic(string strTopic, int iParam, string strParam)
        {
            // Publishing happens only while connected and not closing; otherwise the call does
            // nothing and nothing is queued. The API call runs on a new thread, so the caller does
            // not wait for it. Any exception there is only logged with its stack trace.
            if (QuoteAPI != null && isQuoteApiConnected && !isCloseing)
            {
                Thread thread = new Thread(() =>
                    {
                        try
                        {
                            SystemLogger(LogStatus.INFO, this, m_Name + ":PublicTopic:" + strTopic);
                            // pvParam is the by-ref argument required by TopicPublish. Whatever
                            // the call writes into it is not read afterwards.
                            object pvParam = null;
                            QuoteAPI.TopicPublish(strTopic, iParam, strParam, ref pvParam);
                        }
                        catch (Exception ee)
                        {
                            SystemLogger(LogStatus.ERROR, this, ee.StackTrace);
                        }

                    });
                thread.Start();
            }
        }

        #endregion

        /// <summary>
        /// QuoteAPI OnCommandMsg
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only messages of type 2 are handled. Within them, code 1 is connect, 0 is disconnect
            // and 5 is product clear, and every other code falls through without effect.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 1: //connected

                        // On the first connect after start-up or after a disconnect, the flag is
                        // set and SetSubscriptionLevel(1) runs on an above-normal-priority thread.
                        // The method then returns without recording the connection or sending
                        // QuoteConnect. The connected state is recorded only by a later code 1
                        // message that finds isSetSubscriptionLevel already true.
                        if (isSetSubscriptionLevel == false && !isCloseing)
                        {
                            isSetSubscriptionLevel = true;
                            SystemLogger(LogStatus.INFO, this, m_Name + ":QuoteAPI TC Connected Not SetSubscriptionLevel(1) : " + M_StatusChange + " Symbol:" + m_symbol);
                            Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    SystemLogger(LogStatus.INFO, this, m_Name + ":QuoteAPI TC Connected SetSubscriptionLevel(1) : " + M_StatusChange + " Symbol:" + m_symbol);
                                    QuoteAPI.SetSubscriptionLevel(1);
                                }
                                catch (Exception ee)
                                {
                                    SystemLogger(LogStatus.ERROR, this, ee.StackTrace);
                                }
                            ; }) { Priority = ThreadPriority.AboveNormal };
                            thread.Start();
                            return;
                        }
                        else
                        {
                            SystemLogger(LogStatus.INFO, this, m_Name + ":QuoteAPI TC Connected : " + M_StatusChange + " Symbol:" + m_symbol);
                            // History is fetched here only when a symbol is set, this is the
                            // transition from disconnected to connected, and the symbol lookup has
                            // already been updated. If the lookup has not been updated yet,
                            // QuoteAPI_OnSymbolLookupUpdate performs the fetch when it arrives.
                            if (m_symbol != "" && isQuoteApiConnected == false && isOnSymbolLookupUpdate)
                            {
                                // The temporary symbol copies are what TC_GetKData receives,
                                // matching how QuoteAPI_OnSymbolLookupUpdate starts a load.
                                m_symbol_temp = m_symbol;
                                m_symbol2_temp = m_symbol2;
                                SystemLogger(LogStatus.INFO, this, m_Name + ":QuoteAPI TC Connected GetKData " + m_symbol_temp);
                                TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
                            }
                        }

                        // The connected flag is set before QuoteConnect is broadcast to the
                        // M_StatusChange group, so receivers see isQuoteApiConnected already true.
                        isQuoteApiConnected = true;
                        Func.SendMessage(this, MessageType.Action, "QuoteConnect", M_StatusChange);
                        break;

                    case 0: //disconnected
                        SystemLogger(LogStatus.INFO, this, "TC Disconnected");
                        // All three flags are cleared. The next connect therefore repeats the
                        // subscription-level step, and the next symbol lookup update sees a
                        // previous state of false, so it reloads history.
                        isSetSubscriptionLevel = false;
                        isQuoteApiConnected = false;
                        isOnSymbolLookupUpdate = false;
                        break;
                    case 5: //product clear
                        {
                            SystemLogger(LogStatus.INFO, this, "PRODUCT Clear:" + MsgString);
                            // MsgString is treated as a symbol prefix. IndexOf == 0 means the
                            // chart symbol starts with it, so a clear of "ABC" would refresh a
                            // chart on "ABC.1". Each matching symbol, main or second, has its info
                            // requested again.
                            string symbolName = MsgString;
                            if (!string.IsNullOrWhiteSpace(symbolName))
                            {
                                if (!string.IsNullOrWhiteSpace(m_symbol) &&
                                    m_symbol.IndexOf(symbolName) == 0)
                                {
                                    TC_GetSymbolInfo(m_symbol);
                                }
                                if (!string.IsNullOrWhiteSpace(m_symbol2) &&
                                    m_symbol2.IndexOf(symbolName) == 0)
                                {
                                    TC_GetSymbolInfo(m_symbol2);
                                }
                            }
                        }
                        break;
                }
            }
        }

        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Topics that were never subscribed through subTopic, and all topics while closing,
            // are ignored.
            if (!quoteSubTopicList.Contains(strTopic) || isCloseing)
            {
                return;
            }

            SystemLogger(LogStatus.INFO, this, "QuoteAPI_OnSetTopic:" + strTopic + ", Param:" + strParam);

            // For the change-symbol topic, strParam is wrapped as the Symbol of a DataObject. When
            // connected, the first name returned by Quote.SymbolLookup is added as SecurityName;
            // otherwise SecurityName is left unset. The object is then forwarded to the
            // "i3SendTopic" group.
            if (strTopic == Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString())
            {
                QuasaVan.DataObject obj = new QuasaVan.DataObject();
                obj.Symbol = strParam;

                if (isQuoteApiConnected)
                {
                    List<string> symName = Quote.SymbolLookup(QuoteAPI, 0, strParam);
                    if (symName != null && symName.Count > 0)
                    {
                        obj.SecurityName = symName[0];
                    }
                }
                Func.SendMessage(this, MessageType.DataMessage, obj, "i3SendTopic");
            }
        }
        
        /// <summary>
        /// 商品主檔更新
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            // The previous flag value is kept before the flag is set to true. The check further
            // down uses it so that history is loaded only on the first lookup update since
            // start-up or since the last disconnect.
            bool prOnLookup = isOnSymbolLookupUpdate;
            SystemLogger(LogStatus.INFO, this, "QuoteAPI_OnSymbolLookupUpdate Symbol:" + m_symbol + " pre status:" + isOnSymbolLookupUpdate);
            isOnSymbolLookupUpdate = true;//設最新狀態為true
            // The flag is set even when no symbol is chosen yet, so a later connect message can
            // start the history load itself.
            if (string.IsNullOrEmpty(m_symbol))
            {
                return;
            }

            string ret = "";
            string ret2 = "";
            string ret3 = "";

            // The display name has the form "[Formula ]name1[ - name2]". For example, Formula "F"
            // with symbol names "A" and "B" gives "F A - B".
            if (!string.IsNullOrEmpty(Formula))
            {
                ret += Formula + " ";
            }
            ret2 = TC_GetSymbolName(m_symbol);
            ret += ret2;
            if (!string.IsNullOrEmpty(m_symbol2))
            {
                ret3 = TC_GetSymbolName(m_symbol2);
                ret += " - " + ret3;
            }
            TC_SymbolName = ret;
            // Writing to the first row fails when todayData_db has no row yet. Any exception here
            // is swallowed, and the name is then kept only in TC_SymbolName.
            try
            {
                todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
            }
            catch (Exception ee)
            {
            }
            // History is not reloaded while IsOrderDataIng is set, or when a previous lookup
            // update has already triggered a load.
            if (isQuoteApiConnected && !IsOrderDataIng && !prOnLookup)
            {
                m_symbol_temp = m_symbol;
                m_symbol2_temp = m_symbol2;
                TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
            }
        }

        /// <summary>
        /// 商品最新行情
        /// </summary>
        /// <param name="SecurityType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>
        /// <param name="bstrModifiedFields"></param>
        private void QuoteAPI_OnQuoteDataSyn(
            int SecurityType,
            int DataType,
            object QuoteData,
            string bstrModifiedFields)
        {
            // DataType 1 carries a trade tick and DataType 6 carries option Greeks. For ticks,
            // SecurityType selects the stock, future or option payload. Ticks for symbols other
            // than m_symbol and m_symbol2 return early.
            bool bChanged = false;
            bool bChanged2 = false;
            string nSymbol = "";
            string mon = "";
            long RefPrice = 0L;
            long YClose = 0L;
            switch (DataType)
            {
                case 1:
                    try
                    {
                        // Prices and volumes of 0 or long.MinValue are treated as empty in this
                        // method.
                        KData nData = default(KData);
                        int code;
                        DateTime current;
                        switch (SecurityType)
                        {
                            case 1:
                                {
                                    // Stock ticks copy the trade fields directly. They get no
                                    // field-index adjustment of date or time.
                                    QuoteDataStock quoteDataStock1 = (QuoteDataStock)QuoteData;
                                    if (quoteDataStock1.Symbol != m_symbol && quoteDataStock1.Symbol != m_symbol2)
                                    {
                                        return;
                                    }
                                    nSymbol = quoteDataStock1.Symbol;
                                    nData.utcDate = quoteDataStock1.TradeDate;
                                    nData.utcTime = quoteDataStock1.FilledTime;
                                    nData.Open = quoteDataStock1.OpeningPrice;
                                    nData.High = quoteDataStock1.HighPrice;
                                    nData.Low = quoteDataStock1.LowPrice;
                                    nData.Close = quoteDataStock1.TradingPrice;
                                    nData.Volume = quoteDataStock1.TradeQuantity;
                                    nData.todayVolume = quoteDataStock1.TradeVolume;
                                    RefPrice = quoteDataStock1.ReferencePrice;
                                    YClose = quoteDataStock1.YClosedPrice;
                                    break;
                                }
                            case 2:
                                {
                                    QuoteDataFuture quoteDataFuture = (QuoteDataFuture)QuoteData;

                                    if (quoteDataFuture.Symbol != m_symbol && quoteDataFuture.Symbol != m_symbol2)
                                    {
                                        return;
                                    }
                                    nData.utcDate = quoteDataFuture.TradeDate;
                                    nData.utcTime = quoteDataFuture.FilledTime;
                                    nData.Open = quoteDataFuture.OpeningPrice;
                                    nData.High = quoteDataFuture.HighPrice;
                                    nData.Low = quoteDataFuture.LowPrice;
                                    nData.Close = quoteDataFuture.TradingPrice;

                                    nData.todayVolume = quoteDataFuture.TradeVolume;
                                    // For symbols that isTWFSymbol accepts, the values at fields
                                    // 132 to 137 go into the TA fields whenever field 101 is
                                    // positive and m_type is not 4. Only when the tick date equals
                                    // TATRADINGDATE are empty OHLC values filled from them. The
                                    // tick date is then replaced by field 101.
                                    if (isTWFSymbol(quoteDataFuture.Symbol))
                                    {
                                        if (quoteDataFuture.GetValueFromIndex(101) > 0 && m_type != 4)
                                        {
                                            //TA
                                            nData.TAOPEN = quoteDataFuture.GetValueFromIndex(132);
                                            nData.TAHIGH = quoteDataFuture.GetValueFromIndex(133);
                                            nData.TALOW = quoteDataFuture.GetValueFromIndex(134);
                                            nData.TACLOSE = quoteDataFuture.GetValueFromIndex(135);
                                            nData.TAVOL = quoteDataFuture.GetValueFromIndex(136);
                                            nData.TATRADINGDATE = quoteDataFuture.GetValueFromIndex(137);
                                            if (nData.utcDate == nData.TATRADINGDATE)
                                            {
                                                //當日
                                                if (nData.Open == 0 || nData.Open == long.MinValue)
                                                {
                                                    nData.Open = nData.TAOPEN;
                                                }
                                                if (nData.High == 0 || nData.High == long.MinValue)
                                                {
                                                    nData.High = nData.TAHIGH;
                                                }
                                                if (nData.Low == 0 || nData.Low == long.MinValue)
                                                {
                                                    nData.Low = nData.TALOW;
                                                }
                                                if (nData.Close == 0 || nData.Close == long.MinValue)
                                                {
                                                    nData.Close = nData.TACLOSE;
                                                }
                                            }
                                            nData.utcDate = (int)quoteDataFuture.GetValueFromIndex(101);
                                        }
                                    }
                                    else
                                    {
                                        // For other futures, a positive field 127 replaces the
                                        // tick date, and field 128 replaces the tick time.
                                        if ((int)quoteDataFuture.GetValueFromIndex(127) > 0)
                                        {
                                            nData.utcDate = (int)quoteDataFuture.GetValueFromIndex(127);
                                            nData.utcTime = (int)quoteDataFuture.GetValueFromIndex(128);
                                        }
                                    }

                                    nSymbol = quoteDataFuture.Symbol;
                                    mon = quoteDataFuture.Month;

                                    nData.Volume = quoteDataFuture.TradeQuantity;
                                    nData.UnchVolume = quoteDataFuture.OpenInterest;
                                    // The contract month is captured only until the K data is
                                    // ready, so later ticks do not change m_symbolMonth.
                                    if (!IsKDataReady)
                                    {
                                        m_symbolMonth = quoteDataFuture.Month;
                                    }
                                    RefPrice = quoteDataFuture.ReferencePrice;
                                    YClose = quoteDataFuture.YClosedPrice;
                                    break;
                                }
                            case 3:
                                {
                                    QuoteDataOption quoteDataOption = (QuoteDataOption)QuoteData;

                                    if (quoteDataOption.Symbol != m_symbol && quoteDataOption.Symbol != m_symbol2)
                                    {
                                        return;
                                    }
                                    nData.utcDate = quoteDataOption.TradeDate;
                                    nData.utcTime = quoteDataOption.FilledTime;
                                    nData.Open = quoteDataOption.OpeningPrice;
                                    nData.High = quoteDataOption.HighPrice;
                                    nData.Low = quoteDataOption.LowPrice;
                                    nData.Close = quoteDataOption.TradingPrice;

                                    nData.todayVolume = quoteDataOption.TradeVolume;
                                    // Options go through the same TA fill as futures: fields 132
                                    // to 137 when field 101 is positive and m_type is not 4, with
                                    // empty OHLC values filled from them on the same trading date.
                                    // The date stays TradeDate here.
                                    if (isTWFSymbol(quoteDataOption.Symbol))
                                    {
                                        if (quoteDataOption.GetValueFromIndex(101) > 0 && m_type != 4)
                                        {
                                            //TA
                                            nData.TAOPEN = quoteDataOption.GetValueFromIndex(132);
                                            nData.TAHIGH = quoteDataOption.GetValueFromIndex(133);
                                            nData.TALOW = quoteDataOption.GetValueFromIndex(134);
                                            nData.TACLOSE = quoteDataOption.GetValueFromIndex(135);
                                            nData.TAVOL = quoteDataOption.GetValueFromIndex(136);
                                            nData.TATRADINGDATE = quoteDataOption.GetValueFromIndex(137);
                                            if (nData.utcDate == nData.TATRADINGDATE)
                                            {
                                                //當日
                                                if (nData.Open == 0 || nData.Open == long.MinValue)
                                                {
                                                    nData.Open = nData.TAOPEN;
                                                }
                                                if (nData.High == 0 || nData.High == long.MinValue)
                                                {
                                                    nData.High = nData.TAHIGH;
                                                }
                                                if (nData.Low == 0 || nData.Low == long.MinValue)
                                                {
                                                    nData.Low = nData.TALOW;
                                                }
                                                if (nData.Close == 0 || nData.Close == long.MinValue)
                                                {
                                                    nData.Close = nData.TACLOSE;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For other options, a positive field 127 replaces the
                                        // tick date, and field 128 replaces the tick time.
                                        if ((int)quoteDataOption.GetValueFromIndex(127) > 0)
                                        {
                                            nData.utcDate = (int)quoteDataOption.GetValueFromIndex(127);
                                            nData.utcTime = (int)quoteDataOption.GetValueFromIndex(128);
                                        }
                                    }

                                    nSymbol = quoteDataOption.Symbol;
                                    mon = quoteDataOption.Month;

                                    nData.Volume = quoteDataOption.TradeQuantity;
                                    nData.UnchVolume = quoteDataOption.OpenInterest;

                                    // As with futures, the month is recorded only until
                                    // IsKDataReady becomes true.
                                    if (!IsKDataReady)
                                    {
                                        m_symbolMonth = quoteDataOption.Month;
                                    }
                                    RefPrice = quoteDataOption.ReferencePrice;
                                    YClose = quoteDataOption.YClosedPrice;
                                    break;
                                }
                        }

                        // An empty cumulative volume becomes 0 before the day-change and
                        // volume-growth comparisons below.
                        if (nData.todayVolume == long.MinValue)
                        {
                            nData.todayVolume = 0;
                        }
                        // The day summary row is filled only for a single-symbol chart with a
                        // non-zero Numerator. The write is posted to the UI thread because the
                        // quote callback runs on another thread. The lambda reads quote, a copy of
                        // nData taken here, as this thread goes on to change nData (a tick outside
                        // the sessions takes the close time).
                        if (nSymbol == m_symbol && string.IsNullOrWhiteSpace(m_symbol2) && Numerator != 0)
                        {
                            KData quote = nData.Clone();
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(() =>
                                {
                                    try
                                    {
                                        // Each price cell is empty when the value is 0 or
                                        // long.MinValue. Otherwise it is converted with
                                        // Util.ConvertToDisplay for nSymbol and then formatted by
                                        // TC_TradeFormat.
                                        todayData_db.Rows[0]["OPEN"]
                                            = TC_TradeFormat(quote.Open == 0 || quote.Open == long.MinValue
                                        ? "" : Util.ConvertToDisplay(nSymbol, quote.Open), "");
                                        todayData_db.Rows[0]["HIGH"]
                                            = TC_TradeFormat(quote.High == 0 || quote.High == long.MinValue
                                        ? "" : Util.ConvertToDisplay(nSymbol, quote.High), "");
                                        todayData_db.Rows[0]["LOW"]
                                            = TC_TradeFormat(quote.Low == 0 || quote.Low == long.MinValue
                                        ? "" : Util.ConvertToDisplay(nSymbol, quote.Low), "");
                                        todayData_db.Rows[0]["CLOSE"]
                                            = TC_TradeFormat(quote.Close == 0 || quote.Close == long.MinValue
                                        ? "" : Util.ConvertToDisplay(nSymbol, quote.Close), "");
                                        // Empty cumulative and trade volumes are shown as 0.
                                        long volume = quote.todayVolume == long.MinValue? 0: quote.todayVolume;
                                        todayData_db.Rows[0]["VOLUME"] = volume;
                                        todayData_db.Rows[0]["QTY"] = quote.Volume == long.MinValue? 0: quote.Volume;
                                        // TIME always comes from the tick's date and time. DATE
                                        // uses the tick time only when m_type is 4; for other
                                        // types it is computed from the date with time 0.
                                        var date = UtcToLocal(quote.utcDate, quote.utcTime);
                                        todayData_db.Rows[0]["TIME"] = string.Format("{0:HH:mm:ss}", date);
                                        if (m_type != 4)
                                            date = UtcToLocal(quote.utcDate, 0);
                                        todayData_db.Rows[0]["DATE"] = string.Format("{0:yyyy/MM/dd}", date);
                                        // When no reference price is present, yesterday's close is
                                        // used as the base for the change.
                                        if (RefPrice == long.MinValue)
                                        {
                                            RefPrice = YClose;
                                        }
                        

                                        //昨日漲跌
                                        if (RefPrice == long.MinValue || quote.Close == long.MinValue
                                            || (string.IsNullOrEmpty(m_symbol2) && quote.Close == 0))
                                        {
                                            todayData_db.Rows[0]["UPDOWN"] = 0;
                                        }
                                        else
                                        {
                                            long diff = quote.Close - RefPrice;

                                            todayData_db.Rows[0]["UPDOWN"]
                                                = TC_TradeFormat(Util.ConvertToDisplay(nSymbol, diff),"");

                                        }
                                        // TC_RefPrice keeps the base actually used, which after
                                        // the fallback may be the previous close.
                                        TC_RefPrice = RefPrice;

                                        // Each listener gets a separate clone, so no listener can
                                        // change the KData that another one sees.
                                        foreach (var rt in RTList)
                                        {
                                            rt.TC_RealTimeData(quote.Clone());
                                        }
                                    }
                                    catch (Exception ee)
                                    {
                                    }
                                }));
                        }

                        // Ticks with a non-positive date or a negative time are logged together
                        // with the current m_volume. Processing still continues to the checks
                        // below.
                        if (nData.utcDate <= 0 || nData.utcTime < 0)
                        {
                            string tickLog = string.Format(
                                "REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", nSymbol,
                                nData.utcDate, nData.utcTime,
                                nData.Open, nData.High,
                                nData.Low, nData.Close, nData.Volume, m_volume);
                            SystemLogger(LogStatus.INFO, this, tickLog);
                        }

                        // Ticks with any empty open, high, low or close are dropped here and never
                        // reach the bar lists.
                        if (nData.Open == 0 || nData.High == 0 || nData.Low == 0 || nData.Close == 0 || nData.Open == long.MinValue || nData.High == long.MinValue || nData.Low == long.MinValue || nData.Close == long.MinValue)
                        {
                            //測試不更新舊資料
                            return;
                        }

                        // A zero date or time also drops the tick before the session check.
                        if (nData.utcDate == 0 || nData.utcTime == 0)
                        {
                            return;
                        }

                        // Cumulative volume falling below the last stored value marks a new
                        // trading day. For example, with m_volume at 5000, a tick with todayVolume
                        // 120 resets m_volume to 0, so the growth check further down accepts 120.
                        if (IsKDataReady && OriDataList.Count > 0 && nData.Volume >= 0)
                        {
                            if (nSymbol == m_symbol && nData.todayVolume < m_volume)
                            {
                                SystemLogger(LogStatus.INFO, this, string.Format("QuoteAPI-diffDay1:{0}:{1}", OriDataList.Last().utcDate, OriDataList.Last().utcTime));
                                SystemLogger(LogStatus.INFO, this, string.Format("QuoteAPI-diffDay2:{0}:{1}", nData.utcDate, nData.utcTime));
                                m_volume = 0;//換日
                            }
                            else if (nSymbol == m_symbol2 && nData.todayVolume < m_volume2)
                            {
                                SystemLogger(LogStatus.INFO, this, string.Format("QuoteAPI-diffDay3:{0}:{1}", OriDataList.Last().utcDate, OriDataList.Last().utcTime));
                                SystemLogger(LogStatus.INFO, this, string.Format("QuoteAPI-diffDay4:{0}:{1}", nData.utcDate, nData.utcTime));
                                m_volume2 = 0;//換日
                            }
                        }
                        // code and closeTime start at 0 and 240000. If no session list has
                        // entries, isIn stays false and closeTime stays 240000.
                        current = UtcToLocal(nData.utcDate, nData.utcTime);
                        code = 0;
                        int closeTime = 240000;

                        bool isIn = false;
                        int dayOfWeek = (int)current.DayOfWeek;
                        string currentGmtDate = nData.utcDate.ToString();
                        // The date-specific sessions are cached per UTC date string and rebuilt
                        // only when the tick date changes. Entries come in open and close pairs of
                        // "HHmm" strings, which are turned into HHmm00 integers; for example
                        // "0845" becomes 84500.
                        if (m_sGmtDate != currentGmtDate)
                        {
                            //日期轉換,先清除預存資訊
                            m_iOpenTimeSpe2.Clear();
                            m_iCloseTimeSpe2.Clear();
                            m_sGmtDate = currentGmtDate;

                            if (mapSpecificOCT.ContainsKey(m_sGmtDate))
                            {
                                string[] time = mapSpecificOCT[currentGmtDate];
                                if (time != null && time.Length > 1)
                                {
                                    for (int i = 0; i < time.Length; i += 2)
                                    {
                                        int openTime = int.Parse(time[i].Substring(0, 2)) * 10000 + int.Parse(time[i].Substring(2)) * 100;
                                        m_iOpenTimeSpe2.Add(openTime);
                                        int closingTime = int.Parse(time[i + 1].Substring(0, 2)) * 10000 + int.Parse(time[i + 1].Substring(2)) * 100;
                                        m_iCloseTimeSpe2.Add(closingTime);
                                    }
                                }
                            }
                        }
                        // The session source is chosen in order: sessions specific to this date
                        // first, then the weekday sessions when m_bNewFormatOCT is set and the
                        // weekday equals m_iNewFormatOCT, and finally the default m_iOpenTime and
                        // m_iCloseTime lists.
                        if (m_iOpenTimeSpe2.Count > 0)
                        {
                            for (int i = 0; i < m_iOpenTimeSpe2.Count && i < m_iCloseTimeSpe2.Count; i++)
                            {
                                code = m_iOpenTimeSpe2[i];
                                closeTime = m_iCloseTimeSpe2[i];

                                // Equal open and close times count as always open. An open time
                                // below the close time is an inclusive range. An open time above
                                // the close time wraps past midnight, so with open 150000 and
                                // close 50000 a time of 23000 matches the last clause.
                                if (code == closeTime
                                || (code < closeTime && nData.utcTime >= code && nData.utcTime <= closeTime)
                                || (code > closeTime && nData.utcTime >= code && nData.utcTime < 240000)
                                || (code > closeTime && nData.utcTime >= 0 && nData.utcTime <= closeTime))
                                {
                                    isIn = true;
                                    break;
                                }

                            }
                        }
                        else if (m_bNewFormatOCT && dayOfWeek == m_iNewFormatOCT)
                        {

                            for (int i = 0; i < m_iOpenTimeSpe.Count && i < m_iCloseTimeSpe.Count; i++)
                            {
                                code = m_iOpenTimeSpe[i];
                                closeTime = m_iCloseTimeSpe[i];
                                // For TWF symbols in minute-K mode, only the first session is
                                // checked. Reaching the second session without a match drops the
                                // tick.
                                if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) { return; }

                                // Same wrap-around test as for the date-specific sessions, applied
                                // to the weekday session pairs.
                                if (code == closeTime
                                || (code < closeTime && nData.utcTime >= code && nData.utcTime <= closeTime)
                                || (code > closeTime && nData.utcTime >= code && nData.utcTime < 240000)
                                || (code > closeTime && nData.utcTime >= 0 && nData.utcTime <= closeTime))
                                {
                                    isIn = true;
                                    break;
                                }

                            }
                        }
                        else
                        {

                            for (int i = 0; i < m_iOpenTime.Count && i < m_iCloseTime.Count; i++)
                            {
                                code = m_iOpenTime[i];
                                closeTime = m_iCloseTime[i];
                                if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) { return; }

                                // Same test on the default sessions. After the loop, code and
                                // closeTime hold the matched pair, or the last pair checked if
                                // none matched.
                                if (code == closeTime
                                || (code < closeTime && nData.utcTime >= code && nData.utcTime <= closeTime)
                                || (code > closeTime && nData.utcTime >= code && nData.utcTime < 240000)
                                || (code > closeTime && nData.utcTime >= 0 && nData.utcTime <= closeTime))
                                {
                                    isIn = true;
                                    break;
                                }

                            }
                        }

                        // A tick outside every session is kept only when its symbol contains
                        // "TC.F.TWF", m_volume is already positive and the cumulative volume grew.
                        // Every other tick outside the sessions is discarded.
                        if (!isIn)
                        {
                            if (nSymbol.IndexOf("TC.F.TWF") >= 0 && m_volume > 0 && nData.todayVolume > m_volume)
                            {
                                nData.utcTime = closeTime;
                            }
                            else
                            {
                                return;
                            }
                        }

                        //normalize current
                        if (current.Second != 0)
                        {
                            current = current.AddMinutes(1);
                        }
                        // Date is built as year * 10000 + month * 100 + day from the local time.
                        // Time keeps only hours and minutes.
                        nData.Date = current.Year * 10000 + current.Month * 100 + current.Day;
                        nData.Time = string.Format("{0:HH:mm}", current);

                        // TWF symbols use utcDate instead, unless m_type is 4. For futures that
                        // utcDate may already have been replaced by field 101.
                        if (isTWFSymbol(nSymbol))
                        {
                            if (m_type != 4)
                                nData.Date = nData.utcDate;
                        }

                        // The session bounds that matched, or that were last checked, travel with
                        // the tick into setNowData.
                        nData.iOpenTime = code;
                        nData.iCloseTime = closeTime;

                        bool bQuoteSet = false;
                        // A future with zero cumulative volume, month "0" and a symbol containing
                        // "TC.F." goes into setNowData without the volume-growth check, but only
                        // when current equals the default DateTime. It is skipped if its close
                        // equals the close of the last bar in XDataList.
                        if (nData.todayVolume == 0)
                        {
                            if (nSymbol == m_symbol || nSymbol == m_symbol2)
                            {
                                if (SecurityType == 2 && mon == "0" &&
                                    nSymbol.IndexOf("TC.F.") >= 0)
                                {
                                    if (current == new DateTime())
                                    {
                                        if (XDataList.Count > 0 &&
                                            nData.Close == XDataList[XDataList.Count - 1].Close)
                                            return;
                                        nData.todayVolume = 0;
                                        if (nSymbol == m_symbol)
                                        {
                                            m_LastQuote1 = nData.Clone();
                                            if (string.IsNullOrWhiteSpace(m_symbol2))
                                            {
                                                realData.Close = m_LastQuote1.Close;
                                                realData.Volume = m_LastQuote1.Volume;
                                                realData.todayVolume = m_LastQuote1.todayVolume;
                                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                                            }
                                            setNowData(nSymbol, nData,
                                                       OriDataList, XDataList, todayDataList,
                                                       ref bChanged, ref bChanged2);
                                        }
                                        else
                                        {
                                            m_LastQuote2 = nData.Clone();
                                            setNowData(nSymbol, nData,
                                                       OriDataList2, XDataList2, todayDataList2,
                                                       ref bChanged, ref bChanged2);
                                        }
                                        bQuoteSet = true;
                                    }
                                }
                            }
                        }

                        // On the normal path, the latest quote is always stored, and realData
                        // mirrors it on single-symbol charts. setNowData runs only when the
                        // cumulative volume is 0 or above m_volume, so repeated ticks with the
                        // same volume are not merged twice.
                        if (!bQuoteSet && nSymbol == m_symbol)
                        {
                            m_LastQuote1 = nData.Clone();
                            if (string.IsNullOrWhiteSpace(m_symbol2))
                            {
                                realData.Close = m_LastQuote1.Close;
                                realData.Volume = m_LastQuote1.Volume;
                                realData.todayVolume = m_LastQuote1.todayVolume;
                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                            }
                            if (nData.todayVolume == 0 || nData.todayVolume > m_volume)
                            {
                                m_volume = nData.todayVolume;
                                setNowData(nSymbol, nData,
                                           OriDataList, XDataList, todayDataList,
                                           ref bChanged, ref bChanged2);

                            }
                        }
                        else if (!bQuoteSet && nSymbol == m_symbol2)
                        {
                            m_LastQuote2 = nData.Clone();
                            // The second symbol follows the same rule against its own m_volume2
                            // and lists. It does not touch realData.
                            if (nData.todayVolume == 0 || nData.todayVolume > m_volume2)
                            {
                                m_volume2 = nData.todayVolume;
                                setNowData(nSymbol, nData,
                                           OriDataList2, XDataList2, todayDataList2,
                                           ref bChanged, ref bChanged2);
                            }
                        }

                        // A changed bar runs the full redraw chain from view index to drawing,
                        // unless dock mode is on and the dock is hidden.
                        if (bChanged | bChanged2)
                        {
                            bool bDraw = true;
                            if (m_bDockMode &&!m_bDockModeVisible)
                            {
                                bDraw = false;
                            }
                            if (bDraw)
                            {
                                SetViewIndex();
                                GetViewMaxMin();
                                SendListCount();
                                SetTechData(true);
                                QuoteDataDrawTechs();
                            }
                        }
                        else if (TC_TotalBarCount > TC_ViewBarIndex
                            && TC_TotalBarCount <= TC_ViewBarIndex + TC_ViewBarCount)
                        {
                            //繪製頻率調整
                            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                            if (m_nDrawLastBar < 1)
                            {
                                m_nDrawLastBar = 1;
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Any exception while handling a tick is logged with its stack trace, and
                        // that tick is abandoned.
                        SystemLogger(LogStatus.ERROR, this, ee.StackTrace);
                    }
                    break;
                case 6:
                    {
                        // Option Greeks payloads go straight to ParseOptGreeksData, without the
                        // symbol filter used for ticks.
                        qdOptionGreeks data = (qdOptionGreeks)QuoteData;
                        ParseOptGreeksData(data);
                        break;
                    }
            }
        }
    }
}
