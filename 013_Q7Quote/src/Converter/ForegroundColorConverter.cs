/*
 * Picks the foreground brush for a quote cell from an integer status, with the binding's string
 * parameter choosing the colour set. Mode "1" covers par, up, down, upper-limit and lower-limit
 * colours, mode "3" covers par, buy and sell colours, and any other mode uses the highlight
 * colours. Each brush is fetched from application resources by key through Func.GetResource.
 * Conversion runs one way only.
 */
namespace Q7_Quote.Converter
{
   using System;
   using System.Windows;
   using System.Windows.Data;
   using System.Windows.Media;
   using I4Framework;

   //Cell Foreground
   class ForegroundColorConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // The bound value must be a boxed int, because a null or other type makes this cast
         // throw.
         int status = (int)value;
         // A null parameter passes this cast and reaches the final highlight branch, since null
         // never equals "1" or "3".
         string mode = (string)parameter;

         #region
         // Statuses 0 to 4 each have their own brush, and any other status falls back to par, so
         // status 7 gives FG_Par.
         if (mode == "1")
         {
            if (status == 0)
               return Func.GetResource("Q7_Quote.FG_Par") as SolidColorBrush;
            else if (status == 1)
               return Func.GetResource("Q7_Quote.FG_Up") as SolidColorBrush;
            else if (status == 2)
               return Func.GetResource("Q7_Quote.FG_Down") as SolidColorBrush;
            else if (status == 3)
               return Func.GetResource("Q7_Quote.FG_UpperLimit") as SolidColorBrush;
            else if (status == 4)
               return Func.GetResource("Q7_Quote.FG_LowerLimit") as SolidColorBrush;
            else
               return Func.GetResource("Q7_Quote.FG_Par") as SolidColorBrush;
         }
         #endregion
         #region
         else if (mode == "3")
         {
            // Only 1 and 2 differ from par here, so statuses 3 and 4 also give FG_Par.
            if (status == 0)
               return Func.GetResource("Q7_Quote.FG_Par") as SolidColorBrush;
            else if (status == 1)
            {
               return Func.GetResource("Q7_Quote.FG_Buy") as SolidColorBrush;
            }
            else if (status == 2)
            {
               return Func.GetResource("Q7_Quote.FG_Sell") as SolidColorBrush;
            }
            else
               return Func.GetResource("Q7_Quote.FG_Par") as SolidColorBrush;
         }
         #endregion
         #region
         else
         {
            // Status 0 and every unknown status share FG_Highlight.
            if (status == 1)
               return Func.GetResource("Q7_Quote.FG_Up_Highlight") as SolidColorBrush;
            else if (status == 2)
               return Func.GetResource("Q7_Quote.FG_Down_Highlight") as SolidColorBrush;
            else
               return Func.GetResource("Q7_Quote.FG_Highlight") as SolidColorBrush;
         }
         #endregion
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Bindings that use this converter must be one-way.
         throw new System.NotSupportedException();
      }
   }
}
