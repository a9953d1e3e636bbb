// The part's own account, position and margin records: AccountData (an account of the
// account list, with the position and margin figures of the ladder's symbol that the view shows), PositionShow
// (a position of an account, by symbol) and MarginData (an account's excess equity).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FastOrderBox
{
    /// <summary>
    /// Holds one account row for the view: six identity strings fixed when the object is built,
    /// plus fourteen decimal figures that raise PropertyChanged whenever their value actually
    /// changes, so a WPF binding to any single figure refreshes only that figure.
    /// </summary>
    public class AccountData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the six strings exactly as passed, without checks, so null or empty values are
        /// kept. No figure is set here, so every decimal figure starts at the decimal default of 0
        /// until a caller assigns it.
        /// </summary>
        public AccountData(string account, string accountName, string brokerID, string brokerName, string accountType, string orderExchange)
        {
            Account = account;
            AccountName = accountName;
            BrokerID = brokerID;
            BrokerName = brokerName;
            AccountType = accountType;
            OrderExchange = orderExchange;
        }

        /// <summary>
        /// The private setters mean only this class can change the identity fields after
        /// construction, and no PropertyChanged is raised for them, so a view bound to them shows
        /// the values given at construction.
        /// </summary>
        public string Account { get; private set; }
        public string AccountName { get; private set; }
        public string BrokerID { get; private set; }
        public string BrokerName { get; private set; }
        public string AccountType { get; private set; }
        public string OrderExchange { get; private set; }

        /// <summary>
        /// Raised only from Set, once per real change, carrying the name of the property whose
        /// setter made the call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by every figure setter. CallerMemberName fills name with the calling property, so
        /// the LongQty setter raises "LongQty" without passing it. Writing the value already held
        /// returns early: setting LongQty to 5 twice raises one event, not two.
        /// </summary>
        private void Set(ref decimal field, decimal value, [CallerMemberName] string name = null)
        {
            // Decimal equality ignores scale, so changing 1.0 to 1.00 counts as no change: the
            // field keeps 1.0 and nothing is raised.
            if (field == value)
                return;
            field = value;
            // With no subscriber the new value is still stored; only the notification is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Figures of the symbol shown; Int64.MinValue where there is none.</summary>
        private decimal _LongQty;
        /// <summary>
        /// Every figure below follows the same pattern of a private backing field and a property
        /// whose setter goes through Set, so a new figure needs both parts for its change
        /// notification to work.
        /// </summary>
        public decimal LongQty { get { return _LongQty; } set { Set(ref _LongQty, value); } }
        private decimal _ShortQty;
        public decimal ShortQty { get { return _ShortQty; } set { Set(ref _ShortQty, value); } }
        private decimal _SumQty;
        public decimal SumQty { get { return _SumQty; } set { Set(ref _SumQty, value); } }
        private decimal _LongAvgPrice;
        public decimal LongAvgPrice { get { return _LongAvgPrice; } set { Set(ref _LongAvgPrice, value); } }
        private decimal _ShortAvgPrice;
        public decimal ShortAvgPrice { get { return _ShortAvgPrice; } set { Set(ref _ShortAvgPrice, value); } }
        private decimal _SumAvgPrice;
        public decimal SumAvgPrice { get { return _SumAvgPrice; } set { Set(ref _SumAvgPrice, value); } }
        private decimal _FloatProfitByTrade;
        public decimal FloatProfitByTrade { get { return _FloatProfitByTrade; } set { Set(ref _FloatProfitByTrade, value); } }
        private decimal _LongFloatProfitByTrade;
        public decimal LongFloatProfitByTrade { get { return _LongFloatProfitByTrade; } set { Set(ref _LongFloatProfitByTrade, value); } }
        private decimal _ShortFloatProfitByTrade;
        public decimal ShortFloatProfitByTrade { get { return _ShortFloatProfitByTrade; } set { Set(ref _ShortFloatProfitByTrade, value); } }
        private decimal _FloatProfitByDate;
        public decimal FloatProfitByDate { get { return _FloatProfitByDate; } set { Set(ref _FloatProfitByDate, value); } }
        private decimal _LongFloatProfitByDate;
        public decimal LongFloatProfitByDate { get { return _LongFloatProfitByDate; } set { Set(ref _LongFloatProfitByDate, value); } }
        private decimal _ShortFloatProfitByDate;
        public decimal ShortFloatProfitByDate { get { return _ShortFloatProfitByDate; } set { Set(ref _ShortFloatProfitByDate, value); } }
        private decimal _TodayProfit;
        public decimal TodayProfit { get { return _TodayProfit; } set { Set(ref _TodayProfit, value); } }
        private decimal _TryExcessEquity;
        public decimal TryExcessEquity { get { return _TryExcessEquity; } set { Set(ref _TryExcessEquity, value); } }
    }

    /// <summary>
    /// A plain position record with auto properties. Unlike AccountData it implements no change
    /// notification, so a view bound to one of its properties does not see later edits.
    /// </summary>
    public class PositionShow
    {
        public string Account { get; set; }
        public string Symbol { get; set; }
        public int Side { get; set; }
        public int Qty { get; set; }
        public decimal AvgPrice { get; set; }
        public decimal BuyAvgPrice { get; set; }
        public decimal SellAvgPrice { get; set; }
        /// <summary>The average prices as the API carries them (scaled by 10^10), 0 for none.</summary>
        public long BuyAvgPrice_Long { get; set; }
        public long SellAvgPrice_Long { get; set; }
        /// <summary>The short quantity is negative.</summary>
        public decimal LongQty { get; set; }
        public decimal ShortQty { get; set; }
        public decimal LongAvgPrice { get; set; }
        public decimal ShortAvgPrice { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal LongFloatProfitByTrade { get; set; }
        public decimal ShortFloatProfitByTrade { get; set; }
        public decimal FloatProfitByDate { get; set; }
        public decimal LongFloatProfitByDate { get; set; }
        public decimal ShortFloatProfitByDate { get; set; }
        public decimal TodayProfit { get; set; }
    }

    /// <summary>
    /// A plain record pairing an account and a broker with one TryExcessEquity figure; like
    /// PositionShow it raises no change events.
    /// </summary>
    public class MarginData
    {
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public decimal TryExcessEquity { get; set; }
    }
}
