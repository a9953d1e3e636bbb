/*
 * Holds an account, a symbol and two volume values, all as strings, and implements
 * INotifyPropertyChanged so listeners are told when a property changes. Each setter stores the new
 * value and then calls Notify with that property's name. Account and Symbol start as null. Both
 * volumes start as "-".
 */
using System.ComponentModel;

namespace NewOrderBox
{
    public class CoverLockData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when no handler is
        /// attached. The name passed must match the property's name for listeners that filter on
        /// it.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        
        private string _Account = null;
        private string _Symbol = null;
        /// <summary>
        /// Both volumes start as "-" rather than null, so they read as a placeholder until a real
        /// value is assigned.
        /// </summary>
        private string _MaxLockVolumn = "-";
        private string _MAXUnLockVolumn = "-";

        public CoverLockData() { }

        public string Account
        {
            get { return _Account; }
            set
            {
                // Strings are compared by content, so assigning an equal value returns early and
                // no event fires.
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string MaxLockVolumn
        {
            get { return _MaxLockVolumn; }
            set
            {
                if (_MaxLockVolumn == value) return;
                _MaxLockVolumn = value;
                Notify("MaxLockVolumn");
            }
        }

        public string MAXUnLockVolumn
        {
            get { return _MAXUnLockVolumn; }
            set
            {
                if (_MAXUnLockVolumn == value) return;
                _MAXUnLockVolumn = value;
                Notify("MAXUnLockVolumn");
            }
        }

    }
}
