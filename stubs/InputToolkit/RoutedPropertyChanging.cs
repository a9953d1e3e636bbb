// Part of the stand-in for the WPF toolkit's input library (System.Windows.Controls.Input.Toolkit), not the
// library itself: the cancelable "property changing" event the AutoCompleteBox raises before its drop-down
// closes, and the Populating event's arguments.
namespace System.Windows.Controls
{
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(DependencyProperty property, T oldValue, T newValue, bool isCancelable)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
            IsCancelable = isCancelable;
        }

        public DependencyProperty Property { get; private set; }
        public T OldValue { get; private set; }
        public T NewValue { get; set; }
        public bool IsCancelable { get; private set; }
        /// <summary>Set by a handler to keep the value from changing (only when IsCancelable).</summary>
        public bool Cancel { get; set; }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    /// <summary>The text the box is about to populate its list for; Cancel keeps the list from opening.</summary>
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>How the box filters ItemsSource against the text: not at all, or by the start of each item's value.</summary>
    public enum AutoCompleteFilterMode { None, StartsWith }
}
