/*
 * Keeps one row's display state (price text, bid and ask volumes and ratios, colour codes and a
 * hand cursor). Each setter raises PropertyChanged, named after its property, when it stores a new
 * value. A setter given the value already held returns without notifying.
 */
using System.ComponentModel;

namespace LastFiveOrderBox
{
    public class LastFiveData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; the name passed must match the
        /// property name for listeners to pick the change up.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public LastFiveData(string price, int pricefg)
        {
            _Price = price; _PriceFG = pricefg; _PriceBG = 0;
            _Cursor = System.Windows.Input.Cursors.Hand;
            // dataobj starts out referring to the row itself.
            _dataobj = this;
        }

        /// <summary>
        /// Always reads empty; assignments are dropped.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        string _Price;

        public string Price
        {
            // A stored "-" reads as "0.0", yet the setter compares the stored text, so assigning
            // "0.0" over "-" still notifies although the read value stays "0.0".
            get { if (_Price == "-") return "0.0"; return _Price; }
            set
            {
                if (_Price == value)
                    return;
                _Price = value;
                Notify("Price");
            }
        }

        /// <summary>
        /// NaN never equals itself, so assigning double.NaN notifies on every set, even when NaN is
        /// already held.
        /// </summary>
        double _BidRatio = 0;
        public double BidRatio
        {
            get { return _BidRatio; }
            set
            {
                if (_BidRatio == value)
                    return;
                _BidRatio = value;
                Notify("BidRatio");
            }
        }

        double _AskRatio = 0;
        public double AskRatio
        {
            get { return _AskRatio; }
            set
            {
                if (_AskRatio == value)
                    return;
                _AskRatio = value;
                Notify("AskRatio");
            }
        }

        string _BidVolume;

        public string BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value)
                    return;
                _BidVolume = value;
                Notify("BidVolume");
            }
        }

        string _AskVolume;

        public string AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value)
                    return;
                _AskVolume = value;
                Notify("AskVolume");
            }
        }

        int _PriceFG = 0;
        public int PriceFG
        {
            get { return _PriceFG; }
            set { if (_PriceFG == value) return; _PriceFG = value; Notify("PriceFG"); }
        }

        int _PriceBG = 0;
        public int PriceBG
        {
            get { return _PriceBG; }
            set { if (_PriceBG == value) return; _PriceBG = value; Notify("PriceBG"); }
        }

        System.Windows.Input.Cursor _Cursor;
        public System.Windows.Input.Cursor Cursor
        {
            get { return _Cursor; }
            set { if (_Cursor == value) return; _Cursor = value; Notify("Cursor"); }
        }

        object _dataobj;

        public object dataobj
        {
            get { return _dataobj; }
            // This setter neither compares nor notifies, so reassigning dataobj raises no event.
            set { _dataobj = value; }
        }
    }
}
