/*
 * Turns raw K-line bars for one or two symbols into the series the chart draws. ResetData first
 * rebuilds each symbol's working list from its raw list: setDaysData groups daily bars into week,
 * month or year bars, and setMinsData buckets minute bars. CombineData then fills KDataList from
 * those working lists, pairing the two symbols' bars through setMuiltiData when a second symbol is
 * set, and records the bar indices where axis labels fall. As quotes arrive, UpdateMuiltiData
 * appends or replaces only the last KDataList bar on the UI dispatcher. KDataList is read from
 * several threads, so changes to it are usually made under its lock, and CombineData also holds
 * the m_quoteData mutex.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading; 
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using I4Framework;
using static I4Framework.Define;
using System.Dynamic;
using System.Security.Authentication;
using System.Linq;
using System.Threading;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl
    {
        #region private
        /// <param name="oriList">K線資料</param>
        private void setDaysData(List<KData> oriList, List<KData> xList)
        {
            // Rebuilds xList from scratch on each call, so stale bars never survive a period
            // change. Dates are yyyyMMdd integers and are split by integer division. In every
            // grouping branch, bars that share a period key merge into the last xList entry: High
            // and Low widen, Close and Volume follow the later bar, Open stays from the first bar
            // of the period, and the option, VIX and open-interest fields take the latest bar's
            // values.
            xList.Clear();

            // Every branch below reads oriList.First(), so an empty source must stop here and
            // leave xList empty.
            if (oriList.Count < 1)
            {
                return;
            }

            switch (m_type)
            {
                case 0://日線
                    // Each daily bar becomes one output bar, in the same order as oriList.
                    xList.AddRange(System.Linq.Enumerable.ToList<KData>(oriList));
                    break;
                case 1://周線
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Week numbers come from the current culture's calendar, week rule and
                        // first day of week, so the week boundaries follow the machine's regional
                        // settings.
                        System.Globalization.DateTimeFormatInfo dfInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                        System.Globalization.Calendar calendar = dfInfo.Calendar;
                        // Splits a yyyyMMdd integer: dividing by 10000 gives the year, dividing by
                        // 100 and taking the remainder mod 100 gives the month, and the remainder
                        // mod 100 gives the day.
                        DateTime thisTime = new DateTime((xList.First().Date) / 10000, (xList.First().Date) / 100 % 100, (xList.First().Date) % 100);
                        int thisWeek = calendar.GetWeekOfYear(thisTime, dfInfo.CalendarWeekRule, dfInfo.FirstDayOfWeek);
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData ncData = oriList[i];
                            thisTime = new DateTime(ncData.Date / 10000, ncData.Date / 100 % 100, ncData.Date % 100);
                            int nextWeek = calendar.GetWeekOfYear(thisTime, dfInfo.CalendarWeekRule, dfInfo.FirstDayOfWeek);
                            // Only the week number is compared, not the year. A bar merges
                            // whenever its week number equals the week of the bar that opened the
                            // current group.
                            if (thisWeek == nextWeek)
                            {
                                KData lcData = xList.Last();
                                // Moves the merged bar's Date to the newest day in the week, so
                                // the week bar is dated by its last trading day.
                                lcData.Date = ncData.Date;
                                if (ncData.High > lcData.High)
                                {
                                    lcData.High = ncData.High;
                                }
                                if (ncData.Low < lcData.Low)
                                {
                                    lcData.Low = ncData.Low;
                                }
                                lcData.Close = ncData.Close;
                                lcData.Volume += ncData.Volume;

                                lcData.UnchVolume = ncData.UnchVolume;
                                lcData.ImpVol = ncData.ImpVol;
                                lcData.VIX = ncData.VIX;
                                lcData.Delta = ncData.Delta;
                                lcData.Gamma = ncData.Gamma;
                                lcData.Vega = ncData.Vega;
                                lcData.Theta = ncData.Theta;
                                lcData.Rho = ncData.Rho;
                                lcData.CallOI = ncData.CallOI;
                                lcData.CallVol = ncData.CallVol;
                                lcData.PutOI = ncData.PutOI;
                                lcData.PutVol = ncData.PutVol;
                                lcData.VIX1 = ncData.VIX1;
                                lcData.VIX2 = ncData.VIX2;

                                // Writes the updated value back into the list, so the change is
                                // stored whether or not KData is a value type.
                                xList[xList.Count - 1] = lcData;
                            }
                            else
                            {
                                // A new week number starts a new group, and later bars compare
                                // against this week.
                                thisWeek = nextWeek;
                                xList.Add(ncData);
                            }
                        }
                    }
                    break;
                case 2://月線
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Date / 100 keeps yyyyMM, so every day of one calendar month shares the
                        // same key.
                        int cMonth = xList.Last().Date / 100;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData ncData = oriList[i];
                            int nMonth = ncData.Date / 100;
                            if (cMonth == nMonth)
                            {
                                KData lcData = xList.Last();
                                lcData.Date = ncData.Date;
                                if (ncData.High > lcData.High)
                                {
                                    lcData.High = ncData.High;
                                }
                                if (ncData.Low < lcData.Low)
                                {
                                    lcData.Low = ncData.Low;
                                }
                                lcData.Close = ncData.Close;
                                lcData.Volume += ncData.Volume;

                                lcData.UnchVolume = ncData.UnchVolume;
                                lcData.ImpVol = ncData.ImpVol;
                                lcData.VIX = ncData.VIX;
                                lcData.Delta = ncData.Delta;
                                lcData.Gamma = ncData.Gamma;
                                lcData.Vega = ncData.Vega;
                                lcData.Theta = ncData.Theta;
                                lcData.Rho = ncData.Rho;
                                lcData.CallOI = ncData.CallOI;
                                lcData.CallVol = ncData.CallVol;
                                lcData.PutOI = ncData.PutOI;
                                lcData.PutVol = ncData.PutVol;
                                lcData.VIX1 = ncData.VIX1;
                                lcData.VIX2 = ncData.VIX2;

                                xList[xList.Count - 1] = lcData;
                            }
                            else
                            {
                                cMonth = nMonth;
                                xList.Add(ncData);
                            }
                        }
                    }
                    break;
                case 3://年線
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Date / 10000 keeps only the year, so the key is yyyy.
                        int cYear = xList.Last().Date / 10000;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData ncData = oriList[i];
                            int nYear = ncData.Date / 10000;
                            if (cYear == nYear)
                            {
                                KData lcData = xList.Last();
                                if (ncData.High > lcData.High)
                                {
                                    lcData.High = ncData.High;
                                }
                                if (ncData.Low < lcData.Low)
                                {
                                    lcData.Low = ncData.Low;
                                }
                                lcData.Close = ncData.Close;
                                lcData.Volume += ncData.Volume;

                                lcData.UnchVolume = ncData.UnchVolume;
                                lcData.ImpVol = ncData.ImpVol;
                                lcData.VIX = ncData.VIX;
                                lcData.Delta = ncData.Delta;
                                lcData.Gamma = ncData.Gamma;
                                lcData.Vega = ncData.Vega;
                                lcData.Theta = ncData.Theta;
                                lcData.Rho = ncData.Rho;
                                lcData.CallOI = ncData.CallOI;
                                lcData.CallVol = ncData.CallVol;
                                lcData.PutOI = ncData.PutOI;
                                lcData.PutVol = ncData.PutVol;
                                lcData.VIX1 = ncData.VIX1;
                                lcData.VIX2 = ncData.VIX2;

                                xList[xList.Count - 1] = lcData;
                            }
                            else
                            {
                                cYear = nYear;
                                xList.Add(ncData);
                            }
                        }
                    }
                    break;
            }
        }

        /// <param name="oriList">K線資料</param>
        private void setMinsData(List<KData> oriList, List<KData> xList, int nTodayType)
        {
            // Builds minute bars. At an interval of 1, bars are cloned one for one. At larger
            // intervals, each bar's time is rounded up to the end of its bucket, measured from the
            // bar's own session open, and bars landing on the same label are merged. For TWF
            // symbols in TWF minute mode, bars outside the trading session are dropped first. The
            // first raw bar is always kept unfiltered.
            xList.Clear();

            // An interval below 1 cannot form buckets, and an empty source has no first bar to
            // seed the list.
            if (m_minute_interval < 1 || oriList.Count == 0)
            {
                return;
            }

            KData nowKData;

            if (m_minute_interval == 1)//一分鐘k線時
            {
                KData cKData = oriList.First();
                // Clones are stored, so later merging never changes the bars in oriList.
                nowKData = cKData.Clone();
                xList.Add(nowKData);
                for (int i = 1; i < oriList.Count; i++)
                {
                    cKData = oriList[i];
                    nowKData = cKData.Clone();
                    // The session filter runs only when TWF minute mode is on, the symbol is a TWF
                    // symbol, and both the open and close time lists hold more than one entry.
                    // Only the first entry of each list is used.
                    if (isTWF_MinK_Mode && isTWFSymbol() && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                    {
                        int open = m_iOpenTime.First();
                        int close = m_iCloseTime.First();
                        {
                            DateTime localData = UtcToLocal(nowKData.utcDate, nowKData.utcTime);
                            int weekOfDay = (int)localData.DayOfWeek;
                            // On the weekday set in m_iNewFormatOCT, the special open and close
                            // times replace the regular ones.
                            if (m_bNewFormatOCT && weekOfDay == m_iNewFormatOCT)
                            {
                                open = m_iOpenTimeSpe.First();
                                close = m_iCloseTimeSpe.First();
                            }
                            // When open equals close, no filter is applied. When open < close, the
                            // session lies within one day, and bars outside [open, close] are
                            // dropped.
                            if (open != close)
                            {
                                if (open < close)
                                    if (nowKData.utcTime < open || nowKData.utcTime > close)
                                        continue;
                                // When open > close, the session crosses midnight. A bar is kept
                                // if it is at or after open and before 240000, or between 0 and
                                // close. For example, with open 150000 and close 050000, a bar at
                                // 160000 or 030000 is kept and one at 100000 is dropped.
                                if (open > close)
                                    if (nowKData.utcTime < open || nowKData.utcTime >= 240000)
                                        if (nowKData.utcTime < 0 || nowKData.utcTime > close)
                                            continue;
                            }
                        }
                    }
                    xList.Add(nowKData);

                }
            }
            else
            {
                int iMins = m_minute_interval;
                if (iMins < 2)
                {
                    return;
                }
                KData cKData = oriList.First();
                nowKData = cKData.Clone();
                xList.Add(nowKData);
                DateTime lastTime = UtcToLocal(nowKData.utcDate, nowKData.utcTime);

                // Holds the lock on m_iOpenTime for the whole pass, so any code locking the same
                // list waits until this bucketing finishes.
                lock (m_iOpenTime)
                {
                    for (int i = 1; i < oriList.Count; i++)
                    {
                        cKData = oriList[i];
                        nowKData = cKData.Clone();
                        if (isTWF_MinK_Mode && isTWFSymbol() && m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                        {
                            int open = m_iOpenTime.First();
                            int close = m_iCloseTime.First();
                            {
                                DateTime localData = UtcToLocal(nowKData.utcDate, nowKData.utcTime);
                                int weekOfDay = (int)localData.DayOfWeek;
                                if (m_bNewFormatOCT && weekOfDay == m_iNewFormatOCT)
                                {
                                    open = m_iOpenTimeSpe.First();
                                    close = m_iCloseTimeSpe.First();
                                }
                                if (open != close)
                                {
                                    if (open < close)
                                        if (nowKData.utcTime < open || nowKData.utcTime > close)
                                            continue;
                                    if (open > close)
                                        if (nowKData.utcTime < open || nowKData.utcTime >= 240000)
                                            if (nowKData.utcTime < 0 || nowKData.utcTime > close)
                                                continue;
                                }
                            }
                        }
                        lastTime = UtcToLocal(nowKData.utcDate, nowKData.utcTime);
                        // A bar stamped exactly at its close time skips rounding and keeps its
                        // original Date and Time.
                        if (nowKData.utcTime != nowKData.iCloseTime)
                        {
                            // Both times are turned into minutes after midnight, and iMin is the
                            // bar's offset from the session open. Adding 1440 wraps offsets for
                            // sessions that cross midnight.
                            int iOpenMin = ((nowKData.iOpenTime / 10000) * 60) + ((nowKData.iOpenTime / 100) % 100);
                            int iMin = ((nowKData.utcTime / 10000) * 60) + ((nowKData.utcTime / 100) % 100) - iOpenMin;
                            if (iMin < 0) { iMin += 1440; }
                            // Worked example: interval 5, open 084500 (525 minutes) and bar 085200
                            // (532 minutes) give iMin 7 and iComp 2, so 3 minutes are added and
                            // the bar is labelled with the end of its 5-minute bucket. A bar with
                            // iMin 5 keeps its own time.
                            int iComp = iMin % iMins;
                            if (iComp != 0)
                            {
                                //補足分線間隔
                                lastTime = lastTime.AddMinutes(m_minute_interval - iComp);
                            }

                            DateTime dtUniversalTime = lastTime.ToUniversalTime();

                            nowKData.utcDate = dtUniversalTime.Year * 10000 + dtUniversalTime.Month * 100 + dtUniversalTime.Day;
                            nowKData.utcTime = dtUniversalTime.Hour * 10000 + dtUniversalTime.Minute * 100 + dtUniversalTime.Second;

                            // Builds the session close as a local time on the bar's date. A close
                            // of 240000 or later is reduced by 240000, and when the close does not
                            // come after the open, it moves to the next day.
                            DateTime dtCurrOrTarget = UtcToLocal(nowKData.utcDate, nowKData.iOpenTime);
                            int target = nowKData.iCloseTime;
                            if (target >= 240000) target -= 240000;
                            DateTime dtStop = UtcToLocal(nowKData.utcDate, target);
                            if (dtCurrOrTarget >= dtStop) { dtStop = dtStop.AddDays(1); }
                            // For a same-day session, a bucket that rounds past the close is
                            // pinned to the close. For example, at interval 60 with a 280-minute
                            // session, a bar at minute 275 would round to 300 and is set to 280
                            // instead.
                            if ((nowKData.iOpenTime < nowKData.iCloseTime) && (lastTime > dtStop))
                            {
                                lastTime = dtStop;
                                dtUniversalTime = lastTime.ToUniversalTime();
                                nowKData.utcDate = dtUniversalTime.Year * 10000 + dtUniversalTime.Month * 100 + dtUniversalTime.Day;
                                nowKData.utcTime = dtUniversalTime.Hour * 10000 + dtUniversalTime.Minute * 100 + dtUniversalTime.Second;
                            }

                            // Date and the "HH:mm" Time come from the local bucket time, and they
                            // are the key used to merge bars below.
                            nowKData.Date = lastTime.Year * 10000 + lastTime.Month * 100 + lastTime.Day;
                            nowKData.Time = string.Format("{0:00}:{1:00}", lastTime.Hour, lastTime.Minute);
                        }

                        if (xList.Count < 1)
                        {
                            xList.Add(nowKData);
                            continue;
                        }
                        else if ((nowKData.Date == xList.Last().Date) && (nowKData.Time == xList.Last().Time))
                        {
                            cKData = xList.Last();    //複製所有屬性(含不儲存屬性)
                            KData nKData = cKData.Clone();
                            // The merged bar takes the newest UTC stamp, while Date and Time keep
                            // the bucket label.
                            nKData.utcDate = nowKData.utcDate;
                            nKData.utcTime = nowKData.utcTime;
                            if (nowKData.High > nKData.High) { nKData.High = nowKData.High; }
                            if (nowKData.Low < nKData.Low) { nKData.Low = nowKData.Low; }
                            nKData.Close = nowKData.Close;
                            nKData.Volume += nowKData.Volume;

                            nKData.UnchVolume = nowKData.UnchVolume;
                            nKData.ImpVol = nowKData.ImpVol;
                            nKData.VIX = nowKData.VIX;
                            nKData.Delta = nowKData.Delta;
                            nKData.Gamma = nowKData.Gamma;
                            nKData.Vega = nowKData.Vega;
                            nKData.Theta = nowKData.Theta;
                            nKData.Rho = nowKData.Rho;
                            nKData.CallOI = nowKData.CallOI;
                            nKData.CallVol = nowKData.CallVol;
                            nKData.PutOI = nowKData.PutOI;
                            nKData.PutVol = nowKData.PutVol;
                            nKData.VIX1 = nowKData.VIX1;
                            nKData.VIX2 = nowKData.VIX2;

                            xList[xList.Count - 1] = nKData;
                        }
                        else
                        {
                            xList.Add(nowKData);
                        }
                    }
                }
                return;
            }
        }
        #endregion        

        /// <summary>
        /// Stores the spread formula and, when stick is non-empty, uses it as both the display and
        /// calculation precision string. An empty stick keeps the previous precision. The chart is
        /// rebuilt only when a second symbol is set, because the formula is used only when two
        /// symbols are paired.
        /// </summary>
        public void TC_setOprate(string Formula, string stick)
        {
            SystemLogger(LogStatus.FunctionBegin, this, "TC_setOprate:" + Formula);
            this.Formula = Formula;
            if (!string.IsNullOrEmpty(stick))
            {
                s_decimal = stick;
                sRealDecimal = stick;
            }
            if (m_symbol2 != "")
            {
                ResetData();
            }
        }

        /// <summary>
        /// Runs the full rebuild in a fixed order: working lists first, then CombineData, because
        /// CombineData reads only XDataList and XDataList2. View updates come last and are
        /// bracketed by start and end task messages to the framework.
        /// </summary>
        public void ResetData()
        {
            Func.SendMessage(this, MessageType.Task_Process, M_StartQueryKData, M_GroupName);

            // m_type 4 selects minute bars. Every other value goes through the daily grouping and
            // then folds in the latest quote.
            if (m_type == 4)
            {
                setMinsData(OriDataList, XDataList, 1);
                if (m_symbol2 != "")
                    setMinsData(OriDataList2, XDataList2, 2);
            }
            else
            {
                bool optchged = false;
                bool fvolchged = false;
                setDaysData(OriDataList, XDataList);
                // A latest quote with Date 0 is treated as absent, so no live bar is merged in.
                if (m_LastQuote1.Date > 0)
                    setNowData(m_symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref optchged, ref fvolchged);

                if (m_symbol2 != "")
                {
                    setDaysData(OriDataList2, XDataList2);
                    if (m_LastQuote2.Date > 0)
                        setNowData(m_symbol2, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref optchged, ref fvolchged);
                }
            }
            CombineData();

            bool bViewChange = true;
            // While docked and hidden, the data is rebuilt but the view is not recalculated or
            // redrawn.
            if (m_bDockMode && !m_bDockModeVisible)
            {
                bViewChange = false;
            }

            if (bViewChange)
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                DrawTechs(true, true);
            }

            Func.SendMessage(this, MessageType.Task_Process, M_EndQueryKData, M_GroupName);
        }

        /// <summary>
        /// Fills KDataList from the working lists and rebuilds timeScaleMonthList, the indices
        /// where axis labels fall. The m_quoteData mutex is held throughout and released in
        /// finally, so an exception cannot leave it held. If any list is null, nothing is changed.
        /// </summary>
        private void CombineData()
        {
            m_quoteData.WaitOne();
            try
            {
            if (KDataList != null && XDataList != null && XDataList2 != null)
            {
                lock (KDataList)
				{
					KDataList.Clear();
					SystemLogger(LogStatus.FunctionBegin, this, "CombineData:" + XDataList.Count + "," + XDataList2.Count);
					if (m_symbol2 == "")
					{
						// With one symbol, KDataList is rebound to a new list copied from
						// XDataList.
						KDataList = System.Linq.Enumerable.ToList<KData>(XDataList);
					}
					else
					{
						if (XDataList.Count > 0)
						{
							int j = 0;
							if (m_type == 4)
							{
								SystemLogger(LogStatus.FunctionBegin, this, "CombineData 分K:" + XDataList.Count + "," + XDataList2.Count);

								// Merge-join on (Date, Time as HHmm integer): j moves past
								// second-symbol bars earlier than bar i. An exact match is
								// combined and consumes j. If the next second-symbol bar is later,
								// bar i is dropped. Once the second list is exhausted, the
								// remaining first-symbol bars pair with its last bar.
								for (int i = 0; i < XDataList.Count; i++)
								{
									int date1 = XDataList[i].Date;
									int time1 = int.Parse(XDataList[i].Time.Replace(":", ""));
									while (j < XDataList2.Count)
									{
										int date2 = XDataList2[j].Date;
										int time2 = int.Parse(XDataList2[j].Time.Replace(":", ""));
										if (!(date1 > date2 || (date1 == date2 && time1 > time2)))
											break;
										j++;
									}
									if (j < XDataList2.Count)
									{
										if (XDataList[i].Date == XDataList2[j].Date && XDataList[i].Time == XDataList2[j].Time)
										{
											KData newData = setMuiltiData(XDataList[i], XDataList2[j]);
											KDataList.Add(newData);
											j++;
										}
									}
									else
									{
										if (XDataList2.Count > 0)
										{
											KData newData = setMuiltiData(XDataList[i], XDataList2.Last());
											KDataList.Add(newData);
										}
									}
								}
							}
							else if (m_type == 0)
							{
								SystemLogger(LogStatus.FunctionBegin, this, "CombineData 日K:" + XDataList.Count);
								for (int i = 0; i < XDataList.Count; i++)
								{
									// Daily pairing steps j by utcDate but tests the match on
									// Date. As in the minute case, unmatched bars are dropped, and
									// bars past the end of the second list reuse its last bar.
									while (j < XDataList2.Count && XDataList[i].utcDate > XDataList2[j].utcDate)
										j++;
									if (j < XDataList2.Count)
									{
										if (XDataList[i].Date == XDataList2[j].Date)
										{
											KData newData = setMuiltiData(XDataList[i], XDataList2[j]);
											KDataList.Add(newData);
											j++;
										}
									}
									else
									{
										if (XDataList2.Count > 0)
										{
											KData newData = setMuiltiData(XDataList[i], XDataList2.Last());
											KDataList.Add(newData);
										}
									}
								}
							}
						}
					}

					timeScaleMonthList.Clear();
					int curDate = 0;
					int curMonth = 0;
					int curYear = 0;
					if (KDataList.Count > 0)
					{
						curDate = KDataList[0].Date;
						curMonth = KDataList[0].Date / 100;
						curYear = curMonth / 100;
					}
					// Minute charts mark each index where the date changes. At intervals of 10 or
					// less, they also mark bars that fall a whole number of hours after the
					// session open. For example, with open 084500, a bar at 094500 gives iMin 60
					// and is marked.
					if (m_type == 4)
					{
						for (int i = 1; i < KDataList.Count; i++)
						{
							KData kd = KDataList[i];
							int kdDate = kd.Date;
							if (curDate != kdDate)
							{
								curDate = kdDate;
								timeScaleMonthList.Add(i);
							}
							else
							{
								if (m_minute_interval <= 10)
								{
									int iOpenMin = ((kd.iOpenTime / 10000) * 60) + ((kd.iOpenTime / 100) % 100);
									int iMin = ((kd.utcTime / 10000) * 60) + ((kd.utcTime / 100) % 100) - iOpenMin;
									if (iMin < 0) { iMin += 1440; }
									if ((iMin % 60) == 0) timeScaleMonthList.Add(i);
								}
							}
						}
					}
					else
					{
						// Other charts mark each month change. When the year also changes, the
						// same index is added a second time.
						for (int i = 1; i < KDataList.Count; i++)
						{
							int kdMonth = KDataList[i].Date / 100;
							if (curMonth != kdMonth)
							{
								curMonth = kdMonth;
								timeScaleMonthList.Add(i);
								int kdYear = KDataList[i].Date / 10000;
								if (curYear != kdYear)
								{
									curYear = kdYear;
									timeScaleMonthList.Add(i);
								}
							}
						}
					}
					UpdateRealTimeInfo();
                }
                SystemLogger(LogStatus.FunctionBegin, this, "CombineData:End");
            }
            }
            finally
            {
                m_quoteData.ReleaseMutex();
            }
		}

        /// <summary>
        /// Applies only the newest bar to KDataList: isAddData appends it, and otherwise it
        /// replaces the last bar. The work runs on the UI dispatcher, and Wait blocks the caller
        /// until the delegate has run. Errors inside the delegate are logged with their stack trace
        /// and not rethrown.
        /// </summary>
        private void UpdateMuiltiData(bool isAddData)
        {
            // Nothing is done before the data is ready or while there is no working bar to copy.
            if (!IsKDataReady || XDataList.Count < 1)
                return;

            if (m_symbol2 == "")
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
                {
                    try
                    {
						// KDataList is locked only when m_sFrameworkShowMenu is empty. Otherwise
						// the same update runs without the lock.
						if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
						{
							lock (KDataList)
							{
								KData lastData = XDataList[XDataList.Count - 1];
								// A clone is stored, so later edits to the XDataList bar do not
								// reach KDataList.
								KData newData = lastData.Clone(); // 先 clone 再 Add and set

								if (isAddData)
								{
									KDataList.Add(newData);
								}
								else if (KDataList.Count > 0)
								{
									KDataList[KDataList.Count - 1] = newData;
								}
							}
						}
						else
						{
							KData lastData = XDataList[XDataList.Count - 1];
							KData newData = lastData.Clone(); // 先 clone 再 Add and set

							if (isAddData)
							{
								KDataList.Add(newData);
							}
							else if (KDataList.Count > 0)
							{
								KDataList[KDataList.Count - 1] = newData;
							}
						}
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }

                })).Wait();
            }
            else
            {

                if (XDataList.Count < 1 || XDataList2.Count < 1)
                {
                    return;
                }
                // A combined bar is built only when both symbols' newest bars are on the same
                // Date.
                if (XDataList.Last().Date != XDataList2.Last().Date)
                {
                    return;
                }
                KData oridata = setMuiltiData(XDataList.Last(), XDataList2.Last());
                // A combined bar with zero total volume is not applied.
                if (oridata.Volume > 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
                    {
                        try
                        {
							if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
							{
								lock (KDataList)
								{
									// A bar with a later date, or the same date with a later
									// "HH:mm" Time, is appended. Zero-padded times compare
									// correctly as strings. The same date and time replaces the
									// last bar, and a bar older than the last one is ignored.
									if (KDataList.Count < 1 || KDataList.Last().Date < oridata.Date)
									{
										KDataList.Add(oridata);
									}
									else if (KDataList.Last().Date == oridata.Date)
									{
										if (string.Compare(KDataList.Last().Time, oridata.Time) < 0)
										{
											KDataList.Add(oridata);
										}
										else
										{
											KDataList[KDataList.Count - 1] = oridata;
										}
									}
								}
							}
							else
							{
								if (KDataList.Count < 1 || KDataList.Last().Date < oridata.Date)
								{
									KDataList.Add(oridata);
								}
								else if (KDataList.Last().Date == oridata.Date)
								{
									if (string.Compare(KDataList.Last().Time, oridata.Time) < 0)
									{
										KDataList.Add(oridata);
									}
									else
									{
										KDataList[KDataList.Count - 1] = oridata;
									}
								}
							}
						}
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, ex.StackTrace); 
                        }

                    })).Wait();
                }
            }
        }

        /// <summary>
        /// Builds one bar from a pair: timestamps come from data1 and the three volume fields are
        /// summed. Each price is multiplied by its m_NumVal, divided by 10000000000, passed with
        /// Formula to formulaTool.Calculate, rounded away from zero, multiplied by 10000000000 and
        /// truncated to long.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            KData newData;
            newData = new KData();
            newData.utcDate = data1.utcDate;
            newData.utcTime = data1.utcTime;
            newData.Date = data1.Date;
            newData.Time = data1.Time;
            newData.Volume = data1.Volume + data2.Volume;
            newData.todayVolume = data1.todayVolume + data2.todayVolume;
            newData.UnchVolume = data1.UnchVolume + data2.UnchVolume;
            // Without a precision string, prices keep the values a new KData starts with, and only
            // the High and Low checks below apply.
            if (!string.IsNullOrWhiteSpace(sRealDecimal))
            {
                string result = Formula;
                // iDecimal counts the digits after the ".", so "0.05" gives 2. When more than one
                // character comes before the ".", it becomes 1, so "12.25" gives 1.
                int iDecimal = sRealDecimal.Length - sRealDecimal.IndexOf(".") - 1;
                if (iDecimal < sRealDecimal.Length - 2)
                    iDecimal = 1;
                newData.Open = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByZifei.FormulaTool", result, (m_NumVal1 * data1.Open) * 1.0 / 10000000000, (m_NumVal2 * data2.Open * 1.0) / 10000000000), iDecimal, MidpointRounding.AwayFromZero) * 10000000000);
                newData.High = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByZifei.FormulaTool", result, (m_NumVal1 * data1.High) * 1.0 / 10000000000, (m_NumVal2 * data2.High * 1.0) / 10000000000), iDecimal, MidpointRounding.AwayFromZero) * 10000000000);
                newData.Low = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByZifei.FormulaTool", result, (m_NumVal1 * data1.Low) * 1.0 / 10000000000, (m_NumVal2 * data2.Low * 1.0) / 10000000000), iDecimal, MidpointRounding.AwayFromZero) * 10000000000);
                newData.Close = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByZifei.FormulaTool", result, (m_NumVal1 * data1.Close) * 1.0 / 10000000000, (m_NumVal2 * data2.Close * 1.0) / 10000000000), iDecimal, MidpointRounding.AwayFromZero) * 10000000000);
            }


            {
                // A formula can reorder prices. For example, if the formula subtracts the second
                // price from the first, highs 100 and 60 give 40 while opens 95 and 50 give 45.
                // High is therefore raised to cover Open, Close and Low.
                if (newData.High < newData.Open) newData.High = newData.Open;
                if (newData.High < newData.Close) newData.High = newData.Close;
                if (newData.High < newData.Low) newData.High = newData.Low;
            }
            {
                // Low is likewise lowered to cover Open, Close and High, so the bar always
                // satisfies Low ≤ Open, Close ≤ High.
                if (newData.Low > newData.Open) newData.Low = newData.Open;
                if (newData.Low > newData.Close) newData.Low = newData.Close;
                if (newData.Low > newData.High) newData.Low = newData.High;
            }
            return newData;
        }
    }
}
