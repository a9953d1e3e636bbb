/*
 * Lists the logged-in trade accounts, one row per broker-group/account pair. On OK it stores the
 * chosen pair and its label in the two public fields, then closes with DialogResult true, so a
 * caller reads them once ShowDialog returns. With no row selected, OK does nothing and the window
 * stays open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Picks one of the logged-in trade accounts (TradeAccount.hash_trade_account) for the risk
    /// and rollover settings: select_broker_acc is "group-account" (the broker's group from
    /// TradeAccountAPI.GetBrokerGroup), select_account_name "account (name)".
    /// </summary>
    public partial class SelectTradeAlertAccountWindow : Window
    {
        public string select_broker_acc = "";
        public string select_account_name = "";

        public SelectTradeAlertAccountWindow()
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            List<string> added = new List<string>();
            // The keys and each account list are copied with ToList first, so the loops run over
            // snapshots of the shared table.
            foreach (string key in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
            {
                foreach (string value in ((List<string>)TradeAccount.hash_trade_account[key]).ToList())
                {
                    // Account,AccountName,AccountType,Status,BrokerID
                    string[] fields = value.Split(',');
                    string group = MainContent.TradeAccountAPI.GetBrokerGroup(fields[4]);
                    // A broker with no group keeps its broker ID as the prefix. Broker B1 with no
                    // group and account 77 gives the tag "B1-77"; two brokers of group G with
                    // account 77 both give "G-77".
                    string broker_acc = (group == "" ? fields[4] : group) + "-" + fields[0];
                    // The first row for a tag wins, and later ones, such as the same account under
                    // another broker of the same group, are skipped.
                    if (added.Contains(broker_acc))
                        continue;
                    added.Add(broker_acc);
                    listBox.Items.Add(new ListBoxItem { Content = fields[0] + " (" + fields[1] + ")", Tag = broker_acc });
                }
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listBox.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            select_broker_acc = item.Tag.ToString();
            // The stored name is the whole shown text "account (name)", not the name alone.
            select_account_name = item.Content.ToString();
            DialogResult = true;
        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btn_ok_Click(sender, e);
        }
    }
}
