// Stand-in for the Xceed WPF toolkit's ColorPicker, not the toolkit itself: a drop-down of the available and
// standard colours (a swatch, with the name when DisplayColorAndName is set; the toolkit's standard colours until
// the caller sets its lists) editing SelectedColor.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A ComboBox with one entry per colour; the toolkit's ColorPicker is a control of its own with
    /// a popup, and it also offers recent colours and an advanced ColorCanvas mode, neither of
    /// which this stub has.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        /// <summary>
        /// Starts empty here, unlike the toolkit, whose AvailableColors starts filled with its list
        /// of known named colours.
        /// </summary>
        private ObservableCollection<ColorItem> availableColors = new ObservableCollection<ColorItem>();
        /// <summary>The toolkit's standard colours, offered until the caller sets its own lists.</summary>
        private ObservableCollection<ColorItem> standardColors = new ObservableCollection<ColorItem>(new[] { Colors.Transparent, Colors.White,
            Colors.Gray, Colors.Black, Colors.Red, Colors.Green, Colors.Blue, Colors.Yellow, Colors.Orange, Colors.Purple }.Select(c => new ColorItem(c, c.ToString())));
        private bool filling;

        public ColorPicker()
        {
            SelectionChanged += (s, e) =>
            {
                ColorItem item = SelectedItem is ComboBoxItem ? ((ComboBoxItem)SelectedItem).Tag as ColorItem : null;
                if (!filling && item != null)
                    SelectedColor = item.Color;
            };
            Fill();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>The selected colour as text (#AARRGGBB).</summary>
        public string SelectedColorText
        {
            get { return SelectedColor.ToString(); }
        }

        public bool DisplayColorAndName { get; set; }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return availableColors; }
            set { availableColors = value ?? new ObservableCollection<ColorItem>(); Fill(); }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return standardColors; }
            set { standardColors = value ?? new ObservableCollection<ColorItem>(); Fill(); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>One entry per colour of both lists; the selected colour gets an entry of its own when no list holds it.</summary>
        private void Fill()
        {
            filling = true;
            Items.Clear();
            foreach (ColorItem item in availableColors.Concat(standardColors).Concat(new[] { new ColorItem(SelectedColor, SelectedColor.ToString()) }))
            {
                if (Items.Cast<ComboBoxItem>().Any(i => ((ColorItem)i.Tag).Color == item.Color))
                    continue;
                StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Children.Add(new Rectangle { Width = 14, Height = 14, Fill = new SolidColorBrush(item.Color), Stroke = Brushes.Gray, Margin = new Thickness(0, 0, 4, 0) });
                if (DisplayColorAndName)
                    panel.Children.Add(new TextBlock { Text = item.Name, VerticalAlignment = VerticalAlignment.Center });
                Items.Add(new ComboBoxItem { Content = panel, Tag = item });
            }
            SelectedItem = Items.Cast<ComboBoxItem>().FirstOrDefault(i => ((ColorItem)i.Tag).Color == SelectedColor);
            filling = false;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.Fill();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
