// Stand-in for the Xceed WPF toolkit's ButtonSpinner, not the toolkit itself: its content (a text box, say)
// beside an up and a down button; each click raises Spin with the direction, and the handler changes the content.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(RoutedEvent routedEvent, SpinDirection direction) : base(routedEvent)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    public class ButtonSpinner : ContentControl
    {
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent("Spin", RoutingStrategy.Bubble,
            typeof(EventHandler<SpinEventArgs>), typeof(ButtonSpinner));

        static ButtonSpinner()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.RowsProperty, 2);
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(SpinButton("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(SpinButton("\u25BC", SpinDirection.Decrease));
            panel.AppendChild(buttons);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            TemplateProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel }));
        }

        private static FrameworkElementFactory SpinButton(string glyph, SpinDirection direction)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, glyph);
            button.SetValue(FontSizeProperty, 7.0);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(IsTabStopProperty, false);
            // Each click raises Spin for its direction with no further check; the toolkit's
            // ButtonSpinner can block spinning through AllowSpin and ValidSpinDirection, which
            // this stub lacks.
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                ButtonSpinner spinner = ((FrameworkElement)s).TemplatedParent as ButtonSpinner;
                if (spinner != null)
                    spinner.RaiseEvent(new SpinEventArgs(SpinEvent, direction));
                e.Handled = true;
            }));
            return button;
        }

        public event EventHandler<SpinEventArgs> Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }
    }
}
