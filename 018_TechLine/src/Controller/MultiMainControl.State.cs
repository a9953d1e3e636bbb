/*
 * Holds the chart control's state and runs its creation and teardown. Public TC_ properties expose
 * private fields, live data lists and derived view metrics such as the first visible bar and the
 * visible bar count. The settings table and the bar offset are stored in dictionaries keyed by
 * m_GlogbalBindingName, so controls created with the same binding name reuse them. CreatControl
 * must run first: it builds per-instance message IDs from the hash code, resolves defaults, shapes
 * the real-time table, registers the settings table if none exists, loads the tech index list
 * once, then starts getTechInfo in the background. Member API permission messages can prune the
 * index list and map. TC_Clear stops timers, passes the recovery slot on and closes components,
 * while MainWindow_Closing saves layout settings.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using TCMemberLoginAPILib;
using TCQuoteWrapperAPILib;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using Path = System.Windows.Shapes.Path;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {

        #region Global Interface

        /// <summary>
        /// Returns the MapCustSetting reference itself, not a copy, so callers that edit it change
        /// this control's settings directly.
        /// </summary>
        public Dictionary<string, string> TC_MapCustSetting
        {
            get
            {
                return MapCustSetting;
            }
        }

        /// <summary>
        /// Static, so every instance sees the same list: the raw lines loaded from TechLineList.txt
        /// by GetTechIndexList, minus any removed in memberAPI_OnCommandMsg.
        /// </summary>
        public static List<string> TC_indexList
        {
            get
            {
                return m_indexList;
            }
        }

        /// <summary>
        /// Keys have the form field0 + ":" + field3 of a TechLineList.txt line, and each value is
        /// the whole line split on ':'.
        /// </summary>
        public Dictionary<string, string[]> TC_mapTechIndex
        {
            get
            {
                return m_mapTechIndex;
            }
        }


        private TCQuoteAPIEx QuoteAPI;
        public bool IsActiveDebug { get; set; }
        public bool isTWF_MinK_Mode { get; set; }

        /// <summary>
        /// TC_DataList_All, TC_DataListA_All and TC_DataListB_All hand out these list references
        /// directly, and TC_Clear empties all five lists in place.
        /// </summary>
        private List<KData> KDataList, XDataList, XDataList2, OriDataList, OriDataList2;
        private List<KData> todayDataList, todayDataList2;
        /// <summary>
        /// Holds one row of real-time values. CreatControl adds its columns and that single row,
        /// and TC_RealTimeDB exposes it.
        /// </summary>
        private DataTable todayData_db;
        private FormulaTool formulaTool;

        public int m_oprate, m_NumVal1, m_NumVal2;
        public string Formula;

        private List<BaseControl> techList;
        private List<RealTimeInterface> RTList;
        private List<string> quoteSubTopicList;
        public List<int> timeScaleMonthList;
        public bool IsMoveView;
        private int m_day_count_minK;  //搜尋幾天前期貨K線
        private int m_defaultViews;    //初始畫面顯示幾根柱子
        private string m_start_date_k; //搜尋起始日期

        /// <summary>
        /// Read-only views of values set in CreatControl: the day count is fixed at 5, the default
        /// view count comes from the "View" property, and the start date comes from "StartDate_K".
        /// </summary>
        public int TC_day_count_minK { get { return m_day_count_minK; } }
        public int TC_defaultViews { get { return m_defaultViews; } }
        public string TC_start_date_k { get { return m_start_date_k; } }

        public bool TC_IsKDataReady { get { return this.IsKDataReady; } }
        public bool TC_IsExtendDataRecovering { get { return this.IsExtendDataRecovering; } }
        public bool TC_IsRecoverNoData { get { return this.IsRecoverNoData; } }
        public double TC_GetTickValue { get { return this.m_tick; } }
        public double TC_GetContractValue { get { return this.m_contract; } }

        /// <summary>
        /// Unlike TC_PriceMax and the other read-only bounds below, which read private fields,
        /// TC_RefPrice and the *_All bounds are plain settable properties with no logic here.
        /// </summary>
        public long TC_RefPrice { get; set; }
        public long TC_PriceMax { get { return this.max_price; } }
        public long TC_PriceMin { get { return this.min_price; } }
        public long TC_VolumeMax { get { return this.max_volume; } }
        public long TC_VolumeMin { get { return this.min_volume; } }

        public long TC_PriceMax_All { get; set; }
        public long TC_PriceMin_All { get; set; }
        public long TC_VolumeMax_All { get; set; }
        public long TC_VolumeMin_All { get; set; }

        /// <summary>
        /// The message IDs returned below hold their plain names until CreatControl appends the
        /// hash code. The exception is M_OrderBox_FindSymbol, which never gets a suffix.
        /// </summary>
        public int TC_TimeType { get { return this.m_type; } }
        public string TC_GroupName { get { return this.M_GroupName; } }
        public string TC_MoveByBar { get { return this.M_MoveByBar; } }
        public string TC_StartQueryKData { get { return this.M_StartQueryKData; } }

        public string TC_EndQueryKData { get { return this.M_EndQueryKData; } }
        public string TC_OrderBox_FindSymbol { get { return this.M_OrderBox_FindSymbol; } }
        public string TC_ZoomIn { get { return this.M_ZoomIn; } }
        public string TC_ChangeSlider { get { return this.M_ChangeSlider; } }
        public string TC_ChangeViewRange { get { return this.M_ChangeViewRange; } }
        public string TC_TechDataReady { get { return this.M_TechDataReady; } }
        public string TC_StatusChange { get { return this.M_StatusChange; } }
        public string TC_OrderMsg { get { return this.M_OrderMsg; } }
        public string TC_DrawType { get { return this.M_DrawType; } }
        public string TC_customFileName { get; set; }
        public string TC_defaultTechline { get; set; }

        /// <summary>
        /// The live list is returned, so TC_TotalBarCount and the view properties follow every
        /// change made to it.
        /// </summary>
        public List<KData> TC_DataList_All
        {
            get { return this.KDataList; }
        }

        public List<KData> TC_DataListA_All
        {
            get { return this.XDataList; }
        }

        public List<KData> TC_DataListB_All
        {
            get { return this.XDataList2; }
        }

        public string TC_Symbol { get { return this.m_symbol; } }
        public string TC_SymbolMonth { get { return this.m_symbolMonth; } }
        public string TC_GreeksType { get; set; }
        public string TC_SymbolName { get; set; }
        public int TC_TotalBarCount
        {
            get
            {
                return this.TC_DataList_All.Count;
            }
        }

        /// <summary>
        /// Gives the index of the first visible bar. It starts from m_index and moves right by any
        /// offset beyond m_shift, then clamps to the last bar. For example, with 500 bars, 100 view
        /// slots, m_index 400, offset 10 and m_shift 5, the result is 405.
        /// </summary>
        public int TC_ViewBarIndex
        {
            get
            {
                // Only the part of the offset above m_shift counts, and it never goes below 0.
                int shift = this.TC_KbarOffset > m_shift ? this.TC_KbarOffset - m_shift : 0;

                // Returns 0 when even the offset cannot fill the view. For example, 30 bars with
                // offset 50 give 80, which is less than 100 slots.
                if(this.TC_DataList_All.Count + this.TC_KbarOffset < this.m_viewDays)
                {
                    return 0;
                }

                if (this.TC_DataList_All.Count > 0)
                {
                    if (this.m_viewDays > 0)
                    {
                        int index = this.m_index + shift;
                        if(this.TC_DataList_All.Count > this.m_viewDays)
                        {
                            if (index >= this.TC_DataList_All.Count)
                                return this.TC_DataList_All.Count - 1;
                            return index;
                        }
                        else
                        {
                            // When there are fewer bars than slots, the empty slots are taken off
                            // the index. For example, 50 bars, 100 slots, shift 60 and m_index 0
                            // give 60 - 50 = 10.
                            index -= this.m_viewDays - this.TC_DataList_All.Count;
                            if (index >= this.TC_DataList_All.Count)
                                return this.TC_DataList_All.Count - 1;
                            return index;
                        }
                    }
                    return 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gives the visible bar count. It starts from TC_GetViewCount and subtracts the offset
        /// beyond m_shift. For example, 500 bars, 100 slots, a view count of 100 and shift 5 give
        /// 95. Returns 0 when the view count is not positive.
        /// </summary>
        public int TC_ViewBarCount
        {
            get
            {
                int shift = this.TC_KbarOffset > m_shift ? this.TC_KbarOffset - m_shift : 0;

                int iViewCount = this.TC_GetViewCount();

                if (iViewCount > 0)
                {
                    if (this.TC_DataList_All.Count > this.m_viewDays)
                    {
                        // Keeps at least one bar visible when the shift would use up the whole
                        // view.
                        if (iViewCount <= shift)
                            return 1;
                        return iViewCount - shift;
                    }
                    else
                    {
                        // With fewer bars than slots, the count is capped at slots minus shift.
                        // For example, 100 slots, a view count of 98 and shift 5 give 98 + 5 =
                        // 103, which is at least 100, so the result is 95.
                        if(iViewCount + shift >= this.m_viewDays)
                        {
                            return this.m_viewDays - shift;
                        }
                            
                        return iViewCount;
                    }
                }
                return 0;
            }
        }

        public bool ShowRealTimeData { get { return this.drawRealTime; } }
        public int TC_MinuteType { get { return this.m_minute_interval; } }
        public int TC_ShiftValue { get { return this.m_shift; } }

        /// <summary>
        /// The setter writes m_viewDays without any range check. A value of 0 makes TC_ViewBarIndex
        /// return 0.
        /// </summary>
        public int TC_ViewsCount
        {
            get { return m_viewDays; }
            set
            {
                m_viewDays = value;
            }
        }

        public double TC_ViewCanvasWidth { get; set; }
        public double TC_BarWidth { get; set; }
        public double TC_BarGap { get; set; }

        public Window TC_OwnerWindow { get; set; }
        public UserControl TC_DragUserCtrl { get; set; }
        public int TC_TechLineRowCount { get; set; }
        /// <summary>
        /// Stored in GlobalKbarOffset under the binding name, so all controls with that name share
        /// a single offset. CreatGlobolData assigns it during creation, before the view properties
        /// read it.
        /// </summary>
        public int TC_KbarOffset
        {
            get
            {
                return GlobalKbarOffset[this.m_GlogbalBindingName];
            }
            set
            {
                GlobalKbarOffset[this.m_GlogbalBindingName] = value;
            }
        }

        /// <summary>
        /// Reads and writes the MouseType cell in row 0 of the binding's settings table.
        /// CreatGlobolData creates that column as an int and sets it to 0, which the (int) cast
        /// relies on.
        /// </summary>
        public int TC_DrawLineType
        {
            get
            {
                return (int)this.TC_GlobalSetDB.Rows[0]["MouseType"];
            }
            set
            {
                this.TC_GlobalSetDB.Rows[0]["MouseType"] = value;
            }
        }

        /// <summary>
        /// The width and color fields behind these properties are static, so a set through any
        /// instance changes them for every instance. They default to width 3 and a yellow brush.
        /// </summary>
        public int TC_DrawLineWidth
        {
            get
            {
                return drawLineWidth;
            }
            set
            {
                drawLineWidth = value;
            }
        }

        public SolidColorBrush TC_DrawLineColor
        {
            get
            {
                return drawLineColor;
            }
            set
            {
                drawLineColor = value;
            }
        }

        public TechInterface TC_DrawLineComponent
        {
            get
            {
                return drawLineComponent;
            }
            set
            {
                drawLineComponent = value;
            }
        }

        public BaseControl TC_DrawLineControl { get; set; }

        public double TC_ShiftHeader { get; set; }
        public double TC_ShiftBottom { get; set; }

        public DataTable TC_RealTimeDB
        {
            get
            {
                return this.todayData_db;
            }
        }

        /// <summary>
        /// Gives the single-row SETTING table that CreatGlobolData registered for this binding
        /// name. It is shared with other controls that use the same name.
        /// </summary>
        public DataTable TC_GlobalSetDB
        {
            get
            {
                return GlobalSetting_db[this.m_GlogbalBindingName];
            }
        }

        /// <summary>
        /// Reports how many entries m_chgLimitList holds, not a view size.
        /// </summary>
        public int TC_changeViews
        {
            get
            {
                return m_chgLimitList.Count;
            }
        }

        public string TC_HashCode { get; set; }

        public string TC_changeRangeMsgID
        {
            get
            {
                return M_ChangeViewRange;
            }
        }

        /// <summary>
        /// Returns a new empty list when timeLine is null, either before it is created or after
        /// TC_Clear. Otherwise it returns the time line's own posList.
        /// </summary>
        public List<double> TC_GetXPosList
        {
            get
            {
                if (timeLine == null)
                {
                    return new List<double>();
                }
                return timeLine.posList;
            }
        }

        public int TC_MouseIndex
        {
            get
            {
                return m_mouseShift;
            }
        }

        #endregion

        #region Log
        /// <summary>
        /// Puts the instance hash code in brackets before the message and joins all args into one
        /// string. For example, hash 123 with args "a" and "b" gives "[123] ab".
        /// </summary>
        private void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            Func.SystemLogger(status, owner, new string[] { "[" + TC_HashCode + "] " + string.Concat(args) });
        }
        #endregion

        #region Connect MemberAPI
        /// <summary>
        /// Reads the host and system name from global permanent data and adds "_SIM" to the name in
        /// a SIM session. With a null MemberAPI it still reads and traces these values, then
        /// returns 0 without connecting. Otherwise it returns the API's Connect result.
        /// </summary>
        private int Connect(MemberLoginAPI MemberAPI)
        {
            string str_host = Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
            string str_sys_name = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
            if (Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
            {
                str_sys_name += "_SIM";
            }
            System.Diagnostics.Trace.WriteLine("TCHostAddress = " + str_host);
            System.Diagnostics.Trace.WriteLine("TCSystemName = " + str_sys_name);
            if (MemberAPI == null)
            {
                return 0;
            }
            int result = MemberAPI.Connect(str_host, str_sys_name);
            System.Diagnostics.Trace.WriteLine("MemberAPI connect return = " + result);
            return result;
        }
        #endregion

        #region Member API Event
        /// <summary>
        /// Handles member API messages in two stages. A message with an empty MsgString and MsgType
        /// 4 sends the permission request. A reply whose MsgString is TechApp_JALLERIA is read
        /// entry by entry below, and all other messages are only logged.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(LogStatus.Detail, this, new string[]
            {
                string.Concat("[memberAPI_OnCommandMsg] MsgType=",MsgType.ToString(),
                " MsgCode=",MsgCode.ToString(),
                " MsgString=",MsgString)
            });
            try
            {
                if (MsgString == "")
                {
                    if (MsgType == 4)//取得權限成功
                    {
                        object query = "";
                        // This only sends the request; the answer comes back later as a message
                        // whose MsgString is TechApp_JALLERIA, handled in the else branch.
                        memberAPI.DoSomething(2, 0, "TechApp_JALLERIA", ref query);//要求取得TechApp_DDJS權限資訊
                        Trace.WriteLine("memberAPI query TechApp_JALLERIA " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    }
                }
                else
                {
                    if (MsgString == "TechApp_JALLERIA")
                    {
                        // Reads the entries by index 0, 1, 2 and so on. The same object carries
                        // the index into DoSomething and the entry text back out. A null result,
                        // an empty string or "False" ends the loop.
                        int index = 0;
                        object o = index;
                        string value = "";
                        Trace.WriteLine("memberAPI get TechApp_JALLERIA " + DateTime.Now.ToString("HH:mm:ss.fff"));

                        do
                        {
                            o = index;
                            memberAPI.DoSomething(3, 0, "TechApp_JALLERIA", ref o);
                            if (o == null)
                                break;
                            value = o.ToString();
                            if ((value != "") && (value != "False"))
                            {
                                Trace.WriteLine("TechApp_JALLERIA " + value);

                                // Entries have the form key=value. Only EnableTechAppJALLERIA is
                                // acted on. Other keys, or entries without '=', are traced and
                                // skipped.
                                var sArray = value.Split('=');

                                if (sArray.Length > 1)
                                {
                                    if (sArray[0] == "EnableTechAppJALLERIA")
                                    {
                                        EnableTechAppJALLERIA = sArray[1];
                                        // Any value other than "1" removes the listed lines from
                                        // the static m_indexList and the listed keys from
                                        // m_mapTechIndex. Items that are already absent are
                                        // ignored.
                                        if (EnableTechAppJALLERIA != "1")
                                        {
                                            foreach (var item in listJALLERIAIndex)
                                            {
                                                m_indexList.Remove(item);
                                            }

                                            foreach (var item in listJALLERIATechIndex)
                                            {
                                                m_mapTechIndex.Remove(item);
                                            }
                                        }
                                    }
                                }
                                // The index only advances after a non-empty, non-"False" entry.
                                // The loop condition repeats the same test that the else-break
                                // applies.
                                index++;
                            }
                            else
                                break;
                        }
                        while ((value != "") && (value != "False"));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the event handler always returns
                // normally.
                Func.SystemLogger(LogStatus.SystemCriticalError, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return;
        }

        /// <summary>
        /// Returns the stored flag only for the TechApp_JALLERIA / EnableTechAppJALLERIA pair. Any
        /// other permission or key gives "".
        /// </summary>
        public static string GetPermission(string permission, string key)
        {
            if (permission == "TechApp_JALLERIA")
            {
                if (key == "EnableTechAppJALLERIA")
                {
                    return EnableTechAppJALLERIA;
                }
            }
            return "";
        }
        #endregion

        public UserControl m_parent;

        #region Value
        private bool isSetSubscriptionLevel = false;
        public bool isQuoteApiConnected = false;
        public bool isOnSymbolLookupUpdate = false;
        /// <summary>
        /// These three flags are public fields. TC_IsKDataReady, TC_IsExtendDataRecovering and
        /// TC_IsRecoverNoData return them unchanged.
        /// </summary>
        public bool IsKDataReady = false;

        public bool IsExtendDataRecovering = false;
        public bool IsRecoverNoData = false;

        public bool TC_Greeks = false;
        #endregion

        #region Variable
        /// <summary>
        /// MainWindow_Closing skips saving settings only when the container type is 2 and
        /// TC_isNormalType is false.
        /// </summary>
        public int TC_ContainerType = ContainerBase.FORM;
        public bool TC_isNormalType = true;

        public bool TC_MOUSEIN = false;

        private string s_decimal = null;

        private string sRealDecimal = null;

        /// <summary>
        /// A value of -1 marks that no bar has been found as the price maximum or minimum.
        /// </summary>
        public int max_price_index = -1, min_price_index = -1;
        private double m_tick = 0, m_contract = 0;
        private int m_DecimalCnt = 0;
        private int Numerator = 0;

        private string m_openclose;

        /*交易時間*/
        public List<int> m_iOpenTime;
        public List<int> m_iCloseTime;

        private string m_NewFormatOCT = "";
        public bool m_bNewFormatOCT = false;
        public int m_iNewFormatOCT;

        /*特殊結算*/
        public List<int> m_iOpenTimeSpe;
        public List<int> m_iCloseTimeSpe;

        private string m_SpecificOCT;
        private Dictionary<string, string[]> mapSpecificOCT = new Dictionary<string, string[]>();

        /*特殊結算*/
        private string m_sGmtDate;
        public List<int> m_iOpenTimeSpe2;
        public List<int> m_iCloseTimeSpe2;

        private long max_price, min_price;
        private long max_volume, min_volume;

        /// <summary>
        /// These are placeholder names. CreatControl overwrites each one, so every instance gets
        /// its own message IDs.
        /// </summary>
        public string M_StartQueryKData = "M_StartQueryKData";
        public string M_MoveByBar = "M_MoveByBar";
        public string M_TechDataReady = "M_TechDataReady";
        public string M_EndQueryKData = "M_EndQueryKData";
        public string M_OrderBox_FindSymbol = "M_OrderBox_FindSymbol";
        public string M_ZoomIn = "M_ZoomIn";
        public string M_ChangeSlider = "M_ChangeSlider";
        public string M_GroupName = "M_GroupName";
        public string M_ChangeViewRange = "M_ChangeViewRange";
        public string M_StatusChange = "M_StatusChange";
        public string M_OrderMsg = "M_OrderMsg";
        public string M_DrawType = "M_DrawType"; 
        #endregion

        #region Axis
        private int m_KbarOffset;

        public double TC_ScalseWidth { get { return this.m_scalseWidth; } }
        public bool TC_isLeftScalse { get { return this.m_isLeftScalse; } }
        public bool TC_isZoomIn { get { return this.isZoomIn; } }
        #endregion

        #region DrawLine
        /// <summary>
        /// Static, so all chart controls share the same draw-line width and color.
        /// </summary>
        private static int drawLineWidth = 3;
        private static System.Windows.Media.SolidColorBrush drawLineColor = System.Windows.Media.Brushes.Yellow;
        //畫線Ori
        private TechInterface drawLineComponent = null;

        TimeScale timeLine;
        private List<Path> lineList = new List<Path>();
        List<LinePath> mylineList = new List<LinePath>();
        List<BaseControl> drawList = new List<BaseControl>();
        private Dictionary<BaseControl, List<int>> mapDrawLine = new Dictionary<BaseControl, List<int>>();
        private List<LinePath> ordlineList = new List<LinePath>();
        #endregion

        #region Axis
        /// <summary>
        /// 最大值
        /// </summary>
        public Dictionary<int, double> mapScaleMaxList = new Dictionary<int, double>();

        /// <summary>
        /// 最小值
        /// </summary>
        public Dictionary<int, double> mapScaleMinList = new Dictionary<int, double>();

        /// <summary>
        /// 座標軸清單
        /// </summary>
        public Dictionary<int, BaseScale> mapScaleList = new Dictionary<int, BaseScale>();
        /// <summary>
        /// Both maps are keyed by int and are emptied by TC_Clear.
        /// </summary>
        Dictionary<int, TechLineContainer> mapTechContainers = new Dictionary<int, TechLineContainer>();
        Dictionary<int, BaseControl> mapMainKBar = new Dictionary<int, BaseControl>();

        private List<int> m_chgLimitList = new List<int>();

        public int m_mouseShift;
        public double m_scalseWidth;
        public bool m_isLeftScalse, m_isTopScalse;
        #endregion

        #region ThreadLock
        private Mutex m_quoteData = new Mutex();
        #endregion

        #region Variable
        /// <summary>
        /// These are ConcurrentQueue instances, so symbol orders can be queued and taken from
        /// different threads without extra locking.
        /// </summary>
        private ConcurrentQueue<SymbolOrder> m_chgSymbolList = new ConcurrentQueue<SymbolOrder>();
        private ConcurrentQueue<SymbolOrder> m_chgSymbolList2 = new ConcurrentQueue<SymbolOrder>();
        #endregion

        private Stopwatch m_stopWatch = new Stopwatch();
        private Stopwatch m_stopQuoteData = new Stopwatch();

        private bool isZoomIn = false;
        private bool isCloseing = false;

        private int m_oldShift = 0;
        private int m_oldViewDays = 0;
        private int m_oldIndex = 0;

        private bool isDrawChangeView = false;

        private bool IsOrderDataIng, IsOrderData2Ing;

        #region Timer
        /// <summary>
        /// TC_Clear stops both this timer and m_timerRecoverData. It assumes both were created
        /// before it is called.
        /// </summary>
        private DispatcherTimer m_timerDrawTechs;
        private int m_nDrawTechsCount = 0;
        private int m_nDrawLastBar = -1;
        private bool m_bDrawTechsRefreshData;
        private bool m_bDrawTechsReDrawLines;
        private bool m_bDockMode = false;
        private bool m_bDockModeVisible = false;
        public int m_nShowVolumeDivUnit = 1;
        private bool IsNeedGreeksUpdate = false;
        private string m_sFrameworkShowMenu;
        private bool IsDefaultShowInfoItem;
        #endregion

        #region RecoverData
        private DispatcherTimer m_timerRecoverData;

        public Queue<QuoteAPIJob> m_qQuoteAPIJob;
        public Queue<QuoteAPIJob> m_qQuoteAPIJobUnsub;
        private Dictionary<string, int> dictNeedAddToday = new Dictionary<string, int>();


        private List<Path> remotepathlist = new List<Path>();
        private Path remotepath;
        private SolidColorBrush orbrush;

        private bool canremove;
        #endregion

        #region Key
        /// <summary>
        /// Exposes the same BlockingCollection as the private field, so producers and consumers
        /// share one queue.
        /// </summary>
        public BlockingCollection<int> TC_KeyRL { get { return this.keyRLCollection; } }
        public BlockingCollection<int> mouseMoveCollection = new BlockingCollection<int>();
        private BlockingCollection<int> keyRLCollection = new BlockingCollection<int>();
        public int ShowIdx = 0;
        public TranslateTransform ttH;

        #endregion

        #region KData
        private KData m_LastQuote1 = new KData() { cellsX = 0, cellsUP = 0, Title = "", Open = 0};
        private KData m_LastQuote2 = new KData() { cellsX = 0, cellsUP = 0, Title = "", Open = 0 };

        public KData realData = new KData();//另開一份物件供即時資料使用
        #endregion

        private bool drawRealTime;
        public Dictionary<int, string> mapLine = new Dictionary<int, string>();

        #region Symbol Items

        /// <summary>
        /// 畫面綁定參數
        /// </summary>
        public string m_GlogbalBindingName = "";

        /// <summary>
        /// 視窗名稱
        /// </summary>
        public string m_Name;

        /// <summary>
        /// 商品代碼
        /// </summary>
        private string m_symbol_temp = "";

        /// <summary>
        /// 商品代碼 - 交換
        /// </summary>
        private string m_symbol2_temp = "";

        /// <summary>
        /// 商品代碼
        /// </summary>
        private string m_symbol = "";

        /// <summary>
        /// 商品代碼 - 交換
        /// </summary>
        private string m_symbol2 = "";

        /// <summary>
        /// 月份
        /// </summary>
        private string m_symbolMonth = "";

        /// <summary>
        /// 時段起
        /// </summary>
        private string m_startTime = "84500";

        /// <summary>
        /// 時段迄
        /// </summary>
        private string m_endTime = "134500";

        /// <summary>
        /// 時段起 - 夜盤
        /// </summary>
        private string m_startTimeExt = "150000";

        /// <summary>
        /// 時段迄 - 夜盤
        /// </summary>
        private string m_endTimeExt = "50500";

        private bool m_bNeedFirstExt;


        /// <summary>
        /// Read by TC_ViewBarIndex as the base index before the offset shift is added.
        /// </summary>
        private int m_index;
        
        private int m_count;

        public int m_type;
        public int m_minute_interval;
        /// <summary>
        /// Set to m_defaultViews in CreatControl and changed later through TC_ViewsCount.
        /// </summary>
        private int m_viewDays;
        /// <summary>
        /// TC_ViewBarIndex and TC_ViewBarCount count only the part of TC_KbarOffset that exceeds
        /// this value.
        /// </summary>
        private int m_shift;

        private int m_minute;

        private long m_volume;
        private long m_volume2;

        public DateTime m_dtLastFirst;

        #endregion

        #region Create
        private void CreatControl(string GlogbalBindingName)
        {
            IsActiveDebug = false;
            TC_ShiftHeader = 30;
            TC_ShiftBottom = 16;
            // The hash code becomes part of every message ID below except OrderBox_FindSymbol.
            // That ID has no suffix, so all instances share it.
            TC_HashCode = this.GetHashCode().ToString();

            M_StartQueryKData = "StartQueryKData" + TC_HashCode;
            M_EndQueryKData = "EndQueryKData" + TC_HashCode;
            M_OrderBox_FindSymbol = "OrderBox_FindSymbol";
            M_ZoomIn = "ZoomIn" + TC_HashCode;
            M_ChangeSlider = "ChangeSlider" + TC_HashCode;
            M_GroupName = "Group1" + TC_HashCode;
            M_ChangeViewRange = "ChangeViewRange" + TC_HashCode;
            M_MoveByBar = "MoveByBar" + TC_HashCode;
            M_TechDataReady = "TechDataReady" + TC_HashCode;
            M_StatusChange = "StatusChange" + TC_HashCode;
            M_OrderMsg = "OrderMsg" + TC_HashCode;
            M_DrawType = "DrawType" + TC_HashCode;

            // The default tech line is taken from the app property, then from the common property,
            // then from a built-in single-row KBar definition.
            if (string.IsNullOrEmpty(TC_defaultTechline))
            {
                TC_defaultTechline = Func.GetAppProperty("DefaultTechLine", "").ToString();
                if (string.IsNullOrEmpty(TC_defaultTechline))
                {
                    TC_defaultTechline = Func.GetAppCommonProperty("DefaultTechLine", "").ToString();
                }
            }

            if (TC_defaultTechline == "")
            {
                TC_defaultTechline = "0:TechLine.Components.KBar:White,Red,Green";
                TC_TechLineRowCount = 1;
            }
            else
            {
                // Each ';' separates one row, so "a;b;c" gives 3 rows.
                TC_TechLineRowCount = TC_defaultTechline.Count(c => c == ';') + 1;
            }

            if (TC_TechLineRowCount <= 0)
            {
                TC_TechLineRowCount = 1;
            }

            // If "View" cannot be parsed, TryParse sets m_defaultViews to 0. The view index and
            // count then stay 0 until TC_ViewsCount is set.
            int.TryParse(Func.GetAppProperty("View", "100").ToString(), out m_defaultViews);
            m_viewDays = m_defaultViews;
            m_start_date_k = Func.GetAppPermanentData("StartDate_K", "20010101").ToString();
            m_day_count_minK = 5;

            // Global permanent data takes priority. The common property, which defaults to "REAL",
            // is used only when that value is empty.
            TC_GreeksType = Func.GetAppGlobalPermanentData("GreeksType", "", false).ToString();
            if (TC_GreeksType == "")
            {
                TC_GreeksType = Func.GetAppCommonProperty("GreeksType", "REAL").ToString();
            }

            Func.GetAppCommonProperty("SaveTechData", "1").ToString();

            if (myPopup == null)
            {
                myPopup = new TechLine.Container.myPopup();
            }

            // Handlers are attached to TC_OwnerWindow if one is set, otherwise to the app main
            // window. TC_Clear makes the same choice when it detaches Closing, so the owner must
            // be set before this call and left unchanged until clearing.
            if (TC_OwnerWindow == null)
            {
                Prop.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
                Prop.MainWindow.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            }
            else
            {
                TC_OwnerWindow.Closing += new CancelEventHandler(MainWindow_Closing);
                TC_OwnerWindow.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            }

            // The columns must exist before the single empty row is added. The DefaultView flags
            // block adding, editing and deleting rows through the view.
            todayData_db.Columns.Add("RowTitle", typeof(string));
            todayData_db.Columns.Add("OPEN", typeof(long));
            todayData_db.Columns.Add("HIGH", typeof(long));
            todayData_db.Columns.Add("LOW", typeof(long));
            todayData_db.Columns.Add("CLOSE", typeof(long));
            todayData_db.Columns.Add("UPDOWN", typeof(long));
            todayData_db.Columns.Add("ASK", typeof(long));
            todayData_db.Columns.Add("BID", typeof(long));
            todayData_db.Columns.Add("VOLUME", typeof(long));
            todayData_db.Columns.Add("QTY", typeof(long));
            todayData_db.Columns.Add("DATE", typeof(string));
            todayData_db.Columns.Add("DATE2", typeof(string));
            todayData_db.Columns.Add("TIME", typeof(string));
            todayData_db.Columns.Add("SYMBOL", typeof(string));
            todayData_db.DefaultView.AllowDelete = false;
            todayData_db.DefaultView.AllowEdit = false;
            todayData_db.DefaultView.AllowNew = false;
            todayData_db.DefaultView.ApplyDefaultSort = false;
            todayData_db.Rows.Add(new object[] { "" });

            // Must be assigned before CreatGlobolData, because the settings table and the offset
            // are keyed by it.
            m_GlogbalBindingName = GlogbalBindingName;
            CreatGlobolData();
            GetTechIndexList();

            // getTechInfo runs on a background thread, so it does not block the UI thread or keep
            // the process alive at exit.
            new Thread(new ThreadStart(getTechInfo)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads KbarOffset on every creation and writes it to the shared offset, even when the
        /// settings table already exists. int.Parse throws on a non-integer value, and nothing here
        /// catches it.
        /// </summary>
        private void CreatGlobolData()
        {
            m_KbarOffset = int.Parse(Func.GetAppCommonProperty("KbarOffset", "0").ToString());
            TC_KbarOffset = m_KbarOffset;

            // The settings table is built only once per binding name. Later controls reuse it.
            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                return;
            }

            DataTable setting = new DataTable("SETTING");
            setting.Columns.Add("RowTitle", typeof(string));
            setting.DefaultView.AllowDelete = false;
            setting.DefaultView.AllowEdit = false;
            setting.DefaultView.AllowNew = false;
            setting.DefaultView.ApplyDefaultSort = false;
            setting.Rows.Add(new object[] { "" });

            try
            {
                // Each enum name is looked up as "type:value". Type 1 stores an int, type 3 stores
                // a bool that is true only for "1", and type 4 stores a Brush. For example, "1:5"
                // gives an int column holding 5. Other types, and values that do not split into
                // exactly two parts, are skipped.
                foreach (GlobalSettingKey key in Enum.GetValues(typeof(GlobalSettingKey)))
                {
                    string name = key.ToString();
                    // A column that already exists, such as one for a repeated enum name, is not
                    // added a second time.
                    if (setting.Columns.Contains(name))
                        continue;

                    string[] values = Func.GetAppCommonProperty(name, "").ToString().Split(':');
                    if (values.Length != 2)
                        continue;

                    switch (int.Parse(values[0]))
                    {
                        case 1:
                            int intValue = int.Parse(values[1]);
                            setting.Columns.Add(name, typeof(int));
                            setting.Rows[0][name] = intValue;
                            break;
                        case 3:
                            bool boolValue = values[1] == "1";
                            setting.Columns.Add(name, typeof(bool));
                            setting.Rows[0][name] = boolValue;
                            break;
                        case 4:
                            Brush brushValue = new BrushConverter().ConvertFromString(values[1]) as Brush;
                            setting.Columns.Add(name, typeof(Brush));
                            setting.Rows[0][name] = brushValue;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse error ends the loop. Columns added so far are kept, and the table is
                // still registered below without the remaining keys.
                SystemLogger(LogStatus.SystemCriticalError, this, ex.StackTrace);
            }

            // Order_Canvas and MouseType are added after the enum keys, whether or not the loop
            // failed. MouseType backs TC_DrawLineType.
            setting.Columns.Add("Order_Canvas", typeof(bool));
            setting.Rows[0]["Order_Canvas"] = true;
            setting.Columns.Add("MouseType", typeof(int));
            setting.Rows[0]["MouseType"] = 0;

            GlobalSetting_db.Add(m_GlogbalBindingName, setting);
        }

        /// <summary>
        /// Does nothing if the shared list already has entries, so the file is read once across
        /// instances. Only lines with at least four ':' fields are kept.
        /// </summary>
        private void GetTechIndexList()
        {
            if (m_indexList.Count > 0)
                return;

            string path = Prop.AppConfituresPath + "TechLineList.txt";
            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] items = line.Split(':');
                        if (items.Length >= 4)
                        {
                            m_indexList.Add(line);
                            // For example, "a:b:c:d:e" gives the key "a:d". A later line with the
                            // same key replaces the map entry, but both lines stay in the list.
                            string key = items[0] + ":" + items[3];
                            m_mapTechIndex[key] = items;
                        }
                    }
                    reader.Close();
                }
            }
        }
        #endregion

        #region Window Event
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // The check needs Ctrl and Alt together. Other modifiers such as Shift are ignored.
            if (e.Key == Key.D && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                IsActiveDebug = !IsActiveDebug;
                SystemLogger(LogStatus.Detail, this, m_Name + ":QuoteAPI Active Debug Log:" + IsActiveDebug.ToString());

                if (QuoteAPI != null && !isCloseing)
                {
                    // The QuoteAPI call runs on its own thread at AboveNormal priority, so the key
                    // handler returns at once. Any failure is only logged.
                    new Thread(() =>
                    {
                        try
                        {
                            object param = "";
                            QuoteAPI.DoSomething(31, 0, "", ref param);
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.SystemCriticalError, this, ex.StackTrace);
                        }
                    }) { Priority = ThreadPriority.AboveNormal }.Start();
                    return;
                }

                SystemLogger(LogStatus.Detail, this, m_Name + ":QuoteAPI is null");
            }
        }

        /// <summary>
        /// Releases this control's resources. Any exception ends the remaining steps and is only
        /// logged.
        /// </summary>
        public void TC_Clear()
        {
            try
            {
                SystemLogger(LogStatus.Detail, this, "TC_Clear");

                m_timerDrawTechs.Stop();
                m_timerRecoverData.Stop();

                // If this instance holds the recovery slot, the slot passes to the first waiting
                // hash code, or to 0 when none are waiting. This instance is also removed from the
                // waiting list.
                lock (m_listRecoveringHashCode)
                {
                    if (m_nRecoveringHashCode == this.GetHashCode())
                    {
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

                    if (m_listRecoveringHashCode.Contains(this.GetHashCode()))
                    {
                        m_listRecoveringHashCode.Remove(this.GetHashCode());
                    }
                }

                if (QuoteAPI != null)
                {
                    // The quote API is released on a separate thread so that clearing does not
                    // wait for it.
                    new Thread(new ThreadStart(ReleaseQuoteAPI)).Start();
                }

                if (TC_OwnerWindow == null)
                {
                    Prop.MainWindow.Closing -= new CancelEventHandler(MainWindow_Closing);
                }
                else
                {
                    TC_OwnerWindow.Closing -= new CancelEventHandler(MainWindow_Closing);
                    TC_OwnerWindow = null;
                }

                foreach (BaseControl tech in techList)
                {
                    tech.TC_Close();
                }
                techList.Clear();
                techList = null;

                mapTechContainers.Clear();
                mapMainKBar.Clear();

                if (timeLine != null)
                {
                    timeLine.TC_ClearView();
                    timeLine.TC_Close();
                    timeLine = null;
                }

                // RTList entries are closed but, unlike techList, the list itself is not cleared.
                foreach (RealTimeInterface rt in RTList)
                {
                    rt.TC_Close();
                }

                KDataList.Clear();
                XDataList.Clear();
                XDataList2.Clear();
                OriDataList.Clear();
                OriDataList2.Clear();
                mapScaleList.Clear();
                todayDataList.Clear();
                todayDataList2.Clear();
                quoteSubTopicList.Clear();
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.SystemCriticalError, this, ex.StackTrace);
            }
        }

        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Does nothing if another handler has already cancelled the close. A null e is
            // accepted so the method can be called directly.
            if (e != null && e.Cancel)
                return;

            isCloseing = true;
            SystemLogger(LogStatus.Detail, this, "MainWindow_Closing:" + m_symbol);

            if (!string.IsNullOrEmpty(m_symbol))
            {
                // Settings are saved only when a symbol is loaded and the container is not type 2
                // in non-normal mode. Row count, view count, type, minute interval, symbol, custom
                // settings and drawn lines are all saved.
                if (TC_ContainerType != 2 || TC_isNormalType)
                {
                    Func.SetAppProperty("TechLineRowCount", TC_TechLineRowCount.ToString(), false, null);
                    Func.SetAppProperty("View", TC_ViewsCount.ToString(), false, null);
                    Func.SetAppProperty("DefalutType", m_type.ToString(), false, null);
                    Func.SetAppProperty("DefalutMinuteK", m_minute_interval.ToString(), false, null);
                    if (m_symbol != "")
                    {
                        Func.SetAppProperty("DefaultSymbol", m_symbol, false, null);
                    }
                    SaveCustSetting();
                    TC_SaveDrawLine();
                }
            }

            SystemLogger(LogStatus.Detail, this, "MainWindow_Closing_End");
        }
        #endregion


    }
}
