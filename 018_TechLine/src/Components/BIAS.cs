/*
 * Computes and draws two BIAS lines, each giving the percentage by which a bar's close sits above
 * or below its moving average over a configurable period. TC_SetComponent reads the periods and
 * colours. TC_SetTechData fills one value list per period from the bar data, and TC_DrawTech turns
 * the visible part of each list into a polyline on Tech_Canvas. Live ticks go through
 * TC_SetRealTimeData, which appends or overwrites the newest value, and then TC_RedrawLastBar,
 * which moves only the last vertex of each line. TC_ShowInfo reads the same lists by bar index for
 * the info panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using I4Framework;
using TechLine.Controller;
using System.Windows.Shapes;
using System.Windows.Media;
using TechLine.Components.Base;

namespace TechLine.Components
{
    public class BIAS : BaseControl
    {   
        /// <summary>
        /// Holds one BIAS value per bar for the first period, indexed like GetBarData rows;
        /// list_avg2 does the same for the second period.
        /// </summary>
        List<double> list_avg1 = new List<double>();
        List<double> list_avg2 = new List<double>();
        /// <summary>
        /// Periods in bars; the settings panel limits each to between 1 and int.MaxValue.
        /// </summary>
        public BaseProperty<int> avg_day1 = new BaseProperty<int>(0);
        public BaseProperty<int> avg_day2 = new BaseProperty<int>(0);
        SolidColorBrush line_color = Brushes.White;
        SolidColorBrush line_color2 = Brushes.Red;
        Path drawPath = new Path();
        Path drawPath2 = new Path();
        private PathFigure myPathFigure = new PathFigure();
        private PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        private PathGeometry myPathGeometry = new PathGeometry();
        private PathFigure myPathFigure2 = new PathFigure();
        private PathFigureCollection myPathFigureCollection2 = new PathFigureCollection();
        private PathGeometry myPathGeometry2 = new PathGeometry();
        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();
        /// <summary>
        /// Chains each Path to its geometry, figure collection and single figure once, so later
        /// code only edits the figures' StartPoint and Segments and never reassigns Data.
        /// </summary>
        public BIAS()
        {
            drawPath.StrokeThickness = 1;
            drawPath2.StrokeThickness = 1;
            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;
            drawPath.Data = myPathGeometry;
            myPathFigureCollection2.Add(myPathFigure2);
            myPathGeometry2.Figures = myPathFigureCollection2;
            drawPath2.Data = myPathGeometry2;
            Tech_Canvas.Children.Add(drawPath);
            Tech_Canvas.Children.Add(drawPath2);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
        }
        /// <summary>
        /// Expects four comma-separated fields: period 1, colour 1, period 2, colour 2. A period
        /// that fails to parse keeps its earlier value. An empty string or any other field count
        /// keeps all current settings, but the brushes below are still applied.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] sParam = param.Split(',');
                int param_i = 0;
                if (sParam.Length == 4)
                {
                    if (int.TryParse(sParam[0], out param_i))
                        avg_day1.Value = param_i;
                    if (int.TryParse(sParam[2], out param_i))
                        avg_day2.Value = param_i;
                    try
                    {
                        // A bad colour string throws and is logged; if only the second one fails,
                        // the first colour has already changed.
                        line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(sParam[1]);
                        line_color2 = (SolidColorBrush)new BrushConverter().ConvertFrom(sParam[3]);
                    }
                    catch (Exception stk)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, stk.StackTrace);
                    }
                }
            }

            line_color.Freeze();
            line_color2.Freeze();
            drawPath.Stroke = line_color;
            drawPath2.Stroke = line_color2;
            infoItem2.SetPathColorBinding(drawPath);
            infoItem3.SetPathColorBinding(drawPath2);
        }
        public override string TC_GetParameter()
        {
            // Writes the fields in the order TC_SetComponent reads them; a SolidColorBrush becomes
            // its colour text, which BrushConverter accepts back.
            return string.Format("{0},{1},{2},{3}", avg_day1.Value, drawPath.Stroke,avg_day2.Value,drawPath2.Stroke);
        }

        public override void TC_DrawTech()
        {
            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();
            DrawData(list_avg1, avg_day1.Value);
            // DrawData picks its figure by comparing the period with avg_day1, so with equal
            // periods it would draw list 2 into the first figure. Instead, the second figure
            // reuses the first one's start point and segment objects.
            if (avg_day1.Value != avg_day2.Value)
                DrawData(list_avg2, avg_day2.Value);
            else
            {
                myPathFigure2.StartPoint = myPathFigure.StartPoint;
                for (int i = 0; i < myPathFigure.Segments.Count; i++)
                {
                    myPathFigure2.Segments.Add(myPathFigure.Segments[i]);
                }
            }
        }
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();
        }

        /// <summary>
        /// Builds the BIAS list as (close / average - 1) * 100. The first avg_day bars average over
        /// all bars so far; after that, a running sum adds the new close and drops the close
        /// avg_day rows back. With period 3 and closes 10, 11, 12, 13, the averages 10, 10.5, 11
        /// and 12 give 0, about 4.76, about 9.09 and about 8.33.
        /// </summary>
        void SetData(int avg_day,List<double> list_avg)
        {
            if (TotalBarCount == 0) return;
            list_avg.Clear();
            double avg = 0;
            double avg_value = 0;
            double r_value = 0;
            int row = 0;
            //計算前幾天平均值
            for (; row < avg_day && row < TotalBarCount; row++)
            {
                var bData = GetBarData(row);
                r_value += bData.Close;
                avg_value = r_value / (row + 1);
                avg = ((bData.Close / avg_value) - 1) * 100;
                list_avg.Add(avg);
            }
            for (; row < TotalBarCount; row++)
            {
                var bData = GetBarData(row);
                // Here row is at least avg_day, so this index is the close leaving the window.
                var bData_b = GetBarData(row - avg_day);
                r_value += bData.Close;
                r_value -= bData_b.Close;
                avg_value = r_value / avg_day;
                avg = ((bData.Close / avg_value) - 1) * 100;
                list_avg.Add(avg);
            }
        }
        /// <summary>
        /// Only refreshData recomputes the lists and the title; the value limits are recomputed
        /// from both lists on every call.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (refreshData)
            {
                TC_Period = "(" + avg_day1.Value.ToString() + "," + avg_day2.Value.ToString() + ")";
                infoItem2.text_title.Text = Func.GetResource("TechLine.BIAS.k01", "BIAS").ToString() + TC_Period;
                SetData(avg_day1.Value, list_avg1);
                SetData(avg_day2.Value, list_avg2);
            }
            setDataLimit(list_avg1, ChartType, false, 0);
            setDataLimit(list_avg2, ChartType, true, 0);
        }

        /// <summary>
        /// Maps the visible slice starting at ViewBarIndex onto canvas x = i * BarWidth + BarWidth
        /// / 2, so with BarWidth 8 the third visible bar sits at x = 20. Because dx starts at -1,
        /// the first point becomes the figure's StartPoint and each later point adds a LineSegment.
        /// The unit height is kept in TC_DrawDataUnitH for TC_RedrawLastBar.
        /// </summary>
        void DrawData(List<double> list_avg,int avg_day)
        {
            TC_DrawDataUnitH = UnitHeight;
            double PriceUnitH = TC_DrawDataUnitH;
            if (PriceUnitH <= 0) return;
            int iDataCount = ViewBarCount;
            if (iDataCount == 0) return;
            double dx = -1, dy = -1;
            double dHalfBCW = BarWidth / 2;
            for (int j = ViewBarIndex, i = 0; i < iDataCount && j < list_avg.Count; j++, i++)
            {
                // A negative ViewBarIndex ends the loop at once and leaves the figure empty.
                if (j < 0) break;
                var avg = list_avg[j];

                //p0
                double dx_b = dx;
                double dy_b = dy;

                //p1
                dx = i * BarWidth + dHalfBCW;
                dy = GetTechLineY(avg, PriceUnitH);
                // A NaN y from GetTechLineY is placed at the bottom of the canvas.
                if (double.IsNaN(dy_b)) dy_b = Tech_Canvas.ActualHeight;
                if (double.IsNaN(dy)) dy = Tech_Canvas.ActualHeight;

                //draw line
                if (dx_b >= 0 && dx >= 0)
                {
                    if (avg_day == avg_day1.Value)
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(dx, dy), true));
                    }
                    else
                    {
                        myPathFigure2.Segments.Add(new LineSegment(new Point(dx, dy), true));
                    }
                }
                else
                {
                    if (avg_day == avg_day1.Value)
                    {
                        myPathFigure.StartPoint = new Point(dx, dy);
                    }
                    else 
                    {
                        myPathFigure2.StartPoint = new Point(dx, dy);
                    }
                }
            }
        }
        /// <summary>
        /// Recomputes the newest value of each list directly from the last avg_day closes rather
        /// than from a running sum. With isAdd, a value is appended for a new bar; otherwise the
        /// last entry is overwritten for an updated bar. A period is left unchanged unless more
        /// bars exist than the period.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) return;
            
            //移動平均線
            long r_value = 0;
            double avg_value = 0;
            double avg = 0;
            var cur_data = GetLastBarData(0);
            if (TotalBarCount > avg_day1.Value)
            {
                for (int j = 1; j < avg_day1.Value + 1; j++)
                {
                    var data_i = GetBarData(TotalBarCount - j);
                    r_value += data_i.Close;
                }
                // The cast keeps the long sum from integer division.
                avg_value = (double)r_value / avg_day1.Value;

                avg = ((cur_data.Close / avg_value) - 1) * 100;
                if (isAdd)
                    list_avg1.Add(avg);
                else if (list_avg1.Count > 0)
                    list_avg1[list_avg1.Count - 1] = avg;
                // Widens the view range for the new value; the minimum is only checked when the
                // maximum did not move and ChartType is not 1.
                if (TC_viewMax < avg) TC_viewMax = avg;
                else if (ChartType != 1 && TC_viewMin > avg) TC_viewMin = avg;
            }
            if (TotalBarCount > avg_day2.Value)
            {
                //移動平均線
                r_value = 0;
                for (int j = 1; j < avg_day2.Value + 1; j++)
                {
                    var data_i = GetBarData(TotalBarCount - j);
                    r_value += data_i.Close;
                }
                avg_value = (double)r_value / avg_day2.Value;
                avg = ((cur_data.Close / avg_value) - 1) * 100;
                if (isAdd)
                    list_avg2.Add(avg);
                else if (list_avg2.Count > 0)
                    list_avg2[list_avg2.Count - 1] = avg;
                if (TC_viewMax < avg) TC_viewMax = avg;
                else if (ChartType != 1 && TC_viewMin > avg) TC_viewMin = avg;
            }
        }
        /// <summary>
        /// Moves only the final vertex of each line to the newest list value and keeps its x, so a
        /// tick needs no full redraw. This relies on TC_DrawDataUnitH from the last DrawData and
        /// returns early when the first line has no segments yet.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double PriceUnitH = TC_DrawDataUnitH;
            if (PriceUnitH <= 0) return;
            if (drawPath.Data == null || TC_scaleMax < TC_scaleMin) return;
            var path = ((PathGeometry)drawPath.Data).Figures;
            if (path[0].Segments.Count == 0 || list_avg1.Count == 0) return;
            //p1
            double dy = GetTechLineY(list_avg1.Last<double>(), PriceUnitH);
            int idx = path[0].Segments.Count - 1;
            var dx = ((LineSegment)path[0].Segments.Last()).Point.X;
            path[0].Segments[idx] = new LineSegment(new Point(dx, dy), true);

            if (list_avg2.Count > 0)
            {
                dy = GetTechLineY(list_avg2.Last<double>(), PriceUnitH);
                idx = myPathFigureCollection2[0].Segments.Count - 1;
                dx = ((LineSegment)myPathFigureCollection2[0].Segments.Last()).Point.X;
                myPathFigureCollection2[0].Segments[idx] = new LineSegment(new Point(dx, dy), true);
            }
        }
        public override List<InfoItem> TC_GetInfoItemList()
        {
            List<InfoItem> list = new List<InfoItem>();
            list.Add(infoItem2);
            list.Add(infoItem3);
            return list;
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> list = new List<ParamControl>();
            list.Add(SettingBindingInteger(avg_day1, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue));
            list.Add(SettingBindingColor(drawPath, Func.GetResource("TechLine.BIAS.k02", "Color").ToString(), 0));
            list.Add(SettingBindingInteger(avg_day2, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue));
            list.Add(SettingBindingColor(drawPath2, Func.GetResource("TechLine.BIAS.k03", "Color").ToString(), 0));
            return list;
        }
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx >= 0)
            {
                if (idx < list_avg1.Count)
                {
                    // Values before index period - 1 are averaged over fewer bars than the period
                    // and are shown blank; with period 5, indexes 0 to 3 are blank.
                    if (idx < avg_day1.Value - 1)
                        infoItem2.C0 = "";
                    else
                        infoItem2.C0 = TransValueFormat(list_avg1[idx]);
                }
                if (idx < list_avg2.Count)
                {
                    if (idx < avg_day2.Value - 1)
                        infoItem3.C0 = "";
                    else
                        infoItem3.C0 = TransValueFormat(list_avg2[idx]);
                }
            }
        }
        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            // The date text is only cleared when the control takes part in hit testing.
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
