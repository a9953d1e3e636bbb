/*
 * Holds one trade report as a row that a data-bound view can display and update. The constructor
 * stores the raw report fields and works out the display values from them: ShowID from OrderID or
 * ReportID, a localized label for the C7 code, BtnEnable from the C13 code, and the ColorSide and
 * ColorExecType codes. Each property setter returns early when the value is unchanged; otherwise
 * it stores the value and calls Notify, which raises PropertyChanged with a property name. Three
 * setters keep derived values in step: ReportID and OrderID recompute ShowID, and ExecType
 * recomputes ColorExecType.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using I4Framework;

/// <summary>
/// 回報資料類別
/// </summary>
public class ReportData : INotifyPropertyChanged
{
    /// <summary>
    /// Backing delegate for PropertyChanged; the add and remove accessors swap it atomically, and
    /// Notify reads it.
    /// </summary>
    private PropertyChangedEventHandler propertyChanged; //實作PropertyChangedEventHandler事件

    #region PropertyChanged Event
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Lock-free subscribe: build the combined delegate from a snapshot and swap it in only
            // if propertyChanged still equals that snapshot, otherwise retry with the newer value.
            PropertyChangedEventHandler prevHandler = propertyChanged;
            PropertyChangedEventHandler newHandler;
            do
            {
                newHandler = prevHandler;
                PropertyChangedEventHandler newToAdd = (PropertyChangedEventHandler)Delegate.Combine(newHandler, value);
                // CompareExchange returns the value the field held before the call; when that
                // equals the snapshot, the swap took effect and the loop ends.
                prevHandler = Interlocked.CompareExchange(ref propertyChanged, newToAdd, newHandler);
            }
            while (prevHandler != newHandler);
        }
        remove
        {
            // Same compare-and-swap retry as add. Delegate.Remove returns null once the last
            // handler is gone, so Notify then raises nothing; removing a handler that is not
            // subscribed leaves the list unchanged.
            PropertyChangedEventHandler prevHandler = propertyChanged;
            PropertyChangedEventHandler newHandler;
            do
            {
                newHandler = prevHandler;
                PropertyChangedEventHandler newToRemove = (PropertyChangedEventHandler)Delegate.Remove(newHandler, value);
                prevHandler = Interlocked.CompareExchange(ref propertyChanged, newToRemove, newHandler);
            }
            while (prevHandler != newHandler);
        }
    }
    /// <summary>
    /// 實作PropertyChangedEventHandler 事件訂閱通知
    /// </summary>
    /// <param name="propName">屬性名稱</param>
    protected void Notify(string propName)
    {
        if (propertyChanged != null)
        {
            // The name passed in must match a public property name exactly, or bound views will
            // not refresh that value.
            propertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
    #endregion	//PropertyChanged Event

    private string _Date = "";
    private string _Time = "";
    private string _Account = "";
    private string _AccountName = "";
    private string _ReportID = "";
    private string _Product = "";
    private string _BuySell = "";
    private string _C7 = "";
    private string _Status = "";
    private int _OrderQty = 0;
    private int _CumQty = 0;
    private string _OrderPrice = "";
    private string _AvgPrice = "";
    private string _C13 = "";
    /// <summary>
    /// Left null unless the constructor sees C7 code "3", which sets it to "Y".
    /// </summary>
    private string _C14;
    private string _StopPrice = "";
    private string _Note = "";
    private string _C17 = "";
    private string _OrderType = "";
    private string _TimeInForce = "";
    private bool _BtnEnable = false;

    private string _OrderID = "";
    private string _ShowID = "";

    /// <summary>
    /// Both defaults are always overwritten by the constructor arguments.
    /// </summary>
    private string _COND = "0";
    private string _ItsOdSeq = "0";

    private int _ExecType = 0;
    private int _LeavesQty = 0;

    private string _StrikePrice = "";
    private string _CallPut = "";
    private string _Symbol = "";

    /// <summary>
    /// Numeric colour codes that the constructor and setters assign; ColorSide takes 3 or 4 and
    /// ColorExecType takes 0 to 3.
    /// </summary>
    private int _ColorSide = 0;
    private int _ColorExecType = 0;

    /// <summary>
    /// The parameter c8 is stored as Status, and stopprice comes before orderprice in the argument
    /// order. Only accountname is optional and defaults to empty.
    /// </summary>
    public ReportData(string date, string time, string account, string reportID, string product, string buysell, string c7, string c8
        , int orderqty, int cumqty, string stopprice, string orderprice, string avgprice, string c13, string note, string c17, string ordertype, string timeinforce
        , string orderID, string cond, string itsodseq, int exectype, int leavesqty, string strikeprice, string callput, string symbol, string accountname = "")
    {
        #region 原始傳入值
        _Date = date;
        _Time = time;
        _Account = account;
        _ReportID = reportID;
        _Product = product;
        _BuySell = buysell;
        _C7 = c7;
        _Status = c8;
        _OrderQty = orderqty;
        _CumQty = cumqty;
        _OrderPrice = orderprice;
        _AvgPrice = avgprice;
        _C13 = c13;
        _StopPrice = stopprice;
        _Note = note;
        _C17 = c17;
        _OrderType = ordertype;
        _TimeInForce = timeinforce;

        _OrderID = orderID;

        _StrikePrice = strikeprice;
        _CallPut = callput;
        _Symbol = symbol;
        _AccountName = accountname;
        #endregion

        #region 手動取得傳入參數值
        _COND = cond;
        _ItsOdSeq = itsodseq;

        _ExecType = exectype;
        _LeavesQty = leavesqty;
        #endregion

        #region 手動判斷ShowID
        // Shows the order ID when there is one and falls back to the report ID. For example,
        // orderID "" with reportID "R1" gives "R1", while orderID "A9" gives "A9".
        if (_OrderID == "")
        {
            _ShowID = _ReportID;
        }
        else
        {
            _ShowID = _OrderID;
        }
        #endregion

        #region 手動判斷回報類別
        // Replaces the raw C7 code with a localized label, using the given fallback text for each
        // of codes "0" to "4". Any other code stays as it is. After this, _C7 holds the label and
        // no longer the code.
        if (_C7 == "0")
            _C7 = Func.GetResource("KeyTrader.TradeReport.k44", "开仓").ToString();
        else if (_C7 == "1")
            _C7 = Func.GetResource("KeyTrader.TradeReport.k45", "平仓").ToString();
        else if (_C7 == "2")
            _C7 = Func.GetResource("KeyTrader.TradeReport.k46", "平今").ToString();
        else if (_C7 == "3")
        {
            _C7 = Func.GetResource("KeyTrader.TradeReport.k47", "当冲").ToString();
            _C14 = "Y";
        }
        else if (_C7 == "4")
            _C7 = Func.GetResource("KeyTrader.TradeReport.k48", "自动").ToString();

        // C13 must be an integer string: int.Parse throws on empty, null or non-numeric text, and
        // the constructor fails with it. For example, "5" is in the list and disables the button,
        // while "4" enables it.
        int[] notCancellable = new int[] { 3, 5, 7, 8, 10, 12 };
        if (notCancellable.Contains(int.Parse(_C13)))
            _BtnEnable = false;
        else
            _BtnEnable = true;

        // Code "1" gives colour 3; "2" and every other code give 4.
        if (_BuySell == "1")
            _ColorSide = 3;
        else
            _ColorSide = 4;

        // Maps 2, 7, 10 and 12 to 0, maps 0 to 1, maps 3 to 2, and maps anything else to 3. The
        // ExecType setter repeats this same mapping, so the two must be kept identical.
        if(_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
            _ColorExecType = 0;
        else if(_ExecType == 0)
            _ColorExecType = 1;
        else if(_ExecType == 3)
            _ColorExecType = 2;
        else
            _ColorExecType = 3;
        #endregion
    }

    #region Set Propertys
    /// <summary>
    /// Always reads as empty, and its setter discards the value.
    /// </summary>
    public string RowTitle
    {
        get
        {
            return "";
        }
        set { }
    }
    public string Date
    {
        get { return _Date; }
        set
        {
            if (_Date == value)
                return;
            _Date = value;
            Notify("Date");
        }
    }
    public string Time
    {
        get { return _Time; }
        set
        {
            if (_Time == value)
                return;
            _Time = value;
            Notify("Time");
        }
    }
    public string Account
    {
        get { return _Account; }
        set
        {
            if (_Account == value)
                return;
            _Account = value;
            Notify("Account");
        }
    }
    public string AccountName
    {
        get { return _AccountName; }
        set
        {
            if (_AccountName == value)
                return;
            _AccountName = value;
            Notify("AccountName");
        }
    }
    /// <summary>
    /// Built on every read. For example, Account "A1" with AccountName "Bob" gives "A1 (Bob)", and
    /// an empty name gives "A1". No setter raises a ShowAccount notification.
    /// </summary>
    public string ShowAccount
    {
        get
        {
            return _Account + (_AccountName != "" ? " (" + _AccountName + ")" : "");
        }
        set { }
    }
    public string Product
    {
        get { return _Product; }
        set
        {
            if (_Product == value)
                return;
            _Product = value;
            Notify("Product");
        }
    }
    /// <summary>
    /// The getter returns a localized label for code "1" or "2", padded with an ideographic space
    /// on the right for "1" and on the left for "2"; other codes read as empty. The setter compares
    /// and stores the raw code, not the label.
    /// </summary>
    public string BuySell
    {
        get
        {
            if (_BuySell == "1")
            {
                return Func.GetResource("KeyTrader.TradeReport.k30", null).ToString() + "　"; 
            }
            else if (_BuySell == "2")
            {
                return "　" + Func.GetResource("KeyTrader.TradeReport.k31", null).ToString();
            }
            else
                return "";
        }
        // Changing the code here does not recompute ColorSide, which is set only in the
        // constructor.
        set
        {
            if (_BuySell == value)
                return;
            _BuySell = value;
            Notify("BuySell");
        }
    }
    public string C7
    {
        get { return _C7; }
        set
        {
            if (_C7 == value)
                return;
            _C7 = value;
            Notify("C7");
        }
    }
    /// <summary>
    /// Holds the constructor's c8 argument.
    /// </summary>
    public string Status
    {
        get { return _Status; }
        set
        {
            if (_Status == value)
                return;
            _Status = value;
            Notify("Status");
        }
    }
    public int OrderQty
    {
        get { return _OrderQty; }
        set
        {
            if (_OrderQty == value)
                return;
            _OrderQty = value;
            Notify("OrderQty");
        }
    }
    public int CumQty
    {
        get { return _CumQty; }
        set
        {
            if (_CumQty == value)
                return;
            _CumQty = value;
            Notify("CumQty");
        }
    }
    public string OrderPrice
    {
        get { return _OrderPrice; }
        set
        {
            if (_OrderPrice == value)
                return;
            _OrderPrice = value;
            Notify("OrderPrice");
        }
    }
    public string AvgPrice
    {
        get { return _AvgPrice; }
        set
        {
            if (_AvgPrice == value)
                return;
            _AvgPrice = value;
            Notify("AvgPrice");
        }
    }
    /// <summary>
    /// Changing C13 here does not recompute BtnEnable; that derivation happens only in the
    /// constructor.
    /// </summary>
    public string C13
    {
        get { return _C13; }
        set
        {
            if (_C13 == value)
                return;
            _C13 = value;
            Notify("C13");
        }
    }
    public string C14
    {
        get { return _C14; }
        set
        {
            if (_C14 == value)
                return;
            _C14 = value;
            Notify("C14");
        }
    }
    public string StopPrice
    {
        get { return _StopPrice; }
        set
        {
            if (_StopPrice == value)
                return;
            _StopPrice = value;
            Notify("StopPrice");
        }
    }
    public string Note
    {
        get { return _Note; }
        set
        {
            if (_Note == value)
                return;
            _Note = value;
            Notify("Note");
        }
    }
    public string C17
    {
        get { return _C17; }
        set
        {
            if (_C17 == value)
                return;
            _C17 = value;
            Notify("C17");
        }
    }
    public string OrderType
    {
        get { return _OrderType; }
        set
        {
            if (_OrderType == value)
                return;
            _OrderType = value;
            Notify("OrderType");
        }
    }
    public string TimeInForce
    {
        get { return _TimeInForce; }
        set
        {
            if (_TimeInForce == value)
                return;
            _TimeInForce = value;
            Notify("TimeInForce");
        }
    }
    /// <summary>
    /// Its starting value comes from the C13 check in the constructor.
    /// </summary>
    public bool BtnEnable
    {
        get { return _BtnEnable; }
        set
        {
            if (_BtnEnable == value)
                return;
            _BtnEnable = value;
            Notify("BtnEnable");
        }
    }
    /// <summary>
    /// Recomputes ShowID with the same rule as the constructor, and raises only a ShowID
    /// notification, not a ReportID one.
    /// </summary>
    public string ReportID
    {
        get { return _ReportID; }
        set
        {
            if (_ReportID == value)
                return;
            _ReportID = value;
            _ShowID = _OrderID == "" ? _ReportID : _OrderID;
            Notify("ShowID");
        }
    }
    /// <summary>
    /// Same as ReportID: it recomputes ShowID and notifies only ShowID.
    /// </summary>
    public string OrderID
    {
        get { return _OrderID; }
        set
        {
            if (_OrderID == value)
                return;
            _OrderID = value;
            _ShowID = _OrderID == "" ? _ReportID : _OrderID;
            Notify("ShowID");
        }
    }
    /// <summary>
    /// The setter ignores the assigned value. It recomputes ShowID from OrderID and ReportID and
    /// notifies every time, even when nothing changed.
    /// </summary>
    public string ShowID
    {
        get { return _ShowID; }
        set
        {
            _ShowID = _OrderID == "" ? _ReportID : _OrderID;
            Notify("ShowID");
        }
    }
    public string StrikePrice
    {
        get { return _StrikePrice; }
        set
        {
            if (_StrikePrice == value)
                return;
            _StrikePrice = value;
            Notify("StrikePrice");
        }
    }
    public string CallPut
    {
        get { return _CallPut; }
        set
        {
            if (_CallPut == value)
                return;
            _CallPut = value;
            Notify("CallPut");
        }
    }
    public string Symbol
    {
        get { return _Symbol; }
        set
        {
            if (_Symbol == value)
                return;
            _Symbol = value;
            Notify("Symbol");
        }
    }
    public string COND
    {
        get { return _COND; }
        set
        {
            if (_COND == value)
                return;
            _COND = value;
            Notify("COND");
        }
    }
    public string ItsOdSeq
    {
        get { return _ItsOdSeq; }
        set
        {
            if (_ItsOdSeq == value)
                return;
            _ItsOdSeq = value;
            Notify("ItsOdSeq");
        }
    }
    /// <summary>
    /// Assigning through the ColorExecType property, not its field, raises a second notification
    /// when the colour changes. For example, 0 to 3 moves the colour from 1 to 2 and notifies both
    /// ExecType and ColorExecType.
    /// </summary>
    public int ExecType
    {
        get { return _ExecType; }
        set
        {
            if (_ExecType == value)
                return;
            _ExecType = value;
            Notify("ExecType");

            if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
                ColorExecType = 0;
            else if (_ExecType == 0)
                ColorExecType = 1;
            else if (_ExecType == 3)
                ColorExecType = 2;
            else
                ColorExecType = 3;
        }
    }
    public int LeavesQty
    {
        get { return _LeavesQty; }
        set
        {
            if (_LeavesQty == value)
                return;
            _LeavesQty = value;
            Notify("LeavesQty");
        }
    }
    /// <summary>
    /// Inside this class, only the constructor assigns it, from the BuySell code.
    /// </summary>
    public int ColorSide
    {
        get { return _ColorSide; }
        set
        {
            if (_ColorSide == value)
                return;
            _ColorSide = value;
            Notify("ColorSide");
        }
    }
    /// <summary>
    /// The ExecType setter assigns it with the constructor's mapping; its own equality check
    /// suppresses notification when an ExecType change keeps the same colour, such as 2 to 7.
    /// </summary>
    public int ColorExecType
    {
        get { return _ColorExecType; }
        set
        {
            if (_ColorExecType == value)
                return;
            _ColorExecType = value;
            Notify("ColorExecType");
        }
    }
    #endregion
}
