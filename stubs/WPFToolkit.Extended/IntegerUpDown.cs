// Stand-in for the Xceed WPF toolkit's IntegerUpDown, not the toolkit itself: an int? up-down control.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        static IntegerUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MinValue));
            MaximumProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(int.MaxValue));
            IncrementProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(1));
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }

        protected override string Format(int value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        protected override int Add(int value, int step, bool up)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, up ? (long)value + step : (long)value - step));
        }
    }
}
