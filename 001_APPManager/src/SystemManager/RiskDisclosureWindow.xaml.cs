using System.IO;
using System.Windows;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The trading risk disclosure: the text of RiskDisclosure_&lt;culture&gt;.txt beside the program
    /// (type 1, from the help page), else the resource SM.RiskDisclosure.
    /// </summary>
    public partial class RiskDisclosureWindow : Window
    {
        public RiskDisclosureWindow(int type)
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            string file = Func.LocalPath(Prop.AppRootPath + "RiskDisclosure_" + Prop.AppCulture + ".txt");
            text_content.Text = File.Exists(file) ? File.ReadAllText(file) : Func.GetResource("SM.RiskDisclosure", "").ToString();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
