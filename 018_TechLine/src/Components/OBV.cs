/*
 * Draws a volume line: each entry sums signed volume over a rolling window of up to the set
 * period. A bar's volume is added when its close rose and subtracted when it fell. TC_SetComponent
 * reads the colour, period and price-tag flag, and TC_SetTechData builds list_k from each previous
 * entry. DrawData plots the visible slice, while TC_SetRealTimeData and TC_RedrawLastBar refresh
 * only the newest bar. Each entry builds on the one before it, so a real-time update reads list_k
 * at the prior bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using TechLine.Controller;
using TechLine.Components.Base;
using I4Framework;
using System.Linq;

namespace TechLine.Components
{
    public class OBV : BaseControl
    {
        /// <summary>
        /// Default for the shared price-tag setting; it is set when the third parameter is "1".
        /// </summary>
        private bool isLastPrice;
        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// Running signed-volume value per bar, aligned with bar indices; after a full calculation,
        /// entry 0 is 0.
        /// </summary>
        private List<double> list_k = new List<double>();
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// Window length in bars; it stays 0 until set.
        /// </summary>
        public BaseProperty<int> m_OBV = new BaseProperty<int>(0);

        public OBV()
            : base()
        {
            // Chains one PathFigure into the path's geometry, so drawing only edits kPathFigure,
            // which the redraw code reaches as collection entry 0.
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
                var parameters = param.Split(',');

                // With fewer than two fields, colour and period keep their values.
                if (parameters.Count() >= 2)
                {
                    try
                    {
                        // The colour is set before the period is parsed, so a bad period still
                        // applies a new colour; the error is logged.
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(parameters[0]));
                        m_OBV.Value = int.Parse(parameters[1]);
                        if (parameters.Length >= 3 && parameters[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
                    }
                    // The brush is frozen whether parsing succeeded or not.
                    colorK.Freeze();
                }
            }
            // Fetched only on the first call, passing isLastPrice; later calls keep the existing
            // flag.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "OBV", isLastPrice) as BaseProperty<bool>;
            }
            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // The fields follow the order TC_SetComponent reads them: colour, period, then flag.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_OBV.Value, isShowPriceTag.Number);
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
            // With no bars, the list and limits are left as they are.
            if (TotalBarCount == 0)
            {
                return;
            }

            if (refreshData)
            {
                //设置图例名称
                TC_Period = "(" + m_OBV.Value + ")";
                infoItem1.text_title.Text = "OBV" + TC_Period;

                list_k.Clear();

                // Bar 0 has no earlier close, so the running value starts at 0.
                list_k.Add(0);
                // The first bars add their own signed volume to the previous entry. A rise adds
                // volume and a fall subtracts it. With fewer bars than the period, the loop stops
                // at the last bar.
                for (int i = 1; i <= m_OBV.Value; i++)
                {
                    if (i < TotalBarCount)
                    {
                        var tbarData = GetBarData(i);
                        var yesterday = GetBarData(i - 1);

                        double value = list_k[i - 1];
                        if (tbarData.Close > yesterday.Close)
                        {
                            value = value + tbarData.Volume;
                        }
                        else if (tbarData.Close < yesterday.Close)
                        {
                            value = value - tbarData.Volume;
                        }

                        list_k.Add(value);
                    }
                }

                // Past the first period, the window slides: the signed volume of the bar leaving
                // it (bar i - period) is undone, and the new bar's volume is added. With period 3,
                // entry 4 is entry 3 minus bar 1's signed volume plus bar 4's, which leaves bars 2
                // to 4.
                for (int i = m_OBV.Value + 1; i < TotalBarCount; i++)
                {
                    double value = list_k[i - 1];

                    var todayData = GetBarData(i);
                    var yesterday = GetBarData(i - 1);

                    var previousData = GetBarData(i - m_OBV.Value);
                    var lastYesData = GetBarData(i - m_OBV.Value - 1);

                    // The undo mirrors the adding rule: a bar that rose is subtracted back out,
                    // and a bar that fell is added back.
                    if (previousData.Close > lastYesData.Close)
                    {
                        value = value - previousData.Volume;
                    }
                    else if (previousData.Close < lastYesData.Close)
                    {
                        value = value + previousData.Volume;
                    }

                    if (todayData.Close > yesterday.Close)
                    {
                        value = value + todayData.Volume;
                    }
                    else if (todayData.Close < yesterday.Close)
                    {
                        value = value - todayData.Volume;
                    }

                    // The two edge bars are combined with the previous entry.
                    list_k.Add(value);
                }
            }

            // The limits come from the whole list, including when refreshData is false.
            setDataLimit(list_k, 2);
        }

        private void DrawData()
        {
            // Saves the unit height for TC_RedrawLastBar and skips drawing when it is not
            // positive.
            TC_DrawDataUnitH = UnitHeight;
            double scale_unit = TC_DrawDataUnitH;
            if (scale_unit <= 0)
            {
                return;
            }

            kPathFigure.Segments.Clear();

            int count = ViewBarCount;
            if (count == 0)
            {
                return;
            }

            double halfBarWidth = BarWidth / 2.0f;
            int iStart = ViewBarIndex;

            double x = -1, y = -1;

            // Plots the visible bars from ViewBarIndex until the view width or the end of the list
            // is reached; each x is the centre of its bar, and the first point starts the figure.
            for (int i = iStart, j = 0; j < count && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                {
                    break;
                }

                x = j * BarWidth + halfBarWidth;
                y = GetTechLineY(list_k[i], scale_unit);

                if (j == 0)
                {
                    kPathFigure.StartPoint = new Point(x, y);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                }
            }

            // Puts the last visible bar's value on the scale.
            showScaleItem(count);
        }

        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // This is the last visible bar; if it is past the data, an empty dictionary is
                    // passed on.
                    int index = ViewBarIndex + idx - 1;
                    if (index < list_k.Count)
                    {
                        dict.Add("value", TransValueFormat(list_k[index]));
                    }
                }
                else
                {
                    // When called without a count, as from TC_RedrawLastBar, the newest value is
                    // used.
                    dict.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(dict);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }

            // Recomputes only the newest bar, using the same rules as the full calculation.
            int index = TotalBarCount - 1;

            // Continues from the previous bar's entry, as the full calculation does.
            double value = index > 0 && index <= list_k.Count ? list_k[index - 1] : 0;

            var tbarData = GetBarData(index);
            // Bars inside the first period add only their own signed volume, as in the full
            // calculation. Bar 0 has no bar before it and adds nothing.
            if (index <= m_OBV.Value)
            {
                var yesterday = GetBarData(index > 0 ? index - 1 : index);

                if (tbarData.Close > yesterday.Close)
                {
                    value = value + tbarData.Volume;
                }
                else if (tbarData.Close < yesterday.Close)
                {
                    value = value - tbarData.Volume;
                }
            }
            else
            {
                // The same window slide as the full calculation: undo bar index - period, then add
                // the newest bar's signed volume.
                var yesterday = GetBarData(index - 1);
                var previousData = GetBarData(index - m_OBV.Value);
                var lastYesData = GetBarData(index - m_OBV.Value - 1);
                if (previousData.Close > lastYesData.Close)
                {
                    value = value - previousData.Volume;
                }
                else if (previousData.Close < lastYesData.Close)
                {
                    value = value + previousData.Volume;
                }

                if (tbarData.Close > yesterday.Close)
                {
                    value = value + tbarData.Volume;
                }
                else if (tbarData.Close < yesterday.Close)
                {
                    value = value - tbarData.Volume;
                }
            }

            // A new bar is appended; otherwise the last entry is overwritten, and with an empty
            // list nothing is stored.
            if (isAdd)
            {
                list_k.Add(value);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = value;
                }
            }

            //设置上下限值
            if (TC_viewMax < value)
            {
                // The view range only widens; raising the maximum returns before the minimum is
                // checked.
                TC_viewMax = value;
                return;
            }
            else if (TC_viewMin > value)
            {
                TC_viewMin = value;
            }
        }

        public override void TC_RedrawLastBar()
        {
            double scale_unit = TC_DrawDataUnitH;
            if (scale_unit <= 0)
            {
                return;
            }

            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min)
            {
                return;
            }

            // At least one segment must exist, since the last one is replaced rather than added.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            // Keeps the last segment's x and moves only its y to the newest value.
            double y = GetTechLineY(list_k.Last(), scale_unit);
            int index1 = kPathFigureCollection[0].Segments.Count - 1;
            double x = (kPathFigureCollection[0].Segments.Last() as LineSegment).Point.X;
            kPathFigureCollection[0].Segments[index1] = new LineSegment(new Point(x, y), true);

            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The period is limited to 1 through int.MaxValue.
            return new List<ParamControl>() { 
                SettingBindingInteger(m_OBV, Func.GetResource("TechLine.Avg.k01","Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0) ,
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06","ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1 };
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                // An index that has a bar but no value keeps the old text.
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

        private void clearInfo()
        {
            // Date info is cleared only while hit testing is enabled.
            infoItem1.C0 = "";
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
