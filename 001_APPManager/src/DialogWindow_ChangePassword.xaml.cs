using System.Windows;

namespace APPManager
{
    /// <summary>
    /// 變更帳號 (券商-帳號) 的密碼：舊密碼、新密碼交給核心 (主題 ChgPWD，帳號;舊;新)，
    /// 結果由 ChgPWD_Result 回來。開著時主視窗不會被叫出 (MainContent.dict_changePwd_win)。
    /// </summary>
    public partial class DialogWindow_ChangePassword : Window
    {
        private readonly string broker_account;

        public DialogWindow_ChangePassword(string broker_account)
        {
            InitializeComponent();
            this.broker_account = broker_account;
            text_account.Text = broker_account;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (text_new.Password == "" || text_new.Password != text_confirm.Password)
            {
                text_error.Text = "The new passwords do not match.";
                return;
            }
            MainContent.memberAPI.TopicPublish("ChgPWD", 0, broker_account + ";" + text_old.Password + ";" + text_new.Password, "");
            DialogResult = true;
        }
    }
}
