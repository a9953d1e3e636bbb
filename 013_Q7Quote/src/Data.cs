/*
 * Holds one quote board row as bindable properties, plus a plain id/name pair for classification
 * combo boxes. The Data constructor fills the shown columns straight into backing fields, so
 * creating a row raises nothing. Every later change goes through the generic Set, which stores the
 * value and raises PropertyChanged only when it differs. Fields the constructor does not take
 * (security, volumes, extra prices, open interest, strike, call/put and every colour code) keep
 * their defaults until assigned. ClassificationData has no change notification at all.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Q7_Quote
{
    /// <summary>
    /// One quote board row: a symbol's quote as display text, its colour codes (Quote.getColorType),
    /// the bid ratio C10 (-1 for none) and whether the symbol is in the watch list.
    /// </summary>
    public class Data : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a binding subscribes; Set checks it before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared setter for every notifying property. EqualityComparer&lt;T&gt;.Default compares
        /// strings by content, ints and doubles by value, and treats two nulls as equal. So C10
        /// going from -1 to -1 raises nothing, while a string going from null to "" counts as a
        /// change and notifies. The field is written before the event so handlers read the new
        /// value.
        /// </summary>
        private void Set<T>(ref T field, T value, string propName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Assigns backing fields rather than properties, so building a row raises no
        /// PropertyChanged; listeners only hear about changes made through the setters afterwards.
        /// </summary>
        public Data(string symbol, string securityName, string bid, string ask, string tradingPrice, string change, string changePercent,
            string tradeQuantity, string tradeVolume, string time, double c10, string k, string month, string exchange, bool inWatchList,
            Visibility visibility)
        {
            _Symbol = symbol;
            _SecurityName = securityName;
            _Bid = bid;
            _Ask = ask;
            _TradingPrice = tradingPrice;
            _Change = change;
            _ChangePercent = changePercent;
            _TradeQuantity = tradeQuantity;
            _TradeVolume = tradeVolume;
            _Time = time;
            _C10 = c10;
            _K = k;
            _Month = month;
            _Exchange = exchange;
            _InWatchList = inWatchList;
            _Visibility = visibility;
        }

        /// <summary>
        /// Strings not passed to the constructor start as null, not empty, so a bound cell for them
        /// shows nothing until it is set.
        /// </summary>
        private string _Symbol, _SecurityName, _Bid, _Ask, _TradingPrice, _Change, _ChangePercent, _TradeQuantity, _TradeVolume, _Time, _K, _Month,
            _Exchange, _Security, _BidVolume, _AskVolume, _OpeningPrice, _ReferencePrice, _HighPrice, _LowPrice, _UpperLimitPrice, _LowerLimitPrice,
            _SettlementPrice, _YClosedPrice, _YTradeVolume, _OpenInterest, _YOpenInterest, _StrikePrice, _CallPut;
        /// <summary>
        /// Security_Type and every colour code start at 0 because none of them is a constructor
        /// argument; a row keeps colour code 0 until its colours are assigned.
        /// </summary>
        private int _Security_Type, _Color_Bid, _Color_Ask, _Color_Trade, _Color_Change, _Color_OpeningPrice, _Color_HighPrice, _Color_LowPrice,
            _Color_UpperLimitPrice, _Color_LowerLimitPrice, _Color_SettlementPrice, _Color_YClosedPrice;
        /// <summary>
        /// C10 is compared with exact double equality in Set, so a recomputed ratio that differs
        /// only in its last digits still notifies.
        /// </summary>
        private double _C10;
        private bool _InWatchList;
        private Visibility _Visibility;

        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value, "Symbol"); } }
        public string SecurityName { get { return _SecurityName; } set { Set(ref _SecurityName, value, "SecurityName"); } }
        public string Bid { get { return _Bid; } set { Set(ref _Bid, value, "Bid"); } }
        public string Ask { get { return _Ask; } set { Set(ref _Ask, value, "Ask"); } }
        public string TradingPrice { get { return _TradingPrice; } set { Set(ref _TradingPrice, value, "TradingPrice"); } }
        public string Change { get { return _Change; } set { Set(ref _Change, value, "Change"); } }
        public string ChangePercent { get { return _ChangePercent; } set { Set(ref _ChangePercent, value, "ChangePercent"); } }
        public string TradeQuantity { get { return _TradeQuantity; } set { Set(ref _TradeQuantity, value, "TradeQuantity"); } }
        public string TradeVolume { get { return _TradeVolume; } set { Set(ref _TradeVolume, value, "TradeVolume"); } }
        public string Time { get { return _Time; } set { Set(ref _Time, value, "Time"); } }
        /// <summary>The bid share of the bid and ask sizes (0..1), -1 when there is none.</summary>
        public double C10 { get { return _C10; } set { Set(ref _C10, value, "C10"); } }
        /// <summary>"open,high,low,last" (raw prices) for a K bar.</summary>
        public string K { get { return _K; } set { Set(ref _K, value, "K"); } }
        public string Month { get { return _Month; } set { Set(ref _Month, value, "Month"); } }
        public string Exchange { get { return _Exchange; } set { Set(ref _Exchange, value, "Exchange"); } }
        public string Security { get { return _Security; } set { Set(ref _Security, value, "Security"); } }
        public int Security_Type { get { return _Security_Type; } set { Set(ref _Security_Type, value, "Security_Type"); } }
        public string BidVolume { get { return _BidVolume; } set { Set(ref _BidVolume, value, "BidVolume"); } }
        public string AskVolume { get { return _AskVolume; } set { Set(ref _AskVolume, value, "AskVolume"); } }
        public string OpeningPrice { get { return _OpeningPrice; } set { Set(ref _OpeningPrice, value, "OpeningPrice"); } }
        public string ReferencePrice { get { return _ReferencePrice; } set { Set(ref _ReferencePrice, value, "ReferencePrice"); } }
        public string HighPrice { get { return _HighPrice; } set { Set(ref _HighPrice, value, "HighPrice"); } }
        public string LowPrice { get { return _LowPrice; } set { Set(ref _LowPrice, value, "LowPrice"); } }
        public string UpperLimitPrice { get { return _UpperLimitPrice; } set { Set(ref _UpperLimitPrice, value, "UpperLimitPrice"); } }
        public string LowerLimitPrice { get { return _LowerLimitPrice; } set { Set(ref _LowerLimitPrice, value, "LowerLimitPrice"); } }
        public string SettlementPrice { get { return _SettlementPrice; } set { Set(ref _SettlementPrice, value, "SettlementPrice"); } }
        public string YClosedPrice { get { return _YClosedPrice; } set { Set(ref _YClosedPrice, value, "YClosedPrice"); } }
        public string YTradeVolume { get { return _YTradeVolume; } set { Set(ref _YTradeVolume, value, "YTradeVolume"); } }
        public string OpenInterest { get { return _OpenInterest; } set { Set(ref _OpenInterest, value, "OpenInterest"); } }
        public string YOpenInterest { get { return _YOpenInterest; } set { Set(ref _YOpenInterest, value, "YOpenInterest"); } }
        public string StrikePrice { get { return _StrikePrice; } set { Set(ref _StrikePrice, value, "StrikePrice"); } }
        public string CallPut { get { return _CallPut; } set { Set(ref _CallPut, value, "CallPut"); } }
        public int Color_Bid { get { return _Color_Bid; } set { Set(ref _Color_Bid, value, "Color_Bid"); } }
        public int Color_Ask { get { return _Color_Ask; } set { Set(ref _Color_Ask, value, "Color_Ask"); } }
        public int Color_Trade { get { return _Color_Trade; } set { Set(ref _Color_Trade, value, "Color_Trade"); } }
        public int Color_Change { get { return _Color_Change; } set { Set(ref _Color_Change, value, "Color_Change"); } }
        public int Color_OpeningPrice { get { return _Color_OpeningPrice; } set { Set(ref _Color_OpeningPrice, value, "Color_OpeningPrice"); } }
        public int Color_HighPrice { get { return _Color_HighPrice; } set { Set(ref _Color_HighPrice, value, "Color_HighPrice"); } }
        public int Color_LowPrice { get { return _Color_LowPrice; } set { Set(ref _Color_LowPrice, value, "Color_LowPrice"); } }
        public int Color_UpperLimitPrice { get { return _Color_UpperLimitPrice; } set { Set(ref _Color_UpperLimitPrice, value, "Color_UpperLimitPrice"); } }
        public int Color_LowerLimitPrice { get { return _Color_LowerLimitPrice; } set { Set(ref _Color_LowerLimitPrice, value, "Color_LowerLimitPrice"); } }
        public int Color_SettlementPrice { get { return _Color_SettlementPrice; } set { Set(ref _Color_SettlementPrice, value, "Color_SettlementPrice"); } }
        public int Color_YClosedPrice { get { return _Color_YClosedPrice; } set { Set(ref _Color_YClosedPrice, value, "Color_YClosedPrice"); } }
        public bool InWatchList { get { return _InWatchList; } set { Set(ref _InWatchList, value, "InWatchList"); } }
        /// <summary>The visibility the row was made with.</summary>
        public Visibility Visibility { get { return _Visibility; } set { Set(ref _Visibility, value, "Visibility"); } }
        /// <summary>
        /// A plain auto-property outside the Set pattern, so assigning it never raises
        /// PropertyChanged and bindings to it do not refresh.
        /// </summary>
        public object dataobj { get; set; }
    }

    /// <summary>
    /// One item of a classification combo box: its ID (the key of the next lookup) and its name.
    /// </summary>
    public class ClassificationData
    {
        /// <summary>
        /// Without INotifyPropertyChanged, changing ID or Name after the item is shown does not
        /// update the combo box; to show a new name, replace the item.
        /// </summary>
        public ClassificationData(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; set; }
        public string Name { get; set; }
    }
}
