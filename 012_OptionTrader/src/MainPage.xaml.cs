using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>The option page: the component the host shows for the app (AppFiles\OptionTrader\Host.exe.config).</summary>
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
