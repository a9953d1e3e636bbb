/*
 * Holds the strategy legs' totals as bindable properties: text for the margin, premium, market
 * value and the four Greeks, bools for which buttons may be used, an all-in-analysis flag, and one
 * visibility. Each setter returns early when the value is unchanged; otherwise it stores the value
 * and raises PropertyChanged with its own name. Text starts empty, buttons start enabled and the
 * analysis flag starts false.
 */
using System.ComponentModel;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// The strategy legs' totals: the margin they use, the premium (Point) and the stock legs' market value with
    /// their titles, the Greeks totals, which buttons may be used and whether every leg is in the analysis.
    /// Visibilities are kept as the int of their System.Windows.Visibility value.
    /// </summary>
    public class SOData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when someone has subscribed. The name passed must match the
        /// property, or bindings on it will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _Equity = "";
        public string Equity { get { return _Equity; } set { if (_Equity == value) return; _Equity = value; Notify("Equity"); } }
        private string _Point = "";
        public string Point { get { return _Point; } set { if (_Point == value) return; _Point = value; Notify("Point"); } }
        private string _PointTitle = "";
        public string PointTitle { get { return _PointTitle; } set { if (_PointTitle == value) return; _PointTitle = value; Notify("PointTitle"); } }
        private string _MarketValue = "";
        public string MarketValue { get { return _MarketValue; } set { if (_MarketValue == value) return; _MarketValue = value; Notify("MarketValue"); } }
        private string _MarketValueTitle = "";
        public string MarketValueTitle { get { return _MarketValueTitle; } set { if (_MarketValueTitle == value) return; _MarketValueTitle = value; Notify("MarketValueTitle"); } }
        /// <summary>
        /// 2 is the int of Visibility.Collapsed, so the market value line starts hidden and takes
        /// no layout space. The property casts between int and Visibility on every get and set.
        /// </summary>
        private int _MarketValueVisibility = 2;
        public Visibility MarketValueVisibility { get { return (Visibility)_MarketValueVisibility; } set { if (_MarketValueVisibility == (int)value) return; _MarketValueVisibility = (int)value; Notify("MarketValueVisibility"); } }
        /// <summary>
        /// The Greeks totals are kept as ready-formatted text, so the setter compares strings, not
        /// numbers: "0.50" after "0.5" notifies.
        /// </summary>
        private string _Delta = "";
        public string Delta { get { return _Delta; } set { if (_Delta == value) return; _Delta = value; Notify("Delta"); } }
        private string _Gamma = "";
        public string Gamma { get { return _Gamma; } set { if (_Gamma == value) return; _Gamma = value; Notify("Gamma"); } }
        private string _Theta = "";
        public string Theta { get { return _Theta; } set { if (_Theta == value) return; _Theta = value; Notify("Theta"); } }
        private string _Vega = "";
        public string Vega { get { return _Vega; } set { if (_Vega == value) return; _Vega = value; Notify("Vega"); } }
        /// <summary>
        /// The four button flags start true, so every button can be used until a writer turns it
        /// off.
        /// </summary>
        private bool _AddTargetButtonEnable = true;
        public bool AddTargetButtonEnable { get { return _AddTargetButtonEnable; } set { if (_AddTargetButtonEnable == value) return; _AddTargetButtonEnable = value; Notify("AddTargetButtonEnable"); } }
        private bool _AddPositionButtonEnable = true;
        public bool AddPositionButtonEnable { get { return _AddPositionButtonEnable; } set { if (_AddPositionButtonEnable == value) return; _AddPositionButtonEnable = value; Notify("AddPositionButtonEnable"); } }
        private bool _FlipButtonEnable = true;
        public bool FlipButtonEnable { get { return _FlipButtonEnable; } set { if (_FlipButtonEnable == value) return; _FlipButtonEnable = value; Notify("FlipButtonEnable"); } }
        private bool _AnalysisButtonEnable = true;
        public bool AnalysisButtonEnable { get { return _AnalysisButtonEnable; } set { if (_AnalysisButtonEnable == value) return; _AnalysisButtonEnable = value; Notify("AnalysisButtonEnable"); } }
        private bool _IsAnalysisAll;
        public bool IsAnalysisAll { get { return _IsAnalysisAll; } set { if (_IsAnalysisAll == value) return; _IsAnalysisAll = value; Notify("IsAnalysisAll"); } }
    }
}
