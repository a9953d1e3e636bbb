using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>The P/L chart's pointer tip: its data (infoData) are shared by every chart, as the pointer is one.</summary>
    public partial class PLInfo : UserControl
    {
        public static PLInfoData infoData = new PLInfoData();

        public PLInfo()
        {
            InitializeComponent();
            DataContext = infoData;
        }
    }
}
