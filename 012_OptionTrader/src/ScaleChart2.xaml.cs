/*
 * Draws the axes of a strike-based chart: a border, rotated strike labels along the bottom, six
 * evenly spaced value labels on the right with four interior gridlines, and highlighted labels
 * that SetCurrentXY moves to a point. scale_type 0 reads its value range from
 * MaximumPainChart.self and abbreviates large numbers. scale_type 1 reads IVChart.self and adds a
 * second highlighted label for a second value. Each Loaded and ClearData re-reads the canvas size
 * and redraws the border, the labels and the gridlines in that order, while the two registered
 * messages rebuild only the right-hand labels. Highlighted labels are hidden by moving them to
 * negative canvas coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;

namespace OptionTrader
{
    public partial class ScaleChart2 : UserControl
    {
        double width, height;
        /// <summary>
        /// Number of value labels on the right axis; they split the height into show_count - 1
        /// equal bands.
        /// </summary>
        int show_count = 6;
        /// <summary>
        /// Highlighted label containers kept for the control's lifetime; AddScaleXText and
        /// AddScaleYText re-add them to their canvases after each clear.
        /// </summary>
        Border borderX = new Border();
        Border borderY = new Border();
        Border borderY2 = new Border();
        TextBlock textX = new TextBlock();
        TextBlock textY = new TextBlock();
        TextBlock textY2 = new TextBlock();
        public int scale_type = 0; //0:左邊右邊都是同一個單位 1:左右不同單位
        /// <summary>
        /// Keeps the styling of the highlighted labels to the first load, since Loaded can fire
        /// again when the control is attached again.
        /// </summary>
        bool isFirstLoad = true;

        public ScaleChart2(int type)
        {
            InitializeComponent();
            scale_type = type;
            Loaded += ScaleChart2_Loaded;
            Unloaded += ScaleChart2_Unloaded;

            Func.RegisterMessage(this, "OptionTrader_ChangeMaximumPainChartYScale");
            Func.RegisterMessage(this, "OptionTrader_ChangeIVChartYScale");
        }

        void ScaleChart2_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void ScaleChart2_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                this.borderX.Padding = new Thickness(1, 0, 1, 0);
                this.borderX.Width = 100;
                this.borderX.Height = 30;
                this.borderY.Padding = new Thickness(1, 0, 1, 0);
                this.borderY.Width = 100;
                this.borderY.Height = 30;
                // borderY2 is sized, and later added to the canvas, only for two-unit scales.
                if(this.scale_type == 1)
                {
                    this.borderY2.Padding = new Thickness(1, 0, 1, 0);
                    this.borderY2.Width = 100;
                    this.borderY2.Height = 30;
                }
                this.textX.Foreground = Brushes.White;
                this.textX.Background = new BrushConverter().ConvertFromString("#A9A9A9") as SolidColorBrush;
                this.textX.Padding = new Thickness(2, 0, 2, 0);
                this.textX.FontSize = 11;
                this.textX.VerticalAlignment = VerticalAlignment.Top;
                this.textX.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                RotateTransform rotateTransform1 = new RotateTransform(-40);
                this.textX.LayoutTransform = rotateTransform1;
                // The negative margin shifts the rotated strike text left and up inside borderX.
                this.textX.Margin = new Thickness(-15, -4, 0, 0);
                this.borderX.Child = this.textX;
                if (this.scale_type == 0)
                {
                    this.textY.Foreground = Brushes.White;
                    this.textY.Background = new BrushConverter().ConvertFromString("#A9A9A9") as SolidColorBrush;
                    this.textY.Padding = new Thickness(2, 0, 2, 0);
                    this.textY.FontSize = 11;
                    this.textY.VerticalAlignment = VerticalAlignment.Center;
                    this.textY.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.borderY.Child = this.textY;
                }
                else
                {
                    this.textY.Foreground = Brushes.White;
                    this.textY.Background = new BrushConverter().ConvertFromString("#F9B530") as SolidColorBrush;
                    this.textY.Padding = new Thickness(2, 0, 2, 0);
                    this.textY.FontSize = 11;
                    this.textY.VerticalAlignment = VerticalAlignment.Center;
                    this.textY.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.borderY.Child = this.textY;
                    this.textY2.Foreground = Brushes.White;
                    this.textY2.Background = new BrushConverter().ConvertFromString("#009FE8") as SolidColorBrush;
                    this.textY2.Padding = new Thickness(2, 0, 2, 0);
                    this.textY2.FontSize = 11;
                    this.textY2.VerticalAlignment = VerticalAlignment.Center;
                    this.textY2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.borderY2.Child = this.textY2;

                }
            }

            // Runs on every load, so the size and the labels follow the latest layout.
            width = myCanvas.ActualWidth;
            height = myCanvas.ActualHeight;
            DrawBorder();
            AddScaleXText();
            AddScaleYText();
            AddScaleYLine();
        }

        private void DrawBorder()
        {
            try
            {
                // Closed rectangle through the four corners of the cached size.
                String blockD = string.Format("M 0 0 L 0 {0} L {1} {2} L {3} 0 L 0 0", height, width, height, width);
                path_border.Data = Geometry.Parse(blockD);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ClearData()
        {
            // Clears both label canvases, including the highlighted labels, then rebuilds
            // everything from the current canvas size.
            canvas_bottom.Children.Clear();
            canvas_right.Children.Clear();

            width = myCanvas.ActualWidth;
            height = myCanvas.ActualHeight;
            DrawBorder();
            AddScaleXText();
            AddScaleYText();
            AddScaleYLine();
        }

        private void AddScaleXText()
        {
            try
            {
                canvas_bottom.Children.Clear();
                canvas_bottom.Children.Add(borderX);
                // Placed off-canvas until SetCurrentXY moves it; the z-index keeps it above the
                // strike labels added after it.
                Canvas.SetLeft(borderX, -100);
                Canvas.SetTop(borderX, 2);
                Panel.SetZIndex(borderX, 100);

                // Each strike gets an equal slot; with width 600 and 10 strikes, each slot is 60
                // px.
                double linewidth = width / Common.list_price.Count;
                double print_width = -100;

                for (int i = 0; i < Common.list_price.Count; ++i)
                {
                    // Left edge of the label is the slot centre minus 40 px: with 60 px slots, i=0
                    // gives 0 - 40 + 30 = -10 and i=1 gives 50.
                    double text_x = (linewidth * i) - 20 + linewidth / 2 - 20;

                    // -100 means nothing has been printed yet; a later label closer than 14 px to
                    // the last printed one is skipped.
                    if (print_width > -100 && text_x - print_width < 14)
                    {
                        continue;
                    }
                    print_width = text_x;

                    TextBlock canvasText = new TextBlock();
                    canvasText.Foreground = Func.GetResource("OptionTrader.Foreground", null) as SolidColorBrush;
                    canvasText.FontSize = 11;
                    canvasText.Width = 50;
                    canvasText.TextAlignment = TextAlignment.Right;
                    canvasText.VerticalAlignment = VerticalAlignment.Top;
                    RotateTransform rotateTransform1 = new RotateTransform(-40);
                    canvasText.LayoutTransform = rotateTransform1;
                    Canvas.SetTop(canvasText, -1);
                    Canvas.SetLeft(canvasText, text_x);

                    // A strike missing from the map throws here; the catch below logs it, and the
                    // remaining labels are not drawn.
                    String strikeStr = Common.strike_strikePrice_map[Common.list_price[i]];
                    decimal strike;
                    strike = 0;
                    // A strike that is not a plain number is parsed after stripping the first
                    // matching suffix from Common.SetPRIADJ; if no suffix matches, strike stays 0.
                    if (!decimal.TryParse(strikeStr, out strike))
                    {
                        // can't parse plain decimal
                        // need PRIADJ
                        foreach (string str in Common.SetPRIADJ)
                        {
                            if (strikeStr.EndsWith(str))
                            {
                                decimal.TryParse(strikeStr.Replace(str, ""), out strike);
                                break;
                            }
                        }
                    }
                    string priadj = "";


                    // The same suffix is looked up again so it can be appended after reformatting.
                    foreach (string str in Common.SetPRIADJ)
                    {
                        if (strikeStr.EndsWith(str))
                        {
                            priadj = str;
                            break;
                        }
                    }

                    // A positive digit_len fixes the number of decimals, so 2 turns 150 into
                    // "150.00" followed by any suffix; otherwise the decimal's own text is used
                    // and the suffix is dropped.
                    if (OptionSelector.digit_len > 0)
                    {
                        strikeStr = string.Format("{0:F" + Convert.ToInt32(OptionSelector.digit_len) + "}", strike) + priadj;
                    }
                    else
                    {
                        strikeStr = strike.ToString();
                    }

                    canvasText.Text = strikeStr;
                    canvas_bottom.Children.Add(canvasText);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddScaleYText()
        {
            try
            {
                canvas_right.Children.Clear();
                canvas_right.Children.Add(borderY);
                if (this.scale_type == 1)
                {
                    canvas_right.Children.Add(borderY2);
                }
                // Highlighted labels start above the visible area until SetCurrentXY places them.
                Canvas.SetTop(borderY, -100);
                Canvas.SetLeft(borderY, 1);
                Panel.SetZIndex(borderY, 100);
                if (this.scale_type == 1)
                {
                    Canvas.SetTop(borderY2, -100);
                    Canvas.SetLeft(borderY2, 1);
                    Panel.SetZIndex(borderY2, 100);
                }

                // Pixel gap between value labels; height 300 with six labels gives 60.
                double linewidth = height/(show_count-1);

                // A zero height leaves only the off-canvas highlighted labels on this canvas.
                if (linewidth == 0)
                {
                    return;
                }

                decimal min = 0;
                decimal avg = 0;
                // Type 0 scales from zero to m_max and type 1 from m_min to m_max; an m_max of
                // 2,500,000 gives a step of 500,000.
                if (this.scale_type == 0)
                {
                    avg = MaximumPainChart.self.m_max / (show_count - 1);
                }
                else
                {
                    min = IVChart.self.m_min;
                    avg = (IVChart.self.m_max - IVChart.self.m_min) / (show_count - 1);
                }

                for (int i = 0; i < show_count; ++i)
                {
                    TextBlock canvasText = new TextBlock();
                    canvasText.Foreground = Func.GetResource("OptionTrader.Foreground", null) as SolidColorBrush;
                    canvasText.FontSize = 11;
                    canvasText.Width = 70;
                    canvasText.TextAlignment = TextAlignment.Left;
                    // The bottom offset lowers the label by half its font size plus one pixel, so
                    // the text centres on its gridline.
                    Canvas.SetBottom(canvasText, linewidth * i - canvasText.FontSize / 2 - 1);
                    Canvas.SetLeft(canvasText, 2);

                    decimal val = avg * i + min;
                    string valStr = "";
                    if (scale_type == 0)
                    {
                        // Scale 0 abbreviates: with the 500,000 step, i=3 gives 1,500,000, shown
                        // as "1.5M"; values under 1000 are rounded to whole numbers.
                        if (val >= 1000000000)
                        {
                            val = val / 1000000000;
                            valStr = Math.Round(val, 1, MidpointRounding.AwayFromZero).ToString("N1") + "B";
                        }
                        else if (val >= 1000000)
                        {
                            val = val / 1000000;
                            valStr = Math.Round(val, 1, MidpointRounding.AwayFromZero).ToString("N1") + "M";
                        }
                        else if (val >= 1000)
                        {
                            val = val / 1000;
                            valStr = Math.Round(val, 1, MidpointRounding.AwayFromZero).ToString("N1") + "K";
                        }
                        else
                        {
                            valStr = Math.Round(val, 0, MidpointRounding.AwayFromZero).ToString("N0");
                        }
                    }
                    else
                    {
                        // Scale 1 shows two decimals, rounding midpoints away from zero.
                        valStr = Math.Round(val, 2, MidpointRounding.AwayFromZero).ToString();
                    }
                    

                    canvasText.Text = valStr;
                    canvas_right.Children.Add(canvasText);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AddScaleYLine()
        {
            try
            {
                double linewidth = height / (show_count - 1);
                if (linewidth == 0)
                {
                    return;
                }

                String blockD2 = "M 0 0";
                // Only the interior lines are drawn, since the border covers the top and bottom;
                // height 300 gives lines at 60, 120, 180 and 240.
                for (int i = 1; i < show_count - 1; ++i)
                {
                    blockD2 += " M 0 " + linewidth * i + " L " + width + " " + linewidth * i;
                }

                path_y.Data = Geometry.Parse(blockD2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves the highlighted labels to a point. list holds x pixel, strike key, y pixel and y
        /// value, and for scale_type 1 also y2 pixel and y2 value at indexes 4 and 5. Null hides
        /// the labels.
        /// </summary>
        public void SetCurrentXY(List<decimal> list)
        {
            if (list == null)
            {
                textX.Text = "";
                // Hidden by moving off-canvas, farther out than the -100 used at setup.
                Canvas.SetLeft(borderX, -200);
                textY.Text = "";
                Canvas.SetTop(borderY, -200);
                if (this.scale_type == 1)
                {
                    this.textY2.Text = "";
                    Canvas.SetTop(borderY2, -200);
                }
                return;
            }

            if (this.scale_type == 0)
            {
                double ActualX = (double)list[0];
                double ActualY = (double)list[2];

                decimal strikePrice = list[1];
                decimal Y = list[3];

                //stike price
                String strike = Common.strike_strikePrice_map[strikePrice];
                // Same strike parsing and suffix handling as AddScaleXText, so this label matches
                // the axis label.
                decimal val = 0;
                if (!decimal.TryParse(strike, out val))
                {
                    // can't parse plain decimal
                    // need PRIADJ
                    foreach (string str in Common.SetPRIADJ)
                    {
                        if (strike.EndsWith(str))
                        {
                            decimal.TryParse(strike.Replace(str, ""), out val);
                            break;
                        }
                    }
                }
                string priadj = "";
                foreach (string str in Common.SetPRIADJ)
                {
                    if (strike.EndsWith(str))
                    {
                        priadj = str;
                        break;
                    }
                }

                if (OptionSelector.digit_len > 0)
                {
                    strike = string.Format("{0:F" + Convert.ToInt32(OptionSelector.digit_len) + "}", val) + priadj;
                }
                else
                {
                    strike = val.ToString();
                }

                textX.Text = strike;
                // Centred horizontally on the point using the label's width from the last layout.
                Canvas.SetLeft(borderX, ActualX - borderX.ActualWidth / 2);

                //Y
                decimal valY = Y;
                String valYStr = "";

                // Values of 1000 and above are shown in whole thousands, so 12,600 becomes "13K".
                if (Y >= 1000)
                {
                    valY = Y / 1000;
                    valYStr = Math.Round(valY, 0, MidpointRounding.AwayFromZero).ToString("N0") + "K";
                }
                else
                {
                    valYStr = Math.Round(valY, 0, MidpointRounding.AwayFromZero).ToString("N0");
                }
                textY.Text = valYStr;
                Canvas.SetTop(borderY, ActualY - borderY.ActualHeight / 2);
            }
            else
            {
                double ActualX = (double)list[0];
                double ActualY = (double)list[2];
                double ActualY2 = (double)list[4];

                decimal strikePrice = list[1];
                decimal Y = list[3];
                decimal Y2 = list[5];

                //stike price
                String strike = Common.strike_strikePrice_map[strikePrice];
                decimal val = 0;
                if (!decimal.TryParse(strike, out val))
                {
                    // can't parse plain decimal
                    // need PRIADJ
                    foreach (string str in Common.SetPRIADJ)
                    {
                        if (strike.EndsWith(str))
                        {
                            decimal.TryParse(strike.Replace(str, ""), out val);
                            break;
                        }
                    }
                }
                string priadj = "";
                foreach (string str in Common.SetPRIADJ)
                {
                    if (strike.EndsWith(str))
                    {
                        priadj = str;
                        break;
                    }
                }

                if (OptionSelector.digit_len > 0)
                {
                    strike = string.Format("{0:F" + Convert.ToInt32(OptionSelector.digit_len) + "}", val) + priadj;
                }
                else
                {
                    strike = val.ToString();
                }

                textX.Text = strike;
                Canvas.SetLeft(borderX, ActualX - borderX.ActualWidth / 2);

                //Y
                decimal valY = Y;
                // Scale 1 shows both values unrounded, in the decimal's own text.
                String valYStr = valY.ToString();
                textY.Text = valYStr;
                Canvas.SetTop(borderY, ActualY - borderY.ActualHeight / 2);

                decimal valY2 = Y2;
                String valYStr2 = valY2.ToString();
                textY2.Text = valYStr2;
                Canvas.SetTop(borderY2, ActualY2 - borderY.ActualHeight / 2);
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionTrader_ChangeMaximumPainChartYScale")
                {
                    // Both messages refresh only the value labels; the gridlines depend on height
                    // alone and are left as they are.
                    AddScaleYText();
                }
                else if (Group.ToString() == "OptionTrader_ChangeIVChartYScale")
                {
                    AddScaleYText();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
