/*
 * Asks for the trade password of one broker account. OK takes the MD5 hash of the password's UTF-8
 * bytes, Base64-encodes it, publishes "account;hash" on CHECK_TRADE_PASSWORD and closes without
 * waiting for the answer. Closing also removes the window from
 * MainContent.list_TradePasswordWindow.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// 券商帳號的交易密碼：以 Base64(MD5) 交給核心檢查 (主題 CHECK_TRADE_PASSWORD，帳號;密碼)，
    /// 結果由 CHECK_TRADE_PASSWORD_UPDATE 回來。
    /// </summary>
    public partial class TradePasswordWindow : Window
    {
        private string broker_account = "";

        public TradePasswordWindow()
        {
            InitializeComponent();
        }

        public string m_broker_account
        {
            get { return broker_account; }
            // Set this before OK. It supplies both the displayed account and the account sent with
            // the hash.
            set { broker_account = value; text_account.Text = value; }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text_password.Password)));
            MainContent.memberAPI.TopicPublish("CHECK_TRADE_PASSWORD", 0, broker_account + ";" + hash, "");
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MainContent.list_TradePasswordWindow.Remove(this);
        }
    }
}
