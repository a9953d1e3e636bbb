/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for PortfolioTabControl.xaml
    /// </summary>
    public partial class PortfolioTabControl : UserControl
    {
        public PortfolioTabControl()
        {
            InitializeComponent();
        }
    }
}
