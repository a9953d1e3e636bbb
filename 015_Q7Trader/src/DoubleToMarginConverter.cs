/*
 * A multi-value converter that turns the first bound number into a margin offset up and to the
 * left, for use in one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace Q7Trader
{
    public class DoubleToMarginConverter : IMultiValueConverter
    {
        public System.Object Convert(System.Object[] values, System.Type targetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Top margin is the bound value minus 10, left -10, e.g. 50 gives
                // Thickness(-10, 40, 0, 0) (left, top, right, bottom).
                int left = -10;
                // Only values[0] is read, and it must already be a boxed double. An int, an unset
                // value or an empty array throws, is logged, and gives a zero Thickness.
                double top = ((double)values[0]) - 10;
                int right = 0;
                int bottom = 0;
                return new Thickness(left, top, right, bottom);
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
            return new Thickness(0, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    
}
