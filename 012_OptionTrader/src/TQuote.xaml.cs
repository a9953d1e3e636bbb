/*
 * Builds an option quote board from three side-by-side DataGrids: strike prices in the middle,
 * calls and puts on either side. Each grid is bound to a sorted ListCollectionView over shared
 * collections in Common, so sorting never reorders the underlying lists. Double-clicking a call or
 * put cell opens an order box priced either from the clicked price cell or from CalcMidPrice,
 * which snaps the bid/ask midpoint to a tick using the last trade. Right-clicking a row stores it
 * in temp_option_data, and ChangeMenuItem reads that field when the menu opens to enable, disable
 * or hide items. The call and put scroll viewers follow each other horizontally, either mirrored
 * or in step; enableScrollSync keeps one viewer's move from bouncing back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections;
using System.Windows.Input;
using System.Windows.Threading;
using Order;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

using QuasaVan;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Point = System.Windows.Point;

namespace OptionTrader
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯   
    /// </summary>
    public partial class TQuote : UserControl
    {
        #region 宣告
        /// <summary>
        /// Last ActualWidth of scrollViewer_Call seen by the deferred size handler. Starting at 0
        /// means the first idle pass after layout gives a different width, so
        /// SetScrollBarVisibility runs once at start-up.
        /// </summary>
        double width_old = 0;
        /// <summary>
        /// Option row under the last right-click on the call or put grid. It is null after a
        /// right-click on the price grid, on a header or outside any row. ChangeMenuItem uses null
        /// to disable the menu items tagged "3" to "8".
        /// </summary>
        OptionData temp_option_data = null;
        public bool noDisableCheckBox = false;
        /// <summary>
        /// "1" by default; the constructor overwrites it from the ColumnSync app property. "0"
        /// makes both scroll handlers return at once, so the two side grids scroll independently.
        /// </summary>
        public string ColumnSync = "1";
        /// <summary>
        /// "1" mirrors the scroll: the other side's offset becomes its scrollable width minus this
        /// side's offset. Any other value copies the offset unchanged. It is overwritten from the
        /// ColumnSymmetry app property in the constructor.
        /// </summary>
        public string ColumnSymmetry = "1";
        /// <summary>
        /// Re-entrancy guard for the two scroll handlers. It is cleared before one handler moves
        /// the other viewer and set again only at ApplicationIdle, so the ScrollChanged raised by
        /// that move is ignored instead of moving the first viewer back.
        /// </summary>
        bool enableScrollSync = true;
        System.Threading.Timer timer_UpdatePositionValue = null;
        System.Threading.Timer timer_UpdateWorkBuySellQty = null;
        private String GreeksList = "";
        private bool first_time_quote_coming = true;
        private Queue<string> queue_UpdatePositionValue = new Queue<string>();
        private Queue<string> queue_UpdateWorkBuySellQty = new Queue<string>();
        #endregion

        #region 初始化
        public TQuote()
        {
            // Must run first: every grid, border and scroll viewer used below is created by the
            // XAML load.
            InitializeComponent();
            self = this;

            // All three grids get the same font size so the middle price rows keep the same height
            // as the call and put rows beside them.
            dataGrid_Price.FontSize = fontsize;   
            dataGrid_Call.FontSize = fontsize;     
            dataGrid_Put.FontSize = fontsize;

            // ShowSetPRIADJ comes from UserSetting.ini under the app root, defaulting to "1". The
            // other settings here come from the shared app properties instead.
            string FilePath = Prop.AppRootPath + "UserSetting.ini";
            Common.ShowSetPRIADJ = QuasaVan.Util.ReadString("OptionTrader", "ShowSetPRIADJ", "1", FilePath, "utf-8", 1024);
            // "1" gives ascending and "2" descending. Any other value adds no SortDescription, so
            // the rows keep the order of the source collections.
            string StrikePriceSortType = Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();
            Common.BarValueShowHide = Func.GetAppCommonProperty("TQuoteBarValueShowHide", "1").ToString();
            Common.UpdateChangeColor = Func.GetAppCommonProperty("TQuoteUpdateChangeColor", "0").ToString();

            // Each view wraps a shared collection. The price grid's rows come from priceDatas,
            // while its DataContext is Common.enddata, which header bindings can use separately
            // from the rows.
            view1 = new ListCollectionView(Common.priceDatas);   
            this.dataGrid_Price.ItemsSource = view1;
            this.dataGrid_Price.DataContext = Common.enddata;

            view2 = new ListCollectionView(Common.optionDatasCall);
            this.dataGrid_Call.ItemsSource = view2;

            view3 = new ListCollectionView(Common.optionDatasPut);
            this.dataGrid_Put.ItemsSource = view3;

            // All three views get the same direction; Price in the middle grid and StrikePrice on
            // the sides. This is what keeps a strike's price row level with its call and put rows,
            // as long as the collections hold matching strikes.
            if (StrikePriceSortType == "1")//昇冪
            {
                view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
            }
            if (StrikePriceSortType == "2")//降冪
            {
                view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
            }

            // The call and put borders share one left-click handler; the handler can tell the two
            // apart through sender.
            this.border_Call.MouseLeftButtonDown += new MouseButtonEventHandler(border_CallPut_MouseLeftButtonDown);
            this.border_Put.MouseLeftButtonDown += new MouseButtonEventHandler(border_CallPut_MouseLeftButtonDown);

            // Selection changes on each grid go to that grid's own handler. The handlers are
            // written elsewhere in this partial class.
            this.dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
            this.dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
            this.dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);

            // On the price grid, left button up over the header at DisplayIndex 3 jumps to the
            // at-the-money row.
            this.dataGrid_Price.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Price_MouseLeftButtonUp);
            this.dataGrid_Call.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Call_MouseLeftButtonUp);
            this.dataGrid_Put.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Put_MouseLeftButtonUp);

            // The right-button-up handlers record which option row was clicked. The
            // ContextMenuOpening handlers then rebuild the menu state from that record.
            this.dataGrid_Price.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Price_MouseRightButtonUp);
            this.dataGrid_Call.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Call_MouseRightButtonUp);
            this.dataGrid_Put.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Put_MouseRightButtonUp);
            this.dataGrid_Price.ContextMenuOpening += new ContextMenuEventHandler(dataGrid_Price_ContextMenuOpening);
            this.dataGrid_Call.ContextMenuOpening += new ContextMenuEventHandler(dataGrid_Call_ContextMenuOpening);
            this.dataGrid_Put.ContextMenuOpening += new ContextMenuEventHandler(dataGrid_Put_ContextMenuOpening);

            // Only the call and put grids take double-clicks. A cell opens an order box, while a
            // column header opens the settings window.
            this.dataGrid_Call.MouseDoubleClick += new MouseButtonEventHandler(CallDataGrid_MouseDoubleClick);
            this.dataGrid_Put.MouseDoubleClick += new MouseButtonEventHandler(PutDataGrid_MouseDoubleClick);

            // Horizontal scroll sync between the two side grids; see the ColumnSync and
            // ColumnSymmetry fields.
            scrollViewer_Call.ScrollChanged += new ScrollChangedEventHandler(scrollViewer_Call_ScrollChanged);
            scrollViewer_Put.ScrollChanged += new ScrollChangedEventHandler(scrollViewer_Put_ScrollChanged);

            // Size changes are handled at idle priority inside the handler so that ActualWidth is
            // final when it is read.
            this.SizeChanged += new SizeChangedEventHandler(TQuote_SizeChanged);
            this.Loaded += new RoutedEventHandler(TQuote_Loaded);

            // These reads replace the field defaults of "1". The scroll handlers read the fields
            // on every event, so a later change to them takes effect at once.
            ColumnSync = Func.GetAppCommonProperty("ColumnSync", "1").ToString();
            ColumnSymmetry = Func.GetAppCommonProperty("ColumnSymmetry", "1").ToString();
            Common.BarValuePropertyName = Func.GetAppCommonProperty("BarValuePropertyName", "").ToString();

                       
            // Subscribes this control to each named message. The names must match the senders'
            // strings exactly, because an unmatched name is simply never delivered here.
            Func.RegisterMessage(this, "OptionTrader_AddOrderToTQuote", false);
            Func.RegisterMessage(this, "OptionTrader_DeleteOrder", false);
            Func.RegisterMessage(this, "OptionTrader_DeleteAllOrder", false);
            Func.RegisterMessage(this, "OptionTrader_UnSubSymbols", false);
            Func.RegisterMessage(this, "OptionTrader_EnableBuySell", false);
            Func.RegisterMessage(this, "OptionTrader_DisableBuySell", false);
            Func.RegisterMessage(this, "OptionTrader_SetATM", false);

            Func.RegisterMessage(this, "OptionTrader_ChangeBarValue", false);
            Func.RegisterMessage(this, "OptionTrader_ClearBarValue", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeStrikePriceSort", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeColumnShowHide", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeFontSize", false);
            Func.RegisterMessage(this, "OrderManager_UpdatePosition", false);
            Func.RegisterMessage(this, "OptionTrader_UpdateHV_W26", false);
            Func.RegisterMessage(this, "OptionTrader_ResetToDefault", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeHeaderEndDate", false);
            Func.RegisterMessage(this, "ChangeStyle", false);
            Func.RegisterMessage(this, "OptionTrader_TQuoteClassificationsUpdate", false);
            Func.RegisterMessage(this, "OptionTrader_ChangeExchange", false); 

            Func.RegisterMessage(this, "OrderManager_UpdateWorkBuySellQty", false);
            Func.RegisterMessage(this, "OptionTrader_UpdateWorkBuySellQty", false);            
        }

        #endregion     

        #region 顯示OrderBox
        /// <summary>
        /// Works out an order price from a quote. It returns the bid/ask midpoint when that lands
        /// on a price GetPriceByTick returns. Otherwise it returns a neighbouring price picked by
        /// closeness to the last trade. It returns "-" if anything throws. Unparsable Bid, Ask or
        /// TradingPrice strings count as 0.
        /// </summary>
        string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
        {
            string ReturnMidPrice = "-";

            try
            {                
                decimal last_dec = 0;
                decimal bid_dec = 0;
                decimal ask_dec = 0;
                decimal mid_dec = 0;

                decimal.TryParse(TradingPrice, out last_dec);
                decimal.TryParse(Bid, out bid_dec);
                decimal.TryParse(Ask, out ask_dec);

                // The plain average, which is not yet aligned to a tick. For example, bid 10.0 and
                // ask 10.5 give 10.25.
                mid_dec = (bid_dec + ask_dec) / 2;

                decimal tick_size = 0;

                // If TickSize does not parse, tick_size stays 0 and an error is logged. The
                // division that follows then throws DivideByZeroException, and the catch leaves
                // the result as "-".
                string _TickSize = QuasaVan.Util.GetInstrumentInfo(Symbol).TickSize;
                if (!decimal.TryParse(_TickSize, out tick_size))
                {
                    decimal.TryParse(_TickSize, out tick_size);

                    Func.SystemLogger(LogStatus.ERR, this, new string[] { "TickSize error!! symbol=" + Symbol });
                }

                // The casts truncate toward zero. With tick 0.1, mid 10.25 gives 102 and bid 10.0
                // gives 100, so high_tick = 2. That is the whole number of ticks from the bid up
                // to the midpoint.
                int tick_mid = (int)(mid_dec / tick_size);
                int tick_bid = (int)(bid_dec / tick_size);                

                decimal high_dec = 0;
                decimal low_dec = 0;

                int high_tick = tick_mid - tick_bid;
                int i = 0;
                do
                {
                    i++;
                    // Two candidate prices: the one GetPriceByTick gives for high_tick ticks from
                    // the bid, and the one for one tick more. The midpoint is compared against
                    // this pair.
                    high_dec = QuasaVan.Util.GetPriceByTick(Symbol, bid_dec, high_tick);
                    low_dec = QuasaVan.Util.GetPriceByTick(Symbol, bid_dec, high_tick + 1);

                    // If either candidate equals the midpoint exactly, the midpoint is already a
                    // valid price and is returned as is.
                    if (high_dec == mid_dec)
                    {                        
                        ReturnMidPrice = mid_dec.ToString();
                        break;
                    }
                    else if (low_dec == mid_dec)
                    {                        
                        ReturnMidPrice = mid_dec.ToString();
                        break;
                    }
                    else if (high_dec > mid_dec)
                    {
                        decimal bid_diff_last_abs = 0;
                        decimal high_diff_last_abs = 0;

                        bid_diff_last_abs = Math.Abs(bid_dec - last_dec);
                        high_diff_last_abs = Math.Abs(high_dec - last_dec);

                        if (bid_diff_last_abs > high_diff_last_abs)//高過Mid價
                        {                          
                            ReturnMidPrice = high_dec.ToString();
                            break;
                        }
                        else
                        {                            
                            ReturnMidPrice = bid_dec.ToString();
                            break;
                        }
                    }
                    else if (low_dec < mid_dec)
                    {
                        decimal ask_diff_last_abs = 0;
                        decimal low_diff_last_abs = 0;

                        ask_diff_last_abs = Math.Abs(ask_dec - last_dec);
                        low_diff_last_abs = Math.Abs(low_dec - last_dec);

                        if (ask_diff_last_abs > low_diff_last_abs)//低過Mid價
                        {                            
                            ReturnMidPrice = low_dec.ToString();
                            break;
                        }
                        else
                        {                            
                            ReturnMidPrice = ask_dec.ToString();
                            break;
                        }
                    }
                    else if(high_dec < mid_dec && low_dec > mid_dec)//兩個都不是，最接近的一個
                    {
                        decimal high_diff_last_abs = 0;
                        decimal low_diff_last_abs = 0;

                        high_diff_last_abs = Math.Abs(high_dec - last_dec);
                        low_diff_last_abs = Math.Abs(low_dec - last_dec);

                        if (high_diff_last_abs > low_diff_last_abs)
                        {                            
                            ReturnMidPrice = low_dec.ToString();
                            break;
                        }
                        else
                        {                            
                            ReturnMidPrice = high_dec.ToString();
                            break;
                        }
                    }
                    high_tick = high_tick + 1;
                }
                while (high_dec <= ask_dec && i < 10);

            }
            catch (Exception ex)
            {
                // Any exception, such as a zero tick size or a failed instrument lookup, is logged
                // as FATAL, and the "-" set at the start is returned.
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return ReturnMidPrice;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// A header opens the settings window. A cell opens the order box for the selected call
        /// row.
        /// </summary>
        private void CallDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource; 

                bool isDCH = false;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                } 

                if (obj != null)
                { 
                    if (obj is DataGridColumnHeader)
                    {
                        ShowSettingWindow();
                        isDCH = true;
                    }
                }


                if (!isDCH)
                {
                    if (obj != null)
                    {
                        bool Is_Mid = false;

                        int SelectedIndex = dataGrid_Call.SelectedIndex;
                        double tryDouble;
                        var xCellInfo = dataGrid_Call.CurrentCell;                        

                        string Price = "";
                        OptionData opt = null;
                        // Columns whose header contains 价 are treated as price columns. Any other
                        // column falls back to the computed mid price.
                        if (dataGrid_Call.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                        {
                            // Reads the cell's displayed value without knowing which property the
                            // column shows. It applies the column's own Binding to the Tag of a
                            // throwaway FrameworkElement whose DataContext is the row item. Only
                            // bound columns can be read this way; template columns leave Price
                            // empty.
                            var xBoundColumn = xCellInfo.Column as DataGridBoundColumn;
                            if (xBoundColumn != null)
                            {
                                var xBinding = xBoundColumn.Binding;
                                FrameworkElement xFElement = new FrameworkElement
                                {
                                    DataContext = xCellInfo.Item
                                };
                                BindingOperations.SetBinding(xFElement, FrameworkElement.TagProperty, xBinding);
                                Price = xFElement.Tag.ToString();
                                // A blank or non-numeric cell, such as a placeholder, clears
                                // Price, so the mid price is used instead.
                                if (!double.TryParse(Price, out tryDouble))
                                {
                                    Price = "";
                                }
                            }

                            if (string.IsNullOrWhiteSpace(Price))
                            {
                                Is_Mid = true;
                            }
                        }
                        else
                        {
                            Is_Mid = true;
                        }

                        // The option comes from the grid's SelectedItem, not from the cell under
                        // the pointer. The order box below reads opt.Symbol, so this relies on a
                        // row being selected by the double-click.
                        if (SelectedIndex >= 0)
                        {
                            opt = dataGrid_Call.SelectedItem as OptionData;

                            if (Is_Mid)
                            {                                
                                Price = CalcMidPrice(opt.Symbol, opt.Bid, opt.Ask, opt.TradingPrice);                                
                            }
                        }                       
                                                
                        // Price is either the clicked price cell's text or the CalcMidPrice
                        // result, which may be "-".
                        Common.ShowOrderBox(opt.Symbol, 0, 0, 2, Price);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Same flow as the call handler, run against dataGrid_Put. A header opens settings; a cell
        /// opens the order box with the clicked price or the mid price of the selected put.
        /// </summary>
        private void PutDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                bool isDCH = false;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj != null)
                {
                    if (obj is DataGridColumnHeader)
                    {
                        ShowSettingWindow();
                        isDCH = true;
                    }
                }


                if (!isDCH)
                {
                    if (obj != null)
                    {
                        bool Is_Mid = false;

                        int SelectedIndex = dataGrid_Put.SelectedIndex;
                        double tryDouble;
                        var xCellInfo = dataGrid_Put.CurrentCell;

                        string Price = "";
                        OptionData opt = null;
                        // Same 价 header test as on the call side. Because the header text decides
                        // whether a column counts as a price column, renaming a header changes how
                        // an order is priced.
                        if (dataGrid_Put.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                        {
                            var xBoundColumn = xCellInfo.Column as DataGridBoundColumn;
                            if (xBoundColumn != null)
                            {
                                var xBinding = xBoundColumn.Binding;
                                FrameworkElement xFElement = new FrameworkElement
                                {
                                    DataContext = xCellInfo.Item
                                };
                                BindingOperations.SetBinding(xFElement, FrameworkElement.TagProperty, xBinding);
                                Price = xFElement.Tag.ToString();
                                if (!double.TryParse(Price, out tryDouble))
                                {
                                    Price = "";
                                }
                            }

                            if (string.IsNullOrWhiteSpace(Price))
                            {
                                Is_Mid = true;
                            }
                        }
                        else
                        {
                            Is_Mid = true;
                        }

                        if (SelectedIndex >= 0)
                        {
                            opt = dataGrid_Put.SelectedItem as OptionData;

                            if (Is_Mid)
                            {
                                Price = CalcMidPrice(opt.Symbol,opt.Bid, opt.Ask, opt.TradingPrice);
                            }
                        }
                        
                        Common.ShowOrderBox(opt.Symbol, 0, 0, 2, Price);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region SizeChange
        /// <summary>
        /// SizeChanged can fire many times during a resize. Deferring to ApplicationIdle reads the
        /// width after layout has settled, and width_old makes SetScrollBarVisibility run only when
        /// the call viewer's width has actually changed.
        /// </summary>
        private void TQuote_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
            {
                try
                {
                    if (width_old != scrollViewer_Call.ActualWidth)//代表寬度改變
                    {
                        width_old = scrollViewer_Call.ActualWidth;

                        SetScrollBarVisibility();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
            
        }
        #endregion

        #region 欄寬連動
        /// <summary>
        /// Moves the call viewer to follow a horizontal scroll of the put viewer. Because
        /// ColumnSync "0" returns here, the branches below marked as not linked run only when
        /// ColumnSync is something other than "0" or "1".
        /// </summary>
        private void scrollViewer_Put_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (ColumnSync == "0")
                {
                    return;
                }

                // Vertical-only scrolls and extent changes report HorizontalChange 0 and are
                // ignored, so they never move the other side.
                if (e.HorizontalChange == 0)
                {
                    return;
                }

                if (!enableScrollSync)
                {
                    return;
                }

                // Cleared before the call viewer is moved. That move raises
                // scrollViewer_Call_ScrollChanged, which sees the guard and returns instead of
                // scrolling the put side back.
                enableScrollSync = false;

                //如果鏡像且連動
                if (ColumnSymmetry == "1")
                {
                    if (ColumnSync == "1")
                    {
                        // Mirrored: when the put viewer reaches its right end, the call viewer
                        // goes to its left end. Otherwise the offset is reflected. For example,
                        // put offset 100 with a call scrollable width of 300 sets the call offset
                        // to 200.
                        if (scrollViewer_Put.ScrollableWidth == e.HorizontalOffset)
                        {
                            scrollViewer_Call.ScrollToLeftEnd();
                        }
                        else
                        {
                            scrollViewer_Call.ScrollToHorizontalOffset((scrollViewer_Call.ScrollableWidth - e.HorizontalOffset));
                        }
                    }
                    else//鏡像不連動
                    {
                        scrollViewer_Call.ScrollToHorizontalOffset((scrollViewer_Call.ScrollableWidth - e.HorizontalOffset));
                    }                    
                }
                else//不鏡像 且連動
                {
                    if (ColumnSync == "1")//如果連動
                    {
                        // In step: the put viewer's right end sends the call viewer to its own
                        // right end. This still lines up when the two scrollable widths differ.
                        // Otherwise the same offset is copied across.
                        if (scrollViewer_Put.ScrollableWidth == e.HorizontalOffset)
                        {
                            scrollViewer_Call.ScrollToRightEnd();
                        }
                        else
                        {
                            scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
                        }
                    }
                    else//不連動
                    {
                        scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
                    }
                }

                // The guard is restored at idle priority, after the ScrollChanged raised by the
                // move above has been handled.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        enableScrollSync = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Mirror image of the put handler: the put viewer follows the call viewer, using the same
        /// guard and the same reflect-or-copy rules.
        /// </summary>
        private void scrollViewer_Call_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (ColumnSync == "0")
                {
                    return;
                }

                if (e.HorizontalChange == 0)
                {
                    return;
                }

                if (!enableScrollSync)
                {
                    return;
                }

                enableScrollSync = false;

                //如果鏡像且連動
                if (ColumnSymmetry == "1")
                {
                    if (ColumnSync == "1")
                    {
                        // Mirrored: the call viewer's right end maps to the put viewer's left end.
                        // Otherwise the put offset becomes its scrollable width minus the call
                        // offset.
                        if (scrollViewer_Call.ScrollableWidth == e.HorizontalOffset)
                        {
                            scrollViewer_Put.ScrollToLeftEnd();
                        }
                        else
                        {
                            scrollViewer_Put.ScrollToHorizontalOffset((scrollViewer_Put.ScrollableWidth - e.HorizontalOffset));
                        }
                    }
                    else//鏡像不連動
                    {
                        scrollViewer_Put.ScrollToHorizontalOffset((scrollViewer_Put.ScrollableWidth - e.HorizontalOffset));
                    }                    
                }
                else//不鏡像 且連動
                {
                    if (ColumnSync == "1")//如果連動
                    {
                        // In step: the right end maps to the right end, and any other offset is
                        // copied directly.
                        if (scrollViewer_Call.ScrollableWidth == e.HorizontalOffset)
                        {
                            scrollViewer_Put.ScrollToRightEnd();
                        }
                        else
                        {
                            scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
                        }
                    }
                    else//不連動
                    {
                        scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
                    }
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        enableScrollSync = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region 右鍵menuitem Open
        /// <summary>
        /// Called on ContextMenuOpening for each grid. It reads temp_option_data, which the
        /// right-button-up handlers set from the clicked row, and it addresses menu entries by
        /// fixed position and Tag. Reordering the XAML menu changes which entries these indexes
        /// hit.
        /// </summary>
        private void ChangeMenuItem(DataGrid dataGrid)
        {
            try
            {
                // Position 4 is expected to be a Separator. If it is something else, the as cast
                // gives null and the separator step is skipped.
                Separator spr = dataGrid.ContextMenu.Items[4] as Separator;
                if (spr != null)
                {
                    // With scenarioType 1, the separator and the items tagged "7" and "8" are
                    // hidden. Any other value shows them again, since the same menu object is
                    // reused on every opening.
                    if (Common.scenarioType == 1)
                    {
                        spr.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spr.Visibility = Visibility.Visible;
                    }
                }

                // On the price grid, the first two entries are always collapsed, whatever the
                // scenario or selection.
                if (dataGrid == dataGrid_Price)
                {
                    MenuItem add_symbol = dataGrid.ContextMenu.Items[0] as MenuItem;
                    if (add_symbol != null)
                    {
                        add_symbol.Visibility = Visibility.Collapsed;
                    }

                    MenuItem del_symbol = dataGrid.ContextMenu.Items[1] as MenuItem;
                    if (del_symbol != null)
                    {
                        del_symbol.Visibility = Visibility.Collapsed;
                    }
                }

                foreach (object obj in dataGrid.ContextMenu.Items)
                {
                    MenuItem mi = obj as MenuItem;
                    if (mi != null)
                    {
                        if (Common.scenarioType == 1)
                        {
                            if (mi.Tag != null && (mi.Tag.ToString() == "7" || mi.Tag.ToString() == "8"))
                            {
                                mi.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (mi.Tag != null)
                            {
                                if (mi.Tag.ToString() == "7" || mi.Tag.ToString() == "8")
                                {
                                    mi.Visibility = Visibility.Visible;
                                }
                            }
                        }

                        // With no option row recorded, the items tagged "3" to "8" are disabled
                        // and every other item is left unchanged.
                        if (temp_option_data == null)
                        {                            
                            if (mi.Tag != null && (mi.Tag.ToString() == "3" || mi.Tag.ToString() == "4" || mi.Tag.ToString() == "5" || mi.Tag.ToString() == "6" || mi.Tag.ToString() == "7" || mi.Tag.ToString() == "8"))
                            {
                                mi.IsEnabled = false;
                            }
                        }
                        else
                        {

                            // With a row recorded, every item visited is enabled. This undoes the
                            // disabling from an earlier opening that had no row.
                            mi.IsEnabled = true;
                            // The items tagged "7" and "8" have sub-items hidden at positions 1
                            // and 5 on the call grid's menu, and at positions 0 and 4 on any other
                            // grid's menu.
                            if (dataGrid == dataGrid_Call)
                            {
                                if (mi.Tag.ToString() == "7" || mi.Tag.ToString() == "8")
                                {
                                    MenuItem mi_sub_Work = mi.Items[1] as MenuItem;
                                    MenuItem mi_sub_AutoWork = mi.Items[5] as MenuItem;
                                    mi_sub_Work.Visibility = Visibility.Collapsed;
                                    mi_sub_AutoWork.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                if (mi.Tag.ToString() == "7" || mi.Tag.ToString() == "8")
                                {

                                    MenuItem mi_sub_Work = mi.Items[0] as MenuItem;
                                    MenuItem mi_sub_AutoWork = mi.Items[4] as MenuItem;
                                    mi_sub_Work.Visibility = Visibility.Collapsed;
                                    mi_sub_AutoWork.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Item "6" is enabled only when scenarioType is not 1. The break then
                            // ends the loop, so items after the tag-6 entry keep whatever state
                            // they had from the previous opening.
                            if (mi.Tag != null && (mi.Tag.ToString() == "6"))
                            {
                                if (Common.scenarioType == 1)
                                {
                                    mi.IsEnabled = false;
                                }
                                else
                                {
                                    mi.IsEnabled = true;
                                }
                                break;
                            }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// A right-click on the price grid clears the recorded row, so its menu opens in the
        /// no-option state with items "3" to "8" disabled.
        /// </summary>
        private void dataGrid_Price_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A click on the column header at display position 3 jumps to the at-the-money row. Clicks
        /// on cells or other headers do nothing.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                    return;

                DataGridColumnHeader dch = obj as DataGridColumnHeader;               

                if (obj is DataGridColumnHeader)
                {
                    if (dch.DisplayIndex == 3)//有Header的Display=3
                    {
                        JumpToATM();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same header test as columnHeader_Click, applied to left button up on the price grid.
        /// </summary>
        private void dataGrid_Price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                    return;

                DataGridColumnHeader dch = obj as DataGridColumnHeader;

                if (obj is DataGridColumnHeader)
                {
                    if (dch.DisplayIndex == 3)//有Header的Display=3
                    {
                        JumpToATM();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The three ContextMenuOpening handlers differ only in which grid they pass, and
        /// ChangeMenuItem adjusts its index choices for the call grid.
        /// </summary>
        private void dataGrid_Price_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Price);               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void dataGrid_Put_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Put);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void dataGrid_Call_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Call);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Records the put row under the pointer for the menu. The field is cleared first, so a
        /// click on a header or empty space leaves it null. A cell click climbs on to its
        /// DataGridRow and maps that row to its item.
        /// </summary>
        private void dataGrid_Put_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;

                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                    return;

                if (obj is DataGridCell)//Cell
                {
                    while (obj != null) //找DataGridRow
                    {
                        if (obj is DataGridRow)
                            break;

                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow dgr = obj as DataGridRow;
                    if (dgr != null)
                    {
                        // The index comes from the row container, which matches the grid's sorted
                        // Items view, not the unsorted source collection.
                        int gridIndex = FindRowIndex(dgr);//行數

                        OptionData opt = dataGrid_Put.Items[gridIndex] as OptionData;

                        if (opt != null)
                        {
                            temp_option_data = opt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same as the put handler but for the call grid: the field is cleared, then set to the
        /// clicked call row when the click landed in a cell.
        /// </summary>
        private void dataGrid_Call_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;

                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;

                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                    return;

                if (obj is DataGridCell)//Cell
                {
                    while (obj != null) //找DataGridRow
                    {
                        if (obj is DataGridRow)
                            break;

                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow dgr = obj as DataGridRow;
                    if (dgr != null)
                    {
                        int gridIndex = FindRowIndex(dgr);//行數

                        OptionData opt = dataGrid_Call.Items[gridIndex] as OptionData;

                        if (opt != null)
                        {
                            temp_option_data = opt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Finds the grid that owns the row container, then the row's position among that grid's
        /// items. That position is the index into the sorted view shown on screen.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }
        #endregion
       
    }
}
