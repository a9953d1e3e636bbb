/*
 * Holds a price, a volatility shock and four profit-and-loss figures for data binding, raising
 * PropertyChanged when they change. Each stored decimal's setter ignores an equal value, stores
 * the new one, then notifies its own name plus every derived display property that reads it. The
 * derived strings and the visibility have no backing fields and are recomputed from the stored
 * values on each read. ClearData resets the values through the setters, so listeners hear about
 * each reset.
 */
using System.Windows;
using System.ComponentModel;

namespace OptionTrader
{
    public class PLInfoData : INotifyPropertyChanged
    {
        private decimal _Price = new decimal();
        public decimal Price
        {
            get { return _Price; }
            set
            {
                // An unchanged value returns early, so bound views are not told to refresh for
                // nothing.
                if (_Price == value)
                    return;
                _Price = value;
                Notify("Price");
            }
        }
        private decimal _VolShock = new decimal();
        public decimal VolShock
        {
            get { return _VolShock; }
            set
            {
                if (_VolShock == value)
                    return;
                _VolShock = value;
                Notify("VolShock");
                // The plus and minus strings and the visibility are computed from VolShock, so
                // without these calls bound views would keep stale text and layout.
                Notify("VolShockStringPlus");
                Notify("VolShockStringMinus");
                Notify("VolShockVisibility");
            }
        }
        public string VolShockStringPlus
        {
            // With VolShock 5 this gives "+5%" and the minus form gives "-5%".
            get { return "+" + VolShock + "%"; }
            set { }
        }
        public string VolShockStringMinus
        {
            get { return "-" + VolShock + "%"; }
            set { }
        }
        public Visibility VolShockVisibility
        {
            get
            {
                // A zero shock collapses the element, so it takes no layout space.
                return (VolShock != 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            set { }
        }
        private decimal _PLNow = new decimal();
        public decimal PLNow
        {
            get { return _PLNow; }
            set
            {
                if (_PLNow == value)
                    return;
                _PLNow = value;
                Notify("PLNow");
                Notify("PLNowString");
            }
        }

        private decimal _PLDate = new decimal();
        public decimal PLDate
        {
            get { return _PLDate; }
            set
            {
                if (_PLDate == value)
                    return;
                _PLDate = value;
                Notify("PLDate");
                Notify("PLDateString");
            }
        }

        private decimal _PLVolPlus = new decimal();
        public decimal PLVolPlus
        {
            get { return _PLVolPlus; }
            set
            {
                if (_PLVolPlus == value)
                    return;
                _PLVolPlus = value;
                Notify("PLVolPlus");
                Notify("PLVolPlusString");
            }
        }

        private decimal _PLVolMinus = new decimal();
        public decimal PLVolMinus
        {
            get { return _PLVolMinus; }
            set
            {
                if (_PLVolMinus == value)
                    return;
                _PLVolMinus = value;
                Notify("PLVolMinus");
                Notify("PLVolMinusString");
            }
        }

        public string PLNowString
        {
            // Only a positive value gets "+", since decimal formatting already puts "-" on
            // negatives. For example, 12.5 gives "+12.5", -3 gives "-3" and 0 gives "0".
            get { return (PLNow > 0 ? "+" : "") + PLNow; }
            set { }
        }
        public string PLDateString
        {
            get { return (PLDate > 0 ? "+" : "") + PLDate; }
            set { }
        }
        public string PLVolPlusString
        {
            get { return (PLVolPlus > 0 ? "+" : "") + PLVolPlus; }
            set { }
        }
        public string PLVolMinusString
        {
            get { return (PLVolMinus > 0 ? "+" : "") + PLVolMinus; }
            set { }
        }     

        public event PropertyChangedEventHandler PropertyChanged;

        public void ClearData()
        {
            // These assignments go through the setters, so only values that were not already zero
            // raise notifications.
            Price = 0;
            VolShock = 0;
            PLNow = 0;
            PLDate = 0;
            PLVolPlus = 0;
            PLVolMinus = 0;
        }

        protected void Notify(string propName)
        {
            // With no subscribers the event is null, and this check skips raising it.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
