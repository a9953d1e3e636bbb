/*
 * Two chart indicators on a shared base control. CDP derives four reversal levels per bar from
 * high, low and a weighted close. CR tracks a rolling ratio of upside to downside distance from
 * that weighted close. Each class runs the same cycle: TC_SetComponent parses a comma-separated
 * parameter string, TC_SetTechData fills per-bar lists, DrawData turns the visible slice into WPF
 * path segments, and TC_SetRealTimeData with TC_RedrawLastBar update only the newest bar. The
 * lists are indexed by bar number and must be filled before drawing or TC_ShowInfo reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using I4Framework;


namespace TechLine.Components
{
    #region [CDP 逆勢操作指標] - COP
    /*--------------------------------------------------------------------------
	 * CDP = ( 最高價 + 最低價 + ( 2 * 收盤價 ) ) / 4
	 * 最高值 = CDP + (最高價 - 最低價)
	 * 近高值 = CDP + (CDP - 最低價)
	 * 近低值 = CDP + (CDP - 最高價)
	 * 最低值 = CDP - (最高價 - 最低價)
	 * 分別依據上述指標，計算出第一天至第N天的數值，繪製成線圖。
    ---------------------------------------------------------------------------*/
    
    public class CDP : TechLine.Components.Base.BaseControl
    {
        /// <summary>
        /// The idx argument is ignored; the text is built from whatever the four info items last
        /// received from TC_ShowInfo or clearInfo.
        /// </summary>
        public override string TC_GetInfo(int idx)
        { return infoItem1.text_title.Text + " : " + infoItem1.C0 + " " + infoItem2.C0 + " " + infoItem3.C0 + " " + infoItem4.C0; }

        /// <summary>
        /// Defaults used until TC_SetComponent parses custom colors, in the order top line,
        /// near-high, near-low, bottom line.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Red;
        private SolidColorBrush colorNH = Brushes.White;
        private SolidColorBrush colorAL = Brushes.Yellow;
        private SolidColorBrush colorNL = Brushes.Green;

        /// <summary>
        /// list_k holds the top line and list_dn the bottom line; both also appear in list_hilo,
        /// which keeps all four levels per bar.
        /// </summary>
        private List<double> list_k = new List<double>();
        private List<double> list_dn = new List<double>();
        /// <summary>
        /// In each DataPoint, high is the top level and low the bottom level, open stores the
        /// near-high value and close the near-low value.
        /// </summary>
        private List<DataPoint> list_hilo = new List<DataPoint>();

        /// <summary>
        /// Each line has its own Path, PathGeometry and single PathFigure; only the figures'
        /// segments change after construction.
        /// </summary>
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathGeometry kPathGeometry = new PathGeometry();
        private Path drawPathNH = new Path();
        private PathFigure nhPathFigure = new PathFigure();
        private PathGeometry nhPathGeometry = new PathGeometry();
        private Path drawPathAL = new Path();
        private PathFigure alPathFigure = new PathFigure();
        private PathGeometry alPathGeometry = new PathGeometry();
        private Path drawPathNL = new Path();
        private PathFigure nlPathFigure = new PathFigure();
        private PathGeometry nlPathGeometry = new PathGeometry();

        /// <summary>
        /// One info item per line, in the same order as the paths; infoItem1 also carries the
        /// indicator title.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();
        private InfoItem infoItem4 = new InfoItem();

        /// <summary>
        /// Each figure is linked into its geometry and each geometry into its path once here, so
        /// later code only clears and adds segments.
        /// </summary>
        public CDP()
        {
            drawPathK.StrokeThickness = 1;
            kPathGeometry.Figures.Add(kPathFigure);
            drawPathK.Data = kPathGeometry;
            drawPathNH.StrokeThickness = 1;
            nhPathGeometry.Figures.Add(nhPathFigure);
            drawPathNH.Data = nhPathGeometry;
            drawPathAL.StrokeThickness = 1;
            alPathGeometry.Figures.Add(alPathFigure);
            drawPathAL.Data = alPathGeometry;
            drawPathNL.StrokeThickness = 1;
            nlPathGeometry.Figures.Add(nlPathFigure);
            drawPathNL.Data = nlPathGeometry;

            this.infoItem1.text_title.Text = "CDP";


            // The paths join the canvas in the order K, NH, AL, NL, so later lines are drawn over
            // earlier ones where they cross.
            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathNH);
            Tech_Canvas.Children.Add(drawPathAL);
            Tech_Canvas.Children.Add(drawPathNL);

            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Expects at least four colors as "c1,c2,c3,c4"; any string ColorConverter accepts will
        /// do, and fewer entries keep the current colors.
        /// </summary>
        public override void TC_SetComponent(String param)
        {
            // On an empty string or too few entries, the stroke and binding steps below still run
            // with the colors already held.
            if (param != "")
            {
                string[] pArray = param.Split(',');
                if (pArray.Count() >= 4)
                {
                    try
                    {
                        // If one entry fails to parse, the entries before it are already replaced
                        // and the rest keep their prior colors; the error is only logged.
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pArray[0]));
                        this.colorNH = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pArray[1]));
                        this.colorAL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pArray[2]));
                        this.colorNL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pArray[3]));
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(Define.LogStatus.Warning, this, err.StackTrace);
                    }
                    // Freeze runs whether or not parsing succeeded; the default Brushes values are
                    // already frozen, so this is harmless for them.
                    colorK.Freeze();
                    colorNH.Freeze();
                    colorAL.Freeze();
                    colorNL.Freeze();
                }
            }
            // Strokes are set after parsing so the paths always show the current color fields.
            drawPathK.Stroke = colorK;
            drawPathNH.Stroke = colorNH;
            drawPathAL.Stroke = colorAL;
            drawPathNL.Stroke = colorNL;

            // Each info item's color follows its path's stroke, so later color edits through the
            // settings panel also recolor the info text.
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
        }

        /// <summary>
        /// A brush's ToString gives a color string such as "#FFFF0000", which TC_SetComponent can
        /// parse back into the same four colors.
        /// </summary>
        public override string TC_GetParameter()
        { return string.Format("{0},{1},{2},{3}", drawPathK.Stroke, drawPathNH.Stroke, drawPathAL.Stroke, drawPathNL.Stroke); }

        public override void TC_DrawTech()
        {
            this.DrawData();
        }
        /// <summary>
        /// Only segments are cleared; each StartPoint stays until DrawData sets it again.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
        }
        /// <summary>
        /// With refreshData false the lists are kept and only the data limits are recomputed.
        /// </summary>
        public override void TC_SetTechData(Boolean refreshData)
        {
            if (TotalBarCount == 0) { return; }

            if (refreshData)
            {
                list_hilo.Clear();
                list_dn.Clear();
                list_k.Clear();
                DataPoint dp = new DataPoint();
                // wc holds one weighted close per bar and is indexed in step with GetBarData
                // below.
                List<double> wc = TechFunc.WeightedClose(this, 0); 

                for (int i = 0; i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData d = GetBarData(i);
                    dp = new DataPoint();

                    // Worked example with wc 10, high 12, low 8: top 14, near-high 12, near-low 8,
                    // bottom 6.
                    dp.high = wc[i] + (d.High - d.Low);
                    // Near-high is 2*wc minus low and near-low is 2*wc minus high, so the two sit
                    // symmetrically around wc.
                    dp.open = wc[i] + (wc[i] - d.Low);
                    dp.close = wc[i] + (wc[i] - d.High);
                    dp.low = wc[i] - (d.High - d.Low);
                    list_hilo.Add(dp);
                    list_dn.Add(dp.low);
                    list_k.Add(dp.high);
                }
            }
            // The limits come from the top and bottom lists only; with low ≤ wc ≤ high, the near
            // levels lie between them.
            setDataLimit(list_k, 0, false);
            setDataLimit(list_dn, 0, true);
        }
        /// <summary>
        /// Redraws all four lines from the lists for the bars in view, one point per bar at the
        /// bar's horizontal center.
        /// </summary>
        private void DrawData()
        {
            // The unit height is stored so TC_RedrawLastBar can later map values with the same
            // scale.
            TC_DrawDataUnitH = this.UnitHeight; // 更新單位高度
            double siUnitH = TC_DrawDataUnitH;
            if (siUnitH <= 0) { return; }

            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
                return;
            // Example: with BarWidth 10 the third visible bar (j = 2) sits at x = 25.
            double barCenter = BarWidth / 2;
            int idx = ViewBarIndex; // list的索引值
            double x = -1, yk = -1;
            double ydo = -1;
            double ydc = -1;
            double yln = -1;
            // k walks the lists from the first visible bar, and j counts screen slots; the loop
            // stops at whichever runs out first.
            for (int k = idx, j = 0; j < viewBarCount && k < list_k.Count; k++, j++)
            {
                // A negative ViewBarIndex stops the loop at once, leaving the figures empty.
                if (k < 0)
                    break;
                x = j * BarWidth + barCenter;
                yk = GetTechLineY(list_k[k], siUnitH);

                ydo = GetTechLineY(list_hilo[k].open, siUnitH);
                ydc = GetTechLineY(list_hilo[k].close, siUnitH);
                yln = GetTechLineY(list_dn[k], siUnitH);
                // The first visible bar becomes each figure's StartPoint and every later bar adds
                // one segment, so a figure holds one segment fewer than the points drawn.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new Point(x, yk);
                    nhPathFigure.StartPoint = new Point(x, ydo);
                    alPathFigure.StartPoint = new Point(x, ydc);
                    nlPathFigure.StartPoint = new Point(x, yln);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, yk), true));
                    nhPathFigure.Segments.Add(new LineSegment(new Point(x, ydo), true));
                    alPathFigure.Segments.Add(new LineSegment(new Point(x, ydc), true));
                    nlPathFigure.Segments.Add(new LineSegment(new Point(x, yln), true));
                }
            }
        }
        /// <summary>
        /// Recomputes the newest bar's levels; isAdd appends a new bar to every list, otherwise the
        /// last entry in each list is replaced.
        /// </summary>
        public override void TC_SetRealTimeData(Boolean isAdd = false)
        {
            if (TotalBarCount < 1)
                return;

            //#1 計算　　
            TechLine.Controller.KData B = GetLastBarData(0);

            // Worked example with high 12, low 8 and close 10: (12 + 8 + 20) / 4 = 10.
            double wc = (B.High + B.Low + B.Close * 2) / 4;

            DataPoint dp = new DataPoint();

            dp.high = wc + (B.High - B.Low);
            dp.open = wc + (wc - B.Low);
            dp.close = wc + (wc - B.High);
            dp.low = wc - (B.High - B.Low);
            // All three lists grow together, which keeps their indexes aligned with the bar index.
            if (isAdd)
            {
                list_hilo.Add(dp);
                list_dn.Add(dp.low);
                list_k.Add(dp.high);
            }
            else
            {
                // With empty lists there is nothing to replace, but the view limits below are
                // still compared.
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = dp.high;
                    list_dn[list_dn.Count - 1] = dp.low;
                    list_hilo[list_hilo.Count - 1] = dp;
                }
            }

            // The view limits are compared against values scaled down by 1e10. This differs from
            // CR, which compares unscaled values. Both limits are checked in the same call.
            if (TC_viewMax < dp.high / 1e10)
                TC_viewMax = dp.high / 1e10;
            if (TC_viewMin > dp.low / 1e10)
                TC_viewMin = dp.low / 1e10;
        }
        /// <summary>
        /// Moves the last segment of each figure to the newest values without rebuilding the paths.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double siUnitH = TC_DrawDataUnitH;
            if (siUnitH <= 0) { return; }
            double tscaleMAx = TC_scaleMax;
            double tscaleMin = TC_scaleMin;
            // A scale whose maximum is below its minimum is treated as not yet set up, so nothing
            // is redrawn.
            if (tscaleMAx < tscaleMin) { return; }

            // At least two points must already be drawn, because a lone StartPoint has no segment
            // to replace.
            if (kPathFigure.Segments.Count < 1 || list_k.Count == 0) return;
            double yk = GetTechLineY(list_k.Last(), siUnitH);
            double ydo = GetTechLineY(list_hilo.Last().open, siUnitH);
            double ydc = GetTechLineY(list_hilo.Last().close, siUnitH);
            double yln = GetTechLineY(list_dn.Last(), siUnitH);

            int index = kPathFigure.Segments.Count - 1;
            // The x of the last drawn segment is reused, so the update lands on the newest bar
            // only when the view ends at it.
            double x = ((LineSegment)kPathFigure.Segments.Last()).Point.X;

            kPathFigure.Segments[index] = new LineSegment(new Point(x, yk), true);
            nhPathFigure.Segments[index] = new LineSegment(new Point(x, ydo), true);
            alPathFigure.Segments[index] = new LineSegment(new Point(x, ydc), true);
            nlPathFigure.Segments[index] = new LineSegment(new Point(x, yln), true);
        }
        /// <summary>
        /// The four color entries follow the path order K, NH, AL, NL, each under the same "Color"
        /// label.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl> {
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingColor(drawPathNH, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingColor(drawPathAL, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingColor(drawPathNL, Func.GetResource("TechLine.Avg.k02", "Color").ToString())
            };
        }
        public override List<InfoItem> TC_GetInfoItemList()
        { return new List<InfoItem>() { infoItem1, infoItem2, infoItem3, infoItem4 }; }
        /// <summary>
        /// An idx outside the bar range clears the items; an idx in range but past the list length
        /// leaves the previous values shown.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx >= 0 && idx < TotalBarCount)
            {
                // This inner test also guards against the lists being shorter than TotalBarCount
                // before TC_SetTechData has run.
                if (idx >= 0 && idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                    infoItem2.C0 = TransValueFormat(list_hilo[idx].open);
                    infoItem3.C0 = TransValueFormat(list_hilo[idx].close);
                    infoItem4.C0 = TransValueFormat(list_dn[idx]);
                }
            }
            else
                clearInfo();
        }
        /// <summary>
        /// Clears the four values; the date text is cleared only while the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem1.C0 = "";
            if(this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
    #endregion

    #region [CR 中間意願指標] - CR
    /*--------------------------------------------------------------------------
	 *【計算方式】
	 * 加權價格 = (最高價 + 最低價 + 2 * 收盤價) / 4
	 * 高 = 當日最高價 – 當日加權價格
	 * 低 = 當日加權價格 – 當日最低價
	 * CR = N日內「高」的總和 / N日內「低」的總和
     * 可以1為強弱與否的分界線，大於1則多方力道較強，反之，
     * 小於1則空方力道較強。
    ---------------------------------------------------------------------------*/
    public class CR : TechLine.Components.Base.BaseControl
    {
        /// <summary>
        /// The CR period N, the number of bars summed; the settings panel allows 1 up to
        /// int.MaxValue.
        /// </summary>
        public BaseProperty<int> m_CR = new BaseProperty<int>(0);
        /// <summary>
        /// Read only as the default for the global price-tag property, when that property is first
        /// fetched.
        /// </summary>
        private Boolean isLastPrice = false;

        private InfoItem infoItem1 = new InfoItem();

        private SolidColorBrush colorK = Brushes.White;

        private List<double> list_k = new List<double>();
        /// <summary>
        /// Each entry holds the running sums for its bar: high is the sum of high minus wc and low
        /// is the sum of wc minus low over the last N bars.
        /// </summary>
        private List<DataPoint> list_sm = new List<DataPoint>(); // 累計的 H - C 及 C - L

        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        /// <summary>
        /// The collection holds only kPathFigure, so kPathFigureCollection[0] and kPathFigure are
        /// the same figure.
        /// </summary>
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        public CR()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Expects "color,period" with an optional third entry "1" that turns on the price tag by
        /// default.
        /// </summary>
        public override void TC_SetComponent(String param)
        {
            if (param != "")
            {
                string[] pArray = param.Split(',');
                if (pArray.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pArray[0]));
                        // A period that fails int.Parse throws after the color is set, leaving the
                        // period and tag flag unchanged.
                        this.m_CR.Value = int.Parse(pArray[1]);

                        // Only the exact value "1" enables the flag; any other value leaves it as
                        // it was.
                        if (pArray.Length >= 3 && pArray[2] == "1")
                                isLastPrice = true;
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(Define.LogStatus.Warning, this, err.StackTrace);
                    }
                    colorK.Freeze();
                }
            }

            // The global property is fetched once; later calls keep it even if the parameter
            // string's flag changes.
            if (isShowPriceTag == null)
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "CR", isLastPrice) as BaseProperty<Boolean>;

            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            // CR values are shown with two decimals.
            this.DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }
        /// <summary>
        /// Produces "color,period,tag", the same order TC_SetComponent reads.
        /// </summary>
        public override String TC_GetParameter()
        { return string.Format("{0},{1},{2}", drawPathK.Stroke, m_CR.Value, isShowPriceTag.Number); }

        public override void TC_DrawTech()
        {
            this.DrawData();
        }
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }
        /// <summary>
        /// Rebuilds the title and the CR series when refreshData is true; otherwise it only
        /// recomputes the data limits.
        /// </summary>
        public override void TC_SetTechData(Boolean refreshData)
        {
            if (TotalBarCount == 0) { return; }
            if (refreshData)
            {
                // The title becomes, for example, "CR(26)" for a period of 26.
                TC_Period = "(" + m_CR.Value.ToString() + ")";
                infoItem1.text_title.Text = "CR" + TC_Period;
                list_k.Clear();
                list_sm.Clear();
                double cH = 0;
                double cL = 0;
                DataPoint dp;
                List<double> wc = TechFunc.WeightedClose(this, 0);
                for (int i = 0; i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData d = GetBarData(i);
                    // The first N bars only add to the sums; after that each bar adds its own
                    // distances and removes those of the bar N back, keeping a window of N bars.
                    if (i < m_CR.Value)
                    {
                        cH += d.High - wc[i];
                        cL += wc[i] - d.Low;
                    }
                    else
                    {
                        // Worked example with N = 2 and (high − wc, wc − low) pairs (2,1), (1,3),
                        // (4,2): the sums go 2/1, 3/4, then 5/5, so CR runs 2, 0.75, 1.
                        TechLine.Controller.KData pd = GetBarData(i - m_CR.Value);
                        cH += d.High - wc[i] - (pd.High - wc[i - m_CR.Value]);
                        cL += wc[i] - d.Low - (wc[i - m_CR.Value] - pd.Low);
                    }
                    dp = new DataPoint();
                    dp.high = cH;
                    dp.low = cL;

                    // A zero downside sum yields 0 instead of a division by zero; with period 0
                    // every bar removes itself, so every value comes out 0.
                    if (cL == 0)
                        list_k.Add(0);
                    else
                        list_k.Add(cH / cL);
                    list_sm.Add(dp);
                }
            }
            // The limits are set from the CR series with two decimals.
            setDataLimit(list_k, 2);
        }
        private void DrawData()
        {
            TC_DrawDataUnitH = this.UnitHeight; // 更新單位高度
            double siUnitH = TC_DrawDataUnitH;
            if (siUnitH <= 0) { return; }

            kPathFigure.Segments.Clear();
            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
                return;
            // With no CR data the figure stays empty and the scale tag is not updated.
            if (list_k.Count > 0)
            {
                double barCenter = BarWidth / 2;
                int idx = ViewBarIndex; // list的索引值
                double x = -1, yk = -1;
                for (int k = idx, j = 0; j < viewBarCount && k < list_k.Count; k++, j++)
                {
                    if (k < 0)
                        break;
                    x = j * BarWidth + barCenter;
                    yk = GetTechLineY(list_k[k], siUnitH);
                    if (j == 0)
                        kPathFigure.StartPoint = new Point(x, yk);
                    else
                        kPathFigure.Segments.Add(new LineSegment(new Point(x, yk), true));
                }
                // Passing the visible count makes the tag show the value of the last visible bar
                // instead of the newest one.
                showScaleItem(viewBarCount);
            }
        }
        /// <summary>
        /// Sends the price-tag value to the scale: idx above 0 picks the bar at ViewBarIndex + idx
        /// − 1, and the default -1 picks the newest value.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> di = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                // Example: ViewBarIndex 100 with 50 bars in view shows list_k[149]; past the
                // list's end no value is added.
                if (idx > 0)
                {
                    int k = ViewBarIndex + idx - 1;
                    if (k < list_k.Count)
                        di.Add("value", TransValueFormat(list_k[k]));
                }
                else
                    di.Add("value", TransValueFormat(list_k.Last()));
            }
            // Called even with an empty dictionary, when the tag is off or no data exists.
            TC_ScaleInterface.TC_DrawItem(di);
        }
        /// <summary>
        /// Updates the newest CR value: isAdd extends the running sums by one bar, otherwise the
        /// last bar's sums are rebuilt from the entry before it.
        /// </summary>
        public override void TC_SetRealTimeData(Boolean isAdd = false)
        {
            if (TotalBarCount < 1)
                return;

            //#1 計算　　
            int ridx = TotalBarCount - 1;
            TechLine.Controller.KData cB = GetBarData(ridx);
            // The bar N back exists only once ridx >= N, which is when the else branches that use
            // it run.
            TechLine.Controller.KData pB = ridx >= m_CR.Value ? GetBarData(ridx - m_CR.Value) : default(TechLine.Controller.KData);

            double cH = 0;
            double cL = 0;
            double wc = (cB.High + cB.Low + cB.Close * 2) / 4;

            if (isAdd)
            {
                // A new bar extends the sums stored for the previous last bar; with none stored
                // they start from 0.
                cH = list_sm.Count > 0 ? list_sm.Last().high : 0.0;
                // The weighted close is computed directly as (high + low + 2 × close) / 4 rather
                // than read from the list used in TC_SetTechData.
                cL = list_sm.Count > 0 ? list_sm.Last().low : 0.0;

                // The same window rule as TC_SetTechData: before N bars nothing leaves the window,
                // after that the bar N back is removed.
                if (ridx < m_CR.Value)
                {
                    cH += cB.High - wc;
                    cL += wc - cB.Low;
                }
                else
                {
                    double pwc = (pB.High + pB.Low + pB.Close * 2) / 4;
                    cH += cB.High - wc - (pB.High - pwc);
                    cL += wc - cB.Low - (pwc - pB.Low);
                }
                DataPoint dp = new DataPoint();
                dp.high = cH;
                dp.low = cL;

                if (cL == 0)
                    list_k.Add(0);
                else
                    list_k.Add(cH / cL);
                list_sm.Add(dp);

            }
            else
            {
                // The last bar's own contribution is already inside its stored sums, so starting
                // from the previous entry avoids adding it twice.
                if (list_k.Count > 0)
                {
                    // With a single stored entry there is no previous sum, so the recalculation
                    // starts from 0.
                    if (list_sm.Count > 1)
                    {
                        cH = list_sm[list_sm.Count - 2].high;
                        cL = list_sm[list_sm.Count - 2].low;
                    }
                    // 計算
                    if (ridx < m_CR.Value)
                    {
                        cH += cB.High - wc;
                        cL += wc - cB.Low;
                    }
                    else
                    {
                        double pwc = (pB.High + pB.Low + pB.Close * 2) / 4;
                        cH += cB.High - wc - (pB.High - pwc);
                        cL += wc - cB.Low - (pwc - pB.Low);
                    }
                    // Zero downside gives 0, the same rule as the full calculation.
                    if (cL == 0)
                        list_k[list_k.Count - 1] = 0;
                    else
                        list_k[list_k.Count - 1] = cH / cL;

                    DataPoint dp = new DataPoint();
                    dp.high = cH;
                    dp.low = cL;
                    list_sm[list_sm.Count - 1] = dp;
                }
            }
            // Only one limit can move per call; a new maximum is not also checked against the
            // minimum.
            if (list_k.Count > 0)
            {
                if (TC_viewMax < list_k.Last())
                    TC_viewMax = list_k.Last();
                else if (TC_viewMin > list_k.Last())
                    TC_viewMin = list_k.Last();
            }
        }
        /// <summary>
        /// Moves the last segment to the newest CR value and refreshes the price tag with that
        /// value.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double siUnitH = TC_DrawDataUnitH;
            if (siUnitH <= 0) { return; }
            double tscaleMAx = TC_scaleMax;
            double tscaleMin = TC_scaleMin;
            if (tscaleMAx < tscaleMin) { return; }

            // Requires at least two drawn points, since the first point is a StartPoint and has no
            // segment to replace.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) return;
            double yk = GetTechLineY(list_k.Last(), siUnitH);
            int index = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[index] = new LineSegment(new Point(x, yk), true);
            // The default argument makes the tag show list_k.Last() rather than the last visible
            // bar.
            showScaleItem();
        }
        /// <summary>
        /// Entries in order: period (1 to int.MaxValue), line color, and the price-tag switch.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl> {
                SettingBindingInteger(m_CR, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),                
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }
        public override List<InfoItem> TC_GetInfoItemList()
        { return new List<InfoItem>() { infoItem1 }; }
        /// <summary>
        /// An idx outside the bar range clears the item; an idx in range but not yet in list_k
        /// leaves the old value shown.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx >= 0 && idx < list_k.Count)
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
            }
            else
                clearInfo();
        }
        /// <summary>
        /// The date text is cleared only while the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
    #endregion
}
