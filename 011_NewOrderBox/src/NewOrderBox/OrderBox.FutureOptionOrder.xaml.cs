/*
 * Builds one futures or options order from the ticket's inputs and sends it, with optional exit
 * orders after it. The account comes from the selected combo item or the order data. The order
 * then passes two optional user confirmations and price checks against the current bid and ask. A
 * price is encoded for each order type, and stop-loss and take-profit settings go into a JSON user
 * key and a group ID. The order goes out through MutilControl.TradeAPI, or is handed on as a
 * message when no API is present. Each abort after the account checks, and each failed send,
 * clears auto_close_order_window so the ticket stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Xml;

using I4Framework;
using static I4Framework.Define;

using QuasaVan;
using TCTradeWrapperAPILib;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using Xceed.Wpf.Toolkit;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        #region NewOrderFutureOption

        /// <summary>
        /// side is 1 (logged as Buy) or 2 (logged as Sell); tick is a signed tick offset used only
        /// by the limit and quote-relative price cases. OrderType is the ticket's type code:
        /// several codes are rewritten before sending, but every check and the price switch below
        /// branch on this parameter's original value.
        /// </summary>
        private void NewOrderFutureOption(int qty, int side, int PositionEffect, int OrderType, int TimeInForce, int tick, int slicedType, int discloseQty, int Variance = 0)
        {
            try
            {
                // Defaults come from the order data and are only replaced when a combo item is
                // selected and its key is found in a map.
                string _BrokerID = orderData.BrokerID;
                string _Account = orderData.Account;

                // Combobox account
                if (combobox_account.Items.Count > 0 && combobox_account.SelectedItem != null)
                {
                    // The selected item's Tag is the lookup key into both maps. accountMap is
                    // checked second, so a key in both maps takes its broker and account from
                    // accountMap.
                    string accountKey = (combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    
                    if (MutilControl.accountGroupMap.ContainsKey(accountKey))
                    {
                        _BrokerID = MutilControl.accountGroupMap[accountKey].BrokerID;
                        _Account = MutilControl.accountGroupMap[accountKey].Account;
                    }

                    if (MutilControl.accountMap.ContainsKey(accountKey))
                    {
                        _BrokerID = MutilControl.accountMap[accountKey].BrokerID;
                        _Account = MutilControl.accountMap[accountKey].Account;
                    }
                }
                else
                {
                    // With no combo selection and an empty name box the method returns silently,
                    // and auto_close_order_window is left as it was.
                    if (textBox_accountname.Text == "")
                    {
                        return;
                    }
                }

                // An empty broker or account also ends the method with no dialog and no change to
                // auto_close_order_window.
                if (_Account == "" || _BrokerID == "")
                {
                    return;
                }

                // A non-zero code from checkEndDataNSetPRIADJ for m_symbol and the position effect
                // makes the user confirm before anything is sent; zero skips the dialog.
                int checkEndData = checkEndDataNSetPRIADJ(m_symbol, PositionEffect);
                if(checkEndData != 0)
                {
                    {
                        DialogWindow dialog = new DialogWindow(false);

                        // The height set here is the fallback for codes that none of the branches
                        // below match.
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Height = 300;
                        dialog.Width = 300;
                        dialog.checkBox.Visibility = System.Windows.Visibility.Collapsed;

                        // The dialog is owned by this control's parent only when that parent is a
                        // Window directly; otherwise the application's main window owns it.
                        Window window = this.Parent as Window;
                        if (window != null)
                        {
                            dialog.Owner = window;
                        }
                        else
                        {
                            dialog.Owner = System.Windows.Application.Current.MainWindow;
                        }

                        // The message text comes from EndDataNSetPRIADJString for the same symbol
                        // and code, and the height is then sized per code.
                        dialog.txtBlock1.Text = EndDataNSetPRIADJString(m_symbol,checkEndData);
                        // Codes 2, 3 and 4 get 200, code 7 gets 400, and codes 1, 5 and 6 get 300.
                        // Any other non-zero code keeps the 300 set above.
                        if (checkEndData == 2 || checkEndData == 3 || checkEndData ==4)
                        {
                            dialog.Height = 200;
                        }
                        else if (checkEndData == 7)
                        {
                            dialog.Height = 400;
                        }
                        else if (checkEndData == 1 || checkEndData ==5 || checkEndData == 6)
                        {
                            dialog.Height = 300;
                        }
                        dialog.ShowDialog();
                        // Only an explicit false result cancels the order; a true or null result
                        // lets it continue.
                        if (dialog.DialogResult != null && !(bool)dialog.DialogResult)
                        {
                            auto_close_order_window = false;
                            return;
                        }
                    }
                }

                // This single order object is sent first and is then changed in place and sent
                // again for each stop-loss and take-profit exit order.
                NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();
                order.Symbol = orderData.Symbol;
                order.BrokerID = _BrokerID;
                order.Account = _Account;
                order.OrderQty = qty;
                order.UserKey1 = Member.MemberID;
                order.UserKey3 = "OrderTicket";
                order.TimeInForce = TimeInForce;
                order.PositionEffect = PositionEffect;
                order.OrderType = OrderType;
                order.SlicedType = slicedType;
                order.DiscloseQty = discloseQty;
                order.Side = side;
                order.Variance = Variance;

                #region 備兌單預估鎖定標的股數
                //若符合條件,詢問是否解鎖大條件委託單所鎖的股數
                if (order.PositionEffect == 10
                    && order.Symbol.Contains(".SSE.")
                    )
                {
                    //備兌開倉 PositionEffect=10 現貨標的 最大可解鎖
                    Func.SystemLogger(LogStatus.Message, this, "[NewOrderFutureOption] 备兑开仓 PositionEffect=10 " + symbol_underlying + " 最大可解锁=" + enable_cover_qty_underlying.ToString());

                    // A negative enable_cover_qty_underlying skips the check entirely, so no
                    // unlock prompt can appear.
                    if (enable_cover_qty_underlying >= 0)
                    {
                        //商品
                        string pointval = Util.GetInstrumentInfo(order.Symbol).PointValue;
                        //現貨標的
                        string pointvalUndylying = Util.GetInstrumentInfo(symbol_underlying).PointValue;

                        // A PointValue that fails to parse leaves its value at 0, which keeps
                        // coverQty at -1 and suppresses the prompt.
                        decimal tmp_pointval = 0;
                        decimal.TryParse(pointval, out tmp_pointval);
                        decimal tmp_pointvalUndylying = 0;
                        decimal.TryParse(pointvalUndylying, out tmp_pointvalUndylying);

                        int coverQty = -1;
                        if (tmp_pointval > 0 && tmp_pointvalUndylying > 0)
                        {
                            // The ratio is truncated to an int. For example, 10000 over 1 gives
                            // 10000, and 0.5 over 1 gives 0, which also suppresses the prompt.
                            coverQty = (int)(tmp_pointval / tmp_pointvalUndylying);
                        }
                        //商品的PointVal跟標的不同，需要做轉換
                        if (coverQty > 0)
                        {
                            // The per-lot ratio is scaled by the order quantity. For example, a
                            // ratio of 10000 with qty 3 gives 30000, which is compared with
                            // enable_cover_qty_underlying.
                            coverQty = coverQty * qty;
                        }

                        Func.SystemLogger(LogStatus.Message, this, "[NewOrderFutureOption] " + order.Symbol + " PointValue=" + pointval
                            + " " + symbol_underlying + " PointValue=" + pointvalUndylying
                            );

                        //下單數量不能大於可解鎖數量
                        if (coverQty > 0 && coverQty > enable_cover_qty_underlying)
                        {
                            //詢問解鎖
                            DialogWindow dialog = new DialogWindow(false);
                            // This prompt appears only when the scaled quantity exceeds the
                            // unlockable amount. A false result cancels the order, and any other
                            // result sends it unchanged.
                            dialog.SizeToContent = SizeToContent.Manual;
                            dialog.Height = 200;
                            dialog.Width = 350;
                            dialog.checkBox.Visibility = System.Windows.Visibility.Collapsed;

                            Window window = this.Parent as Window;
                            if (window != null)
                            {
                                dialog.Owner = window;
                            }
                            else
                            {
                                dialog.Owner = System.Windows.Application.Current.MainWindow;
                            }
                            
                            dialog.txtBlock1.Text = I4Framework.Func.GetResource("NewOrderBox.k94", "").ToString();
                            dialog.ShowDialog();
                            if (dialog.DialogResult != null && !(bool)dialog.DialogResult)
                            {
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                }
                #endregion


                //價差單需填入SpreadType
                if (order.Symbol.Contains("^"))
                {
                    // The instrument's SpreadType is used when it parses as an int. Otherwise the
                    // order object is replaced by the one Util.FillSpreadOrderSymbolSide returns.
                    string spreadType = Util.GetInstrumentInfo(orderData.Symbol).SpreadType;
                    int spreadtypeInt = 0;
                    if (int.TryParse(spreadType, out spreadtypeInt))
                    {
                        order.SpreadType = spreadtypeInt;
                    }
                    else
                    {
                        //自動填入SpreadType
                        order = Util.FillSpreadOrderSymbolSide(order);
                    }
                    
                }
               
                //委託價以字串表示的類型, 委託別改為限價
                switch (OrderType)
                {
                    // For these types only the sent order type becomes Limit. The price switch
                    // below still sees the original code, so cases 499, 599 and 699 can still
                    // write their quote strings.
                    case (int)NOP_OrderType.MarketToLimit:
                    case (int)NOP_OrderType.MarketAtHitPrice:
                    case (int)NOP_OrderType.MarketAtJoinPrice:
                    case (int)NOP_OrderType.MarketAtLastPrice:
                        order.OrderType = (int)NOP_OrderType.Limit;
                        break;
                }

                //停損類型條件檢查
                if (m_ask > 0 && m_bid > 0 && new int[] { 3, 4, 5, 6, 12, 13, 300, 400 }.Contains(OrderType))
                {
                    // These price checks run only while both m_ask and m_bid are positive. Without
                    // a two-sided quote, stop, touch and stop-limit prices go out unchecked.
                    long stopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);

                    // Prices are compared as trade integers from ConvertToTrade. A buy stop below
                    // the ask is refused, so with an ask of 100 a stop of 98 fails and 100 passes.
                    if (order.Side == 1)
                    {
                        //左邊停損價格比較
                        if (stopPrice < m_ask)
                        {
                            // The dialog shows only its confirm button, and the order is aborted
                            // whatever the user clicks.
                            DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k53", "").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } };
                            dialog.ShowDialog();

                            auto_close_order_window = false;
                            return;
                        }
                    }
                    else if (order.Side == 2)
                    {
                        //右邊停損價格比較
                        if (stopPrice > m_bid)
                        {
                            // A sell stop above the bid is refused in the same way, for example a
                            // stop of 102 against a bid of 101.
                            DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k54", "").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } };
                            dialog.ShowDialog();
                            auto_close_order_window = false;
                            return;
                        }
                    }
                }

                //觸價類型條件檢查
                if (m_ask > 0 && m_bid > 0 && new int[] { 7, 8 }.Contains(OrderType))
                {
                    // Touch types read their trigger from the stop price box as well, so that box
                    // feeds both stop and touch prices.
                    long touchPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);

                    if (order.Side == 1)
                    {
                        // A buy touch price above the ask is refused, for example a touch of 101
                        // against an ask of 100.
                        if (touchPrice > m_ask)
                        {
                            DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k55", "").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } };
                            dialog.ShowDialog();

                            auto_close_order_window = false;
                            return;
                        }
                    }
                    else if (order.Side == 2)
                    {
                        // A sell touch price below the bid is refused.
                        if (touchPrice < m_bid)
                        {
                            DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k56", "").ToString().Replace("\\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } };
                            dialog.ShowDialog();

                            auto_close_order_window = false;
                            return;
                        }
                    }
                }

                //停損限價類型條件檢查
                if (m_ask > 0 && m_bid > 0 && new int[] { 4, 6, 8, 13 }.Contains(OrderType))
                {
                    // Both boxes are converted here; a buy needs limit at or above stop, and a
                    // sell needs limit at or below stop.
                    long stopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                    long limitPrice = Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);

                    if (order.Side == 1)
                    {
                        // For example, a buy with stop 105 and limit 104 is refused, while a limit
                        // of 105 or more passes.
                        if (limitPrice < stopPrice)
                        {
                            DialogWindow dialog = new DialogWindow(false);
                            dialog.Owner = DialogOwner;

                            // Only the message differs between StopLimit and the other stop-limit
                            // codes; both abort the order.
                            if (OrderType == (int)NOP_OrderType.StopLimit)
                            {
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k57", "").ToString().Replace("\\n", "\r\n");
                            }
                            else
                            {
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k59", "").ToString().Replace("\\n", "\r\n");
                            }

                            dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                            dialog.ShowDialog();
                            auto_close_order_window = false;
                            return;
                        }

                    }
                    else if (order.Side == 2)
                    {
                        // For example, a sell with stop 95 and limit 96 is refused.
                        if (limitPrice > stopPrice)
                        {
                            DialogWindow dialog = new DialogWindow(false);
                            dialog.Owner = DialogOwner;

                            if (OrderType == (int)NOP_OrderType.StopLimit)
                            {
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k58", "").ToString().Replace("\\n", "\r\n");
                            }
                            else
                            {
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k60", "").ToString().Replace("\\n", "\r\n");
                            }

                            dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                            dialog.ShowDialog();
                            auto_close_order_window = false;
                            return;
                        }
                    }
                }

                switch (OrderType)
                {
                    case 1:	//市價	
                        // A market order carries price "0". The broker-account pair is joined with
                        // a hyphen for the GetNoMarketTrans query.
                        order.Price = "0";
                        //是否禁止市價單下單
                        string forbitMarketOrder = MutilControl.TradeAPI.GetNoMarketTrans(order.BrokerID + "-" + order.Account, order.Symbol);
                        Func.SystemLogger(LogStatus.Message, this, "[GetNoMarketTrans] brokerid=" + order.BrokerID + " account=" + order.Account + " symbol=" + order.Symbol + " result=" + forbitMarketOrder);
                        // An empty result means market orders are allowed. Otherwise a dialog is
                        // shown, and only an explicit false result cancels the order.
                        if (forbitMarketOrder != "")
                        {
                            Window dialog = Util.ShowMarketDialogMessage(forbitMarketOrder, Window.GetWindow(this), order.Symbol);
                            Func.SystemLogger(LogStatus.Message, this, "[dialog.DialogResult] DialogResult=" + dialog.DialogResult);
                            if (dialog.DialogResult != null && !(bool)dialog.DialogResult)
                            {
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        break;

                    case 2:	//限價
                        // The box price is shifted by whole ticks; a buy moves it up and a sell
                        // moves it down.
                        long price = Util.ConvertToTrade(orderData.Symbol, textBox_price.Text);
                        if (tick != 0)
                        {
                            //取出商品檔的TickSize
                            decimal tickSize = 0;
                            decimal.TryParse(Util.GetInstrumentInfo(orderData.Symbol).TickSize, out tickSize);
                            // The tick size is scaled by PRICE_FACTOR into trade units. If
                            // TickSize fails to parse, this is 0 and the offset has no effect.
                            long tickSizeNum = (long)(tickSize * Defines.PRICE_FACTOR);

                            // Multiplying by 1 leaves the sign unchanged. A side other than 1 or 2
                            // also keeps the sign as given.
                            if (side == 1)
                            {
                                tick = (1 * tick);
                            }
                            else if (side == 2)
                            {
                                tick = (-1 * tick);
                            }

                            // For example, a sell with tick 2 becomes -2, so the price drops by
                            // two tick-size units.
                            price += (tick * tickSizeNum);
                        }
                        order.Price = price.ToString();
                        break;

                    case 3:	//停損(止損限價)MIT
                        // Codes 3 and 4 are sent with Synthetic 0. Codes 300 and 400 below are
                        // rewritten to 3 and 4 and sent with Synthetic 1.
                        order.Synthetic = 0;
                        order.StopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        order.Price = "0"; //限價
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;

                        break;

                    case 4:	//停損(止損限價)MIT限價
                        order.Synthetic = 0;
                        order.StopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        order.Price = Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        
                        break;

                    case 300:   //停損市價MIT
                        // The sent type is 3, and the original code 300 only chooses the synthetic
                        // flag.
                        order.OrderType = 3;
                        order.Synthetic = 1;
                        order.StopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        order.Price = "0";
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;

                    case 400:   //停損限價MIT
                        order.OrderType = 4;
                        order.Synthetic = 1;
                        order.StopPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        order.Price = Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;
		
                    case 5://停損市價
                        // Codes 5, 6, 12 and 13 set only the touch field here; no stop or limit
                        // price is read from the text boxes for them.
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;

                    case 6://停損限價
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;

                    case 7://觸價
                        // The touch price comes from the stop price box, as in the check above.
                        order.TouchPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;

                        // A buy gets touch condition 4, and any other side gets 2; the take-profit
                        // exit below uses the same mapping.
                        if (side == 1)
                        {
                            order.TouchCondition = 4;
                        }
                        else
                        {
                            order.TouchCondition = 2;
                        }

                        break;

                    case 8://觸價限價
                        order.TouchPrice = Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text).ToString();

                        order.Price = Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text).ToString();
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;

                        if (side == 1)
                        {
                            order.TouchCondition = 4;
                        }
                        else
                        {
                            order.TouchCondition = 2;
                        }

                        break;

                    case 12:
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;

                    case 13:
                        order.TouchField = (int)NOP_TouchField.LastSalePrice;
                        break;

                    case 15:
                        // The price is sent as the string "MID+0T" rather than a numeric trade
                        // price.
                        order.Price = "MID+0T";
                        break;

                    case 20:
                        // Codes 20 to 24 all send price "0" and differ only in the order type
                        // code.
                        order.Price = "0"; //P1
                        break;
                    case 21:
                        order.Price = "0"; //P2
                        break;
                    case 22:
                        order.Price = "0"; //P3
                        break;
                    case 23:
                        order.Price = "0"; //P4
                        break;
                    case 24:
                        order.Price = "0"; //P5
                        break;

                    // The tick sign follows the same rule as the limit case, before it is written
                    // into a quote-relative price string.
                    case 499: //BID-1(bid比原本多一跳) | ASK
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = (1 * tick);
                            }
                            else if (side == 2)
                            {
                                tick = (-1 * tick);
                            }                            
                        }

                        //原本與tick相反 BID-0+1 ASK-0-1
                        string hitQuote = "";
                        // A buy is priced off ASK and a sell off BID.
                        if(side == 1)
                        {
                            hitQuote = "ASK";
                        }
                        else if (side == 2)
                        {
                            hitQuote = "BID";
                        }

                        // A non-negative offset gets an explicit plus sign, and a negative one
                        // carries its own minus. For example, a sell with tick 1 gives "BID-1T",
                        // and a buy with tick 0 gives "ASK+0T".
                        if(tick >= 0)
                        {
                            order.Price = (hitQuote + "+" + tick.ToString() + "T");
                        }
                        else
                        {
                            order.Price = (hitQuote + tick.ToString() + "T");
                        }                        
                        break;
                    
                    // This mirrors case 499 but prices off the opposite quote.
                    case 599: //ASK-1(ask比原本少一跳) | BID
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = (1 * tick);
                            }
                            else if (side == 2)
                            {
                                tick = (-1 * tick);
                            }
                        }
                        
                        //原本與tick相反 ASK-0-1 BID-0+1
                        string joinQuote = "";
                        // A buy is priced off BID and a sell off ASK, so a buy with tick 2 gives
                        // "BID+2T".
                        if (side == 1)
                        {
                            joinQuote = "BID";
                        }
                        else if (side == 2)
                        {
                            joinQuote = "ASK";
                        }

                        if (tick >= 0)
                        {
                            order.Price = (joinQuote + "+" + tick.ToString() + "T");
                        }
                        else
                        {
                            order.Price = (joinQuote + tick.ToString() + "T");
                        }
                        break;

                    // The same sign rule applies, always relative to LAST. For example, a sell
                    // with tick 1 gives "LAST-1T".
                    case 699: //LAST-1(Last比原本少一跳) 
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                tick = (1 * tick);
                            }
                            else if (side == 2)
                            {
                                tick = (-1 * tick);
                            }
                        }
                        string lastQuote = "LAST";

                        if (tick >= 0)
                        {
                            order.Price = (lastQuote + "+" + tick.ToString() + "T");
                        }
                        else
                        {
                            order.Price = (lastQuote + tick.ToString() + "T");
                        }
                        break;
                }


                // The message reads like "Buy Qty=5". A side other than 1 or 2 leaves only "
                // Qty=5".
                string msg = "";

                if (side == 1)
                {
                    msg = "Buy";
                }
                else if (side == 2)
                {
                    msg = "Sell";
                }

                msg = msg + " Qty=" + qty;

                // UserKey2 carries this JSON. For example, a buy of 5 with a stop loss of 3
                // becomes {"MSG":"Buy Qty=5","STOP_LOSS":"3","COND":"STOP_LOSS=3"}.
                JObject objuserkey = new JObject();

                objuserkey["MSG"] = msg;

                string guid = "";
                List<string> listCOND = new List<string>();
                int stopLoss = 0;
                int stopProfit = 0;
                // A null or zero spinner value fails the comparison, so a checked box with no
                // positive value adds no condition.
                if (checkBox_stopLoss.IsChecked == true && intUpDown_stopLoss.Value > 0)
                {
                    objuserkey["STOP_LOSS"] = intUpDown_stopLoss.Value.ToString();
                    listCOND.Add("STOP_LOSS=" + intUpDown_stopLoss.Value.ToString());

                    // The integer offsets kept here decide below whether the exit orders are sent.
                    stopLoss = intUpDown_stopLoss.Value.Value;
                }
                if (checkBox_stopProfit.IsChecked == true && intUpDown_stopProfit.Value > 0)
                {
                    objuserkey["STOP_PROFIT"] = intUpDown_stopProfit.Value.ToString();
                    listCOND.Add("STOP_PROFIT=" + intUpDown_stopProfit.Value.ToString());

                    stopProfit = intUpDown_stopProfit.Value.Value;
                }

                // A GUID is made only when at least one condition exists, and COND lists them
                // comma-separated, stop loss first.
                if (listCOND.Count > 0)
                {
                    if (guid == "")
                    {
                        guid = GetGUID();
                    }
                    
                    objuserkey["COND"] = string.Join(",", listCOND.ToArray());
                }

                // The JSON is written on one line with no indentation.
                order.UserKey2 = objuserkey.ToString(Newtonsoft.Json.Formatting.None);

                //送出委託單
                if (MutilControl.TradeAPI != null)
                {
                    // One condition gives an OTO group (type 3), and two give an OTOCO group (type
                    // 4), both with the same GUID.
                    if (guid != "")
                    {
                        if (listCOND.Count == 1)
                        {
                            order.GroupID = "OTOID=" + guid;
                            order.GroupType = 3;
                        }
                        else if (listCOND.Count == 2)
                        {
                            order.GroupID = "OTOCOID=" + guid;
                            order.GroupType = 4;
                        }
                    }

                    // A negative ret means the order was rejected; the message lookup for it is in
                    // the else branch below.
                    int ret = MutilControl.TradeAPI.NewOrder2((byte)SocketType.FUTOPT, order);
                    Func.SystemLogger(LogStatus.Message, this,
                                "[New Order] ret="
                                + ret
                                + " ●[Symbol]" + order.Symbol.ToString()
                                + " ●[BrokerID]" + order.BrokerID.ToString()
                                + " ●[Account]" + order.Account.ToString()
                                + " ●[OrderQty]" + order.OrderQty.ToString()
                                + " ●[UserKey1]" + order.UserKey1.ToString()
                                + " ●[UserKey2]" + order.UserKey2.ToString()
                                + " ●[UserKey3]" + order.UserKey3.ToString()
                                + " ●[Side]" + order.Side.ToString()
                                + " ●[OrderType]" + order.OrderType.ToString()
                                + " ●[PositionEffect]" + order.PositionEffect.ToString()
                                + " ●[TimeInForce]" + order.TimeInForce.ToString()
                                + " ●[Price]" + order.Price.ToString()
                                + " ●[StopPrice]" + order.StopPrice.ToString()
                                + " ●[TouchPrice]" + order.TouchPrice.ToString()
                                + " ●[TouchField]" + order.TouchField.ToString()
                                + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                + " ●[GroupType]" + order.GroupType.ToString()
                                + " ●[GroupID]" + order.GroupID.ToString()
                                + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                + " ●[Synthetic]" + order.Synthetic.ToString()
                                + " ●[SlicedType]" + order.SlicedType.ToString()
                                + " ●[DiscloseQty]" + order.DiscloseQty.ToString()
                                
                                );
                        
                    

                    // Exit orders are sent only after the main order is accepted.
                    if (ret >= 0)
                    {
                        #region 停損單 獲利單

                        //側建立兩筆另外的單，一個停損一個獲利
                        if (stopLoss != 0)
                        {
                            // The same order object is changed in place and keeps its symbol,
                            // account, quantity, user keys and group fields. The take-profit exit
                            // then starts from what this block set.
                            order.Synthetic = 1;
                            order.OrderType = 3;
                            order.TimeInForce = 1;
                            string stopLossPrice = "";

                            // The exit takes the opposite side. For example, a buy with stop loss
                            // 3 gets a sell with stop "FILLED-3T", and a sell gets a buy at
                            // "FILLED+3T".
                            if (side == 1)
                            {
                                order.Side = 2;                                
                                stopLossPrice = ("FILLED-" + stopLoss + "T");
                            }
                            else
                            {
                                order.Side = 1;                                
                                stopLossPrice = ("FILLED+" + stopLoss + "T");
                            }

                            // Price and touch price are cleared, so only the stop price carries
                            // the trigger.
                            order.Price = "";
                            order.StopPrice = stopLossPrice;
                            order.TouchPrice = "";
                            // Both exit orders are sent with position effect 4 instead of the
                            // ticket's value.
                            order.PositionEffect = 4;

                            // ret is overwritten, and the exit order's result is only logged, with
                            // no error dialog.
                            ret = MutilControl.TradeAPI.NewOrder2((byte)SocketType.FUTOPT, order);

                            Func.SystemLogger(LogStatus.Message, this,
                                "[New Order - StopLoss] ret="
                                + ret
                                + " ●[Symbol]" + order.Symbol.ToString()
                                + " ●[BrokerID]" + order.BrokerID.ToString()
                                + " ●[Account]" + order.Account.ToString()
                                + " ●[OrderQty]" + order.OrderQty.ToString()
                                + " ●[UserKey1]" + order.UserKey1.ToString()
                                + " ●[UserKey2]" + order.UserKey2.ToString()
                                + " ●[UserKey3]" + order.UserKey3.ToString()
                                + " ●[Side]" + order.Side.ToString()
                                + " ●[OrderType]" + order.OrderType.ToString()
                                + " ●[PositionEffect]" + order.PositionEffect.ToString()
                                + " ●[TimeInForce]" + order.TimeInForce.ToString()
                                + " ●[Price]" + order.Price.ToString()
                                + " ●[StopPrice]" + order.StopPrice.ToString()
                                + " ●[TouchPrice]" + order.TouchPrice.ToString()
                                + " ●[TouchField]" + order.TouchField.ToString()
                                + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                + " ●[GroupType]" + order.GroupType.ToString()
                                + " ●[GroupID]" + order.GroupID.ToString()
                                + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                + " ●[Synthetic]" + order.Synthetic.ToString()
                                );

                        }

                        // This runs on the object already changed by the stop-loss block when both
                        // are set, and resets the fields it needs.
                        if(stopProfit != 0)
                        {
                            order.Synthetic = 1;
                            order.OrderType = 8;
                            order.TimeInForce = 1;
                            string stopProfitPrice = "";

                            if (side == 1)
                            {
                                order.Side = 2;
                                // For example, a buy with take profit 5 gets a sell priced and
                                // touched at "FILLED+5T", and a sell gets a buy at "FILLED-5T".
                                stopProfitPrice = ("FILLED+" + stopProfit + "T");
                            }
                            else
                            {
                                order.Side = 1;
                                stopProfitPrice = ("FILLED-" + stopProfit + "T");
                            }

                            order.Price = stopProfitPrice;
                            order.StopPrice = "";
                            order.TouchPrice = stopProfitPrice;
                            order.TouchField = (int)NOP_TouchField.LastSalePrice;

                            // An exit sell gets touch condition 2 and an exit buy gets 4, which
                            // matches the touch orders built above.
                            if (order.Side == 2)
                            {
                                order.TouchCondition = 2;
                            }
                            else
                            {
                                order.TouchCondition = 4;
                            }

                            order.PositionEffect = 4;

                            // As with the stop loss, this result is only logged.
                            ret = MutilControl.TradeAPI.NewOrder2((byte)SocketType.FUTOPT, order);

                            Func.SystemLogger(LogStatus.Message, this,
                                "[New Order - StopProfit] ret="
                                + ret
                                + " ●[Symbol]" + order.Symbol.ToString()
                                + " ●[BrokerID]" + order.BrokerID.ToString()
                                + " ●[Account]" + order.Account.ToString()
                                + " ●[OrderQty]" + order.OrderQty.ToString()
                                + " ●[UserKey1]" + order.UserKey1.ToString()
                                + " ●[UserKey2]" + order.UserKey2.ToString()
                                + " ●[UserKey3]" + order.UserKey3.ToString()
                                + " ●[Side]" + order.Side.ToString()
                                + " ●[OrderType]" + order.OrderType.ToString()
                                + " ●[PositionEffect]" + order.PositionEffect.ToString()
                                + " ●[TimeInForce]" + order.TimeInForce.ToString()
                                + " ●[Price]" + order.Price.ToString()
                                + " ●[StopPrice]" + order.StopPrice.ToString()
                                + " ●[TouchPrice]" + order.TouchPrice.ToString()
                                + " ●[TouchField]" + order.TouchField.ToString()
                                + " ●[TouchCondition]" + order.TouchCondition.ToString()
                                + " ●[GroupType]" + order.GroupType.ToString()
                                + " ●[GroupID]" + order.GroupID.ToString()
                                + " ●[ExtCommands]" + order.ExtCommands.ToString()
                                + " ●[Synthetic]" + order.Synthetic.ToString()
                                );
                        }

                        #endregion
                    }
                    else
                    {
                        // The rejection code is turned into text by Util.GetNewOrderErrorMsg,
                        // shown in a dialog, and the ticket is kept open.
                        string errorMsg = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(LogStatus.Message, this,
                            "[New Order] error message = "
                            + errorMsg);
                        DialogWindow dialog = new DialogWindow(false) { Owner = DialogOwner, txtBlock1 = { Text = errorMsg }, checkBox = { Visibility = Visibility.Collapsed }, btn_no = { Visibility = Visibility.Collapsed } };
                        dialog.ShowDialog();
                        auto_close_order_window = false;
                    }
                }
                else
                {
                    // With no trade API the built order is handed off as a message. No group ID is
                    // set on this path and no exit orders are sent.
                    Func.SendMessage(this, MessageType.OrderAddNewOrder, order, "Order.UserControl4.CloseFutureOptionPosition");
                }

            }
            catch (Exception ex)
            {
                // Any exception is only logged, and the flag is cleared so the window stays open.
                auto_close_order_window = false;
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
