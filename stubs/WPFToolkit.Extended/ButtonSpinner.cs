// Stand-in for the Xceed WPF toolkit's ButtonSpinner, not the toolkit itself: its content (a text box) beside
// up and down buttons; a click on either raises Spin with the direction, and the caller changes the content.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    public class ButtonSpinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        public ButtonSpinner()
        {
            IsTabStop = false;
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.RowsProperty, 2);
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(SpinButton("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(SpinButton("\u25BC", SpinDirection.Decrease));
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        private static FrameworkElementFactory SpinButton(string glyph, SpinDirection direction)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, glyph);
            button.SetValue(TagProperty, direction);
            button.SetValue(FontSizeProperty, 7.0);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(IsTabStopProperty, false);
            return button;
        }

        /// <summary>A click of one of the two buttons (not of anything in the content) spins.</summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            RepeatButton button = e.OriginalSource as RepeatButton;
            if (button == null || !(button.Tag is SpinDirection) || button.TemplatedParent != this)
                return;
            e.Handled = true;
            EventHandler<SpinEventArgs> handler = Spin;
            if (handler != null)
                handler(this, new SpinEventArgs((SpinDirection)button.Tag));
        }
    }
}
