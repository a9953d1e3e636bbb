/*
 * Blocks the program when it runs in a virtual machine (type 0) or a remote desktop (any other
 * type) until the member's password is entered again. OK compares the Base64 MD5 of the typed
 * password with Common.pwd_md5. Only a match sets verified, which is the one thing that lets the
 * window close; Exit shuts the whole system down instead.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace APPManager
{
    /// <summary>
    /// 虛擬機 (type 0) 或遠端桌面 (type 1) 執行時的驗證：再輸入一次會員密碼才能繼續，否則結束系統。
    /// imageKey 為核心提供的圖片檔 (Images\imageKey.png)。
    /// </summary>
    public partial class RemoteVirtualAuthWindow : Window
    {
        private bool verified = false;

        public RemoteVirtualAuthWindow(int type, string imageKey = "")
        {
            InitializeComponent();
            text_msg.Text = type == 0 ? "The system runs in a virtual machine. Please enter your password to continue."
                                      : "The system runs in a remote desktop session. Please enter your password to continue.";
            if (imageKey != "")
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images\\" + imageKey + ".png", System.Drawing.Imaging.ImageFormat.Png, true);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text_password.Password)));
            // An empty stored hash never matches, so with no stored hash the only way out is Exit.
            if (Common.pwd_md5 != "" && hash == Common.pwd_md5)
            {
                // verified is set before DialogResult because setting DialogResult closes the
                // window, and Window_Closing would otherwise cancel that close.
                verified = true;
                DialogResult = true;
            }
            else
            {
                text_password.Password = "";
                text_error.Text = Func.GetResource("ErrorMsg.k02", "Wrong password").ToString();
            }
        }

        private void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            MainContent.self.CloseSystem(true, false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every close attempt, including the title-bar close button, is cancelled until
            // verified is true.
            e.Cancel = !verified;
        }
    }
}
