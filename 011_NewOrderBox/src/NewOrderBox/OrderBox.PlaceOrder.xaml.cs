/*
 * Turns the order box's inputs into one order request and sends it to the stock or futures/options
 * order routine by symbol prefix. The buy and sell buttons set the shared fields m_side and
 * m_orderType and then run the same OK handler. That handler checks the account and the price
 * limits, calls NewOrder, and may close the window afterwards. NewOrder reads the combo boxes to
 * build the validity type and iceberg/slice settings. It reports failure back through
 * auto_close_order_window. Other helpers do three more jobs: fit the position-effect list to the
 * instrument, check lot sizes for stocks and bonds, and build the expiry/adjustment/Delta notice
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using QuasaVan;

using TCQuoteWrapperAPILib;

using Newtonsoft.Json;
using I4Framework;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的交互逻辑
    /// </summary>
    public partial class OrderBox : UserControl
    {
        #region private function
        /// <summary>
        /// Rebuilds which position-effect entries are visible for the symbol, then moves the
        /// selection off any entry that became hidden. Items 0–4 are first collapsed and shown
        /// again from the instrument's PositionEffect codes and the symbol prefix. Items 5 and 6
        /// are set in both branches further down, so they need no reset here. The side argument is
        /// not read. The combo box must hold at least seven items; a missing index throws, and the
        /// catch below logs it.
        /// </summary>
        private void ChangeCoverSetting(string symbol, int side)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.MESSAGE, this, "[ChangeCoverSetting] m_type=" + m_type + " m_covered=" + m_covered);
                Util.InstrumentInfo info = Util.GetInstrumentInfo(symbol);

                Func.SystemLogger(Define.LogStatus.MESSAGE, this, "symbol=" + symbol + " info.PositionEffect=" + info.PositionEffect);

                // The codes are semicolon-separated, e.g. "O;C" gives ["O","C"] and shows items 1
                // and 2; an empty PositionEffect splits to [""], matching no code, which is why
                // items 1 and 2 also test for the empty string.
                string[] array = info.PositionEffect.Split(';');

                ComboBoxItem cbi = null;

                // Start from all of the first five items hidden so that only the rules below
                // decide what is visible.
                cbi = combobox_PositionEffect.Items[0] as ComboBoxItem;
                cbi.Visibility = Visibility.Collapsed;

                cbi = combobox_PositionEffect.Items[1] as ComboBoxItem;
                cbi.Visibility = Visibility.Collapsed;

                cbi = combobox_PositionEffect.Items[2] as ComboBoxItem;
                cbi.Visibility = Visibility.Collapsed;

                cbi = combobox_PositionEffect.Items[3] as ComboBoxItem;
                cbi.Visibility = Visibility.Collapsed;

                cbi = combobox_PositionEffect.Items[4] as ComboBoxItem;
                cbi.Visibility = Visibility.Collapsed;

                // Item 0 is shown when either "A" or "AC" appears among the codes.
                if (array.Contains("A") || array.Contains("AC"))
                {
                    cbi = combobox_PositionEffect.Items[0] as ComboBoxItem;
                    cbi.Visibility = Visibility.Visible;
                }

                if (array.Contains("O") || info.PositionEffect == "")
                {
                    cbi = combobox_PositionEffect.Items[1] as ComboBoxItem;
                    cbi.Visibility = Visibility.Visible;
                }

                if (array.Contains("C") || info.PositionEffect == "")
                {
                    cbi = combobox_PositionEffect.Items[2] as ComboBoxItem;
                    cbi.Visibility = Visibility.Visible;
                }

                // The account key is the Tag of the selected account item; with no selection it
                // stays empty and fails both map lookups below.
                ComboBoxItem itemX = combobox_account.SelectedItem as ComboBoxItem;


                string account = "";
                if (itemX != null)
                {
                    account = itemX.Tag.ToString();
                }

                Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverOpen", "0", false);
                Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverClose", "0", false);

                // Items 3 and 4 are only ever made visible here, for symbols with the "TC.O.SSE."
                // or "TC.O.SZSE." prefix that also contain ".C.".
                if (symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE."))
                {
                    if (symbol.Contains(".C."))
                    {
                        (combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility = Visibility.Visible;
                        (combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility = Visibility.Visible;
                    }
                }
                // For symbols containing ".SHFE." or ".INE.", items 5 and 6 depend on the
                // account's "SubjoinType". The account map is tried first, then the group map. An
                // empty or absent value shows the two items; any other value hides them. All other
                // symbols hide them.
                if ((symbol.Contains(".SHFE.") || symbol.Contains(".INE.")))
                {
                    string subjoinType = "";
                    if (MutilControl.accountMap.ContainsKey(account))
                    {
                        subjoinType = MutilControl.accountMap[account].GetStringItem("SubjoinType");
                    }
                    else if (MutilControl.accountGroupMap.ContainsKey(account))
                    {
                        subjoinType = MutilControl.accountGroupMap[account].GetStringItem("SubjoinType");
                    }
                    if (subjoinType == "")
                    {
                        (combobox_PositionEffect.Items[5] as ComboBoxItem).Visibility = Visibility.Visible;
                        (combobox_PositionEffect.Items[6] as ComboBoxItem).Visibility = Visibility.Visible;
                    }
                    else
                    {
                        (combobox_PositionEffect.Items[5] as ComboBoxItem).Visibility = Visibility.Collapsed;
                        (combobox_PositionEffect.Items[6] as ComboBoxItem).Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    (combobox_PositionEffect.Items[5] as ComboBoxItem).Visibility = Visibility.Collapsed;
                    (combobox_PositionEffect.Items[6] as ComboBoxItem).Visibility = Visibility.Collapsed;
                }

                //最后确认当前选择项目为visibility=visiablity.collapsed，需要改为第一个选项可见的选项
                cbi = combobox_PositionEffect.SelectedItem as ComboBoxItem;
                // If the current choice was just hidden, the selection is cleared and the first
                // visible item is picked; if none is visible, SelectedIndex stays -1 and NewOrder
                // later falls back to position effect 4.
                if (cbi != null)
                {
                    if (cbi.Visibility == Visibility.Collapsed)
                    {
                        combobox_PositionEffect.SelectedIndex = -1;
                        foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                        {
                            if (item.Visibility == Visibility.Visible)
                            {
                                combobox_PositionEffect.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Any failure here, such as a missing combo item or a null Tag, is only logged;
                // the visibility changes made before it stay as they are.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
        #endregion



        /// <summary>
        /// sell_market_button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_sellMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Market sell: side 2 and order type 1 make NewOrder take the order-type-matrix
                // path and let btn_ok_Click skip the price-limit check.
                m_side = 2;
                m_orderType = 1;
                btn_ok_Click(null, null);
                // btn_ok_Click catches its own exceptions, so this reset back to the combo-driven
                // order type runs after every market click.
                m_orderType = 0;
            }
            catch (Exception ee)
            {

                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }

        }

        /// <summary>
        /// sell_limit_button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = 2;
                // Limit orders refresh the position-effect list first so that NewOrder reads a
                // visible selection; the market buttons skip this step.
                this.ChangeCoverSetting(orderData.Symbol, m_side);
                btn_ok_Click(null, null);
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }

        }

        /// <summary>
        /// buy_market_button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_buyMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Market buy mirrors the market sell: side 1, order type 1 for this one
                // submission, then back to 0.
                m_side = 1;
                m_orderType = 1;
                btn_ok_Click(null, null);
                m_orderType = 0;
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }

        }

        /// <summary>
        /// buy_limit_button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = 1;

                // Same refresh-then-submit order as the limit sell, with side 1.
                this.ChangeCoverSetting(orderData.Symbol, m_side);

                btn_ok_Click(null, null);
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }

        }

        /// <summary>
        /// cancel_button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribes and closes only when hosted directly in an OrderBoxWindow; otherwise
            // the click does nothing.
            OrderBoxWindow ow = this.Parent as OrderBoxWindow;
            if (ow != null)
            {
                UnSubProduct();
                UnSubAll();
                ow.WindowClose();
                if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    // The main window is brought back to the front only when it is visible, after
                    // a 10 ms pause on the UI thread.
                    System.Threading.Thread.Sleep(10);
                    Application.Current.MainWindow.Activate();
                }
            }
        }

        /// <summary>
        /// Lot-size rule for "TC.S." symbols that Util.GetBondsType reports as bonds; any other
        /// symbol passes with true, and so does a bond with a side other than 1 or 2, which returns
        /// false.
        /// </summary>
        private bool checkBondCanOrder()
        {
            int qty = this.intUpDown_qty.Value.Value;

            if (this.m_symbol.StartsWith("TC.S."))
            {
                if (Util.GetBondsType(this.m_symbol) != "")
                {
                    if (this.m_side == 1) //买入
                    {
                        // Side 1 must be a whole multiple of m_long_qty, e.g. with m_long_qty 10,
                        // qty 30 passes and qty 35 fails.
                        if (qty % this.m_long_qty == 0)
                            return true;
                        else
                            return false;
                    }
                    if (this.m_side == 2)//卖出
                    {
                        bool bAllowSell = false;
                        int availableNum = 0;

                        // For a group account (key "BrokerID-Account" found in
                        // accountGroupDetail), the available quantity is summed over member
                        // accounts, taking the first position with the same symbol in each.
                        if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account)) //当前是组合账户
                        {
                            foreach (string alone_account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                            {
                                if (MutilControl.dict_position.ContainsKey(alone_account))
                                {
                                    List<PositionData> formerPositions = MutilControl.dict_position[alone_account].ToList();
                                    foreach (PositionData formerPosition in formerPositions)
                                    {
                                        if (formerPosition.Symbol == orderData.Symbol)
                                        {
                                            availableNum += formerPosition.Available;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a single account the available quantity of its first matching
                            // position is used; no position leaves it at 0.
                            if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                            {
                                List<PositionData> formerPositions = MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList();
                                foreach (PositionData formerPosition in formerPositions)
                                {
                                    if (formerPosition.Symbol == orderData.Symbol)
                                    {
                                        availableNum = formerPosition.Available;
                                        break;
                                    }
                                }
                            }
                        }
                        // A sell passes if qty is a whole multiple of m_short_qty or has the same
                        // remainder as the available quantity. With m_short_qty 10 and 35
                        // available, qty 25 passes (both leave 5), while qty 23 fails.
                        if ((availableNum % this.m_short_qty == qty) || (qty % this.m_short_qty == 0) || (availableNum % this.m_short_qty == qty % this.m_short_qty))
                        {
                            bAllowSell = true;
                        }
                        if (bAllowSell)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                        return false;
                }
                else
                    return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Lot-size rule for non-bond "TC.S." symbols with a fixed lot of 100; bonds and all other
        /// prefixes return true, and side values other than 1 or 2 return false.
        /// </summary>
        private bool checkStockCanOrder()
        {
            int qty = this.intUpDown_qty.Value.Value;
            if (this.m_symbol.StartsWith("TC.S."))
            {
                if (Util.GetBondsType(m_symbol) != "")
                {
                    return true;
                }
                else
                {
                    if (this.m_side == 1) //买入
                    {
                        // A buy must be a multiple of 100: 300 passes, 250 fails.
                        if (qty % 100 == 0)
                            return true;
                        else
                            return false;
                    }
                    if (this.m_side == 2)//卖出
                    {
                        bool bAllowSell = false;
                        int availableNum = 0;

                        // Available quantity is gathered exactly as in checkBondCanOrder: summed
                        // across group members, or taken from the single account's first matching
                        // position.
                        if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account)) //当前是组合账户
                        {
                            foreach (string alone_account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                            {
                                if (MutilControl.dict_position.ContainsKey(alone_account))
                                {
                                    List<PositionData> formerPositions = MutilControl.dict_position[alone_account].ToList();
                                    foreach (PositionData formerPosition in formerPositions)
                                    {
                                        if (formerPosition.Symbol == orderData.Symbol)
                                        {
                                            availableNum += formerPosition.Available;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                            {
                                List<PositionData> formerPositions = MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList();
                                foreach (PositionData formerPosition in formerPositions)
                                {
                                    if (formerPosition.Symbol == orderData.Symbol)
                                    {
                                        availableNum = formerPosition.Available;
                                        break;
                                    }
                                }
                            }
                        }
                        // Selling 250 with 350 available passes, because both leave 50; with 300
                        // available it fails, because 0 ≠ 50, 250 is not a multiple of 100, and 0
                        // ≠ 250.
                        if ((availableNum % 100 == qty) || (qty % 100 == 0) || (availableNum % 100 == qty % 100))
                        {
                            bAllowSell = true;
                        }
                        if (bAllowSell)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// 检查在下单时是否有交割月信息和调整月信息
        /// </summary>
        /// <returns></returns>
        private int checkEndDataNSetPRIADJ(string symbol, int PositionEffect)
        {
            //根据PosotionEffect判断，如为“平仓”相关，都不提示
            int type = 0;
            // Combines three conditions into one code: expiry (m_left_day in 0..6 and symbol
            // without "TC.F2."), adjusted (non-empty SetPRIADJ), and stackPanel_msg2 visible.
            // Expiry alone gives 2, adjusted alone gives 3 and the panel alone gives 4. Adjusted
            // with expiry gives 1, the panel with adjusted gives 5, the panel with expiry gives 6,
            // and all three give 7. The position-effect codes 1, 2, 3 and 11 always give 0.
            if (PositionEffect == 1 || PositionEffect == 2 || PositionEffect == 3 || PositionEffect == 11)
            {
                type = 0;
            }
            else if (this.stackPanel_msg2.Visibility == Visibility.Visible && Util.GetInstrumentInfo(symbol).SetPRIADJ != "" && m_left_day <= 6 && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                // Example: panel visible, SetPRIADJ set and 3 days left give 7, so all three
                // notices appear in the message text.
                type = 7;
            }
            else if (this.stackPanel_msg2.Visibility == Visibility.Visible && Util.GetInstrumentInfo(symbol).SetPRIADJ != "")
            {
                type = 5;       //调整、严重价外的合约两个
            }
            else if (Util.GetInstrumentInfo(symbol).SetPRIADJ != "" && m_left_day <= 6 && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 1;       //交割、调整的合约两个
            }
            else if (this.stackPanel_msg2.Visibility == Visibility.Visible && m_left_day <= 6 && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 6;       //交割、严重价外的合约两个
            }
            else if (m_left_day <= 6 && m_left_day >= 0 && !symbol.Contains("TC.F2."))
            {
                type = 2;       //只有交割
            }
            else if (Util.GetInstrumentInfo(symbol).SetPRIADJ != "")
            {
                type = 3;       //只有调整
            }
            else if (this.stackPanel_msg2.Visibility == Visibility.Visible)
            {
                type = 4;       //只有严重价外
            }
            else
            {
                type = 0;
            }
            return type;
        }

        /// <summary>
        /// Builds the confirmation text from a code produced by checkEndDataNSetPRIADJ. Each notice
        /// block is appended when the code contains it: expiry for 1/2/6/7, adjustment for 1/3/5/7,
        /// Delta for 4/5/6/7. Every block ends with a blank line, and the text closes with the
        /// continue-ordering question.
        /// </summary>
        private string EndDataNSetPRIADJString(string symbol, int type)
        {
            // An empty symbol, no quote API or code 0 yields an empty string, which means no
            // notice is needed.
            if (symbol == "" || this.QuoteAPI == null || (type == 0))
                return "";
            string retString = "";
            if (type == 1 || type == 2 || type == 6 || type == 7) //交割
            {
                string title = Func.GetResource("NewOrderBox.k81", "合约到期提醒").ToString();
                string symbolName = this.QuoteAPI.GetSymbolName(symbol);
                string content = Func.GetResource("NewOrderBox.k82", "合约将在n天后到期").ToString();
                // The "n" in the localized text is replaced by the remaining days, e.g. 3 days
                // turns the default text into one stating the contract expires in 3 days.
                content = content.Replace("n", this.m_left_day.ToString());
                retString = title + "\n" + symbolName + " " + content;
                retString += "\n\n";
            }
            if (type == 1 || type == 3 || type == 5 || type == 7)//调整
            {
                string title = Func.GetResource("NewOrderBox.k83", "合约调整提醒").ToString();
                string symbolName = this.QuoteAPI.GetSymbolName(symbol);
                string content = Func.GetResource("NewOrderBox.k84", "合约经过调整，合约单位为n").ToString();
                // The adjustment notice reports the instrument's PointValue in place of "n".
                content = content.Replace("n", Util.GetInstrumentInfo(symbol).PointValue);
                retString = retString + title + "\n" + symbolName + " " + content;
                retString += "\n\n";
            }
            if (type == 4 || type == 5 || type == 6 || type == 7)//严重价外
            {
                string title = Func.GetResource("NewOrderBox.k87", "严重价外提醒").ToString();
                string symbolName = this.QuoteAPI.GetSymbolName(symbol);
                string content = Func.GetResource("NewOrderBox.k88", "合约Delta=n,严重价外").ToString();
                // The third notice puts m_delta into the text as it is stored.
                content = content.Replace("n", this.m_delta);
                retString = retString + title + "\n" + symbolName + " " + content;
                retString += "\n\n";
            }
            // The question is appended after whichever blocks were added.
            retString += Func.GetResource("NewOrderBox.k85", "是否继续下单?").ToString();
            return retString;
        }

        /// <summary>
        /// ok_button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // dPrice only receives the parsed box text; the limit check below compares
                // dPrice2, which Util.ConvertToTrade derives for this symbol.
                decimal dPrice = 0.0M;
                decimal.TryParse(this.textBox_price.Text, out dPrice);

                int qty = this.intUpDown_qty.Value.Value;
                decimal dPrice2 = Util.ConvertToTrade(this.m_symbol, this.textBox_price.Text);
                decimal upLimitPrice = Util.ConvertToTrade(this.m_symbol, this.orderData.UpperLimitPrice);
                decimal lowLimitPrice = Util.ConvertToTrade(this.m_symbol, this.orderData.LowerLimitPrice);
                Func.SystemLogger(Define.LogStatus.MESSAGE, this, "[btn_ok_Click] qty=" + qty + " dPrice=" + dPrice2 + " upperlimitprice=" + upLimitPrice + " lowerlimitprice=" + lowLimitPrice);

                // With no account on the order data, or neither an account selection nor an
                // account name, the user is told to log in and the order window is closed instead
                // of sending anything.
                if (this.orderData.Account == "" || (this.combobox_account.SelectedItem == null && this.textBox_accountname.Text == ""))
                {
                    QuasaVan.DialogWindow dialog = new QuasaVan.DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150;
                    dialog.Width = 300;
                    dialog.checkBox.Visibility = Visibility.Collapsed;
                    OrderBoxWindow w = this.Parent as OrderBoxWindow;
                    if (w != null)
                    {
                        dialog.Owner = w;
                    }
                    else
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.btn_no.Visibility = Visibility.Collapsed;

                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    dialog.ShowDialog();

                    // The close after the dialog happens only when hosted in an OrderBoxWindow;
                    // otherwise the control stays as it is.
                    if (w != null)
                    {
                        UnSubAll();
                        w.WindowClose();
                    }
                    return;
                }

                // The price-limit check only applies when the price box is shown and the order is
                // not a market order (m_orderType 1).
                if ((this.textBox_price.Visibility == Visibility.Visible) && (this.m_orderType != 1)) //点市价下单这个判断不需要
                {
                    if (dPrice2 < lowLimitPrice || dPrice2 > upLimitPrice)
                    {
                        // Limits of 0 or below are read as absent, so a price outside them is
                        // rejected only when both limits are positive; e.g. lower 95, upper 105,
                        // price 106 shows the warning and returns.
                        if (lowLimitPrice > 0 && upLimitPrice > 0)
                        {
                            QuasaVan.DialogWindow dialog = new QuasaVan.DialogWindow(false);
                            dialog.SizeToContent = SizeToContent.Manual;
                            dialog.Height = 150;
                            dialog.Width = 300;
                            dialog.checkBox.Visibility = Visibility.Collapsed;

                            Window w = this.Parent as Window;
                            if (w != null)
                            {
                                dialog.Owner = w;
                            }
                            else
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            dialog.btn_no.Visibility = Visibility.Collapsed;

                            dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k76", "超出涨跌停价格，请重新输入。").ToString();
                            dialog.ShowDialog();
                            // Clearing the flag keeps the window open so the price can be
                            // corrected.
                            this.auto_close_order_window = false;
                            return;
                        }
                    }
                }
                // NewOrder sets auto_close_order_window to true on entry and to false if it
                // throws, so the close below only follows an attempt that did not fail.
                this.NewOrder();
                if (this.AutoHide)
                {
                    if (this.auto_close_order_window == true)
                    {
                        OrderBoxWindow w = this.Parent as OrderBoxWindow;
                        if (w != null)
                        {
                            UnSubAll();
                            w.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                System.Threading.Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {

                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }

        }

        /// <summary>
        /// 新下单
        /// 显示交易组名称（账号名称）
        /// 显示产品名称
        /// 买卖方向
        /// 报价类型
        /// 下单价格
        /// 下单数量
        /// 有效期类型
        /// 开平方向
        /// 套保类型（对于股票是股东账号）
        /// </summary>
        private void NewOrder()
        {
            try
            {
                // Assume success; the catch at the end clears this flag if anything below throws.
                auto_close_order_window = true;
                int qty = this.intUpDown_qty.Value.Value;
                ComboBoxItem item = combobox_PositionEffect.SelectedItem as ComboBoxItem;
                // Default position effect when nothing is selected in the list.
                int nPositionEffect = 4;
                if (item != null)
                {
                    nPositionEffect = int.Parse(item.Tag.ToString());
                }

                //报价类型
                int orderType = this.m_orderType;
                int nDisclosed = 0; // 冰山报单类型
                int nDisclosedVolume = 0;
                ///有效期类型
                int validType = 0;
                string timeInForce = "";
                int tick = intUpDown_tick.Value.Value;
                int variance = intUpDown_Variance.Value.Value;

                // A missing time-in-force selection throws here, which leaves the window open
                // through the catch.
                timeInForce = (this.combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();

                // For orders driven by the combo boxes, the order type comes from the selected
                // item's Tag, and the time-in-force tag maps to a validity code (ROD 1, IOC 2, FOK
                // 3, GTC 4, GTD 5, OPG 6, TFXQ 8). Any other tag leaves the code at 0.
                if (orderType == 0)
                {
                    orderType = int.Parse((combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString());
                    switch (timeInForce)
                    {
                        case "ROD":         //GFD
                            validType = 1;
                            break;
                        case "IOC":         //GFS
                            validType = 2;
                            break;
                        case "FOK":         //GFM
                            validType = 3;
                            break;
                        case "GTC":         //GTC
                            validType = 4;
                            break;
                        case "GTD":         //GTD
                            validType = 5;
                            break;
                        case "OPG":         //OPG
                            validType = 6;
                            break;
                        case "TFXQ"://混合成交
                            validType = 8;
                            break;

                        default:
                            break;
                    }

                }
                else if (orderType == 1)
                {
                    // For market orders the broker's matrix string is parsed as "TYPE:TIF,TIF;…"
                    // after upper-casing. For example, "LIMIT:ROD,IOC;MARKET:IOC,FOK" stores
                    // MARKET → [IOC, FOK].
                    string strType = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                    Func.SystemLogger(Define.LogStatus.MESSAGE, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + strType);

                    string[] strArray = strType.Split(';');
                    foreach (string str in strArray)
                    {
                        if (str != "")
                        {
                            string[] strArray1 = str.Split(':');
                            List<string> listItem = strArray1[1].Split(',').ToList();
                            // Entries are written into the dict_orderTypeMatrix field and never
                            // cleared here, so keys from earlier calls remain unless the new
                            // string overwrites them.
                            dict_orderTypeMatrix[strArray1[0]] = listItem;
                        }
                    }
                    // MARKET's list chooses the validity code by preference ROD, then IOC, then
                    // FOK. With the example above that gives 2. Without a MARKET entry the code is
                    // 2. A list containing none of the three leaves it at 0.
                    if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        List<string> marketItem = dict_orderTypeMatrix["MARKET"];
                        if (marketItem.Contains("ROD")) validType = 1;
                        else if (marketItem.Contains("IOC")) validType = 2;
                        else if (marketItem.Contains("FOK")) validType = 3;
                    }
                    else { validType = 2; }
                }
                // The "Iceberg" time-in-force sets disclosed type 1 and forces validity 1,
                // overriding what was chosen above. Otherwise a ticked and visible iceberg
                // checkbox sets disclosed type 4, keeping the validity code.
                if (timeInForce == "Iceberg")
                {
                    nDisclosed = 1;
                    nDisclosedVolume = intUpDown_disclose.Value.Value;
                    validType = 1;
                }
                else
                {
                    if (this.checkBox_iceberg.IsChecked == true && this.stackPanel_iceberg.Visibility == Visibility.Visible)
                    {
                        nDisclosed = 4;
                        nDisclosedVolume = intUpDown_disclose.Value.Value;
                    }
                }


                //开始写各种产品的下单过程。。。。。。。
                if (qty > 0)
                {
                    // Routing is by prefix: "TC.S" goes to the stock routine, and "TC.F" or "TC.O"
                    // go to the futures/options routine, which also gets the position effect.
                    // Other prefixes, or qty 0, send nothing while the flag stays true. The
                    // variance is passed only with disclosed type 1.
                    if (orderData.Symbol.StartsWith("TC.S"))
                    {
                        if(nDisclosed == 4)
                        {
                            // Slice index 0 passes the disclosed value unchanged; index 1 turns it
                            // into a slice quantity; any other index sends no order.
                            if(ComboBox_slice.SelectedIndex == 0)//限价单一次拆分
                            {
                                NewOrderStock(qty, m_side, orderType, validType, tick, nDisclosed, nDisclosedVolume, 0);
                            }
                            else if(ComboBox_slice.SelectedIndex == 1)//限价单多次拆分
                            {
                                // The disclosed value acts as a percentage of qty, rounded up: qty
                                // 255 with 10 gives 2550, leaving a remainder of 50, so the slice
                                // is 25 + 1 = 26.
                                int num = 0;
                                if(qty * nDisclosedVolume % 100 != 0)
                                {
                                    num = qty * nDisclosedVolume / 100 + 1;
                                }
                                else
                                {
                                    num = qty * nDisclosedVolume / 100;
                                }
                                decimal lotSize;
                                if (Util.GetBondsType(m_symbol) != "")//债券
                                {
                                    if (m_side == 1)
                                    {
                                        lotSize = m_long_qty;
                                    }
                                    else
                                    {
                                        lotSize = m_short_qty;
                                    }
                                }
                                else
                                {
                                    lotSize = 100;
                                }
                                // The slice is then rounded to whole lots. Stocks use a lot of
                                // 100, and bonds use m_long_qty or m_short_qty by side. A slice of
                                // 150 lots to 1.5, rounded away from zero to 2, giving 200. A
                                // slice of 30 is 0.3, raised to 1, giving 100.
                                double n = num / (double)lotSize;
                                if(n < 1)
                                {
                                    n = 1;
                                }
                                n = Math.Round(n, 0, MidpointRounding.AwayFromZero);
                                num = (int)n*(int)lotSize;
                                NewOrderStock(qty, m_side, orderType, validType, tick, nDisclosed, num, 0);
                                
                            }
                            
                        }
                        else if(nDisclosed == 1)//冰山单
                        {
                            if (ComboBox_slice.SelectedIndex == 0)//限价单一次拆分
                            {
                                NewOrderStock(qty, m_side, orderType, validType, tick, nDisclosed, nDisclosedVolume, variance);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1)//限价单多次拆分
                            {
                                // Same percentage-and-lot rounding as the type-4 branch, here with
                                // the variance passed on.
                                int num = 0;
                                if (qty * nDisclosedVolume % 100 != 0)
                                {
                                    num = qty * nDisclosedVolume / 100 + 1;
                                }
                                else
                                {
                                    num = qty * nDisclosedVolume / 100;
                                }
                                decimal lotSize;
                                if (Util.GetBondsType(m_symbol) != "")//债券
                                {
                                    if (m_side == 1)
                                    {
                                        lotSize = m_long_qty;
                                    }
                                    else
                                    {
                                        lotSize = m_short_qty;
                                    }
                                }
                                else
                                {
                                    lotSize = 100;
                                }
                                double n = num / (double)lotSize;
                                if (n < 1)
                                {
                                    n = 1;
                                }
                                n = Math.Round(n, 0, MidpointRounding.AwayFromZero);
                                num = (int)n * (int)lotSize;
                                NewOrderStock(qty, m_side, orderType, validType, tick, nDisclosed, num, variance);

                            }
                        }
                        else
                        {
                            NewOrderStock(qty, m_side, orderType, validType, tick, nDisclosed, nDisclosedVolume, 0);
                        }
                    }
                    else if (orderData.Symbol.StartsWith("TC.F") || orderData.Symbol.StartsWith("TC.O"))
                    {
                        if (nDisclosed == 4)
                        {
                            if (ComboBox_slice.SelectedIndex == 0)//限价单一次拆分
                            {
                                NewOrderFutureOption(qty, m_side, nPositionEffect, orderType, validType, tick, nDisclosed, nDisclosedVolume, 0);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1)//限价单多次拆分
                            {
                                // Futures and options use the same rounded-up percentage but no
                                // lot rounding: qty 20 with 15 gives 300, an exact multiple of
                                // 100, so the slice is 3 contracts.
                                int num = 0;
                                if (qty * nDisclosedVolume % 100 != 0)
                                {
                                    num = qty * nDisclosedVolume / 100 + 1;
                                }
                                else
                                {
                                    num = qty * nDisclosedVolume / 100;
                                }

                                NewOrderFutureOption(qty, m_side, nPositionEffect, orderType, validType, tick, nDisclosed, num, 0);

                            }
                        }
                        else if (nDisclosed == 1)//冰山单
                        {
                            if (ComboBox_slice.SelectedIndex == 0)//限价单一次拆分
                            {
                                NewOrderFutureOption(qty, m_side, nPositionEffect, orderType, validType, tick, nDisclosed, nDisclosedVolume, variance);
                            }
                            else if (ComboBox_slice.SelectedIndex == 1)//限价单多次拆分
                            {
                                // Same unrounded percentage slice for disclosed type 1, passing
                                // the variance.
                                int num = 0;
                                if (qty * nDisclosedVolume % 100 != 0)
                                {
                                    num = qty * nDisclosedVolume / 100 + 1;
                                }
                                else
                                {
                                    num = qty * nDisclosedVolume / 100;
                                }
                                NewOrderFutureOption(qty, m_side, nPositionEffect, orderType, validType, tick, nDisclosed, num, variance);

                            }
                        }
                        else
                        {
                            // Without iceberg settings the disclosed type and volume stay 0, and
                            // the futures/options order goes out in one piece.
                            NewOrderFutureOption(qty, m_side, nPositionEffect, orderType, validType, tick, nDisclosed, nDisclosedVolume, 0);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // A failed attempt keeps the window open, as the order was not sent.
                auto_close_order_window = false;
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Returns a new GUID as 32 hex digits without hyphens (the "N" format).
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }
        

    }
}
