/*
 * Implements the order ticket control for futures and options. The constructor wires the control
 * events and registers framework messages, which OnFrameworkMessageEx turns into contract loads,
 * account changes, position refreshes and focus requests. Loading the control opens a quote
 * connection. Its callback fills the single mini-quote row and sets m_priceInterval, the tick that
 * the spinners, mouse wheel and arrow keys add to prices. ComboOrderType_SelectionChanged enables
 * and fills the price boxes from that row. The submit button runs PlaceOrder, which builds an
 * NOPFutOpt from orderData and the boxes and sends it through the shared TradeAPI or, without one,
 * as a framework message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;

using QuasaVan;

using Xceed.Wpf.Toolkit;

using Newtonsoft.Json.Linq;

using I4Framework;
using static I4Framework.Define;
using Q7Trader;

using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace Q7_Trade
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Per-ticket quote connection, created in UserControl_Loaded. While it is null,
        /// DoSubSymbol does nothing.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Static, so one trade connection serves every ticket. When it is null,
        /// PlaceFutureOptionOrder sends orders as a framework request instead.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

        /// <summary>
        /// Decides what PlaceOrder does after a send: a popup ticket hides its parent window, and a
        /// docked one refocuses the quantity.
        /// </summary>
        public bool bPopupOrderBox = false;
        /// <summary>
        /// Holds the Tag string of the order type last selected. PlaceOrder reads the combo
        /// directly through a local variable of the same name.
        /// </summary>
        private string OrderType = "";
        /// <summary>
        /// Read only in the order-type visibility checks, where a time-in-force name must appear
        /// both here and in the OrderTypeMatrix entry.
        /// </summary>
        private string TimeInForceList = "";
        /// <summary>
        /// Upper bound on lookup entries examined. The constructor replaces the default with the
        /// KeyTrader.SymbolLookup.ResultCount property.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// A message group name built from this instance's hash code, so a sender can address this
        /// ticket's contract box.
        /// </summary>
        private string ucFocusGroup = "";

        /// <summary>
        /// Holds the one row the constructor adds. Quote, shortcut and order-type code read index
        /// 0.
        /// </summary>
        private ObservableCollection<MiniQuoteData> dataList;
        private ObservableCollection<SymbolLookupData> symbolList;

        /// <summary>
        /// Ticket state bound as DataContext. SetData swaps in a new instance on each load, so
        /// handlers must read this field each time rather than keep a reference.
        /// </summary>
        private OrderBoxData orderData;
        private int OrderBoxType;
        /// <summary>
        /// Price step for one tick. At 0 every tick step is ignored. SetData resets it to 0 and the
        /// contract's next quote sets it from the instrument's tick size at that price.
        /// </summary>
        private decimal m_priceInterval = 0;
        /// <summary>
        /// Maps an order type name ("MARKET", "LIMIT") to the time-in-force names it allows. Nothing
        /// fills it, so the order type handler leaves the time-in-force items as they are.
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();

        public OrderBox()
        {
            InitializeComponent();

            //Mini Quote init
            dataList = new ObservableCollection<MiniQuoteData>();
            // The single row exists before any quote, so index 0 is valid from the start. Quotes
            // update its fields in place.
            dataList.Add(new MiniQuoteData());
            
            myDataGrid.ItemsSource = dataList;

            //SymbolLookup init
            symbolList = new ObservableCollection<SymbolLookupData>();
            // The contract box binds to the lookup list, not to orderData, so its suggestions do
            // not depend on DataContext changes.
            Text_Contract.DataContext = symbolList;
            Text_Contract.Populating += Text_Contract_Populating;
            Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;

            //orderData init
            orderData = new OrderBoxData();
            this.DataContext = orderData;
            // Both stop flags start collapsed. Choosing the order type item tagged "-1" makes them
            // visible.
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;

            // UserControl init behavior
            this.GotFocus += OrderBox_GotFocus;
            this.LostFocus += OrderBox_LostFocus;
            // Handlers on the control itself catch keys from every child: Enter and Alt shortcuts
            // on release, and Escape before any child sees it.
            this.KeyUp += OrderBox_KeyUp;
            this.PreviewKeyDown += OrderBox_PreviewKeyDown;

            //OrderBox Init
            ButtonBuy.Click += ButtonBuy_Click;
            ButtonBuy.PreviewKeyDown += ButtonBuy_PreviewKeyDown;
            ButtonSell.Click += ButtonSell_Click;
            ButtonSell.PreviewKeyDown += ButtonSell_PreviewKeyDown;
            ButtonSubmit.Click += ButtonSubmit_Click;
            ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;
            ButtonSpinner_StopPrice.Spin += ButtonSpinner_StopPrice_Spin;
            ButtonSpinner_StopPrice.PreviewMouseWheel += ButtonSpinner_StopPrice_PreviewMouseWheel;
            Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            Text_Price.PreviewKeyDown += Text_Price_PreviewKeyDown;
            Text_StopPrice.PreviewKeyDown += Text_StopPrice_PreviewKeyDown;
            ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            ComboPositionEffect.PreviewKeyDown += ComboPositionEffect_PreviewKeyDown;
            ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            ComboOrderType.PreviewKeyDown += ComboOrderType_PreviewKeyDown;
            ComboTimeInForce.PreviewKeyDown += ComboTimeInForce_PreviewKeyDown;
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;

            // These messages arrive through OnFrameworkMessageEx, which matches on the group name.
            Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Position_RefreshData", false);

            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);

            string strResult = Func.GetAppCommonProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            // Replaces the default of 20 with the configured count; the property's own default is
            // also "20".
            listResultCount = Convert.ToInt16(strResult);
        }

        /// <summary>
        /// Takes each combo's inner toggle button out of the tab order, so Tab and Enter stop once
        /// per combo. A combo whose toggle button is not found is skipped.
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            ToggleButton toggleButton = Common.FindVisualChild<ToggleButton>(ComboPositionEffect);
            if (toggleButton != null)
            {
                toggleButton.IsTabStop = false;
            }

            toggleButton = Common.FindVisualChild<ToggleButton>(ComboOrderType);
            if (toggleButton != null)
            {
                toggleButton.IsTabStop = false;
            }

            toggleButton = Common.FindVisualChild<ToggleButton>(ComboTimeInForce);
            if (toggleButton != null)
            {
                toggleButton.IsTabStop = false;
            }
        }

        private void OrderBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the ticket border while a child has focus; GotFocus and LostFocus bubble
            // up from the children.
            this.BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as System.Windows.Media.SolidColorBrush;
        }

        private void OrderBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.BorderFocus.BorderBrush = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Enter moves focus on through the ticket, and Alt with a letter fills the price from the
        /// quote row.
        /// </summary>
        private void OrderBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    MoveToNextUIElement(e);
                }
                else
                {
                    // With Alt held, WPF reports the letter in SystemKey rather than Key, so the
                    // switch reads SystemKey.
                    if (System.Windows.Input.Keyboard.Modifiers.Equals(System.Windows.Input.ModifierKeys.Alt))
                    {
                        string strPrice = "";
                        // The shortcuts are Alt+B for bid, Alt+S for ask, Alt+U for upper limit
                        // and Alt+L for lower limit. Alt+R loads the close-position setup and sets
                        // no price.
                        MiniQuoteData mData = dataList.Count > 0 ? dataList[0] : null;

                        switch (e.SystemKey)
                        {
                            case System.Windows.Input.Key.B:
                                if (mData != null)
                                    strPrice = mData.Bid;
                                break;
                            case System.Windows.Input.Key.L:
                                if (mData != null)
                                    strPrice = mData.LowerLimitPrice;
                                break;
                            case System.Windows.Input.Key.R:
                                LoadClosePositionSetting();
                                break;
                            case System.Windows.Input.Key.S:
                                if (mData != null)
                                    strPrice = mData.Ask;
                                break;
                            case System.Windows.Input.Key.U:
                                if (mData != null)
                                    strPrice = mData.UpperLimitPrice;
                                break;
                            case System.Windows.Input.Key.C:
                                break;
                            case System.Windows.Input.Key.D:
                                break;
                            case System.Windows.Input.Key.T:
                                break;
                            default:
                                break;
                        }

                        // An empty quote field, such as no bid yet, leaves the price box alone.
                        // The update is queued, so focus moves after the key handling finishes.
                        if (strPrice != "")
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                Text_Price.Text = strPrice;
                                Text_Price.Focus();
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void OrderBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape) //按Esc時focus在代碼欄位上 去做SymbolLookup
            {
                // The auto-complete box's inner TextBox takes focus with all text selected, so
                // typing replaces the symbol.
                TextBox textBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (textBox != null)
                {
                    textBox.Focus();
                    System.Windows.Input.Keyboard.Focus(textBox);
                    textBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// This only locks the contract box; passing false does not unlock one locked earlier.
        /// </summary>
        public void IsPopupWindow(bool bPopup)
        {
            if (bPopup)
            {
                TextBox contractTextBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (contractTextBox != null)
                {
                    contractTextBox.IsReadOnly = true;
                }
            }
        }

        private void MoveToNextUIElement(System.Windows.Input.KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            System.Windows.Input.FocusNavigationDirection focusDirection = System.Windows.Input.FocusNavigationDirection.Next;
            // Shift+Enter moves backwards through the tab order.
            if (System.Windows.Input.Keyboard.Modifiers.Equals(System.Windows.Input.ModifierKeys.Shift))
            {
                focusDirection = System.Windows.Input.FocusNavigationDirection.Previous;
            }

            // MoveFocus takes a TraveralReqest as its argument.
            System.Windows.Input.TraversalRequest request = new System.Windows.Input.TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus == ButtonSubmit)
            {
                // From the submit button, Enter wraps back to the contract box instead of leaving
                // the ticket.
                TextBox codeTextBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (codeTextBox != null)
                {
                    codeTextBox.Focus();
                    codeTextBox.SelectAll();
                }
            }
            else
            {
                if (elementWithFocus != null)
                {
                    // The key is marked handled only when focus actually moved.
                    if (elementWithFocus.MoveFocus(request))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares an order that closes the current position. The quantity is the position's size
        /// and the side is opposite to it. The price is a limit from the quote, and the combos get
        /// the items tagged "2", "ROD" and "4".
        /// </summary>
        private void LoadClosePositionSetting()
        {
            if (orderData != null)
            {
                // Load Position
                int nQty = Convert.ToInt16(orderData.Position);
                // Signed position text such as "+3" or "-2" parses to its sign and size. A flat
                // position does nothing.
                if (nQty == 0) return;

				this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
				{
					try
					{
						// Load Qty
						Text_Qty.Text = orderData.Position;
					    // The sign is stripped, so "-2" gives a quantity of 2.
					    Text_Qty.Text = Text_Qty.Text.TrimStart(new char[] { '+', '-' });

						// Load Buy Sell
						if (nQty > 0)
						{
							// A long position such as +3 is closed by selling, and a short one by
							// buying. The click handlers are called directly with null arguments,
							// which they do not read.
							ButtonSell_Click(ButtonSell, null);
						}
						else
						{
							ButtonBuy_Click(ButtonBuy, null);
						}

						//Load OrderType (Limit)
						foreach (ComboBoxItem item in ComboOrderType.Items)
						{
							// Items are matched by Tag rather than by position in the list.
							if (item.Tag.ToString() == "2")
							{
								ComboOrderType.SelectedIndex = ComboOrderType.Items.IndexOf(item);
								break;
							}
						}

						// Load Price
						if (dataList.Count > 0)
						{
							// Selling out of a long takes the bid; buying back a short takes the
							// ask.
							if (nQty > 0)
								Text_Price.Text = dataList[0].Bid;
							else
								Text_Price.Text = dataList[0].Ask;
						}

						//Load TimeInForce
						foreach (ComboBoxItem item in ComboTimeInForce.Items)
						{
							if (item.Tag.ToString() == "ROD")
							{
								ComboTimeInForce.SelectedIndex = ComboTimeInForce.Items.IndexOf(item);
								break;
							}
						}

						//Load Position Effect
						foreach (ComboBoxItem item in ComboPositionEffect.Items)
						{
							if (item.Tag.ToString() == "4")
							{
								ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(item);
								break;
							}
						}
					}
					catch (Exception e)
					{
						Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
					}
				}));
            }
        }

        //Receive Framework Message
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Group carries the message name. The branches match the names registered in the
            // constructor.
            string message = Group as string;
            if (message == "I4_ChangeSymbol")
            {
                QuasaVan.DataObject DObject = MsgData as QuasaVan.DataObject;

                // A symbol change is ignored until an account is selected.
                if (DObject == null || AccountManager.selectedAccount == null)
                    return;

                // A missing side or quantity defaults to 1, a buy of one lot. The contract loads
                // as a normal order, type 2.
                int defaultSide = DObject.Side != null && DObject.Side != "" ? Convert.ToInt16(DObject.Side) : 1;
                int defaultQty = DObject.Qty != null && DObject.Qty != "" ? Convert.ToInt16(DObject.Qty) : 1;

                SetData(2, DObject.Symbol, DObject.SecurityName,
                    defaultQty, defaultSide, DObject.Price);
            }
            else if (message == "KeyTrader_ChangeAccount")
            {
                try
                {
                    if (AccountManager.selectedAccount != null)
                    {
                        // Only the account fields of the current orderData change; the contract
                        // and the position shown are not reloaded.
                        orderData.Account = AccountManager.strSelectedAccount;
                        orderData.AccountName = AccountManager.selectedAccount.AccountName;
                        orderData.BrokerID = AccountManager.selectedAccount.BrokerID;
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            else if (message == "KeyTrader_Position_RefreshData")
            {
                // Recomputes the loaded contract's position from AccountManager.
                UpdatePosition();
            }
            else if (message == ucFocusGroup) //SendMessage focus on Text_Contract
            {
                TextBox contractTextBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (contractTextBox != null)
                {
                    contractTextBox.Focus();
                    contractTextBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Returns early for an empty symbol or a null QuoteAPI; the subscription runs on its own
        /// thread.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null) return;

            new Thread(() =>
            {
                Quote.SubSymbol(QuoteAPI, 1, symbol);
            }).Start();
        }

        /// <summary>
        /// Unsubscribes a symbol the way DoSubSymbol subscribes one. It does nothing for an empty
        /// symbol or with no connection, and otherwise runs on a new thread.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null) return;
            
            new Thread(() =>
            {
                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
            }).Start();
        }

        /// <summary>
        /// Creates the ticket's quote connection once, for the one-row quote of its contract, and
        /// subscribes a contract set before the ticket was loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is reattached. This guard keeps a single
            // connection and a single handler.
            if (QuoteAPI != null) return;

            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            // Host and system name come from global app data, defaulting to "." and an empty name.
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            // A contract loaded before this point was not subscribed, because DoSubSymbol returns
            // while QuoteAPI is null.
            DoSubSymbol(orderData.Symbol);
        }

        /// <summary>
        /// A real-time quote of the ticket's contract fills the quote row; its last price gives the
        /// tick the price spinners step by.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Only data type 1 is handled; other quote data is ignored.
            if (DataType != 1) return;
            try
            {
                string symbol;
                long bid, ask, last, upper, lower;
                // Security types 1, 2 and 3 carry stock, future and option quotes with the same
                // fields. Any other type is dropped.
                switch (SecurityType)
                {
                    case 1:
                        QuoteDataStock stock = (QuoteDataStock)QuoteData;
                        symbol = stock.Symbol; bid = stock.Bid; ask = stock.Ask; last = stock.TradingPrice; upper = stock.UpperLimitPrice; lower = stock.LowerLimitPrice;
                        break;
                    case 2:
                        QuoteDataFuture future = (QuoteDataFuture)QuoteData;
                        symbol = future.Symbol; bid = future.Bid; ask = future.Ask; last = future.TradingPrice; upper = future.UpperLimitPrice; lower = future.LowerLimitPrice;
                        break;
                    case 3:
                        QuoteDataOption option = (QuoteDataOption)QuoteData;
                        symbol = option.Symbol; bid = option.Bid; ask = option.Ask; last = option.TradingPrice; upper = option.UpperLimitPrice; lower = option.LowerLimitPrice;
                        break;
                    default:
                        return;
                }
                // Quotes for any symbol other than the loaded contract are ignored.
                if (orderData == null || symbol != orderData.Symbol || dataList.Count == 0) return;

                MiniQuoteData mData = dataList[0];
                // long.MinValue marks a missing field and is shown as empty, which also makes the
                // Alt price shortcuts skip it.
                mData.Bid = bid == long.MinValue ? "" : Util.ConvertToDisplay(symbol, bid);
                mData.Ask = ask == long.MinValue ? "" : Util.ConvertToDisplay(symbol, ask);
                mData.LastPrice = last == long.MinValue ? "" : Util.ConvertToDisplay(symbol, last);
                mData.UpperLimitPrice = upper == long.MinValue ? "" : Util.ConvertToDisplay(symbol, upper);
                mData.LowerLimitPrice = lower == long.MinValue ? "" : Util.ConvertToDisplay(symbol, lower);
                // The tick comes from the last traded price converted to a decimal price, trade
                // units divided by PRICE_FACTOR. Without a last price, the previous tick stays.
                if (last != long.MinValue)
                    m_priceInterval = Util.GetPriceTickSize(symbol, last / (decimal)Defines.PRICE_FACTOR);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Puts the focus on the quantity once the ticket's pending updates have run, as a popup
        /// ticket (its contract fixed) opens.
        /// </summary>
        public void SetDefaultFocus()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                TextBox qtyTextBox = Common.FindVisualChild<TextBox>(Text_Qty);
                if (qtyTextBox != null)
                {
                    qtyTextBox.Focus();
                    qtyTextBox.SelectAll();
                }
            }));
        }

        //更新Now Position
        private void UpdatePosition()
        {
            // Same lookup as in SetData, but a missing entry resets the quantities to 0, the text
            // to empty and the colour to that of a zero position.
            if (AccountManager.dict_positionData.ContainsKey(orderData.Account + orderData.Symbol))
            {    
                PositionData posData = AccountManager.dict_positionData[orderData.Account + orderData.Symbol];

                orderData.TQty = posData.TQty;
                orderData.YQty = posData.YQty;
                int totalQty = posData.TQty + posData.YQty;
                orderData.Position = totalQty.ToString("+#;-#;0");

                orderData.Color_Position = AccountManager.getColorType(1, totalQty, 0, 0, 0);
            }
            else
            {
                orderData.TQty = 0;
                orderData.YQty = 0;
                orderData.Position = "";
                orderData.Color_Position = AccountManager.getColorType(1, 0, 0, 0, 0);
            }
        }

        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            PlaceOrder();
        }

        //下單
        private void PlaceOrder()
        {
            // Nothing is sent without a selected account.
            if (AccountManager.selectedAccount == null) return;

            try
            {
                //Position effect|Order Type|Time In Force
                ComboBoxItem cbiPositionEffect = ComboPositionEffect.SelectedItem as ComboBoxItem;
                // Position effect and order type codes come from the selected items' Tag values. A
                // combo with no selection throws here, and the error is logged.
                int PositionEffect = int.Parse(cbiPositionEffect.Tag.ToString());

                ComboBoxItem cbiOrderType = ComboOrderType.SelectedItem as ComboBoxItem;
                int OrderType = int.Parse(cbiOrderType.Tag.ToString());

                // Time in force is the item's position plus one, so the first item sends 1 and the
                // combo's item order defines the codes.
                int TimeInForce = ComboTimeInForce.SelectedIndex + 1;

                // A zero quantity, which is what an emptied quantity box stores, sends nothing.
                // Only symbols with the TC.F. or TC.O. prefix are sent.
                if (orderData.Qty > 0)
                {
                    if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {
                        PlaceFutureOptionOrder(PositionEffect, OrderType, TimeInForce);

                        // PlaceFutureOptionOrder logs its own failures and returns, so the ticket
                        // hides or refocuses either way.
                        if (bPopupOrderBox)
                        {
                            Window ucWindow = this.Parent as Window;
                            if (ucWindow != null)
                            {
                                ucWindow.Hide();
                            }
                        }
                        else
                        {
                            TextBox Text_Qty_TextBox = Common.FindVisualChild<TextBox>(Text_Qty);
                            if (Text_Qty_TextBox != null)
                            {
                                Text_Qty_TextBox.Focus();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private string GetGUID()
        {
            // Format "N" gives 32 hexadecimal digits without hyphens.
            string newUID = Guid.NewGuid().ToString("N");
            return newUID;
        }

        //FutureOption下單
        private void PlaceFutureOptionOrder(int PositionEffect, int OrderType, int TimeInForce)
        {
            if (AccountManager.selectedAccount == null) return;

            try
            {
                //Account|BrokerID
                string Account = AccountManager.strSelectedAccount;
                string Contract = orderData.Contract;
                string BrokerID = AccountManager.selectedAccount.BrokerID;
                // An empty account or broker ID stops before any order object is built.
                if (Account == "" || BrokerID == "") return;

                //Construct Order Object
                NOPFutOpt Order = new NOPFutOpt();
                Order.Symbol = orderData.Symbol;
                Order.BrokerID = BrokerID;
                Order.Account = Account;
                Order.OrderQty = orderData.Qty;
                Order.Strategy = Func.GetAppProperty("Q7_Trade.OrderBox PlaceOrder", "").ToString();
                Order.UserKey1 = Member.MemberID;
                Order.UserKey2 = Func.GetResource("App.Name", null).ToString();
                Order.TimeInForce = TimeInForce;
                Order.PositionEffect = PositionEffect;
                Order.OrderType = OrderType;

                //Price|StopPrice
                switch (OrderType)
                {
                    case 1: //Market
                        Order.Price = "0";
                        break;
                    case 2: //Limit
                        {
                            long tradePrice = Util.ConvertToTrade(orderData.Symbol, this.Text_Price.Text);
                            Order.Price = tradePrice.ToString();
                        }
                        break;
                    case 3: //Stop
                        {
                            long tradeStopPrice = Util.ConvertToTrade(orderData.Symbol, this.Text_StopPrice.Text);

                            Order.StopPrice = tradeStopPrice.ToString();
                            Order.Price = 0.ToString();
                        }
                        break;
                    case 4: //StopLimit
                        {
                            long tradeStopPrice = Util.ConvertToTrade(orderData.Symbol, this.Text_StopPrice.Text);
                            long tradePrice = Util.ConvertToTrade(orderData.Symbol, this.Text_Price.Text);

                            Order.StopPrice = tradeStopPrice.ToString();
                            Order.Price = tradePrice.ToString();
                        }
                        break;
                }

                //Msg
                string strMsg = "";

                Order.Side = orderData.Side;
                // Side 1 reads Buy and side 2 reads Sell in the message, so side 2 with quantity 3
                // gives "Sell Qty=3".
                if (orderData.Side == 1)
                    strMsg = "Buy";
                else if (orderData.Side == 2)
                    strMsg = "Sell";

                strMsg = strMsg + " Qty=" + orderData.Qty;

                //UserKey3 - Msg|OTO|OCO|OTOCO
                JObject joUserKey3 = new JObject();
                joUserKey3["MSG"] = strMsg;

                string strGUID = "";
                List<string> condList = new List<string>();       // compound order seq string

                if (condList.Count > 0)
                {
                    if (strGUID == "")
                        strGUID = GetGUID();

                    joUserKey3["COND"] = String.Join(",", condList.ToArray());
                }

                // UserKey3 is compact JSON, for example {"MSG":"Sell Qty=3"}.
                Order.UserKey3 = joUserKey3.ToString(Newtonsoft.Json.Formatting.None);

                //FIX
                if (TradeAPI != null) //API trade mode
                {
                    if (strGUID != "")
                    {
                        if (condList.Count == 1)
                        {
                            Order.GroupID = "OTOID=" + strGUID;
                            Order.GroupType = 3; // 3:OTO
                        }
                        else if (condList.Count == 2)
                        {
                            Order.GroupID = "OTOCOID=" + strGUID;
                            Order.GroupType = 4; // 4:OTOCO
                        }
                    }

                    Order.Synthetic = 0;
                    TradeAPI.NewOrder2(9, Order);

                    // SysLogMessage
                    Func.SystemLogger(LogStatus.Information, this, "[New Order] " +
                        "●[Symbol]" + Order.Symbol.ToString() +
                        " ●[BrokerID]" + Order.BrokerID.ToString() +
                        " ●[Account]" + Order.Account.ToString() +
                        " ●[OrderQty]" + Order.OrderQty.ToString() +
                        " ●[UserKey1]" + Order.UserKey1.ToString() +
                        " ●[UserKey2]" + Order.UserKey2.ToString() +
                        " ●[UserKey3]" + Order.UserKey3.ToString() +
                        " ●[Side]" + Order.Side.ToString() +
                        " ●[OrderType]" + Order.OrderType.ToString() +
                        " ●[PositionEffect]" + Order.PositionEffect.ToString() +
                        " ●[TimeInForce]" + Order.TimeInForce.ToString() +
                        " ●[Price]" + Order.Price.ToString() +
                        " ●[StopPrice]" + Order.StopPrice.ToString() +
                        " ●[TouchPrice]" + Order.TouchPrice.ToString() +
                        " ●[TouchField]" + Order.TouchField.ToString() +
                        " ●[TouchCondition]" + Order.TouchCondition.ToString() +
                        " ●[GroupType]" + Order.GroupType.ToString() +
                        " ●[GroupID]" + Order.GroupID.ToString() +
                        " ●[ExtCommands]" + Order.ExtCommands.ToString());
                }
                else
                {
                    // Without a trade connection, the order is passed as a request on the
                    // Order.UserControl4.CloseFutureOptionPosition group.
                    Func.SendMessage(this, MessageType.Request, Order, "Order.UserControl4.CloseFutureOptionPosition");
                }
            }
            catch (Exception msgEx)
            {
                Func.SystemLogger(LogStatus.Critical, this, msgEx.Message + Environment.NewLine + msgEx.StackTrace);
            }
        }


        //Control Event
        private void ButtonBuy_Click(object sender, RoutedEventArgs e)
        {
            //if button is already checked and clicked again, we don't turn it off
            if (ButtonSell.IsChecked == false)
            {
                ButtonBuy.IsChecked = true;
            }

            // Side is set to buy and Sell is cleared on every call, so the keyboard and
            // close-position code can call this directly to switch sides.
            orderData.Side = 1;
            ButtonSell.IsChecked = false;
         }

        private void ButtonSell_Click(object sender, RoutedEventArgs e)
        {
            //if button is already checked and clicked again, we don't turn it off 
            if (ButtonBuy.IsChecked == false)
            {
                ButtonSell.IsChecked = true;
            }

            // Mirrors the Buy handler: Side becomes 2 and Buy is cleared on every call.
            orderData.Side = 2;
            ButtonBuy.IsChecked = false;
        }

        private void ButtonSell_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // The Sell button reacts to the arrows only without modifiers. Left selects buy
                // and Right selects sell, and handling the key keeps the arrow from moving focus.
                if (System.Windows.Input.Keyboard.Modifiers.Equals(System.Windows.Input.ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.Left:
                            ButtonBuy.IsChecked = true;
                            ButtonBuy_Click(this, e);
                            e.Handled = true;
                            break;

                        case System.Windows.Input.Key.Right:
                            ButtonSell.IsChecked = true;
                            ButtonSell_Click(this, e);
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ButtonBuy_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // The Buy button handles arrows with any modifier and swallows Return on key down.
                // Return then only moves focus through the ticket's KeyUp handler.
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Left:
                        ButtonBuy.IsChecked = true;
                        ButtonBuy_Click(this, e);
                        e.Handled = true;
                        break;

                    case System.Windows.Input.Key.Right:
                        ButtonSell.IsChecked = true;
                        ButtonSell_Click(this, e);
                        e.Handled = true;
                        break;

                    case System.Windows.Input.Key.Return:
                        e.Handled = true;
                        break;

                    case System.Windows.Input.Key.Up:
                        break;

                    case System.Windows.Input.Key.Down:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ButtonSpinner_Price_Spin(object sender, SpinEventArgs e)
        {
            int diff = 0;

            // Any direction other than Increase steps down.
            if (e.Direction == SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }

            CalcTickPrice(Text_Price, diff);
        }

        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only the wheel's sign matters, so one event moves one tick. A zero delta does
            // nothing.
            if (e.Delta > 0)
            {
                CalcTickPrice(Text_Price, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_Price, -1);
            }
        }

        private void ButtonSpinner_StopPrice_Spin(object sender, SpinEventArgs e)
        {
            int diff = 0;

            if (e.Direction == SpinDirection.Increase)
            {
                diff = 1;
            }
            else
            {
                diff = -1;
            }

            CalcTickPrice(Text_StopPrice, diff);
        }

        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                CalcTickPrice(Text_StopPrice, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_StopPrice, -1);
            }
        }

        //CalcTickPrice
        private void CalcTickPrice(System.Windows.Controls.TextBox textBox, int diff)
        {
            // With no tick known yet, steps are ignored; a negative interval is ignored as well.
            if (m_priceInterval == 0) return;

            if (m_priceInterval > 0)
            {
                try
                {
                    // The step is done in integer trade units: the tick times PRICE_FACTOR, times
                    // diff, added to the converted text and then converted back for display.
                    long newPrice = Util.ConvertToTrade(orderData.Symbol, textBox.Text);
                    long adjustedInterval = (long)(m_priceInterval * Defines.PRICE_FACTOR);

                    newPrice += diff * adjustedInterval;

                    string newDisplayPrice = Util.ConvertToDisplay(orderData.Symbol, newPrice);
                    // The text changes only after both conversions succeed. Any exception leaves
                    // it as it was and is logged.
                    textBox.Text = newDisplayPrice;
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Choosing a lookup result loads it as a normal buy of one lot with no price. Closing the
        /// list with nothing selected changes nothing.
        /// </summary>
        void Text_Contract_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            if (Text_Contract.SelectedItem == null)
                return;

            SymbolLookupData symbol = Text_Contract.SelectedItem as SymbolLookupData;

            if (symbol.ID != null && symbol.ID != "")
            {
                SetData(2, symbol.ID, symbol.Name,
                    1, 1, "");
            }
        }

        void Text_Contract_Populating(object sender, System.Windows.Controls.PopulatingEventArgs e)
        {
            // Each populate request reruns the lookup with the current text.
            DoSymbolLookup(Text_Contract.Text);
        }

        void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An emptied quantity box stores 0, which PlaceOrder does not send.
            orderData.Qty = this.Text_Qty.Value ?? 0;
        }

        void Text_Price_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Price arrows work only without modifiers, and each key press moves the price by one
            // tick.
            if (System.Windows.Input.Keyboard.Modifiers.Equals(System.Windows.Input.ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Up:
                        CalcTickPrice(Text_Price, -1);
                        break;
                    case System.Windows.Input.Key.Down:
                        CalcTickPrice(Text_Price, 1);
                        break;
                }
            }
        }

        void Text_StopPrice_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers.Equals(System.Windows.Input.ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Up:
                        CalcTickPrice(Text_StopPrice, -1);
                        break;
                    case System.Windows.Input.Key.Down:
                        CalcTickPrice(Text_StopPrice, 1);
                        break;
                }
            }
        }

        void ComboTimeInForce_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Return on a closed combo is marked handled, so the combo does not act on it. The
                // ticket's KeyUp handler still moves focus to the next field.
                if (!ComboTimeInForce.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }

        void ComboOrderType_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Same Return handling as the time-in-force combo.
                if (!ComboOrderType.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }

        void ComboPositionEffect_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Same Return handling as the time-in-force combo.
                if (!ComboPositionEffect.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }

        void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem selectedItem = ComboPositionEffect.SelectedItem as ComboBoxItem;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens while orderData is null.
            if (orderData == null)
                return;

            try
            {
                ComboBoxItem selectedItem = ComboOrderType.SelectedItem as ComboBoxItem;
                // The index is captured now for the deferred step of the "-1" item.
                int nSelectedIndex = ComboOrderType.SelectedIndex;
                OrderType = selectedItem.Tag.ToString();

                switch (selectedItem.Tag.ToString())
                {
                    // The item tagged "-1" shows both stop flags and collapses
                    // AdvanceItemVisibility. Once this change has finished, it moves the selection
                    // to the item above and reopens the list, so an item chosen at index 4 ends at
                    // index 3. That second change runs this handler again with the new item's tag.
                    case "-1":
                        {
                            orderData.AdvanceItemVisibility = Visibility.Collapsed;
                            orderData.StopFlagVisibility = Visibility.Visible;
                            orderData.StopLimitFlagVisibility = Visibility.Visible;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                    ComboOrderType.IsDropDownOpen = true;
                                }
                                catch (Exception ev)
                                {
                                    Func.SystemLogger(LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                                }
                            }));
                        }
                        break;
                    case "1": //Market
                        {
                            // Market sets time in force to index 1, blanks and disables the stop
                            // price, and shows the c07 resource text in a disabled price box.
                            ComboTimeInForce.SelectedIndex = 1;

                            if (OrderTypeMatrix.ContainsKey("MARKET"))
                            {
                                string orderTypeControl = OrderTypeMatrix["MARKET"];

                                // Each time-in-force visibility needs its name in both the matrix
                                // entry and TimeInForceList.
                                if (orderTypeControl.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = Visibility.Collapsed;
                                }

                                if (orderTypeControl.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = Visibility.Collapsed;
                                }

                                if (orderTypeControl.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                {
                                    orderData.FOKVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.FOKVisibility = Visibility.Collapsed;
                                }
                            }

                            // Deferred to ContextIdle like the other ticket updates, so it runs
                            // after work already queued at that priority.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    Text_StopPrice.Text = "";
                                    GridStopPrice.IsEnabled = false;
                                    GridStopPrice.Background = System.Windows.Media.Brushes.DarkGray;
                                    Text_Price.Text = Func.GetResource("KeyTrader.OrderBox.c07", null).ToString();
                                    Text_Price.IsEnabled = false;
                                }
                                catch (Exception ev)
                                {
                                    Func.SystemLogger(LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                                }
                            }));
                        }
                        break;

                    case "2": //Limit
                        {
                            // Limit enables the price, sets time in force to index 0, and fills
                            // the price from the bid when Buy is checked or from the ask when Sell
                            // is.
                            Text_Price.IsEnabled = true;
                            ComboTimeInForce.SelectedIndex = 0;

                            if (OrderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                string orderTypeControl = OrderTypeMatrix["LIMIT"];

                                if (orderTypeControl.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = Visibility.Collapsed;
                                }

                                if (orderTypeControl.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = Visibility.Collapsed;
                                }

                                if (orderTypeControl.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                {
                                    orderData.FOKVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    orderData.FOKVisibility = Visibility.Collapsed;
                                }
                            }

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    Text_StopPrice.Text = "";
                                    GridStopPrice.IsEnabled = false;
                                    GridStopPrice.Background = System.Windows.Media.Brushes.DarkGray;
                                    Text_Price.IsEnabled = true;

                                    if (ButtonBuy.IsChecked.Value)
                                    {
                                        Text_Price.Text = dataList[0].Bid;
                                    }
                                    else if (ButtonSell.IsChecked.Value)
                                    {
                                        Text_Price.Text = dataList[0].Ask;
                                    }
                                }
                                catch (Exception ev)
                                {
                                    Func.SystemLogger(LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                                }
                            }));
                        }
                        break;

                    case "3": //Stop
                        {
                            // Stop sets time in force to index 0 and fills the stop price from the
                            // ask for a buy or the bid for a sell. It shows the c07 text in a
                            // disabled price box.
                            ComboTimeInForce.SelectedIndex = 0;
                            GridPrice.Visibility = Visibility.Visible;
                            GridStopPrice.Visibility = Visibility.Visible;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    Text_StopPrice.Text = "";
                                    GridStopPrice.IsEnabled = true;
                                    GridStopPrice.Background = System.Windows.Media.Brushes.Transparent;
                                    Text_Price.Text = Func.GetResource("KeyTrader.OrderBox.c07", null).ToString();
                                    Text_Price.IsEnabled = false;

                                    if (ButtonBuy.IsChecked.Value)
                                    {
                                        Text_StopPrice.Text = dataList[0].Ask;
                                    }
                                    else if (ButtonSell.IsChecked.Value)
                                    {
                                        Text_StopPrice.Text = dataList[0].Bid;
                                    }
                                }
                                catch (Exception ev)
                                {
                                    Func.SystemLogger(LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                                }
                            }));
                        }
                        break;

                    case "4": //Stop Limit
                        {
                            // Stop limit makes all its changes deferred. Both price boxes start at
                            // the bid for a sell and at the ask for a buy.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    GridStopPrice.IsEnabled = true;
                                    GridStopPrice.Background = System.Windows.Media.Brushes.Transparent;
                                    Text_Price.IsEnabled = true;

                                    ComboTimeInForce.SelectedIndex = 0;
                                    GridPrice.Visibility = Visibility.Visible;
                                    GridStopPrice.Visibility = Visibility.Visible;

                                    if (ButtonSell.IsChecked.Value)
                                    {
                                        Text_StopPrice.Text = dataList[0].Bid;
                                        Text_Price.Text = dataList[0].Bid;
                                    }
                                    else if (ButtonBuy.IsChecked.Value)
                                    {
                                        Text_StopPrice.Text = dataList[0].Ask;
                                        Text_Price.Text = dataList[0].Ask;
                                    }
                                }
                                catch (Exception ev)
                                {
                                    Func.SystemLogger(LogStatus.Critical, this, ev.Message + Environment.NewLine + ev.StackTrace);
                                }
                            }));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking a quote cell copies its text into the price box. An empty cell, or a click that
        /// finds no cell or row, changes nothing.
        /// </summary>
        void myDataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Both the cell and its row are hit-tested at the mouse point, and the cell's
                // content is read as a TextBlock.
                DataGridCell cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (cell == null) return;
                DataGridRow row = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
                if (row == null) return;

                TextBlock content = cell.Content as TextBlock;
                string strPrice = content.Text;

                if (strPrice != "")
                {
                    // Normal priority, so the price updates ahead of any queued ContextIdle work.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        Text_Price.Text = strPrice;
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
