/*
 * Turns an integer price code into a WPF brush for a bound grid cell. With no converter parameter,
 * code 1 gives the "TradingPriceBackGround" gradient resource and any other code is transparent.
 * With parameter "1", codes 1 and 3 give red and green and every other code is transparent. Any
 * other parameter always gives transparent, and converting back throws.
 */
using System;

using I4Framework;

namespace TimeTable.Converter
{
    class PriceBGConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int; any other type throws here. A non-null
            // parameter must be a string, or the cast below throws.
            int val = ((int)(value));
            if (parameter == null)
            {
                //체결 내역 가격 표시
                if (val == 0)
                    return System.Windows.Media.Brushes.Transparent;
                else if (val == 1)
                    return (System.Windows.Media.LinearGradientBrush)Func.GetResource("TradingPriceBackGround", null);
                else
                    return System.Windows.Media.Brushes.Transparent;
            }
            else if ((string)parameter == "1")
            {
                if (val == 1)
                    return System.Windows.Media.Brushes.Red;
                else if (val == 2)
                    return System.Windows.Media.Brushes.Transparent;
                else if (val == 3)
                    return System.Windows.Media.Brushes.Green;
                else if (val == 4)
                    return System.Windows.Media.Brushes.Transparent;
                else
                    return System.Windows.Media.Brushes.Transparent;
            }
            else
            {
                return System.Windows.Media.Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
