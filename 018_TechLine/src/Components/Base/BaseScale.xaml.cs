/*
 * Maps chart values onto the vertical axis of a scale canvas and back, and places value tags on
 * that canvas. BaseScale keeps a max/min range and a pixel height, and TC_DrawScale has to set
 * that range first. Until then, TC_DrawItem, addInfoItem, DrawInfo, GetYcoordinate and
 * TC_getScaleValue stop early whenever both bounds are zero or min exceeds max. Values are doubles
 * on the axis but are multiplied by 10000000000 into longs before most formatting through the main
 * control. The two converters turn such scaled longs into arrowed text and parse plain or
 * fractional text back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using TechLine.Controller;
using QuasaVan;
using I4Framework;
using static I4Framework.Define;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Shows a signed scaled long with an arrow, and reads arrowed text back into the scaled form.
    /// </summary>
    public class ValueToUPDOWNConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Trace: "▲2.5" loses its arrow, parses as 2.5 and returns 25000000000 as a double. Empty
        /// or null text returns 0, and a non-string value also returns 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && value.ToString() == ""))
            {
                return 0;
            }
            else if (value is string)
            {
                string cv = value.ToString().Trim(new char[] { ' ', '\u25B2', '\u25BC' });
                double parsed = 0;
                if (Double.TryParse(cv,out parsed))
                {
                    return parsed * 10000000000;
                }

                // Fallback for whole-and-fraction text such as "3 1/4". b stays 0 for a single
                // token, so "1/4" gives 0.25 * 10000000000 = 2500000000.
                int b = 0, c = 0, d = 0;
                // Arrows are trimmed before whitespace so that "▲ 3 1/4" splits cleanly. Splitting
                // on single spaces means two spaces in a row produce an empty token, which gives
                // three tokens and reaches the exception below.
                string[] ary = value.ToString().Trim(new char[] { '\u25B2', '\u25BC' }).Trim().Split(new char[] { ' ' });
                if (ary.Length == 1)
                {
                    // Text with no slash leaves ar with one element, so it is rejected here.
                    string[] ar = ary[0].Split(new char[] { '/' });
                    if (ar.Length < 2) return DependencyProperty.UnsetValue;
                    Int32.TryParse(ar[0], out c);
                    Int32.TryParse(ar[1], out d);
                    return (b + (double)c / (double)d) * 10000000000;
                }
                else if (ary.Length == 2)
                {
                    Int32.TryParse(ary[0], out b);
                    string[] ar = ary[1].Split(new char[] { '/' });
                    if (ar.Length < 2) return DependencyProperty.UnsetValue;
                    Int32.TryParse(ar[0], out c);
                    Int32.TryParse(ar[1], out d);
                    return (b + (double)c / (double)d) * 10000000000;
                }
            }
            else
            {
                return 0;
            }
            // Reached only by string text that splits into more than two tokens.
            throw new InvalidOperationException("Unsupported type [" + value.GetType().Name + "]");
        }

        /// <summary>
        /// A null value shows "-". A long needs the main control as the parameter, or it shows an
        /// empty string. Ints are shown as plain text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {


            if (value == null)
            {
                return "-";
            }
            else if (value is long)
            {
                string UP_DW = "";
                if (parameter == null)
                    return "";

                // Zero gets no arrow: 25000000000 becomes "▲2.5", -25000000000 becomes "▼2.5" plus
                // the formatted magnitude, and 0 becomes "0".
                if ((long)value > 0)
                {
                    UP_DW = "▲";
                }
                else if ((long)value < 0)
                {
                    UP_DW = "▼";
                }
                string TC_Symbol = ((MainControlInterface)parameter).TC_Symbol;
                if (string.IsNullOrEmpty(TC_Symbol))
                {
                    // With no symbol set, the long is only divided back by 10000000000, so
                    // 25000000000 shows as 2.5.
                    return UP_DW + ((long)value / (double)10000000000);
                }
                return UP_DW + QuasaVan.Util.ConvertToDisplay(TC_Symbol, (long)value);
            }
            else if (value is int)
            {

                return value.ToString();
            }

            return "-";
        }
        #endregion
    }

    /// <summary>
    /// Shows int or long values as text and parses text back to a double. Any other type shows "-".
    /// </summary>
    public class ValueToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && value.ToString() == ""))
            {
                return 0;
            }
            else if (value is string)
            {
                // Double.Parse uses the current culture rather than the culture argument, and it
                // throws on text that is not a number.
                return Double.Parse(value.ToString());
            }
            else
            {
                return 0;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }
            else if (value is int || value is long)
            {
                return value.ToString();
            }
            return "-";
        }
        #endregion
    }

    /// <summary>
    /// BaseScale.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BaseScale : Canvas, ScaleInterface
    {
        /// <summary>
        /// Needed by CreateInfoItem, DrawInfo and TC_getScaleValue. TC_Close sets it to null, so
        /// those calls fail after closing.
        /// </summary>
        public MultiMainControl mainCtrl { get; set; }
        /// <summary>
        /// tItem is the single current-value tag that TC_DrawItem moves. infoItem is the label that
        /// DrawInfo and addInfoItem place.
        /// </summary>
        public TagItem tItem = new TagItem(0);
        public TagItem infoItem = new TagItem(1);


        /// <summary>
        /// Axis range: m_max sits at y 0 and m_min at y m_height.
        /// </summary>
        public double m_max, m_min;
        public int line_type;
        public int TC_Container;
        public int TC_Decimal { get; set; }
        /// <summary>
        /// Kept in step by SizeChanged and by TC_DrawScale, because every value-to-pixel mapping
        /// divides or multiplies by it.
        /// </summary>
        public double m_height;
        private double m_oldItemVal = 0;


        public string TC_OrderPrice
        {
            get
            {
                return infoItem.text_value.Text;
            }
        }

        /// <summary>
        /// orderList holds only TagItems added with type 1 other than the two built-in tags.
        /// TC_ClearView empties orderList and the canvas but leaves TagList as it is.
        /// </summary>
        private List<UserControl> TagList = new List<UserControl>();
        private List<TagItem> orderList = new List<TagItem>();

        public Canvas TC_ItemCanva
        {
            get
            {
                return Item_Canvas;
            }
        }

        public double TC_Max
        {
            get { return m_max; }
        }

        public double TC_Min
        {
            get { return m_min; }
        }

        public bool TC_IsOnlyOne
        {
            get
            {
                return true;
            }
        }

        public virtual int TC_ScaleCount
        {
            get { return 0; }
        }

        public BaseScale()
        {
            InitializeComponent();

            // Ties the item canvas size to this control's actual size, so ActualWidth checks on
            // Item_Canvas follow the scale's layout.
            setCanvasBinding(Item_Canvas);
            this.SizeChanged += new SizeChangedEventHandler(BaseScale_SizeChanged);
        }

        void BaseScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_height = e.NewSize.Height;
        }

        public void setCanvasBinding(Canvas cv)
        {
            Binding wBinding = new Binding("ActualWidth");
            wBinding.Source = this;
            cv.SetBinding(Canvas.WidthProperty, wBinding);
            Binding hBinding = new Binding("ActualHeight");
            hBinding.Source = this;
            cv.SetBinding(Canvas.HeightProperty, hBinding);
        }

        public virtual void TC_Close()
        {
            mainCtrl = null;
        }
        public virtual void TC_ClearView()
        {
            this.Item_Canvas.Children.Clear();
            this.orderList.Clear();
        }

        public virtual void TC_SetComponent(int type, string param)
        {
        }

        public virtual void TC_DrawScale(double max, double min, int count)
        {
            this.m_max = max;
            this.m_min = min;
            // ActualHeight is 0 before the first layout pass. A later SizeChanged then supplies
            // the real height.
            this.m_height = this.ActualHeight;
        }

        private bool isIniTag = false;
        private bool isIniInfo = false;

        /// <summary>
        /// Moves the value tag to the y of param["value"] and optionally recolours it from
        /// param["color"].
        /// </summary>
        public virtual void TC_DrawItem(Dictionary<string, string> param)
        {
            // Removed up front and re-added only at the end, so a missing or empty value leaves
            // the tag hidden.
            if (this.Item_Canvas.Children.Contains(this.tItem))
            {
                this.Item_Canvas.Children.Remove(this.tItem);
            }

            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }

            if (!param.ContainsKey("value"))
            {
                return;
            }
            string v = param["value"];
            if (!string.IsNullOrEmpty(v))
            {
                tItem.text_value.Text = v;
                double value = 0; ;
                Double.TryParse(v, out value);
                // Fraction trace: for "3 1/4", ss=1 and e=3, so value=3 plus 1/4 = 3.25. For
                // "1/4", TryParse fails, ss=-1 and e=1, so the substring is "1" and value=0.25.
                if(v.IndexOf("/") > 0)
                {
                    int ss = v.IndexOf(" ");
                    int e = v.IndexOf("/");
                    if (ss > 0)
                    {
                        Double.TryParse(v.Substring(0, ss), out value);
                    }
                    if (e > ss)
                    {
                        value += double.Parse(v.Substring(ss+1, e-ss-1)) / double.Parse(v.Substring(e + 1));
                    }
                }
                m_oldItemVal = value;
                // Example: height 200, max 110, min 90 and value 100 give dy = 10 * 10 = 100
                // pixels from the top.
                double dy = (m_height /(m_max -m_min) ) * (m_max - value);
                // Shifts the tag 7 px up from the value's y.
                Canvas.SetTop(tItem, dy - 7);
                // One-time tag setup. isIniTag becomes true only once the canvas is wider than the
                // margin, so the setup repeats on each call until layout has given the canvas a
                // width.
                if (!isIniTag)
                {
                    Canvas.SetLeft(tItem, 1);
                    Panel.SetZIndex(tItem, 1);
                    tItem.Bvalue.CornerRadius = new CornerRadius(0);
                    // The mere presence of a "color" key switches the text to white, even if its
                    // value is empty.
                    if (param.ContainsKey("color"))
                    {
                        tItem.text_value.Foreground = Brushes.White;
                    }
                    if (TC_Container == 2)
                    {
                        if (Item_Canvas.ActualWidth > 5) tItem.Width = Item_Canvas.ActualWidth - 5;
                    }
                    else
                    {
                        if (Item_Canvas.ActualWidth > 2) tItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                    }
                    isIniTag = Item_Canvas.ActualWidth > (TC_Container == 2 ? 5 : 2);
                }
                if (param.ContainsKey("color"))
                {
                    string s = param["color"];
                    if (!string.IsNullOrEmpty(s))
                    {
                        // BrushConverter accepts forms such as "#FF0000" or color names and throws
                        // on text it cannot read.
                        tItem.Bvalue.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(s);
                    }
                }

                this.Item_Canvas.Children.Add(tItem);
            }
        }

        /// <summary>
        /// Type 0 takes the item off the canvas and out of both lists. Any other type adds it, and
        /// only type 1 registers it in orderList.
        /// </summary>
        public virtual void TC_PutTagItem(UserControl item, int type = 1)
        {
            // Removing first avoids adding an element that is already a child of the canvas, which
            // the panel rejects.
            if (this.Item_Canvas.Children.Contains(item))
            {
                this.Item_Canvas.Children.Remove(item);
            }

            if (type == 0)
            {
                if (this.TagList.Contains(item)) TagList.Remove(item);
                if (typeof(TagItem) == item.GetType())
                {
                    TagItem sItem = item as TagItem;
                    if (this.orderList.Contains(sItem)) orderList.Remove(sItem);
                }
            }
            else
            {
                if (this.Item_Canvas.ActualWidth > 2)
                {
                    item.MaxWidth = this.Item_Canvas.ActualWidth - 2;
                }
                this.Item_Canvas.Children.Add(item);

                this.TagList.Add(item);
                // The built-in value and info tags are kept out of orderList even when passed with
                // type 1.
                if (type == 1 && item != this.infoItem && item != this.tItem)
                {
                    TagItem sItem = item as TagItem;
                    this.orderList.Add(sItem);
                }
            }
        }

        public void removeInfoItem()
        {
            this.Item_Canvas.Children.Remove(this.infoItem);
        }
        /// <summary>
        /// One-time setup of the info label. It needs mainCtrl and uses the canvas width at the
        /// moment of the first call.
        /// </summary>
        private void CreatInfoItem()
        {
            if (!isIniInfo)
            {
                Canvas.SetLeft(infoItem, 1);
                Panel.SetZIndex(infoItem, 9);
                if (TC_Container == 2)
                {
                    infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    infoItem.Width = Item_Canvas.ActualWidth - 5;
                }
                else
                {
                    infoItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                }

                // Colours are swapped on purpose: the label background follows the chart font
                // colour and its text follows the chart background.
                mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, Border.BackgroundProperty, GlobalSettingKey.ChartFontColor);
                if (mainCtrl.TC_ContainerType != 2 || mainCtrl.TC_isNormalType)
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground);
                }
                else
                {
                    infoItem.text_value.Foreground = Brushes.White;
                }

                isIniInfo = true;
            }
        }

        /// <summary>
        /// Sets up the info label if needed and shows it once a valid range exists. Repeated calls
        /// do not add it twice.
        /// </summary>
        public void addInfoItem()
        {
            this.CreatInfoItem();

            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }

            if (!this.Item_Canvas.Children.Contains(this.infoItem))
            {
                this.Item_Canvas.Children.Add(this.infoItem);
            }
        }

        /// <summary>
        /// Passes an empty value, so the label text is computed from dy.
        /// </summary>
        public virtual void DrawInfo(double dy, TagItem titem = null, bool isOrder = false)
        {
            string temp = "";
            this.DrawInfo(dy, ref temp, titem, isOrder);
        }
        /// <summary>
        /// Positions titem, or the info label when titem is null, at dy. The text comes from
        /// titemvalue when given, otherwise from the axis value at dy. A negative dy hides the tag.
        /// </summary>
        public virtual void DrawInfo(double dy, ref string titemvalue, TagItem titem = null, bool isOrder = false)
        {
            if (titem == null)
            {
                this.CreatInfoItem();
                titem = this.infoItem;
            }

            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }
            if (dy < 0)
            {
                if (this.Item_Canvas.Children.Contains(titem))
                {
                    this.Item_Canvas.Children.Remove(titem);
                }
                return ;
            }
            if (string.IsNullOrWhiteSpace(titemvalue))
            {
                // Inverse of the axis mapping: height 200, max 110, min 90 and dy 50 give 110 -
                // 50*20/200 = 105.
                double tempValue = m_max - (dy * (m_max - m_min)) / m_height;

                if (line_type == (int)ScaleType.NumberValue)
                {
                    // Number scales format a long: 105 becomes 1050000000000 before
                    // TC_ValueFormat. The info label and order tags then go through TC_TickValue.
                    titem.text_value.Text = mainCtrl.TC_ValueFormat((long)(tempValue * 10000000000));
                    if (titem == this.infoItem || isOrder) {
                        titem.text_value.Text = mainCtrl.TC_TickValue(titem.text_value.Text);
                    }
                }
                else
                {
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(tempValue, line_type);
                }
            }
            else
            {
                if (line_type == (int)ScaleType.NumberValue)
                {
                    titem.text_value.Text = mainCtrl.TC_ValueFormat((long)(Convert.ToDouble(titemvalue) * 10000000000));
                }
                else
                {
                    double value = 0;
                    Double.TryParse(titemvalue, out value);
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(value, line_type);
                }
            }
            Canvas.SetTop(titem, dy - 7);
        }

        /// <summary>
        /// Same mapping as TC_DrawItem without the range check: max 110, min 90, height 200 and
        /// price 100 give y 100.
        /// </summary>
        public double GetOnlyYcoordinate(double ClosePrice)
        {
            return (this.m_max - ClosePrice) / (this.m_max - this.m_min) * this.m_height;
        }

        /// <summary>
        /// Every path returns NaN. The axis value at dy is returned only through context, as text,
        /// and only when the range is valid and dy is not negative.
        /// </summary>
        public virtual double GetYcoordinate(double dy, double OpenPrice, double ClosePrice, ref string context)
        {
            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return double.NaN;
            }
            if (dy < 0)
            {
                return double.NaN;
            }

            double tempValue = m_max - (dy * (m_max - m_min)) / m_height;
            context = tempValue.ToString();
            return double.NaN;
        }

		/// <summary>
		/// Returns "0" for an unset range or negative dy. Otherwise it formats the axis value at
		/// dy, multiplied by 10000000000, with TC_Decimal decimals.
		/// </summary>
		public string TC_getScaleValue(double dy)
		{
            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return "0";
            }
            if (dy < 0)
            {
                return "0";
            }

            double tempValue = m_max - (dy * (m_max - m_min)) / m_height;
            tempValue *= 10000000000;
            return mainCtrl.TC_ValueFormat(tempValue, line_type, TC_Decimal);
		}

        public int TC_row
        {
            get;
            set;
        }

        /// <summary>
        /// Makes the value tag's background follow the path's Stroke. It has no effect once the
        /// tag's one-time setup in TC_DrawItem has finished.
        /// </summary>
        public void SetPathColorBinding(Path dPath)
        {
            if (isIniTag)
            {
                return;
            }
            Binding tokenBinding = new Binding("Stroke");
            tokenBinding.Source = dPath;
            tItem.Bvalue.SetBinding(Border.BackgroundProperty, tokenBinding);
        }

        /// <summary>
        /// Makes the tag text follow the path's Tag. Like the colour binding, it is skipped once
        /// isIniTag is set.
        /// </summary>
        public void SetPathTagBinding(Path dPath)
        {
            if (isIniTag)
            {
                return;
            }
            Binding tokenBinding = new Binding("Tag");
            tokenBinding.Source = dPath;
            tItem.text_value.SetBinding(TextBlock.TextProperty, tokenBinding);
        }
    }
}
