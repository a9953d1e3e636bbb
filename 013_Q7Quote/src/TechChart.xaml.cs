/*
 * Hosts a chart control inside the grid, creating it the first time the control loads. A border
 * shows the focus colour while the control has focus and turns transparent when focus leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using I4Framework;
using static I4Framework.Define;
using System.Media;
using System.Windows.Threading;
using QuasaVan.Define;
using TechApp;
using TechTrader;
using Q7_Trade;

namespace Q7_Quote
{
   public partial class TechChart : UserControl
   {
      /// <summary>
      /// Stays null until the first Loaded event.
      /// </summary>
      UserControl4 chart = null;
      public TechChart()
      {
         InitializeComponent();
         GotFocus += TechChart_GotFocus;
         LostFocus += TechChart_LostFocus;
      }

      void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            // WPF can raise Loaded more than once, and this check stops a second chart from being
            // added to the grid.
            if (chart == null)
            {
               chart = new UserControl4("I4_ChangeSymbol");
               chart.Tag = "1";
               grid.Children.Add(chart);
            }
         }
         catch (Exception ex)
         {
            // The exception is only logged, so a failed creation leaves the grid empty and chart
            // possibly null.
            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
         }
      }

      void TechChart_GotFocus(object sender, RoutedEventArgs e)
      {
         BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
      }

      void TechChart_LostFocus(object sender, RoutedEventArgs e)
      {
         BorderFocus.BorderBrush = Brushes.Transparent;
      }
   }
}
