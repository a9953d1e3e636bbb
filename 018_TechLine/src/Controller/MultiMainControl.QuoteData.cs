/*
 * Routes quote-API callbacks for a chart control that can show one or two symbols (m_symbol and
 * m_symbol2). Live quote and tick bid/ask data go to QuoteAPI_OnQuoteDataSyn. Daily (1DK) and
 * minute (1MK) recovery batches are merged into per-symbol lists: OriDataList, XDataList and
 * KDataList for the first symbol, and OriDataList2 and XDataList2 for the second. Each recovery
 * batch then ends with a fixed handshake: clear m_bQuoteAPIRecovering, call CancelOrder, send
 * FinishRecoverData, clear the matching IsOrderData*Ing flag and call its TimerOrderData* method.
 * After that, UI refreshes are posted through the Dispatcher. Option Greeks updates realData and
 * the last bars, and further members serve symbol lookup, symbol names and the price and volume
 * range of the visible bar window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;

namespace TechLine.Controller
{
    /// <summary>
    /// TechLine
    /// </summary>
    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {
        #region Event
            #region QuoteAPI_OnQuoteData
            /// <summary>
            /// Every case that returns inside the switch skips the refresh block after it. Only 1DK
            /// and 1MK batches that reach `break` go on to the shared refresh, and they reach it
            /// only for the first or second chart symbol.
            /// </summary>
            private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
            {
                // isAddData and bRedraw are passed by ref into setNowData. nSymbol keeps the
                // symbol of an accepted batch so the refresh block can tell whether the first
                // symbol's history has arrived.
                bool isAddData = false;
                bool bRedraw = false;
                string nSymbol = "";

                switch (DataType)
                {
                    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_QUOTE:
                    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_TICKBIDASK:
                        // Live quote and tick bid/ask data take the synchronous path with an empty
                        // string argument. The early return keeps them out of the recovery refresh
                        // below.
                        QuoteAPI_OnQuoteDataSyn(SecurityType, DataType, QuoteData, "");
                        return;
                    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_1DK:
                        // Locking on the callback's data object serializes handling of that same
                        // object while the batch is merged.
                        lock (QuoteData)
                        {
                            // A batch is processed only when this instance's hash code equals
                            // m_nRecoveringHashCode. Any other instance returns at once and leaves
                            // the handshake flags and timers untouched.
                            if (m_nRecoveringHashCode != this.GetHashCode())
                            {
                                return;
                            }

                            TCQuoteWrapperAPILib.TechanicalAnalysis qData = (TCQuoteWrapperAPILib.TechanicalAnalysis)QuoteData;
                            SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1DK Begin " + qData.Symbol });

                            // When the batch matches neither chart symbol, it is discarded but the
                            // handshake still runs. Both IsOrderDataIng and IsOrderData2Ing are
                            // cleared and both timers are called, because it cannot be told which
                            // symbol's request this reply answers.
                            if (qData.Symbol != m_symbol && qData.Symbol != m_symbol2)
                            {
                                #region 商品不相同不處理
                                m_bQuoteAPIRecovering = false;
                                SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Symbol Ignore " + qData.Symbol });

                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1DK FinishRecoverData " + qData.Symbol });
                                IsOrderDataIng = false;
                                TimerOrderData();
                                IsOrderData2Ing = false;
                                TimerOrderData2();
                                #endregion
                                return;
                            }

                            // A daily batch that arrives while the chart is in minute-period mode
                            // is discarded. It still completes the same handshake for both
                            // symbols.
                            if (m_type == TCoreLine.PERIOD_TYPE_MK)
                            {
                                #region 週期不相符不處理
                                m_bQuoteAPIRecovering = false;
                                SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Period Ignore " + qData.Symbol });

                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1DK FinishRecoverData " + qData.Symbol });
                                IsOrderDataIng = false;
                                TimerOrderData();
                                IsOrderData2Ing = false;
                                TimerOrderData2();
                                #endregion
                                return;
                            }

                            nSymbol = qData.Symbol;

			    #region 主動回補的資料
                            // The first symbol's daily merge takes XDataList and then OriDataList,
                            // in the same order the minute branch uses for these lists.
                            if (qData.Symbol == m_symbol)
                            {
                                lock (XDataList)
                                {
                                    lock (OriDataList)
                                    {
                                        // An empty OriDataList marks the first batch for this
                                        // symbol. The derived XDataList and KDataList are then
                                        // emptied so recovered bars are not mixed with stale ones.
                                        if (OriDataList.Count < 1)
                                        {
                                            XDataList.Clear();
                                            KDataList.Clear();
                                        }
                                        TCQuoteWrapperAPILib.TechanicalAnalysisItem item = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                                        // setDKDataExtend builds the daily bars from the batch
                                        // into OriDataList and XDataList, using the new item as
                                        // its working record.
                                        setDKDataExtend(qData, item, OriDataList, XDataList);
                                        var strLastQuote = string.Format("LastQuote1:{0},{1},{2},{3},{4},{5},{6},{7},{8}", nSymbol, m_LastQuote1.utcDate, m_LastQuote1.utcTime, m_LastQuote1.Open, m_LastQuote1.High, m_LastQuote1.Low, m_LastQuote1.Close, m_LastQuote1.Volume, m_LastQuote1.todayVolume);
                                        SystemLogger(LogStatus.Warn, this, new string[] { "LastQuote1 ---> Date:" + m_LastQuote1.Date });
                                        SystemLogger(LogStatus.Warn, this, new string[] { strLastQuote });
                                        // A positive m_LastQuote1.Date means a live quote already
                                        // arrived. setNowData merges it into the lists so the
                                        // newest bar reflects that quote and not only recovered
                                        // history.
                                        if (m_LastQuote1.Date > 0)
                                        {
                                            setNowData(qData.Symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref isAddData, ref bRedraw);
                                        }
                                    }
                                }
                                // The handshake order matters: the recovering flag is cleared,
                                // CancelOrder gets the request's start and end times as strings,
                                // and CombineData merges the lists before FinishRecoverData is
                                // sent. IsOrderDataIng is cleared before TimerOrderData so that
                                // call sees no request in progress.
                                m_bQuoteAPIRecovering = false;
                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                CombineData();
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1DK FinishRecoverData " + qData.Symbol });

                                IsOrderDataIng = false;
                                TimerOrderData();
                            }
                            else if (qData.Symbol == m_symbol2)
                            {
                                // The second symbol uses its own list pair. Unlike the first
                                // symbol, KDataList is not cleared here.
                                lock (XDataList2)
                                {
                                    lock (OriDataList2)
                                    {
                                        if (OriDataList2.Count < 1)
                                        {
                                            XDataList2.Clear();
                                        }
                                        TCQuoteWrapperAPILib.TechanicalAnalysisItem item = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                                        setDKDataExtend(qData, item, OriDataList2, XDataList2);
                                        // m_LastQuote2 plays the same role for the second symbol
                                        // that m_LastQuote1 plays for the first. Only the second
                                        // symbol's flag and timer are reset afterwards.
                                        if (m_LastQuote2.Date > 0)
                                        {
                                            setNowData(qData.Symbol, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref isAddData, ref bRedraw);
                                        }
                                    }
                                }
                                m_bQuoteAPIRecovering = false;
                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                CombineData();
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol2 DATA_TYPE_1DK FinishRecoverData " + qData.Symbol });

                                IsOrderData2Ing = false;
                                TimerOrderData2();
                            }
			    #endregion

                            SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1DK End " + qData.Symbol });
                        }
                        break;
                    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_1MK:
                        // The minute branch repeats the same hash-code gate and symbol check as
                        // the daily branch.
                        lock (QuoteData)
                        {
                            if (m_nRecoveringHashCode != this.GetHashCode())
                            {
                                return;
                            }

                            TCQuoteWrapperAPILib.TechanicalAnalysis qData = (TCQuoteWrapperAPILib.TechanicalAnalysis)QuoteData;
                            SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK Begin " + qData.Symbol });

                            if (qData.Symbol != m_symbol && qData.Symbol != m_symbol2)
                            {
                                #region 商品不相同不處理
                                m_bQuoteAPIRecovering = false;
                                SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Symbol Ignore " + qData.Symbol });

                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1DK FinishRecoverData " + qData.Symbol });
                                IsOrderDataIng = false;
                                TimerOrderData();
                                IsOrderData2Ing = false;
                                TimerOrderData2();
                                #endregion
                                return;
                            }

                            // Minute data is accepted only when the chart is in minute-period mode
                            // with a positive m_minute_interval. For example, an interval of 0
                            // discards the batch through the handshake below.
                            if (m_type != TCoreLine.PERIOD_TYPE_MK || m_minute_interval <= 0)
                            {
                                #region 週期不相符不處理
                                m_bQuoteAPIRecovering = false;
                                SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Period Ignore " + qData.Symbol });

                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1MK FinishRecoverData " + qData.Symbol });
                                IsOrderDataIng = false;
                                TimerOrderData();
                                IsOrderData2Ing = false;
                                TimerOrderData2();
                                #endregion
                                return;
                            }

                            nSymbol = qData.Symbol;

                            if (qData.Symbol == m_symbol)
                            {
                                #region 檢查今開高低是否需要更新 (2014/12/16)
                                // The key joins the minute period type as an int, the symbol and
                                // the fixed suffix ",2,2". It names a pending "today" request for
                                // this symbol in dictNeedAddToday.
                                string Key = ((int)TCoreLine.PERIOD_TYPE_MK).ToString() + "," + qData.Symbol + ",2,2";
                                // A batch with both times 0 returns before any handshake step.
                                // m_bQuoteAPIRecovering, IsOrderDataIng and the timer are left as
                                // they were.
                                if (qData.StartTime == 0 && qData.EndTime == 0)
                                {
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1:" + qData.Symbol + " DATA_TYPE_1MK Ignore StartTime:0 EndTime:0" });
                                    return;
                                }
                                else if (qData.StartTime == 2 && qData.EndTime == 2 && !dictNeedAddToday.ContainsKey(Key))
                                {
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1:" + qData.Symbol + " DATA_TYPE_1MK Ignore StartTime:2 EndTime:2" });
                                    return;
                                }
                                else if (qData.StartTime == 2 && qData.EndTime == 2 && dictNeedAddToday.ContainsKey(Key))
                                {
                                    dictNeedAddToday.Remove(Key);
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1:" + qData.Symbol + " DATA_TYPE_1MK UpdateTodayFlag StartTime:2 EndTime:2" });
                                }
                                #endregion

                                #region 主動回補 symbol1
                                lock (XDataList)
                                {
                                    lock (OriDataList)
                                    {
                                        // isClear records that this was the first fill, so the
                                        // live bars gathered in todayDataList before history
                                        // arrived can be replayed into XDataList.
                                        bool isClear = false;
                                        if (OriDataList.Count < 1)
                                        {
                                            XDataList.Clear();
                                            KDataList.Clear();
                                            isClear = true;
                                        }
                                        TCQuoteWrapperAPILib.TechanicalAnalysisItem item = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                                        setMKDataExtend(qData, item, OriDataList, XDataList);
                                        if (isClear)
                                        {
                                            foreach (KData nowdata in todayDataList)
                                            {
                                                try
                                                {
                                                    // If the period type is no longer minutes, the
                                                    // buffered bars are discarded. The break right after
                                                    // Clear stops the loop before it would continue over
                                                    // the changed collection.
                                                    if (m_type != TCoreLine.PERIOD_TYPE_MK)
                                                    {
                                                        todayDataList.Clear();
                                                        break;
                                                    }
                                                    // Each buffered bar is passed as Clone() to
                                                    // setNowDataToMK, which folds it into XDataList. A
                                                    // failure on one bar is logged and the loop moves on
                                                    // to the next.
                                                    setNowDataToMK(nowdata.Clone(), XDataList);
                                                }
                                                catch (Exception ex)
                                                {
                                                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                                                }
                                            }
                                        }

                                    }
                                }

                                // realData is seeded from the last KDataList bar only while its
                                // utcDate is still unset. A later batch therefore does not
                                // overwrite a realData that is already filled.
                                if (realData.utcDate <= 0 && KDataList.Count > 0)
                                {
                                    realData = KDataList.Last().Clone();
                                }

                                // If no live quote has set m_LastQuote1 yet, the newest recovered
                                // bar stands in for it. This gives the realData copy below real
                                // values to use.
                                if (m_LastQuote1.utcDate == 0 && XDataList.Count > 0)
                                {
                                    SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK LastQuote1.Clone " + qData.Symbol + " utcDate=0 && XDataList.Count=" + XDataList.Count });
                                    m_LastQuote1 = XDataList.Last().Clone();
                                }

                                if (string.IsNullOrWhiteSpace(m_symbol2)) // 只在只有symbol的時候設定realData. symbol2會當掉是因為XDataList只有symbol的資料
                                {
                                    realData.Close = m_LastQuote1.Close;
                                    realData.Volume = m_LastQuote1.Volume;
                                    realData.todayVolume = m_LastQuote1.todayVolume;
                                    realData.UnchVolume = m_LastQuote1.UnchVolume;
                                }

                                m_bQuoteAPIRecovering = false;
                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);

                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol1 DATA_TYPE_1MK FinishRecoverData " + qData.Symbol });
                                // isExtendRecover decides between two endings. Either further
                                // history is requested, or the usual CombineData, flag reset and
                                // timer call below run.
                                bool isExtendRecover = false;
                                if (m_startTime == "2") // 當起始時間為交易時段起始時間時, 需要補資料達到最大根數
                                {
                                    if ((TC_ContainerType != ContainerType.OnlyWeekK) || TC_isNormalType) // 週K不該做這件事
                                    {
                                        // m_bNeedFirstExt is a one-shot flag. It is cleared before
                                        // extending so that later batches for this symbol take the
                                        // normal path.
                                        if (m_bNeedFirstExt)
                                        {
                                            m_bNeedFirstExt = false;
                                            // The cutoff defaults to the current UTC time and is
                                            // replaced by the oldest held bar's time when that
                                            // bar's stamp looks valid.
                                            DateTime dtFirstEndtTime = DateTime.UtcNow;

                                            if (OriDataList.Count > 0)
                                            {
                                                // 取出最舊一筆資料, 將其作為最後回補的截止時間點. 
                                                // 這樣的作法是因為會最後確認是否這時間點已在原始資料, 若遺失的話會回補
                                                KData firstKData = OriDataList.First().Clone();
                                                // Bounds check on the yyyymmdd date and hhmmss time.
                                                // For example, utcTime 235959 passes and 240000
                                                // fails, which leaves the cutoff at UtcNow.
                                                if (firstKData.utcDate > 19110101 && firstKData.utcDate < 21001231 && firstKData.utcTime >= 0 && firstKData.utcTime < 240000)
                                                {
                                                    // The bar's stamp becomes a local DateTime through
                                                    // UtcToLocal and is then turned into UTC for
                                                    // ExtendRecoverData.
                                                    dtFirstEndtTime = UtcToLocal(firstKData.utcDate, firstKData.utcTime);
                                                    dtFirstEndtTime = dtFirstEndtTime.ToUniversalTime();
                                                }
                                            }

                                            // On the extension path, the lists are combined and
                                            // IsOrderDataIng is cleared, but TimerOrderData is not
                                            // called. The request flow continues from
                                            // ExtendRecoverData instead.
                                            CombineData();
                                            IsOrderDataIng = false;
                                            if (TC_TimeType == TCoreLine.PERIOD_TYPE_MK)
                                            {
                                                // In minute mode the day count is lowered by 2 only
                                                // when it is above 2. For example, 10 becomes 8,
                                                // while 2 and 1 stay as they are.
                                                int tmpDayCount = m_day_count_minK;

                                                if (tmpDayCount > 2)
                                                    tmpDayCount -= 2;
                                                ExtendRecoverData(dtFirstEndtTime, tmpDayCount);
                                            }
                                            else
                                                ExtendRecoverData(dtFirstEndtTime, m_day_count_minK);
                                            isExtendRecover = true;
                                        }
                                    }
                                }
                                // This is the normal ending when no extension was started: combine
                                // the lists, clear the flag, then call the timer.
                                if (!isExtendRecover)
                                {
                                    CombineData();
                                    IsOrderDataIng = false;
                                    TimerOrderData();
                                }
                                #endregion 主動回補 symbol1
                            }
                            else if (qData.Symbol == m_symbol2)
                            {
                                #region 檢查今開高低是否需要更新 (2014/12/16)
                                // The second symbol uses the same dictNeedAddToday key scheme and
                                // the same 0/0 and 2/2 filtering as the first.
                                string Key = ((int)TCoreLine.PERIOD_TYPE_MK).ToString() + "," + qData.Symbol + ",2,2";
                                if (qData.StartTime == 0 && qData.EndTime == 0)
                                {
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol2:" + qData.Symbol + " DATA_TYPE_1MK Ignore StartTime:0 EndTime:0" });
                                    return;
                                }
                                else if (qData.StartTime == 2 && qData.EndTime == 2 && !dictNeedAddToday.ContainsKey(Key))
                                {
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol2:" + qData.Symbol + " DATA_TYPE_1MK Ignore StartTime:2 EndTime:2" });
                                    return;
                                }
                                else if (qData.StartTime == 2 && qData.EndTime == 2 && dictNeedAddToday.ContainsKey(Key))
                                {
                                    dictNeedAddToday.Remove(Key);
                                    SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol2:" + qData.Symbol + " DATA_TYPE_1MK UpdateTodayFlag StartTime:2 EndTime:2" });
                                }
                                #endregion

                                #region 主動回補 symbol2
                                // The second symbol's minute merge, with the same first-fill
                                // replay of todayDataList2 into XDataList2.
                                lock (XDataList2)
                                {
                                    lock (OriDataList)
                                    {
                                        bool isClear = false;
                                        if (OriDataList2.Count < 1)
                                        {
                                            XDataList2.Clear();
                                            isClear = true;
                                        }
                                        TCQuoteWrapperAPILib.TechanicalAnalysisItem item = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                                        setMKDataExtend(qData, item, OriDataList2, XDataList2);
                                        if (isClear)
                                        {
                                            foreach (KData nowdata in todayDataList2)
                                            {
                                                try
                                                {
                                                    if (m_type != TCoreLine.PERIOD_TYPE_MK)
                                                    {
                                                        todayDataList2.Clear();
                                                        break;
                                                    }
                                                    setNowDataToMK(nowdata.Clone(), XDataList2);
                                                }
                                                catch (Exception ex)
                                                {
                                                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                                                }
                                            }
                                        }

                                    }
                                }

                                // For the second symbol, CombineData runs before
                                // FinishRecoverData. m_LastQuote2 is seeded from XDataList2 only
                                // after that message, and no history extension is attempted.
                                m_bQuoteAPIRecovering = false;
                                CancelOrder(qData.Symbol, qData.StartTime.ToString(), qData.EndTime.ToString(), qData.DataType);
                                CombineData();
                                Func.SendMessage(this, MessageType.Action, "FinishRecoverData", TC_StatusChange);
                                SystemLogger(LogStatus.Warn, this, new string[] { "[QuoteAPI_OnQuoteData] Symbol2 DATA_TYPE_1MK FinishRecoverData " + qData.Symbol });

                                // If no live quote has set m_LastQuote2 yet, the newest recovered
                                // bar of the second symbol stands in for it.
                                if (m_LastQuote2.utcDate == 0 && XDataList2.Count > 0)
                                {
                                    m_LastQuote2 = XDataList2.Last().Clone();
                                    SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK LastQuote2.Clone " + qData.Symbol + " utcDate=0 && XDataList2.Count=" + XDataList2.Count });
                                }
                                IsOrderData2Ing = false;
                                TimerOrderData2();
                                #endregion 主動回補 symbol2
                            }
                            SystemLogger(LogStatus.Warn, this, new string[] { "QuoteAPI_OnQuoteData DATA_TYPE_1MK End " + qData.Symbol });
                        }
                        break;
                    // Two-second bars are dropped here, as are TKS, 20LV and any unknown type
                    // below, and none of them triggers a refresh.
                    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_2SK:
                    	#region Ignore this data type
                    	return;
                    #endregion
                    #region Ignore this data type
		    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_TKS:
		    case TCCommAPILib.TCConstant.TC_DATATYPE.DATA_TYPE_20LV:
                    	return;
                    default:
                        // Ignore this data type
                        return;
                    #endregion
                }
                #region DATA_TYPE_1DK, DATA_TYPE_1MK
                // Only accepted daily or minute batches reach this point. Exceptions are logged so
                // the callback does not throw back into the quote API.
                try
                {
                    // Nothing is refreshed while the control is closing.
                    if (isCloseing)
                        return;

                    // draw realtime data
                    if (m_shift == 0)
                    {
                        // drawRealTime follows m_shift: it is true only when the shift is zero,
                        // and any non-zero shift turns it off.
                        drawRealTime = true;
                    }
                    else
                    {
                        drawRealTime = false;
                    }

                    if (!IsKDataReady && nSymbol == m_symbol) // 只有當symbol的資料回補完，才更新資料
                    {
                        // On the first completed batch for the first symbol, M_EndQueryKData is
                        // sent to the group before IsKDataReady is set. Because the next block
                        // then also sees IsKDataReady, two UpdateMuiltiData calls are queued that
                        // first time.
                        Func.SendMessage(this, MessageType.Action, M_EndQueryKData, M_GroupName);
                        IsKDataReady = true; // 強迫K棒資料準備與畫面更新
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(delegate
                        {
                            UpdateMuiltiData(false);
                        }));
                    }

                    if (IsKDataReady)
                    {
                        // UpdateMuiltiData is posted to the UI thread because this callback can
                        // arrive on another thread. The real-time info update is also posted to
                        // the UI thread, inside that method.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(delegate
                        {
                            UpdateMuiltiData(false);// 由於沒有做Network Trigger, 所以回補完不會更新畫面資料, 因此增加此段
                        }));
                        UpdateRealTimeInfo();
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
                #endregion
            }
            #endregion
            #region UpdateRealTimeInfo
            /// <summary>
            /// Refreshes the "today" row only when a second symbol is set, KDataList has bars and
            /// Numerator is non-zero. The work is posted to the Dispatcher and reads the last
            /// KDataList bar as a clone.
            /// </summary>
            private void UpdateRealTimeInfo()
            {
                if (!string.IsNullOrWhiteSpace(m_symbol2))
                {
                    if (KDataList != null && KDataList.Count > 0 && Numerator != 0)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(delegate
                        {
                            try
                            {
                                KData temp = KDataList.Last().Clone();
                                // Int64.MinValue marks a missing field. Missing prices are shown
                                // as an empty string and missing volumes as 0, and prices are
                                // formatted for the first symbol.
                                todayData_db.Rows[0]["OPEN"] = TC_TradeFormat((temp.Open == Int64.MinValue) ? "" : Util.ConvertToDisplay(m_symbol, temp.Open));
                                todayData_db.Rows[0]["HIGH"] = TC_TradeFormat((temp.High == Int64.MinValue) ? "" : Util.ConvertToDisplay(m_symbol, temp.High));
                                todayData_db.Rows[0]["LOW"] = TC_TradeFormat((temp.Low == Int64.MinValue) ? "" : Util.ConvertToDisplay(m_symbol, temp.Low));
                                todayData_db.Rows[0]["CLOSE"] = TC_TradeFormat((temp.Close == Int64.MinValue) ? "" : Util.ConvertToDisplay(m_symbol, temp.Close));
                                todayData_db.Rows[0]["VOLUME"] = (temp.todayVolume == Int64.MinValue) ? 0 : temp.todayVolume;
                                todayData_db.Rows[0]["QTY"] = (temp.Volume == Int64.MinValue) ? 0 : temp.Volume;
                                // TIME always comes from the bar's full stamp. For periods other
                                // than minutes, DATE is taken from the date with time 0.
                                DateTime dt = UtcToLocal(temp.utcDate, temp.utcTime);
                                todayData_db.Rows[0]["TIME"] = string.Format("{0:HH:mm:ss}", dt);
                                if (m_type != TCoreLine.PERIOD_TYPE_MK)
                                {
                                    dt = UtcToLocal(temp.utcDate, 0);
                                }
                                todayData_db.Rows[0]["DATE"] = string.Format("{0:yyyy/MM/dd}", dt); ;
                                // UPDOWN is Close minus Open in raw units, converted for display.
                                // For example, Open 100 and Close 103 give 3 before conversion,
                                // and it is 0 when either value is missing.
                                if (temp.Open == Int64.MinValue || temp.Close == Int64.MinValue)
                                {
                                    todayData_db.Rows[0]["UPDOWN"] = 0;
                                }
                                else
                                {
                                    Int64 iTemp = temp.Close - temp.Open;
                                    todayData_db.Rows[0]["UPDOWN"] = TC_TradeFormat(Util.ConvertToDisplay(m_symbol, iTemp));
                                }
                                // The reference price is the previous bar's close when at least
                                // two bars exist. With a single bar, that bar's Open is used.
                                if (KDataList.Count > 1)
                                {
                                    TC_RefPrice = KDataList[KDataList.Count - 2].Close;  // 參考價
                                }
                                else
                                {
                                    TC_RefPrice = temp.Open;  // 參考價
                                }

                                // Every listener in RTList receives the same cloned bar, inside
                                // the same try block.
                                foreach (RealTimeInterface rt in RTList)
                                {
                                    rt.TC_RealTimeData(temp);
                                }
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                            }
                        }));
                    }
                }
            }
            #endregion
            #region ParseOptGreeksData
            // Call when Receive Greeks data
            private bool ParseOptGreeksData(TCQuoteWrapperAPILib.qdOptionGreeks qData)
            {
                // Handles option Greeks for the first symbol only and returns false for any other
                // symbol. The branches below only decide bHasLastQuote, and across all of them
                // UpdateRealDataGreeks runs exactly once per accepted call.
                if (qData.Symbol != m_symbol)
                    return false;

                bool bHasLastQuote = false;
                if (IsKDataReady)
                {
                    if (XDataList.Count > 0)
                    {
                        UpdateRealDataGreeks(qData);
                        bHasLastQuote = true;
                    }
                    else if (OriDataList.Count > 0)
                    {
                        UpdateRealDataGreeks(qData);
                        bHasLastQuote = true;
                    }
                }
                else
                {
                    if (todayDataList.Count > 0)
                    {
                        UpdateRealDataGreeks(qData);
                        bHasLastQuote = true;
                    }
                }

                if (!bHasLastQuote)
                {
                    UpdateRealDataGreeks(qData);
                }

                // Before history is ready, only realData is updated and nothing is redrawn.
                if (IsKDataReady)
                {
                    UpdateMuiltiData(false);
                    // The draw timer is sped up only when IsNeedGreeksUpdate is set and
                    // TC_TotalBarCount lies in (TC_ViewBarIndex, TC_ViewBarIndex +
                    // TC_ViewBarCount]. For example, with index 50 and count 30, totals of 51
                    // through 80 qualify.
                    if (IsNeedGreeksUpdate && TC_TotalBarCount > TC_ViewBarIndex && TC_TotalBarCount <= TC_ViewBarIndex + TC_ViewBarCount)
                    {
                        m_timerDrawTechs.Interval = System.TimeSpan.FromMilliseconds(100); 
                        // m_nDrawLastBar is raised to at least 1 and never lowered here.
                        if (m_nDrawLastBar < 1)
                            m_nDrawLastBar = 1;
                    }
                }

                return true;
            }
            #endregion
            #region UpdateRealDataGreeks
            /// <summary>
            /// Writes the Greeks to realData and then to the last bar of KDataList and XDataList.
            /// Exceptions are logged and swallowed.
            /// </summary>
            private void UpdateRealDataGreeks(TCQuoteWrapperAPILib.qdOptionGreeks qData)
            {
                try
                {
                        if (qData.Symbol == m_symbol)
                        {
                            // 設定到realData, 然後設定到KDataList和XDataList最後一筆資料
                            realData.utcDate = qData.TradingDay;
                            // TradingDay and TradingHours become realData's utcDate and utcTime.
                            realData.utcTime = qData.TradingHours;

                            // As in the minute recovery path, price and volume are copied from
                            // m_LastQuote1 only in single-symbol mode.
                            if (string.IsNullOrWhiteSpace(m_symbol2))
                            {
                                realData.Close = m_LastQuote1.Close;
                                realData.Volume = m_LastQuote1.Volume;
                                realData.todayVolume = m_LastQuote1.todayVolume;
                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                            }

                            // The Greeks always go to realData, but they are copied onto the bars
                            // only when ImpVol is positive.
                            realData.ImpVol = qData.ImpVol;  
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;
                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            if (KDataList != null && KDataList.Count > 0)
                            {
                                // The last bar is cloned, changed and written back into the same
                                // slot instead of being edited in place. When ImpVol is 0 or
                                // below, the unchanged clone is still written back.
                                KData tmpKLine = KDataList.Last().Clone();

                                if (realData.ImpVol > 0)
                                {
                                    tmpKLine.ImpVol = realData.ImpVol;
                                    tmpKLine.VIX = realData.VIX;
                                    tmpKLine.Delta = realData.Delta;
                                    tmpKLine.Gamma = realData.Gamma;
                                    tmpKLine.Vega = realData.Vega;
                                    tmpKLine.Theta = realData.Theta;
                                    tmpKLine.Rho = realData.Rho;
                                    tmpKLine.CallOI = realData.CallOI;
                                    tmpKLine.CallVol = realData.CallVol;
                                    tmpKLine.PutOI = realData.PutOI;
                                    tmpKLine.PutVol = realData.PutVol;
                                    tmpKLine.VIX1 = realData.VIX1;
                                    tmpKLine.VIX2 = realData.VIX2;
                                }

                                KDataList[KDataList.Count - 1] = tmpKLine;
                            }

                            // XDataList is updated under its own lock, the same lock the recovery
                            // path takes, while KDataList above is updated without one.
                            lock (XDataList)
                            {
                                if (XDataList != null && XDataList.Count > 0)
                                {
                                    KData tmpKLine = XDataList.Last().Clone();

                                    if (realData.ImpVol > 0)
                                    {
                                        tmpKLine.ImpVol = realData.ImpVol;
                                        tmpKLine.VIX = realData.VIX;
                                        tmpKLine.Delta = realData.Delta;
                                        tmpKLine.Gamma = realData.Gamma;
                                        tmpKLine.Vega = realData.Vega;
                                        tmpKLine.Theta = realData.Theta;
                                        tmpKLine.Rho = realData.Rho;
                                        tmpKLine.CallOI = realData.CallOI;
                                        tmpKLine.CallVol = realData.CallVol;
                                        tmpKLine.PutOI = realData.PutOI;
                                        tmpKLine.PutVol = realData.PutVol;
                                        tmpKLine.VIX1 = realData.VIX1;
                                        tmpKLine.VIX2 = realData.VIX2;
                                    }

                                    XDataList[XDataList.Count - 1] = tmpKLine;
                                }
                            }
                        }
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }
            #endregion
        #endregion
        #region ISecondDataInterface Members

            #region TC_SymbolLookup
            /// <summary>
            /// Returns null whenever the quote API is disconnected, symbol-lookup updates are off
            /// or the control is closing. Callers must handle that null.
            /// </summary>
            public List<string> TC_SymbolLookup(string symbol)
            {
                if (isQuoteApiConnected && isOnSymbolLookupUpdate && !isCloseing)
                {
                    return Quote.SymbolLookup(QuoteAPI, 0, symbol);
                }
                else
                    return null;
            }
            #endregion
            #region TC_GetSymbolName
            public string TC_GetSymbolName(string symbol)
            {
                // The input symbol is the fallback result if QuoteAPI is null or any step below
                // throws.
                string rt = symbol;
                try
                {
                    if (QuoteAPI != null)
                    {
                        rt = Util.GetSymbolName(symbol);
                        if (!string.IsNullOrWhiteSpace(symbol) && symbol.EndsWith(".HOT"))
                        {
                            // For ".HOT" symbols, the last dot-separated part of HotMonth replaces
                            // every "HOT" in the name, followed by " *". For example, HotMonth
                            // "A.B.C" turns "XYZ HOT" into "XYZ C *".
                            string HotMonth = Util.GetInstrumentInfo(symbol).HotMonth.Split(new char[] { '.' }).Last();
                            rt = rt.Replace("HOT", HotMonth + " *");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }

                return rt;
            }
            #endregion
            #region GetViewMaxMin
            /// <summary>
            /// Finds the price and volume range over the visible bars, from TC_ViewBarIndex for
            /// TC_ViewBarCount bars, clipped at the list end. For example, index 10 and count 5
            /// scan bars 10 through 14.
            /// </summary>
            public void GetViewMaxMin()
            {
                try
                {
                    int viewIndex = TC_ViewBarIndex;
                    if (viewIndex >= 0 && viewIndex < KDataList.Count)
                    {
                        // The first visible bar seeds every extreme and both indexes, whatever its
                        // values, so later bars only replace it when they are strictly higher or
                        // lower.
                        max_price_index = viewIndex;
                        min_price_index = viewIndex;

                        KData kdata = KDataList[viewIndex];
                        long Max_Vol = kdata.Volume;
                        long Min_Vol = kdata.Volume;
                        max_price = kdata.High;
                        min_price = kdata.Low;
                        for (int i = viewIndex + TC_ViewBarCount, j = viewIndex + 1; j < i && j < KDataList.Count; j++)
                        {
                            kdata = KDataList[j].Clone();
                            // Volume extremes are tracked for every bar, in both single-symbol and
                            // two-symbol mode.
                            if (kdata.Volume > Max_Vol)
                                Max_Vol = kdata.Volume;
                                if (kdata.Volume < Min_Vol)
                                    Min_Vol = kdata.Volume;
                            // In single-symbol mode, bars with a non-positive High, Open or Low
                            // are left out of the price range. In two-symbol mode every bar
                            // counts.
                            if (m_symbol2 == "")
                            {
                                if (kdata.High > 0 && kdata.Open > 0 && kdata.Low > 0)
                                {
                                    if (kdata.High > max_price)
                                    { max_price = kdata.High; max_price_index = j; }
                                    if (kdata.Low < min_price)
                                    { min_price = kdata.Low; min_price_index = j; }
                                }
                            }
                            else
                            {
                                if (kdata.High > max_price)
                                { max_price = kdata.High; max_price_index = j; }
                                if (kdata.Low < min_price)
                                { min_price = kdata.Low; min_price_index = j; }
                            }
                        }

                        // The volume ceiling is raised by 50 before scaling. For example, a
                        // largest volume of 950 with m_nShowVolumeDivUnit 100 gives 1000/100 = 10.
                        Max_Vol += 50; // 成交量轴再拉高一格
                        max_volume = Max_Vol/m_nShowVolumeDivUnit;
                        min_volume = Min_Vol/m_nShowVolumeDivUnit;
                    }
                    else
                    {
                        // A negative index, or one past the list end, including an empty list,
                        // resets every extreme and index to 0.
                        max_price_index = 0;
                        min_price_index = 0;
                        max_volume = 0;
                        min_volume = 0;
                        max_price = 0;
                        min_price = 0;
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }
            #endregion
        #endregion
    }
}
