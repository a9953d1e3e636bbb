/*
 * Changes a password in two stages. OK checks that the new password is non-empty and typed the
 * same twice, then calls TradeAccountAPI or memberAPI with both passwords encoded according to the
 * type. The button is re-enabled only on a negative return or an exception; otherwise the dialog
 * waits. The outcome arrives later through ChangePwdResult, which the constructor registers and
 * the Closed handler unregisters; the handler closes the dialog on success or shows the returned
 * text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// Changes a password. Type 0: a trade account's, m_broker_account "BrokerName:BrokerID-Account",
    /// the passwords encoded per character with memberAPI.IceEncode as at log-in. Type 1 (or
    /// DialogType.ChangePassword): the member's, m_broker_account "TradeBrokerID-ID", the passwords
    /// as Base64 MD5 as at log-in. The result comes back as topic PASSWORD_UPDATE
    /// ("account,kind,message,0" on success), which MainContent hands on as message ChangePwdResult.
    /// </summary>
    public partial class DialogWindow_ChangePassword : Window
    {
        private readonly int m_type;
        private string broker_account = "";

        public DialogWindow_ChangePassword(int type, bool setOwner)
        {
            InitializeComponent();
            m_type = type;
            // The main window becomes the owner only once it is loaded, since WPF cannot set as
            // owner a window that has not been shown.
            if (setOwner && Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                Owner = Application.Current.MainWindow;
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            Func.RegisterMessage(this, "ChangePwdResult");
            Closed += (s, e) => Func.UnRegisterMessage(this, "ChangePwdResult");
        }

        /// <summary>
        /// Every DialogType value maps to type 1, the member password; the argument itself is not
        /// read.
        /// </summary>
        public DialogWindow_ChangePassword(DialogWindow.DialogType type, bool setOwner)
            : this(1, setOwner)
        {
        }

        public string m_broker_account
        {
            get { return broker_account; }
            set { broker_account = value; text_account.Text = value; }
        }

        /// <summary>"BrokerID-Account" without the broker name in front.</summary>
        private string Account
        {
            // Drops everything up to and including the first ':'. With no ':', IndexOf gives -1
            // and the whole string is kept: "Name:B1-123" becomes "B1-123", and "T1-abc" stays as
            // it is.
            get { return broker_account.Substring(broker_account.IndexOf(':') + 1); }
        }

        private static string IceEncode(string password)
        {
            // Each character is encoded on its own and the codes are joined with '|', so "ab"
            // yields two codes with one '|' between them. Convert.ToSByte throws for characters
            // above 127, and btn_ok_Click's catch logs that.
            return string.Join("|", password.Select(c => MainContent.memberAPI.IceEncode(Convert.ToSByte(c))));
        }

        private static string MD5Base64(string password)
        {
            return Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (text_new.Password == "" || text_new.Password != text_confirm.Password)
                {
                    text_error.Text = Func.GetResource("SM.k150", "The new passwords do not match.").ToString();
                    return;
                }
                text_error.Text = "";
                // Stays disabled while a request is pending, so a second click cannot send another
                // one.
                btn_ok.IsEnabled = false;
                int ret;
                if (m_type == 0)
                {
                    string account = Account;
                    // Splits at the first '-', so "B1-123" gives broker "B1" and account "123",
                    // and any further '-' stays in the account part.
                    int at = account.IndexOf('-');
                    ret = MainContent.TradeAccountAPI.ChangeAccountPassword(account.Substring(0, at), account.Substring(at + 1), IceEncode(text_old.Password), IceEncode(text_new.Password));
                }
                else
                {
                    ret = MainContent.memberAPI.ChangePassword(Account, MD5Base64(text_old.Password), MD5Base64(text_new.Password));
                }
                Func.SystemLogger(Define.LogStatus.INFO, this, "[ChangePassword] type=" + m_type + " account=" + Account + " ret=" + ret);
                // A return of zero or more leaves OK disabled and the dialog open; closing then
                // waits for ChangePwdResult.
                if (ret < 0)
                {
                    btn_ok.IsEnabled = true;
                    text_error.Text = Func.GetResource("SM.k151", "The password was not changed.").ToString();
                }
            }
            catch (Exception ex)
            {
                btn_ok.IsEnabled = true;
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>ChangePwdResult: "account,kind,message,result"; result "0" closes the dialog, else its message is shown.</summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType type, object data, object group)
        {
            // A null message becomes an empty string, which splits into one field and is ignored,
            // as is a result for any other account.
            string[] fields = (data ?? "").ToString().Split(',');
            if (fields.Length < 4 || fields[0].Trim() != Account)
                return;
            // Control updates and DialogResult are marshalled onto the window's Dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (fields[3].Trim() == "0")
                {
                    DialogResult = true;
                }
                else
                {
                    btn_ok.IsEnabled = true;
                    text_error.Text = fields[2];
                }
            }));
        }
    }
}
