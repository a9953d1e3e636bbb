/*
 * Holds the editable fields of an order as bindable properties. Each setter stores the new value
 * and announces it through PropertyChanged under the property's own name, so bound views refresh,
 * while assigning an equal value changes nothing and raises no event.
 */
using System.ComponentModel;

namespace OptionTrader
{
    public class EditOrderData : INotifyPropertyChanged
    {

        #region Property
        private string _StrikePrice;
        private string _Contract;
        private int _OrderType;
        private int _TimeInForce;
        private string _Price;
        private int _Qty;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached, so setting properties
        /// before any binding exists is silent.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // String == compares content, so assigning "100" over "100" is a no-op.
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }
        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value) return;
                _Contract = value;
                Notify("Contract");
            }
        }
        /// <summary>
        /// Any int is stored and announced; no range check happens here.
        /// </summary>
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
            }
        }
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }
        /// <summary>
        /// Kept as unparsed text, so null, empty or non-numeric strings are accepted.
        /// </summary>
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }
        public int Qty
        {
            get { return _Qty; }
            set
            {
                // Zero and negative quantities pass through unchecked.
                if (_Qty == value) return;
                _Qty = value;
                Notify("Qty");
            }
        }
        #endregion
    }
}
