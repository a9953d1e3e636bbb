/*
 * Computes and draws a CCI line from per-bar typical prices. Each value is the distance of a bar's
 * typical price from its m_CCI-bar mean, divided by 0.015 times the mean absolute deviation over
 * that window. TC_SetTechData rebuilds list_tp and list_k together, and DrawData plots the visible
 * slice of list_k as one WPF path. TC_SetRealTimeData recomputes only the newest value from the
 * stored typical prices, and TC_RedrawLastBar then moves the final path segment. Settings arrive
 * as colour,period,flag through TC_SetComponent and go back out in the same layout from
 * TC_GetParameter.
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
    public class CCI : BaseControl
    {
        bool isLastPrice = false;
        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.Yellow;
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        public BaseProperty<int> m_CCI = new BaseProperty<int>(0);
        List<double> list_k = new List<double>();
        /// <summary>
        /// Typical price per bar, with indexes matching list_k. Real-time updates read the earlier
        /// entries from it.
        /// </summary>
        List<double> list_tp = new List<double>();
        /// <summary>
        /// Localized title prefix, looked up once in the constructor and reused on every rebuild.
        /// </summary>
        string m_name = "";

        public CCI()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);

            m_name = DATA.Func.GetResource("TechLine.CCI.k01","CCI").ToString();
        }
        

        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] paramItem = param.Split(new char[] { ',' });
                // Fewer than two comma fields leaves colour and period unchanged. A parse failure
                // is only logged, and a colour parsed before it is kept.
                if (paramItem.Count() >= 2)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(paramItem[0]));
                        m_CCI.Value = int.Parse(paramItem[1]);

                        if (paramItem.Length >= 3 && paramItem[2] == "1")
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

            // Fetched once per instance, defaulting to whether the third field was "1".
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "CCI", isLastPrice) as BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // Same colour,period,flag layout that TC_SetComponent reads back.
            return $"{drawPathK.Stroke},{m_CCI.Value},{isShowPriceTag.Number}";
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
                TC_Period = "(" + m_CCI.Value.ToString() + ")";
                infoItem1.text_title.Text = m_name + TC_Period;
                list_k.Clear();
                double totalP = 0;
                int index = 0;
                // list_tp is replaced on each rebuild. Both loops below read it by bar index.
                list_tp = TechFunc.TypicalPrice(this);
                // The first m_CCI bars only fill the sum and get 0. This also holds when there are
                // fewer bars than the period.
                while (index < m_CCI.Value&&index<TotalBarCount)
                {
                    list_k.Add(0);
                    totalP = totalP + list_tp[index];
                    index++;
                }

                // From here the sum holds the m_CCI typical prices ending at index. Example with
                // m_CCI 3 and prices 10, 11, 12, 13: at index 3 the sum is 36 and the mean is 12.
                // The mean deviation is (1 + 0 + 1) / 3, about 0.667, so the value is 1 / 0.01 =
                // 100.
                while (index < TotalBarCount)
                {
                    totalP = totalP + list_tp[index] - list_tp[index - m_CCI.Value];
                    double ma = 0;
                    double devsq = 0;
                    ma = totalP / m_CCI.Value;
                    // The deviation is recomputed over the whole window for every bar, costing
                    // m_CCI steps per bar.
                    for (int i = 0; i < m_CCI.Value; i++)
                    {
                        devsq = devsq + Math.Abs(list_tp[index - i] - ma);
                    }
                    devsq /= m_CCI.Value;
                    // A flat window gives 0 instead of a division by zero.
                    if (devsq == 0) list_k.Add(0);
                    else list_k.Add((list_tp[index] - ma) / (0.015 * devsq));
                    index++;
                }
            }

            setDataLimit(list_k, 2);
        }

        private void DrawData()
        {
            TC_DrawDataUnitH = UnitHeight;
            double unitH = TC_DrawDataUnitH;

            if (unitH <= 0) return;
            // Segments are cleared before drawing, so the path always shows only the current view.
            kPathFigure.Segments.Clear();
            int viewCount = ViewBarCount;
            if (viewCount == 0) return;
            if (list_k.Count > 0)
            {
                double halfX = BarWidth / 2;
                int firstBarIdx = ViewBarIndex;
                double tempX = -1;
                double tempY = -1;
                for (int i = firstBarIdx, j = 0; j < viewCount && i < list_k.Count; i++, j++)
                {
                    if (i < 0)
                        break;
                    // Each point sits at the centre of its bar slot, and the first visible bar
                    // becomes the figure's start point.
                    tempX = j * BarWidth + halfX;
                    tempY = GetTechLineY(list_k[i], unitH);
                    if (j == 0)
                        kPathFigure.StartPoint = new Point(tempX, tempY);
                    else
                        kPathFigure.Segments.Add(new LineSegment(new Point(tempX, tempY), true));
                }
                showScaleItem(viewCount);
            }


        }

        /// <summary>
        /// With idx above 0 the tag shows bar ViewBarIndex + idx - 1; with the default -1 it shows
        /// the newest value.
        /// </summary>
        void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> showitem = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int cidx = ViewBarIndex + idx - 1;
                    if (cidx < list_k.Count)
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
            double tp = 0;
            double devsq = 0;
            // The newest typical price is computed here rather than read from list_tp. On a new
            // bar list_tp does not hold it yet, and on an update it still holds the previous
            // value.
            KData curBar = GetLastBarData();
            double curBar_TP = (curBar.High + curBar.Low + curBar.Close) / 3;
            int idxTotal = TotalBarCount - 1;
            tp = curBar_TP;
            // Adds the m_CCI - 1 earlier typical prices. The count check passes both when list_tp
            // lacks the newest bar and when it has it. Entries before bar 0 are skipped, but the
            // sum is still divided by m_CCI.
            for (int i = 1; i < m_CCI.Value; i++)
            {
                if (idxTotal <= list_tp.Count && (idxTotal - i) > -1)
                    tp = tp + list_tp[idxTotal - i];
            }
            tp /= m_CCI.Value;
            devsq = Math.Abs(curBar_TP - tp);
            // Mean absolute deviation over the same window, measured from the mean just computed.
            for (int i = 1; i < m_CCI.Value; i++)
            {
                if (idxTotal <= list_tp.Count && (idxTotal - i) > -1)
                    devsq = devsq + Math.Abs(list_tp[idxTotal - i] - tp);
            }
            devsq /= m_CCI.Value;
            // A new bar appends to both lists. Otherwise the last entries are overwritten, each
            // only when its list is not empty.
            if (isAdd)
            {
                if (devsq == 0) list_k.Add(0);
                else list_k.Add((curBar_TP - tp) / (0.015 * devsq));
                list_tp.Add(curBar_TP);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    if (devsq == 0) list_k[list_k.Count - 1] = 0;
                    else list_k[list_k.Count - 1] = (curBar_TP - tp) / (0.015 * devsq);
                }
                if(list_tp.Count>0)
                list_tp[list_tp.Count - 1] = curBar_TP;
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
            // Uses the unit height and path from the last DrawData.
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) return;
            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min) return;

            // Needs at least one line segment, meaning two drawn points.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) return;
            double tempY = GetTechLineY(list_k.Last(), unitH);
            int idx = kPathFigureCollection[0].Segments.Count - 1;
            double tempX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            // Keeps the segment's x and moves only its y to the newest value.
            kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(tempX, tempY), true);
            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Exposes period, line colour and the price-tag flag, with the colour bound to the
            // path.
            return new List<ParamControl>{                
                SettingBindingInteger(m_CCI, DATA.Func.GetResource("TechLine.CCI.k03","Period").ToString()),
                SettingBindingColor(drawPathK, DATA.Func.GetResource("TechLine.CCI.k02","Color").ToString()),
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

            // An index in range but beyond list_k leaves the old text. An index out of range
            // clears it.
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

        void clearInfo()
        {
            infoItem1.C0 = "";
            // The date text is cleared only while the control accepts hit testing.
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
