/*
 * Shows a marker with the underlying's trading price and places it horizontally on its chart
 * canvas. With neither parent set, it maps Common.target_price_underlying linearly across
 * PLChartContainer's price range. With a MaximumPainChart or IVChart parent, it finds the strike
 * slot holding the at-the-money price and interpolates within that slot. Each of the three
 * registered messages re-runs the placement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;

namespace OptionTrader
{
    /// <summary>
    /// TargetPrice.xaml 的互動邏輯
    /// </summary>
    public partial class TargetPrice : UserControl
    {
        /// <summary>
        /// Whichever of these is set selects slot-based placement and decides the slot width; both
        /// null means price-range placement.
        /// </summary>
        public MaximumPainChart parent = null;
        public IVChart parent2 = null;

        public TargetPrice()
        {
            InitializeComponent();

            // The text follows TradingPrice_Underlying on Common.target through data binding,
            // independent of placement.
            Binding b1 = new Binding("TradingPrice_Underlying");
            b1.Source = Common.target;
            this.text_targetPrice.SetBinding(TextBlock.TextProperty, b1);


            // Pinned 1 px above the bottom of its parent canvas; only Left changes afterwards.
            Canvas.SetBottom(this, 1);

            Func.RegisterMessage(this, "OptionTrader_SetATM");
            Func.RegisterMessage(this, "OptionTrader_CreatePDFChart");
            Func.RegisterMessage(this, "OptionTrader_ShowTargetPrice");
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OptionTrader_SetATM")
            {
                ShowTargetPrice();
            }
            else if (Group.ToString() == "OptionTrader_CreatePDFChart")
            {
                ShowTargetPrice();
            }
            else if (Group.ToString() == "OptionTrader_ShowTargetPrice")
            {
                ShowTargetPrice();
            }
        }

        public void ShowTargetPrice()
        {
            try
            {
                //當ATM中央目標價有正確找到時，才會顯示目標目標價河馬
                if ((!(this.parent != null || this.parent2 != null)))
                {
                    if (Common.target_price_underlying != 0 && PLChartContainer.price_min != 0 && PLChartContainer.price_max != 0)
                    {
                        border_targetPrice.Visibility = Visibility.Visible;
                        decimal rangeMin = PLChartContainer.price_min;
                        decimal rangeMax = PLChartContainer.price_max;
                        Canvas c = this.Parent as Canvas;
                        if (c != null)
                        {
                            // Linear map: min 100, max 200 and price 150 on an 800 px canvas give
                            // 400, then half the marker width is subtracted to centre it.
                            double SetX = c.ActualWidth * (double)(Common.target_price_underlying - rangeMin) / (double)(rangeMax - rangeMin);
                            Canvas.SetLeft(this, SetX - (border_targetPrice.Width / 2));
                        }
                    }
                }
                else
                {
                    decimal findATMPrice = 0;

                    // ATMPriceType 0 uses the underlying price; otherwise target_price is used,
                    // falling back to target_price_future when it is zero. A zero result leaves
                    // the marker as it was.
                    if (Common.ATMPriceType == 0)
                    {
                        findATMPrice = Common.target_price_underlying;
                    }
                    else
                    {
                        if (Common.target_price != 0)
                        {
                            findATMPrice = Common.target_price;
                        }
                        else if (Common.target_price_future != 0)
                        {
                            findATMPrice = Common.target_price_future;
                        }
                    }

                    if (findATMPrice != 0)
                    {
                        border_targetPrice.Visibility = Visibility.Visible;
                        int IndexOfList = -1;
                        decimal gapA = 0;
                        decimal gapB = 0;

                        //找出目標價在start、target哪個格子裡
                        for (int i = 0; i < Common.list_price.Count; ++i)
                        {
                            // An exact match records its index and the scan continues; a price
                            // strictly between two neighbours records the lower index with gapA
                            // and gapB and stops the scan.
                            if (Common.list_price[i] == findATMPrice)
                            {
                                IndexOfList = i;
                            }
                            else if (i != Common.list_price.Count - 1)
                            {
                                decimal star = Common.list_price[i];
                                decimal target = Common.list_price[i + 1];
                                if (star < findATMPrice && findATMPrice < target)
                                {
                                    IndexOfList = i;
                                    gapA = findATMPrice - star;
                                    gapB = target - star;
                                    break;
                                }
                            }
                        }

                        //找出每個格子的寬，然後計算出目標價X的位置
                        double widthPer = 0;
                        // For the slot width, a MaximumPainChart parent divides by the strike
                        // count and an IVChart parent by one less.
                        if (this.parent != null)
                        {
                            widthPer = this.parent.canvas_middle.ActualWidth/Common.list_price.Count;
                        }
                        else if (this.parent2 != null)
                        {
                            widthPer = this.parent2.canvas_middle.ActualWidth / (Common.list_price.Count-1);
                        }

                        double setX = 0;
                        if (IndexOfList >= 0)
                        {
                            if (gapA > 0 && gapB > 0)
                            {
                                // Slot centre plus the fractional position: prices 100, 110, 120,
                                // ATM 115 and 100 px slots give 50 + 100 + 0.5 * 100 = 200.
                                setX = widthPer/2 + widthPer*IndexOfList + (double) (gapA/gapB)*widthPer;
                            }
                            else
                            {
                                setX = widthPer/2 + widthPer*IndexOfList;
                            }
                        }
                        else
                        {
                            // If no slot is found, -100 puts the marker left of the canvas.
                            setX = -100;
                        }

                        Canvas.SetLeft(this, setX - (border_targetPrice.Width / 2));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
