/*
 * Drives the strategy order grid: a WPF user control that shows the shared Common.orderDatas list
 * through a ListCollectionView and lets the user flip sides, add the underlying or future as a
 * leg, pull in positions and open a strategy analysis window. Init wires the button, mouse and
 * popup handlers. Only when registerMessage is true does it subscribe to collection changes and to
 * most framework messages; the scenario-type message is registered in both modes.
 * ChangeScenarioType switches the grid between two column layouts and button states based on
 * Common.scenarioType, and btn_AddTarget_Click sets that type to 2 before adding a leg. A
 * right-click stores the clicked row in temp_order_data, which the Flash context-menu item later
 * reads.
 */
using Order;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QuasaVan;
using System.Windows.Media.Animation;
using I4Framework;
using System.Diagnostics;
using System.Windows.Markup;
using System.Collections.Specialized;
using NewOrderBox;
using TechApp;
using Newtonsoft.Json;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>  
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings on this control; the name passed must match the
        /// public property name exactly or the bound element is not refreshed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Backing fields for the greek strings; each setter stores the value first and then raises
        /// a change notification under the property's own name.
        /// </summary>
        private string _detla;
        public string detla
        {
            get { return _detla; }
            set
            {
                _detla = value;
                Notify("detla");
            }
        }

        private string _gamma;
        public string gamma
        {
            get { return _gamma; }
            set
            {
                _gamma = value;
                Notify("gamma");
            }
        }

        private string _vega;
        public string vega
        {
            get { return _vega; }
            set
            {
                _vega = value;
                Notify("vega");
            }
        }

        private List<int> list_expand_group = new List<int>();

        /// <summary>
        /// View over Common.orderDatas that the grid binds to; because it wraps the shared
        /// collection, rows added or removed anywhere in the program appear here.
        /// </summary>
        System.Windows.Data.ListCollectionView view;
        bool IsSymbolUpdate = false;
        int IsSymbolClassificationsUpdate = 0;
        /// <summary>
        /// Copy of Common.scenarioType, taken at the start of ChangeScenarioType.
        /// </summary>
        int m_scenarioType;
        /// <summary>
        /// True for the main instance; false marks a secondary view that skips most message
        /// subscriptions and hides the greeks total panel.
        /// </summary>
        bool m_registerMessage = true;
        /// <summary>
        /// Row under the last right-click on a data cell, or null; set by
        /// myDataGrid_MouseRightButtonUp and read by item_Click.
        /// </summary>
        OrderData temp_order_data = null;

        /// <summary>
        /// Default construction behaves the same as passing true, so the instance subscribes to
        /// messages.
        /// </summary>
        public StrategyOrder()
        {
            Init(true);

            this.DataContext = this;
        }

        public StrategyOrder(bool registerMessage)
        {
            Init(registerMessage);

            this.DataContext = this;
        }

        /// <summary>
        /// Shared setup for both constructors. InitializeComponent has to run first because every
        /// later step touches named XAML elements.
        /// </summary>
        void Init(bool registerMessage)
        {
            InitializeComponent();
            // self holds this instance; when several are constructed, it ends up holding the last
            // one.
            self = this;
            this.DataContext = this;

            m_registerMessage = registerMessage;

            // The inner grid and the greeks panel bind to sodata rather than to this control, so
            // their bindings resolve against that object.
            grid.DataContext = sodata;
            grid_total_greeks.DataContext = sodata;

            view = new System.Windows.Data.ListCollectionView(Common.orderDatas);
            myDataGrid.ItemsSource = view;

            //只註冊功能頁的畫面
            if(m_registerMessage)
            {
                // Only the subscribed instance reacts to collection changes, so a secondary view
                // never recomputes the position column or the greek totals itself.
                Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
            }

            btn_DeleteAll.Click += btn_DeleteAll_Click;
            btn_NewOrder.Click += btn_NewOrder_Click;
            btn_AddTarget.Click += btn_AddTarget_Click;
            btn_Analysis.Click += btn_Analysis_Click;
            btn_AddPosition.Click += btn_AddPosition_Click;
            btn_Flip.Click += btn_Flip_Click;

            floatingTipPrice.MouseLeave += floatingTipPrice_MouseLeave;
            floatingTipStopPrice.MouseLeave += floatingTipStopPrice_MouseLeave;
            floatingTip2.MouseLeave += floatingTip2_MouseLeave;

            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            this.Loaded += StrategyOrder_Loaded;

            if (m_registerMessage)
            {
                // Subscribes to the framework messages for product, position, order, strategy,
                // filter and account updates.
                Func.RegisterMessage(this, "OptionTrader_ChangeProduct");
                Func.RegisterMessage(this, "OrderManager_UpdatePosition");
                Func.RegisterMessage(this, "OptionTrader_AddOrderToStrategyOrder");
                Func.RegisterMessage(this, "OptionTrader_DeleteOrder");
                Func.RegisterMessage(this, "OptionTrader_Senerio");
                Func.RegisterMessage(this, "OptionTrader_ReSendOrder");
                Func.RegisterMessage(this, "OptionTrader_ChangeSubSymbol");
                Func.RegisterMessage(this, "OrderManager_PositionAddAnalysis");
                Func.RegisterMessage(this, "OrderManager_PositionRemoveAnalysis");
                Func.RegisterMessage(this, "OptionTrader_ReSendOrderDataList");
                Func.RegisterMessage(this, "LastFiveOrderBox_ShowOptionOrderBox");
                Func.RegisterMessage(this, "OptionTrader_AddStrategy");
                Func.RegisterMessage(this, "OptionTrader_SetFilter");
                Func.RegisterMessage(this, "OptionTrader_DeleteAllStrategy");
                Func.RegisterMessage(this, "OptionTrader_ShowHidePriceColumn");
                Func.RegisterMessage(this, "OptionTrader_UpdatePointAndMargin");
                Func.RegisterMessage(this, "OptionTrader_SymbolClassificationsUpdate");
                Func.RegisterMessage(this, "OptionTrader_ChangeAccount");
                Func.RegisterMessage(this, "OptionTrader_OrderChangeExchage");
            }
            else
            {
                // A secondary view has no subscriptions feeding the totals, so the greeks total
                // panel is collapsed.
                grid_total_greeks.Visibility = Visibility.Collapsed;
            }

            // Scenario changes must reach every instance, so this message is registered regardless
            // of registerMessage.
            Func.RegisterMessage(this, "OptionTrader_ChangeScenarioType");

            floatingTipPrice.HorizontalOffset = 25;
            floatingTipPrice.Placement = PlacementMode.Center;
            floatingTip2.HorizontalOffset = 15;
            floatingTip2.Placement = PlacementMode.Center;

            // The Flash context menu is attached only when Common.IsM2 is false.
            if(!Common.IsM2)
            {
                myDataGrid.ContextMenu = CreateContextMenu();
            }

            //藏Used Margin //1:show 0: hide
            if (Func.GetAppGlobalPermanentData("OptionTrader_ShowUsedMargin", "1") == "1")
            {
                // The stored setting defaults to "1" when absent, so the equity panel stays
                // visible unless a value is saved; any value other than "1", not only "0", hides
                // it.
                stackPanel_equity.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanel_equity.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Records which row was right-clicked so the Flash menu item can act on it.
        /// temp_order_data is cleared first, so a right-click on a header or on empty space leaves
        /// it null. The search climbs the visual tree from the clicked element to the nearest cell
        /// or column header. From a cell it climbs further to the row, turns the row container into
        /// an index and reads the bound item.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_order_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell)  && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);

                }
                if (dep == null) return;

                if (dep is DataGridCell)
                {
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        int row_index = FindRowIndex(row);
                        // The index comes from the grid's own container generator, so it points at
                        // the item the row displays; an item that is not an OrderData leaves
                        // temp_order_data null.
                        OrderData od = myDataGrid.Items[row_index] as OrderData;

                        if (od != null)
                        {
                            temp_order_data = od;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the owning DataGrid's container generator for the row's position;
        /// IndexFromContainer returns -1 when the row is not one of its generated containers.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            return ((ItemsControl.ItemsControlFromItemContainer(row) as DataGrid)).ItemContainerGenerator.IndexFromContainer(row);
        }

        #region O-Flash

        /// <summary>
        /// Builds the grid's right-click menu with a single Flash item. item_Click matches on its
        /// Tag "Flash". If building the item throws, the error is logged and the menu comes back
        /// empty.
        /// </summary>
        System.Windows.Controls.ContextMenu CreateContextMenu()
        {
            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();
            try
            {
                System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
                mi.Header = Func.GetResource("OptionTrader.k0508", "Flash").ToString();
                mi.Tag = "Flash";
                mi.FontSize = 14;
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true) as ImageSource;
                img.Height = 16;
                img.Width = 16;
                mi.Icon = img;
                mi.Click += new System.Windows.RoutedEventHandler(item_Click);

                cm.Items.Add(mi);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cm;
        }

        /// <summary>
        /// Handles the Flash menu item. With a right-clicked row, its symbol is first sent as
        /// I4_AddSymbol and then appended after "A00026?" in the I4_ExecApp request. With no row,
        /// only the add step is skipped, and the request goes out as "A00026?" with nothing after
        /// it.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                if (item != null && item.Tag != null)
                {
                    string tag = item.Tag.ToString();
                    if (tag == "Flash")
                    {
                        string stri = "";
                        if (temp_order_data != null)
                        {
                            stri = temp_order_data.Symbol;
                        }
                        if (stri != "")
                        {
                            QuasaVan.DataObject dataObj = new QuasaVan.DataObject();
                            dataObj.Symbol = stri;
                            Func.SendMessage(this, I4Framework.Define.MessageType.TO_MAIN, dataObj, "I4_AddSymbol");
                        }
                        Func.SendMessage(Application.Current, I4Framework.Define.MessageType.TO_MAIN, "A00026?" + stri, "I4_ExecApp");
                        
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// A left-click on a column header or outside any cell clears the selection; clicks inside
        /// a cell leave selection to the DataGrid.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader) )
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Reverses the side of every detail row: Side 1 becomes 2, and any other value, including
        /// 2, becomes 1.
        /// </summary>
        private void btn_Flip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detail rows are gathered first, so the loop over Common.orderDatas finishes
                // before any Side setter runs.
                List<OrderData> list_option_order_data = new List<OrderData>();
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.IsDetail)
                    {
                        list_option_order_data.Add(od);
                    }
                }

                // Common.flag_RendSendOrder stays false while all but the last row are flipped and
                // turns true just before the last row's Side changes. For three detail rows it
                // reads false, false, true at each change. With no detail rows it is left false.
                Common.flag_RendSendOrder = false;
                foreach (OrderData od in list_option_order_data)
                {
                    if (od == list_option_order_data.Last())
                    {
                        Common.flag_RendSendOrder = true;
                    }

                    if (od.Side == 1)
                    {
                        od.Side = 2;
                    }
                    else
                    {
                        od.Side = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the main side to add all positions; the payload is empty.
        /// </summary>
        private void btn_AddPosition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, I4Framework.Define.MessageType.TO_MAIN, "", "OrderManager_AddAllPosition");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the strategy analysis window. The window is built only once and then reused,
        /// because closing it only hides it. Its content is the shared StrategyAnalysis.self, which
        /// is created here if it does not exist yet. Each click shows the window, restores it if
        /// minimized, brings it to the front and reruns CalcData.
        /// </summary>
        private void btn_Analysis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (analysisWindow == null)
                {
                    analysisWindow = new Window();
                    analysisWindow.Owner = Application.Current.MainWindow;
                    analysisWindow.Style = Func.GetResource("AppWindowStyle") as Style;
                    analysisWindow.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                    analysisWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    analysisWindow.ShowInTaskbar = true;
                    analysisWindow.Icon = Application.Current.MainWindow.Icon;
                    analysisWindow.Title = Func.GetResource("OptionTrader.k1700", "Strategy Analysis").ToString();

                    analysisWindow.Width = 1050;
                    analysisWindow.Height = 540;
                    analysisWindow.Closing += analysisWindow_Closing;
                    analysisWindow.IsVisibleChanged += analysisWindow_IsVisibleChanged;

                    if (StrategyAnalysis.self == null)
                    {
                        StrategyAnalysis.self = new StrategyAnalysis();
                    }
                    analysisWindow.Content = StrategyAnalysis.self;
                    
                }
                analysisWindow.Show();
                if (analysisWindow.WindowState == WindowState.Minimized)
                {
                    analysisWindow.WindowState = WindowState.Normal;
                }
                analysisWindow.Activate();

                StrategyAnalysis.self.CalcData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ties the analysis view's message subscription to window visibility. When the window is
        /// shown, the target price is copied from Common.target_price, the three inputs are reset
        /// to "0" and OptionTrader_CalcStrategyAnalysys is registered. When it is hidden, that
        /// message is unregistered. The state is read from analysisWindow.Visibility rather than
        /// from the event arguments.
        /// </summary>
        void analysisWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (StrategyAnalysis.self != null)
                {
                    if (analysisWindow.Visibility == Visibility.Visible)
                    {
                        StrategyAnalysis.self.target_price = Common.target_price;
                        StrategyAnalysis.self.textBox_targetPrice.Text = "0";
                        StrategyAnalysis.self.textBox_day.Text = "0";
                        StrategyAnalysis.self.textBox_ivChange.Text = "0";
                        Func.RegisterMessage(StrategyAnalysis.self, "OptionTrader_CalcStrategyAnalysys");
                    }
                    else
                    {
                        Func.UnRegisterMessage(StrategyAnalysis.self, "OptionTrader_CalcStrategyAnalysys");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden instead, which keeps the instance for the
        /// next btn_Analysis_Click; hiding fires IsVisibleChanged, and that handler unregisters the
        /// message.
        /// </summary>
        void analysisWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                analysisWindow.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each floating tip popup closes as soon as the pointer leaves it.
        /// </summary>
        void floatingTip2_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                floatingTip2.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void floatingTipStopPrice_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                floatingTipStopPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void floatingTipPrice_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                floatingTipPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the underlying or future as a leg. The scenario type is first forced to 2 and
        /// applied, so the grid and buttons switch layout even when the method returns early. An
        /// existing row with the target symbol and zero position has its quantity raised by its own
        /// QtyIncrement. Otherwise a new row is built from Common.target prices and the symbol's
        /// trade preferences.
        /// </summary>
        void btn_AddTarget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Common.scenarioType = 2;
                ChangeScenarioType();

                int targetOrderIndex = -1;
                for (int i = 0; i < Common.orderDatas.Count; i++)
                {
                    // The target symbol is the same on every pass. CFFEX uses the future;
                    // otherwise a symbol starting with "TC.S." uses the underlying, and anything
                    // else uses the future.
                    string symbol = "";
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        symbol = Common.target_symbol_underlying;
                    }
                    else
                    {
                        symbol = Common.target_symbol_future;
                    }

                    if (Common.IsCFFEX)
                    {
                        symbol = Common.target_symbol_future;
                    }
                    // Only a row with zero position counts, so a row that already holds a position
                    // is not incremented here.
                    if (Common.orderDatas[i].Symbol == symbol && Common.orderDatas[i].Position == 0)
                    {
                        targetOrderIndex = i;
                        break;
                    }
                }

                if (targetOrderIndex == -1)
                {
                    // The point value text has Common.frac_Delta decimals. On GALAXY it is
                    // Common.target_point_value divided by Common.point_value, so 50 / 10 with
                    // frac_Delta 2 gives "5.00". Elsewhere it is 1, which gives "1.00".
                    string point_value_str = "1";
                    if (Common.TCSystemName == "GALAXY")
                    {
                        point_value_str = String.Format("{0:F" + Common.frac_Delta + "}", Common.target_point_value / Common.point_value);
                    }
                    else
                    {
                        point_value_str = String.Format("{0:F" + Common.frac_Delta + "}", 1);
                    }

                    OrderData od = null;
                    string symbol1 = "";
                    if (Common.IsCFFEX)
                    {
                        symbol1 = Common.target_symbol_future;
                        // For CFFEX during a future month shift, no leg is added, although the
                        // scenario change above has already been applied.
                        if (Common.futureMonthShift)
                        {
                            return;
                        }
                        od = new OrderData(symbol1, Util.GetProductShowName(symbol1), "", 1, Common.target.TradingPrice_Future, "", 0, "", "", Common.target.EndDate_Future, "－", "－", "－", point_value_str, "－", "－", "－", Common.target.BestBuyPrice_Future, Common.target.BestSellPrice_Future, Common.target.TradingPrice_Future, 0, 0, 0, Common.target.ReferencePrice_Future, true, "", "－", "－");
                        
                    }
                    else if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        symbol1 = Common.target_symbol_underlying;
                        // A stock underlying takes its prices from the underlying fields, but the
                        // expiry still comes from EndDate_Future.
                        od = new OrderData(symbol1, Util.GetProductShowName(symbol1), "", 1, Common.target.TradingPrice_Underlying, "", 0, "", "", Common.target.EndDate_Future, "－", "－", "－", point_value_str, "－", "－", "－", Common.target.BestBuyPrice_Underlying, Common.target.BestSellPrice_Underlying, Common.target.TradingPrice_Underlying, 0, 0, 0, Common.target.ReferencePrice_Underlying, true, "", "－", "－");
                        
                    }
                    else
                    {
                        symbol1 = Common.target_symbol_future;
                        od = new OrderData(symbol1, Util.GetProductShowName(symbol1), "", 1, Common.target.TradingPrice_Future, "", 0, "", "", Common.target.EndDate_Future, "－", "－", "－", point_value_str, "－", "－", "－", Common.target.BestBuyPrice_Future, Common.target.BestSellPrice_Future, Common.target.TradingPrice_Future, 0, 0, 0, Common.target.ReferencePrice_Future, true, "", "－", "－");

                    }
                    // The row refers to itself through dataobj.
                    od.dataobj = od;
                    // Maps the preference code to OrderType2; any code other than "0" to "3"
                    // leaves OrderType2 as the constructor set it.
                    switch (Util.GetTradePreferenceSetting(symbol1).PRICE)
                    {
                        case "1":
                            od.OrderType2 = 2; // JOIN
                            break;
                        case "2":
                            od.OrderType2 = 1; // HIT
                            break;
                        case "3":
                            od.OrderType2 = 3; // MID
                            break;
                        case "0":
                            od.OrderType2 = 4; // MARKET
                            break;
                    }

                    // The starting quantity and the step come from the same preference record; the
                    // step is what the found-row branch adds on later clicks.
                    od.Qty = Util.GetTradePreferenceSetting(symbol1).ORDER_QTY;
                    od.QtyIncrement = Util.GetTradePreferenceSetting(symbol1).CHANGE_QTY;



                    // Any existing row with this symbol, such as one with a non-zero position that
                    // the search skipped, gets the new quantity added and no row is inserted. If
                    // several rows match, each one is increased.
                    bool symbolDuplicate = false;
                    foreach (OrderData od1 in Common.orderDatas)
                    {
                        //非商品，同商品則個別OrderData數量往上+
                        if (od1.Symbol == od.Symbol)
                        {
                            symbolDuplicate = true;
                            od1.Qty += od.Qty;
                        }
                    }

                    if (!symbolDuplicate)
                    {
                        // The new row's order type and display price are set, with TimeInForce 1,
                        // before it enters the shared list.
                        od.ChangeOrderTypeByOrderType2();
                        od.SetShowPrice(true, true);
                        od.TimeInForce = 1;
                        

                        // The add raises CollectionChanged, which in the subscribed instance
                        // updates the position column and the greek totals.
                        lock (Common.orderDatas)
                        {
                            Common.orderDatas.Add(od);
                        }

                        // The symbol is subscribed only after the row is in the list, and the
                        // cached PricePLList.oldparam string is cleared.
                        SubSymbol(od);
                        PricePLList.oldparam = string.Empty;
                    }
                }
                else
                {
                    Common.orderDatas[targetOrderIndex].Qty += Common.orderDatas[targetOrderIndex].QtyIncrement;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the column whose header equals the text of resource OptionTrader.k03022 only when
        /// some row has a non-zero position; an empty collection hides it. Only the first matching
        /// column is changed, and the price-column visibility is then reapplied.
        /// </summary>
        private void UpdatePositionColumnVisibility()
        {
            try
            {
                bool hasNonZeroPosition = false;

                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.Position != 0)
                    {
                        hasNonZeroPosition = true;
                        break;
                    }
                }

                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    if (myDataGrid.Columns[i].Header != null && myDataGrid.Columns[i].Header.ToString() == Func.GetResource("OptionTrader.k03022", "").ToString())
                    {
                        if (hasNonZeroPosition)
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                }

                ShowHidePriceColumn();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every add, remove or reset of Common.orderDatas, but only in the subscribed
        /// instance.
        /// </summary>
        void orderDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePositionColumnVisibility();
            UpdateGreeksTotal();
        }

        /// <summary>
        /// Applies Common.scenarioType to the control. Type 1 disables the target, flip and
        /// add-position buttons, turns analysis off for positions and uses one column layout. Every
        /// other value, such as the 2 set by btn_AddTarget_Click, enables those buttons and uses
        /// the other layout. Neither branch touches column 10.
        /// </summary>
        void ChangeScenarioType()
        {
            try
            {
                m_scenarioType = Common.scenarioType;
                if (Common.scenarioType == 1)
                {
                    sodata.AddTargetButtonEnable = false;
                    sodata.FlipButtonEnable = false;
                    sodata.AddPositionButtonEnable = false;

                    ChangePositionEnableAnalysis();
                    // "0" asks the main side to disable analysis for all positions; the other
                    // branch sends "1".
                    Func.SendMessage(this, I4Framework.Define.MessageType.TO_MAIN, "0", "OrderManager_EnableAnalysisAll");

                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (i != 10)//持倉QTY
                        {
                            if (i == 0 || i == 4 || i == 15 || i == 18 || i == 8 || i == 17)
                            {
                                myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                myDataGrid.Columns[i].Visibility = Visibility.Visible;
                            }
                        }
                    }
                    ShowHidePriceColumn();

                    if (m_registerMessage)
                    {
                        // Buy and sell are disabled, and the scenario selection is sent to sub
                        // windows, only by the subscribed instance.
                        Func.SendMessage(this, I4Framework.Define.MessageType.TO_SUB, "", "OptionTrader_DisableBuySell");
                        Func.SendMessage(this, I4Framework.Define.MessageType.TO_SUB, scenarioSelect.ToString(), "OptionTrader_SelectScenario");
                    }
                }
                else
                {
                    // The target button is enabled for a stock underlying, or when there is no
                    // future month shift; for a non-stock target during a shift, it keeps its
                    // current state.
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        sodata.AddTargetButtonEnable = true;
                    }
                    else  if (Common.futureMonthShift) //當日(或隔日)結算價(結算日前兩天  週選合約除外[美股比照台股也有週選月結算])
                    {

                    }
                    else
                    {
                        sodata.AddTargetButtonEnable = true;
                    }
                    sodata.FlipButtonEnable = true;
                    sodata.AddPositionButtonEnable = true;
                    sodata.AnalysisButtonEnable = true;

                    // A snapshot of positionDatas is walked under its lock. Positions whose symbol
                    // is in list_sub_symbols, and the underlying itself when no future month shift
                    // is active, get EnableAnalysis set to true; other positions are left
                    // unchanged.
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                        {
                            if (Common.list_sub_symbols.Contains(pd.Symbol) ||( Common.futureMonthShift==false && Common.target_symbol_underlying == pd.Symbol))
                            {
                                pd.EnableAnalysis = true;
                            }
                        }
                    }
                    Func.SendMessage(this, I4Framework.Define.MessageType.TO_MAIN, "1", "OrderManager_EnableAnalysisAll");

                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (i != 10)
                        {
                            // Compared with scenario 1, columns 0, 4 and 15 reappear and column 5
                            // is hidden.
                            if (i == 5 || i == 16 || i == 18 || i == 8 || i == 17)
                            {
                                myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                myDataGrid.Columns[i].Visibility = Visibility.Visible;
                            }
                        }
                    }
                    ShowHidePriceColumn();

                    if (m_registerMessage)
                    {
                        Func.SendMessage(this, I4Framework.Define.MessageType.TO_SUB, "", "OptionTrader_EnableBuySell");
                        Func.SendMessage(this, I4Framework.Define.MessageType.TO_SUB, scenarioSelect.ToString(), "OptionTrader_DisableSelectScenario");
                    }
                }

                // Both layout loops show column 12, so it is decided afterwards and stays visible
                // only when some row holds a non-zero position.
                bool hasNonZeroPosition = false;

                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.Position != 0)
                    {
                        hasNonZeroPosition = true;
                        break;
                    }
                }

                if (hasNonZeroPosition)
                {
                    myDataGrid.Columns[12].Visibility = Visibility.Visible;
                }
                else
                {
                    myDataGrid.Columns[12].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
