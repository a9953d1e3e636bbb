/*
 * The creator fills the public fields before the row is shown, and the Loaded handler copies them
 * into the two text blocks. Changing a field after the row has loaded does not update the display
 * until the next Loaded. Deletion is gated by a confirmation dialog, and any exception along the
 * way is logged at FATAL instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One trade account row of TradeAccount (page3): stackPanel1 holds the logged-in rows,
    /// stackPanel2 the others. In delete mode a row with canDelete shows image_delete.
    /// </summary>
    public partial class AccountListItem : UserControl
    {
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        public string password = "";
        public int status = 0;
        public bool canDelete = true;
        public string BrokerType = "";

        public AccountListItem()
        {
            InitializeComponent();
            Loaded += AccountListItem_Loaded;
        }

        private void AccountListItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded event, not only the first.
            text1.Text = account + " (" + accountName + ")";
            text2.Text = brokerName;
        }

        /// <summary>
        /// Removes the account from the member, as ConnectionWindow's delete does, and tells the
        /// other clients with topic App_TradeAccountUpdate 2.
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow dialogWindow = new DialogWindow(35, true, "", "", true);
                dialogWindow.ShowDialog();
                // Only an explicit OK (DialogResult true) deletes; closing the dialog any other
                // way keeps the account.
                if (dialogWindow.DialogResult == true)
                {
                    MainContent.memberAPI.RemoveTradeAccount(brokerID, account);
                    Func.SystemLogger(Define.LogStatus.API, this, "memberAPI.RemoveTradeAccount BrokerID=" + brokerID + " InvestorID=" + account);
                    // The payload is a compact one-element array such as
                    // [{"BrokerID":"B1","InventorID":"A1","InventorName":"N","Status":0}], with
                    // the key names kept as spelled here.
                    JArray jarr = new JArray();
                    JObject jobj = new JObject();
                    jobj["BrokerID"] = brokerID;
                    jobj["InventorID"] = account;
                    jobj["InventorName"] = accountName;
                    jobj["Status"] = 0;
                    jarr.Add(jobj);
                    // result is passed by ref for the reply and is not read afterwards.
                    object result = "";
                    MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 2, jarr.ToString(Formatting.None), ref result);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
