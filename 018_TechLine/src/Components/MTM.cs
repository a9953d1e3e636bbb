/*
 * Draws a momentum line: each bar's close minus the close a set number of bars earlier, divided by
 * Math.Pow(10, 10). TC_SetComponent reads the period, colour and price-tag flag, and
 * TC_SetTechData fills list_k for every bar. DrawData plots the visible slice, while
 * TC_SetRealTimeData and TC_RedrawLastBar refresh only the newest bar. list_k lines up with bar
 * indices, so the real-time path relies on a full calculation having filled the earlier entries.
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
    public class MTM : BaseControl
    {
        /// <summary>
        /// Default for the shared price-tag setting; it is set when the third parameter is "1".
        /// </summary>
        private bool isLastPrice;
        /// <summary>
        /// Momentum value per bar, aligned with bar indices.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// Look-back period in bars; while it is 0, each bar is compared with itself and every
        /// value is 0.
        /// </summary>
        public BaseProperty<int> m_MTM = new BaseProperty<int>(0);
        private SolidColorBrush line_color = Brushes.Red;
        private Path drawPath = new Path();
        private PathFigure myPathFigure = new PathFigure();
        private PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        private PathGeometry myPathGeometry = new PathGeometry();
        private InfoItem infoItem1 = new InfoItem();

        public MTM() : base()
        {
            // Chains one PathFigure into the path's geometry, so drawing only edits myPathFigure,
            // which the redraw code reaches as collection entry 0.
            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;
            drawPath.Data = myPathGeometry;
            Tech_Canvas.Children.Add(drawPath);
        }

        public override void TC_SetComponent(string param)
        {
            // Any failure, such as a missing second field or a bad colour, is logged and skips the
            // rest of the parsing; the code after the try still runs.
            try
            {
                if (param != "")
                {
                    var parameters = param.Split(',');
                    int e = 0;
                    // A non-numeric period keeps the previous value without raising an error.
                    if (int.TryParse(parameters[0], out e))
                    {
                        m_MTM.Value = e;
                    }

                    // Here the colour is the second field, matching the order TC_GetParameter
                    // writes.
                    line_color = (SolidColorBrush)(new BrushConverter()).ConvertFrom(parameters[1]);
                    line_color.Freeze();
                    if (parameters.Length >= 3 && parameters[2] == "1")
                    {
                        isLastPrice = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
            // Fetched only on the first call, passing isLastPrice; later calls keep the existing
            // flag.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "MTM", isLastPrice) as BaseProperty<bool>;
            }
            drawPath.Stroke = line_color;

            infoItem1.SetPathColorBinding(drawPath);

            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPath);
        }

        public override string TC_GetParameter()
        {
            // The period comes first, then colour and flag, which is the order TC_SetComponent
            // parses.
            return string.Format("{0},{1},{2}", m_MTM.Value, drawPath.Stroke, isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // Without refreshData, only the limits are recomputed from the existing list.
            if (refreshData)
            {
                //设置图例名称
                TC_Period = string.Format("({0})", m_MTM.Value);
                infoItem1.text_title.Text = "MTM" + TC_Period;

                list_k.Clear();

                for (int i = 0; i < TotalBarCount; i++)
                {
                    // Bars before the period have no bar that far back, so they are measured from
                    // bar 0. With period 3, bars 0 to 2 use bar 0, and bar 5 uses bar 2.
                    if (i < m_MTM.Value)
                    {
                        var todayData = GetBarData(i);
                        var firstData = GetBarData(0);
                        list_k.Add((todayData.Close - firstData.Close) / Math.Pow(10, 10));
                        continue;
                    }
                    var data = GetBarData(i);
                    var lastdurData = GetBarData(i - m_MTM.Value);
                    list_k.Add((data.Close - lastdurData.Close) / Math.Pow(10, 10));
                }
            }

            // The limits always come from the whole list, so they also cover values from earlier
            // real-time updates.
            setDataLimit(list_k, ChartType);
        }

        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // This is the last visible bar; if it is past the data, nothing is added and
                    // an empty dictionary is passed on.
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
            // Recomputes only the newest bar, using the same rule as the full calculation.
            int index = TotalBarCount - 1;

            var barData = GetBarData(index);
            var firstData = GetBarData(0);
            // This bar exists, and is used, only once index reaches the period.
            var lastdurData = index >= m_MTM.Value ? GetBarData(index - m_MTM.Value) : firstData;

            double value = 0.00;

            if (index < m_MTM.Value)
            {
                value = (barData.Close - firstData.Close) / Math.Pow(10, 10);
            }
            else
            {
                value = (barData.Close - lastdurData.Close) / Math.Pow(10, 10);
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

            myPathFigure.Segments.Clear();

            int count = ViewBarCount;
            if (count == 0)
            {
                return;
            }

            double halfBarWidth = BarWidth / 2.0f;
            int iStart = ViewBarIndex;

            double x = -1, y = -1;

            // Plots the visible bars from ViewBarIndex until the view width or the end of the list
            // is reached; each x is the centre of its bar.
            for (int i = iStart, j = 0; j < count && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                {
                    break;
                }

                x = j * BarWidth + halfBarWidth;
                y = GetTechLineY(list_k[i], scale_unit);

                // The first point starts the figure, and later points add line segments.
                if (j == 0)
                {
                    myPathFigure.StartPoint = new Point(x, y);
                }
                else
                {
                    myPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                }
            }

            // Puts the last visible bar's value on the scale.
            showScaleItem(count);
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
            // Skips when the canvas has no children, there are no bars, or the scale range is
            // inverted.
            if (Tech_Canvas.Children.Count < 1 || TotalBarCount < 1 || max < min)
            {
                return;
            }

            // At least one segment must exist, since the last one is replaced rather than added.
            if (myPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }
            if (drawPath.Data != null)
            {
                // Keeps the segment's x and moves only its y to the newest value.
                double y = GetTechLineY(list_k.Last(), scale_unit);

                int index1 = myPathFigureCollection[0].Segments.Count - 1;
                double x = (myPathFigureCollection[0].Segments.Last() as LineSegment).Point.X;
                myPathFigureCollection[0].Segments[index1] = new LineSegment(new Point(x, y), true);
            }

            showScaleItem();
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1 };
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The period is limited to 1 through int.MaxValue.
            return new List<ParamControl>() { 
                SettingBindingInteger(m_MTM, Func.GetResource("TechLine.Avg.k01","Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0) ,
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06","ShowItem").ToString())
            };
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // An index that has a bar but no value keeps the old text.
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

        private void clearInfo()
        {
            infoItem1.C0 = "";
            // Date info is cleared only while hit testing is enabled.
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
