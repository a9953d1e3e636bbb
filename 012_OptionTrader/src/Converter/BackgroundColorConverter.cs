/*
 * Turns an integer state code from a binding into a brush or a style, with the ConverterParameter
 * string choosing the mapping. Most branches read resource keys ending in Par, Up, Down,
 * UpperLimit and LowerLimit for codes 0 to 4, and a code outside that set falls back to the
 * branch's default. Parameter "5" builds fixed brushes, "7" looks only at the sign and "8" builds
 * a gradient. Any other parameter, null included, selects highlight brushes. The converter works
 * one way only.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionTrader.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed int; null or any other type throws InvalidCastException here,
            // while a null parameter passes the cast and ends in the final else branch.
            int colorTy = (int)value;
            var parameterString = (string)parameter;

            // Parameters "1" and "3" share one mapping.
            if (parameterString == "1" || parameterString == "3")
            {
                if (colorTy == 0)
                {
                    // The "as" cast gives null when the resource is not a SolidColorBrush.
                    return Func.GetResource("OptionTrader_BG_Par") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 1)
                {
                    return Func.GetResource("OptionTrader_BG_Up") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OptionTrader_BG_Down") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 3)
                {
                    return Func.GetResource("OptionTrader_BG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 4)
                {
                    return Func.GetResource("OptionTrader_BG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                }

                // Any other code, for example 7, gets the Par brush.
                return Func.GetResource("OptionTrader_BG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (parameterString == "4")
            {
                if (colorTy == 0)
                {
                    // This branch returns Style objects rather than brushes, so the bound property
                    // has to accept a Style.
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Par") as System.Windows.Style;
                }
                else if (colorTy == 1)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Up") as System.Windows.Style;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Down") as System.Windows.Style;
                }
                else if (colorTy == 3)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_UpperLimit") as System.Windows.Style;
                }
                else if (colorTy == 4)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_LowerLimit") as System.Windows.Style;
                }

                return Func.GetResource("OptionTrader_BuySellButtonStyle_Par") as System.Windows.Style;
            }
            else if (parameterString == "5")
            {
                if (colorTy == 0)
                {
                    return Func.GetResource("OptionTrader_BG_Par") as System.Windows.Media.SolidColorBrush;
                }
                else if (colorTy == 1)
                {
                    // Code 1 gets a light grey and code 2 gets SkyBlue, each as a new brush on
                    // every call; codes 3 and 4 fall through to the Par brush.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#CCCCCC");
                }
                else if (colorTy == 2)
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("SkyBlue");
                }

                return Func.GetResource("OptionTrader_BG_Par") as System.Windows.Media.SolidColorBrush;
            }
            else if (parameterString == "6")
            {
                if (colorTy == 0)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Par2") as System.Windows.Style;
                }
                else if (colorTy == 1)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Up2") as System.Windows.Style;
                }
                else if (colorTy == 2)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Down2") as System.Windows.Style;
                }
                else if (colorTy == 3)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_UpperLimit2") as System.Windows.Style;
                }
                else if (colorTy == 4)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_LowerLimit2") as System.Windows.Style;
                }

                return Func.GetResource("OptionTrader_BuySellButtonStyle_Par2") as System.Windows.Style;
            }
            else if (parameterString == "7")
            {
                if (colorTy < 0)
                {
                    // Only the sign matters: -5 gives Green, while 0 and any positive value give
                    // Red.
                    return Brushes.Green;
                }
                else
                {
                    return Brushes.Red;
                }
            }
			else if (parameterString == "8")
			{
				// Vertical gradient, top to bottom, with stops at 0.5 and 1, so the upper half is
				// the first resource's color and it blends into the second toward the bottom.
				LinearGradientBrush MyLinearGradientBrush = new LinearGradientBrush();
				MyLinearGradientBrush.StartPoint = new System.Windows.Point(0, 0);
				MyLinearGradientBrush.EndPoint = new System.Windows.Point(0, 1);
				// Both resources must be SolidColorBrush, since their Color is read right away; a
				// null from the "as" casts would throw before any code is checked.
				SolidColorBrush ScrollViewerBrush = Func.GetResource("OptionTrader.TargetQuote.Background1") as System.Windows.Media.SolidColorBrush;
				SolidColorBrush SheetMainGridBrush = Func.GetResource("OptionTrader.TargetQuote.Background2") as System.Windows.Media.SolidColorBrush;
				MyLinearGradientBrush.GradientStops.Add(new GradientStop(ScrollViewerBrush.Color, 0.5));
				MyLinearGradientBrush.GradientStops.Add(new GradientStop(SheetMainGridBrush.Color, 1));

				// Codes 0, 1 and 2 and any unknown code all get the gradient; only 3 and 4 return
				// resource brushes, and the gradient is still built for them.
				if (colorTy == 0)
				{
					return MyLinearGradientBrush;
				}
				else if (colorTy == 1)
				{
					return MyLinearGradientBrush;
				}
				else if (colorTy == 2)
				{
					return MyLinearGradientBrush;
				}
				else if (colorTy == 3)
				{
					return Func.GetResource("OptionTrader_BG_UpperLimit") as System.Windows.Media.SolidColorBrush;
				}
				else if (colorTy == 4)
				{
					return Func.GetResource("OptionTrader_BG_LowerLimit") as System.Windows.Media.SolidColorBrush;
				}
				return MyLinearGradientBrush;
			}
			else
            {
                // Reached for every unmatched parameter, including "2" and null.
                if (colorTy == 3)
                {
                    return Func.GetResource("OptionTrader_BG_UpperLimit_Highlight") as SolidColorBrush;
                }
                else if (colorTy == 4)
                {
                    return Func.GetResource("OptionTrader_BG_LowerLimit_Highlight") as SolidColorBrush;
                }
                return Func.GetResource("OptionTrader_BG_Highlight") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
