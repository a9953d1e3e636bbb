using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// The maximum-pain chart: self is the chart on the page (none until one is placed), calcPainTimer the
    /// timer that works its values out again (the board restarts it when a new chain is loaded), canvas_middle
    /// its drawing area (one column per strike) and m_max the largest pain value its scale (ScaleChart2) shows.
    /// </summary>
    public partial class MaximumPainChart
    {
        public static MaximumPainChart self = null;
        public System.Threading.Timer calcPainTimer = null;
        public Canvas canvas_middle = new Canvas();
        public decimal m_max = 0;
    }
}
