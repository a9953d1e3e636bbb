// Stand-in for the Xceed WPF toolkit's DoubleUpDown, not the toolkit itself: a double? up-down control.
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : UpDownBase<double>
    {
        static DoubleUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(double.MinValue));
            MaximumProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(1d));
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }

        protected override string Format(double value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        protected override double Add(double value, double step, bool up)
        {
            // Rounded to the step's decimals, so that 0.1 + 0.2 shows as 0.3.
            return System.Math.Round(up ? value + step : value - step, 10);
        }
    }
}
