/*
 * Holds one row of Greeks settings (product, month, model, underlying type, volatility choices,
 * interest rate and auto rate) as a bindable object whose setters raise PropertyChanged. The
 * setters assign and then notify without comparing against the old value. Two further properties
 * compute whether the underlying-type control is enabled and visible from the static
 * GreeksSettingWindow2.m_symbolType. They read it on every get, but no notification is raised when
 * that field changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace APPManager.SystemManager
{
    public class GreeksSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed in must match
        /// the property name exactly for bindings to refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _Product = "";
        /// <summary>
        /// Always returns an empty string and discards any assigned value.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        public string Product
        {
            get { return _Product; }
            // Assigns and notifies even when the new value equals the current one, so bound
            // targets refresh on every set.
            set
            {
                _Product = value;
                Notify("Product");
            }
        }


        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set
            {
                _Month = value;
                Notify("Month");
            }
        }


        private int _Model;
        public int Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                Notify("Model");
            }
        }


        private int _UnderlyingType;
        public int UnderlyingType
        {
            get { return _UnderlyingType; }
            set
            {
                _UnderlyingType = value;
                Notify("UnderlyingType");
            }
        }


        private int _AveragedVolatility;
        public int AveragedVolatility
        {
            get { return _AveragedVolatility; }
            set
            {
                _AveragedVolatility = value;
                Notify("AveragedVolatility");
            }
        }


        private int _VolatilityForCalculation;
        public int VolatilityForCalculation
        {
            get { return _VolatilityForCalculation; }
            set
            {
                _VolatilityForCalculation = value;
                Notify("VolatilityForCalculation");
            }
        }


        private double _InterestRate;
        public double InterestRate
        {
            get { return _InterestRate; }
            set
            {
                _InterestRate = value;
                Notify("InterestRate");
            }
        }


        private int _AutoRate;
        public int AutoRate
        {
            get { return _AutoRate; }
            set
            {
                _AutoRate = value;
                Notify("AutoRate");
            }
        }

        /// <summary>
        /// False only when m_symbolType is 1, true for any other value; the setter ignores its
        /// value, so bindings can only read this.
        /// </summary>
        public bool UnderlyingTypeIsEnabled
        {
            get
            {
                if (GreeksSettingWindow2.m_symbolType == 1)
                    return false;
                else return true;
            }
            set { }
        }

        /// <summary>
        /// Collapsed only when m_symbolType is 2, Visible otherwise; because no change is
        /// announced, the result is picked up only when the binding is read again.
        /// </summary>
        public System.Windows.Visibility UnderlyingTypeItemVisibility
        {
            get
            {
                if (GreeksSettingWindow2.m_symbolType == 2)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
            set { }
        }


        private object _dataobj;

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged fires during construction.
        /// </summary>
        public GreeksSettingData(string month, string product)
        {
            dataobj = this;
            _Month = month;
            _Product = product;
        }

        /// <summary>
        /// Starts out pointing back to this instance and can be replaced; setting it raises no
        /// notification.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }


    }
}
