/*
 * Holds the maximum-pain legend's two prices in one static PainInfoData, whose setters raise
 * PropertyChanged only when a value really changes.
 */
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>The maximum-pain chart's legend: its data (PainInfo.infoData) are the target's price and yesterday's close.</summary>
    public partial class PainInfo
    {
        /// <summary>
        /// One static instance, so every reader and writer shares these two prices.
        /// </summary>
        public static PainInfoData infoData = new PainInfoData();
    }

    public class PainInfoData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private decimal _TargetPrice;
        /// <summary>
        /// Decimal equality ignores trailing zeros, so setting 1.50 after 1.5 returns early and
        /// raises no notice.
        /// </summary>
        public decimal TargetPrice { get { return _TargetPrice; } set { if (_TargetPrice == value) return; _TargetPrice = value; Notify("TargetPrice"); } }
        private decimal _TargetYClosedPrice;
        public decimal TargetYClosedPrice { get { return _TargetYClosedPrice; } set { if (_TargetYClosedPrice == value) return; _TargetYClosedPrice = value; Notify("TargetYClosedPrice"); } }
    }
}
