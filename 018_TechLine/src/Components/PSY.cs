/*
 * Computes, for each bar, the percentage of recent bars whose close rose above the previous close,
 * and draws the series as one WPF path on Tech_Canvas. TC_SetComponent reads the color, the period
 * and the price-tag flag. TC_SetTechData rebuilds list_k from all bars and leaves a running count
 * of rises in nUp. DrawData turns the visible slice of list_k into path segments.
 * TC_SetRealTimeData then appends or rewrites only the last value from nUp and isUp, and
 * TC_RedrawLastBar moves the last drawn segment to match, so the rebuild must run first for the
 * running count to be valid.
 */
using System.Collections.Generic;
using System.Linq;
using TechLine.Components.Base;

namespace TechLine.Components
{
    public class PSY : BaseControl
    {
        /// <summary>
        /// Info panel entry whose title is set on each rebuild and whose value TC_ShowInfo fills
        /// from list_k.
        /// </summary>
        InfoItem infoItem1 = new InfoItem();
        System.Windows.Media.SolidColorBrush colorK = System.Windows.Media.Brushes.White;
        /// <summary>
        /// One value per bar, index-aligned with GetBarData. Entry 0 is 0.0 after a rebuild because
        /// bar 0 has no earlier close to compare with.
        /// </summary>
        System.Collections.Generic.List<double> list_k = new System.Collections.Generic.List<double>();
        
        /// <summary>
        /// Added to the canvas once in the constructor. Afterwards only the figure's start point
        /// and segments change.
        /// </summary>
        System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure kPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathFigureCollection kPathFigureCollection = new System.Windows.Media.PathFigureCollection();
        System.Windows.Media.PathGeometry kPathGeometry = new System.Windows.Media.PathGeometry();

        /// <summary>
        /// Period in bars, held as a bindable setting. The settings UI limits it to 1 or more. A
        /// value of 0 would divide by zero in the full-window branch, so a setup with an empty
        /// parameter string keeps 12, the period TechLineList.txt gives PSY.
        /// </summary>
        public BaseProperty<int> m_PSY = new BaseProperty<int>(12);
        /// <summary>
        /// Number of rises in the current window, where a rise is a close above the previous bar's
        /// close. Carried from TC_SetTechData into TC_SetRealTimeData.
        /// </summary>
        double nUp = 0.0;
        /// <summary>
        /// Whether the newest bar is currently counted in nUp as a rise. Repeated updates of the
        /// same bar use it so the count changes only when the bar crosses between rise and no rise.
        /// </summary>
        bool isUp = false;
        /// <summary>
        /// Default for the price-tag setting, set when the third parameter field is "1". It is only
        /// read when isShowPriceTag is first created.
        /// </summary>
        bool isLastPrice = false;

        public PSY()
        {
            // Init Draw Data
            this.drawPathK.StrokeThickness = 1;
            // The figure chain is wired once. DrawData and TC_RedrawLastBar then refill
            // kPathFigure in place.
            kPathFigureCollection.Add(kPathFigure);
            this.kPathGeometry.Figures = kPathFigureCollection;
            this.drawPathK.Data = kPathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
        }

        #region BaseControl Override Functions

        public override void TC_SetComponent(string param)
        {
            // An empty string, or one with fewer than two comma-separated fields, keeps the
            // current color and period.
            if (param != "")
            {
                string[] data = param.Split(',');
                if (data.Count() >= 2)
                {
                    // Fields are applied in order, so a failed parse logs the stack trace and
                    // keeps what was already set: a good color followed by a bad period keeps the
                    // new color and the old period.
                    try
                    {
                        colorK = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[0])));
                        m_PSY.Value = int.Parse(data[1]);
                        if (data.Length >= 3 && data[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.StackTrace);
                    }

                    // Runs even after a failed parse, on whichever brush colorK holds at that
                    // point.
                    colorK.Freeze();
                }
            }

            // The global property is fetched only once, so isLastPrice from a later call no longer
            // changes it.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "PSY", isLastPrice) as BaseProperty<bool>;
            }

            this.drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);

            this.DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Writes fields in the order TC_SetComponent reads them: stroke color text, period,
            // then the price-tag flag, which is read back as on only when it equals "1". A solid
            // brush's text form is a hex color that ColorConverter parses.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_PSY.Value, isShowPriceTag.Number);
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
            // With no bars nothing is rebuilt or passed to setDataLimit.
            if (TotalBarCount == 0) return;

            if (refreshData)
            {
                // TC_Period becomes e.g. "(12)", appended to the localized title.
                string period = "(";
                TC_Period = period + m_PSY.Value.ToString() + ")";
                infoItem1.text_title.Text = I4Framework.Func.GetResource("TechLine.PSY.k01", "PSY").ToString() + TC_Period;

                // A rebuild restarts the running count. Bar 0 gets 0.0 because it has no previous
                // close.
                list_k.Clear();
                nUp = 0.0;
                list_k.Add(0.0);

                // Warm-up: for bars 1 to period, the value divides the rises so far by the bar
                // count i + 1. Example with period 3 and closes 10, 11, 10, 12: bar 1 rises, so
                // 100*1/2 = 50. Bar 2 does not, so 100*1/3 ≈ 33.33. Bar 3 rises, so 100*2/4 = 50.
                for (int i = 1; i <= m_PSY.Value; i++)
                {
                    // When there are fewer bars than the period, skipping past the end keeps
                    // list_k the same length as the bar list.
                    if (i >= TotalBarCount) continue;

                    Controller.KData itemNow = GetBarData(i);
                    Controller.KData itemPre = GetBarData(i - 1);
                    if (itemNow.Close > itemPre.Close)
                    {
                        nUp++;
                    }

                    list_k.Add(100.0 * nUp / (i + 1));
                }

                // Sliding window: each step adds the rise at bar i and drops the rise at bar i -
                // period, so nUp covers exactly period comparisons. Continuing the example with
                // bar 4 closing at 13: its rise makes nUp 3, the rise at bar 1 (11 over 10) drops
                // out to leave 2, and the value is 100*2/3 ≈ 66.67.
                for (int i = m_PSY.Value + 1; i < TotalBarCount; i++)
                {
                    Controller.KData itemNow = GetBarData(i);
                    Controller.KData itemPre = GetBarData(i - 1);
                    Controller.KData itemBefNow = GetBarData(i - m_PSY.Value);
                    Controller.KData itemBefPre = GetBarData(i - 1 - m_PSY.Value);
                    if (itemNow.Close > itemPre.Close)
                    {
                        nUp++;
                    }
                    if (itemBefNow.Close > itemBefPre.Close)
                    {
                        nUp--;
                    }

                    list_k.Add(100.0 * nUp / m_PSY.Value);
                }

                // Seeds isUp for live updates. With one bar, bar 0 is compared with itself (no
                // rise), as in TC_SetRealTimeData.
                Controller.KData lastData = GetBarData(TotalBarCount - 1);
                Controller.KData lastBeforeData = GetBarData(TotalBarCount > 1 ? TotalBarCount - 1 - 1 : TotalBarCount - 1);
                if (lastData.Close > lastBeforeData.Close)
                {
                    isUp = true;
                }
                else
                {
                    isUp = false;
                }
            }

            setDataLimit(list_k, 2, false, 0);
        }

        void DrawData()
        {
            // Stores the unit height used for this draw, so TC_RedrawLastBar can later place the
            // last point on the same scale.
            TC_DrawDataUnitH = UnitHeight;
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0) return;

            // Segments are rebuilt from scratch on every draw.
            kPathFigure.Segments.Clear();

            int drawViewBarCount = ViewBarCount;
            if (drawViewBarCount == 0) return;

            // Each point sits at the center of its bar slot. With BarWidth 8, the first visible
            // bar is at x = 4 and the second at x = 12.
            double pointAdjust = BarWidth / 2;
            int startIdx = ViewBarIndex;

            double pointX = -1;
            double pointY = -1.0;
            // Stops at the view's bar count or the end of list_k, whichever comes first. The first
            // point only sets StartPoint, so n points yield n - 1 segments.
            for (int i = startIdx, j = 0; j < drawViewBarCount && i < list_k.Count; i++, j++)
            {
                // A negative start index draws nothing.
                if (i < 0) break;

                pointX = (j * BarWidth) + pointAdjust;
                pointY = GetTechLineY(list_k[i], unitHeight);

                if (j == 0)
                {
                    kPathFigure.StartPoint = new System.Windows.Point(pointX, pointY);
                }
                else
                {
                    kPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY), true));
                }
            }

            // Tags the value of the last visible bar.
            showScaleItem(drawViewBarCount);
        }

        /// <summary>
        /// With a positive idx, the tag shows the idx-th visible bar counted from ViewBarIndex:
        /// ViewBarIndex 100 and idx 50 give list_k[149]. Without an idx it shows the newest value.
        /// When the tag is off, the list is empty or the index is past the end, an empty dictionary
        /// is still passed, so no item is shown.
        /// </summary>
        void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int i = ViewBarIndex + idx - 1;
                    if (i < list_k.Count)
                    {
                        items.Add("value", TransValueFormat(list_k[i]));
                    }
                }
                else
                {
                    items.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(items);
        }

        /// <summary>
        /// lastIndex below is the zero-based index of the newest bar and decides between the
        /// warm-up and sliding-window formulas.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) return;

            int lastIndex = TotalBarCount - 1;
            TechLine.Controller.KData lastData = GetBarData(lastIndex);
            // With one bar there is no bar before it, and bar 0 is compared with itself (no rise).
            TechLine.Controller.KData lastBeforeData = GetBarData(lastIndex > 0 ? lastIndex - 1 : lastIndex);

            // isAdd means a new bar was appended. Its rise is added to nUp once and a value is
            // appended: while lastIndex is within the period the divisor is lastIndex + 1, and
            // after that it is the period.
            if (isAdd)
            {
                if (lastIndex <= m_PSY.Value)
                {
                    if (lastData.Close > lastBeforeData.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else
                    {
                        isUp = false;
                    }
                    list_k.Add(100.0 * nUp / (lastIndex + 1));
                }
                else
                {
                    // Same drop-off as the rebuild: the comparison at bar lastIndex - period
                    // leaves the window.
                    TechLine.Controller.KData befLastData = GetBarData(lastIndex - m_PSY.Value);
                    TechLine.Controller.KData befLastBeforeData = GetBarData(lastIndex - m_PSY.Value - 1);
                    if (lastData.Close > lastBeforeData.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else
                    {
                        isUp = false;
                    }
                    if (befLastData.Close > befLastBeforeData.Close)
                    {
                        nUp--;
                    }

                    list_k.Add(100.0 * nUp / m_PSY.Value);
                }
            }
            else
            {
                // Without isAdd the newest bar is still changing, and isUp records whether its
                // rise is already in nUp. Against a previous close of 10, a move from 9 to 11 adds
                // one, a fall back to 10 removes it, and staying above adds nothing.
                if (list_k.Count > 0)
                {
                    if (!isUp && lastData.Close > lastBeforeData.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else if (isUp && lastData.Close <= lastBeforeData.Close)
                    {
                        isUp = false;
                        nUp--;
                    }

                    // Only the last value is rewritten, with the same divisor rule as the rebuild.
                    if (lastIndex <= m_PSY.Value)
                    {
                        list_k[list_k.Count - 1] = 100.0 * nUp / (lastIndex + 1);
                    }
                    else
                    {
                        list_k[list_k.Count - 1] = 100.0 * nUp / m_PSY.Value;
                    }
                }
            }

            // An update without isAdd on an empty list stores nothing, so there is no value for
            // the view range.
            if (list_k.Count == 0) return;

            // Widens the visible range when the newest value falls outside it. The method returns
            // after raising the maximum, so at most one bound changes per call.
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

        // 실시간 차트 시에 서버에서 해당 분(1시간, 1일 등등) 봉 타임이 변경되어 현재 봉이 만들어 질 때
        // 다시 그려주어야 하는 동작
        public override void TC_RedrawLastBar()
        {
            // Uses the unit height stored by the last DrawData. Before any draw, or with an
            // inverted scale, nothing is moved.
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0) return;

            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;
            if (scaleMax < scaleMin) return;

            // At least one segment, meaning two drawn points, is needed because the start point is
            // not a segment.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) return;

            // Only the final segment's y changes: its x is kept and the new y comes from the
            // newest value in list_k.
            double drawY = GetTechLineY(list_k.Last(), unitHeight);
            int lastIndex = kPathFigureCollection[0].Segments.Count - 1;
            double pointX = ((System.Windows.Media.LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY), true);

            // Passes no index, so the tag shows the newest value.
            showScaleItem();
        }

        public override System.Collections.Generic.List<ParamControl> TC_ShowSettingItem()
        {
            return new System.Collections.Generic.List<ParamControl>()
            {
                SettingBindingInteger(this.m_PSY, I4Framework.Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(this.drawPathK, I4Framework.Func.GetResource("TechLine.PSY.k03", "Color").ToString(), 0),
                SettingBindingBoolean(this.isShowPriceTag, I4Framework.Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()),
            };
        }

        public override System.Collections.Generic.List<InfoItem> TC_GetInfoItemList()
        {
            return new System.Collections.Generic.List<InfoItem>()
            {
                infoItem1,
            };
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
            }

            // An index outside the bars clears the value and date. An index within the bars but
            // past list_k leaves the previous text shown.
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

            // Freeze 시에는 정보가 업데이트 되지 않으므로 기본값으로 변경
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }

        #endregion

    }
}
