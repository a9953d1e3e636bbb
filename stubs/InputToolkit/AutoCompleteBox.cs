// Stand-in for the WPF toolkit's AutoCompleteBox, not the toolkit itself: a text box with a drop-down list of
// suggestions. Each change of the text (typed or set) of at least MinimumPrefixLength characters raises
// Populating; unless a handler cancels it (and calls PopulateComplete later), the items of ItemsSource that
// match the text by FilterMode are listed, and a typed text opens the drop-down when there are any. Choosing an
// item (click, or Enter on the highlighted one) sets SelectedItem and the text (the item's ValueMemberPath
// property, else its ToString()) and closes the drop-down; DropDownClosing comes first and may cancel.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class AutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(false, OnIsDropDownOpenChanged));
        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register("FilterMode", typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(AutoCompleteFilterMode.StartsWith));
        public static readonly DependencyProperty MinimumPrefixLengthProperty = DependencyProperty.Register("MinimumPrefixLength", typeof(int), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(1));
        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly ListBox listBox = new ListBox { MaxHeight = 240 };
        private readonly Popup popup = new Popup { Placement = PlacementMode.Bottom, StaysOpen = false };
        private ListCollectionView view;
        private string searchText = "";
        private bool typing, syncing, committing, reverting, userPopulate;

        public event PopulatingEventHandler Populating;
        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing;

        public AutoCompleteBox()
        {
            Focusable = false;
            IsTabStop = false;
            listBox.SetBinding(ItemsControl.ItemTemplateProperty, new Binding("ItemTemplate") { Source = this });
            popup.PlacementTarget = textBox;
            popup.Child = new Border { BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Child = listBox };
            Grid grid = new Grid();
            grid.Children.Add(textBox);
            grid.Children.Add(popup);
            Content = grid;

            textBox.TextChanged += (s, e) =>
            {
                if (syncing)
                    return;
                typing = true;
                SetCurrentValue(TextProperty, textBox.Text);
                typing = false;
            };
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            listBox.PreviewMouseLeftButtonUp += (s, e) =>
            {
                ListBoxItem container = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (container != null)
                    Commit(listBox.ItemContainerGenerator.ItemFromContainer(container));
            };
            popup.Closed += (s, e) =>
            {
                if (IsDropDownOpen)
                    SetCurrentValue(IsDropDownOpenProperty, false);
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public AutoCompleteFilterMode FilterMode
        {
            get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); }
            set { SetValue(FilterModeProperty, value); }
        }

        public int MinimumPrefixLength
        {
            get { return (int)GetValue(MinimumPrefixLengthProperty); }
            set { SetValue(MinimumPrefixLengthProperty, value); }
        }

        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>Lists the items matching the text; a Populating handler that cancelled calls it when its items are in.</summary>
        public void PopulateComplete()
        {
            if (view != null)
                view.Refresh();
            bool any = view != null && !view.IsEmpty;
            if (any && userPopulate && !IsDropDownOpen)
                SetCurrentValue(IsDropDownOpenProperty, true);
            else if (!any && IsDropDownOpen)
                SetCurrentValue(IsDropDownOpenProperty, false);
        }

        private void TextUpdated(string text, bool userInitiated)
        {
            if (userInitiated)
                SetCurrentValue(SelectedItemProperty, null);
            if (MinimumPrefixLength >= 0 && text.Length >= MinimumPrefixLength)
            {
                searchText = text;
                userPopulate = userInitiated;
                PopulatingEventArgs args = new PopulatingEventArgs(text);
                if (Populating != null)
                    Populating(this, args);
                if (!args.Cancel)
                    PopulateComplete();
            }
            else
            {
                searchText = "";
                if (IsDropDownOpen)
                    SetCurrentValue(IsDropDownOpenProperty, false);
            }
        }

        private void Commit(object item)
        {
            SetCurrentValue(SelectedItemProperty, item);
            committing = true;
            SetCurrentValue(TextProperty, ValueOf(item));
            committing = false;
            textBox.CaretIndex = textBox.Text.Length;
            SetCurrentValue(IsDropDownOpenProperty, false);
        }

        private string ValueOf(object item)
        {
            if (item == null)
                return "";
            if (!string.IsNullOrEmpty(ValueMemberPath))
            {
                System.Reflection.PropertyInfo property = item.GetType().GetProperty(ValueMemberPath);
                if (property != null)
                    return Convert.ToString(property.GetValue(item, null));
            }
            return item.ToString();
        }

        private bool Matches(object item)
        {
            if (FilterMode == AutoCompleteFilterMode.None || searchText == "")
                return true;
            string value = ValueOf(item);
            return FilterMode == AutoCompleteFilterMode.Contains
                ? value.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                : value.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    if (!IsDropDownOpen)
                    {
                        if (view != null && !view.IsEmpty)
                            SetCurrentValue(IsDropDownOpenProperty, true);
                    }
                    else if (listBox.SelectedIndex < listBox.Items.Count - 1)
                        listBox.SelectedIndex++;
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (IsDropDownOpen && listBox.SelectedIndex > 0)
                        listBox.SelectedIndex--;
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (IsDropDownOpen && listBox.SelectedItem != null)
                    {
                        Commit(listBox.SelectedItem);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (IsDropDownOpen)
                    {
                        SetCurrentValue(IsDropDownOpenProperty, false);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            string text = (string)e.NewValue ?? "";
            if (!box.typing && box.textBox.Text != text)
            {
                box.syncing = true;
                box.textBox.Text = text;
                box.syncing = false;
            }
            if (!box.committing)
                box.TextUpdated(text, box.typing);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            IEnumerable source = (IEnumerable)e.NewValue;
            IList list = source as IList ?? (source == null ? null : source.Cast<object>().ToList());
            box.view = list == null ? null : new ListCollectionView(list) { Filter = box.Matches };
            box.listBox.ItemsSource = box.view;
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            if (box.reverting)
                return;
            if ((bool)e.NewValue)
            {
                ((FrameworkElement)box.popup.Child).MinWidth = box.textBox.ActualWidth;
                box.popup.IsOpen = true;
                return;
            }
            RoutedPropertyChangingEventArgs<bool> args = new RoutedPropertyChangingEventArgs<bool>(IsDropDownOpenProperty, true, false, true);
            if (box.DropDownClosing != null)
                box.DropDownClosing(box, args);
            if (args.Cancel)
            {
                box.reverting = true;
                box.SetCurrentValue(IsDropDownOpenProperty, true);
                box.reverting = false;
                return;
            }
            box.popup.IsOpen = false;
        }
    }
}
