/*
 * Bindable data for a price row, holding quantity text, font size and bid and offer display
 * strings. Each property raises PropertyChanged only when its value actually changes.
 */
using System.ComponentModel;

namespace FastOrderBox
{
    public class OrderData : INotifyPropertyChanged
    {
        /// <summary>
        /// Quantity text starts as "1" and font size as 13.
        /// </summary>
        private string _Qty = "1";
        private int _Fontsize = 13;
        private string _OfferShow;
        private string _BidShow;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; the names passed in must match the property
        /// names or bound controls will not update.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public string btn_ShowQty
        {
            get { return this._Qty; }
            set
            {
                // An equal value returns early, so assigning the same value raises no event; the
                // other setters work the same way.
                if (this._Qty == value)
                    return;
                this._Qty = value;
                Notify("btn_ShowQty");
            }
        }

        public int btn_Fontsize
        {
            get { return this._Fontsize; }
            set
            {
                if (this._Fontsize == value)
                    return;
                this._Fontsize = value;
                Notify("btn_Fontsize");
            }
        }

        public string BidShow
        {
            get { return this._BidShow; }
            set
            {
                if (this._BidShow == value)
                    return;
                this._BidShow = value;
                Notify("BidShow");
            }
        }
        public string OfferShow
        {
            get { return this._OfferShow; }
            set
            {
                if (this._OfferShow == value)
                    return;
                this._OfferShow = value;
                Notify("OfferShow");
            }
        }
    }
}
