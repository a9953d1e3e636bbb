/*
 * Computes and draws an MACD-style indicator with three series: list_avg1 is the difference
 * between two exponential moving averages of a weighted price, list_avg2 is an EMA of that
 * difference, and list_avg3 is their gap, drawn as up/down histogram bars. SetData rebuilds every
 * series from the full bar history. TC_SetRealTimeData appends or rewrites only the newest value.
 * DrawData turns the visible window into WPF path geometry, and TC_RedrawLastBar later patches
 * that geometry for the newest bar. Settings round-trip through a five-field comma string that
 * TC_SetComponent reads and TC_GetParameter writes.
 */
using I4Framework;
using System.Collections.Generic;
using System.Linq;

namespace TechLine.Components
{
    public class MACD : TechLine.Components.Base.BaseControl
    {
        /// <summary>
        /// Number of visible bars, cached by TC_DrawTech before each DrawData. TC_RedrawLastBar
        /// reuses it to decide whether the last bar is on screen.
        /// </summary>
        private int m_count;
        /// <summary>
        /// Histogram bar width: BarWidth minus a gap on each side, never below 0.5.
        /// </summary>
        private double realBarWidth;

        /// <summary>
        /// Per-bar value of the avg_day2 EMA minus the avg_day1 EMA, divided by 1e+10. It is drawn
        /// as the first line and is the input to list_avg2.
        /// </summary>
        private List<double> list_avg1 = new List<double>();
        /// <summary>
        /// EMA of list_avg1 over avg_day3 bars, drawn as the second line.
        /// </summary>
        private List<double> list_avg2 = new List<double>();
        /// <summary>
        /// Histogram series, list_avg1 minus list_avg2 at the same index. Positive values go to the
        /// up geometry, negative values to the down geometry, and zero draws nothing.
        /// </summary>
        private List<double> list_avg3 = new List<double>();
        /// <summary>
        /// Raw price EMAs (m_ema1 over avg_day1, m_ema2 over avg_day2). They are kept so
        /// TC_SetRealTimeData can extend or rewrite the last value from the previous EMA without
        /// recomputing the whole history.
        /// </summary>
        private List<double> m_ema1 = new List<double>();
        private List<double> m_ema2 = new List<double>();
        // 날짜

        public TechLine.Components.Base.BaseProperty<int> avg_day1 = new TechLine.Components.Base.BaseProperty<int>(0);
        /// <summary>
        /// The three periods start at 0 and are set from the parameter string or the settings
        /// panel, which limits each to 1..int.MaxValue. avg_day1 and avg_day2 feed the two price
        /// EMAs; avg_day3 feeds the EMA of their difference.
        /// </summary>
        public TechLine.Components.Base.BaseProperty<int> avg_day2 = new TechLine.Components.Base.BaseProperty<int>(0);
        public TechLine.Components.Base.BaseProperty<int> avg_day3 = new TechLine.Components.Base.BaseProperty<int>(0);

        /// <summary>
        /// Default line colours, kept when the parameter string is empty or fails before its colour
        /// fields.
        /// </summary>
        System.Windows.Media.SolidColorBrush line_color = System.Windows.Media.Brushes.Yellow;
        System.Windows.Media.SolidColorBrush line_color2 = System.Windows.Media.Brushes.Red;

        /// <summary>
        /// drawPath and drawPath2 hold the two lines; drawPathUp and drawPathDn hold the positive
        /// and negative bars. drawPath3 is not put on the canvas by this class; its Stroke only
        /// carries the current histogram colour for infoItem4.
        /// </summary>
        System.Windows.Shapes.Path drawPath = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPath2 = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPath3 = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathUp = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathDn = new System.Windows.Shapes.Path();
        /// <summary>
        /// The two line figures are reused across redraws, with their segments cleared and
        /// refilled. The up/down geometries instead receive one closed figure per bar.
        /// </summary>
        System.Windows.Media.PathGeometry myPathGeometryUp = new System.Windows.Media.PathGeometry();
        System.Windows.Media.PathGeometry myPathGeometryDn = new System.Windows.Media.PathGeometry();
        System.Windows.Media.PathFigure myPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathFigureCollection myPathFigureCollection = new System.Windows.Media.PathFigureCollection();
        System.Windows.Media.PathGeometry myPathGeometry = new System.Windows.Media.PathGeometry();
        System.Windows.Media.PathFigure myPathFigure2 = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathFigureCollection myPathFigureCollection2 = new System.Windows.Media.PathFigureCollection();
        System.Windows.Media.PathGeometry myPathGeometry2 = new System.Windows.Media.PathGeometry();
        private List<System.Windows.Shapes.Rectangle> DFlist = new List<System.Windows.Shapes.Rectangle>();

        /// <summary>
        /// Legend entries for the difference line, the signal line and the histogram, bound to the
        /// matching path colours in TC_SetComponent.
        /// </summary>
        private TechLine.Components.Base.InfoItem infoItem2 = new TechLine.Components.Base.InfoItem();
        private TechLine.Components.Base.InfoItem infoItem3 = new TechLine.Components.Base.InfoItem();
        private TechLine.Components.Base.InfoItem infoItem4 = new TechLine.Components.Base.InfoItem();

        /// <summary>
        /// Links each path to its geometry once, so later code only edits figures and segments. The
        /// paths are not hit-testable, so mouse input passes through them. WPF draws later Children
        /// on top, so the histogram paths cover the two lines.
        /// </summary>
        public MACD()
            : base()
        {
            myPathGeometry.Figures.Add(myPathFigure);
            drawPath.Data = myPathGeometry;
            myPathGeometry2.Figures.Add(myPathFigure2);
            drawPath2.Data = myPathGeometry2;
            drawPathUp.Data = myPathGeometryUp;
            drawPathDn.Data = myPathGeometryDn;

            drawPath.IsHitTestVisible = false;
            drawPath2.IsHitTestVisible = false;
            drawPathUp.IsHitTestVisible = false;
            drawPathDn.IsHitTestVisible = false;

            this.Tech_Canvas.Children.Add(drawPath);
            this.Tech_Canvas.Children.Add(drawPath2);
            this.Tech_Canvas.Children.Add(drawPathUp);
            this.Tech_Canvas.Children.Add(drawPathDn);

            infoItem3.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Reads "period1,colour1,period2,colour2,period3". A field that is not an integer leaves
        /// that period unchanged. A missing field throws; the exception is logged, and assignments
        /// made before it stay in place. Strokes are assigned after the try block, so a failed
        /// parse still leaves the default or earlier colours on the paths.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            System.Windows.Media.Brush redBrush = System.Windows.Media.Brushes.Red;
            System.Windows.Media.Brush blueBrush = System.Windows.Media.Brushes.Green;
            try
            {
                if (param != "")
                {
                    string[] paramArr = param.Split(',');
                    int Periods = 0;
                    if (int.TryParse(paramArr[0], out Periods)) { this.avg_day1.Value = Periods; }
                    if (int.TryParse(paramArr[2], out Periods)) { this.avg_day2.Value = Periods; }
                    if (int.TryParse(paramArr[4], out Periods)) { this.avg_day3.Value = Periods; }
                    // BrushConverter accepts colour names and hex text such as the "#AARRGGBB"
                    // form that Brush.ToString gives in TC_GetParameter, so the written string can
                    // be read back.
                    line_color = (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom(paramArr[1]));
                    line_color2 = (System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom(paramArr[3]));
                    line_color.Freeze();
                    line_color2.Freeze();
                }
                redBrush = (System.Windows.Media.Brush)Func.GetResource("TechLineLabel.KBar.Up", "Red");
                blueBrush = (System.Windows.Media.Brush)Func.GetResource("TechLineLabel.KBar.Down", "Green");
                redBrush.Freeze();
                blueBrush.Freeze();
            }
            catch (System.Exception ex) { Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace); }

            this.drawPath.Stroke = line_color;
            this.drawPath2.Stroke = line_color2;
            // The histogram paths take stroke and fill from the global chart up/down colour
            // settings, not from the parameter string.
            SetGlobalBinding(drawPathUp, System.Windows.Shapes.Shape.StrokeProperty, TechLine.Components.GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, System.Windows.Shapes.Shape.StrokeProperty, TechLine.Components.GlobalSettingKey.ChartDnColor);
            SetGlobalBinding(drawPathUp, System.Windows.Shapes.Shape.FillProperty, TechLine.Components.GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, System.Windows.Shapes.Shape.FillProperty, TechLine.Components.GlobalSettingKey.ChartDnColor);

            this.infoItem2.SetPathColorBinding(this.drawPath);
            this.infoItem3.SetPathColorBinding(this.drawPath2);
            this.infoItem4.SetPathColorBinding(this.drawPath3);
        }

        /// <summary>
        /// Writes the same field order that TC_SetComponent reads, with the current strokes as
        /// colour text. Periods 12, 26 and 9 with the default yellow and red give
        /// "12,#FFFFFF00,26,#FFFF0000,9".
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2},{3},{4}"
                                , avg_day1.Value
                                , this.drawPath.Stroke
                                , avg_day2.Value
                                , this.drawPath2.Stroke
                                , avg_day3.Value);
        }

        /// <summary>
        /// Caches the visible count and histogram width, then redraws. With no visible bars,
        /// nothing is cleared or drawn. Example: BarWidth 6 and BarGap 1 give width 4, while
        /// BarWidth 1 and BarGap 1 give -1, raised to 0.5.
        /// </summary>
        public override void TC_DrawTech()
        {
            m_count = this.ViewBarCount;
            if (m_count == 0) return;

            realBarWidth = BarWidth - (2 * BarGap);
            if (realBarWidth < 0.5) realBarWidth = 0.5;

            DrawData();
        }

        /// <summary>
        /// Clears segments and histogram figures but not the line StartPoints; DrawData sets those
        /// again.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.myPathFigure.Segments.Clear();
            this.myPathFigure2.Segments.Clear();
            this.myPathGeometryUp.Clear();
            this.myPathGeometryDn.Clear();
        }

        /// <summary>
        /// When refreshData is true, this rebuilds the title (periods 12, 26, 9 append "(12,26,9)")
        /// and recomputes all series. setDataLimit then runs on every call with the current lists.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (refreshData)
            {
                this.TC_Period = string.Format("({0},{1},{2})", this.avg_day1.Value, this.avg_day2.Value, this.avg_day3.Value);
                this.infoItem2.text_title.Text = Func.GetResource("TechLine.MACD.k02", "MACD") + this.TC_Period;
                this.SetData();
            }

            this.setDataLimit(this.list_avg1, this.ChartType, false, 0);
            this.setDataLimit(this.list_avg2, this.ChartType, true, 0);
            this.setDataLimit(this.list_avg3, this.ChartType, true, 0);
        }

        /// <summary>
        /// Recomputes every series from the full history. With no bars it returns before clearing,
        /// so old values stay. list_avg1 is as long as the shortest of the bar count and both EMA
        /// lists. list_avg3 is as long as the shorter of list_avg1 and list_avg2.
        /// </summary>
        private void SetData()
        {
            if (this.TotalBarCount == 0) return;

            this.list_avg1.Clear();
            this.m_ema1.Clear();
            this.m_ema2.Clear();

            List<double> weightedList = TechFunc.WeightedClose(this);
            // TechFunc.EMA returns lists that replace m_ema1 and m_ema2, so the Clear calls above
            // act on the previous lists.
            m_ema2 = TechFunc.EMA(avg_day2.Value, weightedList);
            m_ema1 = TechFunc.EMA(avg_day1.Value, weightedList);

            for (int i = 0; i < this.TotalBarCount && (i < m_ema1.Count && i < m_ema2.Count); i++)
            {
                list_avg1.Add((m_ema2[i] - m_ema1[i]) / 1e+10);
            }

            list_avg2.Clear();
            list_avg2 = TechFunc.EMA(avg_day3.Value, this.list_avg1);

            list_avg3.Clear();
            for (int i = 0; i < list_avg1.Count && i < list_avg2.Count; i++)
            {
                list_avg3.Add(list_avg1[i] - list_avg2[i]);
            }
        }

        /// <summary>
        /// Keeps the series in step with the newest bar without running SetData. With isAdd, each
        /// list gets one new value. Otherwise, if at least two values exist, the last value is
        /// recomputed from the one before it, so repeated ticks on one bar replace the value rather
        /// than compound it. The input is (High + Low + 2 × Close) / 4; for example High 110, Low
        /// 90 and Close 100 give 100.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (this.TotalBarCount < 1)
                return;

            TechLine.Controller.KData lastBarData = GetLastBarData(0);
            double basePrice = (lastBarData.High + lastBarData.Low + (lastBarData.Close * 2)) / 4;
            if (isAdd)
            {
                double ema1 = 0, ema2 = 0;
                // While fewer than period + 1 values exist, the EMA is seeded with the bar price
                // instead of smoothed. After that, each step moves the last EMA toward the price
                // by 2/(period + 1). With period 12, last EMA 100 and price 113, the result is 100
                // + 13 × 2/13 = 102.
                if (m_ema2.Count < avg_day2.Value + 1)
                {
                    ema2 = basePrice;
                }
                else if (m_ema2.Count > 0)
                {
                    ema2 = m_ema2.Last() + (basePrice - m_ema2.Last()) * 2 / (1 + avg_day2.Value);
                }

                if (m_ema1.Count < avg_day1.Value + 1)
                {
                    ema1 = basePrice;
                }
                else if (m_ema1.Count > 0)
                {
                    ema1 = m_ema1.Last() + (basePrice - m_ema1.Last()) * 2 / (1 + avg_day1.Value);
                }

                // The difference comes from the locals, and both EMAs are appended right after it,
                // so the three lists grow together.
                this.list_avg1.Add((ema2 - ema1) / 1e+10);
                this.m_ema2.Add(ema2);
                this.m_ema1.Add(ema1);

                double avg = list_avg1.Last();
                // With no earlier signal value, the new difference itself becomes the signal
                // value.
                if (list_avg2.Count > 0)
                {
                    avg = list_avg2.Last() + (list_avg1.Last() - list_avg2.Last()) * 2 / (1 + avg_day3.Value);
                }

                this.list_avg2.Add(avg);
                this.list_avg3.Add(list_avg1.Last() - list_avg2.Last());
            }
            else if (this.list_avg1.Count > 1)
            {
                // Update
                int last = list_avg1.Count - 2;
                // Index last is the previous bar, and the values at last + 1 are smoothed from it.
                // This relies on m_ema1, m_ema2 and list_avg2 having at least as many entries as
                // list_avg1.
                double ema2 = m_ema2[last] + (basePrice - m_ema2[last]) * 2 / (1 + avg_day2.Value);
                double ema1 = m_ema1[last] + (basePrice - m_ema1[last]) * 2 / (1 + avg_day1.Value);
                this.list_avg1[last + 1] = (ema2 - ema1) / 1e+10;
                this.m_ema2[last + 1] = ema2;
                this.m_ema1[last + 1] = ema1;

                double avg = list_avg2[last] + (list_avg1[last + 1] - list_avg2[last]) * 2 / (1 + avg_day3.Value);
                this.list_avg2[last + 1] = avg;
                // list_avg1.Last() and list_avg2.Last() are the values just written only while
                // both lists end at index last + 1.
                this.list_avg3[last + 1] = list_avg1.Last() - list_avg2.Last();
            }

            // Widens the cached view range with the newest values. Because of the else-if, a value
            // that raises the max is not also tested against the min. The histogram value can only
            // lower the min.
            if (this.list_avg1.Count > 1)
            {
                if (this.TC_viewMax < list_avg1.Last()) { TC_viewMax = list_avg1.Last(); }
                else if (this.TC_viewMin > list_avg1.Last()) { TC_viewMin = list_avg1.Last(); }
            }
            if (this.list_avg2.Count > 1)
            {
                if (this.TC_viewMax < list_avg2.Last()) { TC_viewMax = list_avg2.Last(); }
                else if (this.TC_viewMin > list_avg2.Last()) { TC_viewMin = list_avg2.Last(); }
            }
            if (this.list_avg3.Count > 1)
            {
                if (this.TC_viewMin > list_avg3.Last()) { TC_viewMin = list_avg3.Last(); }
            }
        }

        /// <summary>
        /// Rebuilds all geometry for up to m_count bars from ViewBarIndex, stopping after the last
        /// bar. It needs TC_DrawTech to have set m_count and realBarWidth first. It stores the unit
        /// height in TC_DrawDataUnitH for TC_RedrawLastBar.
        /// </summary>
        private void DrawData()
        {
            this.TC_DrawDataUnitH = this.UnitHeight;
            double unitH = this.TC_DrawDataUnitH;
            if (unitH <= 0) return;

            this.myPathFigure.Segments.Clear();
            this.myPathFigure2.Segments.Clear();
            this.myPathGeometryUp.Clear();
            this.myPathGeometryDn.Clear();

            double prev = -1;
            double py = -1;
            // dh is the y of value zero, and each bar spans from dh to dh − value × unitH. With
            // TC_scaleMax 2 and unitH 50, dh is 100. A histogram value of 0.4 then reaches up to y
            // 80, and −0.4 reaches down to y 120.
            double dh = TC_scaleMax * unitH;
            double barWidth = BarWidth / 2;
            double d = 0, f = 0;

            int idx = ViewBarIndex;
            // If either line list is empty the loop never runs, so the view stays cleared.
            for (int i = 0; i < m_count && list_avg1.Count > 0 && list_avg2.Count > 0; i++)
            {
                if (idx < 0 || idx > TotalBarCount - 1) break;
                if (idx < list_avg1.Count) d = list_avg1[idx];
                if (idx < list_avg2.Count) f = list_avg2[idx];

                double prevX = prev;
                // Line points sit at bar centres; with BarWidth 8, i = 0 is at x 4 and i = 1 at x
                // 12. prev starts at −1, so the first visible bar sets StartPoint and each later
                // bar adds a segment.
                prev = i * BarWidth + barWidth;

                if (prevX >= 0 && prev >= 0)
                {
                    if (idx < list_avg1.Count)
                    {
                        py = GetTechLineY(d, unitH);
                        this.myPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(prev, py), true));
                    }
                    if (idx < list_avg2.Count)
                    {
                        py = GetTechLineY(f, unitH);
                        this.myPathFigure2.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(prev, py), true));
                    }
                }
                else
                {
                    if (idx < list_avg1.Count)
                    {
                        py = GetTechLineY(d, unitH);
                        myPathFigure.StartPoint = new System.Windows.Point(prev, py);
                    }
                    if (idx < list_avg2.Count)
                    {
                        py = GetTechLineY(f, unitH);
                        myPathFigure2.StartPoint = new System.Windows.Point(prev, py);
                    }
                }

                // Histogram bars start at the slot's left edge, x = BarWidth × i, not at the bar
                // centre used by the lines.
                if (idx < list_avg3.Count) DrawD_F(realBarWidth, dh, BarWidth * i, list_avg3[idx] * unitH);

                idx++;
            }
        }

        /// <summary>
        /// Patches only the newest bar after a real-time update, using TC_DrawDataUnitH, m_count
        /// and realBarWidth from the last DrawData. It moves the last line segment rather than
        /// adding one, so it relies on a full draw having already made a segment for this bar.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double unitH = this.TC_DrawDataUnitH;
            if (unitH <= 0) return;
            if (Tech_Canvas.Children.Count < 1 || TotalBarCount < 1 || TC_scaleMax < TC_scaleMin) return;

            int candleIdx = TotalBarCount - 1;
            if (candleIdx < 0) return;

            // viewIndex is the last bar's position on screen. A negative value, or one past the
            // visible count, means the bar lies left or right of the view and there is nothing to
            // move.
            int viewIndex = candleIdx - ViewBarIndex;
            if (viewIndex < 0 || viewIndex >= m_count) return;

            double d = 0, f = 0;
            if (candleIdx < list_avg1.Count) d = list_avg1[candleIdx];
            if (candleIdx < list_avg2.Count) f = list_avg2[candleIdx];

            double dh = TC_scaleMax * unitH;
            double barWidth = BarWidth / 2;
            // Uses the same bar-centre formula as DrawData, so the moved point lines up with the
            // rest of the line.
            double prev = viewIndex * BarWidth + barWidth, py = -1;

            // 첫 번째 데이터이면
            if (viewIndex == 0)
            {
                if (candleIdx < list_avg1.Count)
                {
                    py = GetTechLineY(d, unitH);
                    myPathFigure.StartPoint = new System.Windows.Point(prev, py);
                }
                if (candleIdx < list_avg2.Count)
                {
                    py = GetTechLineY(f, unitH);
                    myPathFigure2.StartPoint = new System.Windows.Point(prev, py);
                }
            }
            else
            {
                if (candleIdx < list_avg1.Count)
                {
                    py = GetTechLineY(d, unitH);
                    // Every segment in these figures is a LineSegment made by DrawData, so the
                    // cast holds. With no segments, nothing moves.
                    if (this.myPathFigure.Segments.Count > 0)
                    {
                        (this.myPathFigure.Segments.Last() as System.Windows.Media.LineSegment).Point = new System.Windows.Point(prev, py);
                    }
                }
                if (candleIdx < list_avg2.Count)
                {
                    py = GetTechLineY(f, unitH);
                    if (this.myPathFigure2.Segments.Count > 0)
                    {
                        (this.myPathFigure2.Segments.Last() as System.Windows.Media.LineSegment).Point = new System.Windows.Point(prev, py);
                    }
                }
            }

            if (candleIdx < list_avg3.Count)
            {
                double barw = realBarWidth;
                double h = dh;
                double x = BarWidth * viewIndex;
                double y = list_avg3[candleIdx] * unitH;

                // A figure at the same x is removed from either geometry before the new one is
                // added. This stops a bar that changed sign from staying in the old colour and
                // stops repeated ticks from stacking bars. Only the last figure is checked, which
                // is the newest bar because DrawData adds bars left to right.
                if (myPathGeometryUp.Figures.Count > 0)
                {
                    var pf = myPathGeometryUp.Figures.Last();
                    if (pf.StartPoint.X == x)
                        myPathGeometryUp.Figures.Remove(pf);
                }
                if (myPathGeometryDn.Figures.Count > 0)
                {
                    var pf = myPathGeometryDn.Figures.Last();
                    if (pf.StartPoint.X == x)
                        myPathGeometryDn.Figures.Remove(pf);
                }

                // Builds the same shape as DrawD_F, and a zero value likewise adds no figure.
                System.Windows.Media.PathFigure barPathF = new System.Windows.Media.PathFigure();
                if (barw < 0.5) barw = 0.5;
                barPathF.StartPoint = new System.Windows.Point(x, h);
                barPathF.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(x, h - (y)), false));
                barPathF.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(x + barw, h - (y)), true));
                barPathF.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(x + barw, h), true));
                barPathF.IsClosed = true;

                if (y > 0) myPathGeometryUp.Figures.Add(barPathF);
                else if (y < 0) myPathGeometryDn.Figures.Add(barPathF);
            }
        }

        /// <summary>
        /// Adds one closed rectangle from baseline dh to dh − dy at x dx, at least 0.5 wide. Its
        /// first segment is unstroked, so the left edge gets no outline, although the fill covers
        /// it. The local myPathFigure hides the field of the same name, so the line figure is
        /// untouched.
        /// </summary>
        private void DrawD_F(double dwidth, double dh, double dx, double dy)
        {
            System.Windows.Media.PathFigure myPathFigure = new System.Windows.Media.PathFigure();

            if (dwidth < 0.5) dwidth = 0.5;

            myPathFigure.StartPoint = new System.Windows.Point(dx, dh);
            myPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(dx, dh - (dy)), false));
            myPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(dx + dwidth, dh - (dy)), true));
            myPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(dx + dwidth, dh), true));
            myPathFigure.IsClosed = true;

            if (dy > 0) this.myPathGeometryUp.Figures.Add(myPathFigure);
            else if (dy < 0) this.myPathGeometryDn.Figures.Add(myPathFigure);
        }

        /// <summary>
        /// The list order matches the difference line, the signal line and the histogram.
        /// </summary>
        public override List<TechLine.Components.Base.InfoItem> TC_GetInfoItemList()
        {
            return new List<TechLine.Components.Base.InfoItem>() { this.infoItem2, this.infoItem3, this.infoItem4 };
        }

        /// <summary>
        /// Setting rows appear in this order. The integer rows bind directly to the period
        /// properties with a minimum of 1, and the colour rows bind to the two line paths.
        /// </summary>
        public override List<TechLine.Components.Base.ParamControl> TC_ShowSettingItem()
        {
            return new List<TechLine.Components.Base.ParamControl>() { 
                TechLine.Components.Base.BaseControl.SettingLabelString(Func.GetResource("TechLine.MACD.k01", "DIF").ToString()),
                TechLine.Components.Base.BaseControl.SettingBindingInteger(avg_day1, Func.GetResource("TechLine.MACD.k04", "LongPeriod").ToString(), 1, int.MaxValue),
                TechLine.Components.Base.BaseControl.SettingBindingInteger(avg_day2, Func.GetResource("TechLine.MACD.k05", "ShortPeriod").ToString(), 1, int.MaxValue),
                TechLine.Components.Base.BaseControl.SettingBindingColor(this.drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                TechLine.Components.Base.BaseControl.SettingLabelString(Func.GetResource("TechLine.MACD.k02", "DIF").ToString()),
                TechLine.Components.Base.BaseControl.SettingBindingInteger(avg_day3, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                TechLine.Components.Base.BaseControl.SettingBindingColor(this.drawPath2, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0)
            };
        }

        /// <summary>
        /// Shows the values for bar idx, left blank during warm-up. With avg_day1 at 26, indices 0
        /// to 24 of list_avg1 are blank. Each series is tested against a different period:
        /// list_avg2 against avg_day2 and list_avg3 against avg_day3.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (this.TotalBarCount == 0) { clearInfo(); return; }
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_avg1.Count)
                {
                    this.infoItem2.C0 = ((idx < avg_day1.Value - 1) ? "" : TransValueFormat(list_avg1[idx]));
                }
                if (idx < list_avg2.Count)
                {
                    this.infoItem3.C0 = ((idx < avg_day2.Value - 1) ? "" : TransValueFormat(list_avg2[idx]));
                }
                if (idx < list_avg3.Count)
                {
                    this.infoItem4.C0 = ((idx < avg_day3.Value - 1) ? "" : TransValueFormat(list_avg3[idx]));

                    // A zero histogram value leaves drawPath3, and so the legend colour, as it
                    // was.
                    if (list_avg3[idx] > 0) { this.drawPath3.Stroke = this.drawPathUp.Stroke; }
                    else if (list_avg3[idx] < 0) { this.drawPath3.Stroke = this.drawPathDn.Stroke; }
                }
            }
        }

        /// <summary>
        /// Blanks all three values. The date text is cleared only while the control is
        /// hit-testable.
        /// </summary>
        private void clearInfo()
        {
            this.infoItem2.C0 = "";
            this.infoItem3.C0 = "";
            this.infoItem4.C0 = "";

            if (this.IsHitTestVisible) { setDateInfo("", ""); }
        }
    }
}
