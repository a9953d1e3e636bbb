// Stand-in for the Xceed WPF toolkit's ButtonSpinner, not the toolkit itself: its content (a text box ...)
// with up and down buttons beside it; each click raises Spin with the direction.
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
            Focusable = false;
            IsTabStop = false;
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(Arrow("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(Arrow("\u25BC", SpinDirection.Decrease));
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                RepeatButton button = e.OriginalSource as RepeatButton;
                if (button == null || !(button.Tag is SpinDirection))
                    return;
                e.Handled = true;
                OnSpin(new SpinEventArgs((SpinDirection)button.Tag));
            }));
        }

        private static FrameworkElementFactory Arrow(string text, SpinDirection direction)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, text);
            button.SetValue(FontSizeProperty, 7.0);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(IsTabStopProperty, false);
            button.SetValue(TagProperty, direction);
            return button;
        }

        protected virtual void OnSpin(SpinEventArgs e)
        {
            EventHandler<SpinEventArgs> handler = Spin;
            if (handler != null)
                handler(this, e);
        }
    }
}
