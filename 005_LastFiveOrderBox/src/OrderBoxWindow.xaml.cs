/*
 * Drives an order window for one symbol. It shows ten price rows and sixteen product-info rows,
 * and sends futures and options orders. ChangeSymbol builds the embedded chart the first time it
 * runs, and it swaps quote and greeks subscriptions and the shared MainControl.list_symbol entry;
 * closing the window undoes them. The market buttons and the price-row clicks all build the same
 * list: the DataObject, then EndDate, an order-type code, a time-in-force code and a
 * position-effect code. That list goes either to the "LastFiveOrderBox_ShowOptionOrderBox" message
 * or straight to NewOrder, depending on the shared MainControl.ShowConfirmWindow flag.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuasaVan;
using TCTradeWrapperAPILib;
using TechApp;
using DataObject = QuasaVan.DataObject;

namespace LastFiveOrderBox
{
    /// <summary>
    /// Interaction logic for OrderBoxWindow.xaml
    /// </summary>
    public partial class OrderBoxWindow : Window
    {

        /// <summary>
        /// Stays null until the first ChangeSymbol call creates it. OrderBoxWindow_Closing calls
        /// TC_Close on it without a null check.
        /// </summary>
        UserControl4 chart;
        /// <summary>
        /// Bound to dataGrid. The constructor fills it with ten empty-price rows.
        /// </summary>
        public ObservableCollection<LastFiveData> datas = new ObservableCollection<LastFiveData>();
        /// <summary>
        /// Bound to dataGrid2. It holds sixteen rows whose labels come from resources
        /// "LastFiveOrderBox.Column.k1" to "k16".
        /// </summary>
        public ObservableCollection<ProductInfoData> productInfoDatas = new ObservableCollection<ProductInfoData>();
        /// <summary>
        /// The empty string means "no symbol". Closing and ChangeSymbol test for it before
        /// unsubscribing.
        /// </summary>
        public string m_symbol = "";
        public string m_group_name = "";
        /// <summary>
        /// Set by the constructor, and by ChangeSymbol when it gets a non-zero side.
        /// </summary>
        public int m_side = 1;
        /// <summary>
        /// Toggled by btn_lock_Click. In this class it only selects which styles the lock button
        /// and product box get.
        /// </summary>
        public bool isLock = false;

        /// <summary>
        /// The window's DataContext, and the source of TradingPrice, StrikePrice, CallPut and
        /// EndDate for every order built here.
        /// </summary>
        public OrderBoxData obdata = new OrderBoxData();

        /// <summary>
        /// Stores the symbol, side and group without subscribing quotes or adding to
        /// MainControl.list_symbol. That work happens in ChangeSymbol.
        /// </summary>
        public OrderBoxWindow(String symbol, int side, string group_name)
        {
            InitializeComponent();
            this.DataContext = obdata;
            dataGrid.ItemsSource = datas;
            dataGrid2.ItemsSource = productInfoDatas;

            // For example, i = 3 reads resource "LastFiveOrderBox.Column.k3". ToString is called
            // on the result directly.
            for (int i = 1; i <= 16; i++)
            {
                productInfoDatas.Add(new ProductInfoData(Func.GetResource("LastFiveOrderBox.Column.k" + i, "").ToString()));
            }

            // The first five rows get 2 as the second argument and the last five get 1. All ten
            // start with an empty price until updates replace them.
            datas.Add(new LastFiveData("", 2));
            datas.Add(new LastFiveData("", 2));
            datas.Add(new LastFiveData("", 2));
            datas.Add(new LastFiveData("", 2));
            datas.Add(new LastFiveData("", 2));
            datas.Add(new LastFiveData("", 1));
            datas.Add(new LastFiveData("", 1));
            datas.Add(new LastFiveData("", 1));
            datas.Add(new LastFiveData("", 1));
            datas.Add(new LastFiveData("", 1));

            m_symbol = symbol;
            m_side = side;
            m_group_name = group_name;

            this.Loaded += OrderBoxWindow_Loaded;
            this.Closing += OrderBoxWindow_Closing;
            btn_lock.Click += btn_lock_Click;

            // All five quick-quantity buttons share one handler, which reads the amount from each
            // button's Tag.
            this.btn_qty1.Click += btn_qty_Click;
            this.btn_qty2.Click += btn_qty_Click;
            this.btn_qty3.Click += btn_qty_Click;
            this.btn_qty4.Click += btn_qty_Click;
            this.btn_qty5.Click += btn_qty_Click;

            this.btn_market_buy.Click += btn_market_buy_Click;
            this.btn_market_sell.Click += btn_market_sell_Click;

            this.text_showConfirmWindow.MouseLeftButtonUp += text_showConfirmWindow_MouseLeftButtonUp;
            this.checkBox.Click += checkBox_Click;

            // Reads Application.Current.MainWindow, so a main window must already be set when this
            // runs.
            Icon = Application.Current.MainWindow.Icon;
        }

        /// <summary>
        /// Builds a market sell: Price is "0", and the fixed codes "1" and "2" land at list indexes
        /// 2 and 3. NewOrder reads index 2 as the order type and index 3 as the time in force.
        /// </summary>
        private void btn_market_sell_Click(object sender, RoutedEventArgs e)
        {
            List<object> newOrderList = new List<object>();
            DataObject newOrder = new DataObject();
            newOrder.Symbol = m_symbol;
            newOrder.Price = "0";
            // The trading price goes through Util.ConvertToTrade for the current symbol, as the
            // row-click handlers also do.
            newOrder.TradingPrice = Util.ConvertToTrade(m_symbol, obdata.TradingPrice);
            newOrder.StrikePrice = obdata.StrikePrice.ToString();
            newOrder.CallPut = obdata.CallPut;

            newOrder.Side = "2";
            // The Value of intUpDown_qty is nullable. If the box is cleared, no order is built.
            if (!intUpDown_qty.Value.HasValue)
                return;
            newOrder.Qty = intUpDown_qty.Value.Value.ToString();
            newOrderList.Add(newOrder);
            newOrderList.Add(obdata.EndDate);
            newOrderList.Add("1");
            newOrderList.Add("2");

            // Position-effect codes by combo index: 0 gives "4", 1 gives "0" and 2 gives "1". Any
            // other index, such as -1, adds nothing, leaving a four-item list. NewOrder sets
            // PositionEffect from the combo itself and never reads this item.
            if (combobox_PositionEffect.SelectedIndex == 0)
            {
                newOrderList.Add("4");

            }
            else if (combobox_PositionEffect.SelectedIndex == 1)
            {

                newOrderList.Add("0");

            }
            else if (combobox_PositionEffect.SelectedIndex == 2)
            {

                newOrderList.Add("1");

            }
            // With confirmation on, the list is only published as a message and no order is sent
            // from here.
            if (MainControl.ShowConfirmWindow)
            {
                Func.SendMessage(this, Define.MessageType.Real, newOrderList, "LastFiveOrderBox_ShowOptionOrderBox");
            }
            else
            {
                // Passing -1 (not > 0) makes NewOrder parse the order type from list index 2,
                // which is "1" here.
                NewOrder(newOrderList, -1);
            }
        }

        /// <summary>
        /// Same as the sell handler except Side "1". The list layout and the codes at indexes 2 and
        /// 3 are identical.
        /// </summary>
        private void btn_market_buy_Click(object sender, RoutedEventArgs e)
        {
            List<object> newOrderList = new List<object>();
            DataObject newOrder = new DataObject();
            newOrder.Symbol = m_symbol;
            newOrder.Price = "0";
            newOrder.TradingPrice = Util.ConvertToTrade(m_symbol, obdata.TradingPrice);
            newOrder.StrikePrice = obdata.StrikePrice.ToString();
            newOrder.CallPut = obdata.CallPut;

            newOrder.Side = "1";
            if (!intUpDown_qty.Value.HasValue)
                return;
            newOrder.Qty = intUpDown_qty.Value.Value.ToString();
            newOrderList.Add(newOrder);
            newOrderList.Add(obdata.EndDate);
            newOrderList.Add("1");
            newOrderList.Add("2");

            if (combobox_PositionEffect.SelectedIndex == 0)
            {
                newOrderList.Add("4");

            }
            else if (combobox_PositionEffect.SelectedIndex == 1)
            {

                newOrderList.Add("0");

            }
            else if (combobox_PositionEffect.SelectedIndex == 2)
            {

                newOrderList.Add("1");

            }
            if (MainControl.ShowConfirmWindow)
            {
                Func.SendMessage(this, Define.MessageType.Real, newOrderList, "LastFiveOrderBox_ShowOptionOrderBox");
            }
            else
            {
                NewOrder(newOrderList, -1);
            }
        }

        /// <summary>
        /// The order of steps matters. Unregistering and unsubscribing come first because
        /// chart.TC_Close throws when ChangeSymbol never ran, and the catch would skip anything
        /// placed after it.
        /// </summary>
        private void OrderBoxWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Removes this window from the shared list of open order boxes before any step
                // that could throw.
                MainControl.list_orderBox.Remove(this);
                if (m_symbol != "")
                {
                    if (MainControl.list_symbol.Contains(m_symbol))
                    {
                        MainControl.list_symbol.Remove(m_symbol);
                    }
                    // Mirrors the SubSymbol and SubGreeks calls in ChangeSymbol, with the same
                    // argument 1 and empty second key.
                    Quote.UnSubSymbol(MainControl.QuoteAPI, 1, m_symbol);
                    Quote.UnSubGreeks(MainControl.QuoteAPI, m_symbol, "");
                }
                chart.TC_Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the shared confirmation flag that every order path here reads at send time, then
        /// calls MainControl.ChangeOrderBoxConfirmCheckBoxStatus.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainControl.ShowConfirmWindow = checkBox.IsChecked.Value;
                MainControl.ChangeOrderBoxConfirmCheckBoxStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking the label flips the checkbox, then does the same two steps as checkBox_Click.
        /// </summary>
        private void text_showConfirmWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                checkBox.IsChecked = !checkBox.IsChecked.Value;
                MainControl.ShowConfirmWindow = checkBox.IsChecked.Value;
                MainControl.ChangeOrderBoxConfirmCheckBoxStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies a preset from the button's Tag into the quantity box. For example, Tag "10" sets
        /// 10. A Tag such as "abc" or "0" parses to 0 and leaves the quantity unchanged.
        /// </summary>
        private void btn_qty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    if (button.Tag != null)
                    {
                        int qty = 0;
                        int.TryParse(button.Tag.ToString(), out qty);
                        if (qty > 0)
                        {
                            this.intUpDown_qty.Value = qty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips isLock first, then picks the locked or unlocked styles for both the lock button
        /// and the product text box.
        /// </summary>
        private void btn_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.isLock = !this.isLock;
                if (this.isLock)
                {
                    this.btn_lock.Style = Func.GetResource("LastFiveOrderBox_Lock_Button", null) as Style;
                    this.textBox_product.Style = Func.GetResource("TextBoxLock", null) as Style;
                }
                else
                {
                    this.btn_lock.Style = Func.GetResource("LastFiveOrderBox_UnLock_Button", null) as Style;
                    this.textBox_product.Style = Func.GetResource("TextBoxUnlock", null) as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Syncs this window's checkbox with the shared flag, which another window may have
        /// changed.
        /// </summary>
        private void OrderBoxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.checkBox.IsChecked = MainControl.ShowConfirmWindow;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Side 0 keeps the current side. An empty symbol only ensures chart exists and leaves
        /// subscriptions untouched.
        /// </summary>
        public void ChangeSymbol(String symbol, int side = 0)
        {
            try
            {
                if (side != 0)
                    m_side = side;

                // chart is built once and placed in grid row 1 across both columns, the row the XAML
                // leaves empty.
                if (chart == null)
                {
                    // The chart is wrapped in a 1-pixel gray border and placed at grid row 1,
                    // column 0, spanning two columns.
                    Border border = new Border();
                    border.BorderBrush = Brushes.Gray;
                    border.BorderThickness = new Thickness(1);
                    chart = new UserControl4(m_group_name, 0);
                    chart.Tag = "1";
                    border.Child = chart;
                    Grid.SetRow(border, 1);
                    Grid.SetColumn(border, 0);
                    Grid.SetColumnSpan(border, 2);
                    grid.Children.Add(border);
                }

                // The old symbol is unsubscribed and removed from list_symbol before m_symbol is
                // overwritten. Reversing the order would unsubscribe the new symbol instead.
                if (symbol != "")
                {
                    if (m_symbol != "")
                    {
                        if (MainControl.list_symbol.Contains(m_symbol))
                        {
                            MainControl.list_symbol.Remove(m_symbol);
                        }

                        Quote.UnSubSymbol(MainControl.QuoteAPI, 1, m_symbol);
                        Quote.UnSubGreeks(MainControl.QuoteAPI, m_symbol, "");
                    }

                    m_symbol = symbol;
                    DataObject d = new DataObject();
                    d.Symbol = symbol;
                    d.SecurityName = "";
                    // Publishes the new symbol, with an empty SecurityName, on this window's group
                    // channel.
                    Func.SendMessage(this, Define.MessageType.Real, d, m_group_name);
                    MainControl.list_symbol.Add(symbol);
                    Quote.SubSymbol(MainControl.QuoteAPI, 1, symbol);
                    Quote.SubGreeks(MainControl.QuoteAPI, symbol, "");
                    // Brings this window to the front after a symbol change.
                    Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the close button and the title bar from the window template. Either part missing
        /// from the template simply leaves that handler unattached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button button = GetTemplateChild("PART_Close") as Button;
                if (button != null)
                {
                    button.Click += btn_close_Click;
                }

                Border border = GetTemplateChild("PART_TITLEBAR") as Border;
                if (border != null)
                {
                    border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, which holds inside this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, which runs the unsubscribe and chart cleanup.
            this.Close();
        }

        /// <summary>
        /// Buys at a clicked row's price. The clicked Grid's Tag must hold that row's LastFiveData,
        /// or nothing happens.
        /// </summary>
        private void Grid_MouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid sp = sender as Grid;
                if (sp != null)
                {
                    if (sp.Tag != null)
                    {
                        LastFiveData ldata = sp.Tag as LastFiveData;
                        if (ldata != null)
                        {
                            List<object> newOrderList = new List<object>();
                            DataObject newOrder = new DataObject();
                            newOrder.Symbol = m_symbol;
                            newOrder.Price = ldata.Price;
                            newOrder.TradingPrice = Util.ConvertToTrade(m_symbol, obdata.TradingPrice);
                            newOrder.StrikePrice = obdata.StrikePrice.ToString();
                            newOrder.CallPut = obdata.CallPut;

                            newOrder.Side = "1";

                            // This handler does not check for an empty quantity box. If the box is
                            // empty, Value.Value throws, the catch below logs it, and no order is
                            // built.
                            newOrder.Qty = intUpDown_qty.Value.Value.ToString();
                            newOrderList.Add(newOrder);
                            newOrderList.Add(obdata.EndDate);
                            // Here "2" goes to index 2 (order type) and "1" to index 3 (time in
                            // force), the reverse of the market buttons.
                            newOrderList.Add("2");
                            newOrderList.Add("1");

                            if (combobox_PositionEffect.SelectedIndex == 0)
                            {
                                newOrderList.Add("4");

                            }
                            else if (combobox_PositionEffect.SelectedIndex == 1)
                            {

                                newOrderList.Add("0");

                            }
                            else if (combobox_PositionEffect.SelectedIndex == 2)
                            {

                                newOrderList.Add("1");

                            }
                            if (MainControl.ShowConfirmWindow)
                            {
                                Func.SendMessage(this, Define.MessageType.Real, newOrderList, "LastFiveOrderBox_ShowOptionOrderBox");
                            }
                            else
                            {
                                // Uses the default order_type of -1, so the order type comes from
                                // index 2, here "2".
                                NewOrder(newOrderList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sell counterpart of Grid_MouseLeftButtonDown1, identical except for Side "2".
        /// </summary>
        private void Grid_MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid sp = sender as Grid;
                if (sp != null)
                {
                    if (sp.Tag != null)
                    {
                        LastFiveData ldata = sp.Tag as LastFiveData;
                        if (ldata != null)
                        {
                            List<object> newOrderList = new List<object>();
                            DataObject newOrder = new DataObject();
                            newOrder.Symbol = m_symbol;
                            newOrder.Price = ldata.Price;
                            newOrder.TradingPrice = Util.ConvertToTrade(m_symbol, obdata.TradingPrice);
                            newOrder.StrikePrice = obdata.StrikePrice.ToString();
                            newOrder.CallPut = obdata.CallPut;

                            newOrder.Side = "2";

                            newOrder.Qty = intUpDown_qty.Value.Value.ToString();
                            newOrderList.Add(newOrder);
                            newOrderList.Add(obdata.EndDate);
                            newOrderList.Add("2");
                            newOrderList.Add("1");

                            if (combobox_PositionEffect.SelectedIndex == 0)
                            {
                                newOrderList.Add("4");

                            }
                            else if (combobox_PositionEffect.SelectedIndex == 1)
                            {

                                newOrderList.Add("0");

                            }
                            else if (combobox_PositionEffect.SelectedIndex == 2)
                            {

                                newOrderList.Add("1");
                            }
                            if (MainControl.ShowConfirmWindow)
                            {
                                Func.SendMessage(this, Define.MessageType.Real, newOrderList, "LastFiveOrderBox_ShowOptionOrderBox");
                            }
                            else
                            {
                                NewOrder(newOrderList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Expects list_obj[0] to be a DataObject and indexes 2 and 3 to hold the order-type and
        /// time-in-force codes. A list shorter than four items throws and is logged. An order_type
        /// above 0 replaces the code from index 2.
        /// </summary>
        private void NewOrder(List<object> list_obj, int order_type = -1)
        {
            try
            {
                DataObject obj = list_obj[0] as DataObject;
                string orderType = list_obj[2].ToString();
                string timeInForce = list_obj[3].ToString();

                // Only symbols starting "TC.O." or "TC.F." go further. Any other symbol returns
                // without sending or logging.
                if (!obj.Symbol.StartsWith("TC.O.") && !obj.Symbol.StartsWith("TC.F."))
                    return;

                // A missing account, or one absent from accountMap, also returns silently before
                // any order is built.
                if (MainControl.m_account == null || MainControl.m_account == "")
                    return;

                if (!MainControl.accountMap.ContainsKey(MainControl.m_account))
                    return;

                if (obj.Symbol.StartsWith("TC.S."))
                {
                    //送單
                    NOPStock s_order = new NOPStock();
                    s_order.BrokerID = MainControl.accountMap[MainControl.m_account].BrokerID;
                    s_order.Account = MainControl.accountMap[MainControl.m_account].Account;
                    s_order.Symbol = obj.Symbol;
                    s_order.OrderQty = int.Parse(obj.Qty);
                    s_order.Strategy = Func.GetResource("App.Name", "").ToString();
                    s_order.UserKey1 = Member.MemberID;
                    s_order.UserKey3 = "OrderTicket";
                    s_order.UserKey2 = new JObject().ToString(Newtonsoft.Json.Formatting.None);


                    if (order_type > 0)
                        s_order.OrderType = order_type;
                    else
                        s_order.OrderType = int.Parse(orderType);

                    s_order.Price = Util.ConvertToTrade(obj.Symbol, obj.Price).ToString();
                    s_order.Side = int.Parse(obj.Side);
                    s_order.TimeInForce = int.Parse(timeInForce);

                    int ret = MainControl.TradeAPI.NewOrder2((int)Define.ProductKind.Stock, s_order);

                    Func.SystemLogger(Define.LogStatus.Trade, this, "[New Order] ret=" + ret + "[Exchange]" + s_order.Exchange + "[Security]" + s_order.Security + "[Symbol]" + s_order.Symbol + "[BrokerID]" + s_order.BrokerID + "[Account]" + s_order.Account + "[OrderQty]" + s_order.OrderQty + "[UserKey1]" + s_order.UserKey1 + "[UserKey2]" + s_order.UserKey2 + "[Side]" + s_order.Side + "[OrderType]" + s_order.OrderType + "[Price]" + s_order.Price + "[StopPrice]" + s_order.StopPrice + "[TimeInForce]" + s_order.TimeInForce + "[ExtCommands]" + s_order.ExtCommands);

                    if (ret < 0)
                    {
                        string msg = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.Trade, this, "[New Order] error message = " + msg);
                    }
                }
                else
                {
                    //送單
                    NOPFutOpt o_order = new NOPFutOpt();
                    o_order.BrokerID = MainControl.accountMap[MainControl.m_account].BrokerID;
                    o_order.Account = MainControl.accountMap[MainControl.m_account].Account;
                    o_order.Symbol = obj.Symbol;
                    o_order.OrderQty = int.Parse(obj.Qty);
                    o_order.Strategy = Func.GetResource("App.Name", "").ToString();
                    o_order.UserKey1 = Member.MemberID;
                    o_order.UserKey3 = "OrderTicket";
                    o_order.UserKey2 = new JObject().ToString(Newtonsoft.Json.Formatting.None);

                    // For example, order_type 3 sets OrderType 3. With -1, a code of "2" parses to
                    // 2, and a non-numeric code throws into the catch.
                    if (order_type > 0)
                        o_order.OrderType = order_type;
                    else
                        o_order.OrderType = int.Parse(orderType);

                    // Market orders arrive with Price "0", which also passes through
                    // ConvertToTrade.
                    o_order.Price = Util.ConvertToTrade(obj.Symbol, obj.Price).ToString();
                    o_order.Side = int.Parse(obj.Side);
                    o_order.TimeInForce = int.Parse(timeInForce);

                    // PositionEffect is read from the combo box at send time, not from list item
                    // 4. An index outside 0 to 2 leaves the field at its default.
                    if (combobox_PositionEffect.SelectedIndex == 0)
                    {
                        o_order.PositionEffect = (int)Define.PositionEffect.Auto;

                    }
                    else if (combobox_PositionEffect.SelectedIndex == 1)
                    {

                        o_order.PositionEffect = (int)Define.PositionEffect.Open;

                    }
                    else if (combobox_PositionEffect.SelectedIndex == 2)
                    {

                        o_order.PositionEffect = (int)Define.PositionEffect.Close;

                    }


                    // NewOrder2 returns an int status. A negative value is logged with its
                    // message, and nothing is shown to the user here.
                    int ret = MainControl.TradeAPI.NewOrder2((int)Define.ProductKind.Future_Options, o_order);

                    // Every attempt is logged at Trade level with its full field set, whatever the
                    // result.
                    Func.SystemLogger(Define.LogStatus.Trade, this, "[New Order] ret=" + ret + "[Exchange]" + o_order.Exchange + "[Security]" + o_order.Security + "[Symbol]" + o_order.Symbol + "[BrokerID]" + o_order.BrokerID + "[Account]" + o_order.Account + "[OrderQty]" + o_order.OrderQty + "[UserKey1]" + o_order.UserKey1 + "[UserKey2]" + o_order.UserKey2 + "[Side]" + o_order.Side + "[OrderType]" + o_order.OrderType + "[Price]" + o_order.Price + "[StopPrice]" + o_order.StopPrice + "[PositionEffect]" + o_order.PositionEffect + "[TimeInForce]" + o_order.TimeInForce + "[ExtCommands]" + o_order.ExtCommands);

                    if (ret < 0)
                    {
                        string msg = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.Trade, this, "[New Order] error message = " + msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures, a null DataObject and API exceptions all end here as a Debug log
                // entry.
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
