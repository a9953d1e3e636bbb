using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Rollover setting of one product of one account, shown by PositionTransfer. SettlementType
    /// 1 fixed dates (list_month, "yyyyMMdd"), 2 the WeekDay-th day of the Week-th week of each
    /// month, 3 the TradeDay-th trading day of Month each year, 4 the Day-th of each month;
    /// DayBefore days before it the positions of CloseMonth roll to the month MonthPlus months
    /// later, at TransferTime. Every property raises PropertyChanged under its own name.
    /// </summary>
    public class PosionTransferData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _Product = "";
        public string Product { get { return _Product; } set { _Product = value; Notify("Product"); } }
        private string _CloseMonth = "";
        public string CloseMonth { get { return _CloseMonth; } set { _CloseMonth = value; Notify("CloseMonth"); } }
        private string _OpenMonth = "";
        public string OpenMonth { get { return _OpenMonth; } set { _OpenMonth = value; Notify("OpenMonth"); } }
        private string _RolloverDate = "";
        public string RolloverDate { get { return _RolloverDate; } set { _RolloverDate = value; Notify("RolloverDate"); } }
        private string _SettlementDate = "";
        public string SettlementDate { get { return _SettlementDate; } set { _SettlementDate = value; Notify("SettlementDate"); } }
        private int _MonthPlus = 1;
        public int MonthPlus { get { return _MonthPlus; } set { _MonthPlus = value; Notify("MonthPlus"); } }
        private int _SettlementType = 0;
        public int SettlementType { get { return _SettlementType; } set { _SettlementType = value; Notify("SettlementType"); } }
        private int _Week = 1;
        public int Week { get { return _Week; } set { _Week = value; Notify("Week"); } }
        private int _WeekDay = 1;
        public int WeekDay { get { return _WeekDay; } set { _WeekDay = value; Notify("WeekDay"); } }
        private int _Month = 1;
        public int Month { get { return _Month; } set { _Month = value; Notify("Month"); } }
        private int _TradeDay = 1;
        public int TradeDay { get { return _TradeDay; } set { _TradeDay = value; Notify("TradeDay"); } }
        private int _Day = 1;
        public int Day { get { return _Day; } set { _Day = value; Notify("Day"); } }
        private int _DayBefore = 0;
        public int DayBefore { get { return _DayBefore; } set { _DayBefore = value; Notify("DayBefore"); } }
        private int _OnlyOrder = 0;
        public int OnlyOrder { get { return _OnlyOrder; } set { _OnlyOrder = value; Notify("OnlyOrder"); } }
        private DateTime _TransferTime;
        public DateTime TransferTime { get { return _TransferTime; } set { _TransferTime = value; Notify("TransferTime"); } }
        private readonly ObservableCollection<string> _list_month = new ObservableCollection<string>();
        public ObservableCollection<string> list_month { get { return _list_month; } }
    }
}
