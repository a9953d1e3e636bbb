/*
 * Holds the option board target's display state as bindable properties and raises PropertyChanged
 * for each real change. Every setter follows one pattern: it compares the new value with its
 * backing field, returns early when they are equal, and otherwise stores the value and calls
 * Notify with the property's own name, so a repeated quote that changes nothing causes no UI
 * refresh. Text fields start as empty strings, numeric fields as 0, and the bid/ask visibility as
 * the int 2. EndData applies the same pattern to a single end-date text. Neither class computes
 * anything; every value arrives already formatted from whoever assigns it.
 */
using System.ComponentModel;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// The board's target (Common.target): the underlying (fields ending _Underlying), the future the options
    /// are priced against (_Future) and the series that drives the header (no suffix: the future for stock and
    /// TAIFEX underlyings, the hot contract for other futures), as display texts, volumes, colour codes
    /// (0 par, 1 up, 2 down, 3 upper limit, 4 lower limit), the account's position and the moving averages of
    /// the user-defined quote.
    /// Visibilities are kept as the int of their System.Windows.Visibility value.
    /// </summary>
    public class TargetData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a binding or other listener subscribes, which is why Notify tests it
        /// before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anyone is listening and does nothing
        /// otherwise. The name must match the property's name exactly, because WPF bindings match
        /// on that string; a misspelled name raises an event that no binding picks up, so the
        /// screen would keep showing the old value with no error anywhere.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Each string field starts as an empty string rather than null, so a bound text shows
        /// blank before the first quote arrives.
        /// </summary>
        private string _Symbol = "";
        /// <summary>
        /// The setter pattern used by every property below: string == compares by content, so
        /// assigning the same symbol text twice stores nothing the second time and raises no second
        /// notification. The field is written before Notify so a listener reading Symbol inside its
        /// handler already sees the new value.
        /// </summary>
        public string Symbol { get { return _Symbol; } set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol"); } }
        private string _Name = "";
        public string Name { get { return _Name; } set { if (_Name == value) return; _Name = value; Notify("Name"); } }
        private string _LookUpName = "";
        public string LookUpName { get { return _LookUpName; } set { if (_LookUpName == value) return; _LookUpName = value; Notify("LookUpName"); } }
        private string _Month = "";
        public string Month { get { return _Month; } set { if (_Month == value) return; _Month = value; Notify("Month"); } }
        private string _Time = "";
        public string Time { get { return _Time; } set { if (_Time == value) return; _Time = value; Notify("Time"); } }
        /// <summary>
        /// Prices are kept as formatted text, so the comparison is textual: changing "100.5" to
        /// "100.50" counts as a change and notifies even though the number is equal. The class
        /// never parses, rounds or validates a price itself.
        /// </summary>
        private string _TradingPrice = "";
        public string TradingPrice { get { return _TradingPrice; } set { if (_TradingPrice == value) return; _TradingPrice = value; Notify("TradingPrice"); } }
        private string _BestBuyPrice = "";
        public string BestBuyPrice { get { return _BestBuyPrice; } set { if (_BestBuyPrice == value) return; _BestBuyPrice = value; Notify("BestBuyPrice"); } }
        private string _BestSellPrice = "";
        public string BestSellPrice { get { return _BestSellPrice; } set { if (_BestSellPrice == value) return; _BestSellPrice = value; Notify("BestSellPrice"); } }
        /// <summary>
        /// Change and ChangePercent are independent texts; nothing here keeps them consistent, so
        /// the caller has to set both for each update, and doing so raises two separate
        /// notifications.
        /// </summary>
        private string _Change = "";
        public string Change { get { return _Change; } set { if (_Change == value) return; _Change = value; Notify("Change"); } }
        private string _ChangePercent = "";
        public string ChangePercent { get { return _ChangePercent; } set { if (_ChangePercent == value) return; _ChangePercent = value; Notify("ChangePercent"); } }
        private string _HighPrice = "";
        public string HighPrice { get { return _HighPrice; } set { if (_HighPrice == value) return; _HighPrice = value; Notify("HighPrice"); } }
        private string _LowPrice = "";
        public string LowPrice { get { return _LowPrice; } set { if (_LowPrice == value) return; _LowPrice = value; Notify("LowPrice"); } }
        private string _OpeningPrice = "";
        public string OpeningPrice { get { return _OpeningPrice; } set { if (_OpeningPrice == value) return; _OpeningPrice = value; Notify("OpeningPrice"); } }
        private string _YClosedPrice = "";
        public string YClosedPrice { get { return _YClosedPrice; } set { if (_YClosedPrice == value) return; _YClosedPrice = value; Notify("YClosedPrice"); } }
        private string _EndDate = "";
        public string EndDate { get { return _EndDate; } set { if (_EndDate == value) return; _EndDate = value; Notify("EndDate"); } }
        private string _LeftDay = "";
        public string LeftDay { get { return _LeftDay; } set { if (_LeftDay == value) return; _LeftDay = value; Notify("LeftDay"); } }
        /// <summary>
        /// IV and HV20 are stored as text like the prices, so any numeric formatting or rounding
        /// has to be done before assignment.
        /// </summary>
        private string _IV = "";
        public string IV { get { return _IV; } set { if (_IV == value) return; _IV = value; Notify("IV"); } }
        private string _HV20 = "";
        public string HV20 { get { return _HV20; } set { if (_HV20 == value) return; _HV20 = value; Notify("HV20"); } }
        private string _Delta = "";
        public string Delta { get { return _Delta; } set { if (_Delta == value) return; _Delta = value; Notify("Delta"); } }
        /// <summary>
        /// Position and MarketPosition are text, while the underlying's Position_Underlying further
        /// down is an int, so code filling them formats the first two itself but assigns the third
        /// as a number.
        /// </summary>
        private string _Position = "";
        public string Position { get { return _Position; } set { if (_Position == value) return; _Position = value; Notify("Position"); } }
        private string _MarketPosition = "";
        public string MarketPosition { get { return _MarketPosition; } set { if (_MarketPosition == value) return; _MarketPosition = value; Notify("MarketPosition"); } }
        /// <summary>
        /// The _Future group covers only names, prices, reference price and end date: it has no
        /// change, high, low, volume or colour members. Adding one means adding a field, a property
        /// and a Notify call whose string matches the property name.
        /// </summary>
        private string _Name_Future = "";
        public string Name_Future { get { return _Name_Future; } set { if (_Name_Future == value) return; _Name_Future = value; Notify("Name_Future"); } }
        private string _LookUpName_Future = "";
        public string LookUpName_Future { get { return _LookUpName_Future; } set { if (_LookUpName_Future == value) return; _LookUpName_Future = value; Notify("LookUpName_Future"); } }
        private string _TradingPrice_Future = "";
        public string TradingPrice_Future { get { return _TradingPrice_Future; } set { if (_TradingPrice_Future == value) return; _TradingPrice_Future = value; Notify("TradingPrice_Future"); } }
        private string _BestBuyPrice_Future = "";
        public string BestBuyPrice_Future { get { return _BestBuyPrice_Future; } set { if (_BestBuyPrice_Future == value) return; _BestBuyPrice_Future = value; Notify("BestBuyPrice_Future"); } }
        private string _BestSellPrice_Future = "";
        public string BestSellPrice_Future { get { return _BestSellPrice_Future; } set { if (_BestSellPrice_Future == value) return; _BestSellPrice_Future = value; Notify("BestSellPrice_Future"); } }
        /// <summary>
        /// A reference price exists for the future and the underlying but not for the unsuffixed
        /// series.
        /// </summary>
        private string _ReferencePrice_Future = "";
        public string ReferencePrice_Future { get { return _ReferencePrice_Future; } set { if (_ReferencePrice_Future == value) return; _ReferencePrice_Future = value; Notify("ReferencePrice_Future"); } }
        private string _EndDate_Future = "";
        public string EndDate_Future { get { return _EndDate_Future; } set { if (_EndDate_Future == value) return; _EndDate_Future = value; Notify("EndDate_Future"); } }
        /// <summary>
        /// Start of the _Underlying group, which is the widest of the three and the only one
        /// carrying a security name, bid/ask volumes, position, available quantity and moving
        /// averages.
        /// </summary>
        private string _Symbol_Underlying = "";
        public string Symbol_Underlying { get { return _Symbol_Underlying; } set { if (_Symbol_Underlying == value) return; _Symbol_Underlying = value; Notify("Symbol_Underlying"); } }
        private string _Name_Underlying = "";
        public string Name_Underlying { get { return _Name_Underlying; } set { if (_Name_Underlying == value) return; _Name_Underlying = value; Notify("Name_Underlying"); } }
        private string _LookUpName_Underlying = "";
        public string LookUpName_Underlying { get { return _LookUpName_Underlying; } set { if (_LookUpName_Underlying == value) return; _LookUpName_Underlying = value; Notify("LookUpName_Underlying"); } }
        private string _SecurityName_Underlying = "";
        public string SecurityName_Underlying { get { return _SecurityName_Underlying; } set { if (_SecurityName_Underlying == value) return; _SecurityName_Underlying = value; Notify("SecurityName_Underlying"); } }
        private string _Time_Underlying = "";
        public string Time_Underlying { get { return _Time_Underlying; } set { if (_Time_Underlying == value) return; _Time_Underlying = value; Notify("Time_Underlying"); } }
        private string _TradingPrice_Underlying = "";
        public string TradingPrice_Underlying { get { return _TradingPrice_Underlying; } set { if (_TradingPrice_Underlying == value) return; _TradingPrice_Underlying = value; Notify("TradingPrice_Underlying"); } }
        private string _BestBuyPrice_Underlying = "";
        public string BestBuyPrice_Underlying { get { return _BestBuyPrice_Underlying; } set { if (_BestBuyPrice_Underlying == value) return; _BestBuyPrice_Underlying = value; Notify("BestBuyPrice_Underlying"); } }
        private string _BestSellPrice_Underlying = "";
        public string BestSellPrice_Underlying { get { return _BestSellPrice_Underlying; } set { if (_BestSellPrice_Underlying == value) return; _BestSellPrice_Underlying = value; Notify("BestSellPrice_Underlying"); } }
        private string _Change_Underlying = "";
        public string Change_Underlying { get { return _Change_Underlying; } set { if (_Change_Underlying == value) return; _Change_Underlying = value; Notify("Change_Underlying"); } }
        private string _ChangePercent_Underlying = "";
        public string ChangePercent_Underlying { get { return _ChangePercent_Underlying; } set { if (_ChangePercent_Underlying == value) return; _ChangePercent_Underlying = value; Notify("ChangePercent_Underlying"); } }
        private string _HighPrice_Underlying = "";
        public string HighPrice_Underlying { get { return _HighPrice_Underlying; } set { if (_HighPrice_Underlying == value) return; _HighPrice_Underlying = value; Notify("HighPrice_Underlying"); } }
        private string _LowPrice_Underlying = "";
        public string LowPrice_Underlying { get { return _LowPrice_Underlying; } set { if (_LowPrice_Underlying == value) return; _LowPrice_Underlying = value; Notify("LowPrice_Underlying"); } }
        private string _YClosedPrice_Underlying = "";
        public string YClosedPrice_Underlying { get { return _YClosedPrice_Underlying; } set { if (_YClosedPrice_Underlying == value) return; _YClosedPrice_Underlying = value; Notify("YClosedPrice_Underlying"); } }
        private string _ReferencePrice_Underlying = "";
        public string ReferencePrice_Underlying { get { return _ReferencePrice_Underlying; } set { if (_ReferencePrice_Underlying == value) return; _ReferencePrice_Underlying = value; Notify("ReferencePrice_Underlying"); } }
        private string _EndDate_Underlying = "";
        public string EndDate_Underlying { get { return _EndDate_Underlying; } set { if (_EndDate_Underlying == value) return; _EndDate_Underlying = value; Notify("EndDate_Underlying"); } }
        private string _LeftDay_Underlying = "";
        public string LeftDay_Underlying { get { return _LeftDay_Underlying; } set { if (_LeftDay_Underlying == value) return; _LeftDay_Underlying = value; Notify("LeftDay_Underlying"); } }
        /// <summary>
        /// IV_Underlying, BIV_Underlying, SIV_Underlying, PIV_Underlying and HV20_Underlying notify
        /// independently, so refreshing all of them after one calculation raises up to five events,
        /// one per changed text.
        /// </summary>
        private string _IV_Underlying = "";
        public string IV_Underlying { get { return _IV_Underlying; } set { if (_IV_Underlying == value) return; _IV_Underlying = value; Notify("IV_Underlying"); } }
        private string _BIV_Underlying = "";
        public string BIV_Underlying { get { return _BIV_Underlying; } set { if (_BIV_Underlying == value) return; _BIV_Underlying = value; Notify("BIV_Underlying"); } }
        private string _SIV_Underlying = "";
        public string SIV_Underlying { get { return _SIV_Underlying; } set { if (_SIV_Underlying == value) return; _SIV_Underlying = value; Notify("SIV_Underlying"); } }
        private string _PIV_Underlying = "";
        public string PIV_Underlying { get { return _PIV_Underlying; } set { if (_PIV_Underlying == value) return; _PIV_Underlying = value; Notify("PIV_Underlying"); } }
        private string _HV20_Underlying = "";
        public string HV20_Underlying { get { return _HV20_Underlying; } set { if (_HV20_Underlying == value) return; _HV20_Underlying = value; Notify("HV20_Underlying"); } }
        /// <summary>
        /// Volumes are ints starting at 0, so a fresh instance shows 0 rather than blank, and
        /// setting 0 on a fresh instance raises nothing because the value is unchanged.
        /// </summary>
        private int _BuyVolume;
        public int BuyVolume { get { return _BuyVolume; } set { if (_BuyVolume == value) return; _BuyVolume = value; Notify("BuyVolume"); } }
        private int _SellVolume;
        public int SellVolume { get { return _SellVolume; } set { if (_SellVolume == value) return; _SellVolume = value; Notify("SellVolume"); } }
        private int _TradingVolume;
        public int TradingVolume { get { return _TradingVolume; } set { if (_TradingVolume == value) return; _TradingVolume = value; Notify("TradingVolume"); } }
        /// <summary>
        /// The default 0 means every colour code shows par until it is set. The setters store any
        /// int without a range check, so a value outside 0..4 reaches the binding unchanged.
        /// </summary>
        private int _ColorBid;
        public int ColorBid { get { return _ColorBid; } set { if (_ColorBid == value) return; _ColorBid = value; Notify("ColorBid"); } }
        private int _ColorAsk;
        public int ColorAsk { get { return _ColorAsk; } set { if (_ColorAsk == value) return; _ColorAsk = value; Notify("ColorAsk"); } }
        private int _ColorBestBuy;
        public int ColorBestBuy { get { return _ColorBestBuy; } set { if (_ColorBestBuy == value) return; _ColorBestBuy = value; Notify("ColorBestBuy"); } }
        private int _ColorBestSell;
        public int ColorBestSell { get { return _ColorBestSell; } set { if (_ColorBestSell == value) return; _ColorBestSell = value; Notify("ColorBestSell"); } }
        private int _ColorTradingPrice;
        public int ColorTradingPrice { get { return _ColorTradingPrice; } set { if (_ColorTradingPrice == value) return; _ColorTradingPrice = value; Notify("ColorTradingPrice"); } }
        private int _ColorHigh;
        public int ColorHigh { get { return _ColorHigh; } set { if (_ColorHigh == value) return; _ColorHigh = value; Notify("ColorHigh"); } }
        private int _ColorLow;
        public int ColorLow { get { return _ColorLow; } set { if (_ColorLow == value) return; _ColorLow = value; Notify("ColorLow"); } }
        private int _ColorIV;
        public int ColorIV { get { return _ColorIV; } set { if (_ColorIV == value) return; _ColorIV = value; Notify("ColorIV"); } }
        private int _BuyVolume_Underlying;
        public int BuyVolume_Underlying { get { return _BuyVolume_Underlying; } set { if (_BuyVolume_Underlying == value) return; _BuyVolume_Underlying = value; Notify("BuyVolume_Underlying"); } }
        private int _SellVolume_Underlying;
        public int SellVolume_Underlying { get { return _SellVolume_Underlying; } set { if (_SellVolume_Underlying == value) return; _SellVolume_Underlying = value; Notify("SellVolume_Underlying"); } }
        private int _TradingVolume_Underlying;
        public int TradingVolume_Underlying { get { return _TradingVolume_Underlying; } set { if (_TradingVolume_Underlying == value) return; _TradingVolume_Underlying = value; Notify("TradingVolume_Underlying"); } }
        /// <summary>
        /// Position_Underlying and Available_Underlying accept any int, negative included; nothing
        /// here relates one to the other.
        /// </summary>
        private int _Position_Underlying;
        public int Position_Underlying { get { return _Position_Underlying; } set { if (_Position_Underlying == value) return; _Position_Underlying = value; Notify("Position_Underlying"); } }
        private int _Available_Underlying;
        public int Available_Underlying { get { return _Available_Underlying; } set { if (_Available_Underlying == value) return; _Available_Underlying = value; Notify("Available_Underlying"); } }
        /// <summary>
        /// The underlying has bid, ask, trade, high, low and IV colour codes but no best buy/sell
        /// colours, unlike the unsuffixed group above.
        /// </summary>
        private int _ColorBid_Underlying;
        public int ColorBid_Underlying { get { return _ColorBid_Underlying; } set { if (_ColorBid_Underlying == value) return; _ColorBid_Underlying = value; Notify("ColorBid_Underlying"); } }
        private int _ColorAsk_Underlying;
        public int ColorAsk_Underlying { get { return _ColorAsk_Underlying; } set { if (_ColorAsk_Underlying == value) return; _ColorAsk_Underlying = value; Notify("ColorAsk_Underlying"); } }
        private int _ColorTradingPrice_Underlying;
        public int ColorTradingPrice_Underlying { get { return _ColorTradingPrice_Underlying; } set { if (_ColorTradingPrice_Underlying == value) return; _ColorTradingPrice_Underlying = value; Notify("ColorTradingPrice_Underlying"); } }
        private int _ColorHigh_Underlying;
        public int ColorHigh_Underlying { get { return _ColorHigh_Underlying; } set { if (_ColorHigh_Underlying == value) return; _ColorHigh_Underlying = value; Notify("ColorHigh_Underlying"); } }
        private int _ColorLow_Underlying;
        public int ColorLow_Underlying { get { return _ColorLow_Underlying; } set { if (_ColorLow_Underlying == value) return; _ColorLow_Underlying = value; Notify("ColorLow_Underlying"); } }
        private int _ColorIV_Underlying;
        public int ColorIV_Underlying { get { return _ColorIV_Underlying; } set { if (_ColorIV_Underlying == value) return; _ColorIV_Underlying = value; Notify("ColorIV_Underlying"); } }
        /// <summary>
        /// The moving averages are longs starting at 0, so the view sees 0 until the first average
        /// is assigned, and a caller holding a fractional average must convert it to a whole number
        /// before setting it.
        /// </summary>
        private long _MA5_Underlying;
        public long MA5_Underlying { get { return _MA5_Underlying; } set { if (_MA5_Underlying == value) return; _MA5_Underlying = value; Notify("MA5_Underlying"); } }
        private long _MA10_Underlying;
        public long MA10_Underlying { get { return _MA10_Underlying; } set { if (_MA10_Underlying == value) return; _MA10_Underlying = value; Notify("MA10_Underlying"); } }
        private long _MA20_Underlying;
        public long MA20_Underlying { get { return _MA20_Underlying; } set { if (_MA20_Underlying == value) return; _MA20_Underlying = value; Notify("MA20_Underlying"); } }
        /// <summary>
        /// The GVX_ averages follow the same long, start-at-0 pattern with their own periods 3, 5
        /// and 10.
        /// </summary>
        private long _GVX_MA3_Underlying;
        public long GVX_MA3_Underlying { get { return _GVX_MA3_Underlying; } set { if (_GVX_MA3_Underlying == value) return; _GVX_MA3_Underlying = value; Notify("GVX_MA3_Underlying"); } }
        private long _GVX_MA5_Underlying;
        public long GVX_MA5_Underlying { get { return _GVX_MA5_Underlying; } set { if (_GVX_MA5_Underlying == value) return; _GVX_MA5_Underlying = value; Notify("GVX_MA5_Underlying"); } }
        private long _GVX_MA10_Underlying;
        public long GVX_MA10_Underlying { get { return _GVX_MA10_Underlying; } set { if (_GVX_MA10_Underlying == value) return; _GVX_MA10_Underlying = value; Notify("GVX_MA10_Underlying"); } }
        /// <summary>
        /// Starts at 2, which is Visibility.Collapsed, so the underlying's bid/ask area stays
        /// hidden until something sets the property.
        /// </summary>
        private int _BidAskVisibility_Underlying = 2;
        /// <summary>
        /// The getter casts the stored int back to Visibility and the setter compares as ints; for
        /// example, setting Visibility.Visible (0) from the default 2 stores 0 and notifies once,
        /// and setting Visible a second time raises nothing.
        /// </summary>
        public Visibility BidAskVisibility_Underlying { get { return (Visibility)_BidAskVisibility_Underlying; } set { if (_BidAskVisibility_Underlying == (int)value) return; _BidAskVisibility_Underlying = (int)value; Notify("BidAskVisibility_Underlying"); } }
    }

    /// <summary>The options' end date shown in the strike column's header (Common.enddata).</summary>
    public class EndData : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a listener subscribes; checked in Notify below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _EndDateValue = "";
        /// <summary>
        /// Same compare-then-notify setter as TargetData, so assigning the same end date text on
        /// every refresh raises no event after the first.
        /// </summary>
        public string EndDateValue { get { return _EndDateValue; } set { if (_EndDateValue == value) return; _EndDateValue = value; Notify("EndDateValue"); } }

        /// <summary>
        /// A separate copy of TargetData's Notify, since the two classes share no base; the name
        /// passed must match the property name for the binding to update.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
