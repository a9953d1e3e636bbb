/*
 * Helpers that walk the WPF visual tree to find an ancestor or descendant of a given type, and use
 * the descendant search to reach a DataGrid cell and focus it. SelectRowByIndex calls GetCell,
 * which uses FindVisualChild to locate the row's cell presenter before asking its generator for
 * the cell container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Q7Trader
{
    public class Common
    {
        /// <summary>
        /// Climbs one parent at a time. A parent of type T is returned even when it is stopAt
        /// itself, but the climb never goes above stopAt. Reaching the root, where the parent is
        /// null, returns null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj, FrameworkElement stopAt) where T : DependencyObject
        {
            if (obj == null) return null;

            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            if (parent != null && parent is T)
                return (T)parent;

            if (parent == stopAt) return null;

            T found = FindVisualParent<T>(parent, stopAt);
            if (found != null)
                return found;

            return null;
        }

        /// <summary>
        /// Depth-first and pre-order: a child is tested before its own descendants, and a child's
        /// whole subtree is searched before its next sibling, so the first match in that order
        /// wins.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;

                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    // The presenter exists only once the row's template is applied, so the
                    // template is forced on and the search is repeated.
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        // A null cell means that column's container was not generated, for example
                        // when it is scrolled out of view. Scrolling it into view generates it.
                        // The column argument must be a valid index into Columns.
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }

        public static void SelectRowByIndex(DataGrid dataGrid, int rowIndex)
        {
            // Only rows whose container already exists are handled. A row index that has no
            // container yields null, and nothing is focused.
            DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row != null)
            {
                DataGridCell cell = GetCell(dataGrid, row, 0);
                if (cell != null)
                    cell.Focus();
            }
        }
    }
}
