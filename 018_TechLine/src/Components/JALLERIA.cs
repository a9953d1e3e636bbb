/*
 * Computes a stochastic K/D pair and an RSI series from the bar data and draws them as three
 * polylines. The chart also shows two dashed guide lines and text markers on the inherited canvas.
 * TC_SetComponent parses colours and periods, and TC_SetTechData rebuilds the five per-bar lists
 * and the view range. TC_DrawTech then rebuilds the path segments and labels from those lists.
 * TC_SetRealTimeData appends or replaces the newest entry, TC_RedrawLastBar moves only the final
 * drawn point, and TC_ShowInfo reads the lists by bar index. The lists must be filled before
 * drawing, because every drawing and info step indexes list_d and list_r within list_k's bounds.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TechLine.Components
{
    public class JALLERIA : TechLine.Components.Base.BaseControl
    {
        /// <summary>
        /// One info item per series, in the order K, D, RSI. Their colours are bound in
        /// TC_SetComponent, TC_ShowInfo fills their text, and the KD calculation also writes
        /// infoItem1's title.
        /// </summary>
        Base.InfoItem infoItem1 = new Base.InfoItem();
        Base.InfoItem infoItem2 = new Base.InfoItem();
        Base.InfoItem infoItem3 = new Base.InfoItem();

        #region ----- 內部資料 -----

        #region ----- 公用 -----
        /// <summary>
        /// Default stroke brushes, replaced by parsed colours in TC_SetComponent before being
        /// assigned to the three paths.
        /// </summary>
        Brush colorK = Brushes.Red;
        Brush colorD = Brushes.Green;
        Brush colorR = Brushes.White;
        #endregion

        #region ----- 資料物件 -----
        /// <summary>
        /// Each list is indexed by bar number, so entry i belongs to bar i. list_up and list_dn
        /// keep the smoothed gain and loss behind each list_r value, so the real-time update can
        /// continue from the previous bar without a full recompute.
        /// </summary>
        List<double> list_k = new List<double>(); //儲存K
        List<double> list_d = new List<double>(); //儲存D
        List<double> list_r = new List<double>(); //儲存R
        List<double> list_up = new List<double>(); //儲存UP
        List<double> list_dn = new List<double>(); //儲存DN
        #endregion

        #region ----- 繪圖物件 -----
        /// <summary>
        /// Each series is one Path whose Data is a PathGeometry holding a single PathFigure.
        /// Drawing edits that figure's segments instead of replacing these objects.
        /// </summary>
        System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathD = new System.Windows.Shapes.Path();
        System.Windows.Shapes.Path drawPathR = new System.Windows.Shapes.Path();

        /// <summary>
        /// StartPoint holds the first visible bar's point, and one LineSegment is added for each
        /// later visible bar.
        /// </summary>
        private PathFigure kPathFigure = new PathFigure();    /*像素圖徑圖型物件*/
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        private PathFigure dPathFigure = new PathFigure();    /*像素圖徑圖型物件*/
        private PathFigureCollection dPathFigureCollection = new PathFigureCollection();
        private PathGeometry dPathGeometry = new PathGeometry();

        private PathFigure rPathFigure = new PathFigure();    /*像素圖徑圖型物件*/
        private PathFigureCollection rPathFigureCollection = new PathFigureCollection();
        private PathGeometry rPathGeometry = new PathGeometry();

        /// <summary>
        /// Text blocks that DrawData adds to Children, kept here so the next draw can remove
        /// exactly those labels.
        /// </summary>
        List<TextBlock> listText = new List<TextBlock>();

        /// <summary>
        /// Dashed horizontal guides, positioned by DrawData at the levels of values 20 and 80.
        /// </summary>
        System.Windows.Shapes.Line line80p = new System.Windows.Shapes.Line();
        System.Windows.Shapes.Line line20p = new System.Windows.Shapes.Line();
        #endregion

        string m_name1 = "";
        string m_name2 = "";
        string m_name3 = "";

        #endregion
        #region ----- 外部可設定資料 -----
        /// <summary>
        /// Periods for the RSV window, K smoothing, D smoothing and RSI smoothing. They are used as
        /// divisors in the smoothing formulas, and the settings dialog limits each to at least 1.
        /// </summary>
        public Base.BaseProperty<int> m_rsv = new Base.BaseProperty<int>(9); //RSV天數
        public Base.BaseProperty<int> m_k = new Base.BaseProperty<int>(3); //K天數
        public Base.BaseProperty<int> m_d = new Base.BaseProperty<int>(3); //D天數
        public Base.BaseProperty<int> m_rsi = new Base.BaseProperty<int>(6); //RSI天數

        #endregion

        #region ----- 介面控制 -----
        /// <summary>
        /// Wires each path to its geometry once, so later code only has to edit figure segments.
        /// The guide lines are added before the paths; with equal z-index a Canvas paints later
        /// children on top, so the series lines are drawn over the guides.
        /// </summary>
        public JALLERIA()
        {
            //各項必要初始設定(由父類別要求子類別要做的設定)
            //通常是設定一些外觀
            drawPathK.Stroke = colorK;
            drawPathK.StrokeThickness = 1;

            drawPathD.Stroke = colorD;
            drawPathD.StrokeThickness = 1;

            drawPathR.Stroke = colorD;
            drawPathR.StrokeThickness = 1;

            // Figure, collection, geometry and path are chained here once. Later changes to
            // kPathFigure.Segments therefore show up without reassigning Data.
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            dPathFigureCollection.Add(dPathFigure);
            dPathGeometry.Figures = dPathFigureCollection;
            drawPathD.Data = dPathGeometry;

            rPathFigureCollection.Add(rPathFigure);
            rPathGeometry.Figures = rPathFigureCollection;
            drawPathR.Data = rPathGeometry;

            m_name1 = Func.GetResource("TechLine.JALLERIA.k01", "%K").ToString();
            m_name2 = Func.GetResource("TechLine.JALLERIA.k02", "%D").ToString();
            m_name3 = Func.GetResource("TechLine.JALLERIA.k03", "RSI").ToString();

            // Gives each info value a 3-pixel right margin.
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);

            line80p.Stroke = Brushes.Yellow;
            line80p.StrokeDashArray = new DoubleCollection() { 2 };

            line20p.Stroke = Brushes.Yellow;
            line20p.StrokeDashArray = new DoubleCollection() { 2 };

            Tech_Canvas.Children.Add(line80p);
            Tech_Canvas.Children.Add(line20p);

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathD);
            Tech_Canvas.Children.Add(drawPathR);

        }

        #region ----- 組件設定參數 -----

        /// <summary>
        /// Expects comma-separated fields in the order K colour, D colour, RSI colour, RSV period,
        /// K period, D period and an optional RSI period. For example, "Red,Green,White,9,3,3" sets
        /// those values and resets the RSI period to 6. An empty string, or fewer than six fields,
        /// changes nothing but still reapplies the current colours and bindings. If a field fails
        /// to parse, the fields read before it keep their new values, and the stroke updates and
        /// bindings below are skipped.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            try
            {
                if (param != "")
                {
                    string[] arrParm = param.Split(',');
                    //設定指標參數
                    if (arrParm.Count() > 5)
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arrParm[0]));
                        colorD = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arrParm[1]));
                        colorR = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arrParm[2]));

                        m_rsv.Value = int.Parse(arrParm[3]);
                        m_k.Value = int.Parse(arrParm[4]);
                        m_d.Value = int.Parse(arrParm[5]);
                        // Frozen brushes become read-only and cannot be changed later.
                        colorK.Freeze();
                        colorD.Freeze();
                        colorR.Freeze();
                        // The seven-field form carries the RSI period. The six-field form resets
                        // it to 6 rather than keeping the current value.
                        if (arrParm.Count() > 6)
                            m_rsi.Value = int.Parse(arrParm[6]);
                        else
                            m_rsi.Value = 6;

                    }
                }

                //重新更新顏色
                drawPathK.Stroke = colorK;
                drawPathD.Stroke = colorD;
                drawPathR.Stroke = colorR;

                //重新設定Info資料
                //設定K線info顏色
                infoItem1.SetPathColorBinding(drawPathK);
                //設定D線info顏色
                infoItem2.SetPathColorBinding(drawPathD);
                //設定R線info顏色
                infoItem3.SetPathColorBinding(drawPathR);

                DecimalCnt = 2;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged; the control keeps whatever state it reached
                // before the exception.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the same seven fields in the same order that TC_SetComponent reads, so the result
        /// can be passed back to it. A SolidColorBrush formats itself as a #AARRGGBB string, which
        /// ColorConverter accepts.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6}"
                , drawPathK.Stroke
                , drawPathD.Stroke
                , drawPathR.Stroke
                , m_rsv.Value
                , m_k.Value
                , m_d.Value
                , m_rsi.Value
                );

        }

        #endregion ----- 組件設定參數 -----

        #region ----- 交易線繪製資料 -----

        /// <summary>
        /// Drawing is done entirely by DrawData, from the lists that TC_SetTechData or
        /// TC_SetRealTimeData already filled.
        /// </summary>
        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// Empties all three figures after the base clear. Their StartPoints stay as they were
        /// until the next DrawData.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView(); //首先呼叫父類別

            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            rPathFigure.Segments.Clear();
        }


        /// <summary>
        /// 刷新或取得工具資料
        /// </summary>
        /// <param name="refreshData">是否要重算</param>
        public override void TC_SetTechData(bool refreshData)
        {
            // KD runs before RSI. With refreshData false both leave the lists as they are, and
            // only the view range below is recalculated from the existing data.
            TC_SetTechData_KD(refreshData);
            TC_SetTechData_RSI(refreshData);

            // The range starts at 50..50 and widens to cover every visible K, D and RSI value.
            // Inside the loop it is clamped so that 20..80 is always included. For example,
            // visible values of 35 to 70 give 20..80, and a value of 95 gives 20..95. When no bar
            // is visible the loop never runs and the range stays 50..50.
            TC_viewMax = 50;
            TC_viewMin = 50;
            // Bounded by list_k.Count only, and list_d and list_r are read with the same index.
            // This relies on the three lists having the same length.
            for (int idx = ViewBarIndex, maxIdx = ViewBarIndex + ViewBarCount; idx < maxIdx && idx < list_k.Count; idx++)
            {
                if (list_k[idx] > TC_viewMax) TC_viewMax = list_k[idx];
                if (list_k[idx] < TC_viewMin) TC_viewMin = list_k[idx];

                if (list_d[idx] > TC_viewMax) TC_viewMax = list_d[idx];
                if (list_d[idx] < TC_viewMin) TC_viewMin = list_d[idx];

                if (list_r[idx] > TC_viewMax) TC_viewMax = list_r[idx];
                if (list_r[idx] < TC_viewMin) TC_viewMin = list_r[idx];

                if (TC_viewMax < 80) TC_viewMax = 80;
                if (TC_viewMin > 20) TC_viewMin = 20;
            }
        }

        /// <summary>
        /// For every bar, RSV places the close within the highest high and lowest low of that bar
        /// and up to m_rsv-1 earlier bars. K smooths RSV as (prevK*(n-1)+RSV)/n, and D smooths K
        /// the same way, both starting from 0. With n=3 and a first RSV of 90, K=(0*2+90)/3=30 and
        /// D=(0*2+30)/3=10, so early values lean toward 0.
        /// </summary>
        private void TC_SetTechData_KD(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;
            if (refreshData)
            {
                // The title is built from all four periods. TC_SetTechData_RSI reassigns TC_Period
                // afterwards, so TC_Period ends up holding only the RSI period while the title
                // keeps this text.
                TC_Period = string.Format("({0},{1},{2},{3})",
                    m_rsv.Value, m_k.Value, m_d.Value, m_rsi.Value);
                infoItem1.text_title.Text = "JALLERIA" + TC_Period;

                list_k.Clear();
                list_d.Clear();

                double TempMaxH = 0.0;
                double TempMinL = 0.0;
                double RSV = 0.0;

                double K, D;
                K = D = 0;
                for (int i = 0; i < TotalBarCount; i++)
                {
                    var k1 = GetBarData(i);
                    TempMaxH = k1.High;
                    TempMinL = k1.Low;

                    // The window is shortened at the start of the data. With m_rsv=9, bar 20 scans
                    // bars 12..20, while bar 2 scans only bars 0..2.
                    for (int j = 1; (j <= i) && (j < m_rsv.Value); j++)
                    {
                        var TempK = GetBarData(i - j);
                        if (TempK.High > TempMaxH)
                            TempMaxH = TempK.High;
                        if (TempK.Low < TempMinL)
                            TempMinL = TempK.Low;
                    }

                    // If high equals low over the window, the range is zero, so RSV is set to 50
                    // instead of dividing by zero.
                    if (TempMaxH != TempMinL)
                        RSV = 100 * (k1.Close - TempMinL) / (TempMaxH - TempMinL);
                    else
                        RSV = 50.0;

                    K = (K * (m_k.Value - 1) + RSV) / m_k.Value;
                    D = (D * (m_d.Value - 1) + K) / m_d.Value;

                    list_k.Add(K);
                    list_d.Add(D);
                }
            }
        }

        /// <summary>
        /// Gains and losses are close-to-close changes. For bars 1 to m_rsi-1 they are averaged
        /// with a divisor that grows as i+1. From bar m_rsi onward each new change is blended in
        /// with weight 1/m_rsi. With m_rsi=6, a first change of +2 at bar 1 gives UP=(0*1+2)/2=1
        /// and DOWN=0, so the RSI is 100.
        /// </summary>
        private void TC_SetTechData_RSI(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;
            if (refreshData)
            {
                TC_Period = string.Format("({0})", m_rsi.Value);
                list_r.Clear(); //清除資料
                list_up.Clear();
                list_dn.Clear();

                double UP, DOWN;
                UP = 0;
                DOWN = 0;
                // Bar 0 has no previous close, so it gets RSI 50 and zero averages. This keeps all
                // three lists aligned with bar indices. Together the two loops then add exactly
                // one entry per remaining bar, whether or not TotalBarCount exceeds m_rsi.
                list_r.Add(50);
                list_up.Add(0);
                list_dn.Add(0);

                // The warm-up phase stops at whichever comes first, the end of the data or the RSI
                // period.
                for (int i = 1; (i < TotalBarCount) && (i < m_rsi.Value); i++)
                {
                    var k1 = GetBarData(i);
                    var kK = GetBarData(i - 1);

                    if (k1.Close > kK.Close)
                    {
                        UP = (UP * (i) + (k1.Close - kK.Close)) / (i + 1);
                        DOWN = DOWN * (i) / (i + 1);
                    }
                    else if (k1.Close < kK.Close)
                    {
                        UP = UP * (i) / (i + 1);
                        DOWN = (DOWN * (i) + (kK.Close - k1.Close)) / (i + 1);
                    }
                    else
                    {
                        UP = UP * (i) / (i + 1);
                        DOWN = DOWN * (i) / (i + 1);
                    }
                    double RSI;

                    // With no losses in the average, RSI is 100 when there were gains, or a neutral
                    // 50 otherwise. This also avoids dividing by a zero DOWN.
                    if (DOWN > 0)
                        RSI = 100 - 100 / (1 + UP / DOWN);
                    else
                        RSI = UP > 0 ? 100 : 50;
                    list_r.Add(RSI);
                    list_up.Add(UP);
                    list_dn.Add(DOWN);
                }
                // Math.Max keeps the start at bar 1 when m_rsi.Value is below 1, so i-1 always
                // refers to an existing bar.
                for (int i = Math.Max(m_rsi.Value, 1); i < TotalBarCount; i++)
                {
                    var k1 = GetBarData(i);
                    var kK = GetBarData(i - 1);

                    if (k1.Close > kK.Close)
                    {
                        // Smoothing step. With m_rsi=6, a previous UP of 1.0 and a gain of 0.4, UP
                        // becomes (1.0*5+0.4)/6=0.9, and DOWN shrinks to 5/6 of its value.
                        UP = (UP * (m_rsi.Value - 1) + (k1.Close - kK.Close)) / m_rsi.Value;
                        DOWN = DOWN * (m_rsi.Value - 1) / m_rsi.Value;
                    }
                    else if (k1.Close < kK.Close)
                    {
                        UP = UP * (m_rsi.Value - 1) / m_rsi.Value;
                        DOWN = (DOWN * (m_rsi.Value - 1) + (kK.Close - k1.Close)) / m_rsi.Value;
                    }
                    else
                    {
                        UP = UP * (m_rsi.Value - 1) / m_rsi.Value;
                        DOWN = DOWN * (m_rsi.Value - 1) / m_rsi.Value;
                    }
                    double RSI;

                    if (DOWN > 0)
                        RSI = 100 - 100 / (1 + UP / DOWN);
                    else
                        RSI = UP > 0 ? 100 : 50;
                    list_r.Add(RSI);
                    list_up.Add(UP);
                    list_dn.Add(DOWN);
                }
            }
        }

        /// <summary>
        /// Needs a positive UnitHeight and lists already filled by TC_SetTechData. It clears the
        /// old segments and labels, places the guides, rebuilds each figure from the first visible
        /// bar, and adds the K/D signal labels and the run-count labels.
        /// </summary>
        private void DrawData()
        {
            // Stores the unit height so that TC_RedrawLastBar later maps values with the same
            // scale this draw used.
            TC_DrawDataUnitH = UnitHeight;

            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) //尚未初始不進行繪圖
                return;

            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            rPathFigure.Segments.Clear();

            //先清空
            foreach (TextBlock item in listText)
            {
                // Only labels from the previous draw are removed. Other children, such as the
                // guides and paths, stay in place.
                if (Children.Contains(item))
                    Children.Remove(item);
            }
            listText.Clear();

            line80p.X1 = 0;
            // The guides are first placed at 20% and 80% of the control's height. These positions
            // remain when one of the early returns below stops the draw.
            line80p.Y1 = ActualHeight * 0.2;
            line80p.X2 = ActualWidth;
            line80p.Y2 = line80p.Y1;

            line20p.X1 = 0;
            line20p.Y1 = ActualHeight * 0.8;
            line20p.X2 = ActualWidth;
            line20p.Y2 = line20p.Y1;
            int viewBarCount = ViewBarCount; //取得顯示數量
            if (viewBarCount == 0)
                return;
            if (TotalBarCount < 1)
                return;

            // Each point sits at the centre of its bar slot. With BarWidth 8, drawIdx 3 gives x =
            // 3*8+4 = 28.
            double halfBarWidth = BarWidth / 2.0;
            int startIdx = ViewBarIndex;
            if (startIdx < 0)
                return;
            //起始繪圖索引位置
            double x = -1;
            double k = -1;
            double d = -1;
            double R = -1;

            // An integer counter, unrelated to the RSV used in the KD calculation. It counts
            // consecutive bars whose close compares the same way with the close four bars earlier.
            // Positive values count a run above, negative values a run below, and a change of
            // direction resets it to 1 or -1. This loop replays the 13 bars before the first
            // visible bar, so the count at that bar reflects earlier history.
            int RSV = 0;
            for (int i = startIdx - 13; i < startIdx; i++)
            {
                if (i - 4 >= 0)
                {
                    // In this replay an equal close counts as a run up, because >= is tested
                    // first. Bars below index 4 are skipped, since they have no bar four positions
                    // back.
                    if (GetBarData(i).Close >= GetBarData(i - 4).Close)
                    {
                        if (RSV > 0)
                            RSV += 1;
                        else
                            RSV = 1;
                    }
                    else if (GetBarData(i).Close <= GetBarData(i - 4).Close)
                    {
                        if (RSV < 0)
                            RSV -= 1;
                        else
                            RSV = -1;
                    }
                }
            }

            line80p.X1 = 0;
            // The guides are placed again, this time at the y positions of the values 20 and 80 on
            // the current scale.
            line80p.Y1 = GetTechLineY(20, unitH);
            line80p.X2 = ActualWidth;
            line80p.Y2 = line80p.Y1;

            line20p.X1 = 0;
            line20p.Y1 = GetTechLineY(80, unitH);
            line20p.X2 = ActualWidth;
            line20p.Y2 = line20p.Y1;

            // The first visible point sets each StartPoint, and every later point adds one
            // LineSegment, so n points give n-1 segments in each figure. TC_RedrawLastBar depends
            // on that layout.
            for (int dataIdx = startIdx, drawIdx = 0; drawIdx < viewBarCount && dataIdx < list_k.Count; dataIdx++, drawIdx++)
            {
                x = (drawIdx * BarWidth) + halfBarWidth;
                k = GetTechLineY(list_k[dataIdx], unitH);
                d = GetTechLineY(list_d[dataIdx], unitH);
                R = GetTechLineY(list_r[dataIdx], unitH);

                if (drawIdx == 0)
                {
                    kPathFigure.StartPoint = new Point(x, k);
                    dPathFigure.StartPoint = new Point(x, d);
                    rPathFigure.StartPoint = new Point(x, R);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, k), true));
                    dPathFigure.Segments.Add(new LineSegment(new Point(x, d), true));
                    rPathFigure.Segments.Add(new LineSegment(new Point(x, R), true));
                }

                // A green "空" label is placed at D's y when D is at least 76 with K at or below
                // it. A red "多" label is placed when D is at most 24 with K at or above it.
                // Because of the else-if, at most one of the two labels appears per bar.
                if (list_d[dataIdx] >= 76 && list_k[dataIdx] <= list_d[dataIdx])
                {
                    TextBlock txt = new TextBlock();
                    txt.Foreground = Brushes.Green;
                    txt.Text = "空";
                    listText.Add(txt);
                    Children.Add(txt);
                    Canvas.SetLeft(txt, x);
                    Canvas.SetTop(txt, d);
                }
                else if (list_d[dataIdx] <= 24 && list_k[dataIdx] >= list_d[dataIdx])
                {
                    TextBlock txt = new TextBlock();
                    txt.Foreground = Brushes.Red;
                    txt.Text = "多";
                    listText.Add(txt);
                    Children.Add(txt);
                    Canvas.SetLeft(txt, x);
                    Canvas.SetTop(txt, d);
                }
                // The run count is advanced only when startIdx is above 3, so dataIdx-4 is a valid
                // bar for every drawn index. Unlike the replay loop, an equal close here extends
                // the current run and leaves a zero count at zero.
                if (startIdx > 3)
                {
                    var k1 = GetBarData(dataIdx - 4);
                    var k2 = GetBarData(dataIdx);
                    if (k2.Close > k1.Close)
                    {
                        if (RSV > 0)
                            RSV += 1;
                        else
                            RSV = 1;
                    }
                    else if (k2.Close < k1.Close)
                    {
                        if (RSV < 0)
                            RSV -= 1;
                        else
                            RSV = -1;
                    }
                    else
                    {
                        if (RSV > 0)
                            RSV += 1;
                        else if (RSV < 0)
                            RSV -= 1;
                    }
                    // Only runs of 1 to 9 in either direction get a label. A run of 10 or -10
                    // shows nothing. The text is the absolute count, except 9 and -9, which become
                    // yellow "高9" and "低9".
                    if (RSV != 0 && RSV >= -9 && RSV <= 9)
                    {
                        TextBlock txt = new TextBlock();
                        txt.Foreground = Brushes.White;
                        txt.Text = Math.Abs(RSV).ToString();

                        listText.Add(txt);
                        Children.Add(txt);
                        // Counts of 6 to 9 in either direction sit at D's y. Counts 1 to 5 sit at
                        // the fixed y 40*unitH and -1 to -5 at 50*unitH, independent of the line
                        // values. The default branch is never reached, because the range check
                        // above limits RSV to nonzero values between -9 and 9.
                        switch (RSV)
                        {
                            case 9:
                                txt.Foreground = Brushes.Yellow;
                                txt.Text = "高9";
                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case 8:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case 7:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case 6:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case 5:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 40 * unitH);
                                break;
                            case 4:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 40 * unitH);
                                break;
                            case 3:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 40 * unitH);
                                break;
                            case 2:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 40 * unitH);
                                break;
                            case 1:
                                txt.Foreground = Brushes.Red;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 40 * unitH);
                                break;
                            case -1:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 50 * unitH);
                                break;
                            case -2:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 50 * unitH);
                                break;
                            case -3:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 50 * unitH);
                                break;
                            case -4:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 50 * unitH);
                                break;
                            case -5:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, 50 * unitH);
                                break;
                            case -6:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case -7:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case -8:
                                txt.Foreground = Brushes.Green;

                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            case -9:
                                txt.Foreground = Brushes.Yellow;
                                txt.Text = "低9";
                                Canvas.SetLeft(txt, x);
                                Canvas.SetTop(txt, d);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// isAdd true means a new bar was appended, so one entry is appended to each list. false
        /// means the last bar changed, so the last entry is recomputed from the one before it. KD
        /// runs first, and the RSI step then applies the final clamps to the view range.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            TC_SetRealTimeData_KD(isAdd);
            TC_SetRealTimeData_RSI(isAdd);
        }

        /// <summary>
        /// Uses the same RSV window as the full calculation, applied to the newest bar only.
        /// </summary>
        private void TC_SetRealTimeData_KD(bool isAdd = false)
        {
            if (TotalBarCount < 1)
                return;

            double TempMaxH = 0.0;
            double TempMinL = 0.0;
            double RSV = 0.0;

            double K, D;
            K = D = 0;
            int BarIndex = TotalBarCount - 1;
            var k1 = GetBarData(BarIndex);
            TempMaxH = k1.High;
            TempMinL = k1.Low;

            for (int j = 1; (j <= BarIndex) && (j < m_rsv.Value); j++)
            {
                var TempK = GetBarData(BarIndex - j);
                if (TempK.High > TempMaxH)
                    TempMaxH = TempK.High;
                if (TempK.Low < TempMinL)
                    TempMinL = TempK.Low;
            }

            if (TempMaxH != TempMinL)
                RSV = 100 * (k1.Close - TempMinL) / (TempMaxH - TempMinL);
            else
                RSV = 50.0;
            // When appending to empty lists, K and D are added as 0.
            if (isAdd)
            {
                if (list_k.Count > 0)
                {
                    K = (list_k[list_k.Count - 1] * (m_k.Value - 1) + RSV) / m_k.Value;
                    D = (list_d[list_d.Count - 1] * (m_d.Value - 1) + K) / m_d.Value;
                }
                list_k.Add(K);
                list_d.Add(D);
            }
            else
            {
                // The replacement smooths from the second-to-last entry, because the last entry
                // belongs to the bar being replaced. With a single entry nothing is overwritten.
                if (list_k.Count > 1)
                {
                    K = (list_k[list_k.Count - 2] * (m_k.Value - 1) + RSV) / m_k.Value;
                    D = (list_d[list_d.Count - 2] * (m_d.Value - 1) + K) / m_d.Value;
                    list_k[list_k.Count - 1] = K;
                    list_d[list_d.Count - 1] = D;
                }
            }
            // Only the minimum is clamped here. The 80 floor on the maximum is applied by
            // TC_SetRealTimeData_RSI, which runs next.
            if (K > TC_viewMax) TC_viewMax = K;
            if (K < TC_viewMin) TC_viewMin = K;

            if (D > TC_viewMax) TC_viewMax = D;
            if (D < TC_viewMin) TC_viewMin = D;


            if (TC_viewMin > 20) TC_viewMin = 20;
        }
        /// <summary>
        /// Continues the RSI from the previous bar's stored averages. When appending, the lists end
        /// at the previous bar, so their last entries are used. When replacing, the second-to-last
        /// entries are used. Choosing the phase with i &lt; m_rsi reproduces the same warm-up or
        /// smoothing formula that the full calculation applies to that bar.
        /// </summary>
        private void TC_SetRealTimeData_RSI(bool isAdd = false)
        {
            if (TotalBarCount < 1)
                #region RSI
                return;
            // Index of the newest bar, the one this update computes.
            int i = TotalBarCount - 1; //因為剛加一筆最新 所以最後一筆為新增的資料

            double UP = 0;
            double DOWN = 0;

            if (list_up.Count > 0)
            {
                if (isAdd)
                {
                    UP = list_up.Last();
                    DOWN = list_dn.Last();
                }
                else if (list_up.Count > 1)
                {
                    UP = list_up[list_up.Count - 2];
                    DOWN = list_dn[list_dn.Count - 2];
                }
            }

            var k1 = GetBarData(i);
            // For bar 0 the bar is compared with itself, so the change is zero and only the decay
            // branch runs.
            var kK = GetBarData(i > 0 ? i - 1 : i);

            if (i < m_rsi.Value)
            {
                if (k1.Close > kK.Close)
                {
                    UP = (UP * (i) + (k1.Close - kK.Close)) / (i + 1);
                    DOWN = DOWN * (i) / (i + 1);
                }
                else if (k1.Close < kK.Close)
                {
                    UP = UP * (i) / (i + 1);
                    DOWN = (DOWN * (i) + (kK.Close - k1.Close)) / (i + 1);
                }
                else
                {
                    UP = UP * (i) / (i + 1);
                    DOWN = DOWN * (i) / (i + 1);
                }
            }
            else
            {
                if (k1.Close > kK.Close)
                {
                    UP = (UP * (m_rsi.Value - 1) + (k1.Close - kK.Close)) / m_rsi.Value;
                    DOWN = DOWN * (m_rsi.Value - 1) / m_rsi.Value;
                }
                else if (k1.Close < kK.Close)
                {
                    UP = UP * (m_rsi.Value - 1) / m_rsi.Value;
                    DOWN = (DOWN * (m_rsi.Value - 1) + (kK.Close - k1.Close)) / m_rsi.Value;
                }
                else
                {
                    UP = UP * (m_rsi.Value - 1) / m_rsi.Value;
                    DOWN = DOWN * (m_rsi.Value - 1) / m_rsi.Value;
                }
            }
            double RSI;

            if (DOWN > 0)
                RSI = 100 - 100 / (1 + UP / DOWN);
            else
                RSI = UP > 0 ? 100 : 50;
            // Appends when a bar was added, otherwise overwrites the last entry. A replacement
            // with empty lists stores nothing.
            if (isAdd)
            {
                list_r.Add(RSI);
                list_up.Add(UP);
                list_dn.Add(DOWN);
            }
            else if (list_r.Count > 0)
            {
                list_r[list_r.Count - 1] = RSI;
                list_up[list_up.Count - 1] = UP;
                list_dn[list_dn.Count - 1] = DOWN;
            }


            #endregion

            // Widens the range to the newest RSI, then clamps it so 20..80 always stays inside.
            if (list_r.Count > 0 && list_r.Last() > TC_viewMax) TC_viewMax = list_r.Last();
            if (list_r.Count > 0 && list_r.Last() < TC_viewMin) TC_viewMin = list_r.Last();
            if (TC_viewMax < 80) TC_viewMax = 80;
            if (TC_viewMin > 20) TC_viewMin = 20;

        }

        /// <summary>
        /// Moves only the last point of each figure to the newest value, keeping that point's x,
        /// instead of rebuilding the paths. It needs at least one segment (two drawn points), and
        /// the latest list entries must belong to the last drawn bar. It returns early when the
        /// scale is inverted or before the first draw.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) //尚未初始不進行繪圖
                return;

            double viewMax = TC_scaleMax;
            double viewMin = TC_scaleMin;
            if (viewMax < viewMin)
                return;
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
                return;

            double newK = GetTechLineY(list_k.Last(), unitH);
            double newD = GetTechLineY(list_d.Last(), unitH);
            double newR = GetTechLineY(list_r.Last(), unitH);
            //重新繪圖
            int lastSegIndex = kPathFigureCollection[0].Segments.Count - 1;
            //取得最後一筆起始點x座標
            double startX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            //設定最後一筆顯示位置

            kPathFigureCollection[0].Segments[lastSegIndex] = new LineSegment(new Point(startX, newK), true);
            // The K figure's last index is reused for D and RSI. DrawData always adds segments to
            // all three figures together, so their counts match.
            dPathFigureCollection[0].Segments[lastSegIndex] = new LineSegment(new Point(startX, newD), true);
            rPathFigureCollection[0].Segments[lastSegIndex] = new LineSegment(new Point(startX, newR), true);

        }

        #endregion

        #region ----- 設定值 -----

        /// <summary>
        /// Integer items accept 1 to int.MaxValue. The colour items bind directly to the path
        /// strokes, and these are the strokes TC_GetParameter writes out.
        /// </summary>
        public override List<Base.ParamControl> TC_ShowSettingItem()
        {
            //設定參數項目
            return new List<Base.ParamControl> 
            {   
                SettingBindingInteger(m_rsv, Func.GetResource("TechLine.JALLERIA.k04", "RSV").ToString(), 1, int.MaxValue), 
                SettingBindingInteger(m_k, Func.GetResource("TechLine.JALLERIA.k01", "%K").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingInteger(m_d, Func.GetResource("TechLine.JALLERIA.k02", "%D").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathD, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingInteger(m_rsi, Func.GetResource("TechLine.JALLERIA.k03", "RSI").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathR, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
            };
        }

        #endregion ----- 設定值 -----

        #region ----- 組件資訊列 -----

        /// <summary>
        /// The same three instances are returned on every call.
        /// </summary>
        public override List<Base.InfoItem> TC_GetInfoItemList()
        {
            return new List<Base.InfoItem> { infoItem1, infoItem2, infoItem3 };
        }

        /// <summary>
        /// idx is a bar index. Each list is checked on its own, so a list shorter than idx leaves
        /// that item's previous text in place. An idx outside the bar range clears all three items.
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
                if (idx < list_k.Count) infoItem1.C0 = "K:" + TransValueFormat(list_k[idx]);
                if (idx < list_d.Count) infoItem2.C0 = "D:" + TransValueFormat(list_d[idx]);
                if (idx < list_r.Count) infoItem3.C0 = "R:" + TransValueFormat(list_r[idx]);
            }
            else
                clearInfo();

        }

        /// <summary>
        /// setDateInfo is called with empty strings only while the control accepts hit testing.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }

        #endregion ----- 組件資訊列 -----
        #endregion
    }
}
