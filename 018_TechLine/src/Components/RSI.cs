/*
 * Computes a relative strength index line from bar closing prices and draws it as a single WPF
 * path on the chart canvas. TC_SetComponent parses the saved parameter string and binds the
 * colors. TC_SetTechData rebuilds the per-bar value lists from all bars, and DrawData turns the
 * visible slice of those values into path segments. As live data arrives, TC_SetRealTimeData and
 * TC_RedrawLastBar update only the newest bar. The three lists share one index per bar, so
 * list_k[i] is the value for bar i, and the real-time path depends on that alignment to find the
 * smoothed gain and loss before the last bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace TechLine.Components
{
    public class RSI : Base.BaseControl
    {
        /// <summary>
        /// Default for the show-value flag. It is set only by a third parameter field equal to "1"
        /// and is passed to GetGlobalProperty when the shared property is first fetched.
        /// </summary>
        bool isLastPrice = false;
        Base.InfoItem infoItem1 = new Base.InfoItem();
        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// Smoothing period. The settings panel keeps it at 1 or more, and both the warm-up loop
        /// and the steady-state formulas divide by it or by a count derived from it.
        /// </summary>
        public Base.BaseProperty<int> m_RSI = new Base.BaseProperty<int>(1);   

        /// <summary>
        /// Per-bar RSI values; the two lists below hold the smoothed average gain and loss for the
        /// same bar. Bar 0 is seeded with 50, 0 and 0 so that every later index lines up with its
        /// bar.
        /// </summary>
        List<double> list_k = new List<double>();
        List<double> list_up = new List<double>();
        List<double> list_dn = new List<double>();

        /// <summary>
        /// One path with one figure. DrawData sets its start point and appends a line segment for
        /// each later visible bar, and TC_RedrawLastBar swaps out only the final segment.
        /// </summary>
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        public RSI()
            : base()
        {
            drawPathK.StrokeThickness = 1;

            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);
        }
    
        #region BaseControl Override

        /// <summary>
        /// Expects "color,period[,1]"; with fewer than two fields the stored color and period are
        /// kept. A parse failure is logged, and any field assigned before the failing one stays in
        /// place, so a bad period after a good color still changes the color.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] ary = param.Split(',');
                if (ary.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ary[0]));
                        this.m_RSI.Value = int.Parse(ary[1]);
                        if (ary.Length >= 3 && ary[2] == "1") { isLastPrice = true; } 
                    }
                    catch (Exception e)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warn, this, new string[] { e.StackTrace });
                    }
                    // Runs even after a caught exception, so the brush kept is either the newly
                    // parsed one or the previous one.
                    this.colorK.Freeze();
                }
            }

            // The show-value property is looked up only once, so later calls with a different
            // third field do not change it.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "RSI", isLastPrice) as Base.BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;
 
            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// Produces the same comma order that TC_SetComponent reads. A SolidColorBrush prints as
        /// its color text, which ColorConverter can parse back.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_RSI.Value, isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            kPathFigure.Segments.Clear();

        }

        /// <summary>
        /// With refreshData false only the value limits are recomputed, from lists that must
        /// already hold one value per bar.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) { return; }

            if (refreshData)
            {
                TC_Period = "(" + this.m_RSI.Value.ToString() + ")";

                infoItem1.text_title.Text = I4Framework.Func.GetResource("TechLine.RSI.k01", "RSI").ToString() + TC_Period;

                list_k.Clear();
                list_up.Clear();
                list_dn.Clear();

                double up = 0;
                double dn = 0;

                // Bar 0 has no previous close, so it gets a neutral 50 and zero averages.
                list_k.Add(50);
                list_up.Add(0);
                list_dn.Add(0);

                // Warm-up bars 1 to period-1 use a running mean over i+1 bars, counting bar 0 as a
                // zero change. Example: with period 14, if bar 1 rises by 2, then up = (0*1+2)/2 =
                // 1 and dn = 0.
                for (int i = 1; i < m_RSI.Value && i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData d1 = GetBarData(i);
                    TechLine.Controller.KData d2 = GetBarData(i - 1);

                    if (d1.Close > d2.Close)
                    {
                        up = (up * i + d1.Close - d2.Close) / (i + 1);
                        dn = (dn * i) / (i + 1);
                    }
                    else if (d1.Close < d2.Close)
                    {
                        up = (up * i) / (i + 1);
                        dn = (dn * i + d2.Close - d1.Close) / (i + 1);
                    }
                    else
                    {
                        up = up * i / (i + 1);
                        dn = dn * i / (i + 1);
                    }

                    double v;
                    // With no losses, the ratio is undefined and the line shows 100 when there
                    // were gains, or a neutral 50 otherwise, rather than dividing by zero.
                    if (dn > 0)
                    {
                        // Example: up 1 and dn 0.5 give 100 - 100/(1+2) ≈ 66.67.
                        v = 100 - (100 / (1 + (up / dn)));
                    }
                    else
                    {
                        v = up > 0 ? 100 : 50;
                    }

                    list_k.Add(v);
                    list_up.Add(up);
                    list_dn.Add(dn);
                }

                // From bar index period onward, each step keeps (period-1)/period of the previous
                // average and adds 1/period of the new change. Example: with period 14, up 1 and a
                // next gain of 1.5 give (13 + 1.5)/14 ≈ 1.036. If the period exceeds the bar count
                // this loop does not run, and each list still ends with exactly one entry per bar.
                for (int i = m_RSI.Value; i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData d1 = GetBarData(i);
                    TechLine.Controller.KData d2 = GetBarData(i - 1);

                    if (d1.Close > d2.Close)
                    {
                        up = (up * (m_RSI.Value - 1) + d1.Close - d2.Close) / (m_RSI.Value);
                        dn = (dn * (m_RSI.Value - 1)) / (m_RSI.Value);
                    }
                    else if (d1.Close < d2.Close)
                    {
                        up = (up * (m_RSI.Value - 1)) / (m_RSI.Value);
                        dn = (dn * (m_RSI.Value - 1) + d2.Close - d1.Close) / (m_RSI.Value);
                    }
                    else
                    {
                        up = up * (m_RSI.Value - 1) / (m_RSI.Value);
                        dn = dn * (m_RSI.Value - 1) / (m_RSI.Value);
                    }

                    double v;
                    if (dn > 0)
                    {
                        v = 100 - (100 / (1 + (up / dn)));
                    }
                    else
                    {
                        v = up > 0 ? 100 : 50;
                    }

                    list_k.Add(v);
                    list_up.Add(up);
                    list_dn.Add(dn);
                }
            }

            // Runs on every call, including when no refresh happened, and passes the whole value
            // list.
            this.setDataLimit(list_k, 2, false, 0);
        }

        /// <summary>
        /// Copies UnitHeight into TC_DrawDataUnitH, which TC_RedrawLastBar later reads. It then
        /// maps bars from ViewBarIndex onward to x positions centred in each bar slot. Example:
        /// BarWidth 8 puts the third visible bar (idx3 = 2) at 2*8 + 4 = 20.
        /// </summary>
        private void DrawData()
        {
            TC_DrawDataUnitH = UnitHeight;

            double drawDataUnitH = TC_DrawDataUnitH;
            if (drawDataUnitH <= 0) { return; }

            kPathFigure.Segments.Clear();

            int maxDrawIdx = ViewBarCount;
            if (maxDrawIdx == 0) { return; }

            double shift = BarWidth / 2;

            int idx = this.ViewBarIndex;
            double x = -1;
            double y = -1;
            for (int idx2 = idx, idx3 = 0; idx3 < maxDrawIdx && idx2 < list_k.Count; idx2++, idx3++)
            {
                // A negative starting bar index draws nothing and leaves the figure empty.
                if (idx2 < 0) { break; }
                
                x = idx3 * BarWidth + shift;
                y = this.GetTechLineY(list_k[idx2], drawDataUnitH);

                if (idx3 == 0)
                {
                    kPathFigure.StartPoint = new Point(x, y);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                }
            }

            // Passing the visible count makes the scale tag show the last visible bar's value
            // rather than the newest bar's.
            showScaleItem(maxDrawIdx);
        }

        /// <summary>
        /// With idx &gt; 0 the tag shows the value at ViewBarIndex + idx - 1; for example,
        /// ViewBarIndex 100 with 50 visible bars gives index 149, and if that lies past the list no
        /// value is added. The default -1 shows the newest value. When the flag is off or there are
        /// no values, an empty dictionary is still passed to TC_DrawItem.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int barIndex = ViewBarIndex + idx -1;
                    if (barIndex < list_k.Count)
                    {
                        items.Add("value", this.TransValueFormat(list_k[barIndex]));
                    }
                }
                else
                {
                    items.Add("value", this.TransValueFormat(list_k.Last()));
                }
            }

            TC_ScaleInterface.TC_DrawItem(items);
        }

        /// <summary>
        /// isAdd true means a new bar was appended, so the step starts from the last stored
        /// averages and appends. isAdd false means the newest bar changed, so it starts from the
        /// averages before that bar and overwrites the last entry, and repeated ticks on one bar do
        /// not compound. With only one stored entry and isAdd false, up and dn start from 0.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) { return; }

            int barCnt = TotalBarCount - 1;
            double up = 0;
            double dn = 0;

            if (list_up.Count > 0)
            {
                if (isAdd)
                {
                    up = list_up.Last();
                    dn = list_dn.Last();
                }
                else if (list_up.Count > 1)
                {
                    up = list_up[list_up.Count - 2];
                    dn = list_dn[list_dn.Count - 2];
                }
            }

            TechLine.Controller.KData d1 = GetBarData(barCnt);
            // With a single bar, the bar is compared with itself, which counts as no change.
            TechLine.Controller.KData d2 = GetBarData(barCnt > 0 ? barCnt - 1 : barCnt);

            // Applies the same warm-up or smoothing rule the batch loops use for this bar index,
            // so a live value matches what a full recompute would give.
            if (barCnt < m_RSI.Value)
            {
                if (d1.Close > d2.Close)
                {
                    up = (up * barCnt + d1.Close - d2.Close) / (barCnt + 1);
                    dn = (dn * barCnt) / (barCnt + 1);
                }
                else if (d1.Close < d2.Close)
                {
                    up = (up * barCnt) / (barCnt + 1);
                    dn = (dn * barCnt + d2.Close - d1.Close) / (barCnt + 1);
                }
                else
                {
                    up = up * barCnt / (barCnt + 1);
                    dn = dn * barCnt / (barCnt + 1);
                }
            }
            else
            {
                if (d1.Close > d2.Close)
                {
                    up = (up * (m_RSI.Value - 1) + d1.Close - d2.Close) / (m_RSI.Value);
                    dn = (dn * (m_RSI.Value - 1)) / (m_RSI.Value);
                }
                else if (d1.Close < d2.Close)
                {
                    up = (up * (m_RSI.Value - 1)) / (m_RSI.Value);
                    dn = (dn * (m_RSI.Value - 1) + d2.Close - d1.Close) / (m_RSI.Value);
                }
                else
                {
                    up = up * (m_RSI.Value - 1) / (m_RSI.Value);
                    dn = dn * (m_RSI.Value - 1) / (m_RSI.Value);
                }
            }

            double v;
            if (dn > 0)
            {
                v = 100 - (100 / (1 + (up / dn)));
            }
            else
            {
                v = up > 0 ? 100 : 50;
            }
            
            // If isAdd is false and the lists are empty, nothing is stored, but the range check
            // below still runs.
            if (isAdd)
            {
                list_k.Add(v);
                list_up.Add(up);
                list_dn.Add(dn);
            }
            else if (list_k.Count > 0)
            {
                list_k[list_k.Count - 1] = v;
                list_up[list_up.Count - 1] = up;
                list_dn[list_dn.Count - 1] = dn;
            }

            // tech view max/min
            if (TC_viewMax < v)
            {
                // The view range is only ever widened here. Because of the else-if, a value above
                // the maximum skips the minimum check.
                TC_viewMax = v;
            }
            else if (TC_viewMin > v)
            {
                TC_viewMin = v;
            }
        }

        /// <summary>
        /// Moves only the final vertex to the newest value and keeps its x as DrawData placed it.
        /// It needs at least one segment, meaning two drawn points, so a lone start point is not
        /// updated.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double drawDataUnitH = TC_DrawDataUnitH;
            if (drawDataUnitH <= 0) { return; }

            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min) { return; }

            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) { return; }

            // draw data
            double y = this.GetTechLineY(list_k.Last(), drawDataUnitH);
            int lastIdx = kPathFigureCollection[0].Segments.Count - 1;
            // Every segment in this figure is created by DrawData or by this method as a
            // LineSegment, so the cast yields one.
            double x = (kPathFigureCollection[0].Segments.Last() as LineSegment).Point.X;
            kPathFigureCollection[0].Segments[lastIdx] = new LineSegment(new Point(x, y), true);

            // draw ScaleItem
            showScaleItem();
        }

        /// <summary>
        /// Period is bounded to 1 through int.MaxValue. The color control edits drawPathK, whose
        /// Stroke is what TC_GetParameter saves.
        /// </summary>
        public override List<Base.ParamControl> TC_ShowSettingItem()
        {
            return new List<Base.ParamControl>
            {
                SettingBindingInteger(this.m_RSI, I4Framework.Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),    // Period
                SettingBindingColor(drawPathK,I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingBoolean(isShowPriceTag, I4Framework.Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<Base.InfoItem> TC_GetInfoItemList()
        {
            return new List<Base.InfoItem> { infoItem1 };
        }

        /// <summary>
        /// An index within the bars but beyond list_k leaves the previous text unchanged, while an
        /// index outside the bars clears it.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0) 
            {
                clearInfo();
                return; 
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count) 
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// Date info is cleared only while the control takes part in hit testing.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible) 
            { 
                setDateInfo("", ""); 
            }
        }

        #endregion
    }
}
