/*
 * Holds one row of trade-account data for a bindable table. Each settable property stores its
 * value and raises a change notification so bound views refresh. The status property stores a raw
 * code but returns a localized resource string.
 */
using System;
using System.ComponentModel;

namespace APPManager.SystemManager
{
    public class tableItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached;
        /// each setter passes its own property name.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public string RowTitle
        {
            // RowTitle always reads as an empty string, and its setter discards the value without
            // notifying.
            get { return ""; }
            set { }
        }

        private string _tradeAccount = null;
        private string _tradeAccountName = null;
        private string _type = null;
        private string _status = null;

        public string type
        {
            get { return _type; }
            set
            {
                _type = value;
                Notify("type");
            }
        }

        public string tradeAccount
        {
            get { return _tradeAccount; }
            set
            {
                _tradeAccount = value;
                Notify("tradeAccount");
            }
        }

        public string tradeAccountName
        {
            get { return _tradeAccountName; }
            set
            {
                _tradeAccountName = value;
                Notify("tradeAccountName");
            }
        }

        public string status
        {
            get
            {
                // Only the exact code "2" maps to resource SM.k1191; any other stored value,
                // including null or "1", maps to SM.k1192.
                if (_status == "2")
                {
                    return I4Framework.Func.GetResource("SM.k1191", null).ToString();
                }
                else
                {
                    return I4Framework.Func.GetResource("SM.k1192", null).ToString();
                }
            }
            set
            {
                _status = value;
                Notify("status");
            }
        }


        /// <summary>
        /// Assigns the backing fields directly, so construction raises no PropertyChanged events.
        /// </summary>
        public tableItem(
            string s_tradeAccount, string s_tradeAccountName, string s_type, string s_status)
        {
            _tradeAccount = s_tradeAccount;
            _tradeAccountName = s_tradeAccountName;
            _type = s_type;
            _status = s_status;
        }
    }
}
