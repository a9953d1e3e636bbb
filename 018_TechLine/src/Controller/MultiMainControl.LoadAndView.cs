using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using QuasaVan;
using TCMemberLoginAPILib;
using TCQuoteWrapperAPILib;
using TechLine.Components.Base;

namespace TechLine.Controller
{
    /// <summary>
    /// The controller's construction, data loading (requests queued per symbol, answered by the quote API),
    /// live merging, view and scale keeping, drawing requests and value formats.
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region Constructor
        public MultiMainControl(string GlogbalBindingName)
        {
            KDataList = new List<KData>();
            XDataList = new List<KData>();
            XDataList2 = new List<KData>();
            OriDataList = new List<KData>();
            OriDataList2 = new List<KData>();
            todayDataList = new List<KData>();
            todayDataList2 = new List<KData>();
            todayData_db = new DataTable("TODAY");
            techList = new List<BaseControl>();
            RTList = new List<RealTimeInterface>();
            quoteSubTopicList = new List<string>();
            timeScaleMonthList = new List<int>();
            m_iOpenTime = new List<int>();
            m_iCloseTime = new List<int>();
            m_iOpenTimeSpe = new List<int>();
            m_iCloseTimeSpe = new List<int>();
            m_iOpenTimeSpe2 = new List<int>();
            m_iCloseTimeSpe2 = new List<int>();
            m_qQuoteAPIJob = new Queue<QuoteAPIJob>();
            m_qQuoteAPIJobUnsub = new Queue<QuoteAPIJob>();
            formulaTool = new FormulaTool();
            m_scalseWidth = 65;

            m_timerDrawTechs = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            m_timerDrawTechs.Tick += TimerDrawTechs;
            m_timerRecoverData = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            m_timerRecoverData.Tick += TimerDoQuoteAPIJob;

            CreatControl(GlogbalBindingName);
            // The chart redraws when a history reply is merged (the end of the first query, and each reply).
            Func.RegisterMessage(this, M_GroupName);
            Func.RegisterMessage(this, M_StatusChange);
            m_timerDrawTechs.Start();

            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
            QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
            QuoteAPI.OnServerTimeDiff += QuoteAPI_OnServerTimeDiff;
            string sysName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
            if (Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
                sysName += "_SIM";
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString(), sysName);
        }

        public void OnFrameworkMessageEx(object sender, MessageType type, object data, object group)
        {
            string message = data as string;
            if ((group as string == M_GroupName && message == M_EndQueryKData)
                || (group as string == M_StatusChange && message == "FinishRecoverData" && IsKDataReady))
                RefreshView();
        }

        /// <summary>Recomputes the view and every component's data, and draws.</summary>
        private void RefreshView()
        {
            if (isCloseing || techList == null)
                return;
            SetViewIndex();
            GetViewMaxMin();
            SendListCount();
            SetTechData(true);
            DrawTechs(true, true);
        }

        /// <summary>Reads which indicators the member permission gates and asks the member service for it (once per process).</summary>
        private void getTechInfo()
        {
            lock (listJALLERIAIndex)
            {
                if (listJALLERIAIndex.Count == 0)
                {
                    foreach (string line in m_indexList.Where(l => l.Contains("TechLine.Components.JALLERIA")).ToList())
                    {
                        string[] items = line.Split(':');
                        listJALLERIAIndex.Add(line);
                        listJALLERIATechIndex.Add(items[0] + ":" + items[3]);
                    }
                }
                if (memberAPI == null)
                {
                    memberAPI = new MemberLoginAPI();
                    memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
                    Connect(memberAPI);
                }
            }
        }

        /// <summary>Leaves the quote API: the symbols' subscriptions end and its events are let go.</summary>
        public void ReleaseQuoteAPI()
        {
            TCQuoteAPIEx api = QuoteAPI;
            if (api == null)
                return;
            try
            {
                foreach (string symbol in new[] { m_symbol, m_symbol2 }.Where(s => !string.IsNullOrEmpty(s)))
                {
                    Quote.UnSubSymbol(api, 1, symbol);
                    Quote.UnSubGreeks(api, symbol, TC_GreeksType);
                }
                api.OnQuoteData -= QuoteAPI_OnQuoteData;
                api.OnCommandMsg -= QuoteAPI_OnCommandMsg;
                api.OnSetTopic -= QuoteAPI_OnSetTopic;
                api.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
                api.OnServerTimeDiff -= QuoteAPI_OnServerTimeDiff;
                api.Disconnect();
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
            Func.UnRegisterMessage(this, M_GroupName);
            Func.UnRegisterMessage(this, M_StatusChange);
            QuoteAPI = null;
        }
        #endregion

        #region Data loading
        /// <summary>
        /// Loads a chart: the symbol (and a second one for a two-symbol spread), the first date of day bars,
        /// the bars in view, the period type (0 day, 1 week, 2 month, 3 year, 4 minute), the shift from the
        /// newest bar, the minute interval and the days of minute bars. An empty symbol leaves the chart empty.
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, string symbol2 = "")
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => TC_GetKData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, symbol2)));
                return;
            }
            SystemLogger(LogStatus.INFO, this, m_Name + ":TC_GetKData:" + symbol + "," + symbol2 + " type:" + type + " min:" + minute_interval);
            // The lines of the chart shown so far are kept, once they were put back.
            if (!string.IsNullOrEmpty(m_symbol) && !m_bNeedPutDrawLine)
                TC_SaveDrawLine();
            TC_drawLineClear();
            foreach (string old in new[] { m_symbol, m_symbol2 }.Where(s => !string.IsNullOrEmpty(s) && s != symbol && s != symbol2 && QuoteAPI != null))
            {
                Quote.UnSubSymbol(QuoteAPI, 1, old);
                Quote.UnSubGreeks(QuoteAPI, old, TC_GreeksType);
            }

            m_symbol = symbol ?? "";
            m_symbol2 = symbol2 ?? "";
            m_start_date_k = start_date_k;
            m_viewDays = views;
            m_type = type;
            m_shift = shift;
            m_minute_interval = minute_interval;
            m_day_count_minK = day_count_minK;
            m_volume = m_volume2 = 0;
            m_LastQuote1 = new KData { Title = "" };
            m_LastQuote2 = new KData { Title = "" };
            realData = new KData();
            IsKDataReady = false;
            IsRecoverNoData = false;
            IsExtendDataRecovering = false;
            KDataList.Clear();
            XDataList.Clear();
            OriDataList.Clear();
            todayDataList.Clear();
            XDataList2.Clear();
            OriDataList2.Clear();
            todayDataList2.Clear();
            timeScaleMonthList.Clear();
            dictNeedAddToday.Clear();
            foreach (BaseControl tech in techList)
                tech.TC_ClearView();
            if (timeLine != null)
                timeLine.TC_ClearView();
            // Until the quote API is connected and its symbol master is in, the chart waits: those events load it.
            if (m_symbol == "" || !isQuoteApiConnected || !isOnSymbolLookupUpdate)
                return;

            TC_GetSymbolInfo(m_symbol);
            TC_SymbolName = (string.IsNullOrEmpty(Formula) || m_symbol2 == "" ? "" : Formula + " ") + TC_GetSymbolName(m_symbol)
                + (m_symbol2 == "" ? "" : " - " + TC_GetSymbolName(m_symbol2));
            todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
            m_bNeedPutDrawLine = true;

            OrderData(m_symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, false);
            if (m_symbol2 != "")
                OrderData2(m_symbol2);
        }

        /// <summary>Makes the given symbol the second one of a two-symbol spread and reloads.</summary>
        public void TC_GetKData2(string symbol, string name)
        {
            TC_GetKData(m_symbol, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, symbol);
        }

        /// <summary>
        /// Queues the history request of the first symbol: minute bars ask for today's session (2, 2) and then
        /// extend to older days; other periods ask for day bars from the first date to today. reload empties
        /// the loaded bars first.
        /// </summary>
        public void OrderData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool reload)
        {
            if (reload)
            {
                OriDataList.Clear();
                XDataList.Clear();
                todayDataList.Clear();
                IsKDataReady = false;
            }
            if (type == TCoreLine.PERIOD_TYPE_MK)
            {
                m_startTime = m_endTime = "2";
                m_bNeedFirstExt = true;
            }
            else
            {
                m_startTime = start_date_k;
                m_endTime = DateTime.Now.ToString("yyyyMMdd");
                m_bNeedFirstExt = false;
            }
            m_chgSymbolList.Enqueue(new SymbolOrder { symbol = symbol, start_time = m_startTime, end_time = m_endTime, type = type });
            TimerOrderData();
        }

        /// <summary>Queues the second symbol's history request, over the same period as the first's.</summary>
        public void OrderData2(string symbol)
        {
            OriDataList2.Clear();
            XDataList2.Clear();
            todayDataList2.Clear();
            string start = m_type == TCoreLine.PERIOD_TYPE_MK ? "2" : m_start_date_k;
            string end = m_type == TCoreLine.PERIOD_TYPE_MK ? "2" : DateTime.Now.ToString("yyyyMMdd");
            m_chgSymbolList2.Enqueue(new SymbolOrder { symbol = symbol, start_time = start, end_time = end, type = m_type });
            TimerOrderData2();
        }

        /// <summary>Ends a history subscription once its reply is in (queued, as subscriptions are).</summary>
        public void CancelOrder(string symbol, string stime, string etime, int dataType)
        {
            DataParameters param = new DataParameters { Symbol = symbol, SecurityType = symbol.IndexOf(".O.") < 0 ? 9 : 3 };
            int value;
            if (int.TryParse(stime, out value)) param.StartTime = value;
            if (int.TryParse(etime, out value)) param.EndTime = value;
            m_qQuoteAPIJobUnsub.Enqueue(new QuoteAPIJob { JobType = QuoteAPIJobType.UnsubQuote, DataType = dataType, DataParameters = param });
            DoQuoteAPIJob();
        }

        /// <summary>Asks for the minute bars of the `days` weekdays before the one of `end` (the oldest bar loaded).</summary>
        public void ExtendRecoverData(DateTime end, int days)
        {
            DateTime start = end.Date;
            for (int n = 0; n < days; )
            {
                start = start.AddDays(-1);
                if (start.DayOfWeek != DayOfWeek.Saturday && start.DayOfWeek != DayOfWeek.Sunday)
                    n++;
            }
            IsExtendDataRecovering = true;
            m_startTime = start.ToString("yyyyMMdd");
            m_endTime = end.Date.AddDays(-1).ToString("yyyyMMdd");
            m_chgSymbolList.Enqueue(new SymbolOrder { symbol = m_symbol, start_time = m_startTime, end_time = m_endTime, type = m_type });
            TimerOrderData();
        }

        /// <summary>
        /// Merges a live tick (the day's open, high, low, last, volume) into a symbol's bars: minute bars by
        /// setNowDataToMK, other periods as today's day bar (grouped again for week, month, year).
        /// isAddData tells that a bar was added, bRedraw that the bar left the view's price or volume range.
        /// Ticks that come before the history are also kept in todayList, and laid on the history later.
        /// </summary>
        private void setNowData(string symbol, KData nData, List<KData> oriList, List<KData> xList, List<KData> todayList, ref bool isAddData, ref bool bRedraw)
        {
            // The live bar goes on to KDataList from a quote thread; a history reply (holding xList) combines the lists itself.
            bool updateMulti = !Dispatcher.CheckAccess() && !Monitor.IsEntered(xList);
            if (oriList.Count == 0)
                todayList.Add(nData.Clone());
            if (m_type == TCoreLine.PERIOD_TYPE_MK)
            {
                isAddData |= setNowDataToMK(nData.Clone(), xList, updateMulti);
                return;
            }
            KData bar = nData.Clone();
            bar.Volume = nData.todayVolume;
            if (oriList.Count > 0 && oriList.Last().Date > bar.Date)
                return;
            int before = xList.Count;
            if (oriList.Count > 0)
                bar.Time = oriList.Last().Time;
            if (oriList.Count > 0 && oriList.Last().Date == bar.Date)
                oriList[oriList.Count - 1] = bar;
            else
                oriList.Add(bar);
            setDaysData(oriList, xList);
            isAddData |= xList.Count > before;
            bRedraw |= bar.High > max_price || bar.Low < min_price || bar.Volume / m_nShowVolumeDivUnit > max_volume;
            if (updateMulti)
                UpdateMuiltiData(isAddData);
        }
        #endregion

        #region View, scales and drawing
        /// <summary>The first bar in view: the newest bars fill the view, less the bars scrolled past the offset.</summary>
        public void SetViewIndex()
        {
            int count = TC_DataList_All.Count;
            m_count = Math.Max(1, count);
            m_index = Math.Max(0, count - m_viewDays - Math.Max(0, m_shift - TC_KbarOffset));
            SetBarWidth();
        }

        /// <summary>Bars in view: the view size, or all bars when there are fewer (or no view size).</summary>
        public int TC_GetViewCount()
        {
            int count = TC_DataList_All.Count;
            return m_viewDays > 0 ? Math.Min(m_viewDays, count) : count;
        }

        /// <summary>Tells the scroll bar the bar count and the view size.</summary>
        public void SendListCount()
        {
            Func.SendMessage(this, MessageType.Custom, string.Format("DataCount:{0}:{1}", TC_DataList_All.Count, m_viewDays), M_ChangeSlider);
        }

        /// <summary>Scrolls (shift bars from the newest) and sizes the view, and draws it.</summary>
        public void TC_SetSlider(int shift, int views)
        {
            m_shift = Math.Max(0, shift);
            if (views > 0)
                m_viewDays = views;
            drawRealTime = m_shift == 0;
            SetViewIndex();
            GetViewMaxMin();
            SetTechData(false);
            DrawTechs(false, true);
        }

        /// <summary>Every component computes its data (refreshData) or only its view range; the rows' scales follow.</summary>
        public void SetTechData(bool refreshData)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetTechData(refreshData)));
                return;
            }
            if (techList == null)
                return;
            foreach (BaseControl tech in techList.ToList())
                tech.TC_SetTechData(refreshData);
            foreach (BaseControl first in techList.GroupBy(t => t.TC_row).Select(g => g.First()).ToList())
                TC_SetViewLimit(first, true);
            if (m_bNeedPutDrawLine && IsKDataReady && KDataList.Count > 0)
            {
                m_bNeedPutDrawLine = false;
                TC_putDrawLine();
            }
        }

        public void TC_SetTechData(BaseControl tech, bool refreshData)
        {
            tech.TC_SetTechData(refreshData);
        }

        /// <summary>
        /// The row's scale range: with isRefresh the range of its shown components, else the range widened by
        /// this component's. A row whose range changes is drawn again by TC_DrawChangeViews.
        /// </summary>
        public void TC_SetViewLimit(BaseControl tech, bool isRefresh)
        {
            int row = tech.TC_row;
            double max = double.MinValue, min = double.MaxValue;
            foreach (BaseControl t in techList)
            {
                if (t.TC_row != row || (!isRefresh && t != tech) || t.Visibility != Visibility.Visible || t.TC_viewMax < t.TC_viewMin)
                    continue;
                max = Math.Max(max, t.TC_viewMax);
                min = Math.Min(min, t.TC_viewMin);
            }
            if (max < min)
                return;
            if (!isRefresh && mapScaleMaxList.ContainsKey(row))
            {
                max = Math.Max(max, TC_GetScaleMax(row));
                min = Math.Min(min, TC_GetScaleMin(row));
            }
            if (!mapScaleMaxList.ContainsKey(row) || TC_GetScaleMax(row) != max || TC_GetScaleMin(row) != min)
            {
                TC_SetScaleMax(row, max);
                TC_SetScaleMin(row, min);
                if (!m_chgLimitList.Contains(row))
                    m_chgLimitList.Add(row);
            }
        }

        /// <summary>Draws again the rows whose scale range changed.</summary>
        public void TC_DrawChangeViews()
        {
            foreach (int row in m_chgLimitList.ToList())
                ReDrawChart(row);
            m_chgLimitList.Clear();
        }

        /// <summary>Draws a row now: each component's scale, then the component and its drawn lines.</summary>
        public void ReDrawChart(int row)
        {
            foreach (BaseControl tech in techList.Where(t => t.TC_row == row).ToList())
            {
                tech.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                tech.TC_DrawTech();
                TC_drawLineSlider(tech, true);
            }
        }

        public double TC_GetScaleMax(int row)
        {
            double value;
            return mapScaleMaxList.TryGetValue(row, out value) ? value : 0;
        }

        public double TC_GetScaleMin(int row)
        {
            double value;
            return mapScaleMinList.TryGetValue(row, out value) ? value : 0;
        }

        public void TC_SetScaleMax(int row, double value)
        {
            mapScaleMaxList[row] = value;
        }

        public void TC_SetScaleMin(int row, double value)
        {
            mapScaleMinList[row] = value;
        }

        /// <summary>Draws everything on the next turn of the UI thread.</summary>
        public void DrawTechs(bool refreshData, bool reDrawLines = false)
        {
            m_nDrawTechsCount++;
            m_bDrawTechsRefreshData |= refreshData;
            m_bDrawTechsReDrawLines |= reDrawLines;
            TimerDrawTechs(this, EventArgs.Empty);
        }

        /// <summary>Asks for a drawing after live data; the draw timer does it within 100 ms, once for many ticks.</summary>
        public void QuoteDataDrawTechs(bool refreshData = true, bool reDrawLines = false)
        {
            m_nDrawTechsCount++;
            m_bDrawTechsRefreshData |= refreshData;
            m_bDrawTechsReDrawLines |= reDrawLines;
            if (m_timerDrawTechs.Interval > TimeSpan.FromMilliseconds(100))
                m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>Every component takes the live bar (a new one with isAdd) and draws its last bar again.</summary>
        public void SetRealTimeData(bool isAdd)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetRealTimeData(isAdd)));
                return;
            }
            if (techList == null || (m_parent != null && !m_parent.IsVisible))
                return;
            foreach (BaseControl tech in techList.ToList())
            {
                tech.TC_SetRealTimeData(isAdd);
                tech.TC_RedrawLastBar();
            }
        }

        /// <summary>Each component shows its values of bar idx; the time scale shows the bar's time.</summary>
        public void TC_ShowInfo(int idx)
        {
            if (techList == null)
                return;
            ShowIdx = idx;
            foreach (BaseControl tech in techList.ToList())
                tech.TC_ShowInfo(idx);
            TC_ShowTimeInfo(idx);
        }

        public void TC_ShowTimeInfo(int idx)
        {
            if (timeLine != null)
                timeLine.TC_ShowTime(idx);
        }

        public bool TC_isDataReady
        {
            get { return IsKDataReady; }
        }

        /// <summary>The order panel of this chart and its container (set by the host: 019's OrderControl and OrderContainer).</summary>
        public OrderControlInterface TC_OrderCtrl { get; set; }
        public dynamic TC_OrderContainer { get; set; }

        private int m_drawCursorType;
        private bool m_bNeedPutDrawLine;

        /// <summary>The cursor's mode: -9 erases, so that a click on a drawn line removes it.</summary>
        public int TC_DrawCursorType
        {
            get { return m_drawCursorType; }
            set
            {
                m_drawCursorType = value;
                canremove = value != -9;
                foreach (Path path in lineList)
                {
                    path.MouseLeftButtonDown -= Remove_drawline_Canvas;
                    if (value == -9)
                        path.MouseLeftButtonDown += Remove_drawline_Canvas;
                }
            }
        }
        #endregion

        #region Formats
        /// <summary>yyyyMMdd as yyyy/MM/dd (type 1) or MM/dd.</summary>
        public string TC_GetTimeFormat(string date, int type)
        {
            if (date == null || date.Length != 8)
                return date;
            return type == 1 ? date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6) : date.Substring(4, 2) + "/" + date.Substring(6);
        }

        private bool IsOneSymbol { get { return !string.IsNullOrEmpty(m_symbol) && string.IsNullOrEmpty(m_symbol2) && Numerator != 0; } }

        /// <summary>A shown price back as the scaled value the live table keeps (DBNull for none), to stick's decimals when given.</summary>
        public object TC_TradeFormat(string price, string stick = "")
        {
            if (string.IsNullOrEmpty(price))
                return DBNull.Value;
            long value = string.IsNullOrEmpty(m_symbol) ? (long)(decimal.Parse(price) * 10000000000m) : Util.ConvertToTrade(m_symbol, price);
            if (!string.IsNullOrEmpty(stick) && stick.IndexOf(".") >= 0)
                value = (long)(Math.Round(value / 10000000000m, stick.Length - stick.IndexOf(".") - 1) * 10000000000m);
            return value;
        }

        /// <summary>A scaled price as the symbol shows it (with the chart's decimals for a spread).</summary>
        public string TC_ValueFormat(long value)
        {
            if (IsOneSymbol)
                return Util.ConvertToDisplay(m_symbol, value);
            return Math.Round(value / 10000000000m, m_DecimalCnt).ToString("F" + m_DecimalCnt);
        }

        /// <summary>A value of a scale kind: type 0 (prices) scaled by 10^10, other kinds as they are, to `decimals` places.</summary>
        public string TC_ValueFormat(double value, int type, int decimals = -1)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "";
            if (type == (int)Components.ScaleType.NumberValue)
                return TC_ValueFormat((long)Math.Round(value));
            return Math.Round(value, decimals < 0 ? 2 : Math.Min(decimals, 10)).ToString();
        }

        /// <summary>A shown price moved to the symbol's nearest tick.</summary>
        public string TC_TickValue(string price)
        {
            if (!IsOneSymbol || string.IsNullOrEmpty(price))
                return price;
            decimal value = Util.ConvertToTrade(m_symbol, price) / 10000000000m;
            decimal tick = Util.GetPriceTickSize(m_symbol, value);
            if (tick > 0)
                value = Math.Round(value / tick) * tick;
            return Util.ConvertToDisplay(m_symbol, (long)(value * 10000000000m));
        }

        /// <summary>
        /// The two-symbol spread: operator 0 subtracts, 1 adds, 2 multiplies, 3 divides the symbols' prices
        /// (each times its count), worked out by the formula tool.
        /// </summary>
        public void TC_setOprate(int oprate, int num1, int num2)
        {
            m_oprate = oprate;
            m_NumVal1 = num1;
            m_NumVal2 = num2;
            string[] formulas = { "A-B", "A+B", "A*B", "A/B" };
            TC_setOprate(formulas[oprate >= 0 && oprate < formulas.Length ? oprate : 0], s_decimal);
        }
        #endregion
    }
}
