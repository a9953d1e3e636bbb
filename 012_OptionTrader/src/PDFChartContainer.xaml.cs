/*
 * Hosts the PDF chart and its price scale, and draws a vertical crosshair over the chart while the
 * mouse moves. Framework messages land in OnFrameworkMessageEx, which resets the shared static
 * ranges as needed and then rebuilds the scale and chart. The chart is always rebuilt through
 * AddScale followed by AddChart, and a resize does the same with the last received order list. On
 * mouse move, the X position becomes a price within PLChartContainer's visible range and is
 * snapped to the nearest value in Common.list_S. That price is shown with two normal-distribution
 * probabilities, the crosshair is mirrored on PLChartContainer, and Greeks is asked to
 * recalculate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using System.Drawing.Imaging;

namespace OptionTrader
{
    /// <summary>
    /// PDFChartContainer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PDFChartContainer : UserControl
    {

        /// <summary>
        /// Static handle to the most recently constructed instance, so other classes can reach this
        /// control; each new instance overwrites it.
        /// </summary>
        public static PDFChartContainer self = null;

        /// <summary>
        /// Last order list received through the add message; resize and redraw reuse it, and only
        /// its first element is drawn.
        /// </summary>
        public static List<OrderData> list_orderData = null;
        public static decimal price_interval = 50;

        /// <summary>
        /// Cleared to zero on the clear message and, in the scenario-type-1 path, whenever new
        /// orders arrive.
        /// </summary>
        public static decimal pl_max = 0; //보이고있는 PL 최대치, 타겟가격 찾기 할때 필요함
        public static decimal pl_min = 0; //보이고있는 PL 최소치, 타겟가격 찾기 할때 필요함

        public static decimal price_max = 0;  //보이고있는 price 최대치, 타겟가격 찾기 할떄 ...
        public static decimal price_min = 0; //..

        public static List<Dictionary<decimal, decimal>> list_dict_data = new List<Dictionary<decimal, decimal>>(); //PDF차트 에 사용하는 상하한 데이타 

        /// <summary>
        /// Set to null together with the two offsets below when the clear message arrives.
        /// </summary>
        public static double[] offset_array = new double[2];
        public static double offset_h = 0;
        public static double offset_v = 0;

        /// <summary>
        /// A single chart instance is created on first use and reused afterwards, so its text
        /// blocks must be blanked before each redraw.
        /// </summary>
        OptionPDFChart chart;
        bool isFirstLoad = true; //홈으로 돌아갈경우 차트를 다시그려준다.

        /// <summary>
        /// Zoom factor kept between 1 and 3 by the plus and minus handlers and copied into
        /// PLCommon.multi.
        /// </summary>
        int multi = 1; //확대배율 1,2,3

        public PDFChartContainer()
        {
            this.InitializeComponent();
            self = this;

            this.SizeChanged += new SizeChangedEventHandler(PDFChartContainer_SizeChanged);           //크기 변경시 

            this.Loaded += PDFChartContainer_Loaded;

            myGrid.MouseMove += new System.Windows.Input.MouseEventHandler(myGrid_MouseMove);
            myGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(myGrid_MouseLeave);

            // Each registration lets the framework deliver that group name to
            // OnFrameworkMessageEx, where only the add, redraw-PDF and clear groups have cases and
            // the rest are ignored.
            Func.RegisterMessage(this, "OptionTrader_AddOrderPLChart", false);                  //차트 그림
            Func.RegisterMessage(this, "OptionTrader_ReDrawOrderPLChart", false);                //차트 다시 그림 주문합계창 화살표 클릭시에 사용함
            Func.RegisterMessage(this, "OptionTrader_ChangePLPriceRange", false);          //주문합계창에서 화살표 클릭시에 사용
            Func.RegisterMessage(this, "OptionTrader_DrawScale", false);            //스케일 그림
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset", false);         //스피드 오더 조정버튼 누를때
            Func.RegisterMessage(this, "OptionTrader_ChangePLChartOffset2", false);        //Pal 창에 있는 조정버튼 누를때
            Func.RegisterMessage(this, "OptionTrader_ClearPDFChart", false);              //PDF차트 지워줌
            Func.RegisterMessage(this, "OptionTrader_ReDrawPDFChart", false);             //PDF차트 다시그려줌

            // The plus and minus icons use white images for the Dark theme and black images
            // otherwise, so they stay visible on either background.
            if (Common.strAppExtendedResources == "Dark")
            {
                img_add.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/plus_white.png", ImageFormat.Png, true);
                img_minus.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/minus_white.png", ImageFormat.Png, true);
            }
            else
            {
                img_add.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/plus_black.png", ImageFormat.Png, true);
                img_minus.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/minus_black.png", ImageFormat.Png, true);
            }
        }
        void myGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {

                // Leaving the grid clears the crosshair here and on the PL chart, then asks Greeks
                // to recalculate with true instead of the false passed on mouse move.
                ClearCross();
                PLChartContainer.self.ClearCross();
                //Greeks
                if (Greeks.self != null)
                    Greeks.self.CalcGreeksData(true);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        void myGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The same grid-relative point drives both this chart and the PL chart, so their
                // crosshairs stay aligned.
                Point mousePos1 = e.GetPosition(myGrid);
                DrawCross(mousePos1);
                PLChartContainer.self.DrawCross(mousePos1);
                
                //Price Tick Chart Greeks
                if (Greeks.self != null)
                    Greeks.self.CalcGreeksData(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        public void ClearCross()
        {
            try
            {
                // Hides the three labels and zeroes PL1 to PL4 in OptionPLInfo.infoData, so the
                // info panel shows no values while the mouse is off the chart.
                this.path_cross.Data = Geometry.Parse("");
                this.border1.Visibility = System.Windows.Visibility.Hidden;
                this.border2.Visibility = System.Windows.Visibility.Hidden;
                this.border3.Visibility = System.Windows.Visibility.Hidden;

                //pl 정보 
                OptionPLInfo.infoData.PL1 = 0;
                OptionPLInfo.infoData.PL2 = 0;
                OptionPLInfo.infoData.PL3 = 0;
                OptionPLInfo.infoData.PL4 = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        public void DrawCross(Point currentPos)
        {
            try
            {
                // With no values in Common.list_S, no snapped price exists, so nothing is drawn.
                if (Common.list_S.Count == 0)
                    return;

                Point realPos = Mouse.GetPosition(myGrid);
                
                // myGrid holds the chart only after AddChart has added it, so the loop body runs
                // once when a chart is shown and not at all after a clear.
                foreach (OptionPDFChart oChart in myGrid.Children)
                {

                    // A zero width would divide by zero in the price mapping below.
                    if (myGrid.ActualWidth == 0)
                        return;

                    // Maps X linearly onto PLChartContainer's price range: with a range of 100 to
                    // 200 and X at 150 of a 600-pixel width, price = 100 × 0.25 + 100 = 125.
                    decimal price = (PLChartContainer.price_max - PLChartContainer.price_min) * (decimal)(realPos.X / myGrid.ActualWidth) + PLChartContainer.price_min;
                    // Picks the list_S value closest to the mapped price: for 125 and values 120,
                    // 127.5 and 130, the distances are 5, 2.5 and 5, so 127.5 is chosen.
                    decimal price2 = Common.list_S.OrderBy(item => Math.Abs(price - item)).First();

                    string geo = " M " + realPos.X + " 0 " + " L " + realPos.X + " " + myGrid.ActualHeight;
                    path_cross.Data = Geometry.Parse(geo);

                    // cdfN is the normal CDF of PLCommon.D2 at the snapped price; the two labels
                    // split it into the complement (1 − cdfN) and cdfN as percentages.
                    double cdfN = PLCommon.normal.CDF(PLCommon.D2(price2, PLCommon.m_sigma, -1));

                    text_prob1.Text = Math.Round((1 - cdfN) * 100, Common.prob_digit) + "%";
                    text_prob2.Text = Math.Round((cdfN) * 100, Common.prob_digit) + "%";
                    text_price2.Text = Math.Round(price2, PLCommon.digit_len, MidpointRounding.AwayFromZero).ToString();

                    // border1 is anchored by its right edge at the cursor and border2 by its left
                    // edge, so they sit on opposite sides of the vertical line.
                    Canvas.SetTop(border1, 3);
                    Canvas.SetRight(border1, myGrid.ActualWidth - currentPos.X);
                    Canvas.SetTop(border2, 3);
                    Canvas.SetLeft(border2, currentPos.X);

                    border1.Visibility = System.Windows.Visibility.Visible;
                    border2.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        void PDFChartContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag makes the tab restore and the SelectionChanged subscription happen
                // once, so later Loaded events do not attach the handler again.
                if (this.isFirstLoad)
                {
                    //이전에 보던 선물 index 설정하고 tab control selectionchanged 이벤트 잡는다.
                    string indexStr = Func.GetAppCommonProperty("TabControlSelectIndex", "0").ToString();
                    int index = 0;
                    // When parsing fails, TryParse leaves index at 0, so the first tab is used.
                    int.TryParse(indexStr, out index);
                    if(Prop.MainPage.FindName("tabControl1") is TabControl tabControl)
                    {
                        // The stored index is applied only when it is within the tab count, so a
                        // saved index beyond the current tabs is ignored.
                        if (tabControl.Items.Count - 1 >= index)
                            tabControl.SelectedIndex = index;

                        tabControl.SelectionChanged += tabControl_SelectionChanged;
                    }
                }

                this.isFirstLoad = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //선물코드 전환시에 index를 저장해 둔다. 홈으로 다시 돌아올경우 이전에 본 선물을 보여줌
            try
            {
                // Saves the new tab index as an app property, which the first Loaded event reads
                // back.
                if (sender is TabControl tabControl)
                    Func.SetAppCommonProperty("TabControlSelectIndex", tabControl.SelectedIndex.ToString(), false, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        void PDFChartContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            try
            {
                // A resize rebuilds the scale and the chart from the last order list, then
                // refreshes the target price display.
                AddScale();
                AddChart(list_orderData);
                this.targetPrice.ShowTargetPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        //메세지 받을 함수
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Messages without a group cannot be matched to a case, so they are dropped.
            if (Group == null)
                return;

            try
            {
                switch (Group.ToString())
                {
                    case "OptionTrader_AddOrderPLChart":
                        // The chart data is cleared before the new list is taken from MsgData; a
                        // message carrying something other than a List<OrderData> leaves
                        // list_orderData null, and the chart is then left off the grid.
                        list_dict_data.Clear();
                        list_orderData = MsgData as List<OrderData>;
                        
                        if (Common.scenarioType == 1)
                        {
                            pl_max = 0;
                            pl_min = 0;
                        }
                        else
                        {
                            if (list_orderData == null || list_orderData.Count == 0 || list_dict_data.Count == 0)
                            {
                                pl_max = 0;
                                pl_min = 0;
                            }
                        }

                        AddScale();
                        AddChart(list_orderData);
                        break;
                    case "OptionTrader_ReDrawPDFChart":
                        AddScale();
                        AddChart(list_orderData);
                        break;
                    case "OptionTrader_ClearPDFChart":
                        // Clearing resets every shared range and offset, then calls AddChart with
                        // null, which only empties the grid.
                        pl_max = 0;
                        pl_min = 0;
                        price_max = 0;
                        price_min = 0;
                        list_dict_data.Clear();

                        offset_array = null;
                        offset_h = 0;
                        offset_v = 0;
                        
                        AddScale();
                        AddChart(null);
                        
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        void AddScale()
        {
            try
            {
                // Only one ScaleChart is created; after that the same instance is cleared, so
                // scaleGrid keeps exactly one child.
                if (this.scaleGrid.Children.Count == 0)
                {
                    ScaleChart scaleChart = new ScaleChart(1);

                    this.scaleGrid.Children.Add(scaleChart);
                }
                else
                {
                    (this.scaleGrid.Children[0] as ScaleChart).ClearData();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        void AddChart(List<OrderData> list)
        {

            try
            {
                // The grid is emptied first, so a null or empty list leaves the chart area blank
                // and DrawCross finds no chart.
                this.myGrid.Children.Clear();

                if (list != null && list.Count > 0)
                {
                    if (chart == null)
                    {
                        chart = new OptionPDFChart();
                    }
                    else
                    {
                        // The reused chart keeps its old break-even and probability text until
                        // these loops blank it.
                        foreach(System.Windows.Controls.TextBlock item in this.chart.list_text_bep)
                        {
                            item.Text = "";
                        }
                        foreach (TextBlock item in this.chart.list_text_prob)
                        {
                            item.Text = "";
                        }
                    }

                    // Only the first order in the list is handed to the chart.
                    this.chart.orderData = list[0];

                    this.myGrid.Children.Add(chart);

                    chart.DoDraw();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void img_add_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Zoom in stops at 3x; the label, PLCommon.multi and a redraw message naming both the
            // PDF and order PL redraw groups are updated together.
            if (multi >= 3) return;
            multi++;
            textBlock_scale.Text = multi + "x";
            PLCommon.multi = multi;
            Func.SendMessage(this, MessageType.Framework, "OptionTrader_ReDrawPDFChart", "OptionTrader_ReDrawOrderPLChart");
        }

        private void img_minus_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Zoom out stops at 1x and updates the label, PLCommon.multi and the charts in the
            // same way as zoom in.
            if (multi <= 1) return;
            multi--;
            textBlock_scale.Text = multi + "x";
            PLCommon.multi = multi;
            Func.SendMessage(this, MessageType.Framework, "OptionTrader_ReDrawPDFChart", "OptionTrader_ReDrawOrderPLChart");
        }
    }
}
