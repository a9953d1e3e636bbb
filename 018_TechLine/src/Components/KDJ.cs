/*
 * Computes the KDJ stochastic indicator from the host's bar data and draws its three lines on
 * Tech_Canvas. For each bar, an RSV value places the close inside the high/low range of the latest
 * m_rsv bars. K and D smooth that value recursively, and J is 3K − 2D. TC_SetTechData fills
 * list_k, list_d and list_j with one value per bar index. DrawData turns the visible slice of
 * those lists into path segments. TC_SetRealTimeData and TC_RedrawLastBar then update only the
 * newest value and the last drawn segment, so TC_SetTechData and a draw must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;

namespace TechLine.Components
{
    public class KDJ : BaseControl
    {
        /// <summary>
        /// The three info rows show the K, D and J values in that order, and each takes its colour
        /// from the matching path.
        /// </summary>
        InfoItem infoItem1 = new InfoItem();
        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();
        SolidColorBrush colorK = Brushes.Red, colorD = Brushes.Green, colorJ = Brushes.White;
        /// <summary>
        /// Holds one entry per bar, at the same index used with GetBarData, so index i of each list
        /// belongs to bar i.
        /// </summary>
        List<double> list_k = new List<double>();
        List<double> list_d = new List<double>();
        List<double> list_j = new List<double>();

        Path drawPathK = new Path();
        Path drawPathD = new Path();
        Path drawPathJ = new Path();
        /// <summary>
        /// Each path owns a single figure, wired through a collection and geometry in the
        /// constructor, so drawing only has to edit the figure's StartPoint and Segments.
        /// </summary>
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        PathFigure dPathFigure = new PathFigure();
        PathFigureCollection dPathFigureCollection = new PathFigureCollection();
        PathGeometry dPathGeometry = new PathGeometry();
        PathFigure jPathFigure = new PathFigure();
        PathFigureCollection jPathFigureCollection = new PathFigureCollection();
        PathGeometry jPathGeometry = new PathGeometry();

        string m_name1 = "", m_name2 = "", m_name3 = "";
        /// <summary>
        /// These three periods are public BaseProperty objects, so the settings panel built in
        /// TC_ShowSettingItem can bind to them directly. With the defaults of 1, K equals RSV and D
        /// equals K.
        /// </summary>
        public BaseProperty<int> m_rsv = new BaseProperty<int>(0);
        public BaseProperty<int> m_k = new BaseProperty<int>(1);
        public BaseProperty<int> m_d = new BaseProperty<int>(1);
        /// <summary>
        /// This flag is not reassigned inside this class, so J is computed, drawn and listed in the
        /// info rows.
        /// </summary>
        bool isShowJ = true;

        public KDJ()
        {
            drawPathK.Stroke = colorK;
            drawPathK.StrokeThickness = 1;
            drawPathD.Stroke = colorD;
            drawPathD.StrokeThickness = 1;
            drawPathJ.Stroke = colorJ;
            drawPathJ.StrokeThickness = 1;

            // The chain is Figure → FigureCollection → Geometry → Path.Data. Once it is built
            // here, clearing or adding segments later updates the displayed path without
            // rebuilding it.
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            dPathFigureCollection.Add(dPathFigure);
            dPathGeometry.Figures = dPathFigureCollection;
            drawPathD.Data = dPathGeometry;
            jPathFigureCollection.Add(jPathFigure);
            jPathGeometry.Figures = jPathFigureCollection;
            drawPathJ.Data = jPathGeometry;

            m_name1 = Func.GetResource("TechLine.KDJ.k01","%K").ToString(); 
            m_name2 = Func.GetResource("TechLine.KDJ.k02","%D").ToString(); 
            m_name3 = Func.GetResource("TechLine.KDJ.k03","%J").ToString(); 
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);

            // Paths are added in K, D, J order. Later canvas children render on top, so J overlays
            // D, which overlays K.
            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathD);
            Tech_Canvas.Children.Add(drawPathJ);
        }

        public override void TC_SetComponent(string param)
        {
            try
            {
                // The parameter string holds six comma-separated fields in the same order that
                // TC_GetParameter writes them. With fewer than six fields, the current colours and
                // periods are kept.
                if (param != "")
                {
                    //colorK,colorD,colorJ,RSV,%K,%D
                    string[] ary = param.Split(',');
                    if (ary.Count() >= 6)
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ary[0]));
                        colorD = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ary[1]));
                        colorJ = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ary[2]));
                        m_rsv.Value = int.Parse(ary[3]);
                        m_k.Value = int.Parse(ary[4]);
                        m_d.Value = int.Parse(ary[5]);
                        // The brushes are frozen only after every field has parsed. If a later
                        // field throws, the assignments made before it remain, and the exception
                        // is logged instead of propagating.
                        colorK.Freeze();
                        colorD.Freeze();
                        colorJ.Freeze();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.StackTrace });
            }
            // This runs even after an empty or failed parse, so the paths always carry the current
            // brushes before the info items bind to them.
            drawPathK.Stroke = colorK;
            drawPathD.Stroke = colorD;
            drawPathJ.Stroke = colorJ;

            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathD);
            infoItem3.SetPathColorBinding(drawPathJ);

            DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // A SolidColorBrush formats as its colour string, for example #FFFF0000, which
            // ColorConverter in TC_SetComponent can read back.
            return string.Format("{0},{1},{2},{3},{4},{5}", drawPathK.Stroke, drawPathD.Stroke, drawPathJ.Stroke,
                m_rsv.Value, m_k.Value, m_d.Value);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
            {
                return;
            }

            // When refreshData is false, the stored series are kept and only passed to
            // setDataLimit again.
            if (refreshData)
            {
                TC_Period = string.Format("({0},{1},{2})", m_rsv.Value, m_k.Value, m_d.Value);
                infoItem1.text_title.Text = "KDJ" + TC_Period;
                list_k.Clear();
                list_d.Clear();
                list_j.Clear();
                
                // k and d start at 0, so the first bar's K is rsv / m_k and its D is K / m_d. The
                // recursion then carries both values through every later bar.
                double maxData = 0.0, minData = 0.0, rsv = 0.0, k = 0.0, d = 0.0;
                for (int i = 0; i < TotalBarCount; i++)
                {
                    KData bar = GetBarData(i);
                    maxData = bar.High; minData = bar.Low;
                    // The loop looks back at most m_rsv − 1 earlier bars, so the range covers up
                    // to m_rsv bars including the current one. Early bars use fewer bars, and
                    // m_rsv values of 0 or 1 use only the current bar.
                    for (int n = 1; n <= i && n < m_rsv.Value; n++)
                    {
                        KData bar_item = GetBarData(i - n);
                        if (bar_item.High > maxData)
                            maxData = bar_item.High;
                        if (bar_item.Low < minData)
                            minData = bar_item.Low;
                    }
                    // A flat range would divide by zero, so RSV is pinned to 50 in that case.
                    // Example: high 12, low 8, close 11 gives (11 − 8) / (12 − 8) × 100 = 75.
                    if (maxData != minData)
                        rsv = (bar.Close - minData) / (maxData - minData) * 100;
                    else
                        rsv = 50;

                    // This weighted average keeps (m − 1)/m of the previous value. Example: with
                    // m_k = 3, a previous K of 60 and RSV 75, K = 60 × 2/3 + 75/3 = 65. D then
                    // follows the same way from K, for example 50 × 2/3 + 65/3 = 55, which gives J
                    // = 3 × 65 − 2 × 55 = 85.
                    k = k * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = d * (m_d.Value - 1) / m_d.Value + k / m_d.Value;

                    list_k.Add(k);
                    list_d.Add(d);
                    if (isShowJ)
                        list_j.Add(3 * k - 2 * d);
                }
            }
            setDataLimit(list_k, 2, false);
            setDataLimit(list_d, 2, true);
            if (isShowJ)
                setDataLimit(list_j, 2, true);
        }

        private void DrawData()
        {
            // The unit height is stored so that TC_RedrawLastBar can map values with the same
            // scale as the full draw.
            TC_DrawDataUnitH = UnitHeight;
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0)
            {
                return;
            }

            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();
            int count = ViewBarCount;
            if (count == 0)
                return;
            double halfBarW = BarWidth / 2;
            int idx = ViewBarIndex;
            double x = -1, kY = -1, dY = -1, jY = -1;
            // Slot j on screen maps to list index ViewBarIndex + j. The loop stops when the
            // visible count is filled or when the lists run out.
            for (int i = idx, j = 0; j < count && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                    break;

                // Each point sits at the horizontal centre of its bar slot. Example: with BarWidth
                // 8, slot 3 has x = 28.
                x = j * BarWidth + halfBarW;
                kY = GetTechLineY(list_k[i], unitHeight);
                dY = GetTechLineY(list_d[i], unitHeight);
                if (isShowJ)
                    jY = GetTechLineY(list_j[i], unitHeight);

                // The first visible point becomes the figure's StartPoint, and each later point
                // adds one stroked LineSegment. So n points give n − 1 segments.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new Point(x, kY);
                    dPathFigure.StartPoint = new Point(x, dY);
                    if (isShowJ)
                        jPathFigure.StartPoint = new Point(x, jY);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, kY), true));
                    dPathFigure.Segments.Add(new LineSegment(new Point(x, dY), true));
                    if (isShowJ)
                        jPathFigure.Segments.Add(new LineSegment(new Point(x, jY), true));
                }
            }
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }
            double maxData = 0.0, minData = 0.0, rsv = 0.0, k = 0.0, d = 0.0;
            int last_idx = TotalBarCount - 1;
            KData bar = GetBarData(last_idx);
            maxData = bar.High; minData = bar.Low;
            for (int n = 1; n <= last_idx && n < m_rsv.Value; n++)
            {
                KData bar_item = GetBarData(last_idx - n);
                if (bar_item.High > maxData)
                    maxData = bar_item.High;
                if (bar_item.Low < minData)
                    minData = bar_item.Low;
            }
            if (maxData != minData)
                rsv = (bar.Close - minData) / (maxData - minData) * 100;
            else
                rsv = 50;
            // Adding continues the recursion from the last stored K and D, for a newly opened bar.
            // On an empty list, K and D stay 0 and are appended as 0.
            if (isAdd)
            {
                if (list_k.Count > 0)
                {
                    k = list_k[list_k.Count - 1] * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = list_d[list_d.Count - 1] * (m_d.Value - 1) / m_d.Value + k / m_d.Value;
                }
                list_k.Add(k);
                list_d.Add(d);
                if (isShowJ)
                    list_j.Add(3 * k - 2 * d);
            }
            else
            {
                // Updating recomputes the live bar from the second-to-last values and overwrites
                // the last entry. This keeps repeated ticks from compounding the smoothing onto
                // the bar's own earlier value.
                if (list_k.Count > 1)
                {
                    k = list_k[list_k.Count - 2] * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = list_d[list_d.Count - 2] * (m_d.Value - 1) / m_d.Value + k / m_d.Value;
                    list_k[list_k.Count - 1] = k;
                    list_d[list_d.Count - 1] = d;
                    if (isShowJ)
                        list_j[list_j.Count - 1] = 3 * k - 2 * d;
                }
            }
            // This widens the stored view range with the new K, D and J so the latest values fit
            // without a full recompute.
            if (TC_viewMax < k)
                TC_viewMax = k;
            else if (TC_viewMin > k)
                TC_viewMin = k;

            if (TC_viewMax < d)
                TC_viewMax = d;
            else if (TC_viewMin > d)
                TC_viewMin = d;

            if (isShowJ && list_j.Count > 0)
            {
                if (TC_viewMax < list_j.Last())
                    TC_viewMax = list_j.Last();
                else if (TC_viewMin > list_j.Last())
                    TC_viewMin = list_j.Last();
            }
        }

        public override void TC_RedrawLastBar()
        {
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0)
            {
                return;
            }
            // The redraw is skipped when the scale is inverted, or when the path has no segment to
            // replace, which means fewer than two points were drawn.
            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;
            if (scaleMax < scaleMin)
            {
                return;
            }
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            double kY = GetTechLineY(list_k.Last(), unitHeight);
            double dY = GetTechLineY(list_d.Last(), unitHeight);
            // The x of the last drawn segment is reused, and only its y changes, from the newest
            // values in the lists. The D and J figures are indexed with the K figure's last index,
            // because all three were built in the same loop.
            int last_idx = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[last_idx] = new LineSegment(new Point(x, kY), true);
            dPathFigureCollection[0].Segments[last_idx] = new LineSegment(new Point(x, dY), true);
            if (isShowJ)
            {
                double jY = GetTechLineY(list_j.Last(), unitHeight);
                jPathFigureCollection[0].Segments[last_idx] = new LineSegment(new Point(x, jY), true);
            }
        }

        //提供User供戴入自已要的參數,List的object必需是ParamControl才有作用
        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The three period settings accept integers from 1 upward, and each colour setting
            // edits the stroke of its path.
            return new List<ParamControl>()
            {
                SettingBindingInteger(m_rsv, Func.GetResource("TechLine.KDJ.k04","RSV").ToString(), 1, Int32.MaxValue),
                SettingBindingInteger(m_k, Func.GetResource("TechLine.KDJ.k01","%K").ToString(), 1, Int32.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02","Color").ToString()),
                SettingBindingInteger(m_d, Func.GetResource("TechLine.KDJ.k02","%D").ToString(), 1, Int32.MaxValue),
                SettingBindingColor(drawPathD, Func.GetResource("TechLine.Avg.k02","Color").ToString()),
                SettingBindingColor(drawPathJ, Func.GetResource("TechLine.KDJ.k03","%J Color").ToString()),
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            List<InfoItem> infoList = new List<InfoItem>();
            infoList.Add(infoItem1);
            infoList.Add(infoItem2);
            if (isShowJ)
                infoList.Add(infoItem3);
            return infoList;
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            // An index outside the bar range clears the rows. Inside the range, each value is
            // shown only when its list has reached that index.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                if (idx < list_d.Count)
                    infoItem2.C0 = TransValueFormat(list_d[idx]);
                if (idx < list_k.Count)
                    infoItem3.C0 = TransValueFormat(list_j[idx]);
            }
            else
                clearInfo();
        }

        void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            if (isShowJ)
                infoItem3.C0 = "";

            // The date part of the info row is cleared only while this control takes mouse hits.
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
