/*
 * Plots one option metric per bar as a single WPF line, chosen by an integer code in the component
 * parameter: implied volatility, a Greek, a VIX series, or the unchanged-volume figure used for
 * OI. TC_SetComponent parses the parameter and labels the series. TC_SetTechData builds list_k
 * from bar history plus the live quote and sets the view range, and TC_DrawTech then rebuilds the
 * path from list_k. Live updates go through TC_SetRealTimeData, which changes only the newest
 * entry, then TC_RedrawLastBar, which moves only the last drawn segment and so needs an earlier
 * full draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Controls;

using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;
using static I4Framework.Define;
using System.Xml.Serialization;

namespace TechLine.Components
{
    public class OptGreeks : BaseControl
    {
        /// <summary>
        /// Info-panel entry whose title is the metric label and whose C0 text is the value for the
        /// bar under the cursor.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();

        /// <summary>
        /// Line colour; it stays orange unless the first parameter field parses as a colour.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Orange;

        /// <summary>
        /// One converted value per bar, indexed like the bar data; non-positive metrics are stored
        /// as 0.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// Path, geometry, figure collection and the single figure are linked once in the
        /// constructor. Drawing only replaces the figure's StartPoint and segments, so these
        /// objects must stay the same instances.
        /// </summary>
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        /// <summary>
        /// Default for the show-price-tag setting, used only when that setting is first fetched.
        /// </summary>
        private bool isLastPrice = false;

        /// <summary>
        /// Metric selector compared against OptTechType values; it stays 0 when no parameter with
        /// at least two fields has been parsed.
        /// </summary>
        private int m_iOptType;

        public OptGreeks()
            : base()
        {
            this.drawPathK.StrokeThickness = 1;

            // The path is added to the canvas only here; later drawing mutates the shared figure,
            // and WPF re-renders the path from that change.
            this.kPathFigureCollection.Add(kPathFigure);
            this.kPathGeometry.Figures = kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;

            this.Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Parameter format is "colour,type[,priceTag]". An empty string or a single field parses
        /// nothing, so the label switch below runs on the current type. Fields parsed before a
        /// failure are kept: a bad type code leaves the new colour in place, and the error is
        /// logged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                var paramdata = param.Split(',');

                if (paramdata.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(paramdata[0]));
                        this.m_iOptType = int.Parse(paramdata[1]);

                        if (paramdata.Length >= 3 && paramdata[2] == "1")
                        {
                            this.isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, new string[1]{ ex.StackTrace });
                    }

                    // Makes the brush read-only before it becomes the stroke; this runs even after
                    // a parse failure, on whichever brush colorK then holds.
                    this.colorK.Freeze();
                }
            }
            
            // Sets the label used as the info title. VIX, VIX1 and VIX2 share "VIX", and a type
            // outside these cases leaves TC_Period unchanged.
            switch (this.m_iOptType)
            {
                case (int)OptTechType.IV:
                    this.TC_Period = "ImpVol";
                    break;
                case (int)OptTechType.Delta:
                    this.TC_Period = "Delta";
                    break;
                case (int)OptTechType.Gamma:
                    this.TC_Period = "Gamma";
                    break;
                case (int)OptTechType.Vega:
                    this.TC_Period = "Vega";
                    break;
                case (int)OptTechType.Theta:
                    this.TC_Period = "Theta";
                    break;
                case (int)OptTechType.Rho:
                    this.TC_Period = "Rho";
                    break;
                case (int)OptTechType.OI:
                    this.TC_Period = "OI";
                    break;
                case (int)OptTechType.VIX:
                case (int)OptTechType.VIX1:
                case (int)OptTechType.VIX2:
                    this.TC_Period = "VIX";
                    break;
            }

            this.infoItem1.text_title.Text = this.TC_Period;

            // The setting is looked up by TC_TechName only while unset, so a later call keeps the
            // existing choice and isLastPrice serves only as the initial default.
            if (this.isShowPriceTag == null)
                this.isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, this.TC_TechName, this.isLastPrice) as BaseProperty<bool>;

            this.drawPathK.Stroke = this.colorK;
            this.infoItem1.SetPathColorBinding(this.drawPathK);

            this.DecimalCnt = 2;

            this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
        }

        /// <summary>
        /// Emits the fields in the order TC_SetComponent reads them. A SolidColorBrush formats as
        /// its colour string, which ColorConverter parses back. TC_SetComponent enables the price
        /// tag only when the third field is exactly "1".
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", this.drawPathK.Stroke, 
                                                this.m_iOptType,
                                                this.isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// Besides the base reset, drops the drawn segments; the figure's StartPoint is left as it
        /// was.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// With refreshData true the whole of list_k is rebuilt; with false only the visible value
        /// range is recomputed, for example after a scroll. With no bars nothing runs, so list_k
        /// and the range keep their previous contents.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount <= 0)
                return;

            if (refreshData)
            {
                list_k.Clear();

                for (int i = 0; i < TotalBarCount; i++)
                {
                    double vValue = 0;

                    // Types without a case here, including OI, leave vValue at 0 until the OI
                    // branch below.
                    switch (m_iOptType)
                    {
                        case (int)OptTechType.IV:
                            vValue = GetBarData(i).ImpVol;
                            break;
                        case (int)OptTechType.Delta:
                            vValue = GetBarData(i).Delta;
                            break;
                        case (int)OptTechType.Gamma:
                            vValue = GetBarData(i).Gamma;
                            break;
                        case (int)OptTechType.Vega:
                            vValue = GetBarData(i).Vega;
                            break;
                        case (int)OptTechType.Theta:
                            vValue = GetBarData(i).Theta;
                            break;
                        case (int)OptTechType.Rho:
                            vValue = GetBarData(i).Rho;
                            break;
                        case (int)OptTechType.VIX:
                            vValue = GetBarData(i).VIX;
                            break;
                        case (int)OptTechType.VIX1:
                            vValue = GetBarData(i).VIX1;
                            break;
                        case (int)OptTechType.VIX2:
                            vValue = GetBarData(i).VIX2;
                            break;
                    }

                    // OI reads UnchVolume clamped at 0. Every other type is divided by
                    // 10000000000, so a raw 35000000000 becomes 3.5, and any value at or below
                    // zero, negative ones included, is stored as 0.
                    if (m_iOptType == (int)OptTechType.OI)
                    {
                        vValue = GetBarData(i).UnchVolume;

                        if (vValue < 0)
                            vValue = 0;
                    }
                    else
                        vValue = (vValue > 0 ? vValue / 10000000000.00 : 0);

                    list_k.Add(vValue);
                }

                // The newest bar is replaced by the live quote, converted the same way, but only
                // when the result is positive; a zero or negative live value keeps the historical
                // one.
                if (list_k.Count > 0)
                {
                    KData tempData = TC_mainCtrl.realData.Clone();

                    double vValue = 0;
                    switch (m_iOptType)
                    {
                        case (int)OptTechType.IV:
                            vValue = tempData.ImpVol;
                            break;
                        case (int)OptTechType.Delta:
                            vValue = tempData.Delta;
                            break;
                        case (int)OptTechType.Gamma:
                            vValue = tempData.Gamma;
                            break;
                        case (int)OptTechType.Vega:
                            vValue = tempData.Vega;
                            break;
                        case (int)OptTechType.Theta:
                            vValue = tempData.Theta;
                            break;
                        case (int)OptTechType.Rho:
                            vValue = tempData.Rho;
                            break;
                        case (int)OptTechType.VIX:
                            vValue = tempData.VIX;
                            break;
                        case (int)OptTechType.VIX1:
                            vValue = tempData.VIX1;
                            break;
                        case (int)OptTechType.VIX2:
                            vValue = tempData.VIX2;
                            break;
                    }

                    if (m_iOptType == (int)OptTechType.OI)
                    {
                        vValue = tempData.UnchVolume;

                        if (vValue < 0)
                            vValue = 0;
                    }
                    else
                        vValue = (vValue > 0 ? vValue / 10000000000.00 : 0);

                    if (vValue > 0)
                        list_k[list_k.Count - 1] = vValue;
                }
            }

            // The range starts inverted so that the first visible value sets both bounds.
            double viewMax = double.MinValue;
            double viewMin = double.MaxValue;

            // The window is [ViewBarIndex, ViewBarIndex + ViewBarCount), clipped to list_k. When
            // ViewBarIndex is past the end, TC_viewMax and TC_viewMin are left unchanged.
            if (list_k.Count > 0 && ViewBarIndex < list_k.Count)
            {
                int endIndex = ViewBarCount + ViewBarIndex;
                switch (m_iOptType)
                {
                    // IV and the Greeks count zeros toward the minimum, so the scale reaches down
                    // to 0 whenever a visible bar held a non-positive metric.
                    case (int)OptTechType.IV:
                    case (int)OptTechType.Delta:
                    case (int)OptTechType.Gamma:
                    case (int)OptTechType.Vega:
                    case (int)OptTechType.Theta:
                    case (int)OptTechType.Rho:
                        for (int i = ViewBarIndex; (i < endIndex && i < list_k.Count); i++)
                        {
                            if (viewMax < list_k[i])
                                viewMax = list_k[i];

                            if (viewMin > list_k[i])
                                viewMin = list_k[i];
                        }
                        break;
                    // OI and VIX skip zeros for the minimum. If every visible value is 0,
                    // TC_viewMin stays at double.MaxValue while TC_viewMax becomes 0.
                    case (int)OptTechType.OI:
                    case (int)OptTechType.VIX:
                    case (int)OptTechType.VIX1:
                    case (int)OptTechType.VIX2:
                        for (int i = ViewBarIndex; (i < endIndex && i < list_k.Count); i++)
                        {
                            if (viewMax < list_k[i])
                                viewMax = list_k[i];

                            if (list_k[i] > 0 && viewMin > list_k[i])
                                viewMin = list_k[i];
                        }
                        break;
                }

                TC_viewMax = viewMax;
                TC_viewMin = viewMin;
            }
        }

        /// <summary>
        /// Rebuilds the polyline for the visible bars from list_k, mapping each value through
        /// GetTechLineY against the current scale.
        /// </summary>
        private void DrawData()
        {
            // Stored so TC_RedrawLastBar maps values with the same unit height as this full draw.
            TC_DrawDataUnitH = UnitHeight;
            double vUnitH = TC_DrawDataUnitH;
            if (vUnitH <= 0) return;

            this.kPathFigure.Segments.Clear();

            int ViewCnt = ViewBarCount;
            if (ViewCnt == 0) return;

            double ScaleMax = TC_scaleMax;
            double ScaleMin = TC_scaleMin;

            // Points sit at bar centres, x = j * BarWidth + BarWidth / 2; with BarWidth 8, the
            // fourth visible bar (j = 3) is at x = 28.
            double vDrawBarWidth = BarWidth / 2;
            
            int vStart = ViewBarIndex;
            
            double vX = -1;
            double vY = -1;

            for (int i = vStart, j = 0; (j < ViewCnt) && (i < this.list_k.Count); i++, j++)
            {
                // A negative ViewBarIndex ends the loop at once and leaves no segments.
                if (i < 0) break;

                vX = ((j * BarWidth) + vDrawBarWidth);

                double vv = list_k[i];

                // Values within 0.00001 of zero, which include the 0 stored for non-positive
                // metrics, are placed at y = vUnitH instead of being mapped.
                if (Math.Abs(vv) < 0.00001)
                    vY = vUnitH;
                else
                    vY = GetTechLineY(vv, vUnitH);

                // The first visible bar only sets StartPoint, so a single visible bar yields no
                // segments, and TC_RedrawLastBar then returns early.
                if (j == 0)
                    this.kPathFigure.StartPoint = new Point(vX, vY);
                else
                    this.kPathFigure.Segments.Add(new LineSegment(new Point(vX, vY), true));
            }

            // Passing the visible count makes the tag show the last visible bar rather than the
            // newest one.
            showScaleItem(ViewCnt);
        }

        /// <summary>
        /// Fills the scale tag. A positive idx counts visible bars: with ViewBarIndex 100 and idx
        /// 50, list_k[149] is shown. The default -1 shows the newest value. TC_DrawItem is always
        /// called, with an empty dictionary when the tag is off, list_k is empty or the index is
        /// past the end.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> scaleItems = new Dictionary<string, string>();

            if (this.isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int infoIdx = ViewBarIndex + (idx - 1);

                    if (infoIdx < list_k.Count)
                        scaleItems.Add("value", TransValueFormat(list_k[infoIdx]));
                }
                else
                    scaleItems.Add("value", TransValueFormat(list_k.Last()));
            }

            TC_ScaleInterface.TC_DrawItem(scaleItems);
        }

        /// <summary>
        /// Applies the live quote to the newest entry; isAdd first appends a slot for a new bar,
        /// and the conversion matches TC_SetTechData. The view range is only widened, and only when
        /// ViewBarIndex is at least list_k.Count - ViewBarCount - 1, e.g. 149 with 200 values and
        /// 50 visible, so the newest value is in or next to the window. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            try
            {
                // Types without a case keep this negative start value, which the conversion below
                // turns into 0.
                double vValue = -9.223372036854776E+18;
                KData tempData = TC_mainCtrl.realData.Clone();

                switch (m_iOptType)
                {
                    case (int)OptTechType.IV:
                        vValue = tempData.ImpVol;
                        break;
                    case (int)OptTechType.Delta:
                        vValue = tempData.Delta;
                        break;
                    case (int)OptTechType.Gamma:
                        vValue = tempData.Gamma;
                        break;
                    case (int)OptTechType.Vega:
                        vValue = tempData.Vega;
                        break;
                    case (int)OptTechType.Theta:
                        vValue = tempData.Theta;
                        break;
                    case (int)OptTechType.Rho:
                        vValue = tempData.Rho;
                        break;
                    case (int)OptTechType.VIX:
                        vValue = tempData.VIX;
                        break;
                    case (int)OptTechType.VIX1:
                        vValue = tempData.VIX1;
                        break;
                    case (int)OptTechType.VIX2:
                        vValue = tempData.VIX2;
                        break;
                }

                // The appended value is 0; it stays that way unless the converted value below is
                // positive.
                if (isAdd)
                    list_k.Add(0);

                if (m_iOptType == (int)OptTechType.OI)
                {
                    vValue = tempData.UnchVolume;

                    if (vValue < 0)
                        vValue = 0;
                }
                else
                    vValue = (vValue > 0 ? vValue / 10000000000.00 : 0);

                if (vValue > 0)
                {
                    list_k[list_k.Count - 1] = vValue;

                    if (list_k.Count < 1)
                    {
                        TC_viewMax = vValue;
                        TC_viewMin = vValue;
                    }
                    else
                    {
                        if (ViewBarIndex >= 0 &&
                            ViewBarIndex >= (list_k.Count - ViewBarCount - 1) &&
                            ViewBarIndex < list_k.Count)
                        {
                            if (list_k.Last() > TC_viewMax)
                                TC_viewMax = list_k.Last();

                            if (list_k.Last() < TC_viewMin)
                                TC_viewMin = list_k.Last();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[1]{ ex.StackTrace });
            }
        }

        /// <summary>
        /// Moves only the last drawn segment to the newest value, keeping its x, so the live bar
        /// updates without a rebuild. It needs a prior DrawData for the unit height and at least
        /// one segment, and it returns when the scale range is inverted.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double vUnitH = TC_DrawDataUnitH;
            if (vUnitH <= 0) return;

            double ScaleMax = TC_scaleMax;
            double ScaleMin = TC_scaleMin;

            if (ScaleMax < ScaleMin) return;

            if (kPathFigureCollection[0].Segments.Count < 1) return;

            if (list_k.Count == 0) return;

            double vY = -1;

            // Near-zero values get the same y = vUnitH placement as in DrawData.
            double vv = this.list_k.Last();

            if (Math.Abs(vv) < 0.00001)
                vY = vUnitH;
            else
                vY = GetTechLineY(vv, vUnitH);

            int vSegmentIdx = this.kPathFigureCollection[0].Segments.Count - 1;
            double vStartX = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[vSegmentIdx] =
                new LineSegment(new Point(vStartX, vY), true);

            // No index is passed, so the tag shows the newest value.
            showScaleItem();
        }

        /// <summary>
        /// The colour entry edits drawPathK's stroke directly and the boolean entry edits
        /// isShowPriceTag; TC_GetParameter reads both back.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> retList = new List<ParamControl>();

            retList.Add(BaseControl.SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()));
            retList.Add(BaseControl.SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));

            return retList;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { this.infoItem1 };
        }

        /// <summary>
        /// idx is a bar index. An index outside TotalBarCount clears the panel, while one inside it
        /// but past list_k leaves the previous text in place.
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
                if (idx < this.list_k.Count)
                {
                    // The title switches to TC_Title only when both it and the TechAppType
                    // application property are non-empty; otherwise the metric label stays.
                    if (TC_Title != "" && Func.GetAppCommonProperty("TechAppType", "").ToString() != "")
                        this.infoItem1.text_title.Text = TC_Title;

                    double vV = this.list_k[idx];

                    // The sentinel and 0 both show as "-", so bars whose metric was non-positive
                    // appear blank rather than as a number.
                    if (vV == -9.223372036854776E+18 || vV == 0)
                        this.infoItem1.C0 = "-";
                    else
                        this.infoItem1.C0 = TransValueFormat(vV);
                }
                else
                    return;
            }
            else
                clearInfo();
        }

        /// <summary>
        /// Date info is cleared only while the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            this.infoItem1.C0 = "";

            if (this.IsHitTestVisible == true)
                this.setDateInfo("", "");
        }
    }
}
