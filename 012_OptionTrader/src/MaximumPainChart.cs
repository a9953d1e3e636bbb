namespace OptionTrader
{
    /// <summary>
    /// The maximum-pain chart: self is the chart on the page (none until one is placed), calcPainTimer the
    /// timer that works its values out again (the board restarts it when a new chain is loaded).
    /// </summary>
    public partial class MaximumPainChart
    {
        public static MaximumPainChart self = null;
        public System.Threading.Timer calcPainTimer = null;
    }
}
