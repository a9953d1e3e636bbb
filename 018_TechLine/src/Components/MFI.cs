/*
 * Computes a Money Flow Index line from each bar's high, low, close and volume, and draws it as
 * one polyline on the component canvas. TC_SetComponent reads the colour, period and price-tag
 * flag. TC_SetTechData rebuilds the typical price, the positive and negative flow and the index
 * for every bar, and DrawData turns the visible slice into path points. TC_SetRealTimeData updates
 * only the newest bar in the same lists, and TC_RedrawLastBar then moves the last path point to
 * the new value. The four lists line up with bar indices, so the real-time path relies on them
 * already holding every earlier bar.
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
    public class MFI : BaseControl
    {
        /// <summary>
        /// Default for the shared price-tag setting; it is set when the third parameter is "1" and
        /// is read only when isShowPriceTag is first fetched.
        /// </summary>
        private bool isLastPrice;
        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// Index value per bar, aligned with bar indices; bars before the period hold 100.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// Typical price per bar, (high + low + close) / 3, kept so that each new bar can be
        /// compared with the one before it.
        /// </summary>
        private List<double> list_tp = new List<double>();
        /// <summary>
        /// Positive flow per bar: typical price times volume when the typical price rose, otherwise
        /// 0.
        /// </summary>
        private List<double> list_pmf = new List<double>();
        /// <summary>
        /// Negative flow per bar: typical price times volume when the typical price fell, otherwise
        /// 0.
        /// </summary>
        private List<double> list_nmf = new List<double>();
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        private string m_name = "";
        /// <summary>
        /// Look-back period in bars; it stays 0 until TC_SetComponent or the settings panel sets
        /// it.
        /// </summary>
        public BaseProperty<int> m_MFI = new BaseProperty<int>(0);

        public MFI() : base()
        {
            drawPathK.StrokeThickness = 1;
            // Chains one PathFigure into the path's geometry, so drawing only edits kPathFigure,
            // which the redraw code reaches as collection entry 0.
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            m_name = Func.GetResource("TechLine.MFI.k01", "MFI").ToString();
            Tech_Canvas.Children.Add(drawPathK);
        }

        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                var parameters = param.Split(',');
                // With fewer than two comma-separated fields, colour and period keep their values,
                // but the stroke and bindings below are still applied.
                if (parameters.Count() >= 2)
                {
                    try
                    {
                        // The colour is assigned before the period is parsed, so a bad period
                        // still applies a new colour; the exception is logged and the period keeps
                        // its value.
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(parameters[0]));
                        colorK.Freeze();
                        m_MFI.Value = int.Parse((parameters[1]));
                        if (parameters.Length >= 3 && parameters[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
                    }
                }
            }
            // Only the first call fetches the shared flag, passing isLastPrice; later parameter
            // strings do not change it.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "MFI", isLastPrice) as BaseProperty<bool>;
            }
            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // The fields follow the order TC_SetComponent reads them: colour, period, then the
            // price-tag flag.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_MFI.Value, isShowPriceTag.Number);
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
            // With no bars, the lists and limits are left as they are.
            if (TotalBarCount == 0)
            {
                return;
            }

            if (refreshData)
            {
                //设置图例名称
                TC_Period = string.Format("({0})", m_MFI.Value);
                infoItem1.text_title.Text = m_name + TC_Period;

                // All four lists are rebuilt from bar 0 so that their positions match bar indices.
                list_k.Clear();
                list_tp.Clear();
                list_pmf.Clear();
                list_nmf.Clear();

                double pmf = 0;
                double nmf = 0;
                // Declared outside the loop, so every bar before the period gets the initial 100.
                double cvalue = 100;

                for (int i = 0; i < TotalBarCount; i++)
                {
                    var barData = GetBarData(i);
                    pmf = 0;
                    nmf = 0;
                    
                    double tp = (barData.High + barData.Low + barData.Close) / 3;  //典型值 

                    // Bar 0 has no earlier typical price, so both of its flows stay 0; an
                    // unchanged typical price also gives 0 to both.
                    if (list_tp.Count > 0)
                    {
                        if (tp > list_tp.Last())
                        {
                            pmf = tp * barData.Volume;  //正资金流量
                        }
                        else if (tp < list_tp.Last())  
                        {
                            nmf = tp * barData.Volume;  //负资金流量
                        }
                    }

                    list_tp.Add(tp);
                    list_pmf.Add(pmf);
                    list_nmf.Add(nmf);

                    //计算指标值
                    if (i >= m_MFI.Value)
                    {
                        // Sums the flows of the last period bars, from i down to i - period + 1;
                        // the condition above keeps the lowest index at 1 or more.
                        double sum_pmf = 0;
                        double sum_nmf = 0;
                        for (int j = 0; j < m_MFI.Value; j++)
                        {
                            sum_pmf = sum_pmf + list_pmf[i - j];
                            sum_nmf = sum_nmf + list_nmf[i - j];
                        }

                        // With no negative flow the value is 100; this also covers a window with
                        // no flow at all and avoids dividing by zero.
                        if (sum_nmf == 0)
                        {
                            cvalue = 100;
                        }
                        else
                        {
                            // This equals 100 * pmf / (pmf + nmf): for example, sums of 300
                            // positive and 100 negative give 100 - 100 * 100 / 400 = 75.
                            cvalue = 100 - 100 * sum_nmf / (sum_nmf + sum_pmf);  //计算MFI   
                        }
                    }
                    list_k.Add(cvalue);
                }
            }
            //设置上下限值
            setDataLimit(list_k, 2);
        }

        private void DrawData()
        {
            // Stores the unit height so TC_RedrawLastBar uses the same scale; a non-positive unit
            // draws nothing.
            TC_DrawDataUnitH = UnitHeight;
            double scale_unit = TC_DrawDataUnitH;
            if (scale_unit <= 0)
            {
                return;
            }

            // Old segments are cleared before the count check, so an empty view leaves no line.
            kPathFigure.Segments.Clear();

            int count = ViewBarCount;
            if (count == 0)
            {
                return;
            }

            if (list_k.Count > 0)
            {
                double halfBarWidth = BarWidth / 2.0f;
                int iStart = ViewBarIndex;

                double x = -1, y = -1;

                // Walks the visible bars from ViewBarIndex and stops at the view width or the end
                // of list_k. Each x is the centre of its bar, so with BarWidth 8 the first two
                // points sit at 4 and 12.
                for (int i = iStart, j = 0; j < count && i < list_k.Count; i++, j++)
                {
                    if (i < 0)
                    {
                        break;
                    }

                    x = j * BarWidth + halfBarWidth;
                    y = GetTechLineY(list_k[i], scale_unit);

                    // The first visible point starts the figure, and each later point adds a
                    // straight segment.
                    if (j == 0)
                    {
                        kPathFigure.StartPoint = new Point(x, y);
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                    }
                }

                // Passing the visible count puts the last visible bar's value on the scale.
                showScaleItem(count);
            }
        }

        private void showScaleItem(int idx = -1)
        {
            // An empty dictionary is still passed on when the tag is off or the index is past the
            // data.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // This is the last visible bar: with ViewBarIndex 100 and idx 50 it is bar
                    // 149.
                    int index = ViewBarIndex + idx - 1;
                    if (index < list_k.Count)
                    {
                        dict.Add("value", TransValueFormat(list_k[index]));
                    }
                }
                else
                {
                    // When called without a count, as from TC_RedrawLastBar, the newest value is
                    // shown.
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
            // Only the newest bar is recomputed; earlier entries come from TC_SetTechData.
            int index = TotalBarCount - 1;

            var barData = GetBarData(index);

            double pmf = 0;
            double nmf = 0;
            double value = 100;

            double tp = (barData.High + barData.Low + barData.Close) / 3;  //典型值            

            if (list_tp.Count > 0)
            {
                // A new bar is compared with the last stored typical price and appended. Otherwise
                // the last bar is already stored, so it is compared with the bar before it and
                // overwritten.
                if (isAdd)
                {
                    if (tp > list_tp.Last())
                    {
                        pmf = tp * barData.Volume;  //正资金流量
                    }
                    else if (tp < list_tp.Last())
                    {
                        nmf = tp * barData.Volume;  //负资金流量
                    }

                    list_tp.Add(tp);
                    list_pmf.Add(pmf);
                    list_nmf.Add(nmf);
                }
                else if (list_tp.Count > 1)
                {
                    // Reached only when at least two bars are stored, so a lone stored bar keeps
                    // its zero flows.
                    if (tp > list_tp[list_tp.Count - 2])
                    {
                        pmf = tp * barData.Volume;  //正资金流量
                    }
                    else if (tp < list_tp[list_tp.Count - 2])
                    {
                        nmf = tp * barData.Volume;  //负资金流量
                    }

                    list_tp[list_tp.Count - 1] = tp;
                    list_pmf[list_pmf.Count - 1] = pmf;
                    list_nmf[list_nmf.Count - 1] = nmf;
                }
            }
            else
            {
                list_tp.Add(tp);
                list_pmf.Add(pmf);
                list_nmf.Add(nmf);
            }

            // The period check mirrors TC_SetTechData, and the count check keeps the window inside
            // the flow lists; bars before the period keep 100.
            if (index >= m_MFI.Value && index < list_pmf.Count)
            {
                double sum_pmf = 0;
                double sum_nmf = 0;
                for (int i = 0; i < m_MFI.Value; i++)
                {
                    sum_pmf = sum_pmf + list_pmf[index - i];
                    sum_nmf = sum_nmf + list_nmf[index - i];
                }

                if (sum_nmf == 0)
                {
                    value = 100;
                }
                else
                {
                    value = 100 - 100 * sum_nmf / (sum_nmf + sum_pmf);  //计算MFI   
                }
            }

            // Without isAdd and with an empty list, nothing is stored until a full
            // recalculation.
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
                // The view range only widens: a value above the maximum raises it and returns, and
                // a value below the minimum lowers it.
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

            // At least one segment (two drawn points) must exist, because the last segment is
            // replaced, not added.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            // Keeps the last segment's x and moves only its y to the newest value, so the point
            // does not shift sideways.
            double y = GetTechLineY(list_k.Last(), scale_unit);
            int index1 = kPathFigureCollection[0].Segments.Count - 1;
            double x = (kPathFigureCollection[0].Segments.Last() as LineSegment).Point.X;
            kPathFigureCollection[0].Segments[index1] = new LineSegment(new Point(x, y), true);

            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The period is limited to 1 through int.MaxValue; the colour binds to the path
            // stroke, which TC_GetParameter reads back.
            return new List<ParamControl>() { 
                SettingBindingInteger(m_MFI, Func.GetResource("TechLine.Avg.k01","Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0) ,
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06","ShowItem").ToString())};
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

            // An index that has a bar but no computed value yet leaves the previous text in place.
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
            // Date info is cleared only while the control takes hit tests.
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
