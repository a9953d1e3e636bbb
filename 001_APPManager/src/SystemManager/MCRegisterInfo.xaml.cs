using System.Windows;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>The MultiCharts registration of the logged-in member: the member ID and the MultiCharts folders found (32/64-bit).</summary>
    public partial class MCRegisterInfo : Window
    {
        public MCRegisterInfo()
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            text_member.Text = MainContent.login_id;
            text_mc32.Text = "32-bit: " + (MainContent.mc_root32 == "" ? "-" : MainContent.mc_root32);
            text_mc64.Text = "64-bit: " + (MainContent.mc_root64 == "" ? "-" : MainContent.mc_root64);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
