using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// The volatility chart across strikes: self is the chart on the page (none until one is placed),
    /// canvas_middle its drawing area (strikes at its columns' edges) and m_min..m_max the volatility range its
    /// scale (ScaleChart2) shows.
    /// </summary>
    public partial class IVChart
    {
        public static IVChart self = null;
        public Canvas canvas_middle = new Canvas();
        public decimal m_min = 0;
        public decimal m_max = 0;
    }
}
