/*
 * Computes and draws a BR line. For each bar it keeps two running sums over the last m_BR bars:
 * high minus previous close, and previous close minus low. It plots their ratio. TC_SetComponent
 * reads the colour, period and price-tag flag. TC_SetTechData rebuilds the ratios into list_k and
 * the two sums into list_sm, and DrawData turns the visible slice of list_k into a single WPF
 * path. Live ticks go through TC_SetRealTimeData, which extends or rewrites only the last entry
 * from the stored sums, then through TC_RedrawLastBar, which moves only the final path segment
 * using the unit height saved by the last full draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;
using DATA = I4Framework;

namespace TechLine.Components
{
    public class BR : BaseControl
    {
        /// <summary>
        /// Only ever switched on, by a third parameter field of "1". It is the default handed to
        /// the global price-tag setting.
        /// </summary>
        bool isLastPrice = false;

        InfoItem infoItem1 = new InfoItem();

        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// drawPathK renders kPathGeometry, whose single figure kPathFigure gets one point per
        /// visible bar. TC_RedrawLastBar reaches that figure as kPathFigureCollection[0].
        /// </summary>
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        public BaseProperty<int> m_BR = new BaseProperty<int>(0);
        /// <summary>
        /// One ratio per bar. After a rebuild index 0 is always 0, because bar 0 has no previous
        /// close.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// Running high and low sums for bar 1 onward, so list_sm holds one entry fewer than list_k
        /// and list_sm[i - 1] belongs to bar i; real-time appends keep that offset.
        /// </summary>
        private List<DataPoint> list_sm = new List<DataPoint>();

        public BR()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK); 
        }


        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                // Expected form is colour,period with an optional third field. Fewer than two
                // fields leaves colour and period as they were.
                string[] paramItem = param.Split(new char[] { ',' });
                if (paramItem.Count() >= 2)
                {
                    // The colour is assigned before the period is parsed, so a bad period still
                    // keeps the new colour. Any failure is only logged.
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(paramItem[0]));
                        m_BR.Value = int.Parse(paramItem[1]);

                        if(paramItem.Length >= 3 && paramItem[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception er)
                    {
                        DATA.Func.SystemLogger(DATA.Define.LogStatus.debug, this, er.StackTrace);
                    }

                    colorK.Freeze();
                }
            }

            // Fetched once per instance. Later calls keep the existing setting object even if the
            // third field changes.
            if(isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "BR", isLastPrice) as BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // Writes the same colour,period,flag layout that TC_SetComponent parses, with the
            // SolidColorBrush written as its hex colour string.
            return $"{drawPathK.Stroke},{m_BR.Value},{isShowPriceTag.Number}";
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
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) return;
            // With refreshData false the series is kept and only setDataLimit runs again.
            if (refreshData)
            {
                TC_Period = "(" + m_BR.Value.ToString() + ")";
                infoItem1.text_title.Text = "BR" + TC_Period;
                list_k.Clear();
                list_sm.Clear();
                double totalH = 0;
                double totalL = 0;
                DataPoint H_L = new DataPoint();
                H_L.high = totalH;
                H_L.low = totalL;
                // Bar 0 has no previous close, so its ratio is fixed at 0 and the loop starts at
                // bar 1.
                list_k.Add(0);
                for (int i = 1; i < TotalBarCount; i++)
                {
                    KData now = GetBarData(i);
                    KData pas = GetBarData(i - 1);
                    // While the window is still filling, each bar's terms are only added. Example
                    // with m_BR 2: close0 10 and bar 1 high 12, low 9 give sums 2 and 1, so the
                    // ratio is 2.
                    if (i <= m_BR.Value)
                    {
                        totalH = totalH + now.High - pas.Close;
                        totalL = totalL + pas.Close - now.Low;
                    }
                    else
                    {
                        // Past the window, the terms of bar i - m_BR (measured against its own
                        // previous close) leave as bar i's terms enter. With m_BR 2 at i 3 the bar
                        // 1 terms drop out, so the sums cover bars 2 and 3. With period 0 every
                        // term cancels itself and all ratios stay 0.
                        KData del = GetBarData(i - m_BR.Value);
                        KData del_P = GetBarData(i - 1 - m_BR.Value);
                        totalH = totalH + now.High - pas.Close - (del.High - del_P.Close);
                        totalL = totalL + pas.Close - now.Low - (del_P.Close - del.Low);
                    }
                    H_L = new DataPoint();
                    H_L.high = totalH;
                    H_L.low = totalL;
                    // A zero low sum yields 0 instead of a division.
                    if (totalL == 0) list_k.Add(0);
                    else list_k.Add(totalH / totalL);
                    list_sm.Add(H_L);
                }
            }

            setDataLimit(list_k, 2);
        }

        private void DrawData()
        {
            // Saved so that TC_RedrawLastBar can place the last point without a full draw.
            TC_DrawDataUnitH = UnitHeight;
            double unitH = TC_DrawDataUnitH;

            if (unitH <= 0) return;
            kPathFigure.Segments.Clear();
            int viewCount = ViewBarCount;
            if (viewCount == 0) return;

            if (list_k.Count > 0)
            {
                double halfX = BarWidth / 2;
                int firstBarIdx = ViewBarIndex;
                double tempX = -1;
                double tempY = -1;
                // j counts screen slots and i counts bar indexes. Drawing stops at the end of the
                // view or of list_k, whichever comes first.
                for (int i = firstBarIdx, j = 0; j < viewCount && i < list_k.Count; i++, j++)
                {
                    // A negative ViewBarIndex stops the loop at once, so nothing is drawn.
                    if (i < 0)
                        break;
                    // Each point sits at the centre of its bar slot. With BarWidth 8, slot 3 gives
                    // x = 24 + 4 = 28.
                    tempX = j * BarWidth + halfX;
                    tempY = GetTechLineY(list_k[i], unitH);
                    if (j == 0)
                        kPathFigure.StartPoint = new Point(tempX, tempY);
                    else
                        kPathFigure.Segments.Add(new LineSegment(new Point(tempX, tempY), true));
                }
                // Passing the visible count makes the tag show the value of the last visible bar
                // rather than the newest one.
                showScaleItem(viewCount);
            }


        }

        /// <summary>
        /// With idx above 0 the tag shows bar ViewBarIndex + idx - 1, for example 100 + 50 - 1 =
        /// 149. With the default -1 it shows the newest value. An empty dictionary is passed on
        /// when the tag is off or the index is past the data.
        /// </summary>
        void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> showitem = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if(idx > 0)
                {
                    int cidx = ViewBarIndex + idx - 1;
                    if(cidx < list_k.Count)
                    {
                        showitem.Add("value", TransValueFormat(list_k[cidx]));
                    }
                }
                else
                {
                    showitem.Add("value", TransValueFormat(list_k.Last()));
                }
            }

            TC_ScaleInterface.TC_DrawItem(showitem);
        }


        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) return;
            // The newest bar is recomputed from the sums of the bar before it, the same rolling
            // step TC_SetTechData uses.
            int idxTotal = TotalBarCount - 1;
            double high = 0;
            double low = 0;
            KData curBar = GetBarData(idxTotal);
            // With a single bar there is no previous bar and prevBar is a default KData.
            KData prevBar = idxTotal > 0 ? GetBarData(idxTotal - 1) : default(KData);
            // These bars exist only once idxTotal is greater than m_BR, the only branch that uses
            // them.
            KData delBar = idxTotal > m_BR.Value ? GetBarData(idxTotal - m_BR.Value) : default(KData);
            KData delBarPrev = idxTotal > m_BR.Value ? GetBarData(idxTotal - m_BR.Value - 1) : default(KData);
            if (isAdd)
            {
                // A new bar extends the last stored sums and appends one entry to each list.
                if (list_sm.Count > 0)
                {
                    high = list_sm.Last().high;
                    low = list_sm.Last().low;
                }
                if (idxTotal <= m_BR.Value)
                {
                    high = high + curBar.High - prevBar.Close;
                    low = low + prevBar.Close - curBar.Low;
                }
                else
                {
                    high = high + curBar.High - prevBar.Close - (delBar.High - delBarPrev.Close);
                    low = low + prevBar.Close - curBar.Low - (delBarPrev.Close - delBar.Low);
                }
                DataPoint st = new DataPoint();
                st.high = high;
                st.low = low;
                if (low == 0) list_k.Add(0);
                else list_k.Add(high / low);
                list_sm.Add(st);
            }
            else
            {
                // An update to the current bar redoes its step from the sums of the bar before it,
                // list_sm[Count - 2]. With only one entry it starts from 0, as bar 1 does in the
                // rebuild.
                if (list_sm.Count > 0)
                {
                    if (list_sm.Count > 1)
                    {
                        high = list_sm[list_sm.Count - 2].high;
                        low = list_sm[list_sm.Count - 2].low;
                    }

                    if (idxTotal <= m_BR.Value)
                    {
                        high = high + curBar.High - prevBar.Close;
                        low = low + prevBar.Close - curBar.Low;
                    }
                    else
                    {
                        high = high + curBar.High - prevBar.Close - (delBar.High - delBarPrev.Close);
                        low = low + prevBar.Close - curBar.Low - (delBarPrev.Close - delBar.Low);
                    }

                    // Both lists are overwritten in place, so their lengths do not change on
                    // updates.
                    if (low == 0) list_k[list_k.Count - 1] = 0;
                    else list_k[list_k.Count - 1] = high / low;

                    DataPoint st = new DataPoint();
                    st.high = high;
                    st.low = low;
                    list_sm[list_sm.Count - 1] = st;
                }
            }
            
            // Widens the displayed range only when the newest value falls outside it, and only on
            // one side per call.
            if (list_k.Count > 0)
            {
                if (TC_viewMax < list_k.Last())
                {
                    TC_viewMax = list_k.Last();
                    return;
                }
                else if (TC_viewMin > list_k.Last())
                {
                    TC_viewMin = list_k.Last();
                    return;
                }
            }
        }

        public override void TC_RedrawLastBar()
        {
            // Relies on the unit height and path built by the last DrawData.
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) return;
            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min) return;

            // Without at least one line segment, meaning two drawn points, nothing is moved.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) return;
            double tempY = GetTechLineY(list_k.Last(), unitH);
            int idx = kPathFigureCollection[0].Segments.Count - 1;
            // The segment keeps its x, and only its y follows the newest value.
            double tempX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(tempX, tempY), true);

            // No argument, so the tag shows the newest value.
            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Exposes period, line colour and the price-tag flag for editing; the colour setting
            // is bound to the path itself.
            return new List<ParamControl>{
                SettingBindingInteger(m_BR, DATA.Func.GetResource("TechLine.Avg.k01","Period").ToString()),
                SettingBindingColor(drawPathK, DATA.Func.GetResource("TechLine.Avg.k02","Color").ToString()),
                SettingBindingBoolean(isShowPriceTag, DATA.Func.GetResource("TechLine.Avg.k06","ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // An index inside the bar range but beyond list_k leaves the previous text in place.
            // An index outside the range clears it.
            if(idx >= 0 && idx < TotalBarCount)
            {
                if(idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        void clearInfo()
        {
            infoItem1.C0 = "";
            // The date text is cleared only while the control accepts hit testing.
            if(IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
