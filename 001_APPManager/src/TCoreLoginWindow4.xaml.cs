/*
 * Logs the member in to the trading core through MainContent.self.TCoreLogin. It uses either the
 * typed ID and password, or the remembered password values when the password box is empty and
 * remembering applies to the typed ID. On load it may log in at once, from external login values
 * or from auto login. Closing hides the window once a member is logged in, and otherwise shuts the
 * system down.
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// 會員登入視窗 (各版本共用)：以帳號與密碼向交易核心登入，錯誤訊息與按鈕狀態繫結 Common.loginData。
    /// 關閉此視窗即結束系統。
    /// </summary>
    public partial class TCoreLoginWindow4 : Window
    {
        public TCoreLoginWindow4()
        {
            InitializeComponent();
            DataContext = Common.loginData;
            Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "Log in")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
            // The ID is prefilled only when RememberID is "1". The check box then mirrors whether
            // an ID was filled.
            text_id.Text = Func.GetAppCommonProperty("RememberID", "0").ToString() == "1" ? Func.GetAppCommonProperty("MemberID", "").ToString() : "";
            checkBox_saveid.IsChecked = text_id.Text != "";
        }

        /// <summary>外部登入參數 (id[,]pwd) 時直接登入；設定自動登入 (且記住密碼) 時以記住的密碼登入</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both automatic logins run only while no member is logged in (login_id empty).
            if (MainContent.extern_login && MainContent.login_id == "")
            {
                text_id.Text = MainContent.extern_id;
                text_password.Password = MainContent.extern_pwd;
                btn_login_Click(null, null);
            }
            else if (MainContent.login_id == "" && Func.GetAppCommonProperty("AutoLogin", "0").ToString() == "1" && RememberedPassword != "")
            {
                btn_login_Click(null, null);
            }
        }

        /// <summary>記住的密碼 (Base64 MD5)：記住密碼且帳號為記下的帳號時</summary>
        private string RememberedPassword
        {
            get
            {
                string id = text_id.Text.Trim();
                // Returns "" unless RememberPwd is "1" and the typed ID is non-empty and equal to
                // the saved MemberID.
                if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() != "1" || id == "" || id != Func.GetAppCommonProperty("MemberID", "").ToString())
                    return "";
                return Func.GetAppCommonProperty("MemberPwd", "").ToString();
            }
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            string id = text_id.Text.Trim();
            // The remembered path neither saves MemberID nor updates RememberID.
            if (text_password.Password == "" && RememberedPassword != "")
            {
                MainContent.self.TCoreLogin(id, "", RememberedPassword, Func.GetAppCommonProperty("MemberPwd2", "").ToString());
                return;
            }
            if (id == "" || text_password.Password == "")
            {
                Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k01", "Please enter the ID and password").ToString();
                return;
            }
            Func.SetAppCommonProperty("MemberID", id);
            Func.SetAppCommonProperty("RememberID", checkBox_saveid.IsChecked == true ? "1" : "0");
            // The password box is cleared only on a positive result, so a failed attempt keeps it
            // for retry.
            if (MainContent.self.TCoreLogin(id, text_password.Password) > 0)
                text_password.Password = "";
        }

        private void text_password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btn_login_Click(null, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MainContent.login_id != "")
            {
                e.Cancel = true;
                Hide();
                return;
            }
            // Closing is always cancelled. The system shutdown is left to CloseSystem.
            e.Cancel = true;
            MainContent.self.CloseSystem(true, false);
        }
    }
}
