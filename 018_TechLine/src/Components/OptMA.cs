/*
 * Draws a simple moving average over m_CR bars of one per-bar series chosen by m_Greektype: 1 is
 * UnchVolume, 2 the put/call open-interest ratio, and 3 the put/call volume ratio. TC_SetTechData
 * fills list_data with the raw series and list_k with the averages by a running sum.
 * TC_SetRealTimeData updates or appends only the newest entry of each list and recomputes that one
 * average from the tail of list_data. TC_DrawTech rebuilds the line from list_k, and
 * TC_RedrawLastBar moves only its last segment, so it depends on an earlier full draw.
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
using static I4Framework.Define;
using I4Framework;
using TechLine.Controller;
using System.Xml.Serialization;

namespace TechLine.Components
{
    public class OptMA : BaseControl
    {
        /// <summary>
        /// Series name without the period; TC_SetTechData appends "(period)" to it for the info
        /// title.
        /// </summary>
        private string strTitle = "";

        private InfoItem infoItem1 = new InfoItem();

        private SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// Raw per-bar values that get averaged; list_k holds the resulting averages at the same
        /// indexes.
        /// </summary>
        private List<double> list_data = new List<double>();

        private List<double> list_k = new List<double>();

        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        /// <summary>
        /// Averaging period, public so the settings control can edit it. It starts at 0, which
        /// yields no averages until a period is parsed or set.
        /// </summary>
        public BaseProperty<int> m_CR = new BaseProperty<int>(0);

        private bool isLastPrice = false;

        /// <summary>
        /// Series selector; only 1, 2 and 3 have cases below.
        /// </summary>
        private int m_Greektype;

        public OptMA()
            : base()
        {
            this.drawPathK.StrokeThickness = 1;

            this.kPathFigureCollection.Add(kPathFigure);
            this.kPathGeometry.Figures = kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;

            this.Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Parameter format is "colour,period,type,priceTag", and fewer than four fields parses
        /// nothing. Fields read before a failure keep their new values, and the error is logged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                var paramdata = param.Split(',');

                if (paramdata.Count() >= 4)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(paramdata[0]));

                        this.m_CR.Value = int.Parse(paramdata[1]);

                        this.m_Greektype = int.Parse(paramdata[2]);

                        if (paramdata[3] == "1")
                        {
                            this.isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, new string[1]{ ex.StackTrace });
                    }

                    this.colorK.Freeze();
                }
            }

            // Types 2 and 3 rename TC_TechName before the global price-tag setting is looked up
            // below, so each ratio gets its own setting; type 1 keeps the existing name.
            if (this.m_Greektype == 1)
            {
                this.strTitle = Func.GetResource("InfoItem.k11", "UnchVolume").ToString();
            }
            else if (this.m_Greektype == 2)
            {
                this.strTitle = Func.GetResource("InfoItem.k12", "OI").ToString();
                this.TC_TechName = "OIRMA";
            }
            else if (this.m_Greektype == 3)
            {
                this.strTitle = Func.GetResource("InfoItem.k13", "Volume").ToString();
                this.TC_TechName = "VolRMA";
            }

            if (this.isShowPriceTag == null)
                this.isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, this.TC_TechName, this.isLastPrice) as BaseProperty<bool>;

            this.drawPathK.Stroke = this.colorK;
            this.infoItem1.SetPathColorBinding(this.drawPathK);

            this.DecimalCnt = 2;

            this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
        }

        /// <summary>
        /// Uses the same field order that TC_SetComponent reads, so the output parses back into the
        /// same settings.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2},{3}", this.drawPathK.Stroke,
                                                    this.m_CR.Value,
                                                    this.m_Greektype,
                                                    this.isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// On refresh, rebuilds list_data from every bar, overlays the live quote on the last one,
        /// then recomputes all averages. Without refresh, only the visible range is recomputed.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount <= 0)
                return;

            if (refreshData)
            {
                // A period of 5 gives the title strTitle + "(5)".
                TC_Period = "(" + m_CR.Value + ")";
                infoItem1.text_title.Text = strTitle + TC_Period;

                list_k.Clear();
                list_data.Clear();

                for (int i = 0; i < TotalBarCount; i++)
                {
                    KData tempData = GetBarData(i);

                    switch (m_Greektype)
                    {
                        case 1:
                            list_data.Add(tempData.UnchVolume);
                            break;
                        // Puts over calls: PutOI 300 and CallOI 200 give 1.5. With no calls the
                        // value is 0.
                        case 2:
                            if (tempData.CallOI > 0)
                                list_data.Add(((double)tempData.PutOI / (double)tempData.CallOI));
                            else
                                list_data.Add(0);
                            break;
                        case 3:
                            if (tempData.CallVol > 0)
                                list_data.Add((double)tempData.PutVol / (double)tempData.CallVol);
                            else
                                list_data.Add(0);
                            break;
                    }
                }

                if (list_data.Count > 0)
                {
                    KData tempData = TC_mainCtrl.realData.Clone();

                    // The live quote replaces the last raw value only when its ImpVol is positive,
                    // and then it does so even when the computed value is 0.
                    if (tempData.ImpVol > 0)
                    {
                        double vValue = -9.223372036854776E+18;

                        switch (m_Greektype)
                        {
                            case 1:
                                vValue = tempData.UnchVolume;
                                break;
                            case 2:
                                if (tempData.CallOI > 0) vValue = ((double)tempData.PutOI / (double)tempData.CallOI);
                                else vValue = 0;
                                break;
                            case 3:
                                if (tempData.CallVol > 0)
                                    vValue = (double)tempData.PutVol / (double)tempData.CallVol;
                                else
                                    vValue = 0;
                                break;
                        }
                        
                        list_data[list_data.Count - 1] = vValue;

                    }
                }

                // For the first m_CR bars each average covers all bars so far; after that a
                // running sum drops list_data[i - m_CR] and adds list_data[i]. With period 3 and
                // data 2, 4, 6, 8, the averages are 2, 3, 4 and (12 - 2 + 8) / 3 = 6.
                double vValue2 = 0f;

                int i2 = 0;
                while (i2 < this.m_CR.Value && i2 < TotalBarCount)
                {
                    vValue2 += list_data[i2];
                    list_k.Add(vValue2 / (i2 + 1));
                    i2++;
                }

                // A period of 0 skips both loops and leaves list_k empty.
                while (i2 < TotalBarCount && i2 < list_data.Count && this.m_CR.Value > 0)
                {
                    vValue2 -= list_data[i2 - this.m_CR.Value];
                    vValue2 += list_data[i2];

                    list_k.Add(vValue2 / this.m_CR.Value);
                    i2++;
                }
            }

            // Bounds are reset inverted so that the first counted value sets both.
            this.TC_viewMax = double.MinValue;
            this.TC_viewMin = double.MaxValue;

            if (list_k.Count > 0 && ViewBarIndex < list_k.Count)
            {
                int endIndex = ViewBarCount + ViewBarIndex;

                for (int i = ViewBarIndex; (i < endIndex && i < list_k.Count); i++)
                {
                    // For the ratio types, values at or below 0.00001 (bars with no calls) are
                    // left out. If every visible value is, the bounds stay at double.MinValue and
                    // double.MaxValue.
                    if (this.m_Greektype == 1 ||list_k[i] > 0.00001)
                    {
                        if (TC_viewMax < list_k[i])
                            TC_viewMax = list_k[i];

                        if (TC_viewMin > list_k[i])
                            TC_viewMin = list_k[i];
                    }
                }
            }
        }

        /// <summary>
        /// Stores the unit height for TC_RedrawLastBar, then places points at bar centres, j *
        /// BarWidth + BarWidth / 2.
        /// </summary>
        private void DrawData()
        {
            this.TC_DrawDataUnitH = UnitHeight;

            double vUnitH = this.TC_DrawDataUnitH;

            if (vUnitH <= 0)
                return;

            this.kPathFigure.Segments.Clear();

            int ViewCnt = ViewBarCount;
            if (ViewCnt == 0) return;

            if (this.list_k.Count > 0)
            {
                double vDrawBarWidth = BarWidth / 2;

                int vStart = ViewBarIndex;

                double vX = -1;
                double vY = -1;

                for (int i = vStart, j = 0; (j < ViewCnt) && (i < this.list_k.Count); i++, j++)
                {
                    if (i < 0) break;

                    vX = ((j * BarWidth) + vDrawBarWidth);

                    double vGreek_k = list_k[i];

                    // Near-zero ratio averages are drawn at the view minimum's y scaled by 1.1,
                    // which is a larger y and so lower on the canvas: if the minimum maps to 90,
                    // the point goes to 99.
                    if (this.m_Greektype != 1 && vGreek_k < 0.00001)
                    {
                        vGreek_k = TC_viewMin;

                        vY = GetTechLineY(vGreek_k, vUnitH) * 1.1;
                    }
                    else
                        vY = GetTechLineY(vGreek_k, vUnitH);

                    if (j == 0)
                        this.kPathFigure.StartPoint = new Point(vX, vY);
                    else
                        this.kPathFigure.Segments.Add(new LineSegment(new Point(vX, vY), true));
                }

                // The tag shows the last visible average.
                showScaleItem(ViewCnt);
            }
        }

        /// <summary>
        /// A positive idx counts visible bars and tags list_k[ViewBarIndex + idx - 1]; the default
        /// -1 tags the newest average. An empty dictionary is still sent when the tag is off or the
        /// index is past the end.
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
        /// Updates the newest bar live. Without positive ImpVol vValue stays at the sentinel, which
        /// is appended as 0 on isAdd and never written over an existing value.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            double vValue = -9.223372036854776E+18;

            KData tempData = TC_mainCtrl.realData.Clone();

            if (tempData.ImpVol > 0)
            {

                switch (m_Greektype)
                {
                    case 1:
                        vValue = tempData.UnchVolume;
                        break;
                    case 2:
                        if (tempData.CallOI > 0) vValue = ((double)tempData.PutOI / (double)tempData.CallOI);
                        else vValue = 0;
                        break;
                    case 3:
                        if (tempData.CallVol > 0)
                            vValue = (double)tempData.PutVol / (double)tempData.CallVol;
                        else
                            vValue = 0;
                        break;
                }
            }

            // A live value of 0 also leaves the existing raw value in place.
            if (isAdd)
                this.list_data.Add(vValue != -9.223372036854776E+18 ? vValue : 0);
            else
            {
                if (list_data.Count > 0 && vValue != -9.223372036854776E+18 && vValue > 0)
                    this.list_data[this.list_data.Count - 1] = vValue;
            }

            // The newest average is recomputed from the last m_CR raw values below TotalBarCount,
            // so list_data must hold at least TotalBarCount entries. With TotalBarCount 10 and
            // period 3, list_data[7..9] are averaged. With TotalBarCount at or below the period,
            // all bars are averaged, matching the growing average of TC_SetTechData.
            double vValue2 = -9.223372036854776E+18;

            double vTotal = 0f;

            if (TotalBarCount <= this.m_CR.Value)
            {
                for (int i = 0; i < TotalBarCount; i++)
                {
                    vTotal += list_data[i];
                }

                vValue2 = vTotal / TotalBarCount;
            }
            else
            {
                for (int i = (TotalBarCount - this.m_CR.Value); i < TotalBarCount; i++)
                {
                    vTotal += list_data[i];
                }

                vValue2 = vTotal / this.m_CR.Value;
            }

            // A new bar appends its average; otherwise the newest average is replaced, if one
            // exists.
            if (isAdd)
                this.list_k.Add(vValue2);
            else
            {
                if (list_k.Count > 0)
                    this.list_k[this.list_k.Count - 1] = vValue2;
            }

            // With no averages, the bounds fall back to the raw live value. Otherwise they only
            // widen, and only when ViewBarIndex is at least list_k.Count - ViewBarCount - 1, so
            // the newest bar is in or beside the window. The minimum skips near-zero ratio
            // averages, as in the range scan.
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
                    if (TC_viewMax < list_k.Last())
                        TC_viewMax = list_k.Last();

                    if (this.m_Greektype == 1 || list_k.Last() > 0.00001)
                    {
                        if (TC_viewMin > list_k.Last())
                            TC_viewMin = list_k.Last();
                    }
                }
            }
        }

        /// <summary>
        /// Moves only the last drawn segment to the newest average, keeping its x; unlike DrawData,
        /// it maps near-zero ratio values directly. It needs a prior draw, at least one segment and
        /// a non-inverted scale.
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

            double vY = GetTechLineY(this.list_k.Last(), vUnitH);

            int vSegmentIdx = this.kPathFigureCollection[0].Segments.Count - 1;
            double vStartX = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[vSegmentIdx] =
                new LineSegment(new Point(vStartX, vY), true);

            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> retList = new List<ParamControl>();

            // The period is limited to 1..int.MaxValue, so the settings cannot set it to 0.
            retList.Add(BaseControl.SettingBindingInteger(m_CR, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue));
            retList.Add(BaseControl.SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()));
            retList.Add(BaseControl.SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));

            return retList;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { this.infoItem1 };
        }

        /// <summary>
        /// Shows the average at bar idx without any "-" substitution. An index in range but past
        /// list_k leaves the previous text; one out of range clears it.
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
                    this.infoItem1.C0 = TransValueFormat(list_k[idx]);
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
