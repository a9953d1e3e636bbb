/*
 * Checks the two password boxes and closes with DialogResult true only when they match and are not
 * empty. Otherwise it shows an error and the window stays open.
 */
using System.Windows;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>Asks twice for the screen-lock password; Setting stores its Base64 MD5.</summary>
    public partial class SetPasswordWindow : Window
    {
        public SetPasswordWindow()
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty first box fails even when the second is empty too, so a blank password is
            // never accepted.
            if (text_password1.Password == "" || text_password1.Password != text_password2.Password)
            {
                text_error.Text = Func.GetResource("SM.k150", "The passwords do not match.").ToString();
                return;
            }
            DialogResult = true;
        }
    }
}
