/*
 * Shows the most recent trades for one symbol in a data grid whose row count follows the control's
 * height, oldest at the top and newest at the bottom. The constructor binds the grid to a row
 * collection, connects a quote API and registers for the "TimeTable_ChangeSymbol" framework
 * message. That message stores the display name and reference and limit prices, then subscribes
 * the symbol to execution data while the control is visible. Each execution callback carries the
 * feed's whole trade list. The handler shifts rows up by the number of new trades and writes those
 * trades into the bottom rows, keeping in m_itemCount how many it has already shown. Prices are
 * ranked against the limit and reference prices into codes that the brush converter turns into
 * colours.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using QuasaVan;
using I4Framework;

namespace TimeTable
{
    using TCQuoteWrapperAPILib;
    using System.Collections.ObjectModel;

    /// <summary>
    /// UserControl1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Last trade list received from the feed; resizing reads older trades from it to fill rows
        /// added at the top.
        /// </summary>
        TimeAndSales m_TimeAndSales;
        ObservableCollection<TimeTableData> timeTableData;
        public string m_symbol = "";
        string m_security = "";
        /// <summary>
        /// Number of grid rows that fit the current height, set on each resize.
        /// </summary>
        int m_count = 0;
        int m_tradeVolume = 0;
        /// <summary>
        /// Count of feed trades already written to the grid; new trades are those from this index
        /// up to the feed's ItemCount.
        /// </summary>
        int m_itemCount = 0;

        /// <summary>
        /// Reference, upper-limit and lower-limit prices from the latest symbol message; GetFGCode
        /// and GetBGCode rank trade prices against them.
        /// </summary>
        long m_refprice = 0;
        long m_upperprice = 0;
        long m_lowerprice = 0;

        public UserControl1()
        {
            InitializeComponent();
            timeTableData = new ObservableCollection<TimeTableData>();
            // Rows are only added or removed on resize; the feed handler rewrites their cells in
            // place.
            myDataGrid.ItemsSource = timeTableData;
            SizeChanged += UserControl1_SizeChanged;
            Loaded += TimeTable_Loaded;
            IsVisibleChanged += TimeTable_IsVisibleChanged;
            Func.RegisterMessage(this, "TimeTable_ChangeSymbol");

            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            // Connects with the host address and system name kept in the application's permanent
            // data, defaulting to "." and an empty name.
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
        }

        /// <summary>
        /// Subscribes the symbol's time and sales, after dropping the previous symbol's. The trade
        /// count starts again at 0, so the new symbol's trades fill the rows from the first.
        /// </summary>
        public void SubData(string symbol)
        {
            try
            {
                if (m_symbol != "" && m_symbol != symbol)
                    UnsubData();
                m_symbol = symbol;
                // Resetting the count makes the next feed callback treat the whole list as new and
                // refill the rows.
                m_itemCount = 0;
                // Without a stored feed object, a resize adds blank rows until the new symbol's
                // data arrives.
                m_TimeAndSales = null;
                // An empty symbol leaves nothing subscribed.
                if (symbol == "")
                    return;
                DataParameters param = new DataParameters();
                param.Symbol = symbol;
                QuoteAPI.SubQuote((int)TCQuoteAPI_DATATYPE.DATATYPE_EXECUTION, param);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        public void UnsubData()
        {
            try
            {
                // Nothing is subscribed while no symbol is set.
                if (m_symbol == "")
                    return;
                DataParameters param = new DataParameters();
                param.Symbol = m_symbol;
                QuoteAPI.UnsubQuote((int)TCQuoteAPI_DATATYPE.DATATYPE_EXECUTION, param);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        #region < 화면 컨트롤 이벤트 >

        // 뷰 리사이즈
        /*****************************************************/
        // DataGrid 사이즈 ChangedSize 이벤트가 발생하면 
        // DataGrid를 m_count-oldCount 만큼 행을 늘려준다
        // DataGrid를 oldCount-m_count  만큼 행을 축소
        /*****************************************************/
        private void UserControl1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                //DataGrid 크기 / 25 = 행 수
                m_count = (int)((myDataGrid.ActualHeight - 28) / 25);
                // oldCount is the row count before growing. It stays fixed because Insert changes Count
                // inside the loop.
                int oldCount = timeTableData.Count;
                if (timeTableData.Count < m_count)
                {
                    // One item object serves as the buffer for every GetItem call; its values are
                    // turned into strings before the next call overwrites it.
                    TimeAndSalesItem t = new TimeAndSalesItem();
                    for (var i = 0; i < m_count - oldCount; i++)
                    {
                        TimeTableData t1 = new TimeTableData("", "", "", "");
                        if (m_TimeAndSales != null)
                        {
                            // The rows already hold the oldCount newest trades, so each added row takes
                            // the next older one. For example, ItemCount 50, oldCount 10 and i 0 give
                            // item 39.
                            var idx = m_TimeAndSales.ItemCount - oldCount - i - 1;
                            // If the feed holds fewer trades than needed, a blank row is added
                            // at the bottom for this step: with fewer trades than rows, trade i
                            // sits in row i, so the next trades land there. Before any feed data
                            // arrives, blank rows are inserted instead.
                            if (idx < 0 || idx > m_TimeAndSales.ItemCount - 1)
                            {
                                timeTableData.Add(t1);
                                continue;
                            }
                            m_TimeAndSales.GetItem(m_TimeAndSales.ItemCount - oldCount - i - 1, t);  //최신값 부터 하나씩 늘려줌

                            string temp;
                            // The date's digits are split as 4, 2 and 2 characters joined by
                            // slashes, and FilledTime is split into pairs, so 93015 becomes
                            // "09:30:15".
                            temp = t.Date.ToString();
                            if (temp.Length >= 8)
                                temp = string.Format("{0}/{1}/{2}", temp.Substring(0, 4), temp.Substring(4, 2), temp.Substring(6, 2));

                            string sTime = string.Format("{0:00}:{1:00}:{2:00}",
                                (t.FilledTime / 10000) % 100, (t.FilledTime / 100) % 100, (t.FilledTime) % 100);

                            DateTime tempDate;
                            // The parsed moment is read as UTC and shown in local time; when
                            // parsing fails, the raw time string is kept. Only the time reaches
                            // the row.
                            if (DateTime.TryParse(temp + " " + sTime, out tempDate))
                            {
                                DateTime sendUTC = DateTime.SpecifyKind(tempDate, DateTimeKind.Utc);
                                DateTime localDT = sendUTC.ToLocalTime();
                                temp = localDT.ToShortDateString();
                                sTime = localDT.TimeOfDay.ToString();
                            }

                            t1.C0 = m_security;
                            t1.C1 = t.TradeQuantity.ToString();
                            t1.C2 = Util.ConvertToDisplay2(m_symbol, t.TradingPrice, true, 0);
                            t1.C3 = sTime;
                            t1.PriceFG = GetFGCode(t.TradingPrice);
                            t1.PriceBG = GetBGCode(t.TradingPrice);
                        }
                        // Each older trade goes above the previous one, so the oldest of the added
                        // trades ends up at the top.
                        timeTableData.Insert(0, t1);
                    }
                }
                else if (timeTableData.Count > m_count)
                {
                    // Rows are removed from the top, which drops the oldest trades and keeps the
                    // newest at the bottom.
                    for (var i = 0; i < oldCount - m_count; i++)
                    {
                        timeTableData.RemoveAt(0);
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        private void TimeTable_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region << 표시 상태 이벤트 >>
        bool isVisible;
        bool isLoaded;

        private void TimeTable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {

                // Hiding unsubscribes and blanks the rows but keeps m_symbol, so showing the
                // control again subscribes the same symbol, and SubData's reset of m_itemCount
                // makes the next callback refill the rows.
                isVisible = (bool)e.NewValue;
                if (isVisible)
                {
                    SubData(m_symbol);
                }
                else
                {
                    UnsubData();
                    ClearData();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region < TimeTable 이벤트 >
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                switch (MsgType)
                {
                    case (int)TCQuoteAPI_COMMAND_MSG.CMD_MSG_TR_RESPONSE:
                        switch (MsgCode)
                        {
                            case (int)TCQuoteAPI_ERROR.ERR_NO_ERROR:
                                break;
                            case (int)TCQuoteAPI_ERROR.ERR_FAIL:
                                break;
                        }
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private TCQuoteAPIEx QuoteAPI;
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                switch (DataType)
                {
                    case (int)TCQuoteAPI_DATATYPE.DATATYPE_EXECUTION:   // 체결내역
                        TimeAndSales t = (TimeAndSales)QuoteData;
                        // Stored so a later resize can read older trades for new rows.
                        m_TimeAndSales = t;
                        TimeAndSalesItem t1 = new TimeAndSalesItem();
                        int itemCount = t.ItemCount;

                        //행을 하나씩 옮김
                        /*****************************************************/
                        // 체결내역 item count 증가
                        // 1 행은 쓰레기값 0 을 간직하고 있는형태
                        /*****************************************************/
                        if (itemCount - m_itemCount > m_count)
                        {
                            m_itemCount = itemCount - m_count;
                        }

                        /*****************************************************/
                        // m_itemCount >= DataGrid 행 개수(m_count)
                        // DataGrid 가 돌아가면서 뒤의 쓰레기 값을 
                        // DataGrid의 0행으로 옮기는 순환 구조
                        //이 부분에서 처음 초반에 쓰레기 값이 들어가는 현상
                        /*****************************************************/
                        if (m_itemCount >= m_count)
                        {
                            for (var i = 0; i < m_count; i++)
                            {
                                var h = i - (itemCount - m_itemCount);
                                if (h >= 0)
                                {
                                    timeTableData[h].C0 = timeTableData[i].C0;
                                    timeTableData[h].C1 = timeTableData[i].C1;
                                    timeTableData[h].C2 = timeTableData[i].C2;
                                    timeTableData[h].C3 = timeTableData[i].C3;
                                    timeTableData[h].PriceFG = timeTableData[i].PriceFG;
                                    timeTableData[h].PriceBG = timeTableData[i].PriceBG;
                                }
                            }
                        }

                        /*****************************************************/
                        // 체결내역 받아오고 DataGrid 덮어씌우는 과정
                        /*****************************************************/
                        for (var i = m_itemCount; i < itemCount; i++)
                        {
                            try
                            {
                                t.GetItem(i, t1);

                                string temp;
                                temp = t1.Date.ToString();
                                if (temp.Length >= 8)
                                    temp = string.Format("{0}/{1}/{2}", temp.Substring(0, 4), temp.Substring(4, 2), temp.Substring(6, 2));

                                string sTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    (t1.FilledTime / 10000) % 100, (t1.FilledTime / 100) % 100, (t1.FilledTime) % 100);

                                DateTime tempDate;
                                if (DateTime.TryParse(temp + " " + sTime, out tempDate))
                                {
                                    DateTime sendUTC = DateTime.SpecifyKind(tempDate, DateTimeKind.Utc);
                                    DateTime localDT = sendUTC.ToLocalTime();
                                    temp = localDT.ToShortDateString();
                                    sTime = localDT.TimeOfDay.ToString();
                                }

                                //처음에 4번째 행에 리스트 값을 넣어서 초기화 하고
                                //DataGrid 1행 부터 데이터를 받아옴 -> 이 때 처음 쓰레기 값(r=4)을 리스트에 넣고 그 다음 DataCount 부터 값을 넣기 시작(r=5)
                                TimeTableData r = timeTableData[(m_count > itemCount ? itemCount : m_count) - (itemCount - m_itemCount - (i - m_itemCount))];
                                r.C0 = m_security;
                                r.C1 = t1.TradeQuantity.ToString();
                                r.C2 = Util.ConvertToDisplay2(m_symbol, t1.TradingPrice, true, 0);
                                r.C3 = sTime;
                                r.PriceFG = GetFGCode(t1.TradingPrice);
                                r.PriceBG = GetBGCode(t1.TradingPrice);
                            }
                            catch(Exception err)
                            {
                                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
                            }
                        }
                        // Marks every trade up to the feed's current count as shown, so the next
                        // callback handles only later trades.
                        m_itemCount = itemCount;
                        break;

                    case (int)TCQuoteAPI_DATATYPE.DATATYPE_QUOTE:           // 시세
                        break;

                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Blanks the cells but keeps the rows, so the row count stays m_count and the feed
        /// handler's row indexes stay within range.
        /// </summary>
        public void ClearData()
        {
            try
            {
                foreach (TimeTableData tr in timeTableData)
                {
                    tr.C0 = "";
                    tr.C1 = "";
                    tr.C2 = "";
                    tr.C3 = "";
                    tr.PriceBG = 0;
                    tr.PriceFG = 0;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        #endregion
        #region IFrameworkMessageEx Members Overrides
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object GroupID)
        {
            try
            {
                var sGroupID = GroupID as string;

                // Messages for other groups are ignored.
                if (sGroupID == "TimeTable_ChangeSymbol")
                {
                    // A payload that is not a DataObject makes objData null, and the next line
                    // throws; the exception is logged.
                    var objData = MsgData as QuasaVan.DataObject;
                    var symbol = objData.Symbol;
                    m_security = Util.GetProductShowName(symbol); //Util.GetProductShowName으로 심볼 전달
                    m_refprice = objData.ReferencePrice;
                    m_upperprice = objData.UpperLimitPrice;
                    m_lowerprice = objData.LowerLimitPrice;
                    // The old symbol's trades are blanked before the new symbol's data arrives.
                    ClearData();
                    if (isVisible)
                    {
                        SubData(symbol);
                    }
                    else
                    {
                        // While hidden, only the symbol is stored; the visibility handler
                        // subscribes it once the control is shown.
                        m_symbol = symbol;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Codes: 0 for no price (0 or long.MinValue) or a price equal to the reference, 1 at or
        /// above the upper limit, 2 above the reference, 3 at or below the lower limit, 4 below the
        /// reference. A zero limit is skipped. With reference 100, upper 130 and lower 70: 130
        /// gives 1, 101 gives 2, 70 gives 3, 99 gives 4 and 100 gives 0.
        /// </summary>
        private int GetFGCode(long p)
        {
            if (p == long.MinValue || p == 0)
                return 0;
            else if (m_upperprice != 0 && p >= m_upperprice)
                return 1;
            else if (p > m_refprice)
                return 2;
            else if (m_lowerprice != 0 && p <= m_lowerprice)
                return 3;
            else if (p < m_refprice)
                return 4;
            else
                return 0;
        }

        /// <summary>
        /// Uses the same ranking as GetFGCode. With no converter parameter, only code 1 gets the
        /// gradient background.
        /// </summary>
        private int GetBGCode(long p)
        {
            if (p == long.MinValue || p == 0)
                return 0;
            else if (m_upperprice != 0 && p >= m_upperprice)
                return 1;
            else if (p > m_refprice)
                return 2;
            else if (m_lowerprice != 0 && p <= m_lowerprice)
                return 3;
            else if (p < m_refprice)
                return 4;
            else
                return 0;
        }
    }

    /// <summary>
    /// Row model for the grid. Each setter raises PropertyChanged only when the value really
    /// changes, so cells rewritten in place by the feed handler refresh without the row objects
    /// being replaced.
    /// </summary>
    public class TimeTableData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName) //변경됨을 메인윈도우에 알림
        {
            // The event is null until something subscribes to it, such as a grid binding.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        string _C0;
        string _C1;
        string _C2;
        string _C3;
        int _PriceFG;
        int _PriceBG;

        public TimeTableData(string c0, string c1, string c2, string c3)
        {
            // PriceFG and PriceBG start at 0, which the converter shows as transparent.
            _C0 = c0;
            _C1 = c1;
            _C2 = c2;
            _C3 = c3;
        }
        /// <summary>
        /// 행 제목 필드
        /// </summary>
        public string RowTitle
        {
            // Always empty; assigned values are discarded.
            get { return ""; }
            set { }
        }
        /// <summary>
        /// 1열 필드
        /// </summary>
        public string C0
        {
            get { return _C0; }
            set
            {
                if (_C0 == value)
                    return;
                _C0 = value;
                Notify("C0");
            }
        }

        /// <summary>
        /// 2열 필드
        /// </summary>
        public string C1
        {
            get { return _C1; }
            set
            {
                if (_C1 == value)
                    return;
                _C1 = value;
                Notify("C1");
            }
        }
        /// <summary>
        /// 3열 필드
        /// </summary>
        public string C2 
        {

            get { return _C2; }
            set
            {
                if (_C2 == value)
                    return;
                _C2 = value;
                Notify("C2");
            }

        }
        /// <summary>
        /// 4열 필드
        /// </summary>
        public string C3
        {
            get { return _C3; }
            set
            {
                if (_C3 == value)
                    return;
                _C3 = value;
                Notify("C3");

            }
        }

        public int PriceFG
        {
            get { return _PriceFG; }
            set
            {
                if (_PriceFG == value)
                    return;
                _PriceFG = value;
                Notify("PriceFG");
            }
        }

        public int PriceBG
        {
            get { return _PriceBG; }
            set
            {
                if (_PriceBG == value)
                    return;
                _PriceBG = value;
                Notify("PriceBG");
            }
        }
    }
}
