/*
 * Computes and draws the Williams %R line for a bar chart: each bar gets -100 × (highest high −
 * close) / (highest high − lowest low) over a window of m_WMS.Value bars ending at that bar,
 * giving values from -100 to 0. TC_SetComponent reads the colour, period and price-tag flag;
 * TC_SetTechData rebuilds list_k from all bars; DrawData turns the visible slice of list_k into
 * one WPF path figure. TC_SetRealTimeData and TC_RedrawLastBar then update only the last value and
 * the last segment between full recalculations. list_k is shared by all of these and is indexed by
 * bar position.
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
    /// <summary>
    /// 威廉指標
    /// </summary>
    public class WMS : BaseControl
    {
        /// <summary>
        /// 是否標示將來
        /// </summary>
        bool isLastPrice = false;
        /// <summary>
        /// 顯示一般資訊
        /// </summary>
        InfoItem infoItem1 = new InfoItem();

        /// <summary>
        /// 參數區間
        /// </summary>
        public BaseProperty<int> m_WMS = new BaseProperty<int>(0);
        /// <summary>
        /// 畫筆主色
        /// </summary>
        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// K值計算結果集
        /// </summary>
        List<double> list_k = new List<double>();
        /// <summary>
        /// K繪圖
        /// </summary>
        Path drawPathK = new Path();
        /// <summary>
        /// K
        /// </summary>
        private PathFigure kPathFigure = new PathFigure();
        /// <summary>
        /// K
        /// </summary>
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        /// <summary>
        /// K
        /// </summary>
        private PathGeometry kPathGeometry = new PathGeometry();

        /// <summary>
        /// 初始化
        /// </summary>
        public WMS()
        {
            // The Path is linked to a geometry that holds exactly one figure and is added to the
            // canvas once here. Later drawing only rewrites kPathFigure's start point and
            // segments, never the Path itself.
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// 設定參數
        /// </summary>
        /// <param name="param"></param>
        public override void TC_SetComponent(string param)
        {
            // The expected layout is "colour,period[,1]", the same comma layout TC_GetParameter
            // writes out. An empty string or fewer than two fields leaves the current colour and
            // period unchanged.
            if (param != "")
            {
                string[] args = param.Split(',');
                if (args.Count() >= 2)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(args[0]));
                        m_WMS.Value = Int32.Parse(args[1]);
                        if (args.Length >= 3 && args[2] == "1")
                        {
                            //標示將來
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the colour or period fails to parse, the exception is only logged.
                        // Any value already assigned before the failure stays in effect.
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.StackTrace);
                    }
                    colorK.Freeze();
                }
            }

            // The price-tag setting is fetched only once. isLastPrice supplies its default, so a
            // later call's third field has no effect once the property exists.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "WMS", isLastPrice) as BaseProperty<bool>;
            }


            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// 取得參數
        /// </summary>
        /// <returns></returns>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_WMS.Value, isShowPriceTag.Number);
        }

        /// <summary>
        /// 繪圖
        /// </summary>
        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// 清除繪圖物件
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// 計算K值
        /// </summary>
        /// <param name="refreshData"></param>
        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars, list_k and the scale limits keep their previous contents.
            if (TotalBarCount == 0)
            {
                return;
            }

            if (refreshData)
            {
                // Example: a period of 14 gives the title "WR(14)".
                TC_Period = "(" + m_WMS.Value.ToString() + ")";
                infoItem1.text_title.Text = Func.GetResource("TechLine.WMS.k01", "WR") + TC_Period;

                list_k.Clear();
                double high = 0;
                double low = 0;

                int barPos = 0;

                // 初始少於 m_WMS.Value 就已累計
                while (barPos < m_WMS.Value && barPos < TotalBarCount)
                {
                    KData Bardata = GetBarData(barPos);
                    high = Bardata.High;
                    low = Bardata.Low;
                    for (int j = 0; j < barPos; j++)
                    {
                        KData tempBardata = GetBarData(j);
                        if (high < tempBardata.High)
                        {
                            high = tempBardata.High;
                        }
                        if (low > tempBardata.Low)
                        {
                            low = tempBardata.Low;
                        }
                    }
                    double value;
                    // A flat window with high equal to low would divide by zero, so it is pinned
                    // to -100. Example: high 110, low 100, close 104 gives -(6 / 10 × 100) = -60.
                    if (low != high)
                    {
                        value = (0 - ((high - Bardata.Close) / (high - low) * 100));
                    }
                    else
                    {
                        value = (0 - 100);
                    }
                    list_k.Add(value);
                    barPos++;
                }

                while (barPos < TotalBarCount)
                {
                    KData Bardata = GetBarData(barPos);
                    high = Bardata.High;
                    low = Bardata.Low;
                    // The window is the current bar plus the m_WMS.Value - 1 bars before it.
                    // Example: a period of 14 at barPos 20 scans bars 7 to 19, together with bar
                    // 20.
                    for (int j = barPos - m_WMS.Value + 1; j < barPos; j++)
                    {
                        KData tempBardata = GetBarData(j);
                        if (high < tempBardata.High)
                        {
                            high = tempBardata.High;
                        }
                        if (low > tempBardata.Low)
                        {
                            low = tempBardata.Low;
                        }
                    }
                    double value;
                    if (low != high)
                    {
                        value = (0 - ((high - Bardata.Close) / (high - low) * 100));
                    }
                    else
                    {
                        value = (0 - 100);
                    }
                    list_k.Add(value);
                    barPos++;
                }
            }

            // Passes the freshly computed series to setDataLimit. This always runs, including when
            // refreshData is false and list_k is left as it was.
            setDataLimit(list_k, 2, false);
        }

        /// <summary>
        /// 繪圖
        /// </summary>
        private void DrawData()
        {
            // A non-positive unit height or an empty view leaves nothing to draw. An empty view
            // returns after the old segments are cleared, so the line disappears.
            TC_DrawDataUnitH = UnitHeight;
            double unitHeight = TC_DrawDataUnitH;

            if (unitHeight <= 0)
            {
                return;
            }
            kPathFigure.Segments.Clear();
            int viewCount = this.ViewBarCount;
            if (viewCount == 0)
            {
                return;
            }
            double halfWidth = BarWidth / 2;

            int startPos = ViewBarIndex;

            double nowX = -1, nowY = -1;
            for (int i = startPos, j = 0; j < viewCount && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                {
                    break;
                }
                // Each point sits at the horizontal centre of its bar slot. Example: with BarWidth
                // 8, the third visible bar (j = 2) is at x = 20.
                nowX = j * BarWidth + halfWidth;
                nowY = GetTechLineY(list_k[i], unitHeight);
                // The first visible bar becomes the figure's start point and every later bar adds
                // a line segment. With n visible points there are therefore n - 1 segments.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new Point(nowX, nowY);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(nowX, nowY), true));
                }
            }

            // Passing viewCount makes the scale tag show the last visible bar's value, not the
            // last value overall.
            showScaleItem(viewCount);
        }

        /// <summary>
        /// 末值
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                // A positive idx selects bar ViewBarIndex + idx - 1. Example: ViewBarIndex 50 and
                // idx 20 select list_k[69]. The default of -1 selects the newest value instead.
                // When the tag is off, or list_k is empty, an empty dictionary is passed on.
                if (idx > 0)
                {
                    int i = ViewBarIndex + idx - 1;

                    if (i < list_k.Count)
                    {
                        data.Add("value", TransValueFormat(list_k[i]));
                    }
                }
                else
                {
                    data.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(data);
        }

        /// <summary>
        /// 修正即時資料
        /// </summary>
        /// <param name="isAdd"></param>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }
            int lastBarPos = TotalBarCount - 1;
            KData Bardata = GetBarData(lastBarPos);

            double high = 0;
            double low = 0;
            high = Bardata.High;
            low = Bardata.Low;
            // The same window rule as TC_SetTechData is recomputed for the newest bar only. It
            // uses all bars while fewer than the period exist, otherwise the last m_WMS.Value
            // bars.
            for (int j = lastBarPos < m_WMS.Value ? 0 : lastBarPos - m_WMS.Value + 1; j < lastBarPos; j++)
            {
                KData tempBardata = GetBarData(j);
                if (high < tempBardata.High)
                {
                    high = tempBardata.High;
                }
                if (low > tempBardata.Low)
                {
                    low = tempBardata.Low;
                }
            }
            double value;
            if (low != high)
            {
                value = (0 - ((high - Bardata.Close) / (high - low) * 100));
            }
            else
            {
                value = (0 - 100);
            }

            // isAdd appends a value for a new bar. Otherwise the value for the still-forming last
            // bar is overwritten.
            if (isAdd)
            {
                list_k.Add(value);
            }
            else
            {
                // If list_k is empty, an update without isAdd is dropped until a full
                // recalculation.
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = value;
                }
            }

            // The view limits are only widened, never narrowed. Because of the early return, the
            // minimum is checked only when the value did not set a new maximum.
            if (TC_viewMax < value)
            {
                TC_viewMax = value;
                return;
            }
            if (TC_viewMin > value)
            {
                TC_viewMin = value;
            }
        }

        /// <summary>
        /// 重繪末筆
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double unitHeight = TC_DrawDataUnitH;

            if (unitHeight <= 0)
            {
                return;
            }
            double valueMax = TC_scaleMax;
            double valueMin = TC_scaleMin;
            if (valueMax < valueMin)
            {
                return;
            }

            // At least one segment is needed, which means two or more drawn points. The last
            // segment is assumed to end at the newest bar.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            double nowY = GetTechLineY(list_k.Last(), unitHeight);
            int last = kPathFigureCollection[0].Segments.Count;
            // The x position of the last point is kept and only its height moves to the updated
            // last value.
            double value = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[last - 1] = new LineSegment(new Point(value, nowY), true);

            // showScaleItem is called with its default, so the tag shows list_k's last value.
            showScaleItem();
        }

        /// <summary>
        /// 使用者設定介面元件
        /// </summary>
        /// <returns></returns>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> result = new List<ParamControl>();
            string title = Func.GetResource("TechLine.WMS.k01", "WR").ToString();

            // The period editor accepts values from 1 up to int.MaxValue.
            result.Add(SettingBindingInteger(m_WMS, title + Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue));
            result.Add(SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0));
            result.Add(SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));

            return result;
        }

        /// <summary>
        /// 取得一般資訊陣列
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        /// <summary>
        /// 顯示資訊列
        /// </summary>
        /// <param name="idx"></param>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            // An index inside the bar range but beyond list_k, for example before a recalculation,
            // leaves C0 showing its previous text. Any index outside the bar range clears the info
            // line.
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

        /// <summary>
        /// 清除
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            // The date text is only reset while the control accepts hit testing.
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
