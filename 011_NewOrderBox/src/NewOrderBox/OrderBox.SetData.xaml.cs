/*
 * Resets the order box for a new symbol, account, side, quantity and order type, then rebuilds the
 * bound OrderBoxData and the visible controls to match. SetData does most of the work. When the
 * symbol differs from m_symbol it recomputes quantity units, minimums and market-button state by
 * product class, cancels subscriptions and calls Connect; otherwise it keeps the current bid and
 * ask. After that it refreshes the account combobox from the MutilControl dictionaries, then calls
 * ShowHideLock and the slice and iceberg setup. ShowHideLock swaps the order grids for a lock grid
 * on some option accounts, and ShowHideIceberg shows or hides the Iceberg time-in-force choice
 * from shared flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using I4Framework;
using System.Threading;
using System.Text.RegularExpressions;
using QuasaVan;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Entry point that re-targets the box. type is 0 limit, 1 market or 2 cover. A qty of 0
        /// takes the current spinner value, and a negative qty is flipped positive. Price is kept
        /// as the order price only when OrderTypes is 2. SymLock locks the contract text box. Any
        /// exception is logged by the outer catch and ends the call, so later UI steps are skipped.
        /// </summary>
        public void SetData(
            int type, //0:Limit 1:Market 2:Cover
            string account,
            string brokerid,
            string symbol,
            int qty,
            int side,     // 0:Buy 1:Sell
            string underlying = "",
            List<string> list_account = null,
            int OrderTypes = 0,
            string Price = "0",
            bool SymLock = false)
        {
            //NewOrderBox_BondsSetting 1:債現貨Disable

            try
            {
                // Each message is unregistered before it is registered again, so repeated SetData
                // calls start from the same registration state.
                Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
                Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
                Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
                Func.UnRegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty");
                            
                Func.RegisterMessage(this, "NewOrderBox_ChangeSymbol"); // from cancel order
                Func.RegisterMessage(this, "NewOrderBox_ChangeAccount"); // from Quote 
                Func.RegisterMessage(this, "NewOrderBox_OnAccountUpdate", false); // from mainwindows
                Func.RegisterMessage(this,"NewOrderBox_UpdateEnableCoverQty");

                // Clears the drop-down flag so account handling does not treat this call as a user
                // pick from the combobox.
                isComboboxAccountDropDown = false;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "SetData symbol=" + symbol +" brokerid="+ brokerid + " account=" + account + " type=" + type + " qty=" + qty + " side=" + side + " underlying=" + underlying);
                // Both branches store SymLock in symbollock and enable the contract box only when
                // unlocked; they differ only in the lock icon image.
                if (SymLock)
                {
                    symbolockimage.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/lock_red22.png", System.Drawing.Imaging.ImageFormat.Png);
                    symbollock = SymLock;
                    textBox_contract.IsEnabled = !SymLock;
                }
                else
                {
                    symbolockimage.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/unlock_blue22.png", System.Drawing.Imaging.ImageFormat.Png);
                    symbollock = SymLock;
                    textBox_contract.IsEnabled = !SymLock;
                }

                // While the account is locked, the incoming account and broker are ignored. Blank
                // or whitespace values never overwrite m_account or m_brokerid either.
                if (acclock == false)
                {
                    if (!string.IsNullOrWhiteSpace(account))
                    {
                        m_account = account;
                    }
                    if (!string.IsNullOrWhiteSpace(brokerid))
                    {
                        m_brokerid = brokerid;
                    }
                }
                // textprice always keeps the caller's Price. price and ordertype carry it only for
                // OrderTypes 2; every other value resets them to "0" and 0.
                textprice = Price;
                if (OrderTypes == 2)
                {
                    ordertype = OrderTypes;
                    price = Price;
                }
                else
                {
                    price = "0";
                    ordertype = 0;
                }
                // The populate and drop-down handlers are detached before the contract text is
                // set, and both branches below reattach them once. This keeps exactly one
                // subscription and stops the text assignment from running the populate handler.
                textBox_contract.Populating -= textBox_contract_Populating;
                textBox_contract.DropDownClosing -= textBox_contract_DropDownClosing;
                string bid = "";
                string ask = "";
                // For a cover order (type 2), m_covered takes qty as passed in, before any unit
                // scaling below. For example, a cover of 5 on a TC.S. stock makes orderData use 5,
                // while qty itself becomes 500.
                m_type = type;
                m_covered = 0;
                if (m_type == 2)
                {
                    m_covered = qty;
                }
                // All symbol-dependent setup runs only when the symbol really changes. A repeated
                // call for the same symbol takes the else branch and keeps the existing quotes.
                if (m_symbol != symbol)
                {
                    m_symbol = symbol;
                    symbolData.Symbol = m_symbol;
                    symbol_underlying = underlying;
                    DoCoverQty_Underlying();

                    // The display name is shown when one exists. Otherwise the raw symbol string
                    // is shown.
                    string dispname = Util.GetSymbolName(symbol);
                    if (string.IsNullOrEmpty(dispname))
                    {
                        textBox_contract.Text = symbol;
                    }
                    else
                    {
                        textBox_contract.Text = dispname;
                    }

                    textBox_contract.DropDownClosing += textBox_contract_DropDownClosing;
                    textBox_contract.Populating += textBox_contract_Populating;

                    // Clears the old symbol's quote ladder and restores the default button-grid
                    // columns: a star-sized first column and a 5-pixel gap. The bond type "1"
                    // branch may collapse them again.
                    ClearFiveData();
                    BuySellButtonGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    BuySellButtonGrid.ColumnDefinitions[1].Width = new GridLength(5);

                    // Symbols starting with "TC.S." are classed by Util.GetBondsType. An empty
                    // result is treated as stock, "0" and "1" are the other classes, and any other
                    // value only sets the label and button state. Each class sets qtymin and
                    // sliceqtymin; all other symbols use 1 for both.
                    if (symbol.StartsWith("TC.S."))
                    {
                        string strBondsType = Util.GetBondsType(m_symbol);
                        m_long_qty = Util.GetBondsLongTradingUnit(symbol);
                        m_short_qty = Util.GetBondsShortTradingUnit(symbol);

                        // For stocks, a qty under 100 is read as lots and multiplied by 100, so 5
                        // becomes 500 while 150 stays 150. The order minimum is 100.
                        if (strBondsType == "")
                        {
                            //股票
                            if (qty < 100)
                            {
                                qty = qty * 100;
                            }
                            text_qty.Text = (Func.GetResource("NewOrderBox.k161", "Qty")).ToString();
                            intUpDown_qty.Minimum = 1;
                            btn_buyMarket.IsEnabled = true;
                            btn_sellMarket.IsEnabled = true;

                            qtymin = 100;
                            sliceqtymin = 100;
                        }
                        else
                        {
                            // When NewOrderBox_BondsSetting is "1", the market buy and sell
                            // buttons are disabled for every non-stock TC.S. class.
                            if (NewOrderBox_BondsSetting == "1")
                            {
                                //固收類商品Disable下單
                                btn_buyMarket.IsEnabled = false;
                                btn_sellMarket.IsEnabled = false;
                            }
                            else
                            {
                                btn_buyMarket.IsEnabled = true;
                                btn_sellMarket.IsEnabled = true;
                            }

                            text_qty.Text = (Func.GetResource("NewOrderBox.k162", "Qty")).ToString();

                            // With equal long and short units, qty is scaled by the long unit; for
                            // example, 2 with a unit of 1000 becomes 2000. Otherwise a qty under
                            // 10 is multiplied by 10, so 3 becomes 30. Slicing always uses 10
                            // here.
                            if (strBondsType == "0")
                            {
                                //期权
                                if (m_short_qty == m_long_qty)
                                {
                                    if (qty < m_long_qty)
                                    {
                                        qty = qty * m_long_qty;
                                    }
                                    intUpDown_qty.Minimum = 1;
                                    qtymin = m_long_qty;
                                }
                                else
                                {
                                    if (qty < 10)
                                    {
                                        qty = qty * 10;
                                    }
                                    intUpDown_qty.Minimum = 1;
                                    qtymin = 10;
                                }
                                sliceqtymin = 10;
                            }
                            else if (strBondsType == "1")
                            {
                                // Bond type "1" collapses both button-grid columns to zero width.
                                // Quantities scale by the short unit: 5 with a unit of 100 becomes
                                // 500, which is also the minimum.
                                BuySellButtonGrid.ColumnDefinitions[0].Width = new GridLength(0);
                                BuySellButtonGrid.ColumnDefinitions[1].Width = new GridLength(0);
                                //权证
                                if (qty < m_short_qty)
                                {
                                    qty = qty * m_short_qty;
                                }
                                intUpDown_qty.Minimum = 1;
                                qtymin = m_short_qty;
                                sliceqtymin = m_short_qty;
                            }
                        }
                    }
                    else
                    {
                        // Non-TC.S. symbols have no lot units. They trade in single contracts, so
                        // both minimums are 1 and the market buttons are enabled.
                        m_long_qty = 0;
                        m_short_qty = 0;
                        btn_buyMarket.IsEnabled = true;
                        btn_sellMarket.IsEnabled = true;
                        intUpDown_qty.Minimum = 1; //期/選 min 1
                        qtymin = 1;
                        sliceqtymin = 1;
                        text_qty.Text = (Func.GetResource("NewOrderBox.k16", "Qty")).ToString();
                    }
                    // Receives qty after unit scaling, so stored preferences see the final
                    // quantity.
                    GetTradePreferenceSetting(symbol, qty);

                    //reset for qtymin 避免不同商品qtymin要變動
                    if (ComboBox_slice.SelectedIndex == 0)
                    {
                        // Slice mode 0 steps and starts the disclosed quantity at sliceqtymin, for
                        // example 100 for a stock. Slice mode 1 uses 1. This stops a minimum from
                        // the previous symbol from carrying over.
                        intUpDown_disclose.Increment = sliceqtymin;
                        intUpDown_disclose.Minimum = sliceqtymin;
                        intUpDown_disclose.Value = sliceqtymin;
                    }
                    else if (ComboBox_slice.SelectedIndex == 1)
                    {
                        intUpDown_disclose.Increment = 1;
                        intUpDown_disclose.Minimum = 1;
                        intUpDown_disclose.Value = 1;
                    }

                    // Old subscriptions are dropped before orderData is replaced. Connect below
                    // then subscribes for the new symbol.
                    UnSubProduct();
                    UnSubAll();
                    // A qty of 0 falls back to the spinner's current value; Value must be non-null
                    // here. A negative qty is negated, so -3 becomes 3.
                    if (qty <= 0)
                    {
                        if (qty == 0)
                        {
                            qty = intUpDown_qty.Value.Value;
                        }
                        else
                        {
                            qty = -qty;
                        }

                    }
                    // When orderData already has an account, its account, name and broker are kept
                    // and only symbol, side and quantity change. Otherwise the caller's account
                    // and broker are used with an empty name. Bid and ask are still empty strings
                    // on this path.
                    if (orderData != null && orderData.Account != "")
                    {
                        if (m_type == 2 && m_covered > 0)
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, qty);
                        }
                        orderData.Bid = bid;
                        orderData.Ask = ask;
                    }
                    else
                    {
                        if (m_type == 2 && m_covered > 0)
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, qty);
                        }
                    }
                    // Connect runs after orderData is rebuilt for the new symbol. The price, stop
                    // and limit text boxes are then cleared, because prices from the old symbol do
                    // not apply.
                    Connect();
                    textBox_price.Text = "";
                    textBox_stopPrice.Text = "";
                    textBox_limitPrice.Text = "";
                }
                else
                {
                    // Same-symbol path: reads the quotes from the existing orderData, so orderData
                    // must already be set. A null here throws, and the outer catch logs it.
                    bid = orderData.Bid;
                    ask = orderData.Ask;

                    textBox_contract.DropDownClosing += textBox_contract_DropDownClosing;
                    textBox_contract.Populating += textBox_contract_Populating;

                    if (qty <= 0)
                    {
                        if (qty == 0)
                        {
                            qty = intUpDown_qty.Value.Value;
                        }
                        else
                        {
                            qty = -qty;
                        }
                    }

                    // Rebuilds orderData the same way as the symbol-change path, but carries the
                    // previous bid and ask forward.
                    if (orderData != null && orderData.Account != "")
                    {
                        if (m_type == 2 && m_covered > 0)
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, symbol, side, qty);
                        }
                        orderData.Bid = bid;
                        orderData.Ask = ask;

                    }
                    else
                    {
                        if (m_type == 2 && m_covered > 0)
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, m_covered);
                        }
                        else
                        {
                            orderData = new OrderBoxData(account, "", brokerid, symbol, side, qty);
                        }
                    }
                }

                //for changing combobox slice content
                for (int i = 0; i < ComboBox_slice.Items.Count; i++)
                {
                    // Relabels the slice item tagged "Qty" with the quantity label chosen above
                    // (lot or share wording). Only the first match is changed. Every item must be
                    // a ComboBoxItem with a non-null Tag.
                    ComboBoxItem item = ComboBox_slice.Items[i] as ComboBoxItem;
                    if (item.Tag.ToString() == "Qty")
                    {
                        item.Content = text_qty.Text;
                        break;
                    }
                }

                //套利python產生的下單字串symbol前面是TC.S.等等，所以不能自動更新OrderBox，以防傳入的symbol不齊全
                if (symbol.StartsWith("TC.S."))
                {
                    //如果這個symbol是套利symbol TC.S. 開頭，則不能自動編輯為多空
                    text_PositionEffect.Visibility = Visibility.Hidden;
                    // TC.S. symbols hide position effect, the position grid and stop-loss/profit.
                    combobox_PositionEffect.Visibility = Visibility.Hidden;
                    grid_position.Visibility = Visibility.Hidden;
                    //套利不支援停損停利
                    grid_stopLossProfit.Visibility = Visibility.Hidden;
                }
                else
                {
                    // For other symbols these controls come back. Stop-loss/profit shows only when
                    // the app property EnableStopLossProfit is "1", which is also its default.
                    text_PositionEffect.Visibility = Visibility.Visible;
                    combobox_PositionEffect.Visibility = Visibility.Visible;
                    grid_position.Visibility = Visibility.Visible;

                    //Control stopLossProfit visibility variable by AppCommonProperty
                    if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                    {
                        grid_stopLossProfit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grid_stopLossProfit.Visibility = Visibility.Hidden;
                    }
                }

                // TryParse assigns m_priceInterval even when it fails, leaving 0. An unparsable
                // tick size therefore gives a zero price step, and only a debug log records it.
                string tickstring = Util.GetInstrumentInfo(symbol).TickSize;

                if (decimal.TryParse(tickstring, out m_priceInterval))
                {
                    decimal.TryParse(tickstring, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "TickSize error!! symbol=" + symbol);
                }
                
                // Binding the rebuilt orderData as DataContext refreshes the bound fields. Both
                // stop-profit and stop-loss are then unchecked, disabled and set to 0 on every
                // call.
                DataContext = orderData;
                symbolData.Symbol = orderData.Symbol;
                symbolData.Product = orderData.Product;
                checkBox_stopProfit.IsChecked = false;
                intUpDown_stopProfit.IsEnabled = false;
                intUpDown_stopProfit.Value = 0;
                checkBox_stopLoss.IsChecked = false;
                intUpDown_stopLoss.IsEnabled = false;
                intUpDown_stopLoss.Value = 0;
                intUpDown_tick.Value = m_tick;

                // Limit (0) and cover (2) set the same controls: the editable price box, spinner
                // and tick grid. Stop, market and limit price rows are collapsed to zero height.
                if (m_type == 0)
                {
                    needSetPrice = true;
                    m_side = side;
                    intUpDown_qty.Value = qty;
                    textBox_price_market.Visibility = Visibility.Hidden;
                    textBox_price.Visibility = Visibility.Visible;
                    buttonSpinner_price.IsEnabled = true;
                    grid_tick.Visibility = Visibility.Visible;
                    grid_stopPrice.Height = new GridLength(0);
                    grid_marketPrice.Height = new GridLength(0);
                    grid_limitPrice.Height = new GridLength(0);
                }
                else if (m_type == 1)
                {
                    // Market (1) shows the fixed market label, disables the price spinner and
                    // takes the quantity from orderData.Qty. m_side is not updated here, so
                    // ChangeCoverSetting below sees the previous side.
                    needSetPrice = true;
                    intUpDown_qty.Value = orderData.Qty;
                    textBox_price_market.Visibility = Visibility.Visible;
                    textBox_price.Visibility = Visibility.Hidden;
                    textBox_price_market.Text = (Func.GetResource("NewOrderBox.k09", "Market")).ToString();
                    buttonSpinner_price.IsEnabled = false;
                    grid_tick.Visibility = Visibility.Hidden;
                    grid_stopPrice.Height = new GridLength(0);
                    grid_marketPrice.Height = new GridLength(0);
                    grid_limitPrice.Height = new GridLength(0);
                }
                else if (m_type == 2) //cover
                {
                    needSetPrice = true;
                    m_side = side;
                    intUpDown_qty.Value = qty;
                    textBox_price_market.Visibility = Visibility.Hidden;
                    textBox_price.Visibility = Visibility.Visible;
                    buttonSpinner_price.IsEnabled = true;
                    grid_tick.Visibility = Visibility.Visible;
                    grid_stopPrice.Height = new GridLength(0);
                    grid_marketPrice.Height = new GridLength(0);
                    grid_limitPrice.Height = new GridLength(0);
                }

                // Position and cover settings are looked up by the "BrokerID-Account" key used
                // throughout the account code.
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                ChangeCoverSetting(symbol, m_side);
                
                //從rtdClient.cs取得該商品可下的Type LMT/MKT/STP
                GetOrderTypeMatrix();
                //Restore user's preference setting
                RestoreOrderTypeOption(); //取該OrderBox 使用者最後使用的OrderType; invoke function: OrderTypeSelectionChangedHandler(object sender, SelectionChangedEventArgs e)

                //自動加入歷史委託的帳號清單
                foreach (string account1 in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                {
                    // Every known account gets a combobox entry. An existing entry whose Tag
                    // matches BrokerID-Account is relabelled, and a missing one is appended.
                    bool bexist = false;
                    ADIAccount acc = MutilControl.dic_BrokerIDAccount2ADIAccount[account1];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());

                            // Puts a slash after each character and drops the last one, so
                            // AccountType "SF" becomes "S/F/" and then "S/F". S, F and O are then
                            // swapped for their localized names. An empty AccountType makes
                            // Substring throw, and the outer catch ends SetData.
                            string tmp = Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                            tmp = tmp.Substring(0, tmp.Length - 1);
                            tmp = tmp.Replace("S", (Func.GetResource("AccountType.S", "Stock")).ToString());
                            tmp = tmp.Replace("F", (Func.GetResource("AccountType.F", "Future")).ToString());
                            tmp = tmp.Replace("O", (Func.GetResource("AccountType.O", "Option")).ToString());

                            // Accounts starting with "1999_" or "1998_" are shown in full. Others
                            // show only the text after the first "-", so "AB-123" shows "123";
                            // with no "-", IndexOf gives -1 and the whole account is shown.
                            if (acc.Account.StartsWith("1999_") || acc.Account.StartsWith("1998_"))
                            {
                                //for testing
                                cbItem.Content = acc.Account + " (" + acc.AccountName + ") (" + tmp + ")";
                            }
                            else
                            {
                                //只顯示account number,不顯示broker
                                cbItem.Content = acc.Account.Substring(acc.Account.IndexOf("-") + 1) + " (" + acc.AccountName + ") (" + tmp + ")";
                            }

                            bexist = true;
                        }
                    }
                    // No entry matched, so a new item is built with the same Tag and label rules
                    // and appended.
                    if (!bexist)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "bexist");
                        ComboBoxItem cbItem = new ComboBoxItem();
                        cbItem.Tag = acc.BrokerID + "-" + acc.Account;
                        string tmp = Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                        tmp = tmp.Substring(0, tmp.Length - 1);
                        tmp = tmp.Replace("S", (Func.GetResource("AccountType.S", "Stock")).ToString());
                        tmp = tmp.Replace("F", (Func.GetResource("AccountType.F", "Future")).ToString());
                        tmp = tmp.Replace("O", (Func.GetResource("AccountType.O", "Option")).ToString());

                        if (acc.Account.StartsWith("1999_") || acc.Account.StartsWith("1998_"))
                        {
                            //for testing
                            cbItem.Content = acc.Account + " (" + acc.AccountName + ") (" + tmp + ")";
                        }
                        else
                        {
                            //只顯示account number,不顯示broker
                            cbItem.Content = acc.Account.Substring(acc.Account.IndexOf("-") + 1) + " (" + acc.AccountName + ") (" + tmp + ")";
                        }
                        combobox_account.Items.Add(cbItem);
                    }
                }

                // With no known accounts, the account fields on orderData are cleared. Any stale
                // combobox items are hidden rather than removed.
                if (MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList().Count == 0)
                {
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";
                    try
                    {
                        //針對重新登入後順序錯誤，但歷史帳號與recent account追加錯誤
                        foreach (var aItem in combobox_account.Items)
                        {
                            (aItem as ComboBoxItem).Visibility = Visibility.Hidden;
                        }
                    }
                    catch (Exception exp)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, exp.Message + Environment.NewLine + exp.StackTrace);
                    }
                }
                else
                {
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Hidden;
                }

                #region 自動加入group帳號

                    // Group accounts are added by the same matching rule. Each accountGroupMap key
                    // must also exist in dic_BrokerIDAccount2Group, otherwise the indexer throws
                    // and the outer catch ends SetData.
                    foreach (string account1 in MutilControl.accountGroupMap.Keys.ToList())
                    {
                        bool bexist = false;

                        ADIAccount acc = MutilControl.dic_BrokerIDAccount2Group[account1];
                        foreach (ComboBoxItem gpItem in combobox_account.Items)
                        {
                            if (gpItem.Tag.ToString() == acc.BrokerID + "-" + acc.Account)
                            {
                                gpItem.Content = acc.Account;
                                bexist = true;
                            }
                        }

                        if (!bexist)
                        {
                            ComboBoxItem newItem = new ComboBoxItem();

                            // A new group item is labelled with the Account from accountGroupMap
                            // when the BrokerID-Account key is present there; otherwise the key
                            // itself is the label.
                            string primaryKey = acc.BrokerID + "-" + acc.Account;
                            string accountValue = primaryKey;
                            if (MutilControl.accountGroupMap.ContainsKey(primaryKey))
                            {
                                accountValue = MutilControl.accountGroupMap[primaryKey].Account;
                            }
                            newItem.Content = accountValue;
                            newItem.Tag = acc.BrokerID + "-" + acc.Account;
                            combobox_account.Items.Add(newItem);
                        }
                    }
                // Runs after both the known-account and group passes, so it sees the full item
                // list.
                UpdateComboboxAccount("SetData");

                #endregion

                // With no items at all, the combobox gives way to the plain account-name box and
                // orderData's account fields are cleared.
                if (combobox_account.Items.Count > 0)
                {
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Hidden;
                }
                else
                {
                    combobox_account.Visibility = Visibility.Hidden;
                    textBox_accountname.Visibility = Visibility.Visible;
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";
                }

                //To displaty lockicon, locksymbol, and showhide Iceberg Grid
                ShowHideLock(brokerid, account, symbol);

                //移除原先Broker的stop和iceberg訂單
                if (NewOrderBox_Jalrelor == "1")
                {
                    // NewOrderBox_Jalrelor "1" hides iceberg, position and time-in-force and skips
                    // the slice and iceberg setup.
                    stackPanel_iceberg.Visibility = Visibility.Hidden;
                    grid_position.Visibility = Visibility.Hidden;
                    combobox_TimeInForce.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Slice and iceberg settings are applied for the account bound in orderData.
                    // ShowHideIceberg runs after them and reads nowenable and now_iceberg_enable.
                    SlicedSetting(orderData.BrokerID, orderData.Account, m_symbol);     //setting visibility of SliceDropdown,
                    IcebergSetting(orderData.BrokerID, orderData.Account, m_symbol);    //enable Iceberg by AccountAttrib

                    ShowHideIceberg();

                }

                // Deferred at ContextIdle priority, so it runs after pending layout and input
                // work. The point value is always shown; the two message panels appear only when
                // SetPRIADJ is non-empty.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
                {
                    if (Util.GetInstrumentInfo(symbol).SetPRIADJ != "")
                    {
                        text_weight.Text = Util.GetInstrumentInfo(symbol).PointValue;
                        grid_msg2.Visibility = Visibility.Visible;
                        stackPanel_msg3.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        text_weight.Text = Util.GetInstrumentInfo(symbol).PointValue;
                        grid_msg2.Visibility = Visibility.Hidden;
                        stackPanel_msg3.Visibility = Visibility.Hidden;
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }
                
        /// <summary>
        /// Chooses between the normal order grids and the lock grid. It reads the bonds type of
        /// m_symbol but tests the exchange on strSymbol, which SetData passes as the current
        /// symbol. Market buttons are re-enabled only for an empty bonds type, so other classes
        /// keep the state SetData gave them.
        /// </summary>
        private void ShowHideLock(string strBrokerID, string strAccount, string strSymbol)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowHideLock] strBrokerID=" + strBrokerID + " strAccount=" + strAccount + " strSymbol=" + strSymbol);

            try
            {
                string strBondsType = Util.GetBondsType(m_symbol);
                // Without both a broker and an account there is no account to check, so the normal
                // grids are shown.
                if (strBrokerID == "" || strAccount == "")
                {
                    OrderGrid.Visibility = Visibility.Visible;
                    IceBergnStopLossGrid.Visibility = Visibility.Visible;
                    BuySellButtonGrid.Visibility = Visibility.Visible;
                    LockUnLockButtonGrid.Visibility = Visibility.Hidden;
                    LockGrid.Visibility = Visibility.Hidden;
                    if (strBondsType == "")
                    {
                        btn_buyMarket.IsEnabled = true;
                        btn_sellMarket.IsEnabled = true;
                    }
                }
                else
                {
                    //only china stock option show lock grid
                    if (strSymbol.Contains("TC.S.SSE") || strSymbol.Contains("TC.S.SZSE"))
                    {
                        // The lock grid applies only to a known account whose AccountType contains
                        // "O" and whose "Level" item is non-empty. The symbol must also contain
                        // "TC.S.SSE" or "TC.S.SZSE".
                        if (MutilControl.dic_BrokerIDAccount2ADIAccount.ContainsKey(strBrokerID + "-" + strAccount)
                            && MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].AccountType.Contains("O")
                            && MutilControl.dic_BrokerIDAccount2ADIAccount[strBrokerID + "-" + strAccount].GetStringItem("Level") != "")
                        {
                            // Order, iceberg/stop-loss and buy/sell grids give way to the lock
                            // controls. Market buttons are disabled and DoCoverQty refreshes the
                            // cover quantity before the early return.
                            OrderGrid.Visibility = Visibility.Hidden;
                            IceBergnStopLossGrid.Visibility = Visibility.Hidden;
                            BuySellButtonGrid.Visibility = Visibility.Hidden;
                            LockUnLockButtonGrid.Visibility = Visibility.Visible;
                            LockGrid.Visibility = Visibility.Visible;

                            //check this account level, if not blank, disable buy bin/mkt
                            btn_buyMarket.IsEnabled = false;
                            btn_sellMarket.IsEnabled = false;
                            DoCoverQty();

                            return;
                        }
                    }
                    // Every other case, including SSE/SZSE symbols on accounts that fail the
                    // checks, falls through to the normal grids.
                    OrderGrid.Visibility = Visibility.Visible;
                    IceBergnStopLossGrid.Visibility = Visibility.Visible;
                    BuySellButtonGrid.Visibility = Visibility.Visible;
                    LockUnLockButtonGrid.Visibility = Visibility.Hidden;
                    LockGrid.Visibility = Visibility.Hidden;

                    if (strBondsType == "")
                    {
                        btn_buyMarket.IsEnabled = true;
                        btn_sellMarket.IsEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
                       
        }

        /// <summary>
        /// Sets the Iceberg time-in-force item's visibility. Whenever the item is hidden while
        /// selected, the selection falls back to index 0 so a hidden option is never left active.
        /// Nothing changes when NewOrderBox_Jalrelor is "1".
        /// </summary>
        private void ShowHideIceberg()
        {

            try
            {
                if (NewOrderBox_Jalrelor != "1")
                {
                    //GlobalSetting
                    string EnableSlicedSetting = Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false);
                    // The global setting EnableSlicedSetting defaults to "1". A value of "0" hides
                    // the Iceberg item together with the iceberg and variance panels.
                    if (EnableSlicedSetting == "0")
                    {
                        foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                        {
                            if (item.Tag.ToString() == "Iceberg")
                            {
                                stackPanel_Variance.Visibility = Visibility.Hidden;
                                item.Visibility = Visibility.Hidden;

                                if (combobox_TimeInForce.SelectedItem == item)
                                {
                                    combobox_TimeInForce.SelectedIndex = 0; // if not IOC, FOK, ROD, set default back
                                }
                            }
                        }
                        stackPanel_iceberg.Visibility = Visibility.Hidden;
                        stackPanel_Variance.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // nowenable == 1 shows the iceberg panel, but this method never hides it
                        // in that branch.
                        if (nowenable == 1)
                        {
                            stackPanel_iceberg.Visibility = Visibility.Visible;
                        }

                        // Iceberg is offered only when orderData's ROD option is visible and
                        // now_iceberg_enable is nonzero. A value of 0 hides the item and the
                        // variance panel.
                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            if (now_iceberg_enable == 0)
                            {
                                foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                                {
                                    if (item.Tag.ToString() == "Iceberg")
                                    {
                                        stackPanel_Variance.Visibility = Visibility.Hidden;
                                        item.Visibility = Visibility.Hidden;

                                        if (combobox_TimeInForce.SelectedItem == item)
                                        {
                                            combobox_TimeInForce.SelectedIndex = 0; // if not IOC, FOK, ROD, set default back
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Showing the item leaves the variance panel and the current
                                // selection untouched.
                                foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                                {
                                    if (item.Tag.ToString() == "Iceberg")
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // ROD not visible: Iceberg is hidden and reset as in the other hiding
                            // branches.
                            foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                            {
                                if (item.Tag.ToString() == "Iceberg")
                                {
                                    stackPanel_Variance.Visibility = Visibility.Hidden;
                                    item.Visibility = Visibility.Hidden;

                                    if (combobox_TimeInForce.SelectedItem == item)
                                    {
                                        combobox_TimeInForce.SelectedIndex = 0; // if not IOC, FOK, ROD, set default back
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Selects the first visible position-effect item and logs its Tag. If none is visible, the
        /// current selection is left as it is.
        /// </summary>
        private void SetDefaultPositionEffect()
        {
            foreach (ComboBoxItem item in combobox_PositionEffect.Items)
            {
                if (item.Visibility == Visibility.Visible)
                {
                    combobox_PositionEffect.SelectedItem = item;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetDefaultPositionEffect] tag=" + item.Tag.ToString());
                    break;
                }
            }
        }
    }
}
