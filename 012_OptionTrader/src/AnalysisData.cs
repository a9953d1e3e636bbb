/*
 * Holds one what-if analysis result for data binding. Each property keeps its value in a backing
 * field. A set that changes the value raises PropertyChanged with the property's name through
 * Notify. A set equal to the current value raises nothing, so bound views refresh only on real
 * changes.
 */
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    /// The what-if analysis result: the legs' Greeks, their change against now as text and its colour code (0 par,
    /// 1 up, 2 down), the P/L of the legs and of the positions, and the futures-equivalent quantity.
    /// </summary>
    public class AnalysisData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until something subscribes; Notify checks for that before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their own names as string literals, so renaming a property means
        /// changing its string too, or bound views stop updating it.
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscriber the event is null, and nothing is raised.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Decimals compare by value, so setting 1.00 after 1.0 counts as equal and raises nothing,
        /// even though the shown scale would differ.
        /// </summary>
        private decimal _Delta;
        public decimal Delta { get { return _Delta; } set { if (_Delta == value) return; _Delta = value; Notify("Delta"); } }
        /// <summary>
        /// The change texts start empty rather than null, so a bound text shows nothing before its
        /// first set.
        /// </summary>
        private string _DeltaChange = "";
        public string DeltaChange { get { return _DeltaChange; } set { if (_DeltaChange == value) return; _DeltaChange = value; Notify("DeltaChange"); } }
        /// <summary>
        /// Colour codes default to 0 (par) and use the ColorType values: 0 Keep, 1 Rise, 2 Fall.
        /// </summary>
        private int _ColorDelta;
        public int ColorDelta { get { return _ColorDelta; } set { if (_ColorDelta == value) return; _ColorDelta = value; Notify("ColorDelta"); } }
        private decimal _Gamma;
        public decimal Gamma { get { return _Gamma; } set { if (_Gamma == value) return; _Gamma = value; Notify("Gamma"); } }
        private string _GammaChange = "";
        public string GammaChange { get { return _GammaChange; } set { if (_GammaChange == value) return; _GammaChange = value; Notify("GammaChange"); } }
        private int _ColorGamma;
        public int ColorGamma { get { return _ColorGamma; } set { if (_ColorGamma == value) return; _ColorGamma = value; Notify("ColorGamma"); } }
        private decimal _Theta;
        public decimal Theta { get { return _Theta; } set { if (_Theta == value) return; _Theta = value; Notify("Theta"); } }
        private string _ThetaChange = "";
        public string ThetaChange { get { return _ThetaChange; } set { if (_ThetaChange == value) return; _ThetaChange = value; Notify("ThetaChange"); } }
        private int _ColorTheta;
        public int ColorTheta { get { return _ColorTheta; } set { if (_ColorTheta == value) return; _ColorTheta = value; Notify("ColorTheta"); } }
        private decimal _Vega;
        public decimal Vega { get { return _Vega; } set { if (_Vega == value) return; _Vega = value; Notify("Vega"); } }
        private string _VegaChange = "";
        public string VegaChange { get { return _VegaChange; } set { if (_VegaChange == value) return; _VegaChange = value; Notify("VegaChange"); } }
        private int _ColorVega;
        public int ColorVega { get { return _ColorVega; } set { if (_ColorVega == value) return; _ColorVega = value; Notify("ColorVega"); } }
        private decimal _PL;
        public decimal PL { get { return _PL; } set { if (_PL == value) return; _PL = value; Notify("PL"); } }
        private decimal _PositionPL;
        public decimal PositionPL { get { return _PositionPL; } set { if (_PositionPL == value) return; _PositionPL = value; Notify("PositionPL"); } }
        /// <summary>
        /// Kept as text, starting empty like the change texts, rather than as a number.
        /// </summary>
        private string _EqualQty = "";
        public string EqualQty { get { return _EqualQty; } set { if (_EqualQty == value) return; _EqualQty = value; Notify("EqualQty"); } }
    }
}
