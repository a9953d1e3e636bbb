using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;

namespace OptionTrader
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Scrolls the viewer that scrolls the grid's rows (the grid's own, or the one around the grid) so that the
        /// item's row stands in its middle. It may be called from any thread: it runs on the grid's dispatcher once
        /// the rows queued before it are laid out.
        /// </summary>
        public static void ScrollToCenterOfView(this DataGrid dataGrid, object item)
        {
            dataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    if (item == null || !dataGrid.Items.Contains(item))
                        return;
                    dataGrid.ScrollIntoView(item);
                    dataGrid.UpdateLayout();
                    FrameworkElement row = dataGrid.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (row == null)
                        return;
                    for (DependencyObject d = VisualTreeHelper.GetParent(row); d != null; d = VisualTreeHelper.GetParent(d))
                    {
                        ScrollViewer viewer = d as ScrollViewer;
                        if (viewer == null || viewer.ScrollableHeight <= 0)
                            continue;
                        Point top = row.TransformToAncestor(viewer).Transform(new Point(0, 0));
                        viewer.ScrollToVerticalOffset(viewer.VerticalOffset + top.Y - (viewer.ViewportHeight - row.ActualHeight) / 2);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, "OptionTrader.DataGridExtensions", ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
