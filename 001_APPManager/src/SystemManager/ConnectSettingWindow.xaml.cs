/*
 * Edits one ConnectionData row in place. The constructor lists the parts of the comma-separated
 * BrokerID, preselects SelectBrokerID or else the first part, and shows the quote fields only when
 * NeedQuotePwd is "1". It checks Remember when MainContent's list holds the key "broker-account".
 * Save writes the inputs back to the row and adds or removes that key, persisting the list on each
 * change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Connection setting of one trade account row: the broker to log in with (one part of a
    /// combined BrokerID), the password (and quote account and password where the broker needs
    /// them) and whether the password is remembered. OK keeps them on the row; Log in (shown by
    /// ConnectionWindow when no password is known) also logs the account in.
    /// </summary>
    public partial class ConnectSettingWindow : Window
    {
        private readonly ConnectionData data;

        public ConnectSettingWindow(ConnectionData data)
        {
            InitializeComponent();
            this.data = data;
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;

            text_account.Text = data.InventorID + " (" + data.InventorName + ")";
            // Each part becomes an item with the raw ID in Tag and the name from
            // TradeAccount.dict_broker_name, falling back to the ID. "A,B" gives two items; a
            // single ID gives one.
            foreach (string broker in data.BrokerID.Split(','))
            {
                string name = TradeAccount.dict_broker_name.ContainsKey(broker) ? TradeAccount.dict_broker_name[broker] : broker;
                comboBox_broker.Items.Add(new ComboBoxItem { Content = name, Tag = broker });
            }
            string selected = string.IsNullOrEmpty(data.SelectBrokerID) ? data.BrokerID.Split(',')[0] : data.SelectBrokerID;
            // FirstOrDefault yields null when the saved choice is no longer among the parts, and
            // the next lines then pick the first item.
            comboBox_broker.SelectedItem = comboBox_broker.Items.Cast<ComboBoxItem>().FirstOrDefault(i => i.Tag.ToString() == selected);
            if (comboBox_broker.SelectedItem == null && comboBox_broker.Items.Count > 0)
                comboBox_broker.SelectedIndex = 0;

            Visibility quote = data.NeedQuotePwd == "1" ? Visibility.Visible : Visibility.Collapsed;
            title_quoteID.Visibility = text_quoteID.Visibility = title_quotePwd.Visibility = text_quotePwd.Visibility = quote;
            text_quoteID.Text = data.InventorID_Quote;
            // The key uses the broker selected now, so for a combined binding the remember state
            // is kept per broker, e.g. "B1-12345".
            checkBox_remember.IsChecked = MainContent.list_broker_acc_remember_pwd.Contains(SelectedBroker + "-" + data.InventorID);
        }

        /// <summary>
        /// Returns the Tag of the selected item, or the first part of BrokerID when nothing is
        /// selected.
        /// </summary>
        private string SelectedBroker
        {
            get
            {
                ComboBoxItem item = comboBox_broker.SelectedItem as ComboBoxItem;
                return item == null ? data.BrokerID.Split(',')[0] : item.Tag.ToString();
            }
        }

        /// <summary>Keeps the choices on the row and the remember list.</summary>
        private void Save()
        {
            // A single-broker row keeps SelectBrokerID empty; only a combined "A,B" row records
            // the choice.
            data.SelectBrokerID = data.BrokerID.Contains(",") ? SelectedBroker : "";
            data.Password = text_password.Password;
            data.InventorID_Quote = text_quoteID.Text;
            data.Password_Quote = text_quotePwd.Password;
            string key = SelectedBroker + "-" + data.InventorID;
            // The list is saved only when its membership actually changes, so pressing OK again
            // with the same setting writes nothing.
            if (checkBox_remember.IsChecked == true && !MainContent.list_broker_acc_remember_pwd.Contains(key))
            {
                MainContent.list_broker_acc_remember_pwd.Add(key);
                MainContent.SaveTradeAccountRememberPwd();
            }
            else if (checkBox_remember.IsChecked != true && MainContent.list_broker_acc_remember_pwd.Contains(key))
            {
                MainContent.list_broker_acc_remember_pwd.Remove(key);
                MainContent.SaveTradeAccountRememberPwd();
                MainContent.TradeAccountAPI.ResetAccountPassword(SelectedBroker, data.InventorID);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Save();
            DialogResult = true;
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            // Log in with an empty password does nothing, and the window stays open.
            if (text_password.Password == "")
                return;
            Save();
            // Save runs first, so DoLogInOut receives the row with the new password and broker
            // already set.
            DialogResult = true;
            if (ConnectionWindow.self != null)
                ConnectionWindow.self.DoLogInOut(data);
        }
    }
}
