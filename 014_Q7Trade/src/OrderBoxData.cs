/*
 * OrderBoxData and MiniQuoteData are binding sources for the order ticket. Every property setter
 * goes through a private Set helper, which stores the value and raises PropertyChanged with the
 * property's name only when the value actually changes. Writing the same value again therefore
 * causes no binding refresh. OrderBoxData starts as a one-lot buy with empty text fields.
 * MiniQuoteData holds five quote prices as display text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Q7_Trade
{
    /// <summary>
    /// The order ticket's state, bound by OrderBox.xaml: account, contract, side, quantity, price,
    /// the account's position in the contract, and which order types and times in force are shown.
    /// </summary>
    public class OrderBoxData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default: strings by value, ints and Visibility
        /// by number. propName must match the property's name exactly, or bound controls never see
        /// the change.
        /// </summary>
        private void Set<T>(ref T field, T value, string propName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            // With nothing bound there are no handlers, so the null check lets the value be stored
            // without raising anything.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Text fields start as "" rather than null, so bound text boxes start empty. Assigning
        /// null later counts as a change from "" and raises PropertyChanged.
        /// </summary>
        private string _Account = "", _AccountName = "", _BrokerID = "", _Symbol = "", _SecurityName = "", _Price = "", _ProductGroup = "", _Contract = "", _Position = "";
        /// <summary>
        /// Side 1 and Qty 1 give a default of a buy of one lot. TQty, YQty and Color_Position start
        /// at 0.
        /// </summary>
        private int _Side = 1, _Qty = 1, _TQty, _YQty, _Color_Position;
        /// <summary>
        /// These fields start at Visibility's default value, Visible (enum value 0). Every stop,
        /// advanced and time-in-force flag is shown until it is set to Hidden or Collapsed.
        /// </summary>
        private Visibility _StopFlagVisibility, _StopLimitFlagVisibility, _AdvanceItemVisibility, _RODVisibility, _IOCVisibility, _FOKVisibility;

        public string Account { get { return _Account; } set { Set(ref _Account, value, "Account"); } }
        public string AccountName { get { return _AccountName; } set { Set(ref _AccountName, value, "AccountName"); } }
        public string BrokerID { get { return _BrokerID; } set { Set(ref _BrokerID, value, "BrokerID"); } }
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value, "Symbol"); } }
        public string SecurityName { get { return _SecurityName; } set { Set(ref _SecurityName, value, "SecurityName"); } }
        /// <summary>1 buy, 2 sell.</summary>
        public int Side { get { return _Side; } set { Set(ref _Side, value, "Side"); } }
        public int Qty { get { return _Qty; } set { Set(ref _Qty, value, "Qty"); } }
        public string Price { get { return _Price; } set { Set(ref _Price, value, "Price"); } }
        public string ProductGroup { get { return _ProductGroup; } set { Set(ref _ProductGroup, value, "ProductGroup"); } }
        public string Contract { get { return _Contract; } set { Set(ref _Contract, value, "Contract"); } }
        /// <summary>Today's and earlier net quantity of the position in the contract.</summary>
        public int TQty { get { return _TQty; } set { Set(ref _TQty, value, "TQty"); } }
        public int YQty { get { return _YQty; } set { Set(ref _YQty, value, "YQty"); } }
        /// <summary>The net position as "+n", "-n" or "0"; "" when there is none.</summary>
        public string Position { get { return _Position; } set { Set(ref _Position, value, "Position"); } }
        public int Color_Position { get { return _Color_Position; } set { Set(ref _Color_Position, value, "Color_Position"); } }
        public Visibility StopFlagVisibility { get { return _StopFlagVisibility; } set { Set(ref _StopFlagVisibility, value, "StopFlagVisibility"); } }
        public Visibility StopLimitFlagVisibility { get { return _StopLimitFlagVisibility; } set { Set(ref _StopLimitFlagVisibility, value, "StopLimitFlagVisibility"); } }
        public Visibility AdvanceItemVisibility { get { return _AdvanceItemVisibility; } set { Set(ref _AdvanceItemVisibility, value, "AdvanceItemVisibility"); } }
        public Visibility RODVisibility { get { return _RODVisibility; } set { Set(ref _RODVisibility, value, "RODVisibility"); } }
        public Visibility IOCVisibility { get { return _IOCVisibility; } set { Set(ref _IOCVisibility, value, "IOCVisibility"); } }
        public Visibility FOKVisibility { get { return _FOKVisibility; } set { Set(ref _FOKVisibility, value, "FOKVisibility"); } }
    }

    /// <summary>
    /// The ticket's one-row quote of its contract (display prices).
    /// </summary>
    public class MiniQuoteData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// String == compares by value, so "" and null count as different values and switching
        /// between them raises PropertyChanged.
        /// </summary>
        private void Set(ref string field, string value, string propName)
        {
            if (field == value)
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Quote prices start as "" so the row shows blanks until the first quote arrives.
        /// </summary>
        private string _Bid = "", _Ask = "", _LastPrice = "", _UpperLimitPrice = "", _LowerLimitPrice = "";

        public string Bid { get { return _Bid; } set { Set(ref _Bid, value, "Bid"); } }
        public string Ask { get { return _Ask; } set { Set(ref _Ask, value, "Ask"); } }
        public string LastPrice { get { return _LastPrice; } set { Set(ref _LastPrice, value, "LastPrice"); } }
        public string UpperLimitPrice { get { return _UpperLimitPrice; } set { Set(ref _UpperLimitPrice, value, "UpperLimitPrice"); } }
        public string LowerLimitPrice { get { return _LowerLimitPrice; } set { Set(ref _LowerLimitPrice, value, "LowerLimitPrice"); } }
    }
}
