/*
 * Builds and submits a stock order for the OrderBox control from the quantity, side, order type
 * and tick offset passed in, together with the account selector, the price text boxes and the
 * cached quote. NewOrderStock resolves the broker ID and account, checks the available position or
 * funds for side 2, checks the stop and limit prices against m_ask and m_bid, fills a
 * TCTradeWrapperAPILib.NOPStock for the chosen order type and sends it through TradeAPI.NewOrder2.
 * It reads shared maps that the code here never changes: accountGroupMap, accountMap,
 * accountGroupDetail, dict_position, marginMap and dic_BrokerIDAccount2ADIAccount. It sets
 * auto_close_order_window to true on entry and sets it back to false whenever a dialog blocks or
 * fails the order, so the caller can use the flag to decide whether to close the order window.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuasaVan;

using I4Framework;
using static I4Framework.Define;
using static NewOrderBox.MutilControl;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {

        /// <summary>
        /// qty is the order quantity and side is the order side; the code treats side 2 as the sell
        /// side and side 1 as the other. tick shifts the price by that many ticks: positive values
        /// move away from the book for side 1 and, after negation, toward lower prices for side 2.
        /// slicedType, discloseQty and Variance are copied onto the order unchanged.
        /// </summary>
        void NewOrderStock(int qty, int side, int OrderType, int TimeInForce, int tick,int slicedType,int discloseQty, int Variance = 0)
        {
            try
            {
                // Set before any check so that a normal submit leaves the flag true. Each dialog
                // rejection below turns it back to false, but the two silent returns for a missing
                // account leave it true.
                auto_close_order_window = true;
                // Defaults come from orderData and are kept unless the account combo box has a
                // selection whose tag is found in one of the two maps.
                string tmp_broker_id = orderData.BrokerID;
                string tmp_sub_broker_account = orderData.Account;

                if ((combobox_account.Items.Count > 0) && (combobox_account.SelectedItem != null))
                {
                    // The selected item's Tag is the key into both maps. If the tag is in both,
                    // accountMap is checked second, so its values win.
                    string comboBoxTag = (combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (accountGroupMap.ContainsKey(comboBoxTag))
                    {
                        tmp_broker_id = accountGroupMap[comboBoxTag].BrokerID;
                        tmp_sub_broker_account = accountGroupMap[comboBoxTag].Account;
                    }
                    if (accountMap.ContainsKey(comboBoxTag))
                    {
                        tmp_broker_id = accountMap[comboBoxTag].BrokerID;
                        tmp_sub_broker_account = accountMap[comboBoxTag].Account;
                    }
                }
                else if (textBox_accountname.Text == "")
                {
                    // An empty combo box, or one with no selection, together with an empty account
                    // name text box cancels without a message. If the text box has text, the
                    // orderData defaults are used instead.
                    return;
                }

                // Both the broker ID and the account must be non-empty, or nothing is sent.
                if (tmp_sub_broker_account == "" || tmp_broker_id == "") return;

                // The bonds type string is used twice. A value of "1" lets a side 2 order skip the
                // position shortfall dialog and sends it to the funds check below instead. It also
                // feeds the SZSE test in the hit and join price cases.
                var str_bonds_type = QuasaVan.Util.GetBondsType(m_symbol);
                

                // 賣出 持有部位 比對 欲賣出部位
                if (side == 2)
                {                   
                    // Totals of Qty and Available for this symbol across every account that makes
                    // up the selection.
                    Int32 net_qty = 0;
                    Int32 availablePositionQty = 0;
                    // The composite key "brokerID-account" names either an account group, whose
                    // member account keys are listed in accountGroupDetail, or a single account
                    // whose positions sit in dict_position under the same key.
                    if (accountGroupDetail.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                    {
                        foreach(var account_name in accountGroupDetail[tmp_broker_id + "-" + tmp_sub_broker_account])
                        {
                            if (dict_position.ContainsKey(account_name))
                            {
                                // ToList takes a snapshot before iterating. Only the first
                                // position row with a matching symbol in each member account is
                                // counted, because of the break.
                                foreach (var pd in dict_position[account_name].ToList())
                                {
                                    if (pd.Symbol == orderData.Symbol)
                                    {
                                        // Group totals add up across members. For example, members
                                        // holding Qty 300/Available 200 and Qty 100/Available 100
                                        // give net_qty 400 and availablePositionQty 300.
                                        net_qty += pd.Qty;
                                        availablePositionQty += pd.Available;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (dict_position.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                        {
                            foreach (var pd in dict_position[tmp_broker_id + "-" + tmp_sub_broker_account].ToList())
                            {
                                if (pd.Symbol == orderData.Symbol)
                                {
                                    // For a single account the values are assigned directly, not
                                    // added.
                                    net_qty = pd.Qty;
                                    availablePositionQty = pd.Available;
                                    break;
                                }
                            }
                        }
                    }

                    // Blocks when nothing is held or when fewer units are available than ordered.
                    // For example, availablePositionQty 300 with qty 500 fails, and so does
                    // net_qty 0 with any qty.
                    if ((net_qty <= 0) || (availablePositionQty < qty ))
                    {
                        // When the bonds type is "1", the shortfall is not reported here and the
                        // order goes on to the funds check.
                        if (str_bonds_type != "1")
                        {
                            // Logs the group or account totals first, then one line per member
                            // position below, so the shortfall can be traced to individual
                            // accounts.
                            Func.SystemLogger(LogStatus.Warn, null, new string[]
                            {
                                "[TradeAPI_OnAccountUpdate] " +
                                "Accoun t=" + tmp_broker_id + "-" + tmp_sub_broker_account +
                                " LongAvailable = " + availablePositionQty +
                                " qty = " + qty +
                                " net_qty = " + net_qty
                            });

                            // Repeats the lookup above only to log each matching position's
                            // Available and Qty.
                            if (accountGroupDetail.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                            {
                                foreach (var account_name in accountGroupDetail[tmp_broker_id + "-" + tmp_sub_broker_account])
                                {
                                    if (dict_position.ContainsKey(account_name))
                                    {
                                        foreach (var pd in dict_position[account_name].ToList())
                                        {
                                            if (pd.Symbol == orderData.Symbol)
                                            {
                                                Func.SystemLogger(LogStatus.Warn, null, new string[]
                                                {
                                                    "[TradeAPI_OnAccountUpdate] " +
                                                    "sub_broker_acc=" + account_name +
                                                    " pd.Available = " + pd.Available +
                                                    " pd.Qty = " + pd.Qty +
                                                    " Symbol = " + pd.Symbol
                                                });
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (dict_position.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                                {
                                    foreach (var pd in dict_position[tmp_broker_id + "-" + tmp_sub_broker_account].ToList())
                                    {
                                        if (pd.Symbol == orderData.Symbol)
                                        {
                                            Func.SystemLogger(LogStatus.Warn, null, new string[]
                                            {
                                                "[TradeAPI_OnAccountUpdate] " +
                                                "sub_broker_acc=" + tmp_broker_id + "-" + tmp_sub_broker_account +
                                                " pd.Available = " + pd.Available +
                                                " pd.Qty = " + pd.Qty +
                                                " Symbol = " + pd.Symbol
                                            });
                                            break;
                                        }
                                    }
                                }
                            }


                            // 可用部位 不夠
                            DialogWindow dialog = new DialogWindow(false);
                            // Fixed 300x150 size with the check box and the No button hidden, so
                            // the dialog is a plain notice with one button.
                            dialog.SizeToContent = SizeToContent.Manual;
                            dialog.Height = 150;
                            dialog.Width = 300;
                            dialog.checkBox.Visibility = Visibility.Hidden;

                            // The owner is the hosting OrderBoxWindow when this control is its
                            // direct child; otherwise it is the application's main window.
                            Window ww = this.Parent as OrderBoxWindow;
                            if (ww != null)
                            {
                                dialog.Owner = ww;
                            }
                            else
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }

                            dialog.btn_no.Visibility = Visibility.Hidden;
                            dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k35", "Available position not enough.")}";
                            dialog.ShowDialog();
                            // Keeps the order window open so the user can change the quantity.
                            auto_close_order_window = false;
                            return;
                        }
                    }
                }





                // Funds check, reached for side 2 when the bonds type is "1", whether or not the
                // position check above would have passed.
                if (side == 2 && str_bonds_type == "1")
                {
                    Func.SystemLogger(LogStatus.Warn, this, new string[]
                        {
                            "[strBondsType]  = 1"});


                    bool ret = false;
                    long l_tradePrice = 0;
                    // The required amount is qty times 100 in the instrument's currency. For
                    // example, qty 5 gives 500 before conversion.
                    l_tradePrice = qty * 100;
                    // The instrument currency becomes the left half of the exchange rate pair;
                    // each account's Currency2System gives the right half.
                    string rateSymbol = QuasaVan.Util.GetInstrumentInfo(m_symbol).Currency;
                    // For a group, ret becomes true if any single qualifying member has enough
                    // funds; the members' funds are not added together.
                    if (accountGroupDetail.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                    {
                        foreach (var account_detail in accountGroupDetail[tmp_broker_id + "-" + tmp_sub_broker_account])
                        {
                            if (dic_BrokerIDAccount2ADIAccount.ContainsKey(account_detail) )
                            {
                                // Only members whose AccountType contains "S" and that have an
                                // entry in marginMap are considered. A member that fails either
                                // test is skipped without logging.
                                if (dic_BrokerIDAccount2ADIAccount[account_detail].AccountType.Contains("S") && marginMap.ContainsKey(account_detail))
                                {
                                    decimal tradePrice = l_tradePrice;
                                    string strTransRate = QuasaVan.Util.GetCurrencyExchangeRate(rateSymbol + "/" + marginMap[account_detail].Currency2System);
                                    decimal dTransRate = 0;
                                    // If the rate string does not parse, dTransRate stays 0 and
                                    // tradePrice becomes 0, so any positive ExcessEquityQuery
                                    // passes.
                                    decimal.TryParse(strTransRate, out dTransRate);                                
                                    // For example, 500 at a rate of 7.2 gives a required 3600 in
                                    // the account's currency.
                                    tradePrice *= dTransRate;

                                    Func.SystemLogger(LogStatus.Warn, this, new string[]
                                    {
                                        "[dTransRate] " + strTransRate +"購買價格" + tradePrice +"可用資金" +  marginMap[account_detail].ExcessEquityQuery                                   
                                });

                                    // The comparison is strict, so funds exactly equal to
                                    // tradePrice fail. A value equal to long.MinValue converted to
                                    // decimal is never accepted.
                                    if (marginMap[account_detail].ExcessEquityQuery > tradePrice &&
                                        marginMap[account_detail].ExcessEquityQuery != new decimal(long.MinValue))
                                    {
                                        ret = true;
                                    }
                                }
                            }                        
                        }
                    }
                    else
                    {
                        // For a single account, the same conversion and comparison are done
                        // against that account's margin entry. If the account has no margin entry,
                        // ret stays false and the order is blocked.
                        if (marginMap.ContainsKey(tmp_broker_id + "-" + tmp_sub_broker_account))
                        {

                            decimal tradePrice = l_tradePrice;
                            string strTransRate = QuasaVan.Util.GetCurrencyExchangeRate(rateSymbol + "/" + marginMap[tmp_broker_id + "-" + tmp_sub_broker_account].Currency2System);
                            decimal dTransRate = 0;

                            decimal.TryParse(strTransRate, out dTransRate);
                            
                            tradePrice *= dTransRate;

                            Func.SystemLogger(LogStatus.Warn, this, new string[]
                            {
                                "[dTransRate] " + strTransRate +"購買價格" + tradePrice +"可用資金" +  marginMap[tmp_broker_id + "-" + tmp_sub_broker_account].ExcessEquityQuery
                                
                            });

                            if (marginMap[tmp_broker_id + "-" + tmp_sub_broker_account].ExcessEquityQuery > tradePrice &&
                                marginMap[tmp_broker_id + "-" + tmp_sub_broker_account].ExcessEquityQuery != new decimal(long.MinValue))
                            {
                                ret = true;
                            }
                        }
                    }


                    // A false ret here covers both too little funds and no margin data at all.
                    if (!ret)
                    {
                        // 可用資金不足
                        DialogWindow dialog = new DialogWindow(false);
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Height = 150;
                        dialog.Width = 300;
                        dialog.checkBox.Visibility = Visibility.Hidden;
                     
                        Window ww = this.Parent as OrderBoxWindow;
                        if (ww != null)
                        {
                            dialog.Owner = ww;
                        }
                        else
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        dialog.btn_no.Visibility = Visibility.Hidden;
                        dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k79", "可用资金不足")}"; 
                        dialog.ShowDialog();
                        auto_close_order_window = false;
                        return;
                    }
                }









                // From here on the order is built. Every earlier check has either returned or
                // passed.
                TCTradeWrapperAPILib.NOPStock newOrd = new TCTradeWrapperAPILib.NOPStock();



                newOrd.Symbol = this.orderData.Symbol;
                newOrd.BrokerID = tmp_broker_id;
                newOrd.Account = tmp_sub_broker_account;
                newOrd.OrderQty = qty;
                // UserKey1 carries the logged-in member ID. UserKey2 is filled near the end with
                // the JSON summary.
                newOrd.UserKey1 = QuasaVan.Member.MemberID;

                newOrd.UserKey3 = "OrderTicket"; //表示這是 OrderBox 的委託單
                newOrd.TimeInForce = TimeInForce;
                // The order type parameter is copied first. Some cases below overwrite
                // newOrd.OrderType, but the later switch still branches on the original parameter.
                newOrd.OrderType = OrderType;
                newOrd.Side = side;
                newOrd.SlicedType = slicedType;
                newOrd.DiscloseQty = discloseQty;
                newOrd.Variance = Variance;

                switch (OrderType)
                {
                    case (int)NOP_OrderType.MarketToLimit:
                    case (int)NOP_OrderType.MarketAtHitPrice:
                    case (int)NOP_OrderType.MarketAtJoinPrice:
                    case (int)NOP_OrderType.MarketAtLastPrice:
                        // The four market-derived types are sent as Limit. Their real price is set
                        // later as a relative string such as "MID+0T" or "ASK+1T", chosen by the
                        // switch on the original OrderType.
                        newOrd.OrderType = (int)NOP_OrderType.Limit;
                        break;
                }

                // The price checks run only when both cached quote sides are positive. With no
                // quote, every stop and limit relationship goes unchecked.
                if ((m_ask > 0) && (m_bid > 0))
                {
                    //TouchToMarket
                    if (new int[] { 3, 4, 5, 6, 12, 13, 300, 400 }.Contains(OrderType))
                    {
                        // Text is converted to the same trade-unit long as m_ask and m_bid, so the
                        // comparisons are done in integers.
                        long l_stopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        if (newOrd.Side == 1)
                        {
                            // For side 1, a stop price below the current ask is rejected. For
                            // example, stop 100 with ask 101 shows message k53.
                            if (l_stopPrice < m_ask)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = $"{Func.GetResource("NewOrderBox.k53", "")}".Replace("\\n", Environment.NewLine) }, btn_no = { Visibility = Visibility.Hidden } };
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (newOrd.Side == 2)
                        {
                            // For side 2, a stop price above the current bid is rejected. For
                            // example, stop 102 with bid 101 shows message k54.
                            if (l_stopPrice > m_bid)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = $"{Func.GetResource("NewOrderBox.k54", "")}".Replace("\\n", Environment.NewLine) }, btn_no = { Visibility = Visibility.Hidden } };
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                    //TouchToQuote
                    if (new int[] { 7, 8 }.Contains(OrderType))
                    {
                        long l_stopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        if (newOrd.Side == 1)
                        {
                            if (l_stopPrice > m_ask)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = $"{Func.GetResource("NewOrderBox.k55", "")}".Replace("\\n", Environment.NewLine) }, btn_no = { Visibility = Visibility.Hidden } };
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (newOrd.Side == 2)
                        {
                            if (l_stopPrice < m_bid)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = $"{Func.GetResource("NewOrderBox.k56", "")}".Replace("\\n", Environment.NewLine) }, btn_no = { Visibility = Visibility.Hidden } };
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }


                    //StopLimit
                    if (new int[] { 4, 6, 8, 13 }.Contains(OrderType))
                    {
                        long l_stopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        long l_price = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);

                        if (newOrd.Side == 1)
                        {
                            // For side 1 the limit must be at least the stop price. For example,
                            // limit 99 with stop 100 is rejected.
                            if (l_price < l_stopPrice)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner };
                                // Only the plain StopLimit type gets messages k57 and k58; the
                                // other types in this list get k59 and k60.
                                if (OrderType == (int)NOP_OrderType.StopLimit)
                                {
                                    dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k57", "")}".Replace("\\n", Environment.NewLine);
                                }
                                else
                                {
                                    dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k59", "")}".Replace("\\n", Environment.NewLine);
                                }
                                dialog.btn_no.Visibility = Visibility.Hidden;
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (newOrd.Side == 2)
                        {
                            // For side 2 the limit must be at most the stop price. For example,
                            // limit 101 with stop 100 is rejected.
                            if (l_price > l_stopPrice)
                            {
                                DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner };
                                if (OrderType == (int)NOP_OrderType.StopLimit)
                                {
                                    dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k58", "")}".Replace("\\n", Environment.NewLine);
                                }
                                else
                                {
                                    dialog.txtBlock1.Text = $"{Func.GetResource("NewOrderBox.k60", "")}".Replace("\\n", Environment.NewLine);
                                }
                                dialog.btn_no.Visibility = Visibility.Hidden;
                                dialog.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                }

                // Switches on the original OrderType argument, not on newOrd.OrderType, so types
                // rewritten to Limit above still reach their own case.
                switch (OrderType)
                {
                    case (int)NOP_OrderType.Market: //Market
                        newOrd.Price = "0";

                        // A non-empty string from GetNoMarketTrans is shown to the user before a
                        // market order is sent; an empty string sends it at once.
                        string marketOpenMsg = TradeAPI.GetNoMarketTrans(newOrd.BrokerID + "-" + newOrd.Account, newOrd.Symbol);

                        Func.SystemLogger(LogStatus.Warn, this, new string[]
                        {
                        "[GetNoMarketTrans] " +
                        "brokerid=" + newOrd.BrokerID +
                        " account=" + newOrd.Account +
                        " symbol=" + newOrd.Symbol +
                        " result=" + marketOpenMsg
                        });

                        if (marketOpenMsg != "")
                        {
                            Window dialog = QuasaVan.Util.ShowMarketDialogMessage(marketOpenMsg, Window.GetWindow(this), newOrd.Symbol);

                            Func.SystemLogger(LogStatus.Warn, this, new string[]
                            {
                        "[dialog.DialogResult] " +
                        "DialogResult=" + dialog.DialogResult
                            });

                            // Only an explicit false result cancels. A null result, such as a
                            // dialog closed without a choice, lets the order go through just like
                            // true.
                            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value == false)
                            {
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        break;
                    case (int)NOP_OrderType.Limit:
                        {
                            // Starts from the price text box and shifts it by whole ticks when
                            // tick is non-zero.
                            long price = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_price.Text);
                            if (tick != 0)
                            {
                                decimal d_ticksize = 0;
                                // The instrument's TickSize string is parsed and scaled by
                                // Defines.PRICE_FACTOR into trade units. If parsing fails, the
                                // tick size is 0 and the price is left unchanged.
                                decimal.TryParse(QuasaVan.Util.GetInstrumentInfo(orderData.Symbol).TickSize, out d_ticksize);
                                long l_tickSize = (long)(d_ticksize * Defines.PRICE_FACTOR);

                                if (side == 1)
                                {
                                    tick = tick;
                                }
                                else if (side == 2)
                                {
                                    tick = tick * -1;
                                }

                                // For example, with l_tickSize 50, a price of 10000 and tick 2,
                                // side 1 sends 10100 and side 2 sends 9900.
                                price = price + (tick * l_tickSize);
                            }

                            newOrd.Price = price.ToString();
                        }
                        break;
                    case (int)NOP_OrderType.StopMarket: //StopMarket
                        // Stop orders entered directly are sent with Synthetic 0. The MIT and LIT
                        // cases below use Synthetic 1.
                        newOrd.Synthetic = 0;
                        newOrd.StopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.Price = "0";
                        // Every stop and touch case triggers on the last sale price.
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    case (int)NOP_OrderType.StopLimit: //StopLimit
                        newOrd.Synthetic = 0;
                        newOrd.StopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.Price = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    // The value 300 is sent as order type 3 with Synthetic 1, a stop price from
                    // the stop text box and price "0".
                    case 300: //MIT
                        newOrd.OrderType = 3;
                        newOrd.Synthetic = 1;
                        newOrd.StopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.Price = "0";
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    // The value 400 is sent as order type 4 with Synthetic 1 and both the stop and
                    // limit prices.
                    case 400: //LIT
                        newOrd.OrderType = 4;
                        newOrd.Synthetic = 1;
                        newOrd.StopPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.Price = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    // This type and several below set only TouchField; their stop price is checked
                    // above but not put on the order here.
                    case (int)NOP_OrderType.TouchToMarket: //TouchToMarket
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    case (int)NOP_OrderType.StopLimitToMarket: //StopLimitToMarket
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    case (int)NOP_OrderType.TouchToQuote: //TouchToQuote
                        // TouchToQuote puts the stop text into TouchPrice rather than StopPrice
                        // and fires on the Less condition. QuoteStopLimit below uses Greater and
                        // also sends a limit price.
                        newOrd.TouchPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        newOrd.TouchCondition = (int)NOP_TouchCondition.Less;
                        break;
                    case (int)NOP_OrderType.QuoteStopLimit: //QuoteStopLimit
                        newOrd.TouchPrice = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        newOrd.Price = QuasaVan.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        newOrd.TouchCondition = (int)NOP_TouchCondition.Greater;
                        break;
                    case (int)NOP_OrderType.QuoteTouchToMarket: //QuoteTouchToMarket
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    case (int)NOP_OrderType.QuoteStopLimitToMarket: //QuoteStopLimitToMarket
                        newOrd.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
                    case (int)NOP_OrderType.MarketToLimit: //MarketToLimit
                        // Relative price string: the midpoint plus zero ticks, sent with OrderType
                        // already changed to Limit.
                        newOrd.Price = "MID+0T";
                        break;

                    case (int)NOP_OrderType.Mid:
                        newOrd.Price = "0";
                        break;
                    case (int)NOP_OrderType.Spread:
                        newOrd.Price = "0";
                        break;
                    case (int)NOP_OrderType.Conditional:
                        newOrd.Price = "0";
                        break;
                    case (int)NOP_OrderType.NetNetSys:
                        newOrd.Price = "0";
                        break;
                    case (int)NOP_OrderType.NetNet:
                        newOrd.Price = "0";
                        break;

                    case (int)NOP_OrderType.MarketAtHitPrice:
                        // Asks the broker's order-type matrix for this account and symbol. A
                        // result containing "HIT" lets the order go out as the native HitPrice
                        // type instead of a price string.
                        string hit_result = TradeAPI.GetOrderTypeMatrix(newOrd.BrokerID, newOrd.Account, newOrd.Symbol, 0).ToUpper();

                        Func.SystemLogger(LogStatus.Warn, this, new string[]
                                               {
                                                    "[GetOrderTypeMatrix] " +
                                                    "brokerid=" + newOrd.BrokerID +
                                                    " account=" + newOrd.Account +
                                                    " symbol=" + newOrd.Symbol +
                                                    " result=" + hit_result
                                               });
                        // The native type is used only when no tick offset is asked for and either
                        // the bonds type is empty or the symbol is not an SZSE stock symbol. The
                        // break inside leaves the switch at once, so no Price is assigned on that
                        // path.
                        if (hit_result.Contains("HIT") && tick == 0)
                        {
                            if (str_bonds_type == "" || !newOrd.Symbol.Contains("TC.S.SZSE."))
                            {
                                newOrd.OrderType = (int)NOP_OrderType.HitPrice;
                                break;
                            }
                        }

                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = tick;
                            }
                            else if (side == 2)
                            {
                                tick = tick * -1;
                            }
                        }

                        string hit_str = "";
                        // Hitting takes the opposite side of the book: side 1 prices off the ask
                        // and side 2 off the bid.
                        if (side == 1)
                        {
                            hit_str = "ASK";
                        }
                        else if (side == 2)
                        {
                            hit_str = "BID";
                        }

                        // The sign is written in explicitly because a negative tick already
                        // carries its minus sign. For example, side 1 with tick 2 gives "ASK+2T",
                        // and side 2 with tick 2 becomes -2 and gives "BID-2T".
                        if (tick >= 0)
                        {
                            newOrd.Price = hit_str + "+" + tick.ToString() + "T";
                        }
                        else
                        {
                            newOrd.Price = hit_str + "" + tick.ToString() + "T";
                        }

                        break;
                    case (int)NOP_OrderType.MarketAtJoinPrice:
                        // Same matrix lookup as the hit case, but it looks for "JOIN" and can
                        // switch to the native JoinPrice type under the same conditions.
                        string join_result = TradeAPI.GetOrderTypeMatrix(newOrd.BrokerID, newOrd.Account, newOrd.Symbol, 0).ToUpper();
                        Func.SystemLogger(LogStatus.Warn, this, new string[]
                                              {
                                                    "[GetOrderTypeMatrix] " +
                                                    "brokerid=" + newOrd.BrokerID +
                                                    " account=" + newOrd.Account +
                                                    " symbol=" + newOrd.Symbol +
                                                    " result=" + join_result
                                              });
                        if (join_result.Contains("JOIN") && tick == 0)
                        {
                            if (str_bonds_type == "" || !newOrd.Symbol.Contains("TC.S.SZSE."))
                            {
                                newOrd.OrderType = (int)NOP_OrderType.JoinPrice;
                                break;
                            }
                        }

                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = tick;
                            }
                            else if (side == 2)
                            {
                                tick = tick * -1;
                            }
                        }

                        string join_str = "";
                        // Joining prices off the same side of the book, the reverse of hitting:
                        // side 1 uses the bid and side 2 the ask. For example, side 2 with tick 1
                        // gives "ASK-1T".
                        if (side == 1)
                        {
                            join_str = "BID";
                        }
                        else if (side == 2)
                        {
                            join_str = "ASK";
                        }

                        if (tick >= 0)
                        {
                            newOrd.Price = join_str + "+" + tick.ToString() + "T";
                        }
                        else
                        {
                            newOrd.Price = join_str + "" + tick.ToString() + "T";
                        }

                        break;
                    case (int)NOP_OrderType.MarketAtLastPrice:
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = tick;
                            }
                            else if (side == 2)
                            {
                                tick = tick * -1;
                            }
                        }

                        // Prices off the last trade. For example, tick 0 gives "LAST+0T", and side
                        // 2 with tick 3 gives "LAST-3T".
                        string last_str = "LAST";
                        if (tick >= 0)
                        {
                            newOrd.Price = last_str + "+" + tick.ToString() + "T";
                        }
                        else
                        {
                            newOrd.Price = last_str + "" + tick.ToString() + "T";
                        }
                        break;
                }
                
                string text = "";
                // Only the Buy and Sell values add a word; any other side leaves the text starting
                // with " Qty=".
                switch (side)
                {
                    case (int)NOP_Side.Buy:
                        text = "Buy";
                        break;
                    case (int)NOP_Side.Sell:
                        text = "Sell";
                        break;
                }
                text += " Qty=" + qty;

                JObject json = new JObject();
                json["MSG"] = text;
                // UserKey2 holds compact JSON such as {"MSG":"Buy Qty=10"}.
                newOrd.UserKey2 = json.ToString(Newtonsoft.Json.Formatting.None);

                // With no TradeAPI the order is not sent, no message is shown, and
                // auto_close_order_window stays true.
                if (TradeAPI != null)
                {
                    // A negative return means the API refused the order; zero or a positive value
                    // is treated as accepted.
                    int ret = TradeAPI.NewOrder2(8, newOrd);

                    Func.SystemLogger(LogStatus.Warn, this, new string[]
                                      {
                        "[New Order] ret=" + ret +
                        " ●[Symbol]" + newOrd.Symbol.ToString() +
                        " ●[BrokerID]" + newOrd.BrokerID.ToString() +
                        " ●[Account]" + newOrd.Account.ToString() +
                        " ●[OrderQty]" + newOrd.OrderQty.ToString() +
                        " ●[UserKey1]" + newOrd.UserKey1.ToString() +
                        " ●[UserKey2]" + newOrd.UserKey2.ToString() +
                        " ●[UserKey3]" + newOrd.UserKey3.ToString() +
                        " ●[Side]" + newOrd.Side.ToString() +
                        " ●[OrderType]" + newOrd.OrderType.ToString() +
                        " ●[TimeInForce]" + newOrd.TimeInForce.ToString() +
                        " ●[Price]" + newOrd.Price.ToString() +
                        " ●[StopPrice]" + newOrd.StopPrice.ToString() +
                        " ●[ExtCommands]" + newOrd.ExtCommands.ToString() +
                        " ●[Synthetic]" + newOrd.Synthetic.ToString()+
                        " ●[SliceType]" + newOrd.SlicedType.ToString()+
                        " ●[DiscloseQty]" + newOrd.DiscloseQty.ToString()+
                        " ●[Variance]" + newOrd.Variance.ToString()
                    });

                    if (ret < 0)
                    {
                        // The numeric code is turned into readable text, which is logged and then
                        // shown in a single-button dialog.
                        string err_msg = QuasaVan.Util.GetNewOrderErrorMsg(ret);

                        Func.SystemLogger(LogStatus.Warn, this, new string[]
                                      {
                            "[New Order] " +
                            "error message = " + err_msg
                                      });

                        DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = err_msg }, checkBox = { Visibility = Visibility.Hidden }, btn_no = { Visibility = Visibility.Hidden } };
                        dialog.ShowDialog();
                        // On a refused order the window stays open so the user can correct the
                        // order and send it again.
                        auto_close_order_window = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, and the flag is cleared so the window stays open.
                auto_close_order_window = false;
                Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


    }
}
