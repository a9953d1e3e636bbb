using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for PortfolioView.xaml
    /// </summary>
    public partial class PortfolioView : UserControl
    {
        public PortfolioView()
        {
            // InitializeComponent builds the XAML content; controls declared there are unusable
            // before this call.
            InitializeComponent();
        }
    }
}
