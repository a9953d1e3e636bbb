/*
 * Computes three per-bar series from the bar data and draws them as polylines on the indicator
 * canvas: a smoothed directional index, and the smoothed upward and downward movement, each as a
 * share of the smoothed true range, all scaled by 100. TC_SetComponent applies the colours and
 * period. TC_SetTechData recomputes every series when refreshData is true. DrawData, called
 * through TC_DrawTech, rebuilds the figures for the visible bars. For live ticks,
 * TC_SetRealTimeData appends or overwrites only the newest values from the stored running sums,
 * and TC_RedrawLastBar moves only the final segment of each line to match.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class DMI : BaseControl
    {
        /// <summary>
        /// Show the K, D and J values of the bar given to TC_ShowInfo; only infoItem1's title
        /// carries the period text.
        /// </summary>
        InfoItem infoItem1 = new InfoItem();
        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();

        /// <summary>
        /// These defaults stay in use when TC_SetComponent gets an empty or short parameter string.
        /// </summary>
        SolidColorBrush colorK = Brushes.Red;
        SolidColorBrush colorD = Brushes.Green;
        SolidColorBrush colorJ = Brushes.White;

        /// <summary>
        /// One value per bar, with index 0 as the first bar; values are scaled by 100 and are what
        /// gets drawn and shown.
        /// </summary>
        List<double> list_k = new List<double>();
        List<double> list_d = new List<double>();
        List<double> list_j = new List<double>();

        /// <summary>
        /// Unscaled running values per bar (smoothed up-move, down-move and true range) that
        /// TC_SetRealTimeData reads back as the previous bar's state.
        /// </summary>
        List<double> list_pos = new List<double>();
        List<double> list_neg = new List<double>();
        List<double> list_tr = new List<double>();

        /// <summary>
        /// Smoothing period n: each running value is updated as (previous*(n-1)+input)/n, so with
        /// n=1 every value is just the bar's raw input.
        /// </summary>
        public BaseProperty<int> m_DMI = new BaseProperty<int>(1);

        string m_name1 = "";
        string m_name2 = "";
        string m_name3 = "";

        /// <summary>
        /// Each Path is wired in the constructor to one geometry holding a single figure, so
        /// drawing only changes that figure's StartPoint and Segments.
        /// </summary>
        System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathD = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathJ = new System.Windows.Shapes.Path();

        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        PathFigure dPathFigure = new PathFigure();
        PathFigureCollection dPathFigureCollection = new PathFigureCollection();
        PathGeometry dPathGeometry = new PathGeometry();

        PathFigure jPathFigure = new PathFigure();
        PathFigureCollection jPathFigureCollection = new PathFigureCollection();
        PathGeometry jPathGeometry = new PathGeometry();

        public DMI()
            : base()
        {
            drawPathK.StrokeThickness = 1;
            drawPathD.StrokeThickness = 1;
            drawPathJ.StrokeThickness = 1;

            // Build the Path -> PathGeometry -> figure collection -> PathFigure chain once; later
            // code mutates the figure in place instead of replacing Data.
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            dPathFigureCollection.Add(dPathFigure);
            dPathGeometry.Figures = dPathFigureCollection;
            drawPathD.Data = dPathGeometry;

            jPathFigureCollection.Add(jPathFigure);
            jPathGeometry.Figures = jPathFigureCollection;
            drawPathJ.Data = jPathGeometry;

            // The second argument is the fallback text; m_name1 later becomes the first info
            // item's title with the period appended.
            m_name1 = Func.GetResource("TechLine.DMI.k01", "DMI").ToString();
            m_name2 = Func.GetResource("TechLine.DMI.k02", "DM").ToString();
            m_name3 = Func.GetResource("TechLine.DMI.k03", "DI").ToString();

            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathD);
            Tech_Canvas.Children.Add(drawPathJ);
        }

        /// <summary>
        /// Expects "colorK,colorD,colorJ,period" with colours in a form ColorConverter accepts;
        /// fewer than four fields leaves the current colours and period unchanged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] setparam = param.Split(',');
                
                if (setparam.Count() >= 4)
                {
                    try
                    {
                        // A failed conversion is logged and abandons the rest, so colours assigned
                        // before the failure are kept while later ones and the period keep their
                        // old values.
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(setparam[0]));
                        colorD = new SolidColorBrush((Color)ColorConverter.ConvertFromString(setparam[1]));
                        colorJ = new SolidColorBrush((Color)ColorConverter.ConvertFromString(setparam[2]));
                        m_DMI.Value = int.Parse(setparam[3]);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.StackTrace);
                    }
                    // Freezing makes the brushes immutable before they are assigned as strokes.
                    colorK.Freeze();
                    colorD.Freeze();
                    colorJ.Freeze();
                }
            }
            // Strokes are applied even when param is empty, so the default red, green and white
            // take effect.
            drawPathK.Stroke = colorK;
            drawPathD.Stroke = colorD;
            drawPathJ.Stroke = colorJ;

            infoItem1.text_title.Text = m_name1 + TC_Period;
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathD);
            infoItem3.SetPathColorBinding(drawPathJ);

            DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // Writes the fields in the same order TC_SetComponent reads them back.
            return string.Format("{0},{1},{2},{3}",
                drawPathK.Stroke, drawPathD.Stroke, drawPathJ.Stroke, m_DMI.Value);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }
        
        public override void TC_ClearView()
        {
            base.TC_ClearView();

            // Dropping the segments leaves each figure empty until DrawData runs again.
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {            
            // With no bars the stored series are left as they were.
            if (TotalBarCount == 0)
            {
                return;
            }

            //-- 데이터 구할때만 동작 /////
            if (refreshData)
            {
                // The period text is refreshed here so the title follows a changed period.
                TC_Period = "(" + m_DMI.Value.ToString() + ")";
                infoItem1.text_title.Text = m_name1 + TC_Period;

                list_k.Clear();
                list_d.Clear();
                list_j.Clear();

                // Seeds for bar 0, which has no previous bar to compare with.
                double tmp_t1 = 0;
                double tmp_di1 = 0.5;
                double tmp_dm1 = 0.5;
                double tmp_adx1 = 0.5;

                //-- DM 구하기
                tmp_adx1 = (tmp_adx1 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_t1) / (int.Parse(m_DMI.Value.ToString()));

                list_k.Add(tmp_adx1 * 100);
                list_d.Add(50);
                list_j.Add(50);

                double tmp_atr1 = 0;
                double tmp_pos1 = 0;
                double tmp_neg1 = 0;
                double tmp_tr2 = 0;

                double tmp_pdi1 = 0;
                double tmp_ndi1 = 0;
                double tmp_adx2 = 0;

                // Running sums for bar 0 start at zero.
                list_pos.Add(tmp_pdi1);
                list_neg.Add(tmp_ndi1);
                list_tr.Add(tmp_adx2);

                for (int tmp_i = 1; tmp_i < TotalBarCount; tmp_i++)
                {
                    KData tmp_tt1 = GetBarData(tmp_i);
                    // True range is the largest of High-Low, |High-prevClose| and |Low-prevClose|;
                    // e.g. High 12, Low 10, previous Close 9 gives 2, 3 and 1, so 3.
                    tmp_atr1 = tmp_tt1.High - tmp_tt1.Low;

                    KData tmp_tt2 = GetBarData(tmp_i - 1);
                    // Up-move and down-move are clamped at zero, so each is never negative.
                    tmp_pos1 = tmp_tt1.High - tmp_tt2.High;
                    if (tmp_pos1 < 0) tmp_pos1 = 0;

                    tmp_neg1 = tmp_tt2.Low - tmp_tt1.Low;
                    if (tmp_neg1 < 0) tmp_neg1 = 0;

                    tmp_tr2 = tmp_tt1.High - tmp_tt2.Close;
                    if (tmp_tr2 > 0) { if (tmp_tr2 > tmp_atr1) tmp_atr1 = tmp_tr2; }
                    else { if (tmp_tr2 < 0) if (tmp_tr2 * -1 > tmp_atr1) tmp_atr1 = tmp_tr2 * -1; }


                    tmp_tr2 = tmp_tt1.Low - tmp_tt2.Close;
                    if (tmp_tr2 > 0) { if (tmp_tr2 > tmp_atr1) tmp_atr1 = tmp_tr2; }
                    else { if (tmp_tr2 < 0) if (tmp_tr2 * -1 > tmp_atr1) tmp_atr1 = tmp_tr2 * -1; }

                    //-- TR구하기
                    tmp_pdi1 = (tmp_pdi1 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_pos1) / int.Parse(m_DMI.Value.ToString());
                    tmp_ndi1 = (tmp_ndi1 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_neg1) / int.Parse(m_DMI.Value.ToString());
                    tmp_adx2 = (tmp_adx2 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_atr1) / int.Parse(m_DMI.Value.ToString());

                    // After smoothing up-move, down-move and true range with the period, dividing
                    // by smoothed true range gives D and J as fractions; zero range would divide
                    // by zero, so both fall back to 0.5.
                    if (tmp_adx2 > 0)
                    {
                        tmp_di1 = tmp_pdi1 / tmp_adx2;
                        tmp_dm1 = tmp_ndi1 / tmp_adx2;
                    }
                    else
                    {
                        tmp_di1 = 0.5;
                        tmp_dm1 = 0.5;
                    }

                    // Directional index is |D-J|/(D+J); e.g. D=0.3, J=0.1 gives 0.2/0.4 = 0.5, and
                    // a zero sum falls back to 0.5.
                    if ((tmp_di1 + tmp_dm1) == 0)
                    {
                        tmp_t1 = 0.5;
                    }
                    else
                    {
                        tmp_t1 = (tmp_di1 - tmp_dm1) / (tmp_di1 + tmp_dm1);
                        if (tmp_t1 < 0) tmp_t1 = tmp_t1 * -1;
                    }
                    // K is the same period smoothing applied to the directional index.
                    tmp_adx1 = (tmp_adx1 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_t1) / int.Parse(m_DMI.Value.ToString());

                    list_k.Add(tmp_adx1 * 100);
                    list_d.Add(tmp_di1 * 100);
                    list_j.Add(tmp_dm1 * 100);

                    list_pos.Add(tmp_pdi1);
                    list_neg.Add(tmp_ndi1);
                    list_tr.Add(tmp_adx2);

                }
            }

            // Runs on every call, including when refreshData is false and nothing was recomputed.
            setDataLimit(list_k, 2);
            setDataLimit(list_d, 2, true);
            setDataLimit(list_j, 2, true);
        }
                
        private void DrawData()
        {
            // Stored so TC_RedrawLastBar can place points with the same unit height as the full
            // draw.
            TC_DrawDataUnitH = UnitHeight;
            double drawUnitH = TC_DrawDataUnitH;

            if (drawUnitH <= 0) return;

            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();


            int barCount = ViewBarCount;

            if (barCount == 0) return;

            double halfBarWidth = BarWidth / 2;
            int startIdx = ViewBarIndex;
            double posX1 = -1;

            double posY1 = -1;
            double posY2 = -1;
            double posY3 = -1;
            // Walks the visible bars from ViewBarIndex, stopping early if the series is shorter
            // than the view.
            for (int i = startIdx, k = 0; k < barCount && i < list_k.Count; i++, k++)
            {
                if (i < 0) break;

                // X is the bar's centre: with BarWidth 6, the third visible bar (k=2) sits at
                // 2*6+3 = 15.
                posX1 = k * BarWidth + halfBarWidth;

                posY1 = GetTechLineY(list_k[i], drawUnitH);
                posY2 = GetTechLineY(list_d[i], drawUnitH);
                posY3 = GetTechLineY(list_j[i], drawUnitH);

                // The first visible point becomes the start of each figure and later points add
                // line segments, so n visible bars yield n-1 segments per line.
                if (k == 0)
                {
                    kPathFigure.StartPoint = new Point(posX1, posY1);
                    dPathFigure.StartPoint = new Point(posX1, posY2);
                    jPathFigure.StartPoint = new Point(posX1, posY3);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(posX1, posY1), true));
                    dPathFigure.Segments.Add(new LineSegment(new Point(posX1, posY2), true));
                    jPathFigure.Segments.Add(new LineSegment(new Point(posX1, posY3), true));
                }
            }
        }

        /// <summary>
        /// isAdd true appends values for a newly added bar; false overwrites the newest stored
        /// values for a bar that is still updating.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // The smoothing below reads the previous stored values, which a live tick before the
            // full calculation does not have yet.
            if (TotalBarCount < 2 || list_k.Count < (isAdd ? 1 : 2)) return;

            //-- DM 구하기

            double tmp_t1 = 0;
            double tmp_di1 = 0.5;
            double tmp_dm1 = 0.5;
            double tmp_adx1 = 0.5;
            double tmp_atr1 = 0;
            double tmp_pos1 = 0;
            double tmp_neg1 = 0;
            double tmp_tr2 = 0;

            double tmp_pdi1 = 0;
            double tmp_ndi1 = 0;
            double tmp_adx2 = 0;

            // Only the newest bar and the one before it are read; earlier history comes from the
            // stored running sums.
            int xi = TotalBarCount - 1;
            KData tmp_tt1 = GetBarData(xi);
            tmp_atr1 = tmp_tt1.High - tmp_tt1.Low;

            KData tmp_tt2 = GetBarData(xi - 1);
            tmp_pos1 = tmp_tt1.High - tmp_tt2.High;
            if (tmp_pos1 < 0) tmp_pos1 = 0;

            tmp_neg1 = tmp_tt2.Low - tmp_tt1.Low;
            if (tmp_neg1 < 0) tmp_neg1 = 0;

            tmp_tr2 = tmp_tt1.High - tmp_tt2.Close;
            if (tmp_tr2 > 0) { if (tmp_tr2 > tmp_atr1) tmp_atr1 = tmp_tr2; }
            else { if (tmp_tr2 < 0) if (tmp_tr2 * -1 > tmp_atr1) tmp_atr1 = tmp_tr2 * -1; }


            tmp_tr2 = tmp_tt1.Low - tmp_tt2.Close;
            if (tmp_tr2 > 0) { if (tmp_tr2 > tmp_atr1) tmp_atr1 = tmp_tr2; }
            else { if (tmp_tr2 < 0) if (tmp_tr2 * -1 > tmp_atr1) tmp_atr1 = tmp_tr2 * -1; }

            //-- TR구하기
            int prevOffset = isAdd ? 1 : 2;
            // With isAdd the new bar has no stored entry yet, so the previous bar is the last
            // entry; otherwise the last entry is the bar being updated and the previous one is
            // second to last (e.g. Count 100 reads index 99 or 98).
            tmp_pdi1 = (list_pos[list_pos.Count - prevOffset] * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_pos1) / int.Parse(m_DMI.Value.ToString());
            tmp_ndi1 = (list_neg[list_neg.Count - prevOffset] * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_neg1) / int.Parse(m_DMI.Value.ToString());
            tmp_adx2 = (list_tr[list_tr.Count - prevOffset] * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_atr1) / int.Parse(m_DMI.Value.ToString());

            if (tmp_adx2 > 0)
            {
                tmp_di1 = tmp_pdi1 / tmp_adx2;
                tmp_dm1 = tmp_ndi1 / tmp_adx2;
            }
            else
            {
                tmp_di1 = 0.5;
                tmp_dm1 = 0.5;
            }

            if ((tmp_di1 + tmp_dm1) == 0)
            {
                tmp_t1 = 0.5;
            }
            else
            {
                tmp_t1 = (tmp_di1 - tmp_dm1) / (tmp_di1 + tmp_dm1);
                if (tmp_t1 < 0) tmp_t1 = tmp_t1 * -1;
            }


            // list_k holds values times 100, so the previous K is divided by 100 before smoothing.
            tmp_adx1 = (list_k[list_k.Count - prevOffset] / 100 * (int.Parse(m_DMI.Value.ToString()) - 1) + tmp_t1) / int.Parse(m_DMI.Value.ToString());

            if (isAdd)
            {
                list_k.Add(tmp_adx1 * 100);
                list_d.Add(tmp_di1 * 100);
                list_j.Add(tmp_dm1 * 100);

                list_pos.Add(tmp_pdi1);
                list_neg.Add(tmp_ndi1);
                list_tr.Add(tmp_adx2);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = tmp_adx1 * 100;
                    list_d[list_d.Count - 1] = tmp_di1 * 100;
                    list_j[list_j.Count - 1] = tmp_dm1 * 100;

                    list_pos[list_pos.Count - 1] = tmp_pdi1;
                    list_neg[list_neg.Count - 1] = tmp_ndi1;
                    list_tr[list_tr.Count - 1] = tmp_adx2;
                }

            }



            // Widens the view range to include each new value; because of the else, a value is
            // checked against the minimum only when it does not exceed the maximum.
            if (TC_viewMax < list_k.Last()) TC_viewMax = list_k.Last();
            else if (TC_viewMin > list_k.Last()) TC_viewMin = list_k.Last();

            if (TC_viewMax < list_d.Last()) TC_viewMax = list_d.Last();
            else if (TC_viewMin > list_d.Last()) TC_viewMin = list_d.Last();

            if (TC_viewMax < list_j.Last()) TC_viewMax = list_j.Last();
            else if (TC_viewMin > list_j.Last()) TC_viewMin = list_j.Last();



        }
        
        public override void TC_RedrawLastBar()
        {
            double drawUnitH = TC_DrawDataUnitH;

            // A non-positive unit height means DrawData has not set up a usable scale.
            if (drawUnitH <= 0) return;

            double tmpScaleMax = TC_scaleMax;
            double tmpScaleMin = TC_scaleMin;

            if (tmpScaleMax < tmpScaleMin) return;

            // At least one segment must exist, which needs two visible points; a single visible
            // bar only has a StartPoint.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) return;

            double posY = GetTechLineY(list_k.Last(), drawUnitH);
            double posY2 = GetTechLineY(list_d.Last(), drawUnitH);
            double posY3 = GetTechLineY(list_j.Last(), drawUnitH);

            // The K figure's count indexes all three figures because DrawData adds segments to
            // them in step.
            int idx = kPathFigureCollection[0].Segments.Count - 1;
            // The last segment keeps its X, and only its Y is recomputed from the newest values.
            double posX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(posX, posY), true);
            dPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(posX, posY2), true);
            jPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(posX, posY3), true);
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> _list = new List<ParamControl>();
            // The period editor's lower bound of 1 keeps the divisor in the smoothing steps
            // non-zero.
            _list.Add(SettingBindingInteger(m_DMI, Func.GetResource("TechLine.DMI.k01", "Period").ToString(), 1, int.MaxValue));
            _list.Add(SettingBindingColor(drawPathK, Func.GetResource("TechLine.DMI.k04", "Color").ToString()));
            _list.Add(SettingBindingColor(drawPathD, Func.GetResource("TechLine.DMI.k05", "Color").ToString()));
            _list.Add(SettingBindingColor(drawPathJ, Func.GetResource("TechLine.DMI.k06", "Color").ToString()));
            return _list;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            List<InfoItem> _list = new List<InfoItem>();
            _list.Add(infoItem1);
            _list.Add(infoItem2);
            _list.Add(infoItem3);
            return _list;
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // Indexes outside the bar range clear the shown values instead of reading the lists.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if(idx < list_k.Count) infoItem1.C0 = TransValueFormat(list_k[idx]);
                if (idx < list_d.Count) infoItem2.C0 = TransValueFormat(list_d[idx]);
                if (idx < list_k.Count) infoItem3.C0 = TransValueFormat(list_j[idx]);
            }
            else
            {
                clearInfo();
            }
        }
        
        void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem1.C0 = "";
            // Date info is cleared only while the control takes hit tests.
            if (this.IsHitTestVisible) setDateInfo("", "");
        }

    }
}
