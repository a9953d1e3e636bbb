/*
 * Holds one quote-board option as a bindable row. The constructor fixes the symbol and strike and
 * reads the call/put letter from the symbol. The market, volatility, Greek, bar, position and
 * order fields are filled later through setters that raise PropertyChanged only on a real change.
 * Quotes, volatilities and Greeks are kept as display text, so whoever reads them must parse them;
 * the calculator strips "%" from IV or HV20 before parsing and reads EndDate as yy/MM/dd. Symbol,
 * StrikePrice and CallPut are plain properties that raise no event.
 */
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    /// One option of the quote board (a call or a put at one strike): its quote, implied volatilities and
    /// Greeks as display texts, the bar value, the account's position and working quantities, and the
    /// figures the board derives from them (leverage, premium rate, break-even rate).
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>symbol "TC.O.exchange.product.month.C|P.strike"; strike is the board's key for its row.</summary>
        public OptionData(string symbol, decimal strike)
        {
            Symbol = symbol;
            StrikePrice = strike;
            // A null symbol is split as "", which gives one part, so CallPut becomes "".
            string[] parts = (symbol ?? "").Split('.');
            // The sixth part is the letter, so "TC.O.X.Y.M.C.22500" gives "C". With six parts or
            // fewer, CallPut stays "".
            CallPut = parts.Length > 5 ? parts[5] : "";
            // The button height starts at TQuote.fontsize and can later be changed through its
            // setter.
            BidAskButtonMaxHeight = TQuote.fontsize;
        }

        public string Symbol { get; set; }
        /// <summary>The option's code, as orders and positions name it.</summary>
        public string Cod { get { return Symbol; } }
        /// <summary>
        /// Changing StrikePrice after construction raises no PropertyChanged, so a bound view keeps
        /// showing the old strike.
        /// </summary>
        public decimal StrikePrice { get; set; }
        public string CallPut { get; set; }
        private string _SecurityName;
        /// <summary>The name the quote service gives the symbol, looked up on first use.</summary>
        public string SecurityName
        {
            // Only a null cache triggers the lookup, so if the lookup returns null it runs again
            // on the next read. A non-null name is kept until the setter replaces it.
            get { if (_SecurityName == null) _SecurityName = QuasaVan.Util.GetSymbolName(Symbol); return _SecurityName; }
            // The setter stores the name without Notify, so bound views don't see it.
            set { _SecurityName = value; }
        }
        /// <summary>The object handed on with this option in messages (the option itself, or the order it came from).</summary>
        public object dataobj { get; set; }

        private string _Bid = "";
        /// <summary>
        /// Each setter compares with the stored value first. String == compares contents, so
        /// setting the same quote text again raises nothing.
        /// </summary>
        public string Bid { get { return _Bid; } set { if (_Bid == value) return; _Bid = value; Notify("Bid"); } }
        private string _Ask = "";
        public string Ask { get { return _Ask; } set { if (_Ask == value) return; _Ask = value; Notify("Ask"); } }
        private string _TradingPrice = "";
        public string TradingPrice { get { return _TradingPrice; } set { if (_TradingPrice == value) return; _TradingPrice = value; Notify("TradingPrice"); } }
        private string _ReferencePrice = "";
        public string ReferencePrice { get { return _ReferencePrice; } set { if (_ReferencePrice == value) return; _ReferencePrice = value; Notify("ReferencePrice"); } }
        private string _Change = "";
        public string Change { get { return _Change; } set { if (_Change == value) return; _Change = value; Notify("Change"); } }
        private int _BidVolume;
        public int BidVolume { get { return _BidVolume; } set { if (_BidVolume == value) return; _BidVolume = value; Notify("BidVolume"); } }
        private int _AskVolume;
        public int AskVolume { get { return _AskVolume; } set { if (_AskVolume == value) return; _AskVolume = value; Notify("AskVolume"); } }
        private int _Volume;
        public int Volume { get { return _Volume; } set { if (_Volume == value) return; _Volume = value; Notify("Volume"); } }
        private int _OpenInterest;
        public int OpenInterest { get { return _OpenInterest; } set { if (_OpenInterest == value) return; _OpenInterest = value; Notify("OpenInterest"); } }
        private string _IV = "";
        public string IV { get { return _IV; } set { if (_IV == value) return; _IV = value; Notify("IV"); } }
        private string _BIV = "";
        public string BIV { get { return _BIV; } set { if (_BIV == value) return; _BIV = value; Notify("BIV"); } }
        private string _SIV = "";
        public string SIV { get { return _SIV; } set { if (_SIV == value) return; _SIV = value; Notify("SIV"); } }
        private string _PreIV = "";
        public string PreIV { get { return _PreIV; } set { if (_PreIV == value) return; _PreIV = value; Notify("PreIV"); } }
        private string _HV20 = "";
        public string HV20 { get { return _HV20; } set { if (_HV20 == value) return; _HV20 = value; Notify("HV20"); } }
        private string _Delta = "";
        public string Delta { get { return _Delta; } set { if (_Delta == value) return; _Delta = value; Notify("Delta"); } }
        private string _Gamma = "";
        public string Gamma { get { return _Gamma; } set { if (_Gamma == value) return; _Gamma = value; Notify("Gamma"); } }
        private string _Theta = "";
        public string Theta { get { return _Theta; } set { if (_Theta == value) return; _Theta = value; Notify("Theta"); } }
        private string _Vega = "";
        public string Vega { get { return _Vega; } set { if (_Vega == value) return; _Vega = value; Notify("Vega"); } }
        private double _BarValue;
        /// <summary>
        /// BarValue and MaxBarValue compare doubles with ==, so even a tiny difference counts as a
        /// change and raises the event.
        /// </summary>
        public double BarValue { get { return _BarValue; } set { if (_BarValue == value) return; _BarValue = value; Notify("BarValue"); } }
        private double _MaxBarValue;
        public double MaxBarValue { get { return _MaxBarValue; } set { if (_MaxBarValue == value) return; _MaxBarValue = value; Notify("MaxBarValue"); } }
        private int _Position;
        /// <summary>
        /// Position, WorkBuyQty and WorkSellQty are stored independently. Nothing here nets them or
        /// checks their sign.
        /// </summary>
        public int Position { get { return _Position; } set { if (_Position == value) return; _Position = value; Notify("Position"); } }
        private int _WorkBuyQty;
        public int WorkBuyQty { get { return _WorkBuyQty; } set { if (_WorkBuyQty == value) return; _WorkBuyQty = value; Notify("WorkBuyQty"); } }
        private int _WorkSellQty;
        public int WorkSellQty { get { return _WorkSellQty; } set { if (_WorkSellQty == value) return; _WorkSellQty = value; Notify("WorkSellQty"); } }
        private string _EndDate = "";
        /// <summary>
        /// EndDate is the raw expiry text the calculator parses. EndDateString is a separate field
        /// and isn't derived from it here.
        /// </summary>
        public string EndDate { get { return _EndDate; } set { if (_EndDate == value) return; _EndDate = value; Notify("EndDate"); } }
        private string _EndDateString = "";
        public string EndDateString { get { return _EndDateString; } set { if (_EndDateString == value) return; _EndDateString = value; Notify("EndDateString"); } }
        private string _Leverage = "";
        /// <summary>
        /// Leverage, PremiumRate and BreakEvenRate are set as finished texts, and nothing in this
        /// class computes them.
        /// </summary>
        public string Leverage { get { return _Leverage; } set { if (_Leverage == value) return; _Leverage = value; Notify("Leverage"); } }
        private string _PremiumRate = "";
        public string PremiumRate { get { return _PremiumRate; } set { if (_PremiumRate == value) return; _PremiumRate = value; Notify("PremiumRate"); } }
        private string _BreakEvenRate = "";
        public string BreakEvenRate { get { return _BreakEvenRate; } set { if (_BreakEvenRate == value) return; _BreakEvenRate = value; Notify("BreakEvenRate"); } }
        private double _BidAskButtonMaxHeight;
        /// <summary>
        /// The double compare means setting the same height again raises nothing.
        /// </summary>
        public double BidAskButtonMaxHeight { get { return _BidAskButtonMaxHeight; } set { if (_BidAskButtonMaxHeight == value) return; _BidAskButtonMaxHeight = value; Notify("BidAskButtonMaxHeight"); } }
    }
}
