// Part of the stand-in for the WPF toolkit's input library (System.Windows.Controls.Input.Toolkit), not the
// library itself: AutoCompleteBox, a text box whose drop-down lists ItemsSource. Typing raises Populating
// (the caller refills ItemsSource there) and opens the list when it has items; Up/Down move in it, Enter or a
// click picks an item (SelectedItem, and Text from its ValueMemberPath), and the list closes raising
// DropDownClosing. The template's part "Text" is the TextBox the callers look up in the visual tree.
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
            new PropertyMetadata(null, (d, e) => ((AutoCompleteBox)d).UpdateList()));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox),
            new PropertyMetadata(null, (d, e) => ((AutoCompleteBox)d).list.ItemTemplate = (DataTemplate)e.NewValue));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteBox)d).OnTextChanged((string)e.NewValue)));

        private readonly Popup popup;
        private readonly ListBox list;
        private TextBox textBox;
        private bool updatingText;

        public event PopulatingEventHandler Populating;
        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing;

        public AutoCompleteBox()
        {
            FilterMode = AutoCompleteFilterMode.StartsWith;
            MinimumPrefixLength = 1;
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox), "Text");
            Template = new ControlTemplate(typeof(AutoCompleteBox)) { VisualTree = text };

            list = new ListBox { Focusable = false, MaxHeight = 300 };
            Style item = new Style(typeof(ListBoxItem));
            item.Setters.Add(new Setter(FocusableProperty, false));
            list.ItemContainerStyle = item;
            list.PreviewMouseLeftButtonUp += List_PreviewMouseLeftButtonUp;
            popup = new Popup { Child = list, StaysOpen = true, Placement = PlacementMode.Bottom, PlacementTarget = this };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public AutoCompleteFilterMode FilterMode { get; set; }

        /// <summary>How many characters must be typed before the list is populated.</summary>
        public int MinimumPrefixLength { get; set; }

        /// <summary>The item property whose value becomes Text when the item is picked ("" = the item itself).</summary>
        public string ValueMemberPath { get; set; }

        /// <summary>The item last picked; typing clears it.</summary>
        public object SelectedItem { get; set; }

        public bool IsDropDownOpen
        {
            get { return popup.IsOpen; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
            {
                textBox.TextChanged -= TextBox_TextChanged;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            }
            textBox = GetTemplateChild("Text") as TextBox;
            if (textBox == null)
                return;
            updatingText = true;
            textBox.Text = Text ?? "";
            updatingText = false;
            textBox.TextChanged += TextBox_TextChanged;
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
        }

        private void OnTextChanged(string value)
        {
            if (updatingText || textBox == null)
                return;
            updatingText = true;
            textBox.Text = value ?? "";
            updatingText = false;
        }

        /// <summary>The user typed: the text is populated for, and the list opens when it has items.</summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingText)
                return;
            string text = textBox.Text;
            updatingText = true;
            Text = text;
            updatingText = false;
            SelectedItem = null;
            if (MinimumPrefixLength < 0 || text.Length < MinimumPrefixLength)
            {
                CloseDropDown();
                return;
            }
            PopulatingEventArgs args = new PopulatingEventArgs(text);
            PopulatingEventHandler handler = Populating;
            if (handler != null)
                handler(this, args);
            if (args.Cancel)
                return;
            UpdateList();
            if (list.Items.Count > 0)
            {
                list.MinWidth = ActualWidth;
                list.FontSize = FontSize;
                popup.IsOpen = true;
            }
            else
                CloseDropDown();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!popup.IsOpen)
                return;
            switch (e.Key)
            {
                case Key.Down:
                case Key.Up:
                    int index = list.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                    list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, index));
                    if (list.SelectedItem != null)
                        list.ScrollIntoView(list.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (list.SelectedItem != null)
                        Commit(list.SelectedItem);
                    else
                        CloseDropDown();
                    break;
                case Key.Escape:
                    CloseDropDown();
                    break;
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CloseDropDown();
        }

        private void List_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (container != null)
                Commit(list.ItemContainerGenerator.ItemFromContainer(container));
        }

        /// <summary>Picks an item: it becomes SelectedItem, its value the text, and the list closes.</summary>
        private void Commit(object item)
        {
            SelectedItem = item;
            string value = ValueOf(item);
            updatingText = true;
            Text = value;
            if (textBox != null)
            {
                textBox.Text = value;
                textBox.CaretIndex = value.Length;
            }
            updatingText = false;
            CloseDropDown();
        }

        private void CloseDropDown()
        {
            if (!popup.IsOpen)
                return;
            RoutedPropertyChangingEventArgs<bool> args = new RoutedPropertyChangingEventArgs<bool>(null, true, false, true);
            RoutedPropertyChangingEventHandler<bool> handler = DropDownClosing;
            if (handler != null)
                handler(this, args);
            if (!args.Cancel)
                popup.IsOpen = false;
        }

        /// <summary>Shows ItemsSource in the list, or with StartsWith the items whose value starts with the text.</summary>
        private void UpdateList()
        {
            IEnumerable source = ItemsSource;
            string text = Text ?? "";
            if (source == null || FilterMode == AutoCompleteFilterMode.None)
                list.ItemsSource = source;
            else
                list.ItemsSource = source.Cast<object>().Where(i => ValueOf(i).StartsWith(text, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        private string ValueOf(object item)
        {
            object value = item;
            if (!string.IsNullOrEmpty(ValueMemberPath))
                foreach (string name in ValueMemberPath.Split('.'))
                {
                    PropertyInfo property = value == null ? null : value.GetType().GetProperty(name);
                    value = property == null ? null : property.GetValue(value, null);
                }
            return value == null ? "" : value.ToString();
        }
    }
}
