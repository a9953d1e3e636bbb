/*
 * Shows the shared position list in a grid, filtered to the account in
 * AccountManager.strSelectedAccount and sorted by account, product and long/short, and lets the
 * user close positions from it. Closing a row with a TC.S., TC.F. or TC.O. symbol sends one
 * offsetting order per side that holds quantity through AccountManager.TradeAPI. The order is
 * built by a stock, future or option routine and priced at market, at the quote, or at the last
 * price shifted by ticks. Keyboard input is taken over at control level: Up/Down move the
 * selection, and Alt chords open the shared popup order box, close the selected row or close every
 * visible row. Column order, visibility and frozen count are saved to app properties when changed
 * from the grid or its menu, and read back on the first load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;

using I4Framework;
using System.Collections.Generic;
using Q7Trader;
using static I4Framework.Define;

using QuasaVan;

using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;

namespace Q7_Trade
{
    /// <summary>
    /// Position.xaml 的互動邏輯
    /// </summary>
    public partial class Position : UserControl
    {
        /// <summary>
        /// Message group name unique to this instance, built from its hash code in the constructor;
        /// a message on this group makes the control select a row and take keyboard focus.
        /// </summary>
        private string ucFocusGroup = "";
        /// <summary>
        /// Display index of the column last right-clicked, whether header or cell, or -1 when none
        /// has been; the freeze menu item freezes every column up to and including it.
        /// </summary>
        private int frozenColumnIndex = -1;

        public Position()
        {
            InitializeComponent();

            // RadioBtn0 is checked before RadioBtn_Checked is hooked up, so this initial check
            // does not reach the handler and listType stays null until a radio button is checked
            // later.
            RadioBtn0.IsChecked = true;

            this.GotFocus += Position_GotFocus;
            this.LostFocus += Position_LostFocus;
            this.KeyUp += Position_KeyUp;
            this.PreviewKeyDown += Position_PreviewKeyDown;

            RadioBtn0.Checked += RadioBtn_Checked;
            RadioBtn1.Checked += RadioBtn_Checked;

            Btn_AllCancel.Click += Btn_AllCancel_Click;

            // The grid's data view is not built here but in UserControl_Loaded, so view is null
            // until the control has loaded once.
            myDataGrid.PreviewKeyDown += myDataGrid_PreviewKeyDown;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

            // Subscribes to the account-change and refresh groups, the same names
            // OnFrameworkMessageEx switches on.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Position_RefreshData", false);

            // Appending this instance's hash code gives each Position control its own focus group
            // name, which OnFrameworkMessageEx checks before any other group.
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);
        }

        /// <summary>
        /// Sorted and filtered view over AccountManager.positionDataList; it is the grid's
        /// ItemsSource, so myDataGrid.Items holds only the rows that pass the filter from
        /// SetFilter.
        /// </summary>
        System.Windows.Data.ListCollectionView view;
        /// <summary>
        /// Tag text of the radio button last checked through RadioBtn_Checked; null until one is
        /// checked after construction.
        /// </summary>
        string listType;

        /// <summary>
        /// Loaded can run more than once for a control that is re-added to the visual tree, so each
        /// one-time step is guarded: the view by its null check, and the menu, column restore and
        /// filter by the grid's ContextMenu still being null.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (view == null)
                {
                    // Sorting lives in the view rather than in the source list, so the shared list
                    // keeps its own order for any other consumer.
                    view = new System.Windows.Data.ListCollectionView(AccountManager.positionDataList);
                    view.SortDescriptions.Add(new SortDescription("Account", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription("Product", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription("LongShort", ListSortDirection.Ascending));
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();
                }
               
            }
            catch (Exception ex)
            {
                // A failure building the view is only logged; the block below still runs, and
                // SetFilter then does nothing because view is null.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            if (myDataGrid.ContextMenu == null)
            {
                // The menu is created here, so a later Loaded finds it set and skips the column
                // restore and filter; SetFilter relies on the view made above.
                myDataGrid.ContextMenu = CreateContentMenu();
                RestoreColumnSetting();
                SetFilter();
            }
        }

        private void Position_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus and LostFocus are routed events, so focus moving between child elements of
            // the control raises them too; the border takes the themed focus brush and goes back
            // to transparent.
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }

        private void Position_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Arrow key-ups are swallowed because Position_PreviewKeyDown already moved the selection
        /// on key-down. Alt chords are read from e.SystemKey, since WPF reports Key.System in e.Key
        /// while Alt is held.
        /// </summary>
        private void Position_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                        case Key.Down:
                            e.Handled = true;
                            break;
                    }
                }
                else if (Keyboard.Modifiers.Equals(ModifierKeys.Alt))
                {
                    switch (e.SystemKey)
                    {
                        case Key.A:
                            // Alt+A checks RadioBtn0, which records its Tag through
                            // RadioBtn_Checked.
                            RadioBtn0.IsChecked = true;
                            break;
                        case Key.B:
                            {
                                // Alt+B acts on the grid's selected row and opens the order box
                                // only when that row's button is enabled and it holds sell
                                // quantity, passing the whole SumSellQty, side 2 and the average
                                // price.
                                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                                if (pdata != null)
                                {
                                    if (pdata.BtnEnable && pdata.SumSellQty > 0)
                                    {
                                        ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumSellQty, 2, pdata.AvgPrice);
                                    }
                                }
                            }
                            break;
                        case Key.C:
                            // Alt+C runs the same confirmed close-all flow as the button.
                            Btn_AllCancel_Click(Btn_AllCancel, new RoutedEventArgs());
                            break;
                        case Key.D:
                            break;
                        case Key.S:
                            {
                                // Alt+S mirrors Alt+B for the buy quantity, passing side 1.
                                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                                if (pdata != null)
                                {
                                    if (pdata.BtnEnable && pdata.SumBuyQty > 0)
                                    {
                                        ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumBuyQty, 1, pdata.AvgPrice);
                                    }
                                }
                            }
                            break;
                        case Key.X:
                            {
                                // Alt+X closes the selected row with CancelPosition's defaults,
                                // price_type 0 and no ticks, without a confirmation dialog.
                                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                                if (pdata != null)
                                {
                                    if (pdata.BtnEnable)
                                    {
                                        CancelPosition(pdata);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This tunnelling preview reaches the control before the grid; the grid's own
        /// PreviewKeyDown then marks every key handled, so the selection moves only through
        /// myDataGrid_Navigate.
        /// </summary>
        private void Position_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        myDataGrid_Navigate(-1);
                        break;
                    case Key.Down:
                        myDataGrid_Navigate(1);
                        break;
                    case Key.Right:
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches framework messages by the string form of Group: the per-instance focus group
        /// first, then the account-change and refresh groups; other groups are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == ucFocusGroup)
            {
                // Focus is queued at ContextIdle, below input, layout and render priority on the
                // dispatcher, and picks the first row when nothing is selected so the arrow keys
                // have a starting point.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                {
                    if (myDataGrid.SelectedIndex < 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                    }
                    myDataGrid.Focus();
                }));
                return;
            }

            switch (Group.ToString())
            {
                case "KeyTrader_ChangeAccount":                    
                    // The filter lambda reads strSelectedAccount every time it tests a row, so
                    // re-installing and refreshing the view checks each row against the newly
                    // chosen account.
                    SetFilter();                    
                    break;
                case "KeyTrader_Position_RefreshData":
                    // Refresh re-sorts and re-filters after row values change; it is skipped until
                    // UserControl_Loaded has built the view.
                    if (view != null)
                        view.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Closes a position row by sending an offsetting order for each side that has quantity, so
        /// a row with both SumBuyQty and SumSellQty above zero produces two orders. The symbol
        /// prefix picks the stock, future or option builder, and any other prefix sends nothing.
        /// price_type and tick pass through unchanged. An exception is logged, and if it comes from
        /// the buy order the sell order is not attempted.
        /// </summary>
        private void CancelPosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
            try
            {
                // Buy
                if (pdata.SumBuyQty > 0)
                {
                    int qty = pdata.SumBuyQty;
                    // side 1 stands for the bought quantity; each Close routine turns it into an
                    // order with Side 2.
                    int side = 1;
                    if (pdata.Symbol.StartsWith("TC.S."))
                    {
                        CloseStockPosition(pdata, qty, side, price_type, tick);
                    }
                    else if (pdata.Symbol.StartsWith("TC.F."))
                    {
                        CloseFuturePosition(pdata, qty, side, price_type, tick);
                    }
                    else if (pdata.Symbol.StartsWith("TC.O."))
                    {
                        CloseOptionPosition(pdata, qty, side, price_type, tick);
                    }
                }
                // Sell
                if (pdata.SumSellQty > 0)
                {
                    int qty = pdata.SumSellQty;
                    int side = 2;
                    if (pdata.Symbol.StartsWith("TC.S."))
                    {
                        CloseStockPosition(pdata, qty, side, price_type, tick);
                    }
                    else if (pdata.Symbol.StartsWith("TC.F."))
                    {
                        CloseFuturePosition(pdata, qty, side, price_type, tick);
                    }
                    else if (pdata.Symbol.StartsWith("TC.O."))
                    {
                        CloseOptionPosition(pdata, qty, side, price_type, tick);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds and sends a stock order that offsets qty of the given side. Prices are set as
        /// strings here, whereas the future and option builders set numeric prices, and no
        /// PositionEffect is set. Nothing is sent or logged when AccountManager.TradeAPI is null.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            string accCode = pdata.Account;
            string strCompID = pdata.BrokerID;

            var NOP = new TCTradeWrapperAPILib.NOPStock();
            NOP.Symbol = pdata.Symbol;
            NOP.BrokerID = strCompID;
            NOP.Account = accCode;
            NOP.OrderQty = qty;
            // Strategy comes from the CancelPositionStrategy app property, empty when unset;
            // UserKey1 and UserKey2 tag the order with the member ID and the application name.
            NOP.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
            NOP.UserKey1 = Member.MemberID;
            NOP.UserKey2 = NOP.UserKey2 = Func.GetResource("App.Name").ToString();

            switch (price_type)
            {
                case 0: // market
                    NOP.OrderType = 1;
                    NOP.TimeInForce = 2;
                    NOP.Price = "0";
                    break;
                case 1: // ask/bid
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    // Closing side 1 prices at the bid and closing side 2 at the ask, each
                    // converted by Util.ConvertToTrade for this symbol.
                    if (side == 1)
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                    }
                    else
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                    }
                    break;
                case 2: // last price + ticks
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    // The tick size string is parsed and scaled by Defines.PRICE_FACTOR before
                    // being added to the converted last price; for example, a size of 0.5 with a
                    // factor of 100 gives 50, so tick = 3 puts a side 1 close 150 below the last
                    // price and a side 2 close 150 above it. decimal.Parse throws on a missing or
                    // malformed size, and CancelPosition logs that.
                    decimal ticksize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long lastPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    long ilongTickSize = (long)(ticksize * Defines.PRICE_FACTOR);
                    if (side == 1) // bid - ticks
                    {
                        lastPrice -= (tick * ilongTickSize);
                    }
                    else // ask - ticks
                    {
                        lastPrice += (tick * ilongTickSize);
                    }

                    NOP.Price = lastPrice.ToString();
                    break;
            }

            // The order side is the opposite of the position side: side 1 sends Side 2 with the
            // memo Sell, side 2 sends Side 1 with Buy; any other value leaves Side unset and the
            // memo starts at the quantity.
            string strMemo = "";
            if (side == 1)
            {
                NOP.Side = 2;
                strMemo += "Sell";
            }
            else if (side == 2)
            {
                NOP.Side = 1;
                strMemo += "Buy";
            }

            strMemo += " Qty=" + qty;
            // The memo goes into UserKey3 as compact JSON, for example {"MSG":"Sell Qty=5"} when
            // closing five bought units.
            var jObj = new Newtonsoft.Json.Linq.JObject();
            jObj["MSG"] = strMemo;
            NOP.UserKey3 = jObj.ToString(Newtonsoft.Json.Formatting.None);

            if (AccountManager.TradeAPI != null)
            {
                // The first NewOrder argument differs per builder (stock, future, option); the log
                // line then records each order field as it was sent.
                int ret = AccountManager.TradeAPI.NewOrder(8, NOP);
                Func.SystemLogger(LogStatus.Success, this, "[New Order]" +
                                                 "[Exchange]" + NOP.Exchange.ToString() +
                                                 "[Security]" + NOP.Security.ToString() +
                                                 "[Symbol]" + NOP.Symbol.ToString() +
                                                 "[BrokerID]" + NOP.BrokerID.ToString() +
                                                 "[Account]" + NOP.Account.ToString() +
                                                 "[OrderQty]" + NOP.OrderQty.ToString() +
                                                 "[UserKey1]" + NOP.UserKey1.ToString() +
                                                 "[UserKey2]" + NOP.UserKey2.ToString() +
                                                 "[UserKey3]" + NOP.UserKey3.ToString() +
                                                 "[Side]" + NOP.Side.ToString() +
                                                 "[OrderType]" + NOP.OrderType.ToString() +
                                                 "[Price]" + NOP.Price.ToString() +
                                                 "[StopPrice]" + NOP.StopPrice.ToString() +
                                                 "[TimeInForce]" + NOP.TimeInForce.ToString() +
                                                 "[ExtCommands]" + NOP.ExtCommands.ToString());
            }
        }

        /// <summary>
        /// Same flow as CloseStockPosition with a future order object: the price is numeric,
        /// PositionEffect is set before sending, and NewOrder gets this builder's own first
        /// argument.
        /// </summary>
        private void CloseFuturePosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            string accCode = pdata.Account;
            string strCompID = pdata.BrokerID;

            var NOP = new TCTradeWrapperAPILib.NOPFuture();
            NOP.Symbol = pdata.Symbol;
            NOP.BrokerID = strCompID;
            NOP.Account = accCode;
            NOP.OrderQty = qty;
            NOP.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
            NOP.UserKey1 = Member.MemberID;
            NOP.UserKey2 = NOP.UserKey2 = Func.GetResource("App.Name").ToString();

            switch (price_type)
            {
                case 0: // market
                    NOP.OrderType = 1;
                    NOP.TimeInForce = 2;
                    NOP.Price = 0;
                    break;
                case 1: // ask/bid
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    if (side == 1)
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid);
                    }
                    else
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask);
                    }
                    break;
                case 2: // last price + ticks
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    decimal ticksize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long lastPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    long ilongTickSize = (long)(ticksize * Defines.PRICE_FACTOR);
                    if (side == 1) // bid - ticks
                    {
                        lastPrice -= (tick * ilongTickSize);
                    }
                    else // ask - ticks
                    {
                        lastPrice += (tick * ilongTickSize);
                    }

                    NOP.Price = lastPrice;
                    break;
            }

            string strMemo = "";
            if (side == 1)
            {
                NOP.Side = 2;
                strMemo += "Sell";
            }
            else if (side == 2)
            {
                NOP.Side = 1;
                strMemo += "Buy";
            }

            strMemo += " Qty=" + qty;
            var jObj = new Newtonsoft.Json.Linq.JObject();
            jObj["MSG"] = strMemo;
            NOP.UserKey3 = jObj.ToString(Newtonsoft.Json.Formatting.None);

            // PositionEffect is set on the future and option orders only; the stock order leaves
            // it alone.
            NOP.PositionEffect = 1;


            if (AccountManager.TradeAPI != null)
            {
                int ret = AccountManager.TradeAPI.NewOrder(9, NOP);
                Func.SystemLogger(LogStatus.Success, this, "[New Order]" +
                                                 "[Exchange]" + NOP.Exchange.ToString() +
                                                 "[Security]" + NOP.Security.ToString() +
                                                 "[Symbol]" + NOP.Symbol.ToString() +
                                                 "[BrokerID]" + NOP.BrokerID.ToString() +
                                                 "[Account]" + NOP.Account.ToString() +
                                                 "[OrderQty]" + NOP.OrderQty.ToString() +
                                                 "[UserKey1]" + NOP.UserKey1.ToString() +
                                                 "[UserKey2]" + NOP.UserKey2.ToString() +
                                                 "[UserKey3]" + NOP.UserKey3.ToString() +
                                                 "[Side]" + NOP.Side.ToString() +
                                                 "[OrderType]" + NOP.OrderType.ToString() +
                                                 "[Price]" + NOP.Price.ToString() +
                                                 "[StopPrice]" + NOP.StopPrice.ToString() +
                                                 "[PositionEffect]" + NOP.PositionEffect.ToString() +
                                                 "[TimeInForce]" + NOP.TimeInForce.ToString() +
                                                 "[ExtCommands]" + NOP.ExtCommands.ToString());
            }
        }

        /// <summary>
        /// Same flow as CloseFuturePosition with an option order object and its own NewOrder
        /// argument; pricing cases, side flip and memo match the other two builders, so keep all
        /// three in step when changing any of them.
        /// </summary>
        private void CloseOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            string accCode = pdata.Account;
            string strCompID = pdata.BrokerID;

            var NOP = new TCTradeWrapperAPILib.NOPOption();
            NOP.Symbol = pdata.Symbol;
            NOP.BrokerID = strCompID;
            NOP.Account = accCode;
            NOP.OrderQty = qty;
            NOP.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
            NOP.UserKey1 = Member.MemberID;
            NOP.UserKey2 = NOP.UserKey2 = Func.GetResource("App.Name").ToString();

            switch (price_type)
            {
                case 0: // market
                    NOP.OrderType = 1;
                    NOP.TimeInForce = 2;
                    NOP.Price = 0;
                    break;
                case 1: // ask/bid
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    if (side == 1)
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid);
                    }
                    else
                    {
                        NOP.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask);
                    }
                    break;
                case 2: // last price + ticks
                    NOP.OrderType = 2;
                    NOP.TimeInForce = 1;
                    decimal ticksize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long lastPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    long ilongTickSize = (long)(ticksize * Defines.PRICE_FACTOR);
                    if (side == 1) // bid - ticks
                    {
                        lastPrice -= (tick * ilongTickSize);
                    }
                    else // ask - ticks
                    {
                        lastPrice += (tick * ilongTickSize);
                    }

                    NOP.Price = lastPrice;
                    break;
            }

            string strMemo = "";
            if (side == 1)
            {
                NOP.Side = 2;
                strMemo += "Sell";
            }
            else if (side == 2)
            {
                NOP.Side = 1;
                strMemo += "Buy";
            }

            strMemo += " Qty=" + qty;
            var jObj = new Newtonsoft.Json.Linq.JObject();
            jObj["MSG"] = strMemo;
            NOP.UserKey3 = jObj.ToString(Newtonsoft.Json.Formatting.None);

            NOP.PositionEffect = 1;


            if (AccountManager.TradeAPI != null)
            {
                int ret = AccountManager.TradeAPI.NewOrder(10, NOP);
                Func.SystemLogger(LogStatus.Success, this, "[New Order]" +
                                                 "[Exchange]" + NOP.Exchange.ToString() +
                                                 "[Security]" + NOP.Security.ToString() +
                                                 "[Symbol]" + NOP.Symbol.ToString() +
                                                 "[BrokerID]" + NOP.BrokerID.ToString() +
                                                 "[Account]" + NOP.Account.ToString() +
                                                 "[OrderQty]" + NOP.OrderQty.ToString() +
                                                 "[UserKey1]" + NOP.UserKey1.ToString() +
                                                 "[UserKey2]" + NOP.UserKey2.ToString() +
                                                 "[UserKey3]" + NOP.UserKey3.ToString() +
                                                 "[Side]" + NOP.Side.ToString() +
                                                 "[OrderType]" + NOP.OrderType.ToString() +
                                                 "[Price]" + NOP.Price.ToString() +
                                                 "[StopPrice]" + NOP.StopPrice.ToString() +
                                                 "[PositionEffect]" + NOP.PositionEffect.ToString() +
                                                 "[TimeInForce]" + NOP.TimeInForce.ToString() +
                                                 "[ExtCommands]" + NOP.ExtCommands.ToString());
            }
        }
        /// <summary>
        /// Asks for confirmation, then closes every row in myDataGrid.Items, which through the
        /// view's filter are only the selected account's positions; each close uses
        /// CancelPosition's default market pricing.
        /// </summary>
        private void Btn_AllCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new DialogWindow(2, true, "", "");
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult.HasValue && dialog.DialogResult.Value && dialog.DialogResult == true)
                {
                    // Each row has its own try, so one failed close does not stop the remaining
                    // rows from being closed.
                    foreach (PositionData pdata in myDataGrid.Items)
                    {
                        try
                        {
                            CancelPosition(pdata);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The row comes from the clicked button's DataContext rather than from the grid selection.
        /// The dialog returns the chosen price_type and tick.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked element inherits the grid row's DataContext, which is that row's
                // PositionData.
                var fe = sender as FrameworkElement;
                PositionData pdata = (fe != null ? fe.DataContext : null) as PositionData;
                var win = new CloseAllPositionWindow(pdata);
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
                if (win.DialogResult.HasValue && win.DialogResult.Value && win.DialogResult == true)
                {
                    // The dialog's choice selects the pricing case in the Close routines: 0
                    // market, 1 quote, 2 last price shifted by tick steps.
                    CancelPosition(pdata, win.price_type, win.tick);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void MouseLeftButtonUp_BidAsk(object sender, MouseButtonEventArgs e)
        {
        }

        private void MouseLeftButtonUp_LongShort(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Stores the checked radio button's Tag as a string; a button without a Tag makes
        /// Tag.ToString() throw, and that is logged.
        /// </summary>
        private void RadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var radio = sender as RadioButton;
                listType = radio.Tag.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the view's filter with one that keeps only PositionData rows whose Account
        /// equals AccountManager.strSelectedAccount at the moment each row is tested, then
        /// refreshes. Does nothing before UserControl_Loaded creates the view.
        /// </summary>
        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                view.Filter = (item =>
                {
                    PositionData s = item as PositionData;
                    if (s != null)
                    {
                        if (s.Account == AccountManager.strSelectedAccount)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                });

                if (view != null)
                    view.Refresh();
            }
        }

        /// <summary>
        /// Marks every key pressed in the grid as handled so its built-in navigation, editing and
        /// selection keys do not act; Position_PreviewKeyDown has already run by the time the event
        /// tunnels down here.
        /// </summary>
        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by updown rows, -1 or +1 from the key handler, clamped to the first
        /// and last row. With no selection the start is treated as row 0, so Down from nothing
        /// selects row 1 while Up selects row 0.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            // An empty filtered view leaves the selection untouched.
            if (view.Count <= 0)
            {
                return;
            }

            try
            {
                int newindex = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                newindex = newindex + updown;
                if (newindex < 0)
                {
                    newindex = 0;
                }
                if (newindex >= myDataGrid.Items.Count)
                {
                    newindex = myDataGrid.Items.Count - 1;
                }
                myDataGrid.SelectedIndex = newindex;
                // Layout is updated before ScrollIntoView so the scroll works from the grid's
                // state after the new selection.
                myDataGrid.UpdateLayout();
                if (myDataGrid.SelectedItem != null)
                {
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dragging a column to a new position saves the full visibility and order lists at once.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header
        /// and records that column's display index for the freeze menu item; a click on neither
        /// leaves frozenColumnIndex unchanged.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = (DependencyObject)e.OriginalSource;
            while (source != null && !(source is DataGridCell) && !(source is DataGridColumnHeader))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            if (source == null)
            {
                return;
            }

            if (source is DataGridColumnHeader)
            {
                DataGridColumnHeader header = source as DataGridColumnHeader;
                frozenColumnIndex = header.DisplayIndex;
                return;
            }

            if (source is DataGridCell)
            {
                DataGridCell cell = source as DataGridCell;
                frozenColumnIndex = cell.Column.DisplayIndex;
            }
        }

        /// <summary>
        /// Relabels the first menu item each time the menu opens, to Release Column when any column
        /// is frozen and Freeze Column otherwise, using resource texts with those strings as the
        /// default argument.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGrid grd = sender as DataGrid;
            if (grd != null)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    var item1 = myDataGrid.ContextMenu.Items[0] as MenuItem;
                    item1.Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                }
                else
                {
                    var item1 = myDataGrid.ContextMenu.Items[0] as MenuItem;
                    item1.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
                }
            }
        }

        /// <summary>
        /// Builds the grid menu; the Tag values 1 and 2 are what MenuItem_Click switches on, and
        /// the freeze item must stay at index 0 because myDataGrid_ContextMenuOpening relabels
        /// Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu ctm = new ContextMenu();

            MenuItem item;

            item = new MenuItem();
            item.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString();
            item.Tag = 1;
            item.FontSize = 14;
            item.Click += MenuItem_Click;
            ctm.Items.Add(item);

            item = new MenuItem();
            item.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            item.Tag = 2;
            item.FontSize = 14;
            item.Click += MenuItem_Click;
            ctm.Items.Add(item);

            return ctm;
        }

        /// <summary>
        /// Item 1 toggles freezing: when columns are frozen, frozenColumnIndex is reset so the
        /// count becomes 0; otherwise the count is the right-clicked display index plus one, so
        /// index 2 freezes three columns and -1 freezes none. The count is saved under the
        /// FrozenColumn key without the Tag suffix.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                switch (int.Parse(item.Tag.ToString()))
                {
                    case 1:
                        {
                            if (myDataGrid.FrozenColumnCount > 0)
                            {
                                frozenColumnIndex = -1;
                            }

                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            Func.SetAppCommonProperty("KeyTrader.Position.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        }
                        break;
                    case 2:
                        {
                            ShowSettingWindow();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// After the column dialog is confirmed, shows or collapses each text column whose header
        /// text equals a name in ColumnSettingWindow.colDatas, then saves the layout; template
        /// columns and columns with no matching name keep their visibility.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow win = new ColumnSettingWindow(myDataGrid);
                win.ShowDialog();
                if (win.DialogResult.HasValue && win.DialogResult.Value && win.DialogResult == true)
                {

                    foreach (var item in myDataGrid.Columns)
                    {
                        var column = item as DataGridTextColumn;
                        if (column != null)
                        {
                            foreach (var item1 in ColumnSettingWindow.colDatas)
                            {
                                if (column.Header.ToString() == item1.Name)
                                {
                                    if (item1.Check)
                                    {
                                        column.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        column.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    SaveColumnSetting();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes two comma-joined lists, one entry per text or template column in Columns
        /// collection order: 1 or 0 for visibility, and the column's DisplayIndex. With columns A,
        /// B, C and B dragged to the front, the index list is 1,0,2. The keys get a dot and the
        /// control's Tag when it has one, so Position controls with different Tags keep separate
        /// layouts.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                var cellVisible = new List<int>();
                var cellOrder = new List<int>();
                foreach (var item in myDataGrid.Columns)
                {
                    var column = item as DataGridTextColumn;
                    if (column != null)
                    {
                        cellVisible.Add((column.Visibility == Visibility.Visible) ? 1 : 0);
                        cellOrder.Add(column.DisplayIndex);
                    }
                    else
                    {
                        var column1 = item as DataGridTemplateColumn;
                        if (column1 != null)
                        {
                            cellVisible.Add((column1.Visibility == Visibility.Visible) ? 1 : 0);
                            cellOrder.Add(column1.DisplayIndex);
                        }
                    }
                }

                var tagPage = (this.Tag == null || this.Tag.ToString() == "") ? "" : "." + this.Tag.ToString();
                Func.SetAppCommonProperty("KeyTrader.Position.ColumnVisible" + tagPage, string.Join(",", cellVisible.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.Position.ColumnIndex" + tagPage, string.Join(",", cellOrder.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Reads back the frozen count, visibility list and order list, preferring the Tag-suffixed
        /// keys and falling back to the unsuffixed ones. Everything runs in one try, so the first
        /// parse error is logged and the remaining steps are skipped.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                var tagPage = (this.Tag == null || this.Tag.ToString() == "") ? "" : "." + this.Tag.ToString();

                // MenuItem_Click saves the frozen count only under the unsuffixed key, so the
                // suffixed lookup falls back to that value.
                var defFrozen = Func.GetAppCommonProperty("KeyTrader.Position.FrozenColumn", "").ToString();
                string frozenvalue = Func.GetAppCommonProperty("KeyTrader.Position.FrozenColumn" + tagPage, defFrozen).ToString();
                if (frozenvalue != "")
                {
                    myDataGrid.FrozenColumnCount = Convert.ToInt16(frozenvalue);
                }

                // The fallbacks for visibility and order are read from the shared Position keys.
                var defVisibles = Func.GetAppCommonProperty("KeyTrader.Position.ColumnVisible", "").ToString();
                string visiblevalue = Func.GetAppCommonProperty("KeyTrader.Position.ColumnVisible" + tagPage, defVisibles).ToString();

                var defIndex = Func.GetAppCommonProperty("KeyTrader.Position.ColumnIndex", "").ToString();
                string indexvalue = Func.GetAppCommonProperty("KeyTrader.Position.ColumnIndex" + tagPage, defIndex).ToString();

                if (visiblevalue != "")
                {
                    var settedVisible = visiblevalue.Split(',');
                    var list = new List<string>(settedVisible);
                    // When the grid has more columns than the saved list, the extra columns are
                    // added hidden and appended to the order at their own positions; 5 saved
                    // entries and 7 columns add 0, 0 to the visibility list and append ,5,6 to the
                    // index list.
                    if (list.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - settedVisible.Length; i++)
                        {
                            list.Add("0");
                            indexvalue = indexvalue + "," + (settedVisible.Length-1 + i);
                        }
                    }
                    foreach (var item in myDataGrid.Columns)
                    {
                        var column = item as DataGridTextColumn;
                        if (column != null)
                        {
                            // Visibility is matched by position in the Columns collection, the
                            // same order SaveColumnSetting wrote the list in.
                            var index = myDataGrid.Columns.IndexOf(column);
                            if (list.Count > index)
                            {
                                if (list[index] == "0")
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            var column1 = item as DataGridTemplateColumn;
                            if (column1 != null)
                            {
                                var index = myDataGrid.Columns.IndexOf(column1);
                                if (list.Count > index)
                                {
                                    if (list[index] == "0")
                                    {
                                        column1.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        column1.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }

                if (indexvalue != "")
                {
                    var settedIndex = indexvalue.Split(',');
                    var newIndex = new int[settedIndex.Length];
                    // settedIndex[i] is the display index saved for column i; this inverts it so
                    // newIndex[d] is the column to show at slot d. For 2,0,1 this gives newIndex
                    // [1,2,0].
                    for (int i = 0; i < settedIndex.Length; i++)
                    {
                        newIndex[int.Parse(settedIndex[i])] = i;
                    }
                    // Slots are assigned from 0 upward, so each step places one column in its
                    // saved slot; with newIndex [1,2,0], column 1 goes to slot 0, column 2 to slot
                    // 1 and column 0 to slot 2.
                    for (int i = 0; i < newIndex.Length; i++)
                    {
                        myDataGrid.Columns[newIndex[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// One popup order window shared by every Position instance; ShowOrderBoxWindow creates it
        /// on first use and reuses it afterwards.
        /// </summary>
        public static OrderBoxWindow win_OrderBox1;

        /// <summary>
        /// The lookup row ("id,name") of exactly this symbol, or "" when the lookup has none.
        /// </summary>
        private string DoSymbolLookup(string symbol)
        {
            foreach (string row in SymbolManager.getLookUp(symbol))
            {
                // Rows whose first field is not exactly symbol are skipped, even though the lookup
                // returned them.
                if (row.Split(',')[0] == symbol)
                    return row;
            }
            return "";
        }

        /// <summary>
        /// Opens or reuses the shared order window and fills its OrderBox with the symbol, the name
        /// from the lookup row's second field, qty, side and price. A symbol the lookup cannot
        /// resolve to at least two fields makes the method return before any window is touched.
        /// </summary>
        public void ShowOrderBoxWindow(int type, string symbol, string symbolName, int qty = 1, int side = 1, string price = "")
        {
            try
            {
                string symres = DoSymbolLookup(symbol);
                var symresarr = symres.Split(',');
                if (symresarr.Length < 2)
                    return;

                OrderBox page = null;
                if (win_OrderBox1 == null)
                {
                    // First use builds the window and page: it stays on top, shows in the taskbar,
                    // borrows the main window's icon and takes this control's font size, all set
                    // only this once.
                    page = new OrderBox();
                    page.bPopupOrderBox = true;
                    win_OrderBox1 = new OrderBoxWindow();
                    win_OrderBox1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_OrderBox1.ShowInTaskbar = true;
                    win_OrderBox1.Icon = Application.Current.MainWindow.Icon;
                    win_OrderBox1.Title += " - ";
                    win_OrderBox1.Content = page;
                    win_OrderBox1.Topmost = true;
                    page.FontSize = this.FontSize;
                }
                else
                {
                    // If the shared window's content is no longer a OrderBox, a fresh one is put
                    // in its place.
                    page = win_OrderBox1.Content as OrderBox;
                    if (page == null)
                    {
                        page = new OrderBox();
                        win_OrderBox1.Content = page;
                    }
                }
                // The background is set on every call, including when the page was reused or
                // replaced.
                page.Background = Brushes.LightGray;

                // Show, restoring from minimized and Activate bring the reused window back to the
                // front.
                win_OrderBox1.Show();
                if (win_OrderBox1.WindowState == WindowState.Minimized)
                {
                    win_OrderBox1.WindowState = WindowState.Normal;
                }
                win_OrderBox1.Activate();

                if (symbol != "")
                {
                    page.SetData(type, symbol, symresarr[1], qty, side, price);
                }
                // Popup mode and default focus are applied on every call, after SetData has filled
                // the page.
                page.IsPopupWindow(true);
                page.SetDefaultFocus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
