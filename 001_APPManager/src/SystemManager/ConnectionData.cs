/*
 * Holds one trade account row as bindable state. Each property pairs a private field with a setter
 * that assigns the value and calls Notify unconditionally, so setting a property to its current
 * value still raises PropertyChanged. The constructor assigns four fields directly and raises
 * nothing; the remaining fields start from their initializers.
 */
using System.ComponentModel;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One trade account (investor) row of ConnectionWindow: BrokerID may be a combined
    /// "A,B" binding, SelectBrokerID the broker chosen to log in. Status 0 not logged in,
    /// 1 logging in, 2 logged in. Every property raises PropertyChanged under its own name,
    /// so the grids re-sort and their cells follow.
    /// </summary>
    public class ConnectionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; with none, a setter just stores the
        /// value.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Writes the backing fields, not the properties, so constructing a row fires no
        /// notifications.
        /// </summary>
        public ConnectionData(string brokerID, string inventorID, string inventorName, int status)
        {
            _BrokerID = brokerID;
            _InventorID = inventorID;
            _InventorName = inventorName;
            _Status = status;
        }

        /// <summary>
        /// May hold a comma-separated binding such as "A,B"; ConnectSettingWindow splits it on
        /// commas to list the brokers.
        /// </summary>
        private string _BrokerID = "";
        public string BrokerID { get { return _BrokerID; } set { _BrokerID = value; Notify("BrokerID"); } }
        /// <summary>
        /// Empty for a single-broker row. ConnectSettingWindow.Save fills it only when BrokerID
        /// contains a comma.
        /// </summary>
        private string _SelectBrokerID = "";
        public string SelectBrokerID { get { return _SelectBrokerID; } set { _SelectBrokerID = value; Notify("SelectBrokerID"); } }
        private string _BrokerName = "";
        public string BrokerName { get { return _BrokerName; } set { _BrokerName = value; Notify("BrokerName"); } }
        private string _InventorID = "";
        public string InventorID { get { return _InventorID; } set { _InventorID = value; Notify("InventorID"); } }
        private string _InventorID_Quote = "";
        public string InventorID_Quote { get { return _InventorID_Quote; } set { _InventorID_Quote = value; Notify("InventorID_Quote"); } }
        private string _InventorName = "";
        public string InventorName { get { return _InventorName; } set { _InventorName = value; Notify("InventorName"); } }
        private int _Status = 0;
        public int Status { get { return _Status; } set { _Status = value; Notify("Status"); } }
        /// <summary>
        /// Set by ConnectSettingWindow.Save from the password box and kept on this row for the
        /// later log-in.
        /// </summary>
        private string _Password = "";
        public string Password { get { return _Password; } set { _Password = value; Notify("Password"); } }
        private string _Password_Quote = "";
        public string Password_Quote { get { return _Password_Quote; } set { _Password_Quote = value; Notify("Password_Quote"); } }
        /// <summary>
        /// ConnectSettingWindow compares this with the string "1" to show the quote account and
        /// password fields; any other value hides them.
        /// </summary>
        private string _NeedQuotePwd = "";
        public string NeedQuotePwd { get { return _NeedQuotePwd; } set { _NeedQuotePwd = value; Notify("NeedQuotePwd"); } }
        private int _AutoLogin = 0;
        public int AutoLogin { get { return _AutoLogin; } set { _AutoLogin = value; Notify("AutoLogin"); } }
        private int _AutoCheckSettlement = 0;
        public int AutoCheckSettlement { get { return _AutoCheckSettlement; } set { _AutoCheckSettlement = value; Notify("AutoCheckSettlement"); } }
        private int _AccountStatus = 0;
        public int AccountStatus { get { return _AccountStatus; } set { _AccountStatus = value; Notify("AccountStatus"); } }
        private string _AccountType = "";
        public string AccountType { get { return _AccountType; } set { _AccountType = value; Notify("AccountType"); } }
        private string _BrokerType = "";
        public string BrokerType { get { return _BrokerType; } set { _BrokerType = value; Notify("BrokerType"); } }
        private string _Level = "";
        public string Level { get { return _Level; } set { _Level = value; Notify("Level"); } }
        /// <summary>
        /// Starts true, so a row can be deleted unless a caller clears this.
        /// </summary>
        private bool _CanDelete = true;
        public bool CanDelete { get { return _CanDelete; } set { _CanDelete = value; Notify("CanDelete"); } }
        private bool _QuoteChecked = false;
        public bool QuoteChecked { get { return _QuoteChecked; } set { _QuoteChecked = value; Notify("QuoteChecked"); } }
        private bool _QuoteEnable = false;
        public bool QuoteEnable { get { return _QuoteEnable; } set { _QuoteEnable = value; Notify("QuoteEnable"); } }
    }
}
