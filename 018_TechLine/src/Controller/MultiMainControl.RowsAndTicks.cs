/*
 * Turns the chart source's "|"-separated history rows into KData bars, and folds each real-time
 * tick into the last fixed-minute bar or appends new bars. getItemData pages through the
 * Techanical item range and filters FIXEDTIME_1K rows against session windows (HHMMSS open/close
 * pairs). It also stamps each kept bar with its session bounds and keeps a running per-date
 * volume. setNowDataToMK rounds a tick up to its bar end time inside the tick's session, then
 * updates the last bar, pads any gap with flat bars, or starts a new session. While it adds bars
 * it records axis-mark indices in timeScaleMonthList and updates the TC_ price and volume
 * extremes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using I4Framework;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Fills oriList in place and returns nothing; rows parsed before an exception stay in the
        /// list, and the exception is only logged.
        /// </summary>
        private void getItemData(TCQuoteWrapperAPILib.TechanicalAnalysis Techanical, List<KData> oriList)
        {
            // Rows are fetched in windows of about page items; end is advanced before each request
            // and clamped to the last index.
            int end = 0, page = 1000, start = 0;
            // Each fetched block holds one row per CRLF-separated line.
            string[] series = { "\r\n" };
            KData pSymbol;

            try
            {
                object con;
                bool isLogging;
                // Per-row logging is on only when the app property DebugLogTCore equals "1"; any
                // other value or null turns it off.
                con = I4Framework.Func.GetAppCommonProperty("DebugLogTCore", "");
                if (con != null && con.ToString() == "1")
                {
                    isLogging = true;
                }
                else
                {
                    isLogging = false;
                }
                // Running volume for the current utcDate, written into each bar's todayVolume; it
                // resets when a bar's date differs from the last bar already in oriList.
                long lTodayVolume = 0;
                string dateCurrent = "";
                // Session windows for the date now being parsed, rebuilt from mapSpecificOCT
                // whenever the row date changes; index i of each list forms one open/close pair.
                List<int> beginListSpec = new List<int>();
                List<int> endListSpec = new List<int>();
                while (start < Techanical.ItemCount)
                {
                    // Example with ItemCount 1500: the first request is GetItemData(0, 1000), then
                    // start becomes 1001, end 2000 is clamped to 1499, and after that request
                    // start becomes 1500 and the loop stops.
                    end = end + page;

                    if (end >= Techanical.ItemCount)
                        end = Techanical.ItemCount - 1;

                    string sbReturnPack = Techanical.GetItemData(start, end);

                    // An empty block still advances start, so the loop cannot repeat the same
                    // window.
                    if (string.IsNullOrEmpty(sbReturnPack))
                    {
                        start = end + 1;
                        continue;
                    }

                    // StringSplitOptions.None keeps empty lines; they contain no "|" and are
                    // dropped by the check below.
                    string[] QueryResult = sbReturnPack.Split(series,StringSplitOptions.None);
                    DateTime nKDataTime = DateTime.UtcNow;

                    for (int j = 0; j < QueryResult.Length; j++)
                    {
                        if (isLogging == true)
                        {
                            SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { "getItemData = "+QueryResult[j] });
                        }
                        // Only lines whose first "|" comes after position 0 are parsed; a line
                        // that starts with "|" or has none is skipped.
                        if (QueryResult[j].IndexOf("|") > 0)
                        {
                            string[] tempData = QueryResult[j].Split('|');                            

                            pSymbol = new KData();

                            string myDate = tempData[0];
                            // TryParse leaves utcDate at 0 if field 0 is not a number; the raw
                            // string is still used as the key for the date-change check.
                            Int32.TryParse(myDate, out pSymbol.utcDate);
                            // Rows are expected to be grouped by date, so the map lookup runs only
                            // once per run of equal dates.
                            if (myDate != dateCurrent)
                            {
                                beginListSpec.Clear();
                                endListSpec.Clear();
                                dateCurrent = myDate;
                                if (mapSpecificOCT.ContainsKey(myDate) == true)
                                {
                                    string[] OCTs = mapSpecificOCT[myDate];
                                    if (OCTs != null && OCTs.Length > 1)
                                    {
                                        for (int i = 0; i < OCTs.Length; i += 2)
                                        {
                                            // Entries are HHMM strings converted to HHMMSS
                                            // integers, e.g. "0845" gives 8*10000 + 45*100 =
                                            // 84500; entries are consumed in open/close pairs.
                                            int OpenTime = Int32.Parse(OCTs[i].Substring(0, 2)) * 10000 + Int32.Parse(OCTs[i].Substring(2)) * 100;
                                            beginListSpec.Add(OpenTime);
                                            int closeTime = Int32.Parse(OCTs[i + 1].Substring(0, 2)) * 10000 + Int32.Parse(OCTs[i + 1].Substring(2)) * 100;
                                            endListSpec.Add(closeTime);
                                        }
                                    }
                                }
                            }

                            // In cycles other than FIXEDTIME_1K, field 1 is not read; the
                            // displayed time comes from a session open time chosen below, and no
                            // session filtering is done.
                            if (m_type != (int)Define.CandleCycle.FIXEDTIME_1K)
                            {
                                int iNowBarTime = pSymbol.utcTime;
                                DateTime utcTime = UtcToLocal(pSymbol.utcDate, pSymbol.utcTime);
                                int iDow = (int)utcTime.DayOfWeek;

                                // Priority for the displayed open time: the date's special windows
                                // from mapSpecificOCT, then the special weekday list when
                                // m_bNewFormatOCT matches the weekday, then the first regular open
                                // time; if none applies, pSymbol.utcTime as it stands is used.
                                if (beginListSpec.Count > 0)
                                {
                                    iNowBarTime = beginListSpec.First();
                                }
                                else if (m_bNewFormatOCT && iDow == m_iNewFormatOCT)
                                {
                                    iNowBarTime = m_iOpenTimeSpe.First();
                                }
                                else if (m_iOpenTime.Count > 0)
                                {
                                    iNowBarTime = m_iOpenTime.First();
                                }
                                nKDataTime = UtcToLocal(pSymbol.utcDate, iNowBarTime);
                            }
                            else
                            {
                                // In minute mode, field 1 is the bar time as HHMMSS and decides
                                // which session window the row belongs to.
                                pSymbol.utcTime = int.Parse(tempData[1]);

                                DateTime CurrentUTC = UtcToLocal(pSymbol.utcDate, pSymbol.utcTime);
                                // Defaults used only when no window list has entries; in that case
                                // no loop runs, inOCTRange stays false and the row is dropped.
                                int beginTime = 0, endTime = 240000;
                                bool inOCTRange = false;

                                int iDow = (int)CurrentUTC.DayOfWeek;
                                if (beginListSpec.Count > 0 && endListSpec.Count > 0)
                                {
                                    for (int i = 0; i < beginListSpec.Count && i < endListSpec.Count; i++)
                                    {
                                        beginTime = beginListSpec[i];
                                        endTime = endListSpec[i];
                                        // Window test in HHMMSS: equal bounds mean the whole day;
                                        // begin < end is an inclusive range; begin > end wraps
                                        // past midnight. For example, with 150000 to 50000, both
                                        // 163000 and 30000 pass, while 100000 fails.
                                        if (beginTime == endTime
                                            || (beginTime < endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime <= endTime)
                                            || (beginTime > endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime < 240000)
                                            || (beginTime > endTime && pSymbol.utcTime >= 0 && pSymbol.utcTime <= endTime)
                                            )
                                        {
                                            inOCTRange = true;
                                            break;
                                        }
                                    }
                                }
                                else if (m_bNewFormatOCT && iDow == m_iNewFormatOCT)
                                {
                                    // Same test against the special weekday sessions, used only
                                    // when the date has no mapSpecificOCT entry.
                                    for (int i = 0; i < m_iOpenTimeSpe.Count && i < m_iCloseTimeSpe.Count; i++)
                                    {
                                        beginTime = m_iOpenTimeSpe[i];
                                        endTime = m_iCloseTimeSpe[i];
                                        if (beginTime == endTime
                                            || (beginTime < endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime <= endTime)
                                            || (beginTime > endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime < 240000)
                                            || (beginTime > endTime && pSymbol.utcTime >= 0 && pSymbol.utcTime <= endTime)
                                            )
                                        {
                                            inOCTRange = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Regular sessions; because of break, beginTime and endTime
                                    // keep the first window that matched.
                                    for (int i = 0; i < m_iOpenTime.Count && i < m_iCloseTime.Count; i++)
                                    {
                                        beginTime = m_iOpenTime[i];
                                        endTime = m_iCloseTime[i];
                                        if (beginTime == endTime
                                            || (beginTime < endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime <= endTime)
                                            || (beginTime > endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime < 240000)
                                            || (beginTime > endTime && pSymbol.utcTime >= 0 && pSymbol.utcTime <= endTime)
                                            )
                                        {
                                            inOCTRange = true;
                                            break;
                                        }
                                    }
                                }
                                // Rows outside every session of their source are left out of
                                // oriList entirely.
                                if (inOCTRange == false)
                                    continue;

                                nKDataTime = UtcToLocal(pSymbol.utcDate, pSymbol.utcTime);

                                // In TWF minute mode with more than one regular session, only rows
                                // inside the first session (or the first special weekday session)
                                // are kept, and that session's bounds replace the matched ones.
                                if (isTWF_MinK_Mode && isTWFSymbol() == true && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                                {
                                    beginTime = m_iOpenTime.First();
                                    endTime = m_iCloseTime.First();
                                    if (m_bNewFormatOCT && iDow == m_iNewFormatOCT)
                                    {
                                        beginTime = m_iOpenTimeSpe.First();
                                        endTime = m_iCloseTimeSpe.First();
                                    }
                                    if (!(beginTime == endTime
                                            || (beginTime < endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime <= endTime)
                                            || (beginTime > endTime && pSymbol.utcTime >= beginTime && pSymbol.utcTime < 240000)
                                            || (beginTime > endTime && pSymbol.utcTime >= 0 && pSymbol.utcTime <= endTime)
                                        )
                                        )
                                    {
                                        continue;//filter
                                    }
                                }
                                // These HHMMSS bounds travel with the bar; setNowDataToMK uses
                                // them to decide session boundaries and gap filling.
                                pSymbol.iOpenTime = beginTime;
                                pSymbol.iCloseTime = endTime;
                            }

                            // Date holds the utcDate number, while Time is HH:mm of nowKDataTime,
                            // the DateTime returned by UtcToLocal; setNowDataToMK matches bars on
                            // this Date/Time pair.
                            pSymbol.Date = pSymbol.utcDate;
                            pSymbol.Time = string.Format("{0:00}:{1:00}", nKDataTime.Hour, nKDataTime.Minute);
                            pSymbol.Open = long.Parse(tempData[3]);
                            pSymbol.High = long.Parse(tempData[4]);
                            pSymbol.Low = long.Parse(tempData[5]);
                            pSymbol.Close = long.Parse(tempData[6]);
                            pSymbol.Volume = long.Parse(tempData[2]);
                            // The comparison is against the last bar in oriList, so bars already
                            // present before this call also continue the running total. Example:
                            // two rows on one date with volumes 5 and 3 get todayVolume 5 and then
                            // 8.
                            if (oriList.Count > 0 && pSymbol.utcDate == oriList.Last().utcDate)
                            {
                                lTodayVolume += pSymbol.Volume;
                            }
                            else
                            {
                                lTodayVolume = pSymbol.Volume;
                            }
                            pSymbol.todayVolume = lTodayVolume;
                            pSymbol.UnchVolume = int.Parse(tempData[7]);

                            // Fixed field positions; a missing or non-numeric field makes
                            // long.Parse throw, and the catch then ends the whole load.
                            pSymbol.ImpVol = long.Parse(tempData[8]);
                            pSymbol.VIX = long.Parse(tempData[17]);
                            pSymbol.BIV = long.Parse(tempData[9]);
                            pSymbol.SIV = long.Parse(tempData[10]);
                            pSymbol.Delta = long.Parse(tempData[11]);
                            pSymbol.Gamma = long.Parse(tempData[12]);
                            pSymbol.Vega = long.Parse(tempData[13]);
                            pSymbol.Theta = long.Parse(tempData[14]);
                            pSymbol.Rho = long.Parse(tempData[15]);
                            pSymbol.CallOI = long.Parse(tempData[18]);
                            pSymbol.CallVol = long.Parse(tempData[19]);
                            pSymbol.PutOI = long.Parse(tempData[20]);
                            pSymbol.PutVol = long.Parse(tempData[21]);
                            pSymbol.VIX1 = long.Parse(tempData[27]);
                            pSymbol.VIX2 = long.Parse(tempData[28]);
                            
                            oriList.Add(pSymbol);
                        }
                    }
                    // The next window starts just after the inclusive end of the current one.
                    start = end + 1;
                }
                SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { "getItemData after filter Count=" + oriList.Count +" , TodayVolume="+ lTodayVolume });
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, so oriList keeps whatever bars were added before
                // the failure.
                SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns true when a bar was appended, or when the updated last bar has a close or volume
        /// outside TC_PriceMax/TC_PriceMin/TC_VolumeMax. When bUpdateMulti is set, it calls
        /// UpdateMuiltiData(false) after an in-place update and UpdateMuiltiData(true) after each
        /// append.
        /// </summary>
        private bool setNowDataToMK(KData pData, List<KData> xList, bool bUpdateMulti = false)
        {
            // Only fixed-minute bars with a positive interval are handled; interval 0 would
            // otherwise make the modulo below divide by zero.
            if (m_type != (int)Define.CandleCycle.FIXEDTIME_1K || m_minute_interval <= 0)
                return false;

            bool isNewBar = false;

            //用來更新K棒資訊時，這之現在進來的比高低價時，取出來使用的
            if (pData.Close > TC_PriceMax_All)
                TC_PriceMax_All = pData.Close;
            if (pData.Close < TC_PriceMin_All)
                TC_PriceMin_All = pData.Close;

            // Works on a clone so pData is not changed; the tick starts as a one-price bar whose
            // open, high, low and close all equal its close.
            var nowData = pData.Clone();
            //更新高低開
            nowData.Open = nowData.Close;
            nowData.High = nowData.Close;
            nowData.Low = nowData.Close;
            DateTime nowDataUTC = UtcToLocal(nowData.utcDate, nowData.utcTime);
            DateTime nowDataDT = DateTime.UtcNow;

            // Drops the seconds, then adds one minute, so a tick at 093015 belongs to the bar
            // stamped 093100; a tick at exactly 093000 also moves to 093100.
            nowData.utcTime = nowData.utcTime - nowData.utcTime % 100;
            nowDataUTC = UtcToLocal(nowData.utcDate, nowData.utcTime);

            nowDataUTC = nowDataUTC.AddMinutes(1);//秒數去掉判斷後加1分鐘
            nowDataDT = nowDataUTC.ToUniversalTime();

            // utc fields are rebuilt from the shifted time via ToUniversalTime, so a shift past
            // midnight also rolls utcDate.
            nowData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
            nowData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;

            //get limit time in openclose range
            DateTime openT = UtcToLocal(nowData.utcDate, nowData.iOpenTime);
            // A close stored as 24:00 or later is wrapped into the day, e.g. 243000 becomes 3000
            // (00:30).
            int closeUTC = nowData.iCloseTime;
            if (closeUTC >= 240000)
                closeUTC -= 240000;
            DateTime closeT = UtcToLocal(nowData.utcDate, closeUTC);
            // A close at or before the open marks an overnight session, so the close moves to the
            // next day.
            if (openT >= closeT)
                closeT = closeT.AddDays(1);
            // A tick stamped after the session close is pinned to the close, so late ticks fold
            // into the final bar.
            if (nowDataUTC > closeT)
            {
                nowDataUTC = closeT;
                nowDataDT = nowDataUTC.ToUniversalTime();
                nowData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                nowData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;
            }

            // Both times are turned into minutes of the day; span is the number of minutes since
            // the session open, with 1440 added across midnight. Example: open 84500 gives 525,
            // now 93100 gives 571, span 46.
            int iOpenTime = nowData.iOpenTime / 10000 * 60 + nowData.iOpenTime / 100 % 100;
            int iNowTime = nowData.utcTime / 10000 * 60 + nowData.utcTime / 100 % 100;
            int span = iNowTime - iOpenTime;
            if (span < 0)
                span += 1440;
            nowData.Date = nowDataUTC.Year * 10000 + nowDataUTC.Month * 100 + nowDataUTC.Day;
            nowData.Time = String.Format("{0:00}:{1:00}", nowDataUTC.Hour, nowDataUTC.Minute);


            // The m_quoteData lock covers only the rounding below; the xList changes that follow
            // run outside it.
            lock (m_quoteData)
            {
                int span1 = m_minute_interval;
                if (span1 > 1)
                {
                    int modSpan = span % span1;
                    // Rounds up to the next multiple of the interval from the open. With span 46
                    // and interval 5, modSpan is 1, so 4 minutes are added and the bar becomes
                    // 09:35. Any leftover seconds, such as those from a clamped close, are
                    // removed, and the result is capped at the close again.
                    if (modSpan != 0 || (modSpan == 0 && nowData.utcTime % 100 != 0))
                    {
                        nowDataUTC = nowDataUTC.AddMinutes(m_minute_interval - modSpan);
                        nowDataUTC = nowDataUTC.AddSeconds(0-nowData.utcTime % 100);
                        if (nowDataUTC > closeT)
                            nowDataUTC = closeT;
                    }
                    nowDataDT = nowDataUTC.ToUniversalTime();
                    nowData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                    nowData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;
                    nowData.Date = nowDataUTC.Year * 10000 + nowDataUTC.Month * 100 + nowDataUTC.Day;
                    nowData.Time = String.Format("{0:00}:{1:00}", nowDataUTC.Hour, nowDataUTC.Minute);
                }
            }

            //這邊開始來變就要來改變高低開收爽
            if (xList.Count > 0)
            {
                // Works on a clone of the last bar and writes it back by index, so the list
                // element is replaced rather than edited.
                var lastData = xList.Last().Clone();
                DateTime kdataUTC = UtcToLocal(lastData.utcDate, lastData.utcTime);
                // Same session: either the same calendar date of the converted time with the same
                // open time, or, across midnight, the same utcDate with the same open time.
                // Otherwise the tick starts a new session period.
                if ((kdataUTC.Date == nowDataUTC.Date && lastData.iOpenTime == nowData.iOpenTime) ||
                    (kdataUTC.Date != nowDataUTC.Date && lastData.utcDate == nowData.utcDate && lastData.iOpenTime == nowData.iOpenTime))
                {
                    // The tick falls in the last bar when both the Date number and the HH:mm
                    // string match.
                    if (lastData.Date == nowData.Date && lastData.Time == nowData.Time)
                    {
                        // A last bar whose close is not positive is left unchanged and the tick is
                        // dropped.
                        if (lastData.Close > 0)//check if there is valid data
                        {
                            lastData.utcDate = nowData.utcDate;
                            lastData.utcTime = nowData.utcTime;
                            lastData.Date = nowData.Date;
                            lastData.Time = nowData.Time;
                            if (nowData.Close > lastData.High)
                                lastData.High = nowData.Close;

                            if (nowData.Close < lastData.Low)
                                lastData.Low = nowData.Close;

                            lastData.Close = nowData.Close;
                            // Volume is added only when the tick's running day volume is above the
                            // todayVolume stored on the bar; a repeated tick with no higher total
                            // adds nothing.
                            if (nowData.todayVolume > lastData.todayVolume)
                            {
                                lastData.Volume = nowData.Volume + lastData.Volume;
                            }
                            if (lastData.Volume > TC_VolumeMax_All)
                                TC_VolumeMax_All = lastData.Volume;

                            lastData.UnchVolume = nowData.UnchVolume;
                            // Option and volatility fields are copied only when the tick carries a
                            // positive ImpVol; otherwise the bar keeps its earlier values.
                            if (nowData.ImpVol > 0)
                            {
                                lastData.ImpVol = nowData.ImpVol;
                                lastData.VIX = nowData.VIX;
                                lastData.Delta = nowData.Delta;
                                lastData.Gamma = nowData.Gamma;
                                lastData.Vega = nowData.Vega;
                                lastData.Theta = nowData.Theta;
                                lastData.Rho = nowData.Rho;
                                lastData.CallOI = nowData.CallOI;
                                lastData.CallVol = nowData.CallVol;
                                lastData.PutOI = nowData.PutOI;
                                lastData.PutVol = nowData.PutVol;
                                lastData.VIX1 = nowData.VIX1;
                                lastData.VIX2 = nowData.VIX2;
                            }
                            xList[xList.Count - 1] = lastData;

                            if (bUpdateMulti)
                            {
                                UpdateMuiltiData(false);
                            }

                            // An update inside the current bar still reports true when it pushes
                            // price or volume outside the current visible range.
                            if (nowData.Close > TC_PriceMax || nowData.Close < TC_PriceMin || lastData.Volume > TC_VolumeMax)
                                isNewBar = true;
                        }
                    }
                    else
                    {
                        // The last bar turns into a flat template at its close price with zero
                        // volume; clones of it fill the minutes with no trades.
                        lastData.Open = lastData.Close;
                        lastData.High = lastData.Close;
                        lastData.Low = lastData.Close;
                        lastData.Volume = 0;
                        // Filling happens only if the last bar was before its session close, or if
                        // the session covers the whole day (open equals close).
                        if (lastData.utcTime < lastData.iCloseTime || (lastData.iOpenTime == lastData.iCloseTime))
                        {
                            kdataUTC = UtcToLocal(lastData.utcDate, lastData.utcTime);
                            kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                            nowDataDT = kdataUTC.ToUniversalTime();
                            lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                            lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;

                            lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                            lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);
                            // Adds one flat bar per interval until the tick's bar time is reached.
                            // Example: last bar 09:35, tick bar 09:50, interval 5 adds 09:40 and
                            // 09:45.
                            while (kdataUTC < nowDataUTC)
                            {
                                // Axis marks store the list index of a bar that starts a new Date,
                                // or, for intervals of 10 minutes or less, a bar exactly a whole
                                // number of hours after the session open.
                                if (lastData.Date != xList.Last().Date)
                                {
                                    timeScaleMonthList.Add(xList.Count);

                                }
                                else if (m_minute_interval <= 10)
                                {
                                    iOpenTime = lastData.iOpenTime / 10000 * 60 + lastData.iOpenTime / 100 % 100;
                                    iNowTime = lastData.utcTime / 10000 * 60 + lastData.utcTime / 100 % 100;
                                    span = iNowTime - iOpenTime;
                                    if (span < 0)
                                        span += 1440;
                                    if (span % 60 == 0)
                                        timeScaleMonthList.Add(xList.Count);
                                }
                                xList.Add(lastData.Clone());
                                if (bUpdateMulti)
                                {
                                    UpdateMuiltiData(true);
                                }
                                kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                                nowDataDT = kdataUTC.ToUniversalTime();
                                lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                                lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;
                                lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                                lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);
                            }
                        }
                        // The tick bar is appended only if it is later than the last bar in utc
                        // date and time; an older or equal tick changes nothing and returns false.
                        if (nowData.utcDate > xList.Last().utcDate || (nowData.utcDate == xList.Last().utcDate && nowData.utcTime > xList.Last().utcTime))
                        {
                            if (nowData.Date != xList.Last().Date)
                            {
                                timeScaleMonthList.Add(xList.Count);
                            }
                            else if (m_minute_interval <= 10)
                            {
                                iOpenTime = nowData.iOpenTime / 10000 * 60 + nowData.iOpenTime / 100 % 100;
                                iNowTime = nowData.utcTime / 10000 * 60 + nowData.utcTime / 100 % 100;
                                span = iNowTime - iOpenTime;
                                if (span < 0)
                                    span += 1440;
                                if (span % 60 == 0)
                                    timeScaleMonthList.Add(xList.Count);
                            }
                            // A tick without positive CallOI inherits the option fields from the
                            // previous bar, so those series do not drop to zero; VIX1 and VIX2 are
                            // not copied.
                            if (xList.Count > 0 && nowData.CallOI <= 0)
                            {
                                var tmpData = xList.Last().Clone();
                                nowData.VIX = tmpData.VIX;
                                nowData.ImpVol = tmpData.ImpVol;
                                nowData.Delta = tmpData.Delta;
                                nowData.Gamma = tmpData.Gamma;
                                nowData.Vega = tmpData.Vega;
                                nowData.Theta = tmpData.Theta;
                                nowData.Rho = tmpData.Rho;
                                nowData.CallOI = tmpData.CallOI;
                                nowData.CallVol = tmpData.CallVol;
                                nowData.PutOI = tmpData.PutOI;
                                nowData.PutVol = tmpData.PutVol;
                            }
                            string status = string.Format("Continue {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval, pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                            SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { status });
                            xList.Add(nowData);
                            if (bUpdateMulti)
                            {
                                UpdateMuiltiData(true);
                            }
                            isNewBar = true;
                        }
                    }
                }
                else
                {
                    // New session period: first close out the old session, then pad the new
                    // session up to the tick, then append the tick bar.
                    SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { "Change Time Period ---> Last Date:" + xList.Last().Date + ", Now Date : " + nowData.Date });
                    string status = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", m_symbol + "-" + m_symbol2, nowData.utcDate, nowData.utcTime, nowData.Open, nowData.High, nowData.Low, nowData.Close, nowData.Volume, m_volume);
                    SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { status });
                    lastData.Open = lastData.Close;
                    lastData.High = lastData.Close;
                    lastData.Low = lastData.Close;
                    lastData.Volume = 0;
                    // Unlike the same-session case, there is no whole-day exception here; only a
                    // last bar before its close is padded.
                    if (lastData.utcTime < lastData.iCloseTime)
                    {                        
                        kdataUTC = UtcToLocal(lastData.utcDate, lastData.utcTime);
                        kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                        nowDataDT = kdataUTC.ToUniversalTime();
                        lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                        lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;

                        lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                        lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);

                        DateTime kdataOpenUTC = UtcToLocal(lastData.utcDate, lastData.iOpenTime);
                        DateTime kdataCloseUTC = UtcToLocal(lastData.utcDate, lastData.iCloseTime);
                        if (kdataOpenUTC >= kdataCloseUTC)
                            kdataCloseUTC = kdataCloseUTC.AddDays(1);
                        // Uses <= so the flat padding reaches the session close bar itself, with
                        // the close moved to the next day for overnight sessions.
                        while (kdataUTC <= kdataCloseUTC)
                        {
                            if (lastData.Date != xList.Last().Date)
                            {
                                timeScaleMonthList.Add(xList.Count);
                            }
                            else if (m_minute_interval <= 10)
                            {
                                iOpenTime = lastData.iOpenTime / 10000 * 60 + lastData.iOpenTime / 100 % 100;
                                iNowTime = lastData.utcTime / 10000 * 60 + lastData.utcTime / 100 % 100;
                                span = iNowTime - iOpenTime;
                                if (span < 0)
                                    span += 1440;
                                if (span % 60 == 0)
                                    timeScaleMonthList.Add(xList.Count);
                            }
                            xList.Add(lastData.Clone());
                            if (bUpdateMulti)
                            {
                                UpdateMuiltiData(true);
                            }
                            kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                            nowDataDT = kdataUTC.ToUniversalTime();
                            lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                            lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;
                            lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                            lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);
                        }
                    }
                    // If the tick is not the session's first bar time, the bars from the new open
                    // up to the tick are padded with the previous close price.
                    if (nowData.utcTime != nowData.iOpenTime)
                    {                        
                        lastData.iOpenTime = nowData.iOpenTime;
                        lastData.iCloseTime = nowData.iCloseTime;
                        kdataUTC = UtcToLocal(nowData.utcDate, nowData.iOpenTime);
                        // For an overnight session, a tick before that date's open time belongs to
                        // the session that opened the day before.
                        if (lastData.iOpenTime >= lastData.iCloseTime && nowDataUTC < kdataUTC)
                        {
                            kdataUTC = kdataUTC.AddDays(-1);
                        }
                        kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                        nowDataDT = kdataUTC.ToUniversalTime();
                        lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                        lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;

                        lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                        lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);
                        // Starts one interval after the new open and stops before the tick's bar
                        // time, which is appended next.
                        while (kdataUTC < nowDataUTC)
                        {
                            if (lastData.Date != xList.Last().Date)
                            {
                                timeScaleMonthList.Add(xList.Count);
                            }
                            else if (m_minute_interval <= 10)
                            {
                                iOpenTime = lastData.iOpenTime / 10000 * 60 + lastData.iOpenTime / 100 % 100;
                                iNowTime = lastData.utcTime / 10000 * 60 + lastData.utcTime / 100 % 100;
                                span = iNowTime - iOpenTime;
                                if (span < 0)
                                    span += 1440;
                                if (span % 60 == 0)
                                    timeScaleMonthList.Add(xList.Count);
                            }
                            xList.Add(lastData.Clone());
                            if (bUpdateMulti)
                            {
                                UpdateMuiltiData(true);
                            }
                            kdataUTC = kdataUTC.AddMinutes(m_minute_interval);
                            nowDataDT = kdataUTC.ToUniversalTime();
                            lastData.utcDate = nowDataDT.Year * 10000 + nowDataDT.Month * 100 + nowDataDT.Day;
                            lastData.utcTime = nowDataDT.Hour * 10000 + nowDataDT.Minute * 100 + nowDataDT.Second;
                            lastData.Date = kdataUTC.Year * 10000 + kdataUTC.Month * 100 + kdataUTC.Day;
                            lastData.Time = String.Format("{0:00}:{1:00}", kdataUTC.Hour, kdataUTC.Minute);
                        }
                    }
                    // Same axis-mark rule applied to the tick bar itself before it is appended.
                    if (nowData.Date != xList.Last().Date)
                    {
                        timeScaleMonthList.Add(xList.Count);
                    }
                    else if (m_minute_interval <= 10)
                    {
                        iOpenTime = nowData.iOpenTime / 10000 * 60 + nowData.iOpenTime / 100 % 100;
                        iNowTime = nowData.utcTime / 10000 * 60 + nowData.utcTime / 100 % 100;
                        span = iNowTime - iOpenTime;
                        if (span < 0)
                            span += 1440;
                        if (span % 60 == 0)
                            timeScaleMonthList.Add(xList.Count);
                    }
                    // Empty option fields are inherited from the last padded or previous bar, as
                    // in the same-session path.
                    if (xList.Count > 0 && nowData.CallOI <= 0)
                    {
                        var tmpData = xList.Last().Clone();
                        nowData.VIX = tmpData.VIX;
                        nowData.ImpVol = tmpData.ImpVol;
                        nowData.Delta = tmpData.Delta;
                        nowData.Gamma = tmpData.Gamma;
                        nowData.Vega = tmpData.Vega;
                        nowData.Theta = tmpData.Theta;
                        nowData.Rho = tmpData.Rho;
                        nowData.CallOI = tmpData.CallOI;
                        nowData.CallVol = tmpData.CallVol;
                        nowData.PutOI = tmpData.PutOI;
                        nowData.PutVol = tmpData.PutVol;
                    }
                    status = string.Format("Diff Time Period {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval, pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                    SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { status });
                    xList.Add(nowData);
                    if (bUpdateMulti)
                    {
                        UpdateMuiltiData(true);
                    }
                    isNewBar = true;
                }
            }
            else
            {
                // With no bars yet, only the hour rule can mark the axis, because there is no
                // previous Date to compare with.
                if (m_minute_interval <= 10)
                {
                    iOpenTime = nowData.iOpenTime / 10000 * 60 + nowData.iOpenTime / 100 % 100;
                    iNowTime = nowData.utcTime / 10000 * 60 + nowData.utcTime / 100 % 100;
                    span = iNowTime - iOpenTime;
                    if (span < 0)
                        span += 1440;
                    if (span % 60 == 0)
                        timeScaleMonthList.Add(xList.Count);
                }
                string status = string.Format("No History {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval, pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { status });
                // The first real-time bar is appended as is, with no padding, and is always
                // reported as a new bar.
                xList.Add(nowData);
                if (bUpdateMulti)
                {
                    UpdateMuiltiData(true);
                }
                isNewBar = true;
            }
            return isNewBar;
        }
    }
}
