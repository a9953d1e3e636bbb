/*
 * Picks a background brush from application resources for an integer price state, using the
 * converter parameter to choose between two palettes. Parameters "1" and "3" select the normal
 * palette, and any other parameter selects the highlight palette.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;

using I4Framework;

namespace Q7_Trade.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must arrive as a boxed int, because this unboxing cast throws for
            // any other type, including null.
            int intValue = (int)value;
            string strParameter = (string)parameter;

            // In the normal palette, states 0 to 4 map to par, up, down, upper limit and lower
            // limit, and any other state falls back to the par brush.
            if (strParameter == "1" || strParameter == "3")
            {
                if (intValue == 0)
                    return Func.GetResource("OM_BG_Par") as SolidColorBrush;;
                if (intValue == 1)
                    return Func.GetResource("OM_BG_Up") as SolidColorBrush;;
                if (intValue == 2)
                    return Func.GetResource("OM_BG_Down") as SolidColorBrush;;
                if (intValue == 3)
                    return Func.GetResource("OM_BG_UpperLimit") as SolidColorBrush;;
                if (intValue == 4)
                    return Func.GetResource("OM_BG_LowerLimit") as SolidColorBrush;;

                return Func.GetResource("OM_BG_Par") as SolidColorBrush;;
            }
            else
            {
                // In the highlight palette, only limit states 3 and 4 get their own brush, and
                // every other state, including 0 to 2, shares the plain highlight brush.
                if (intValue == 3)
                    return Func.GetResource("OM_BG_UpperLimit_Highlight") as SolidColorBrush;;
                if (intValue == 4)
                    return Func.GetResource("OM_BG_LowerLimit_Highlight") as SolidColorBrush;;

                return Func.GetResource("OM_BG_Highlight") as SolidColorBrush;;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
