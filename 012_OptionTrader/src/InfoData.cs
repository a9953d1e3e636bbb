/*
 * Backs the P/L chart's legend with four sets of bindable fields, one per curve: a P/L number, two
 * texts and a visibility. Each setter stores its value and raises PropertyChanged with its own
 * name only on a real change. Nothing here links the sets or computes values.
 */
using System.ComponentModel;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// The P/L chart's legend: the P/L at the crosshair on each of its four curves, the day and volatility
    /// shifts each curve stands for, and which curves show.
    /// Visibilities are kept as the int of their System.Windows.Visibility value.
    /// </summary>
    public class InfoData : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a listener subscribes, and until then Notify does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private decimal _PL1;
        /// <summary>
        /// The guard compares decimals numerically, so 5.0 over 5.00 raises nothing.
        /// </summary>
        public decimal PL1 { get { return _PL1; } set { if (_PL1 == value) return; _PL1 = value; Notify("PL1"); } }
        private string _Dinfo1 = "";
        /// <summary>
        /// Dinfo and Vinfo start as "", so the legend shows blank text before any value arrives.
        /// </summary>
        public string Dinfo1 { get { return _Dinfo1; } set { if (_Dinfo1 == value) return; _Dinfo1 = value; Notify("Dinfo1"); } }
        private string _Vinfo1 = "";
        public string Vinfo1 { get { return _Vinfo1; } set { if (_Vinfo1 == value) return; _Vinfo1 = value; Notify("Vinfo1"); } }
        /// <summary>
        /// Backing value 2 is Visibility.Collapsed, so every curve starts hidden until its
        /// visibility is set. The setter compares the int forms, so Visible over Visible raises
        /// nothing.
        /// </summary>
        private int _Visibility1 = 2;
        /// <summary>
        /// The getter casts the stored int back to the enum, and the setter stores the cast int, so
        /// the round trip keeps the value.
        /// </summary>
        public Visibility Visibility1 { get { return (Visibility)_Visibility1; } set { if (_Visibility1 == (int)value) return; _Visibility1 = (int)value; Notify("Visibility1"); } }
        private decimal _PL2;
        public decimal PL2 { get { return _PL2; } set { if (_PL2 == value) return; _PL2 = value; Notify("PL2"); } }
        private string _Dinfo2 = "";
        public string Dinfo2 { get { return _Dinfo2; } set { if (_Dinfo2 == value) return; _Dinfo2 = value; Notify("Dinfo2"); } }
        private string _Vinfo2 = "";
        public string Vinfo2 { get { return _Vinfo2; } set { if (_Vinfo2 == value) return; _Vinfo2 = value; Notify("Vinfo2"); } }
        private int _Visibility2 = 2;
        /// <summary>
        /// Curves 2 to 4 repeat curve 1's layout, and the number in each name picks the curve.
        /// </summary>
        public Visibility Visibility2 { get { return (Visibility)_Visibility2; } set { if (_Visibility2 == (int)value) return; _Visibility2 = (int)value; Notify("Visibility2"); } }
        private decimal _PL3;
        public decimal PL3 { get { return _PL3; } set { if (_PL3 == value) return; _PL3 = value; Notify("PL3"); } }
        private string _Dinfo3 = "";
        public string Dinfo3 { get { return _Dinfo3; } set { if (_Dinfo3 == value) return; _Dinfo3 = value; Notify("Dinfo3"); } }
        private string _Vinfo3 = "";
        public string Vinfo3 { get { return _Vinfo3; } set { if (_Vinfo3 == value) return; _Vinfo3 = value; Notify("Vinfo3"); } }
        private int _Visibility3 = 2;
        public Visibility Visibility3 { get { return (Visibility)_Visibility3; } set { if (_Visibility3 == (int)value) return; _Visibility3 = (int)value; Notify("Visibility3"); } }
        private decimal _PL4;
        public decimal PL4 { get { return _PL4; } set { if (_PL4 == value) return; _PL4 = value; Notify("PL4"); } }
        private string _Dinfo4 = "";
        public string Dinfo4 { get { return _Dinfo4; } set { if (_Dinfo4 == value) return; _Dinfo4 = value; Notify("Dinfo4"); } }
        private string _Vinfo4 = "";
        public string Vinfo4 { get { return _Vinfo4; } set { if (_Vinfo4 == value) return; _Vinfo4 = value; Notify("Vinfo4"); } }
        private int _Visibility4 = 2;
        /// <summary>
        /// Curve 4 also starts collapsed.
        /// </summary>
        public Visibility Visibility4 { get { return (Visibility)_Visibility4; } set { if (_Visibility4 == (int)value) return; _Visibility4 = (int)value; Notify("Visibility4"); } }
    }
}
