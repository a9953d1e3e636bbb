/*
 * Draws a probability density curve, Common.list_PDF plotted against the prices in Common.list_S,
 * as translucent filled areas on myCanvas, then labels it with break-even prices and per-area
 * probabilities. DoDraw copies the scroll viewer's size into width and height, then DrawData2
 * builds the areas and ShowBepPrice places the labels, so both rely on DoDraw running first. The
 * break-evens in Common.list_bep_price cut the curve into areas, and area i pairs with Path i,
 * label i and palette colour i, falling back to gray. Paths and labels are created on demand, kept
 * across redraws and recoloured on load and on the colour-change message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using I4Framework;


namespace OptionTrader
{
    /// <summary>
    /// OptionPDFChart.xaml 的互動邏輯
    /// </summary>
    public partial class OptionPDFChart : System.Windows.Controls.UserControl
    {
        private PathFigure pathFig = new PathFigure();
        private PathGeometry pathGeo = new PathGeometry();

        //路徑集合
        private List<Path> list_path = new List<Path>();
        /// <summary>
        /// Parallel lists where index i holds the Path, PathFigure and PathGeometry of area i: area
        /// 0 lies left of the first break-even and area n right of the last. They only grow, so
        /// after a redraw with fewer break-evens the surplus figures stay on the canvas with their
        /// segments cleared.
        /// </summary>
        private List<PathFigure> list_pathFig = new List<PathFigure>();
        private List<PathGeometry> list_pathGeo = new List<PathGeometry>();

        /// <summary>
        /// One price label per break-even and one probability label per area (break-evens + 1);
        /// both lists only grow and are filled by ShowBepPrice.
        /// </summary>
        public List<TextBlock> list_text_bep = new List<TextBlock>();
        public List<TextBlock> list_text_prob = new List<TextBlock>();

        public OrderData orderData;

        /// <summary>
        /// Canvas size captured by DoDraw; every price-to-x and density-to-y mapping in DrawData2
        /// and ShowBepPrice scales by these two values.
        /// </summary>
        private double width;
        private double height;


        public OptionPDFChart()
        {
            InitializeComponent();

            path0.Data = pathGeo;
            pathGeo.Figures.Add(pathFig);
            pathFig.IsClosed = true;

            // Loaded recolours paths and labels that already exist; Unloaded does nothing.
            this.Loaded += new RoutedEventHandler(OptionPDFChart_Loaded);
            this.Unloaded += new RoutedEventHandler(OptionPDFChart_Unloaded);

            // Subscribes to the colour-change group that OnFrameworkMessageEx answers.
            Func.RegisterMessage(this, "OptionTrader_ChangePDFChartColor");
            
        }

        void OptionPDFChart_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //[group1.png][150122]添加设置group1,group2的色彩  
                for (int i = 0; i < this.list_path.Count; i++)
                {
                    // Area i takes palette colour i for both its fill and its probability label,
                    // and areas past the end of OptionPLChart.list_color get gray; paths exist
                    // only after a DrawData2 pass, so on a first load this loop may have nothing
                    // to colour.
                    if (i <= OptionPLChart.list_color.Count - 1)
                    {
                        list_path[i].Fill = OptionPLChart.list_color[i];
                        if (list_text_prob.Count > i)
                        {
                            list_text_prob[i].Foreground = OptionPLChart.list_color[i];
                        }
                    }
                    else
                    {
                        list_path[i].Fill = Brushes.Gray;
                        if (list_text_prob.Count > i)
                        {
                            list_text_prob[i].Foreground = Brushes.Gray;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Redraw entry point: size first, then areas, then labels; any exception is logged and the
        /// chart keeps whatever was drawn so far.
        /// </summary>
        public void DoDraw()
        {
            try
            {
                // The canvas takes the scroll viewer's current actual size, so a redraw before
                // layout has measured the viewer works with zero width and height.
                this.width = PDFChartContainer.self.myScrollViewer.ActualWidth;
                this.height = PDFChartContainer.self.myScrollViewer.ActualHeight;
                this.myCanvas.Width = this.width;
                this.myCanvas.Height = this.height;

               
                DrawData2();

                //[150114]如果有损益平衡点的时候，显示文字对象个数：2==》显示3     
                ShowBepPrice();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        void OptionPDFChart_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles framework messages registered in the constructor; only the colour-change group
        /// does anything.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Repeats the Loaded colouring so a palette change reaches existing paths and
                // probability labels without redrawing the curve.
                if (Group.ToString() == "OptionTrader_ChangePDFChartColor")
                {
                    //[group1.png][150122]添加设置group1,group2的色彩
                    for (int i = 0; i < this.list_path.Count; i++)
                    {
                        if (i <= OptionPLChart.list_color.Count - 1)
                        {
                            list_path[i].Fill = OptionPLChart.list_color[i];
                            if (list_text_prob.Count > i)
                            {
                                list_text_prob[i].Foreground = OptionPLChart.list_color[i];
                            }
                        }
                        else
                        {
                            list_path[i].Fill = Brushes.Gray;
                            if (list_text_prob.Count > i)
                            {
                                list_text_prob[i].Foreground = Brushes.Gray;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

       
        private void DrawData2()
        {
            try
            {
                // Every figure is cleared first, including those for areas this pass will not
                // fill, so a drop in break-even count leaves the extra paths empty rather than
                // stale.
                foreach (var item in this.list_pathFig)
                {
                    item.Segments.Clear(); //先清空引用
                }

                // Without prices nothing is drawn; list_PDF is read by the same indexes as list_S,
                // so it must hold a density for each price.
                if (Common.list_S == null || Common.list_S.Count == 0)
                    return;

                decimal Max, Min;
                double max_pdf, min_pdf, pdf_spread;

                Max = Common.list_S.Max();
                Min = Common.list_S.Min();

                max_pdf = Common.list_PDF.Max();
                min_pdf = Common.list_PDF.Min();
                pdf_spread = max_pdf - min_pdf;
                // Padding the top by 5% of the density spread keeps the peak off the canvas edge:
                // with densities 0 to 0.02 and height 200, max_pdf becomes 0.021, the peak maps to
                // y ≈ 9.5, a density of 0.01 to y ≈ 104.8, and the minimum density to the bottom
                // at y = 200.
                max_pdf += pdf_spread * 0.05;

                if (Common.list_bep_price.Count > 0)
                {
                    // n break-evens give n+1 areas, e.g. two break-evens give left, middle and
                    // right; missing paths are created translucent and gray, then take the palette
                    // colour when the palette has an entry for that area.
                    for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                    {
                        if (this.list_path.Count < i)
                        {

                            Path mypath = new Path();
                            // Hit testing is off so the filled areas do not take mouse input from
                            // elements beneath them.
                            mypath.IsHitTestVisible = false;
                            mypath.Opacity = 0.2;
                            this.myCanvas.Children.Add(mypath);

                            PathFigure myfig = new PathFigure();
                            PathGeometry mygeo = new PathGeometry();
                            mypath.Data = mygeo;
                            mygeo.Figures.Add(myfig);
                            myfig.IsClosed = true;
                            mypath.Fill = Brushes.Gray;

                            this.list_path.Add(mypath);
                            this.list_pathFig.Add(myfig);
                            this.list_pathGeo.Add(mygeo);
                        }

                        if (i - 1 < OptionPLChart.list_color.Count)
                        {
                            this.list_path[i - 1].Fill = OptionPLChart.list_color[i - 1];
                        }
                    }

                    for (int i = 0; i <= Common.list_bep_price.Count; i++)
                    {
                        // Ends the whole draw if there are fewer figures than areas.
                        if (this.list_pathFig.Count <= i)
                        {
                            return;
                        }

                        PathFigure mypath = this.list_pathFig[i];

                        // Area 0 starts at the bottom-left corner and follows the curve up to the
                        // first break-even, which must equal a value in list_S exactly; if IndexOf
                        // finds none, num is 0 and the area shrinks to the single edge from the
                        // corner to the first point.
                        if (i == 0)//第一段
                        {
                            decimal Price = Common.list_bep_price[i];
                            int num = Common.list_S.IndexOf(Price);
                            if (num < 0) num = 0;

                            mypath.StartPoint = new Point(0, this.height);
                            for (int j = 0; j <= num; j++)
                            {
                                decimal S = Common.list_S[j];
                                double pdf = Common.list_PDF[j];
                                double x = width * (double)(S - Min) / (double)(Max - Min);
                                double y = this.height * (max_pdf - pdf) / (max_pdf - min_pdf);
                                if (j == 0)
                                {
                                    LineSegment myLine2 = new LineSegment(new Point(x, y), true);
                                    mypath.Segments.Add(myLine2);
                                }
                                else
                                {
                                    LineSegment myLine5 = new LineSegment(new Point(x, y), true);
                                    mypath.Segments.Add(myLine5);
                                    if (j == num)
                                    {
                                        // py always equals height because min_pdf is the same list
                                        // minimum, so this drops the outline straight down to the
                                        // baseline under the break-even; the closed figure then
                                        // returns along the bottom to its start.
                                        double py = this.height * (max_pdf - Common.list_PDF.Min()) / (max_pdf - min_pdf);
                                        LineSegment myLine6 = new LineSegment(new Point(x, py), true);
                                        mypath.Segments.Add(myLine6);
                                        break;
                                    }
                                }
                            }
                        }
                        else if (i <= Common.list_bep_price.Count - 1)
                        {
                            // A middle area runs from the previous break-even to this one; a price
                            // not found in list_S falls back to the index of the highest or lowest
                            // price, and the area is drawn only when the start index lies before
                            // the end index.
                            decimal Price = Common.list_bep_price[i];
                            int num = Common.list_S.IndexOf(Price);
                            if (num < 0)
                                num = Common.list_S.IndexOf(Max);

                            int num2 = Common.list_S.IndexOf(Common.list_bep_price[i - 1]);
                            if (num2 < 0)
                                num2 = Common.list_S.IndexOf(Min);

                            if (num2 >= 0 && num2 < num)
                            {
                                for (int j = num2; j <= num; j++)
                                {
                                    decimal S = Common.list_S[j];
                                    double pdf = Common.list_PDF[j];
                                    double x = width * (double)(S - Min) / (double)(Max - Min);
                                    double y = this.height * (max_pdf - pdf) / (max_pdf - min_pdf);
                                    if (j == num2)
                                    {
                                        // Middle and last areas begin on the baseline below their
                                        // left break-even, so each fill stands between two
                                        // vertical edges.
                                        mypath.StartPoint = new Point(x, this.height);

                                        LineSegment myLine = new LineSegment(new Point(x, y), true);
                                        mypath.Segments.Add(myLine);
                                    }
                                    else
                                    {
                                        LineSegment myLine = new LineSegment(new Point(x, y), true);
                                        mypath.Segments.Add(myLine);
                                        if (j == num)
                                        {
                                            double py = this.height * (max_pdf - Common.list_PDF.Min()) / (max_pdf - min_pdf);
                                            LineSegment myLine2 = new LineSegment(new Point(x, py), true);
                                            mypath.Segments.Add(myLine2);
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // The last area runs from the last break-even to the highest price;
                            // unlike the middle areas, an unmatched break-even has no fallback, so
                            // IndexOf gives -1 and the area stays empty.
                            int num = Common.list_S.IndexOf(Max);

                            int num2 = Common.list_S.IndexOf(Common.list_bep_price[i - 1]);

                            if (num2 >= 0 && num2 < num)
                            {
                                for (int j = num2; j <= num; j++)
                                {
                                    decimal S = Common.list_S[j];
                                    double pdf = Common.list_PDF[j];
                                    double x = width * (double)(S - Min) / (double)(Max - Min);
                                    double y = this.height * (max_pdf - pdf) / (max_pdf - min_pdf);
                                    if (j == num2)
                                    {
                                        mypath.StartPoint = new Point(x, this.height);
                                        LineSegment myLine = new LineSegment(new Point(x, y), true);
                                        mypath.Segments.Add(myLine);
                                        
                                    }
                                    else
                                    {
                                        LineSegment myLine = new LineSegment(new Point(x, y), true);
                                        mypath.Segments.Add(myLine);
                                    }

                                    if (j == num)
                                    {
                                        // At the highest price the outline drops to the baseline
                                        // so the closing edge runs along the bottom.
                                        LineSegment myLine = new LineSegment(new Point(x, this.height), true);
                                        mypath.Segments.Add(myLine);
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no break-evens one area covers the whole curve; creating it needs at
                    // least one palette colour, and an already existing first path keeps its
                    // current fill.
                    if (list_path.Count == 0)
                    {
                        Path mypath = new Path();
                        mypath.IsHitTestVisible = false;
                        mypath.Opacity = 0.2;
                        mypath.Fill = OptionPLChart.list_color[0];
                        this.myCanvas.Children.Add(mypath);

                        PathFigure myfig = new PathFigure();
                        PathGeometry mygeo = new PathGeometry();
                        mypath.Data = mygeo;
                        mygeo.Figures.Add(myfig);
                        myfig.IsClosed = true;
                        mypath.Fill = OptionPLChart.list_color[0];

                        this.list_path.Add(mypath);
                        this.list_pathFig.Add(myfig);
                        this.list_pathGeo.Add(mygeo);
                    }

                    PathFigure mypath2 = this.list_pathFig[0];

                    // Points are joined in list index order, starting from (0, height) and
                    // dropping to the baseline after the last price.
                    for (int i = 0; i < Common.list_S.Count; i++)
                    {
                        decimal S = Common.list_S[i];
                        double pdf = Common.list_PDF[i];
                        double x = width * (double)(S - Min) / (double)(Max - Min);
                        double y = this.height * (max_pdf - pdf) / (max_pdf - min_pdf);
                        if (i == 0)
                        {
                            mypath2.StartPoint = new Point(0, this.height);
                            LineSegment myLine = new LineSegment(new Point(x, y), true);
                            mypath2.Segments.Add(myLine);
                        }
                        else
                        {
                            LineSegment myLine = new LineSegment(new Point(x, y), true);
                            mypath2.Segments.Add(myLine);
                            if (i == Common.list_S.Count - 1)
                            {
                                LineSegment myLine2 = new LineSegment(new Point(x, this.height), true);
                                mypath2.Segments.Add(myLine2);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
       

        /// <summary>
        /// 取得并显示BEP 价位和损益机率.
        /// 当有损益平衡点位的时候才显示损益平衡价位
        /// </summary>
        private void ShowBepPrice()
        {
            try
            {
                // Labels are placed only when there are more than two prices; with fewer, existing
                // labels keep their previous text and positions.
                if (Common.list_S.Count > 2)
                {
                    const double DEFAULT_POS_X = -100; // 文本块显示默认横坐标位置

                    // Labels are only ever added and never removed; surplus probability labels from
                    // an earlier redraw with more break-evens are blanked below.
                    for (int i = 1; i <= Common.list_bep_price.Count; i++)
                    {
                        if (list_text_bep.Count < i)
                        {
                            TextBlock myTextBlock = new TextBlock();
                            myTextBlock.SetValue(Canvas.BottomProperty, 1D);
                            myTextBlock.SetValue(Canvas.LeftProperty, DEFAULT_POS_X);
                            myTextBlock.FontSize = 13;
                            myTextBlock.Foreground = Brushes.White;
                            myTextBlock.Width = 50;
                            myTextBlock.FontWeight = FontWeights.Bold;
                            myTextBlock.TextAlignment = System.Windows.TextAlignment.Center;
                            myTextBlock.Visibility = System.Windows.Visibility.Collapsed; // 默认不可见
                            this.myCanvas.Children.Add(myTextBlock);
                            // add to list
                            this.list_text_bep.Add(myTextBlock);
                        }
                    }

                    // One probability label per area, recoloured on each pass to match its area's
                    // fill when the palette has that index.
                    for (int i = 1; i <= Common.list_bep_price.Count + 1; i++)
                    {
                        if (list_text_prob.Count < i)
                        {
                            TextBlock myTextBlock = new TextBlock();
                            myTextBlock.FontSize = 13;
                            myTextBlock.FontWeight = FontWeights.Normal;
                            this.myCanvas.Children.Add(myTextBlock);
                            // 加入list
                            this.list_text_prob.Add(myTextBlock);
                        }

                        if (i - 1 < OptionPLChart.list_color.Count)
                        {
                            list_text_prob[i - 1].Foreground = OptionPLChart.list_color[i - 1];
                        }
                    }

                    // 为了每次重画都把BEP位置重置到左边
                    foreach (TextBlock myTextBlock in this.list_text_bep)
                    {
                        myTextBlock.SetValue(Canvas.LeftProperty, DEFAULT_POS_X);
                        myTextBlock.SetValue(Canvas.BottomProperty, 1D);
                    }

                    foreach (TextBlock myTextBlock in this.list_text_prob)
                    {
                        // Neighbouring probability labels alternate between two rows 17 apart,
                        // even indexes on the lower row, so adjacent texts are staggered
                        // vertically.
                        if (this.list_text_prob.IndexOf(myTextBlock) % 2 == 0)
                        {
                            myTextBlock.SetValue(Canvas.TopProperty, this.height / 2 + 17);
                        }
                        else
                        {
                            myTextBlock.SetValue(Canvas.TopProperty, this.height / 2);
                        }
                    }

                    // Probabilities are matched to labels by position: entry i goes to the label
                    // of area i, and labels beyond the returned count are blanked further down.
                    List<double> list_prob = PLCommon.CalcProb(-1);//损益平衡机率
                    decimal Max = Common.list_S.Max();
                    decimal Min = Common.list_S.Min();
                    List<double> list_Pos = new List<double>();

                    for (int i = 0; i < Common.list_bep_price.Count; i++)
                    {
                        list_Pos.Add(0);
                    }

                    foreach (decimal k in Common.list_bep_price)
                    {
                        // IndexOf returns the first match, so a repeated break-even price writes
                        // to the same label and position twice and leaves the later label
                        // untouched.
                        int index = Common.list_bep_price.IndexOf(k);
                        TextBlock tb_bep = list_text_bep[index];
                        TextBlock tb_prob = list_text_prob[index];
                        // Same price-to-x mapping as the areas: with prices 9000 to 10000 and
                        // width 500, a break-even at 9400 lands at x = 200, and the 50-wide label
                        // is centred on it by starting at 175.
                        double x = width * (double)(k - Min) / (double)(Max - Min);
                        list_Pos[index] = x;
                        tb_bep.SetValue(Canvas.LeftProperty, x - tb_bep.Width / 2);
                        tb_bep.Text = Math.Round(k).ToString();
                        
                        // When two break-evens are closer than Common.price_text_length in canvas
                        // units, the later price label is lifted to 15 above the bottom so the two
                        // prices do not overlap.
                        if (index > 0 && ((list_Pos[index] - list_Pos[index - 1]) < Common.price_text_length))
                        {
                            tb_bep.SetValue(Canvas.BottomProperty, 15D);
                        }
                    }

                    for (int i = 0; i < list_prob.Count; i++)
                    {
                        // Probabilities arrive as fractions: 0.1234 with prob_digit 1 shows 12.3%,
                        // and anything that rounds to 0 shows no text at all.
                        double p = Math.Round(list_prob[i] * 100, Common.prob_digit);
                        list_text_prob[i].Text = p == 0 ? "" : (p + "%"); // 设定百分比
                        if (i == 0)
                        {
                            // The first area's label is right-aligned to the first break-even, so
                            // it sits to the left of that line; without one, to the right edge.
                            list_text_prob[i].SetValue(Canvas.RightProperty, list_Pos.Count > 0 ? (width - list_Pos[i]) : 0D);
                        }
                        else if (i == list_prob.Count - 1)
                        {
                            // The last area's label starts at the last break-even and extends
                            // right; middle labels are centred between their two break-evens by
                            // subtracting half the measured text width.
                            list_text_prob[i].SetValue(Canvas.LeftProperty, list_Pos.Last());
                        }
                        else
                        {
                            list_text_prob[i].SetValue(Canvas.LeftProperty, (list_Pos[i - 1] + list_Pos[i]) / 2 - MeasureString(list_text_prob[i]) / 2);
                        }
                    }

                    for (int i = list_prob.Count; i < list_text_prob.Count; i++)
                    {
                        list_text_prob[i].Text = "";
                    }

                    // 避免文本块移出容器范围(align right)
                    if (list_Pos.Count > 0 && (width - list_Pos[0] + MeasureString(list_text_prob[0]) > width))
                    {
                        list_text_prob[0].SetValue(Canvas.RightProperty, width - MeasureString(list_text_prob[0]));
                    }

                    // 避免文本块移出容器范围(align left)
                    if (list_Pos.Count > 0 && (list_Pos.Last() + MeasureString(this.list_text_prob[Common.list_bep_price.Count]) > width))
                    {
                        list_text_prob[Common.list_bep_price.Count].SetValue(Canvas.LeftProperty, width - MeasureString(list_text_prob[Common.list_bep_price.Count]));
                    }

                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        //计算字符串宽度，假设高度不变
        private double MeasureString(TextBlock textBlock)
        {
            // Measures with the label's own text, font family, style, weight, stretch and size
            // under the current UI culture, so the result changes when any of these change.
            var formattedText = new FormattedText(
                textBlock.Text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black);

            return formattedText.Width + 6; // add 6 to offset the width mis-calculated.
        }

    }
   
}
