/*
 * Makes a canvas whose desired size is the bounding box of its children at their Canvas offsets.
 * Every successful measure pass also sends a control message through Func.SendMessage. A failing
 * pass is logged and reports zero size.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    public class ZoomableCanvasControl : Canvas
    {
        static ZoomableCanvasControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomableCanvasControl), new FrameworkPropertyMetadata(typeof(ZoomableCanvasControl)));
        }

        /// <summary>
        /// A plain Canvas asks for no space, so this sums child extents instead. Each child is
        /// measured with the full constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            try
            {
                double height = 0;
                double width = 0;

                foreach (var child in this.Children)
                {
                    var element = child as FrameworkElement;

                    if (element != null)
                    {
                        element.Measure(constraint);
                        // An unset Top is NaN and counts as 0. For example, Top 50 plus a desired
                        // height of 20 needs height 70.
                        height = Math.Max(height, (double.IsNaN(Canvas.GetTop(element)) ? 0 : Canvas.GetTop(element)) + element.DesiredSize.Height);
                        width = Math.Max(width, (double.IsNaN(Canvas.GetLeft(element)) ? 0 : Canvas.GetLeft(element)) + element.DesiredSize.Width);
                    }
                }
                // This runs after all children are measured, on every measure pass.
                Func.SendMessage(this, Define.MessageType.Control, "", "OptionTrader_ChangePLChartOffset2");

                return new Size(width, height);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // On an exception the canvas asks for no space.
                return new Size(0, 0);
            }
        }
    }
}
