/*
 * Maps an integer code from a binding to a foreground brush resource, with the ConverterParameter
 * selecting the mapping. "1" covers codes 0 to 4 and "3" maps codes 1 and 2 to the Buy and Sell
 * resources. "4" uses only the sign of the value, and any other parameter picks a highlight brush.
 * Unmatched codes fall back to the Par or general highlight brush.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;

namespace OptionTrader.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed int, or the cast throws InvalidCastException; a null parameter
            // ends in the final else branch.
            int colorTy = (int)value;
            var parameterString = (string)parameter;

            if (parameterString == "1")
            {
                if (colorTy == 0)
                {
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 1)
                {
                    return Func.GetResource("OM_FG_Up") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OM_FG_Down") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 3)
                {
                    return Func.GetResource("OM_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 4)
                {
                    return Func.GetResource("OM_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                }

                return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (parameterString == "3")
            {
                if (colorTy == 0)
                {
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 1)
                {

                    var style = Func.GetResource("OM_FG_Buy");
                    return Func.GetResource("OM_FG_Buy") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OM_FG_Sell") as System.Windows.Media.SolidColorBrush;
                }

                // Here codes 3 and 4 also get the Par brush.
                return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (parameterString == "4")
            {
                // Sign test: 12 gives Up, -3 gives Down and 0 gives Par.
                if (colorTy > 0)
                    return Func.GetResource("OM_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (colorTy < 0)
                    return Func.GetResource("OM_FG_Down") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else
            {
                // Only codes 1 and 2 have highlight variants; 0, 3, 4 and others get the general
                // highlight.
                if (colorTy == 1)
                {
                    return Func.GetResource("OM_FG_Up_Highlight") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OM_FG_Down_Highlight") as System.Windows.Media.SolidColorBrush;
                }

                return Func.GetResource("OM_FG_Highlight") as System.Windows.Media.SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotImplementedException();
        }
    }
}
