using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace OptionTrader
{
    /// <summary>
    /// One strike row of the quote board's middle column: the strike, the legs checked on it (buy/sell call,
    /// buy/sell put) and whether each may be checked, the settlement high/low marks above or below the
    /// strike, and the ATM colours.
    /// Visibilities are kept as the int of their System.Windows.Visibility value.
    /// </summary>
    public class PriceData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// price is the row's key (an adjusted contract's strike is shifted to a key of its own); the strike
        /// is shown as Common.strike_strikePrice_map holds it, else with digits decimals (-1: as it is).
        /// </summary>
        public PriceData(decimal price, int fontsize, int digits)
        {
            Price = price;
            TechButtonHeight = fontsize;
            string shown;
            if (Common.strike_strikePrice_map.TryGetValue(price, out shown))
                PriceString = shown;
            else
                PriceString = digits >= 0 ? price.ToString("F" + digits) : price.ToString();
        }

        public decimal Price { get; set; }
        public string PriceString { get; set; }

        private bool _CheckBuyCall;
        public bool CheckBuyCall { get { return _CheckBuyCall; } set { if (_CheckBuyCall == value) return; _CheckBuyCall = value; Notify("CheckBuyCall"); } }
        private bool _CheckSellCall;
        public bool CheckSellCall { get { return _CheckSellCall; } set { if (_CheckSellCall == value) return; _CheckSellCall = value; Notify("CheckSellCall"); } }
        private bool _CheckBuyPut;
        public bool CheckBuyPut { get { return _CheckBuyPut; } set { if (_CheckBuyPut == value) return; _CheckBuyPut = value; Notify("CheckBuyPut"); } }
        private bool _CheckSellPut;
        public bool CheckSellPut { get { return _CheckSellPut; } set { if (_CheckSellPut == value) return; _CheckSellPut = value; Notify("CheckSellPut"); } }
        private bool _EnableBuyCall = true;
        public bool EnableBuyCall { get { return _EnableBuyCall; } set { if (_EnableBuyCall == value) return; _EnableBuyCall = value; Notify("EnableBuyCall"); } }
        private bool _EnableSellCall = true;
        public bool EnableSellCall { get { return _EnableSellCall; } set { if (_EnableSellCall == value) return; _EnableSellCall = value; Notify("EnableSellCall"); } }
        private bool _EnableBuyPut = true;
        public bool EnableBuyPut { get { return _EnableBuyPut; } set { if (_EnableBuyPut == value) return; _EnableBuyPut = value; Notify("EnableBuyPut"); } }
        private bool _EnableSellPut = true;
        public bool EnableSellPut { get { return _EnableSellPut; } set { if (_EnableSellPut == value) return; _EnableSellPut = value; Notify("EnableSellPut"); } }
        private double _TechButtonHeight;
        public double TechButtonHeight { get { return _TechButtonHeight; } set { if (_TechButtonHeight == value) return; _TechButtonHeight = value; Notify("TechButtonHeight"); } }
        private int _HighVisibility1 = 2;
        public Visibility HighVisibility1 { get { return (Visibility)_HighVisibility1; } set { if (_HighVisibility1 == (int)value) return; _HighVisibility1 = (int)value; Notify("HighVisibility1"); } }
        private int _HighVisibility2 = 2;
        public Visibility HighVisibility2 { get { return (Visibility)_HighVisibility2; } set { if (_HighVisibility2 == (int)value) return; _HighVisibility2 = (int)value; Notify("HighVisibility2"); } }
        private int _LowVisibility1 = 2;
        public Visibility LowVisibility1 { get { return (Visibility)_LowVisibility1; } set { if (_LowVisibility1 == (int)value) return; _LowVisibility1 = (int)value; Notify("LowVisibility1"); } }
        private int _LowVisibility2 = 2;
        public Visibility LowVisibility2 { get { return (Visibility)_LowVisibility2; } set { if (_LowVisibility2 == (int)value) return; _LowVisibility2 = (int)value; Notify("LowVisibility2"); } }
        private Brush _PriceBG;
        public Brush PriceBG { get { return _PriceBG; } set { if (_PriceBG == value) return; _PriceBG = value; Notify("PriceBG"); } }
        private Brush _PriceFG;
        public Brush PriceFG { get { return _PriceFG; } set { if (_PriceFG == value) return; _PriceFG = value; Notify("PriceFG"); } }
    }
}
