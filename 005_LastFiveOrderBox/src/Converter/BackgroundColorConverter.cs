/*
 * Turns an integer state from a binding into a background brush. The converter parameter picks the
 * mapping: "1" colours five states from resources, and "2" colours only state 1. Any other
 * parameter, and any failure, gives Transparent.
 */
using System;
using System.Windows.Data;

namespace LastFiveOrderBox.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing needs an int exactly. A null, a string or a boxed long throws
                // InvalidCastException here, and the catch below returns Transparent.
                int v = (int)value;

                // A null parameter casts to null and ends at the final Transparent return. A
                // non-string parameter throws and is also caught.
                string p = (string)parameter;
                // Mapping "1": 0 is Par, 1 is Up, 2 is Down, 3 is UpperLimit and 4 is LowerLimit.
                // Any other value, such as -1 or 7, falls through to Par below.
                if (p == "1")
                {
                    if (v == 0)
                    {
                        // The "as" cast yields null when the resource is not a SolidColorBrush,
                        // and that null is returned as is.
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_Par", null) as System.Windows.Media.SolidColorBrush;
                    }
                    else if (v == 1)
                    {
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_Up", null) as System.Windows.Media.SolidColorBrush;
                    }
                    else if (v == 2)
                    {
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_Down", null) as System.Windows.Media.SolidColorBrush;
                    }
                    else if (v == 3)
                    {
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                    }
                    else if (v == 4)
                    {
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                    }
                    return I4Framework.Func.GetResource("LastFiveOrderBox_BG_Par", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (p == "2")
                {
                    // Mapping "2" highlights only value 1. For example, 0 or 2 returns
                    // Transparent.
                    if (v == 1)
                    {
                        return I4Framework.Func.GetResource("LastFiveOrderBox_BG_TradingPrice", null) as System.Windows.Media.SolidColorBrush;
                    }

                    return System.Windows.Media.Brushes.Transparent;
                }
                return System.Windows.Media.Brushes.Transparent;
            }
            catch (Exception)
            {
                return System.Windows.Media.Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no reverse mapping, so a binding using this converter must be OneWay or
            // OneTime.
            throw new NotSupportedException();
        }
    }
}
