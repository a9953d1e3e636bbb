/*
 * Holds one trading account's identifier, name and broker ID as strings for data binding, raising
 * PropertyChanged through Notify whenever a setter stores a different value. The three-argument
 * constructor also builds a combined display label from the account and name; nothing else in the
 * class derives that label afterwards.
 */
namespace Q7_Trade
{
    using System.ComponentModel;



    public class AccountData : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Sets three text fields to empty, while AccountDisplay keeps the default null until
        /// something assigns it.
        /// </summary>
        public AccountData()
        {
            this._Account = "";
            this._AccountName = "";
            this._BrokerID = "";
        }

        public AccountData(string account,string accountname,string brokerid)
        {
            this._Account = account;
            this._AccountName = accountname;
            this._BrokerID =brokerid;
            // The label is composed once here, e.g. account "A100" and name "Main" give "A100
            // (Main)"; later changes to Account or AccountName do not rebuild it.
            this._AccountDisplay =this._Account +" ("+ this._AccountName +")";
        }

        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (this._Account == value) return;
                _Account = value;
                Notify("Account");
                
            }
        }
        private string _Account;

        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (this._AccountName == value) return;
                _AccountName = value;
                Notify("AccountName");

            }
        }
        private string _AccountName;

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (this._BrokerID == value) return;
                _BrokerID= value;
                Notify("BrokerID");

            }
        }
        private string _BrokerID;

        public string AccountDisplay
        {
            get
            {
                return _AccountDisplay;
            }
            set
            {
                if (this._AccountDisplay == value) return;
                _AccountDisplay = value;
                Notify("AccountDisplay");

            }
        }
        private string _AccountDisplay;

    }


}
