// Stand-in for the Xceed WPF toolkit's up-down base, not the toolkit itself: a text box with up and down
// buttons editing a nullable Value kept within Minimum..Maximum; each up-down control (IntegerUpDown ...)
// derives from it, giving its defaults, parsing, formatting and adding.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : ContentControl where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), OnLimitChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T)));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private bool showing;

        protected UpDownBase()
        {
            Focusable = false;
            IsTabStop = false;
            RepeatButton up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(3, 0, 3, 0), IsTabStop = false };
            RepeatButton down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(3, 0, 3, 0), IsTabStop = false };
            up.Click += (s, e) => Step(true);
            down.Click += (s, e) => Step(false);
            UniformGrid buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;

            textBox.TextChanged += (s, e) => ReadText();
            textBox.LostFocus += (s, e) => ShowValue();
            // Only the arrow keys and the two buttons step the value here; the toolkit's up-down
            // controls also spin on the mouse wheel.
            textBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    Step(e.Key == Key.Up);
                    e.Handled = true;
                }
            };
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>The text shown; setting it sets Value from it, as typing does.</summary>
        public string Text
        {
            // A plain property over the inner TextBox, so it cannot be bound or styled; in the
            // toolkit, Text is a dependency property.
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>The value the text holds, or false where it holds none.</summary>
        protected abstract bool TryParse(string text, out T value);

        protected abstract string Format(T value);

        /// <summary>value + step, kept within the type's range.</summary>
        protected abstract T Add(T value, T step, bool up);

        private void Step(bool up)
        {
            Value = Value.HasValue ? Add(Value.Value, Increment, up) : Clamp(default(T));
            ShowValue();
        }

        private void ReadText()
        {
            if (showing)
                return;
            T value;
            if (textBox.Text.Trim() == "")
                Value = null;
            else if (TryParse(textBox.Text.Trim(), out value))
                Value = value;
        }

        private void ShowValue()
        {
            showing = true;
            textBox.Text = Value.HasValue ? Format(Value.Value) : "";
            showing = false;
        }

        private T Clamp(T value)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            if (comparer.Compare(value, Minimum) < 0)
                return Minimum;
            if (comparer.Compare(value, Maximum) > 0)
                return Maximum;
            return value;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            return value == null ? null : (object)((UpDownBase<T>)d).Clamp((T)value);
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            if (!control.textBox.IsKeyboardFocused)
                control.ShowValue();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
