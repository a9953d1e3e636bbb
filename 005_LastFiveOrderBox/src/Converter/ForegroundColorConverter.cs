/*
 * Turns an OrderRecordType binding value into a foreground brush: Buy uses the bid resource, Sell
 * the ask resource, and every other value, including one that fails the cast, the neutral
 * resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using LastFiveOrderBox.Model;
using I4Framework;

namespace LastFiveOrderBox.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                // A null or non-enum value throws here, and the catch then returns the same
                // neutral brush as the default case.
                OrderRecordType trdSide = (OrderRecordType)value;

                switch (trdSide)
                {
                    case OrderRecordType.Buy:
                        return Func.GetResource("LastFiveOrderBox_FG_Bid") as SolidColorBrush;

                    case OrderRecordType.Sell:
                        return Func.GetResource("LastFiveOrderBox_FG_Ask") as SolidColorBrush;

                    default:
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
            }
            catch (Exception)
            {
                return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only, so a two-way binding that writes back will hit this
            // throw.
            throw new NotImplementedException();
        }
    }

}
