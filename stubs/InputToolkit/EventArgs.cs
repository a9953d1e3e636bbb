// Stand-in for the WPF toolkit's input controls, not the toolkit itself: the event argument types of the
// AutoCompleteBox's Populating and drop-down events.
namespace System.Windows.Controls
{
    /// <summary>Populating: the text the drop-down is filled for; Cancel means the handler calls PopulateComplete.</summary>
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

    /// <summary>A property about to change from OldValue to NewValue; a handler may Cancel it.</summary>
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
        public T NewValue { get; private set; }
        public bool IsCancelable { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    /// <summary>How the items are matched against the text.</summary>
    public enum AutoCompleteFilterMode
    {
        None, StartsWith, Contains
    }
}
