/*
 * Draws a vertical value axis for one chart row: a column of labels plus one WPF Path of tick
 * marks, on a canvas placed behind the control's other children. TC_DrawScale derives the label
 * count from the control height, rounds the requested max and min outward to a "nice" step found
 * by nicenum, writes the adjusted limits back through mainCtrl, then lays out labels and ticks.
 * The limits, count and range it stores in m_max, m_min, m_count and m_maxmin decide on the next
 * call whether recalculation is needed. moveOrder places tag controls using the same limits and
 * m_height. TC_SetComponent binds the tick colour, and TC_Close nulls the drawing fields.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using I4Framework;
using QuasaVan;

namespace TechLine.Components.Base
{   
    /// <summary>
    /// Scale control
    /// </summary>
    public class Background_Scale : BaseScale
    {
        /// <summary>
        /// Number of labels from the last TC_DrawScale; any draw that passes the range checks
        /// leaves it at 2 or more.
        /// </summary>
        public override int TC_ScaleCount { 
            get { return m_count; } 
        }

        /// <summary>
        /// Hosts the labels and the tick Path; it is emptied and refilled on every draw.
        /// </summary>
        private Canvas Scale_Canvas = new Canvas();
        private System.Windows.Shapes.Path drawPath = new System.Windows.Shapes.Path();
        /// <summary>
        /// The single figure that all tick segments are appended to; its segments are cleared at
        /// the start of each draw.
        /// </summary>
        private PathFigure myPathFigure = new PathFigure();
        private PathGeometry myPathGeometry = new PathGeometry();
        /// <summary>
        /// Labels made by the latest draw, from i = 0 (the minimum, at the bottom) upward.
        /// </summary>
        private List<Label> infoList = new List<Label>();
        private List<UserControl> TagList = new List<UserControl>();
        
        /// <summary>
        /// Height seen by the last draw; a different height triggers a fresh count from
        /// scale_interval.
        /// </summary>
        private double m_oldH = 0.0;
        private int m_count;

        /// <summary>
        /// Value that tItem is re-placed at after each redraw.
        /// </summary>
        private double m_oldItemVal;
        /// <summary>
        /// Range max - min last used; a change forces the count and nice limits to be recomputed.
        /// In the fraction branch it briefly holds the range in units of 1/denominator.
        /// </summary>
        private double m_maxmin;

        /// <summary>
        /// Constructor
        /// </summary>
        public Background_Scale()
        {
            //Initialize Path
            drawPath.StrokeThickness =1.0;
            // The geometry and figure are built once and reused; a redraw only replaces the
            // figure's segments.
            myPathGeometry.Figures.Add(myPathFigure);
            drawPath.Data = myPathGeometry;
            //bind Canvs to Scale
            this.Children.Insert(0, Scale_Canvas);
            setCanvasBinding(Scale_Canvas);
            //Init Max&Min
            m_max = Double.MinValue;
            m_min = Double.MaxValue;
        }

        /// <summary>
        /// TC_Close() to close Control
        /// </summary>
        public override void TC_Close()
        {
            // After this the canvas, figure, geometry and path are null, so TC_ClearView or
            // TC_DrawScale on the closed control would dereference null.
            base.TC_Close();
            Scale_Canvas.Children.Clear();
            Scale_Canvas = null;
            myPathFigure.Segments.Clear();
            myPathFigure = null;
            myPathGeometry = null;
            drawPath = null;
        }

        /// <summary>
        /// Clear scale info
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            Scale_Canvas.Children.Clear();
            // Resetting the sentinels makes the next draw treat its max and min as changed.
            m_max = Double.MinValue;
            m_min = Double.MaxValue;
        }

        /// <summary>
        /// TC_SetComponent Set 1) type 2) param
        /// </summary>
        /// <param name="type">type:0  param:自動區分顏色</param>
        public override void TC_SetComponent(int type, string param)
        {
            // line_type selects the label formatting path in TC_DrawScale (0 scales values by
            // 10^10 before TC_ValueFormat); the tick stroke takes the global chart border colour
            // through mainCtrl.
            line_type = type;
            mainCtrl.TC_SetGlobalBinding(drawPath, System.Windows.Shapes.Shape.StrokeProperty, GlobalSettingKey.ChartBorderColor, null);
        }

        /// <summary>
        /// TC_Draw Scale by max,min,count of info
        /// </summary>
        /// <param name="max">max number</param>
        /// <param name="min">min number</param>
        /// <param name="count">count of scale</param>
        public override void TC_DrawScale(double max, double min, int count)
        {
            // Without mainCtrl nothing can be formatted or written back, so the previous drawing
            // is left as it is.
            if (mainCtrl == null)
            {
                return;
            }

            // Old labels and ticks go before the range check, so an all-zero or inverted range
            // leaves a blank axis rather than stale labels.
            Scale_Canvas.Children.Clear();
            myPathFigure.Segments.Clear();
            infoList.Clear();
            if ((max == 0 && min == 0) || min > max)
            {
                return;
            }

            bool isUpCount = false;

            // A new height recomputes the count at one label per scale_interval pixels, forced odd
            // and at least 2: height 300 gives 300/25 = 12, made 11; height 40 gives 1, raised to
            // 2.
            if (m_oldH != this.ActualHeight)
            {
                m_oldH = this.ActualHeight;
                int dif = (int)(this.ActualHeight) / scale_interval;
                if (dif % 2 == 0)
                {
                    dif--;
                }
                if (dif < 2)
                {
                    dif = 2;
                }
                m_count = dif;
                isUpCount = true;
            }
            else if (m_count == 2)
            {
                // With the height unchanged, a count stuck at 2 is retried, this time without the
                // odd adjustment.
                m_count = (int)(this.ActualHeight) / scale_interval;
                isUpCount = true;
            }

            decimal d_dif;
            d_dif = 0;

            // A flat range is widened by a quarter of the value's magnitude, e.g. 100 and 100
            // become 125 and 75, and the widened limits are written back; both zero has already
            // returned above.
            if (max == min)
            {
                max += Math.Abs(max) / 4;
                min -= Math.Abs(min) / 4;
                mainCtrl.TC_SetScaleMax(TC_row, max);
                mainCtrl.TC_SetScaleMin(TC_row, min);
            }

            // Recalculation happens only when the limits differ from those stored by the previous
            // draw.
            if (m_max != max || m_min != min)
            {
                m_max = max;
                m_min = min;
                if (m_maxmin != max - min)
                {
                    m_maxmin = max - min;
                    isUpCount = true;
                }

                // Nice limits and the tick count are recomputed only when the height or range
                // changed and more than 2 labels fit.
                if (isUpCount && m_count > 2)
                {
                    //number to .0000000
                    double sv;
                    // The formatter is given the value scaled by 10^10, the same scaling the
                    // line_type 0 labels use below.
                    sv = (double)((decimal)m_min * 10000000000m);
                    string do_min = mainCtrl.TC_ValueFormat(sv, line_type, TC_Decimal);

                    double get_interval = 0;

                    // A '/' in the formatted minimum means the formatter returned a fraction,
                    // "whole numerator/denominator" or just "numerator/denominator"; the limits
                    // are then snapped in units of 1/denominator.
                    if (do_min.IndexOf("/") > 0)
                    {
                        // With no space, stPosNum is -1, the numerator substring starts at 0 and
                        // the whole part stays 0; "12 3/8" gives 12, 3 and 8.
                        int stPosNum = do_min.IndexOf(" ");
                        int pos_ = do_min.IndexOf("/");

                        int Min_bunaker = 0;
                        if (stPosNum > 0)
                        {
                            int.TryParse(do_min.Substring(0, stPosNum), out Min_bunaker);
                        }
                        int Min_bunshi = int.Parse(do_min.Substring(stPosNum + 1, pos_ - stPosNum - 1));
                        int Min_bunmu = int.Parse(do_min.Substring(pos_ + 1));
                        sv = (double)((decimal)m_max * 10000000000m);
                        string do_max = mainCtrl.TC_ValueFormat(sv, line_type, TC_Decimal);
                        stPosNum = do_max.IndexOf(" ");
                        pos_ = do_max.IndexOf("/");

                        int Max_bunaker = 0;
                        if (stPosNum > 0)
                        {
                            int.TryParse(do_max.Substring(0, stPosNum), out Max_bunaker);
                        }
                        int Max_bunshi = int.Parse(do_max.Substring(stPosNum + 1, pos_ - stPosNum - 1));

                        // Range in units of 1/denominator, using the minimum's denominator for
                        // both ends: from "12 3/8" to "13 1/8" it is 1*8 + (1 - 3) = 6.
                        m_maxmin = (Max_bunaker - Min_bunaker) * Min_bunmu + (Max_bunshi - Min_bunshi);

                        double range = nicenum(m_maxmin, false);
                        if (!Double.IsNaN(range))
                        {
                            get_interval = nicenum(range / 8, true);
                            if (!Double.IsNaN(get_interval))
                            {
                                // Numerators are rounded outward to a multiple of the interval and
                                // turned back into values; the interval is then converted from
                                // numerator units to value units.
                                m_max = Max_bunaker + Math.Ceiling(Max_bunshi / get_interval) * get_interval / Min_bunmu;
                                m_min = Min_bunaker + Math.Floor(Min_bunshi / get_interval) * get_interval / Min_bunmu;

                                get_interval = get_interval / Min_bunmu;
                                d_dif = (decimal)(get_interval);
                            }

                        }
                    }
                    //[’Bestimme ein gutes Maximum und Minimum]
                    else
                    {
                        // Decimal case, e.g. max 103 and min 66: range 37 gives nicenum 50, the
                        // step nicenum(6.25, true) = 5, so the limits become 105 and 65.
                        double range = nicenum(m_maxmin, false);
                        if (!Double.IsNaN(range))
                        {
                            get_interval = nicenum(range / 8, true);
                            if (!Double.IsNaN(get_interval))
                            {
                                d_dif = (decimal)(get_interval);
                                m_max = Math.Ceiling(max / get_interval) * get_interval;
                                m_min = Math.Floor(min / get_interval) * get_interval;
                            }
                        }
                    }
                    // The snapped limits are pushed to mainCtrl for this row.
                    mainCtrl.TC_SetScaleMax(TC_row, m_max);
                    mainCtrl.TC_SetScaleMin(TC_row, m_min);
                    m_maxmin = m_max - m_min;
                    count = 1;
                    // For fixing decimial point
                    // [Anzahl von Dezimal ist unterschiedlich]
                    double interval_range = Math.Pow(10, TC_Decimal);
                    long run = Convert.ToInt64(m_min * interval_range);
                    long get_num = Convert.ToInt64(get_interval * interval_range);
                    if (get_interval > 0 && get_num == 0)
                        get_num = 1;
                    long end = Convert.ToInt64(m_max * interval_range);
                    while (true)
                    {
                        run = run + get_num;
                        // A step of 0 or less ends the loop at once, leaving count 1, which the
                        // check below raises to 2.
                        if (run > end || get_num <= 0)
                            break;
                        count++;
                    } //end while
                    m_count = count;
                }//end of Up Count
            }//end of change data

            if (m_count < 2)
            {
                m_count = 2;
            }

            // The label step is the range split evenly over m_count - 1 gaps, 40/8 = 5 in the
            // example, rounded to 11 places, the digit count of 10000000000.
            d_dif = (decimal)(m_maxmin) / (m_count - 1);
            d_dif = Decimal.Round(d_dif, 10000000000L.ToString().Length);

            m_height = this.ActualHeight;
            // Pixel gap between adjacent labels and between major ticks.
            double height = m_height / (m_count - 1);// scale interval height

            Binding fontColor = new Binding(GlobalSettingKey.ChartFontColor.ToString());
            fontColor.Source = mainCtrl.TC_GlobalSetDB;

            for (int i = 0; i < m_count; i++)
            {
                Label t = new Label();
                t.SetBinding(Label.ForegroundProperty, fontColor);
                t.FontSize = 11;
                t.Width = Scale_Canvas.ActualWidth - 5;
                t.MinHeight = 25;
                t.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                // For a left scale the labels are right-aligned so they end next to the ticks at
                // the canvas's right edge.
                if (mainCtrl.TC_isLeftScalse)
                {
                    t.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                }

                if (line_type == 0)
                {
                    // Label value min + i*step, scaled by 10^10 as on the other formatter call for
                    // this type.
                    double showinfo = (double)(((decimal)m_min + d_dif * i) * 10000000000m);
                    // Value format
                    t.Content = mainCtrl.TC_ValueFormat(showinfo , line_type, TC_Decimal);
                }
                else
                {
                    // Other line types pass the length of the step's text as the decimals count; a
                    // step of 0.25 prints as "0.25", length 4.
                    int get_dectimal = d_dif.ToString().Length;
                    t.Content = mainCtrl.TC_ValueFormat((double)((decimal)m_min + d_dif * i), line_type, get_dectimal);
                }

                double top = height * i;
                // Labels stack up from the bottom; the -12 shift centres a label of about 25
                // pixels on its tick.
                Canvas.SetBottom(t, top - 12);
                // The first label starts the figure with a 4-pixel major tick, on the right edge
                // for a left scale and the left edge otherwise.
                if (i == 0)
                {
                    if (mainCtrl.TC_isLeftScalse)
                    {
                        myPathFigure.StartPoint = new Point(Scale_Canvas.ActualWidth, top);
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(Scale_Canvas.ActualWidth - 4, top), true));
                    }
                    else
                    {
                        myPathFigure.StartPoint = new Point(0, top);
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(4, top), true));
                    }
                }
                else
                {
                    // Each further label adds a 2-pixel minor tick halfway back to the previous
                    // label and a 4-pixel major tick at its own height; segments with isStroked
                    // false only move the pen.
                    if (mainCtrl.TC_isLeftScalse)
                    {
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(Scale_Canvas.ActualWidth, top - height / 2), false));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(Scale_Canvas.ActualWidth - 2, top - height / 2), true));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(Scale_Canvas.ActualWidth, top), false));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(Scale_Canvas.ActualWidth - 4, top), true));
                    }
                    else
                    {
                        myPathFigure.Segments.Add(new LineSegment(
                        new Point(0, top - height / 2), false));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(2, top - height / 2), true));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(0, top), false));
                        myPathFigure.Segments.Add(new LineSegment(
                            new Point(4, top), true));
                    }
                    
                }
                
                Scale_Canvas.Children.Add(t);
                infoList.Add(t);
            }

            // The path is added after the labels, so the ticks draw on top.
            Scale_Canvas.Children.Add(drawPath);

            // A shown tItem is re-placed by the new limits: height 400, range 65 to 105 and value
            // 85 give 400/40*20 = 200, plus 7.
            if (Item_Canvas.Children.Contains(tItem))
            {
                double rate = m_height / (m_max - m_min);
                double newValue = rate * (m_oldItemVal - m_min);
                Canvas.SetBottom(tItem, newValue + 7);
            }
        }

        /// <summary>
        /// Move Order Item
        /// </summary>
        public void moveOrder(int type = 0)
        {
            // Nothing is positioned until mainCtrl returns a bar for index 0.
            if (mainCtrl.TC_GetMainKBar(0) == null)
            {
                return;
            }

            // A zero or flat range would divide by zero in the rate below.
            if ((m_max == 0 && m_min == 0) || m_max == m_min)
            {
                return;
            }

            double rate = m_height / (m_max - m_min);

            for (int i = 0; i < TagList.Count; i++)
            {
                // A TagItem takes its value from TxtValue and also moves the control held in its
                // Tag; any other control carries its value as text in Tag and is clamped to the
                // canvas edges.
                if (TagList[i].GetType() == typeof(TagItem))
                {
                    TagItem ttItem = TagList[i] as TagItem;

                    // The info item, the current item and items with empty text are skipped.
                    if (ttItem == infoItem || ttItem == tItem || ttItem.text_value.Text == "")
                    {
                        continue;
                    }

                    double value = ttItem.TxtValue;
                    // Canvas top for the value: ActualHeight and m_height 400, range 65 to 105 and
                    // value 95 give 400 - 10*30 = 100.
                    double newValue = this.ActualHeight - m_height / (m_max - m_min) * (value - m_min);
                    // A control moves only when not already at that spot; its companion in Tag
                    // sits one pixel higher.
                    if (Canvas.GetTop(ttItem) != newValue - 7 && ttItem.Tag != null)
                    {
                        Canvas.SetTop(ttItem, newValue - 7);
                        Canvas.SetTop((UserControl)ttItem.Tag, newValue - 8);
                    }
                }
                else
                {
                    Object tag = TagList[i].Tag;
                    if (tag == null)
                    {
                        continue;
                    }

                    // Tag must hold text that double.Parse accepts.
                    double value = double.Parse(tag.ToString());
                    double newValue = this.ActualHeight - m_height / (m_max - m_min) * (value - m_min);
                    if (Canvas.GetTop(TagList[i]) != newValue - 7)
                    {
                        // Above the range the control parks at -20, just off the top; below the
                        // range it sits on the bottom edge.
                        if (newValue < 0)
                        {
                            Canvas.SetTop(TagList[i], -20);
                        }
                        else if (newValue > this.ActualHeight)
                        {
                            Canvas.SetTop(TagList[i], this.ActualHeight);
                        }
                        else
                        {
                            Canvas.SetTop(TagList[i], newValue - 7);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Auto calculate the number of info
        /// </summary>
        private double nicenum(double x, bool round)
        {
            // Rounds x to 1, 2, 5 or 10 times its power of ten. With round false it rounds up (37
            // gives 50); with round true it rounds to the nearest (6.25 gives 5). A negative x
            // gives NaN through Log10, which the callers check; an x of 0 yields 0.
            double minGraphUnit;
            double exp = Math.Floor(Math.Log10((double)x));//get the max number
            double f = x / Math.Pow(10, exp);//get the main number
            if (round)
            {
                if (f < 1.5)
                    minGraphUnit = 1;
                else if (f < 3)
                    minGraphUnit = 2;
                else if (f < 7)
                    minGraphUnit = 5;
                else
                    minGraphUnit = 10;
            }
            else
            {
                if (f <= 1)
                    minGraphUnit = 1;
                else if (f <= 2)
                    minGraphUnit = 2;
                else if (f <= 5)
                    minGraphUnit = 5;
                else
                    minGraphUnit = 10;
            }
            minGraphUnit *= Math.Pow(10, exp);
            return minGraphUnit;
        }

        /// <summary>
        /// Auto divide one number
        /// </summary>
        private void trial_divisio_fac(int n)
        {
            // Factors n by trial division and moves m_count to a product of its small factors that
            // stays within the current count. For m_count 11 and n 12: 2 divides twice, new_count
            // goes 2 then 4 and n drops to 3; the outer loop then ends because 3 < 3 fails, and 4
            // is kept as it is below 11 and above the remaining 3.
            int new_count = m_count;
            bool isUpdate = false;
            for (int div = 2; div < n; div++)
            {
                bool is_multi = false;
                for (; n != div; n /= div)
                {
                    if (n % div != 0)
                        break;
                    // A factor larger than the current count ends the search with the best count
                    // found so far.
                    if (div <= m_count)
                    {
                        // [ALLE KOMBINATIONEN PROBIEREN]                        
                        if (isUpdate)
                        {
                            if (is_multi)
                                new_count *= div;
                            else if (div > new_count)
                                new_count = div;
                        }
                        else
                        {
                            new_count = div;
                            isUpdate = true;
                        }
                    }
                    else
                    {
                        m_count = new_count;
                        return;
                    }
                    is_multi = true;
                }
            }
            if (new_count < m_count && new_count > n)
            {
                m_count = new_count;
                return;
            }
            // Otherwise the unfactored remainder of n becomes the count if it fits.
            if (n <= m_count)
            {
                m_count = n;
            }
        }

        /// <summary>
        /// Interval Between Two Scale
        /// </summary>
        protected static int scale_interval = 25;
    }
}
