using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using TechLine.Container;
using TechLine.Controller;

namespace TechLine.Components.Base
{
    /// <summary>A value a setting row or a binding follows: Value notifies its changes; Number is it as 1/0 or int.</summary>
    public class BaseProperty<T> : INotifyPropertyChanged
    {
        private T value;

        public BaseProperty(T value)
        {
            this.value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Number"));
                }
            }
        }

        public int Number
        {
            get { return value is bool ? ((bool)(object)value ? 1 : 0) : Convert.ToInt32(value); }
        }
    }

    /// <summary>A "title value" pair of an indicator's header (or a date item of the row).</summary>
    public class InfoItem : UserControl
    {
        public TextBlock text_title = new TextBlock { Margin = new Thickness(0, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center };
        public TextBlock text_value = new TextBlock { Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        /// <summary>The chart type of the value (1: a volume, which gives no info line).</summary>
        public int line_type;

        public InfoItem()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(text_title);
            panel.Children.Add(text_value);
            Content = panel;
        }

        /// <summary>The value text.</summary>
        public string C0
        {
            get { return text_value.Text; }
            set { text_value.Text = value; }
        }

        /// <summary>Title and value take the colour of the indicator's line.</summary>
        public void SetPathColorBinding(Path path)
        {
            text_title.SetBinding(TextBlock.ForegroundProperty, new Binding("Stroke") { Source = path });
            text_value.SetBinding(TextBlock.ForegroundProperty, new Binding("Stroke") { Source = path });
        }

        /// <summary>The value takes the chart's text colour setting.</summary>
        public void SetTextBinding(MainControlInterface main)
        {
            main.TC_SetGlobalBinding(text_value, TextBlock.ForegroundProperty, GlobalSettingKey.TEXT_FORECOLOR);
        }

        /// <summary>The title takes the chart's indicator-title colour setting.</summary>
        public void SetTitleBinding(MainControlInterface main)
        {
            main.TC_SetGlobalBinding(text_title, TextBlock.ForegroundProperty, GlobalSettingKey.INDICATOR_TITLE_FORECOLOR);
        }

        public void SetTitleStyle(string styleKey)
        {
            Style style = Func.GetResource(styleKey, null) as Style;
            if (style != null)
                text_title.Style = style;
        }
    }

    /// <summary>The header of one indicator in a row: its info items and the button that removes it.</summary>
    public class InfoItemContainer : UserControl
    {
        public Button btn_close = new Button { Content = "x", Margin = new Thickness(0, 0, 2, 0) };
        public StackPanel item_panel = new StackPanel { Orientation = Orientation.Horizontal };
        public BaseControl m_techline;
        private TechLineContainer m_container;

        public InfoItemContainer(TechLineContainer container, BaseControl techline)
        {
            m_container = container;
            m_techline = techline;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(btn_close);
            panel.Children.Add(item_panel);
            Content = panel;
            btn_close.Click += btn_close_Click;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            if (m_container != null && m_techline != null)
                m_container.RemoveTechLine(this);
        }

        /// <summary>Puts an item in this header (itype 2) or in the row's lower right corner (itype 1).</summary>
        public void setInfoItem(InfoItem item, int itype)
        {
            Panel parent = item.Parent as Panel;
            if (parent != null)
                parent.Children.Remove(item);
            if (itype == 1 && m_container != null)
                m_container.PutCornerItem(item);
            else
                item_panel.Children.Add(item);
        }

        public void TC_Clear()
        {
            btn_close.Click -= btn_close_Click;
            item_panel.Children.Clear();
            m_techline = null;
            m_container = null;
        }
    }

    /// <summary>A value tag on a scale (type 0: a line's last value, 1: the cursor's value).</summary>
    public class TagItem : UserControl
    {
        public TextBlock text_value = new TextBlock { Margin = new Thickness(2, 0, 2, 0), FontSize = 11 };
        public Border Bvalue = new Border { CornerRadius = new CornerRadius(3), Background = Brushes.Gray };
        public int m_type;

        public TagItem(int type)
        {
            m_type = type;
            text_value.Foreground = Brushes.White;
            Bvalue.Child = text_value;
            Content = Bvalue;
            IsHitTestVisible = false;
        }

        /// <summary>The shown price ("12.5" or "12 3/8"); 0 when it holds none.</summary>
        public double TxtValue
        {
            get
            {
                object value = new ValueToUPDOWNConverter().ConvertBack(text_value.Text, typeof(double), null, CultureInfo.CurrentCulture);
                return Convert.ToDouble(value) / 10000000000;
            }
        }
    }

    /// <summary>A scaled price (long) as the symbol shows it; the parameter is the chart's MainControlInterface.</summary>
    public class ValueToPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MainControlInterface main = parameter as MainControlInterface;
            if (!(value is long) || (long)value == long.MinValue)
                return "-";
            if (main == null || string.IsNullOrEmpty(main.TC_Symbol))
                return ((long)value / 10000000000.0).ToString(culture);
            return QuasaVan.Util.ConvertToDisplay(main.TC_Symbol, (long)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MainControlInterface main = parameter as MainControlInterface;
            if (main == null || string.IsNullOrEmpty(main.TC_Symbol))
                return (long)(double.Parse(value.ToString(), culture) * 10000000000);
            return QuasaVan.Util.ConvertToTrade(main.TC_Symbol, value.ToString());
        }
    }

    /// <summary>A solid brush setting edited as a colour.</summary>
    public class BrushToColorValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = value as SolidColorBrush;
            return brush == null ? Colors.Transparent : brush.Color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }
    }
}
