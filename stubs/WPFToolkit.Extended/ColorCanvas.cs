// Stand-in for the Xceed WPF toolkit's ColorCanvas, not the toolkit itself: a colour editor with a slider per
// channel (A, R, G, B) and a swatch of the colour, editing SelectedColor.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    public class ColorCanvas : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        private readonly Slider[] sliders = new Slider[4];
        private readonly Rectangle swatch = new Rectangle { Height = 24, Stroke = Brushes.Gray, Margin = new Thickness(2) };
        private bool updating;

        public ColorCanvas()
        {
            // The editor is only a swatch and four channel sliders; the toolkit's ColorCanvas also
            // offers a spectrum slider, a shade canvas and a hexadecimal text box.
            StackPanel panel = new StackPanel { Width = 200, Background = Brushes.White };
            panel.Children.Add(swatch);
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < sliders.Length; i++)
            {
                DockPanel row = new DockPanel { Margin = new Thickness(2) };
                row.Children.Add(new TextBlock { Text = names[i], Width = 14 });
                sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                sliders[i].ValueChanged += Slider_ValueChanged;
                row.Children.Add(sliders[i]);
                panel.Children.Add(row);
            }
            Content = panel;
            Show(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private void Show(Color color)
        {
            updating = true;
            sliders[0].Value = color.A;
            sliders[1].Value = color.R;
            sliders[2].Value = color.G;
            sliders[3].Value = color.B;
            swatch.Fill = new SolidColorBrush(color);
            updating = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updating)
                SelectedColor = Color.FromArgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value, (byte)sliders[3].Value);
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorCanvas)d).Show((Color)e.NewValue);
        }
    }
}
