/*
 * Computes, for each price bar, the ratio of the sum of High minus Open to the sum of Open minus
 * Low over a rolling window of m_AR.Value bars, and draws it as one polyline on Tech_Canvas.
 * TC_SetComponent reads the color, the period and the price-tag flag, and TC_SetTechData rebuilds
 * every value from the bars. TC_DrawTech turns the visible slice into path segments.
 * TC_SetRealTimeData appends or rewrites only the newest value from the stored running sums, and
 * TC_RedrawLastBar then moves just the last segment. list_k and list_sm stay index-aligned with
 * the bars and are shared by all of these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using I4Framework;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class AR : BaseControl
    {
        /// <summary>
        /// Default for the price-tag setting when it is first fetched; a third parameter field of
        /// "1" sets it.
        /// </summary>
        private bool isLastPrice = false;
        InfoItem infoItem1 = new InfoItem();
        #region 線圖參數相關宣告

        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// One ratio per bar, index-aligned with GetBarData; holds 0 where the low-side sum is 0.
        /// </summary>
        List<double> list_k = new List<double>();
        /// <summary>
        /// Running window sums per bar (high is the sum of High-Open, low is the sum of Open-Low),
        /// kept so real-time updates can continue from the previous bar's sums instead of
        /// rescanning the window.
        /// </summary>
        List<DataPoint> list_sm = new List<DataPoint>();

        /// <summary>
        /// The single drawn path; its geometry chain is wired once in the constructor, and
        /// afterwards only kPathFigure's start point and segments change.
        /// </summary>
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        #endregion

        #region Bind標籤宣告

        /// <summary>
        /// Window length in bars, 0 until TC_SetComponent or the settings dialog sets it; with 0
        /// the else branches add and subtract the same bar, so every sum and value stays 0.
        /// </summary>
        BaseProperty<int> m_AR = new BaseProperty<int>(0);

        #endregion

        /// <summary>
        /// Links the path, geometry, figure collection and kPathFigure once and puts the path on
        /// the canvas, so a redraw only needs to clear and refill kPathFigure.Segments.
        /// </summary>
        public AR()
        {
            #region 初始化
            drawPathK.StrokeThickness = 1;

            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);
            #endregion
        }

        #region override BaseControl

        /// <summary>
        /// Expects "color,period[,flag]"; for example "#FFFF0000,26,1" gives a red line, a 26-bar
        /// window and the price tag on by default. A param with fewer than two fields leaves color
        /// and period unchanged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] _spiltString = param.Split(',');
                if (_spiltString.Count() >= 2)
                {
                    // If parsing throws, the error is only logged; fields set before the failing
                    // step keep their new values, and the title and Freeze below still run.
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_spiltString[0]));
                        m_AR.Value = int.Parse(_spiltString[1]);
                        TC_Period = "(" + _spiltString[1] + ")";
                        if (_spiltString.Length >= 3 && _spiltString[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                    }
                    infoItem1.text_title.Text = "AR" + TC_Period;
                    colorK.Freeze();
                }
            }

            // The price-tag property is fetched only on the first call, so a later param with a
            // different flag does not change it.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "AR", isLastPrice) as BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);
            if (TC_ScaleInterface != null)
                TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Writes the same comma layout that TC_SetComponent parses; for a SolidColorBrush
            // stroke, ToString yields its color text, which ColorConverter can read back.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_AR.Value, isShowPriceTag.Number);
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
            // With no bars, nothing is recomputed and the value limits are left as they are.
            if (TotalBarCount == 0)
                return;

            // Without refreshData the stored values are reused, and only the value limits below
            // are recalculated.
            if (refreshData)
            {
                TC_Period = "(" + m_AR.Value.ToString() + ")"; infoItem1.text_title.Text = "AR" + TC_Period;
                list_k.Clear();
                list_sm.Clear();

                double highSum = 0;
                double lowSum = 0;

                // Each bar adds its own High-Open and Open-Low; once i reaches the window length,
                // bar i-m_AR.Value has left the window and is subtracted. With m_AR.Value=2 and
                // pairs (3,1), (1,1), (2,4) the sums are 3/1, 4/2 and then 3/5, giving 3, 2 and
                // 0.6.
                for (int i = 0; i < TotalBarCount; i++)
                {
                    KData dataNow = GetBarData(i);

                    if (i < m_AR.Value)
                    {
                        highSum = highSum + (dataNow.High - dataNow.Open);
                        lowSum = lowSum + (dataNow.Open - dataNow.Low);
                    }
                    else
                    {
                        KData dataNow_1 = GetBarData(i - m_AR.Value);
                        highSum = highSum + (dataNow.High - dataNow.Open) - (dataNow_1.High - dataNow_1.Open);
                        lowSum = lowSum + (dataNow.Open - dataNow.Low) - (dataNow_1.Open - dataNow_1.Low);
                    }

                    DataPoint dataPoint = new DataPoint();
                    dataPoint.high = highSum;
                    dataPoint.low = lowSum;
                    // A zero low-side sum, as when every bar in the window opened at its low,
                    // stores 0 instead of dividing.
                    if (lowSum == 0)
                        list_k.Add(0);
                    else
                        list_k.Add(highSum / lowSum);

                    list_sm.Add(dataPoint);
                }                
            }

            //設定數值上下限
            setDataLimit(list_k, 2, false, 0);
        }

        #endregion

        private void DrawData()
        {
            TC_DrawDataUnitH = UnitHeight;

            double unitH = TC_DrawDataUnitH;

            // Returns before the clear, so the old segments stay on screen when the unit height is
            // not positive.
            if (unitH <= 0)
            {
                return;
            }

            kPathFigure.Segments.Clear();

            int viewCount = ViewBarCount;

            if (viewCount == 0)
                return;

            if (list_k.Count > 0)
            {
                double halfBarWidth = BarWidth / 2.0;
                int beginIndex = ViewBarIndex;

                double sX = -1.0;
                double sY = -1.0;

                // v counts drawn points and sets x, while i walks list_k from the first visible
                // bar; the loop ends at the view width or at the end of the data.
                for (int i = beginIndex, v = 0; v < viewCount && i < list_k.Count; i++, v++)
                {
                    // A negative first visible index ends the loop at once, leaving the figure
                    // with no segments.
                    if (i < 0)
                        break;

                    // Each point sits at the center of its bar slot; with BarWidth 8, the third
                    // visible bar (v=2) lands at x=20.
                    sX = (v * BarWidth) + halfBarWidth;
                    sY = GetTechLineY(list_k[i], unitH);

                    if (v == 0)
                    {
                        kPathFigure.StartPoint = new Point(sX, sY);
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new Point(sX, sY), true));
                    }
                }

                // Passing the view count makes the tag show the last visible bar's value rather
                // than the newest one.
                showScaleItem(viewCount);
            }
        }

        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> scaleInfo = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                // idx counts visible bars, so ViewBarIndex 100 with idx 50 points at index 149; an
                // index past the data adds no value.
                if (idx > 0)
                {
                    int idxVal = ViewBarIndex + idx - 1;
                    if (idxVal < list_k.Count)
                    {
                        scaleInfo.Add("value", TransValueFormat(list_k[idxVal]));
                    }
                }
                else
                {
                    // Reached with the default -1, as TC_RedrawLastBar calls it, so the newest
                    // value is shown.
                    scaleInfo.Add("value", TransValueFormat(list_k.Last()));
                }
            }

            // The dictionary is passed even when it is empty, that is, when the tag is off or
            // there is no data.
            TC_ScaleInterface.TC_DrawItem(scaleInfo);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }

            // Index of the newest bar; the bar from GetLastBarData(0) is treated as this bar.
            int Cnt = TotalBarCount - 1;
            double sm1 = 0.0;
            double sm2 = 0.0;

            KData data = GetLastBarData(0);
            // The leaving bar exists only once Cnt reaches m_AR.Value, and only the else branches
            // below use it.
            KData data_1 = Cnt >= m_AR.Value ? GetBarData(Cnt - m_AR.Value) : default(KData);

            // A new bar continues from the last stored sums, or from 0 when list_sm is empty, and
            // appends one entry to both lists.
            if (isAdd) //last bar
            {
                sm1 = list_sm.Count > 0 ? list_sm.Last().high : 0.0;
                sm2 = list_sm.Count > 0 ? list_sm.Last().low : 0.0;

                if (Cnt < m_AR.Value)
                {
                    sm1 = sm1 + (data.High - data.Open);
                    sm2 = sm2 + (data.Open - data.Low);
                }
                else
                {
                    sm1 = sm1 + (data.High - data.Open) - (data_1.High - data_1.Open);
                    sm2 = sm2 + (data.Open - data.Low) - (data_1.Open - data_1.Low);
                }
                DataPoint dataPoint = new DataPoint();
                dataPoint.high = sm1;
                dataPoint.low = sm2;
                if (sm2 == 0)
                    list_k.Add(0);
                else
                    list_k.Add(sm1 / sm2);

                list_sm.Add(dataPoint);
            }
            else
            {
                // An update to the newest bar recomputes its entry from the sums of the bar before
                // it and overwrites the last entries of both lists; with a single entry the sums
                // restart from 0.
                if (list_k.Count > 0)
                {
                    if (list_sm.Count > 1)
                    {
                        sm1 = list_sm[list_sm.Count - 2].high;
                        sm2 = list_sm[list_sm.Count - 2].low;
                    }

                    if (Cnt < m_AR.Value)
                    {
                        sm1 = sm1 + (data.High - data.Open);
                        sm2 = sm2 + (data.Open - data.Low);
                    }
                    else
                    {
                        sm1 = sm1 + (data.High - data.Open) - (data_1.High - data_1.Open);
                        sm2 = sm2 + (data.Open - data.Low) - (data_1.Open - data_1.Low);
                    }

                    if (sm2 == 0)
                        list_k[list_k.Count - 1] = 0;
                    else
                        list_k[list_k.Count - 1] = sm1 / sm2;

                    DataPoint dataPoint = new DataPoint();
                    dataPoint.high = sm1;
                    dataPoint.low = sm2;
                    list_sm[list_sm.Count - 1] = dataPoint;
                }
            }

            // Only the newest value is checked, and the view range is only widened here, never
            // narrowed.
            if (list_k.Count > 0)
            {
                if (TC_viewMax < list_k.Last())
                {
                    TC_viewMax = list_k.Last();
                    return;
                }

                if (TC_viewMin > list_k.Last())
                {
                    TC_viewMin = list_k.Last();
                }
            }
        }

        public override void TC_RedrawLastBar()
        {
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0)
            {
                return;
            }

            double scaleMaxVal = TC_scaleMax;
            double scaleMinVal = TC_scaleMin;

            if (scaleMaxVal < scaleMinVal)
                return;

            // Needs at least one line segment, meaning two drawn points, because only the last
            // segment is moved.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            double _y1 = GetTechLineY(list_k.Last(), unitH);

            int lastL1Idx = kPathFigureCollection[0].Segments.Count - 1;
            // The last segment keeps its x, and only its y is recomputed from list_k's newest
            // value.
            double _x1 = ((LineSegment)(kPathFigureCollection[0].Segments.Last())).Point.X;

            kPathFigureCollection[0].Segments[lastL1Idx] =
                new LineSegment(new Point(_x1, _y1), true);

            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The period field accepts 1 and up, the color field edits the path's stroke directly,
            // and the flag toggles the shared price-tag property.
            return new List<ParamControl>()
            { 
                SettingBindingInteger(m_AR, Func.GetResource("TechLine.Avg.k01", "Period").ToString(),1,int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(),0),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>()
            {
                infoItem1
            };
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
                // An index that has a bar but no computed value yet leaves the previous text in
                // place.
                if (idx < (list_k.Count))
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

            // The date text is cleared only while the control takes hit tests.
            if (IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
