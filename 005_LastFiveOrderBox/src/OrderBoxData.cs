/*
 * Carries the header data of an order box (product, names, strike price, trading price, call/put
 * text, end date, times and total bid and ask volumes) as bindable properties. There is no
 * constructor, so every string property starts as null and StrikePrice as zero until a caller
 * assigns them. Each setter stores the new value and raises PropertyChanged under its property's
 * own name, but returns silently when the value equals the one already held.
 */
using System.ComponentModel;

namespace LastFiveOrderBox
{
    public class OrderBoxData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires only when at least one handler is subscribed; with no subscribers a change is
        /// stored without any notification.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        string _Product;
        public string Product
        {
            get { return _Product; }
            set
            {
                // String == compares contents, so assigning an equal string built elsewhere raises
                // no event; assigning null to a never-set property is also a no-op because the
                // field is already null.
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        string _TotalBidVolume;
        public string TotalBidVolume
        {
            get { return _TotalBidVolume; }
            set
            {
                if (_TotalBidVolume == value)
                    return;
                _TotalBidVolume = value;
                Notify("TotalBidVolume");
            }
        }

        string _TotalAskVolume;
        public string TotalAskVolume
        {
            get { return _TotalAskVolume; }
            set
            {
                if (_TotalAskVolume == value)
                    return;
                _TotalAskVolume = value;
                Notify("TotalAskVolume");
            }
        }

        string _UpdateTime;
        public string UpdateTime
        {
            get { return _UpdateTime; }
            set
            {
                if (_UpdateTime == value)
                    return;
                _UpdateTime = value;
                Notify("UpdateTime");
            }
        }

        /// <summary>
        /// Starts at 0, unlike the string properties here, which start as null.
        /// </summary>
        decimal _StrikePrice = 0;
        public decimal StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // Decimal == compares numeric value, not scale, so setting 2.50m after 2.5m
                // returns here without notifying, even though the two format differently as text.
                if (_StrikePrice == value)
                    return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }

        string _TradingPrice;
        public string TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value)
                    return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
        }

        string _CallPut;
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

        string _EndDate;
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate == value)
                    return;
                _EndDate = value;
                Notify("EndDate");
            }
        }

        string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                Notify("Name");
            }
        }
        string _SecurityName;

        public string SecurityName
        {
            get { return _SecurityName; }
            set
            {
                if (_SecurityName == value)
                    return;
                _SecurityName = value;
                Notify("SecurityName");
            }
        }

        string _Time;

        public string Time
        {
            get { return _Time; }
            set
            {
                // Time and UpdateTime are separate fields with separate notifications; setting one
                // never raises the other's event.
                if (_Time == value)
                    return;
                _Time = value;
                Notify("Time");
            }
        }
    }
}
