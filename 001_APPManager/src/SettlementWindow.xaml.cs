/*
 * Shows one broker account's settlement statement fetched from the core and, on confirm, publishes
 * SettlementConfirmed with the account before closing. dict_win maps an account to its open
 * window: the constructor registers the window and Closed removes it.
 */
using I4Framework;
using System.Collections.Generic;
using System.Windows;

namespace APPManager
{
    /// <summary>券商帳號的結算單 (核心的 Settlement.帳號 資料)；確認後關閉，並通知核心已確認 (SettlementConfirmed)</summary>
    public partial class SettlementWindow : Window
    {
        public static Dictionary<string, SettlementWindow> dict_win = new Dictionary<string, SettlementWindow>();
        private readonly string broker_account;

        public SettlementWindow(string broker_account)
        {
            InitializeComponent();
            this.broker_account = broker_account;
            Title = "Settlement " + broker_account;
            string text = MainContent.memberAPI.GetGeneralService("Settlement." + broker_account);
            // An empty reply from the core shows the localized "no statement" text instead.
            text_settlement.Text = text != "" ? text : Func.GetResource("APPM.k1901", "No settlement statement.").ToString();
            dict_win[broker_account] = this;
        }

        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            MainContent.memberAPI.TopicPublish("SettlementConfirmed", 0, broker_account, "");
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            dict_win.Remove(broker_account);
        }
    }
}
