/*
 * Computes a parabolic stop-and-reverse line from bar highs and lows and draws it as one WPF path.
 * TC_SetTechData walks every bar, carrying a trend direction, an extreme price and an acceleration
 * factor. For each bar it stores the stop value in list_k and the extreme and factor in list_hilo.
 * DrawData and TC_RedrawLastBar render list_k. TC_SetRealTimeData resumes from the stored entries
 * plus position and prevPosition, so it depends on a full computation having filled the lists for
 * the current bars.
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
    public class SAR : Base.BaseControl
    {
        /// <summary>
        /// Trend direction: 1 for up, -1 for down, and 0 before the first reversal. A value of 0
        /// follows the same branches as -1.
        /// </summary>
        int position = 0;
        // Trend state in effect before the last stored bar was computed.
        int prevPosition = 0;
        bool isLastPrice = false;

        Base.InfoItem infoItem1 = new Base.InfoItem();
        SolidColorBrush colorK = Brushes.White;

        List<double> list_k = new List<double>();
        /// <summary>
        /// Per-bar state aligned with list_k: the extreme price is kept in the high field and the
        /// acceleration factor in the low field.
        /// </summary>
        List<DataPoint> list_hilo = new List<DataPoint>();


        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        #region BaseControl Override

        /// <summary>
        /// Returns the title joined to the last value written by TC_ShowInfo; idx is not used.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            return infoItem1.text_title.Text + " : " + infoItem1.C0;
        }
        public SAR()
            : base()
        {
            drawPathK.StrokeThickness = 1;

            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);

            this.infoItem1.text_title.Text = "SAR";
        }

        /// <summary>
        /// Expects "color[,1]"; a bad color is logged and the previous brush is kept. The
        /// show-value property key includes ChartType, so each chart type keeps its own setting,
        /// and it is fetched only once.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] ary = param.Split(',');
                if (ary.Count() >= 1)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ary[0]));
                        if (ary.Length >= 2 && ary[1] == "1") { isLastPrice = true; } 
                    }
                    catch (Exception e)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Warn, this, new string[] { e.StackTrace });
                    }
                    this.colorK.Freeze();
                }
            }

            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "SAR" + ChartType.ToString(), isLastPrice) as Base.BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;
 
            infoItem1.SetPathColorBinding(drawPathK);

            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// Writes fields in the same order that TC_SetComponent reads them back.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1}", drawPathK.Stroke,isShowPriceTag.Number);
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
        /// A refresh resets the trend state and recomputes from bar 0, which stores a stop of 0
        /// with the first bar's high as the extreme and a factor of 0.02. Without a refresh, only
        /// the limits are recomputed.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) { return; }

            if (refreshData)
            {
                list_k.Clear();
                list_hilo.Clear();
                position = 0;
                prevPosition = 0;

                TechLine.Controller.KData d1 = GetBarData(0);

                double af = 0.02;

                double hilo = d1.High;
                double sar = 0;

                DataPoint element = new DataPoint();
                element.high = hilo;
                element.low = af;

                list_k.Add(sar);
                list_hilo.Add(element);

                for (int i = 1; i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData d2 = GetBarData(i);
                    // Saved before each bar, so after the loop prevPosition holds the trend in
                    // force before the last bar. TC_SetRealTimeData restores it when it recomputes
                    // that bar.
                    prevPosition = position;

                    // A new extreme in the trend's direction raises the factor by 0.02, up to 0.2.
                    // Example: 0.18 becomes 0.20 and 0.20 stays 0.20; the second check also clips
                    // a floating-point sum that lands just over 0.2.
                    if (position == 1)
                    {
                        if (d2.High > hilo)
                        {
                            hilo = d2.High;
                            if (af < 0.2)
                            {
                                af = af + 0.02;
                            }

                            if (af > 0.2)
                            {
                                af = 0.2;
                            }
                        }
                    }
                    else if (d2.Low < hilo)
                    {
                        hilo = d2.Low;
                        if (af < 0.2)
                        {
                            af = af + 0.02;
                        }

                        if (af > 0.2)
                        {
                            af = 0.2;
                        }
                    }

                    // The stop moves toward the extreme by the factor's share of the gap. Example:
                    // stop 100, extreme 110 and factor 0.04 give 100 + 0.04*10 = 100.4.
                    sar = sar + af * (hilo - sar);
                    // If the bar crosses the new stop, the trend flips and the factor resets. The
                    // stop jumps to the extreme stored for the previous bar, and the current bar's
                    // low or high becomes the new extreme.
                    if (position == 1)
                    {
                        if (d2.Low < sar)
                        {
                            position = -1;
                            af = 0.02;
                            sar = list_hilo.Last().high;
                            hilo = d2.Low;
                        }
                    }
                    else
                    {
                        if (d2.High > sar)
                        {
                            position = 1;
                            af = 0.02;
                            sar = list_hilo.Last().high;
                            hilo = d2.High;
                        }
                    }

                    element = new DataPoint();
                    element.high = hilo;
                    element.low = af;

                    list_k.Add(sar);
                    list_hilo.Add(element);

                }
            }

            // Called even without a refresh, over the whole stop list.
            setDataLimit(list_k, 0, false, 0);

        }

        /// <summary>
        /// Records the unit height that TC_RedrawLastBar uses. It then maps list_k values from
        /// ViewBarIndex onward onto the path, one point per visible bar at idx3 * BarWidth +
        /// BarWidth/2, and stops at the end of the list or at a negative index.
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

            showScaleItem(maxDrawIdx);
        }
  
        /// <summary>
        /// Shows the last visible bar's value when given the visible count, or the newest value by
        /// default. An empty dictionary goes to TC_DrawItem when the flag is off or list_k is
        /// empty.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                 if (idx > 0)
                {
                    int barIndex = ViewBarIndex + idx - 1;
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
        /// Replays one step of the TC_SetTechData loop. For a new bar it starts from the last
        /// stored state and saves the current trend in prevPosition. For an update to the newest
        /// bar it starts from the state before that bar, restores position from prevPosition and
        /// overwrites the last entries, so repeated ticks give the same result as one recompute.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) { return; }

            int barCnt = TotalBarCount - 1;
            TechLine.Controller.KData d2 = GetBarData(barCnt);

            int idx = list_hilo.Count - 1;
            if (!isAdd) { idx -= 1; }
            // An update needs at least two stored bars and an append needs at least one; otherwise
            // nothing changes.
            if (idx < 0) { return; }
            if (isAdd) { prevPosition = position; } else { position = prevPosition; }

            double af = list_hilo[idx].low;
            double hilo = list_hilo[idx].high;
            double sar = list_k[idx];
            
            if (position == 1)
            {
                if (d2.High > hilo)
                {
                    hilo = d2.High;
                    if (af < 0.2)
                    {
                        af = af + 0.02;
                    }

                    if (af > 0.2)
                    {
                        af = 0.2;
                    }
                }
            }
            else if (d2.Low < hilo)
            {
                hilo = d2.Low;
                if (af < 0.2)
                {
                    af = af + 0.02;
                }

                if (af > 0.2)
                {
                    af = 0.2;
                }
            }

            sar = sar + af * (hilo - sar);
            if (position == 1)
            {
                if (d2.Low < sar)
                {
                    position = -1;
                    af = 0.02;
                    // As in the batch loop, the reversal stop is the extreme stored for the bar
                    // before the one being computed.
                    sar = list_hilo[idx].high;
                    hilo = d2.Low;
                }
            }
            else
            {
                if (d2.High > sar)
                {
                    position = 1;
                    af = 0.02;
                    sar = list_hilo[idx].high;
                    hilo = d2.High;
                }
            }

            DataPoint element = new DataPoint();
            element.high = hilo;
            element.low = af;
            if (isAdd)
            {
                list_k.Add(sar);
                list_hilo.Add(element);
            }
            else if (list_k.Count > 0)
            {
                list_k[list_k.Count - 1] = sar;
                list_hilo[list_hilo.Count - 1] = element;
            }

            sar = sar / 10000000000;

            if (TC_viewMax < sar)
            {
                TC_viewMax = sar;
            }
            else if (TC_viewMin > sar)
            {
                TC_viewMin = sar;
            }
        }

        /// <summary>
        /// Replaces only the last segment with the newest stop value, keeping its x. With fewer
        /// than two drawn points nothing is redrawn.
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
            double x = (kPathFigureCollection[0].Segments.Last() as LineSegment).Point.X;
            kPathFigureCollection[0].Segments[lastIdx] = new LineSegment(new Point(x, y), true);

            // draw ScaleItem
            showScaleItem();
        }

        /// <summary>
        /// Only the color and the show-value flag are editable; the factor step and cap are fixed
        /// in code.
        /// </summary>
        public override List<Base.ParamControl> TC_ShowSettingItem()
        {
            return new List<Base.ParamControl>
            {
                SettingBindingColor(drawPathK,I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingBoolean(isShowPriceTag, I4Framework.Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<Base.InfoItem> TC_GetInfoItemList()
        {
            return new List<Base.InfoItem> { infoItem1 };
        }

        /// <summary>
        /// An index within the bars but beyond list_k leaves the previous text, while an index
        /// outside the bars clears it.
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
