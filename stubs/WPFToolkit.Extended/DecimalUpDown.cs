// Stand-in for the Xceed WPF toolkit's DecimalUpDown, not the toolkit itself: a decimal? up-down control;
// FormatString (a .NET numeric format such as "F1") shapes the text shown.
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : UpDownBase<decimal>
    {
        static DecimalUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(decimal.MinValue));
            MaximumProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(decimal.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(1m));
        }

        public string FormatString { get; set; } = "";

        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }

        protected override string Format(decimal value)
        {
            return value.ToString(FormatString, CultureInfo.CurrentCulture);
        }

        protected override decimal Add(decimal value, decimal step, bool up)
        {
            try { return up ? value + step : value - step; }
            catch (System.OverflowException) { return value; }
        }
    }
}
