using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The detail of one trade account row of page3 (accountListItem): TradeAccount refreshes it
    /// while it shows the row whose status changes. No file opens it in this launcher's layout.
    /// </summary>
    public class AccountInfoPage : UserControl
    {
        public static AccountInfoPage self = null;
        public AccountListItem accountListItem = null;
        public int status = 0;
        public string brokerID = "";
        public string brokerName = "";
        public string BrokerType = "";
        private readonly TextBlock text = new TextBlock();

        public AccountInfoPage()
        {
            self = this;
            Content = text;
        }

        public void UpdateAccountInfo(bool isFirst)
        {
            string account = accountListItem == null ? "" : accountListItem.account + " (" + accountListItem.accountName + ")";
            text.Text = brokerName + "  " + account + "  " + (status == 2 ? Func.GetResource("SM.k143", "Logged in") : status == 1 ? Func.GetResource("SM.k145", "Logging in") : Func.GetResource("SM.k144", "Not Logged in"));
        }
    }
}
