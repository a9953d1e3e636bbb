/*
 * Handles chart zooming, crosshair movement by key, per-user settings kept in a text file, default
 * history lengths, and the timer callbacks that redraw indicators and send data requests.
 * TC_ZoomView turns a bar range into a shift and a view width, keeps the view it had before
 * zooming, and goes back to it when the range collapses. KeyRight and KeyLeft move ShowIdx inside
 * the visible bars, or queue a step in TC_KeyRL, and UpdateCrossH redraws the horizontal cross
 * line at that bar. TimerDrawTechs merges pending draw requests counted in m_nDrawTechsCount and
 * retunes its own interval. TimerOrderData and TimerOrderData2 empty the symbol-change queues on
 * worker threads, while DoQuoteAPIJob runs unsubscribe and subscribe jobs one instance at a time
 * through static flags and a list of hash codes waiting their turn.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.DrawLine;
using TCQuoteWrapperAPILib;
using DataTable = System.Data.DataTable;


namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region  TC DrawControlInterface

        /// <summary>
        /// Expects sparam as "start,end" bar indices. Any other number of comma parts returns at
        /// once, and int.Parse throws on text that is not an integer. Example: with 500 bars in
        /// TC_DataList_All and m_index 0, "400,449" gives viewDays 50 and shift 500-1-449-0 = 50,
        /// so shift counts bars back from the newest one.
        /// </summary>
        public void TC_ZoomView(string sparam)
        {

            string[] arr = sparam.Split(',');
            if (arr.Count() != 2)
            {
                return;
            }
            int iStart = int.Parse(arr[0]);
            int iEnd = int.Parse(arr[1]);

            // Only a strictly increasing range zooms in. Equal or reversed indices take the
            // restore branch.
            if (iStart < iEnd)
            {
                // The pre-zoom view is saved only on the first zoom, so several zooms in a row
                // still restore the original width.
                if (!isZoomIn)
                {
                    isZoomIn = true;
                    
                    m_oldShift = m_shift;
                    m_oldViewDays = m_viewDays;
                }

                int viewDays = iEnd - iStart + 1;
                int shift = TC_DataList_All.Count - 1 - iEnd - m_index;


                // The slider update and the message are skipped when the view would not change.
                // The message carries total and visible bar counts, so the example above sends
                // "DataCount:100:50".
                if (m_shift != shift || m_viewDays != viewDays)
                {
                    TC_SetSlider(shift, viewDays);
                    string sparam2 = string.Format("DataCount:{0}:{1}", shift + viewDays, viewDays);
                    Func.SendMessage(this, MessageType.Custom, sparam2, M_ZoomIn);
                }
            }
            else
            {
                // Restoring always goes back to shift 0, the newest bars, with the saved width,
                // and does nothing more when the view already matches.
                isZoomIn = false;
                if (m_shift != 0 || m_viewDays != m_oldViewDays)
                {
                    TC_SetSlider(0, m_oldViewDays);
                    string sparam2 = string.Format("DataCount:{0}:{1}", m_oldViewDays, m_oldViewDays);
                    Func.SendMessage(this, MessageType.Custom, sparam2, M_ZoomIn);
                }
            }

            // Bar width is recomputed in every case, even when the view did not change.
            SetBarWidth();
        }

        /// <summary>
        /// A right step that cannot move the cross here is queued as -1 in TC_KeyRL instead. This
        /// happens while the view is moving, at the last loaded bar, or at the visible right edge.
        /// KeyLeft queues 1 for the opposite direction.
        /// </summary>
        public void KeyRight()
        {
            if (this.IsMoveView == true)
            {
                TC_KeyRL.Add(-1);
                return;
            }
            if (ttH == null) return;
            if (TC_GetMainScale(0) == null) return;
            if (KDataList.Count < 1 || ShowIdx >= KDataList.Count - 1)
            {
                TC_KeyRL.Add(-1);
                return;
            }
            // A negative ShowIdx means no bar is selected yet, so the step is queued rather than
            // applied.
            if (ShowIdx < 0)
            {
                TC_KeyRL.Add(-1);
                return;
            }
            // Right edge of the visible window: with TC_ViewBarIndex 100 and TC_ViewBarCount 50,
            // ShowIdx 149 queues -1 instead of moving to 150.
            if (ShowIdx >= TC_ViewBarIndex + TC_ViewBarCount - 1)
            {
                TC_KeyRL.Add(-1);
                return;
            }
            ShowIdx++;
            // Clamping keeps ShowIdx a valid index into TC_DataList_All, which UpdateCrossH reads
            // directly.
            if (ShowIdx < 0) ShowIdx = 0;
            else if (ShowIdx >= TC_DataList_All.Count) ShowIdx = TC_DataList_All.Count - 1;
            UpdateCrossH();
        }

        /// <summary>
        /// At bar 0, or with no data, the step is dropped and nothing is queued. At the visible
        /// left edge (ShowIdx equal to TC_ViewBarIndex) 1 is queued in TC_KeyRL instead.
        /// </summary>
        public void KeyLeft()
        {
            if (this.IsMoveView == true)
            {
                TC_KeyRL.Add(1);
                return;
            }
            if (ttH == null) return;
            if (TC_GetMainScale(0) == null) return;
            if (KDataList.Count < 1 || ShowIdx <= 0)
            {
                return;
            }
            if (ShowIdx == TC_ViewBarIndex)
            {
                TC_KeyRL.Add(1);
                return;
            }
            ShowIdx--;
            if (ShowIdx < 0) ShowIdx = 0;
            else if (ShowIdx >= TC_DataList_All.Count) ShowIdx = TC_DataList_All.Count - 1;
            UpdateCrossH();
        }

        /// <summary>
        /// Close values are stored scaled by 10^10 and divided back to a price before both the Y
        /// lookup and the label. Y is offset by TC_ShiftHeader for the line, and the offset is
        /// taken off again for DrawInfo. ShowIdx is also pushed into mouseMoveCollection.
        /// </summary>
        public void UpdateCrossH()
        {
            if (ttH == null) return;
            BaseScale bs = TC_GetMainScale(0);
            if (bs == null) return;
            if (KDataList.Count < 1 || ShowIdx < 0)
            {
                return;
            }
            ttH.Y = bs.GetOnlyYcoordinate(TC_DataList_All[ShowIdx].Close/10000000000.0) + TC_ShiftHeader;
            mouseMoveCollection.Add(ShowIdx);
            // Counts digits after the dot in s_decimal: "0.00" gives 4-1-1 = 2.
            int decimalCount = s_decimal.Length - s_decimal.IndexOf(".") - 1;
            // A pattern with more than one digit before the dot falls back to 1 decimal. For
            // "100.00", 2 < 6-2, so decimalCount becomes 1.
            if (decimalCount < s_decimal.Length - 2) decimalCount = 1;
            // Half-way values round away from zero, so 12.345 at 2 decimals shows as 12.35.
            string strText = Math.Round(TC_DataList_All[ShowIdx].Close / 10000000000.0, decimalCount, MidpointRounding.AwayFromZero).ToString();
            bs.DrawInfo(this.ttH.Y - TC_ShiftHeader, ref strText, null, false);

            TC_ShowTimeInfo(ShowIdx);
        }
        #endregion

        /// <summary>
        /// Loads "key;value" lines into the static MapCustSetting, which all instances share. The
        /// load is skipped once the map holds anything, so only the first caller reads the file.
        /// Lines without ';' are ignored, text after a second ';' is dropped, and a repeated key
        /// makes Dictionary.Add throw.
        /// </summary>
        public void RestoreCustSetting()
        {
            string fileName = I4Framework.Prop.AppUsersPath + "TechAppTechLineSetting.txt";
            if (fileName == "") return;
            if (MapCustSetting.Count > 0) return;
            if (File.Exists(fileName))
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] temp = line.Split(new char[] { ';' });
                        if (temp.Count() > 1)
                        {
                            MapCustSetting.Add(temp[0], temp[1]);
                        }
                    }
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// The static m_isSettingSaved lets only the first call in the process write. The file is
        /// recreated (FileMode.Create) as UTF-8 with one "key;value" line per entry, the format
        /// RestoreCustSetting reads back.
        /// </summary>
        public void SaveCustSetting()
        {
            if (!m_isSettingSaved)
            {
                m_isSettingSaved = true;
                using (StreamWriter stream = new StreamWriter(new FileStream(I4Framework.Prop.AppUsersPath + "TechAppTechLineSetting.txt", FileMode.Create), Encoding.UTF8))
                {

                    foreach (KeyValuePair<string, string> keyValuePair in MapCustSetting)
                    {
                        stream.WriteLine(keyValuePair.Key + ";" + keyValuePair.Value);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Builds a multi-line tooltip for bar idx. The first line is the date, plus the bar Time
        /// when TC_TimeType is 4, the type getDefaultDays sizes by minutes. Then comes one line per
        /// indicator with non-empty info. It returns "" when there are no indicators or idx is past
        /// KDataList.
        /// </summary>
        public string GetTechLineInfo(int idx)
        {
            if (techList.Count == 0 || KDataList.Count <= idx)
            {
                return "";
            }
            string inData = "";
            KData bar;
            if (TC_TimeType == 4)
            {
                bar = (KDataList[idx]);
                inData = TC_GetTimeFormat(bar.Date.ToString(), 1) + " " + (KDataList[idx]).Time + "\n";
            }
            else
            {
                bar = (KDataList[idx]);
                inData = TC_GetTimeFormat(bar.Date.ToString(), 1) + "\n";
            }

            foreach (BaseControl bc in techList)
            {
                // TC_GetInfo is called twice per control, once to test and once to append.
                if (bc.TC_GetInfo(idx) != "")
                {
                    inData += bc.TC_GetInfo(idx) + "\n";
                }
            }
            // Drops the trailing newline. The date line always exists, so the string is never
            // empty at this point.
            inData = inData.Substring(0, inData.Length - 1);
            return inData;
        }

        /// <summary>
        /// Types 0, 1 and 2 read app properties with fallbacks of 365, 730 and 1460. Type 4 picks
        /// by bar minutes: mins 10 falls in the &lt;=15 branch and reads m15DefaultDay (fallback
        /// 15). Any other type returns 30. Convert.ToInt32 throws if a property holds non-numeric
        /// text.
        /// </summary>
        public int getDefaultDays(int type, int mins)
        {
            int default_days = 30;

            switch (type)
            {
                case 0:
                    default_days = Convert.ToInt32(Func.GetAppCommonProperty("DDefaultDay", "365").ToString());
                    break;
                case 1:
                    default_days = Convert.ToInt32(Func.GetAppCommonProperty("WDefaultDay", "730").ToString());
                    break;
                case 2:
                    default_days = Convert.ToInt32(Func.GetAppCommonProperty("MDefaultDay", "1460").ToString());
                    break;
                case 4:
                    if (mins <= 5)
                    {
                        default_days = Convert.ToInt32(Func.GetAppCommonProperty("m1DefaultDay", "5").ToString());
                    }
                    else if (mins <= 15)
                    {
                        default_days = Convert.ToInt32(Func.GetAppCommonProperty("m15DefaultDay", "15").ToString());
                    }
                    else if (mins <= 30)
                    {
                        default_days = Convert.ToInt32(Func.GetAppCommonProperty("m30DefaultDay", "30").ToString());
                    }
                    else
                    {
                        default_days = Convert.ToInt32(Func.GetAppCommonProperty("m60DefaultDay", "60").ToString());
                    }
                    break;
            }

            return default_days;
        }
        /// <summary>
        /// Returns true only for a single-symbol chart (empty m_symbol2) whose m_symbol starts with
        /// one of the three prefixes.
        /// </summary>
        private bool isTWFSymbol()
        {
            if (this.m_symbol2.Length > 0)
            {
                return false;
            }
            if (isTWFSymbol(this.m_symbol))
            {
                return true;
            }
            return false;
        }
        private bool isTWFSymbol(string symbol)
        {
            // IndexOf(...) == 0 is a starts-with test. A prefix found later in the string does not
            // count.
            if (symbol.IndexOf("TC.F.TWF.") == 0 ||
                symbol.IndexOf("TC.O.TWF.") == 0 ||
                symbol.IndexOf("TC.F2.TWF.") == 0
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The server difference arrives in seconds and is stored as ticks (10,000,000 per second),
        /// so 3 becomes a 3-second TimeSpan. The long literal keeps the product from overflowing
        /// int. The field is static, so every instance uses the latest value.
        /// </summary>
        void QuoteAPI_OnServerTimeDiff(int iTimeDiff)
        {
            try
            {
                SystemLogger(LogStatus.Debug, this, string.Format("OnServerTimeDiff:{0}", iTimeDiff));
                m_spanServerTimeDiff = TimeSpan.FromTicks(iTimeDiff * 10000000L);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

        }
        /// <summary>
        /// Examples: ("A", "", "F") gives "A"; ("A", "B", "") gives "A;B"; ("A", "B", "F") gives
        /// "A;B;F". The formula is used only when a second symbol is present.
        /// </summary>
        public static string GetSymbolMapKey(string symbol1, string symbol2, string formula)
        {
            string rvalue = symbol1;
            if (!String.IsNullOrEmpty(symbol2))
            {
                rvalue += ";" + symbol2;
                if (!String.IsNullOrEmpty(formula))
                {
                    rvalue += ";" + formula;
                }
            }
            return rvalue;
        }

        /// <summary>
        /// Draw requests only raise m_nDrawTechsCount and set flags. This tick runs one coalesced
        /// redraw on the UI dispatcher. When nothing is pending but m_nDrawLastBar is set, it
        /// instead calls SetRealTimeData(false).
        /// </summary>
        private void TimerDrawTechs(object sender, EventArgs e)
        {
            if (m_nDrawTechsCount > 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Counters and flags are reset before drawing, so requests that arrive
                        // during the draw are counted for the next tick instead of being lost.
                        m_nDrawTechsCount = 0;
                        m_nDrawLastBar = 0;

                        bool refreshData = m_bDrawTechsRefreshData;
                        m_bDrawTechsRefreshData = false;
                        bool reDrawLines = m_bDrawTechsReDrawLines;
                        m_bDrawTechsReDrawLines = false;
                        // When the parent is hidden, the pending request is dropped: the counters
                        // and flags are already cleared.
                        if (m_parent != null && !m_parent.IsVisible) return;

                        if (timeLine != null)
                        {
                            try
                            {
                                timeLine.TC_DrawTech(refreshData);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                        }

                        // Each indicator is drawn inside its own try, so one failing control does
                        // not stop the others. Each scales by its own TC_scaleMax and TC_scaleMin.
                        foreach (BaseControl baseControl in techList)
                        {
                            try
                            {
                                baseControl.TC_ScaleInterface.TC_DrawScale(baseControl.TC_scaleMax, baseControl.TC_scaleMin, 6);
                                baseControl.TC_DrawTech();
                                TC_drawLineSlider(baseControl, true);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                        }

                        // 預設顯示最後一根K棒的資訊
                        if (IsDefaultShowInfoItem)
                        {
                            // One-shot flag: after the first draw, the info panel shows the last
                            // visible bar, TC_ViewBarIndex + TC_ViewBarCount - 1.
                            IsDefaultShowInfoItem = false;
                            Func.SendMessage(this, MessageType.Custom, 1, "DAYTRENDMOUSEIN" + GetHashCode());
                            TC_ShowInfo(TC_ViewBarIndex + TC_ViewBarCount - 1);
                        }

                        // Requests that came in during this draw bring the next tick down to 100
                        // ms. Otherwise the interval is raised to at least 30 s, and a longer
                        // interval is kept.
                        if (m_nDrawTechsCount > 0)
                            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                        else
                        {
                            if (m_timerDrawTechs.Interval.TotalSeconds < 30)
                                m_timerDrawTechs.Interval = TimeSpan.FromSeconds(30);
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }
                ));
            }
            else
            {
                if (m_nDrawLastBar > 0)
                {
                    m_nDrawLastBar = 0;
                    SetRealTimeData(false);
                }
            }
        }

        /// <summary>
        /// Variant that gives every indicator in a row a shared scale. It takes the widest max and
        /// min per TC_row, then queues each draw on the control's dispatcher.
        /// </summary>
        void TimerDrawTechs_old(object sender, EventArgs e)
        {
            if (m_nDrawTechsCount < 1) return;
            try
            {
                m_nDrawTechsCount = 0;

                bool refreshData = m_bDrawTechsRefreshData;
                m_bDrawTechsRefreshData = false;
                bool reDrawLines = m_bDrawTechsReDrawLines;
                m_bDrawTechsReDrawLines = false;
                if (m_parent != null && !m_parent.IsVisible) return;


                if (timeLine != null)
                    timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            timeLine.TC_DrawTech(refreshData);
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                    }
                    ));



                // Example: two indicators in row 1 with maxima 80 and 120 and minima 5 and 10 both
                // draw with 120 and 5.
                Dictionary<int, double> mapMax = new Dictionary<int, double>();
                Dictionary<int, double> mapMin = new Dictionary<int, double>();
                foreach (BaseControl tech in techList)
                {
                    try
                    {
                        int iRow = tech.TC_row;
                        double iMaxValue = TC_GetScaleMax(iRow);
                        if (!mapMax.ContainsKey(iRow) || iMaxValue > mapMax[iRow]) mapMax[iRow] = iMaxValue;
                        double iMinValue = TC_GetScaleMin(iRow);
                        if (!mapMin.ContainsKey(iRow) || iMinValue < mapMin[iRow]) mapMin[iRow] = iMinValue;
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }


                // Parallel.ForEach only queues BeginInvoke calls. The drawing itself runs later on
                // each dispatcher, after this method has set the interval.
                Parallel.ForEach(techList, tech =>
                {
                    tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            int iRow = tech.TC_row;
                            double iMaxValue = mapMax[iRow];
                            double iMinValue = mapMin[iRow];
                            tech.TC_ScaleInterface.TC_DrawScale(iMaxValue, iMinValue, 6);
                            tech.TC_DrawTech();
                            TC_drawLineSlider(tech, true);
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                    }));
                });

                if (m_nDrawTechsCount > 0)
                    m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                else
                {
                    if (m_timerDrawTechs.Interval.TotalSeconds  < 30)
                        m_timerDrawTechs.Interval = TimeSpan.FromSeconds(30);
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

        }

        /// <summary>
        /// Requests data only when a symbol is set, the quote API is connected, symbol lookup is
        /// ready, no request is in flight and a symbol change is queued.
        /// </summary>
        private void TimerOrderData()
        {
            SystemLogger(LogStatus.Debug, this,
                string.Format("TimerOrderData:{0} - {1} Ing={2} Cnt={3} ApiConnected={4} SymbolLookupReady={5}", m_symbol, m_symbol2, IsOrderDataIng, m_chgSymbolList.Count, isQuoteApiConnected, isOnSymbolLookupUpdate));


            if (string.IsNullOrWhiteSpace(m_symbol)) return;
            if (!isQuoteApiConnected) return;
            if (!isOnSymbolLookupUpdate) return;

            if (IsOrderDataIng == true || m_chgSymbolList.Count < 1)
            {
                return;
            }
            // Set before the thread starts, so timer ticks that overlap do not start a second
            // worker.
            IsOrderDataIng = true;

            var thread = new Thread(() =>
            {
                try
                {
                    SymbolOrder symbolOrder = new SymbolOrder();
                    // Empties the queue and keeps only the last order taken, so a burst of symbol
                    // changes leads to a single request.
                    while (m_chgSymbolList.Count > 0)
                    {
                        m_chgSymbolList.TryDequeue(out symbolOrder);
                    }
                    // The order is sent only if it still matches the current symbol, so one
                    // superseded by a later change is discarded.
                    if (!string.IsNullOrEmpty(m_symbol) && symbolOrder.symbol == m_symbol)
                    {
                        Func.SendMessage(this, MessageType.Custom, M_StartQueryKData, M_GroupName);
                        RegistOrder(symbolOrder.symbol, symbolOrder.start_time, symbolOrder.end_time, symbolOrder.type);
                    }
                }
                catch (Exception ex)
                {
                    IsOrderDataIng = false;
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            });

            thread.Start();
        }

        /// <summary>
        /// Same flow as TimerOrderData, for the second symbol, with its own queue and in-flight
        /// flag.
        /// </summary>
        private void TimerOrderData2()
        {
            SystemLogger(LogStatus.Debug, this,
                string.Format("TimerOrderData2:{0} - {1} Ing={2} Cnt={3} ApiConnected={4} SymbolLookupReady={5}", m_symbol, m_symbol2, IsOrderData2Ing, m_chgSymbolList2.Count, isQuoteApiConnected, isOnSymbolLookupUpdate));

            if (string.IsNullOrWhiteSpace(this.m_symbol2)) return;
            if (!isQuoteApiConnected) return;
            if (!isOnSymbolLookupUpdate) return;

            if (IsOrderData2Ing == true || m_chgSymbolList2.Count < 1)
            {
                return;
            }
            IsOrderData2Ing = true;

            var thread = new Thread(() =>
            {
                try
                {
                    IsOrderData2Ing = true;
                    SymbolOrder symbolOrder = new SymbolOrder();
                    while (m_chgSymbolList2.Count > 0)
                    {
                        m_chgSymbolList2.TryDequeue(out symbolOrder);
                    }
                    if (!string.IsNullOrEmpty(m_symbol2) && symbolOrder.symbol == m_symbol2)
                    {
                        Func.SendMessage(this, MessageType.Custom, M_StartQueryKData, M_GroupName);
                        RegistOrder(symbolOrder.symbol, symbolOrder.start_time, symbolOrder.end_time, symbolOrder.type);
                    }
                }
                catch (Exception ex)
                {
                    IsOrderData2Ing = false;
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Always switches dock mode on and records whether the docked view is visible. Only a
        /// visible dock reruns the refresh chain: view index, max/min, list count, tech data, then
        /// a redraw.
        /// </summary>
        public void TC_DockMode(bool isDockModeVisible)
        {
            bool needDraw = false;
            if (isDockModeVisible)
            {
                //修復在dock模式下重新選時間 但是K棒線沒被refresh到
                needDraw = true;
            }
            m_bDockMode = true;
            m_bDockModeVisible = isDockModeVisible;

            if (needDraw)
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                QuoteDataDrawTechs(false, false);
            }
        }

        /// <summary>
        /// These statics are shared by every instance in the process, including the settings map,
        /// the server time difference and the quote-job turn state.
        /// </summary>
        private static TCMemberLoginAPILib.MemberLoginAPI memberAPI = null;
        private static string EnableTechAppJALLERIA = "";
        private static List<string> listJALLERIAIndex = new List<string>();
        private static List<string> listJALLERIATechIndex = new List<string>();
        private static bool m_isSettingSaved = false;
        private static Dictionary<string, string> MapCustSetting = new Dictionary<string, string>();
        private static List<string> m_indexList = new List<string>();
        private static Dictionary<string, string[]> m_mapTechIndex = new Dictionary<string, string[]>();
        public static TimeSpan m_spanServerTimeDiff = default(TimeSpan);
        private static Dictionary<string, Dictionary<string, object>> mapGlobalBinding = new Dictionary<string, Dictionary<string, object>>();
        private static Dictionary<string, DataTable> GlobalSetting_db = new Dictionary<string, DataTable>();
        private static myPopup myPopup = null;
        private static Dictionary<string, int> GlobalKbarOffset = new Dictionary<string, int>();
        private static Dictionary<int, BaseDrawLine> mapLineClass = new Dictionary<int, BaseDrawLine>();
        private static Mutex m_writeFileMutex = new Mutex();

        /// <summary>
        /// Turn state for DoQuoteAPIJob. m_nRecoveringHashCode is the hash code of the instance
        /// allowed to run jobs, and m_listRecoveringHashCode holds the instances waiting next, in
        /// order.
        /// </summary>
        static public int m_nRecoveringHashCode = 0;
        static public List<int> m_listRecoveringHashCode = new List<int>();
        static public bool m_bQuoteAPIJobRunning = false;
        static public bool m_bQuoteAPIRecovering = false;
        /// <summary>
        /// Runs only for the instance whose turn it is, and not while a job or a recovery is
        /// active. With no jobs left it stops the recover timer and hands the turn to the next
        /// waiting hash code, or to 0. Otherwise a worker thread sends every queued unsubscribe,
        /// then at most one subscribe, and calls itself again.
        /// </summary>
        public void DoQuoteAPIJob()
        {
            if (m_nRecoveringHashCode != GetHashCode()) return;

            if (m_bQuoteAPIJobRunning)
            {
                SystemLogger(LogStatus.Debug, this, string.Format("[DoQuoteAPIJob] JobRunning"));
                return;
            }
            if (m_bQuoteAPIRecovering)
            {
                SystemLogger(LogStatus.Debug, this, string.Format("[DoQuoteAPIJob] Recovering"));
                return;
            }
            if (m_qQuoteAPIJobUnsub.Count < 1 && m_qQuoteAPIJob.Count < 1)
            {
                SystemLogger(LogStatus.Debug, this, string.Format("[DoQuoteAPIJob] No Job To Do"));
                // The lock guards the hand-over of the turn list. The list is shared by all
                // instances.
                lock (m_listRecoveringHashCode)
                {
                    if (m_timerRecoverData.IsEnabled)
                        m_timerRecoverData.Stop();
                    if (m_listRecoveringHashCode.Count > 0)
                    {
                        m_nRecoveringHashCode = m_listRecoveringHashCode[0];
                        m_listRecoveringHashCode.RemoveAt(0);
                    }
                    else
                    {
                        m_nRecoveringHashCode = 0;
                    }
                }
                return;
            }

            m_bQuoteAPIJobRunning = true;
            new Thread(() =>
            {
                try
                {
                    while (m_qQuoteAPIJobUnsub.Count > 0)
                    {
                        QuoteAPIJob qao = m_qQuoteAPIJobUnsub.Dequeue();
                        DataParameters dataParamsEx = qao.DataParameters;
                        string ret = QuoteAPI.UnsubQuote(qao.DataType, qao.DataParameters);
                        SystemLogger(LogStatus.Debug, this, string.Format("[DoQuoteAPIJob][QuoteAPI.UnsubQuote] DataType:{0} DataParameters:{1},{2},{3},{4}"
                                                                      , qao.DataType
                                                                      , dataParamsEx.Symbol
                                                                      , dataParamsEx.StartTime
                                                                      , dataParamsEx.EndTime
                                                                      , ret));
                    }
                    if (!m_bQuoteAPIRecovering && m_qQuoteAPIJob.Count > 0)
                    {
                        m_nRecoveringHashCode = GetHashCode();
                        // Marking recovery blocks further subscribes: the recursive call below
                        // returns at the Recovering check until m_bQuoteAPIRecovering is cleared.
                        m_bQuoteAPIRecovering = true;

                        QuoteAPIJob qao = m_qQuoteAPIJob.Dequeue();
                        DataParameters dataParamsEx = qao.DataParameters;
                        // Key format "type,symbol,start,end". It is stored in dictNeedAddToday
                        // with 0 before SubQuote is called.
                        String now = qao.DataType.ToString() + "," + dataParamsEx.Symbol + "," + dataParamsEx.StartTime + "," + dataParamsEx.EndTime;
                        dictNeedAddToday[now] = 0;
                        string ret = QuoteAPI.SubQuote(qao.DataType, qao.DataParameters);
                        SystemLogger(LogStatus.Debug, this, string.Format("[TimerQuoteAPIJob][QuoteAPI.SubQuote] DataType:{0} DataParameters:{1},{2},{3},{4}"
                                                                      , qao.DataType
                                                                      , dataParamsEx.Symbol
                                                                      , dataParamsEx.StartTime
                                                                      , dataParamsEx.EndTime
                                                                      , ret));
                    }
                    // The running flag is cleared before the recursive call in both the normal and
                    // the exception path. Otherwise the call would return at the JobRunning check.
                    m_bQuoteAPIJobRunning = false;
                    DoQuoteAPIJob();
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    m_bQuoteAPIJobRunning = false;
                    DoQuoteAPIJob();
                }
            }).Start();
        }
        /// <summary>
        /// Only the instance holding the turn reacts. It stops the timer first so it does not fire
        /// again while the jobs run.
        /// </summary>
        private void TimerDoQuoteAPIJob(object sender, EventArgs e)
        {
            if (m_nRecoveringHashCode == GetHashCode())
            {
                m_timerRecoverData.Stop();
                DoQuoteAPIJob();
            }
        }
    }
}
