using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// A list of the chart's indicators (TechLineList.txt, "chartType:name:title:class:params") of the chart
    /// type of its grid column (0 prices, 1 volumes, 2 the others), each shown by its title. An item dragged
    /// onto a chart row goes as "AddToCanvas" (the item, its descriptor in Tag), which the row adds.
    /// </summary>
    public partial class TechListBox : ListBox
    {
        private Point dragStart;
        private ListBoxItem dragItem;

        public TechListBox()
        {
            InitializeComponent();
        }

        private void TechListBox_Loaded(object sender, RoutedEventArgs e)
        {
            Items.Clear();
            string chartType = Grid.GetColumn(this).ToString();
            foreach (string line in MultiMainControl.TC_indexList)
            {
                string[] fields = line.Split(':');
                if (fields[0] == chartType)
                    Items.Add(new ListBoxItem { Content = fields[2], Tag = line });
            }
        }

        private void TechListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            DependencyObject hit = e.OriginalSource as DependencyObject;
            while (hit != null && !(hit is ListBoxItem))
                hit = VisualTreeHelper.GetParent(hit);
            dragItem = hit as ListBoxItem;
        }

        private void TechListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(this) - dragStart;
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                ListBoxItem item = dragItem;
                dragItem = null;
                DragDrop.DoDragDrop(item, new DataObject("AddToCanvas", item), DragDropEffects.Copy);
            }
        }
    }
}
