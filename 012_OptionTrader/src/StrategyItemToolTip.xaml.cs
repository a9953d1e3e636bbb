using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>The strategy tile's tool tip: the strategy's title and its description.</summary>
    public partial class StrategyItemToolTip : UserControl
    {
        public StrategyItemToolTip()
        {
            InitializeComponent();
        }
    }
}
