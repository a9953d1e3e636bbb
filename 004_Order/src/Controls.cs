using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using I4Framework;

namespace Order
{
    /// <summary>An image that plays an animated GIF (GifSource: its URI) frame by frame while it is shown.</summary>
    public class GifImage : Image
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private BitmapFrame[] frames = new BitmapFrame[0];
        private int frame;
        private string gifSource = "";

        public GifImage()
        {
            timer.Tick += (s, e) =>
            {
                frame = (frame + 1) % frames.Length;
                Source = frames[frame];
            };
            IsVisibleChanged += (s, e) => Animate();
        }

        public string GifSource
        {
            get { return gifSource; }
            set
            {
                gifSource = value;
                frames = new BitmapFrame[0];
                Source = null;
                try
                {
                    GifBitmapDecoder decoder = new GifBitmapDecoder(new Uri(value, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    frames = new BitmapFrame[decoder.Frames.Count];
                    decoder.Frames.CopyTo(frames, 0);
                    frame = 0;
                    Source = frames.Length > 0 ? frames[0] : null;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message);
                }
                Animate();
            }
        }

        private void Animate()
        {
            timer.IsEnabled = IsVisible && frames.Length > 1;
        }
    }

    /// <summary>
    /// The expanded state of the position report's groups, kept by group name (Expander_Expanded/Collapsed write
    /// it) so that a rebuilt group opens as it was; a group not seen yet opens expanded.
    /// </summary>
    public class IsExpandConverter : IValueConverter
    {
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool expanded;
            return value == null || !dict.TryGetValue(value.ToString(), out expanded) || expanded;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>The collection view another report shares with the position report; this part sets none.</summary>
    public static class UserControl5
    {
        public static ICollectionView view;
    }

    public static class TreeHelper
    {
        /// <summary>The element's parent in the visual tree, else in the logical tree.</summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
                return null;
            return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
        }
    }

    /// <summary>The hold-limit list's column setting: one check box per column of its grid shows or hides it.</summary>
    public class ColumnSettingWindow : Window
    {
        public ColumnSettingWindow(PositionLimitAmt control)
        {
            Owner = Application.Current.MainWindow;
            Title = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            foreach (DataGridColumn column in control.myDataGrid.Columns)
            {
                DataGridColumn col = column;
                CheckBox box = new CheckBox { Content = col.Header, IsChecked = col.Visibility == Visibility.Visible, Margin = new Thickness(0, 2, 0, 2) };
                box.Click += (s, e) => col.Visibility = box.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                panel.Children.Add(box);
            }
            Content = panel;
        }
    }

    /// <summary>The lock requests of the accounts (Common.lockReportDatas, which ToggleButtons keeps).</summary>
    public class LockReport : UserControl
    {
        public LockReport()
        {
            Content = new DataGrid { IsReadOnly = true, ItemsSource = Common.lockReportDatas };
        }
    }

    // The option trader's query and exercise windows host these; nothing in the program says what they list.
    public class AutoExercise : UserControl
    {
    }

    public class HistoryReport : UserControl
    {
    }

    public class Statement : UserControl
    {
    }
}
