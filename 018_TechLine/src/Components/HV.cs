/*
 * Plots a volatility line for each bar of a chart as a single WPF path. TC_SetTechData rebuilds
 * the per-bar series in full. TC_SetRealTimeData updates only the newest bar. Both build per-bar
 * log returns, then rolling means and sample variances over the period, then the final value. All
 * the lists are indexed by bar, so list_k[i] belongs to bar i. DrawData, TC_RedrawLastBar and
 * TC_ShowInfo only read list_k. This means TC_SetTechData must run before any of them show real
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;


namespace TechLine.Components
{
    /// <summary>
    ///  歷史波動率
    /// </summary>
    public class HV : BaseControl
    {
        SolidColorBrush colorK = Brushes.Yellow;
        /// <summary>
        /// Result series, one value per bar. The first m_HV.Value entries stay 0 because a full
        /// window is not yet available for them.
        /// </summary>
        List<double> list_k = new List<double>();
        Path drawPathK = new Path();

        /// <summary>
        /// The one figure that holds the whole curve. TC_RedrawLastBar reaches it as
        /// kPathFigureCollection[0], so the collection must keep it as its only member.
        /// </summary>
        System.Windows.Media.PathFigure kPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathFigureCollection kPathFigureCollection = new System.Windows.Media.PathFigureCollection();
        System.Windows.Media.PathGeometry kPathGeometry = new System.Windows.Media.PathGeometry();

        InfoItem infoItem1 = new InfoItem();

        bool isLastPrice = false;
        public BaseProperty<int> m_HV = new BaseProperty<int>(0);

        // 歷史波動率的計算
        List<double> logO = new List<double>();
        /// <summary>
        /// Per-bar working series: the log of open over the previous close, the log of close over
        /// open, and the high/low range term. Each is kept so real-time updates can recompute only
        /// the last bar's window.
        /// </summary>
        List<double> logC = new List<double>();
        List<double> logRS = new List<double>();
        List<double> sumLogO = new List<double>();
        List<double> sumLogC = new List<double>();
        List<double> avgLogRS = new List<double>();
        List<double> sigmaO = new List<double>();
        List<double> sigmaC = new List<double>();
        /// <summary>
        /// Minutes in one trading session, summed over all open/close pairs. Used only to scale the
        /// value when TC_TimeType is 4.
        /// </summary>
        int m_nTotalTradingMins = 0;

        /// <summary>
        /// Chains figure, collection, geometry and path once. Later drawing only edits
        /// kPathFigure's start point and segments.
        /// </summary>
        public HV()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            Tech_Canvas.Children.Add(this.drawPathK);
        }

        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                // The expected format is "color,period[,1]", the same shape TC_GetParameter
                // writes. Anything with fewer than two fields leaves the current settings
                // unchanged.
                string[] sParamAry = param.Split(',');
                if (sParamAry.Count() >= 2)
                {
                    try
                    {
                        // The period is parsed before the color. If the color string fails to
                        // convert, the new period is still kept and colorK keeps its old brush.
                        m_HV.Value = int.Parse(sParamAry[1]);
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(sParamAry[0]));
                        if (sParamAry.Length >= 3 && sParamAry[2] == "1") isLastPrice = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                    }
                    colorK.Freeze();
                }
            }

            // The price-tag flag comes from a global setting keyed by chart type. isLastPrice is
            // only its default, and it is looked up just once, while the property is still null.
            if (isShowPriceTag == null) isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "HV" + ChartType.ToString(), isLastPrice) as BaseProperty<bool>;
            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_HV.Value, isShowPriceTag.Number);
        }

        public override void TC_DrawTech() { DrawData(); }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // Symbols containing "TC.O." are not computed. Only the title is updated, and list_k
            // is emptied.
            if (TC_mainCtrl.TC_Symbol.IndexOf("TC.O.") >= 0 || TotalBarCount < 1)
            {
                TC_Period = "(" + m_HV.Value.ToString() + ")";
                infoItem1.text_title.Text = "HV" + TC_Period;
                list_k.Clear();
                return;
            }

            m_nTotalTradingMins = 0;
            if (TC_mainCtrl != null)
            {
                for (int i = 0; i < TC_mainCtrl.m_iOpenTime.Count && i < TC_mainCtrl.m_iCloseTime.Count; i++)
                {
                    int openTime = TC_mainCtrl.m_iOpenTime[i];
                    int closeTime = TC_mainCtrl.m_iCloseTime[i];
                    if (closeTime < openTime)
                        m_nTotalTradingMins += 24 * 60;
                    // Times are read as HHMMSS and turned into minutes of the day. For example,
                    // open 84500 gives 8*60+45=525 and close 134500 gives 825, so the session adds
                    // 300. For a session past midnight, such as 150000 to 50000, 1440 is added
                    // first: 1440+300-900=840.
                    m_nTotalTradingMins += closeTime / 10000 * 60 + (closeTime / 100) % 100;
                    m_nTotalTradingMins -= openTime / 10000 * 60 + (openTime / 100) % 100;
                }
            }

            if (refreshData)
            {
                TC_Period = "(" + m_HV.Value.ToString() + ")";
                infoItem1.text_title.Text = "HV" + TC_Period;
                list_k.Clear();

                // 歷史波動率的計算
                double by = 0.34 / (1.34 + (m_HV.Value + 1) / (double)(m_HV.Value - 1));
                int i = 0;
                logO.Clear();
                logC.Clear();
                logRS.Clear();
                // Bar 0 has no previous close, so its gap and body terms are set to 0. Only its
                // high/low term is computed.
                logO.Add(0);
                logC.Add(0);
                KData kd1 = GetBarData(i);
                double rs0 = Math.Log((double)kd1.High / (double)kd1.Close) * Math.Log((double)kd1.High / (double)kd1.Open);
                rs0 += Math.Log((double)kd1.Low / (double)kd1.Close) * Math.Log((double)kd1.Low / (double)kd1.Open);
                logRS.Add(rs0);
                for (i = 1; i < TotalBarCount; ++i)
                {
                    KData kd0 = GetBarData(i - 1);
                    KData kd1n = GetBarData(i);
                    logO.Add(Math.Log((double)kd1n.Open / (double)kd0.Close));
                    logC.Add(Math.Log((double)kd1n.Close / (double)kd1n.Open));
                    double rs = Math.Log((double)kd1n.High / (double)kd1n.Close) * Math.Log((double)kd1n.High / (double)kd1n.Open);
                    rs += Math.Log((double)kd1n.Low / (double)kd1n.Close) * Math.Log((double)kd1n.Low / (double)kd1n.Open);
                    logRS.Add(rs);
                }
                sumLogO.Clear();
                sumLogC.Clear();
                avgLogRS.Clear();
                // Indices below the period get zero placeholders so list index still matches bar
                // index. The next loop continues from i = m_HV.Value, where the window i-j reaches
                // back exactly to index 0 at its earliest.
                for (i = 0; i < m_HV.Value; ++i)
                {
                    sumLogO.Add(0);
                    sumLogC.Add(0);
                    avgLogRS.Add(0);
                }
                for (; i < logO.Count; ++i)
                {
                    sumLogO.Add(0);
                    sumLogC.Add(0);
                    avgLogRS.Add(0);
                    for (int j = 0; j < m_HV.Value; ++j)
                    {
                        // Rolling sums over the window of bars i-N+1..i, which are turned into
                        // means just after. The high/low term is only averaged and never gets a
                        // variance.
                        sumLogO[i] += logO[i - j];
                        sumLogC[i] += logC[i - j];
                        avgLogRS[i] += logRS[i - j];
                    }
                    sumLogO[i] /= m_HV.Value;
                    sumLogC[i] /= m_HV.Value;
                    avgLogRS[i] /= m_HV.Value;
                }

                sigmaO.Clear();
                sigmaC.Clear();
                for (i = 0; i < m_HV.Value; ++i)
                {
                    sigmaO.Add(0);
                    sigmaC.Add(0);
                    list_k.Add(0);
                }
                for (; i < sumLogO.Count; i++)
                {
                    sigmaO.Add(0);
                    sigmaC.Add(0);
                    list_k.Add(0);
                    for (int j = 0; j < m_HV.Value; j++)
                    {
                        sigmaO[i] += Math.Pow(logO[i - j] - sumLogO[i], 2);
                        sigmaC[i] += Math.Pow(logC[i - j] - sumLogC[i], 2);
                    }
                    // Dividing by period-1 makes these sample variances.
                    sigmaO[i] /= (m_HV.Value - 1);
                    sigmaC[i] /= (m_HV.Value - 1);
                    double hv = sigmaO[i] + by * sigmaC[i] + (1 - by) * avgLogRS[i];
                    // Square root, then sqrt(256)=16 times 100, turns the per-bar variance into a
                    // percentage scaled by 256 periods.
                    hv = Math.Sqrt(hv) * Math.Sqrt((double)256) * 100;
                    if (TC_mainCtrl.TC_TimeType == 4)
                        hv = hv * Math.Sqrt((double)(m_nTotalTradingMins / TC_mainCtrl.TC_MinuteType));
                    list_k[i] += hv;
                }
            }
            // Sets the view range from the finished series. This runs even when refreshData is
            // false, using the list_k from the last rebuild.
            setDataLimit(list_k, 2, false, 0);
        }

        private void DrawData()
        {
            TC_DrawDataUnitH = UnitHeight;
            double chartUnitH = TC_DrawDataUnitH;
            if (chartUnitH <= 0) return;

            kPathFigure.Segments.Clear();
            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
            {
                return;
            }
            double halfBarWidth = BarWidth / 2;

            //draw HV curve
            int start_idx = ViewBarIndex;
            double x = -1;
            double y = -1;

            // Draws only the visible window that starts at ViewBarIndex. The first point becomes
            // the figure's start point and each later point adds a line segment, so a single
            // visible bar produces no segment.
            for (int i = start_idx, n = 0; n < viewBarCount && i < list_k.Count; ++i, ++n)
            {
                if (i < 0) break;
                x = n * BarWidth + halfBarWidth;
                y = GetTechLineY(list_k[i], chartUnitH);

                if (n == 0)
                    kPathFigure.StartPoint = new Point(x, y);
                else
                    kPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new Point(x, y), true));
            }
            // Passing the visible count makes the scale tag show the last visible bar instead of
            // the last bar overall.
            showScaleItem(viewBarCount);
        }

        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // Index of the last visible bar. For example, ViewBarIndex 100 with 50 visible
                    // bars gives 149.
                    int v = ViewBarIndex + idx - 1;
                    if (v < list_k.Count)
                        dic.Add("value", TransValueFormat(list_k[v]));
                }
                else
                    dic.Add("value", TransValueFormat(list_k.Last()));
            }
            // When the tag is hidden or there is no data, an empty dictionary is still sent.
            TC_ScaleInterface.TC_DrawItem(dic);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TC_mainCtrl.TC_Symbol.IndexOf("TC.O.") >= 0 || TotalBarCount < 1) return;

            double by = 0.34 / (1.34 + ((double)(m_HV.Value + 1) / (m_HV.Value - 1)));
            // Only the newest bar is recomputed. When isAdd is true, every series is first grown
            // by one slot so index i exists in each of them.
            int i = TotalBarCount - 1;
            if (isAdd)
            {
                logO.Add(0);
                logC.Add(0);
                KData kd1 = GetBarData(i);
                double rs0 = Math.Log((double)kd1.High / (double)kd1.Close) * Math.Log((double)kd1.High / (double)kd1.Open);
                rs0 += Math.Log((double)kd1.Low / (double)kd1.Close) * Math.Log((double)kd1.Low / (double)kd1.Open);
                logRS.Add(rs0);
            }

            // The series can be shorter than TotalBarCount, for example when the full rebuild
            // returned early. These guards stop before any index is out of range.
            if (i >= logO.Count || i >= logC.Count || i >= logRS.Count) return;

            if (i > 0)
            {
                KData kd0 = GetBarData(i - 1);
                KData kd1 = GetBarData(i);
                logO[i] = Math.Log((double)kd1.Open / (double)kd0.Close);
                logC[i] = Math.Log((double)kd1.Close / (double)kd1.Open);
                double rs = Math.Log((double)kd1.High / (double)kd1.Close) * Math.Log((double)kd1.High / (double)kd1.Open);
                rs += Math.Log((double)kd1.Low / (double)kd1.Close) * Math.Log((double)kd1.Low / (double)kd1.Open);
                logRS[i] = rs;
            }

            if (isAdd)
            {
                sumLogO.Add(0);
                sumLogC.Add(0);
                avgLogRS.Add(0);
            }
            if (i >= sumLogO.Count || i >= sumLogC.Count || i >= avgLogRS.Count) return;

            // Requires i greater than the period, while the full rebuild already fills i equal to
            // the period. At that single index the real-time update keeps the value from the last
            // rebuild.
            if (i > m_HV.Value)
            {
                sumLogO[i] = 0;
                sumLogC[i] = 0;
                avgLogRS[i] = 0;
                for (int j = 0; j < m_HV.Value; ++j)
                {
                    sumLogO[i] += logO[i - j];
                    sumLogC[i] += logC[i - j];
                    avgLogRS[i] += logRS[i - j];
                }
                sumLogO[i] /= m_HV.Value;
                sumLogC[i] /= m_HV.Value;
                avgLogRS[i] /= m_HV.Value;
            }

            if (isAdd)
            {
                sigmaO.Add(0);
                sigmaC.Add(0);
                list_k.Add(0);
            }
            if (i >= sigmaO.Count || i >= sigmaC.Count || i >= list_k.Count)
                return;

            if (i > m_HV.Value)
            {
                sigmaO[i] = 0;
                sigmaC[i] = 0;
                // list_k[i] is reset to 0 before the += below, so repeated ticks on the same bar
                // replace the value instead of adding to it.
                list_k[i] = 0;
                for (int j = 0; j < m_HV.Value; j++)
                {
                    sigmaO[i] += Math.Pow(logO[i - j] - sumLogO[i], 2);
                    sigmaC[i] += Math.Pow(logC[i - j] - sumLogC[i], 2);
                }
                sigmaO[i] /= (m_HV.Value - 1);
                sigmaC[i] /= (m_HV.Value - 1);
                double hv = sigmaO[i] + by * sigmaC[i] + (1 - by) * avgLogRS[i];
                hv = Math.Sqrt(hv) * Math.Sqrt((double)256) * 100;
                if (TC_mainCtrl.TC_TimeType == 4)
                    hv = hv * Math.Sqrt((double)(m_nTotalTradingMins / TC_mainCtrl.TC_MinuteType));
                list_k[i] += hv;
            }
            // Widens the view range to take in the new value. Only one bound moves per call.
            if (TC_viewMax < list_k[i])
                TC_viewMax = list_k[i];
            else if (TC_viewMin > list_k[i])
                TC_viewMin = list_k[i];
        }

        public override void TC_RedrawLastBar()
        {
            double chartUnitH = TC_DrawDataUnitH;
            if (chartUnitH <= 0) return;
            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min) return;

            // Needs at least one line segment to move. With one visible point there is only a
            // start point, so nothing is redrawn.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
                return;
            double y = GetTechLineY(list_k.Last(), chartUnitH);

            int idx = kPathFigureCollection[0].Segments.Count - 1;
            // Keeps the last segment's X and moves only its Y to the latest value. This assumes
            // the last visible point is the newest bar.
            double x = ((System.Windows.Media.LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;


            kPathFigureCollection[0].Segments[idx] = new System.Windows.Media.LineSegment(new Point(x, y), true);
            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>()
			{
				SettingBindingInteger(this.m_HV, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
				SettingBindingColor(this.drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingBoolean(this.isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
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
                // list_k can be shorter than the bar count after the early return in
                // TC_SetTechData, so those bars show a blank.
                if (idx < list_k.Count)
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                else
                    infoItem1.C0 = "";
            }
            else
                clearInfo();
        }

        private void clearInfo()
        {
            infoItem1.C0 = "";
            // The date info is cleared only while the control accepts hit testing.
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }

    }
}
