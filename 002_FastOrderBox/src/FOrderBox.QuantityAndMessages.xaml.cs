/*
 * Handles the quantity side of a fast order box and its reactions to framework messages. Six
 * preset buttons hold step amounts. Each can be edited in a hidden text box and is saved to, and
 * loaded from, one comma-separated app property. The main quantity box is filled by adding a
 * preset, by clicking or by the spinner. TextChanged keeps it between 1 and 99999999 and
 * broadcasts the change to the group. Symbol and account messages re-target the box. Static
 * helpers read INI files through a buffer shared by all callers, and small nested classes carry
 * state for deferred price setting and subscription work.
 */
using System.Windows;
using QuasaVan;
using I4Framework;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using TCQuoteWrapperAPILib;

using Define = I4Framework.Define;
using DataObject = QuasaVan.DataObject;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : System.Windows.Controls.UserControl
    {
        public static double max_multiplier = 1.05;
        /// <summary>
        /// Buffer size in characters shared by all INI reads. Because it is static, each doubling
        /// in ReadSections or ReadKeys persists for every later call, including ReadValue.
        /// </summary>
        public static int capacity = 512;

        private void textBox_qty_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Commits an edited preset when its text box loses focus. Text that is not an integer
        /// leaves the button unchanged, but the box is still hidden and all six values are saved.
        /// </summary>
        private void textBox_qty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
                int qty = 0;

                if (int.TryParse(textbox.Text, out qty))
                {
                    // Tag "1" to "6" maps in order to btn_1, btn_5, btn_10, btn_20, btn_50 and
                    // btn_100, so Tag "3" writes to btn_10. Any other tag updates nothing. A null
                    // Tag throws and is logged by the catch below.
                    switch (textbox.Tag.ToString())
                    {
                        case "1":
                            btn_1.Content = qty.ToString();
                            break;
                        case "2":
                            btn_5.Content = qty.ToString();
                            break;
                        case "3":
                            btn_10.Content = qty.ToString();
                            break;
                        case "4":
                            btn_20.Content = qty.ToString();
                            break;
                        case "5":
                            btn_50.Content = qty.ToString();
                            break;
                        case "6":
                            btn_100.Content = qty.ToString();
                            break;
                    }
                }

                textbox.Visibility = Visibility.Collapsed;

                // Saves all six button values even when nothing changed, so the stored property
                // always mirrors the buttons.
                SaveQtySetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_qty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Key.Enter and Key.Return are the same enum value in WPF. Enter commits exactly
                // as LostFocus does.
                if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
                {
                    System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
                    int qty = 0;

                    if (int.TryParse(textbox.Text, out qty))
                    {
                        switch (textbox.Tag.ToString())
                        {
                            case "1":
                                btn_1.Content = qty.ToString();
                                break;
                            case "2":
                                btn_5.Content = qty.ToString();
                                break;
                            case "3":
                                btn_10.Content = qty.ToString();
                                break;
                            case "4":
                                btn_20.Content = qty.ToString();
                                break;
                            case "5":
                                btn_50.Content = qty.ToString();
                                break;
                            case "6":
                                btn_100.Content = qty.ToString();
                                break;
                        }
                    }

                    textbox.Visibility = Visibility.Collapsed;

                    SaveQtySetting();
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape discards the edit by copying the button's current value back into the
                    // text box before hiding it.
                    System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
                    int qty = 0;

                    // The restore only happens when the typed text parses as an integer. Otherwise
                    // the text is left as typed and the box is just hidden.
                    if (int.TryParse(textbox.Text, out qty))
                    {
                        switch (textbox.Tag.ToString())
                        {
                            case "1":
                                textbox.Text = btn_1.Content.ToString();
                                break;
                            case "2":
                                textbox.Text = btn_5.Content.ToString();
                                break;
                            case "3":
                                textbox.Text = btn_10.Content.ToString();
                                break;
                            case "4":
                                textbox.Text = btn_20.Content.ToString();
                                break;
                            case "5":
                                textbox.Text = btn_50.Content.ToString();
                                break;
                            case "6":
                                textbox.Text = btn_100.Content.ToString();
                                break;
                        }
                    }

                    textbox.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void LoadQtySetting()
        {
            try
            {
                // The default string gives the six standard steps. Entries must be in the same
                // order that SaveQtySetting writes them.
                string qtysetting = Func.GetAppCommonProperty("FastOrderBoxQtyButtonSetting", "1,5,10,20,50,100").ToString();
                string[] ary = qtysetting.Split(',');

                // With fewer than six entries, the index that is out of range throws after the
                // earlier buttons are already set. The exception is logged and the remaining
                // buttons keep their existing content. Extra entries are ignored.
                btn_1.Content = ary[0];
                btn_5.Content = ary[1];
                btn_10.Content = ary[2];
                btn_20.Content = ary[3];
                btn_50.Content = ary[4];
                btn_100.Content = ary[5];
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SaveQtySetting()
        {
            try
            {
                // The order here must match the indexes read in LoadQtySetting, or the values
                // would land on the wrong buttons after a reload.
                string qtysetting = btn_1.Content.ToString() + "," + btn_5.Content.ToString() + "," + btn_10.Content.ToString() + "," + btn_20.Content.ToString() + "," + btn_50.Content.ToString() + "," + btn_100.Content.ToString();
                Func.SetAppCommonProperty("FastOrderBoxQtyButtonSetting", qtysetting);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the clicked preset's value to the current quantity. Text that fails to parse counts
        /// as 0. For example, a box of "10" plus a button of "50" gives "60".
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
                int qty = 0;
                int.TryParse(textBox_qty.Text, out qty);
                int btn_qty = 0;
                int.TryParse(btn.Content.ToString(), out btn_qty);
                int finalqty = qty + btn_qty;
                // Caps the sum at 99999999. Writing Text then raises TextChanged, which also
                // applies the minimum of 1.
                if (finalqty >= 99999999)
                    finalqty = 99999999;
                textBox_qty.Text = finalqty.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_qty_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Selecting all on focus lets typing replace the whole quantity instead of inserting
            // into it.
            textBox_qty.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Normalizes every edit of the quantity box. Unparsable or empty text, and any value below
        /// 1, becomes 1. Values at or above 99999999 become 99999999. For example, "0", "-5" and ""
        /// all become "1".
        /// </summary>
        private void textBox_qty_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                int qty = 0;
                int.TryParse(textBox_qty.Text, out qty);

                if (qty < 1)
                    qty = 1;// 最小一張

                if (qty >= 99999999)
                    qty = 99999999;

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "OrderControl Change Qty=" + qty);
                // Stores the normalized quantity string on orderData, so it never holds an
                // out-of-range value.
                orderData.btn_ShowQty = qty.ToString();
                // If this assignment raises TextChanged again, the value is already in range and
                // produces the same text, so the handler settles.
                textBox_qty.Text = qty.ToString();
                // Resetting Text can leave the caret at 0. Moving it to the end lets further
                // typing append.
                if (textBox_qty.CaretIndex == 0)
                    textBox_qty.CaretIndex = textBox_qty.Text.Length;// 沒有游標時就讓游標出現

                // Broadcasts to the box's own group through the strGroupID prefix, so listeners in
                // that group can pick up the new quantity.
                Func.SendMessage(this, Define.MessageType.InterMessage, null, strGroupID + "ChangeQty");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The first click on an unfocused box only focuses it and selects the text. Only clicks on
        /// an already focused box add the Qty step.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    // 加碼
                    SetQty(0);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Marking the preview event handled stops the text box's own click handling, so the
            // selection made above is not replaced by caret placement.
            e.Handled = true;
        }

        /// <summary>
        /// Mirror of the left-click handler that subtracts the Qty step. For example, "10" with a
        /// Qty of 5 gives "5".
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    // 減碼
                    SetQty(1);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Direction 0 adds Qty and any other value subtracts it. The result is not clamped here.
        /// TextChanged does that, so "3" minus a step of 5 becomes "-2" and then "1".
        /// </summary>
        private void SetQty(int direction)
        {
            try
            {
                int qty = 0;
                int.TryParse(textBox_qty.Text, out qty);

                if (direction == 0)
                    qty = qty + Qty;
                else qty = qty - Qty;

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "OrderControl Change Qty=" + Qty);
                textBox_qty.Text = qty.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void spinner_qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // Spinner increase maps to the add direction, and every other direction maps to
                // subtract.
                if (e.Direction == SpinDirection.Increase)
                    SetQty(0);
                else SetQty(1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Unsubscribes the current symbol when the window closes.
                DoUnSubSymbol(strSymbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the account and builds the lookup key as brokerid + "-" + acc. For example,
        /// broker "B1" and account "123" give "B1-123".
        /// </summary>
        public void ChangeAccount(String acc, String brokerid)
        {
            m_account = acc;
            m_brokerid = brokerid;
            m_account_brokerid = brokerid + "-" + acc;

            // Clearing the selection first means a key that matches no item leaves the combo box
            // with nothing selected, instead of the previous account.
            TestAccCom.SelectedIndex = -1;
            for (int i = 0; i < TestAccCom.Items.Count; i++)
            {
                // Items that are not ComboBoxItem are skipped. The first item whose Tag equals the
                // key is selected.
                ComboBoxItem cbi = TestAccCom.Items[i] as ComboBoxItem;

                if (cbi != null && m_account_brokerid == cbi.Tag.ToString())
                {
                    TestAccCom.SelectedIndex = i;
                    break;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                #region 計算欄位寬度
                //在cs端調整顯示內容
                double avgcost = 9, qty = 9, floatprofit = 16, report = 9, price = 9;

                double sum = avgcost + qty + floatprofit + report + price;

                // Returning here also skips ChangeSize, which runs only after the columns are
                // sized.
                if (myDataGrid == null)
                    return;

                double dg_width = myDataGrid.ActualWidth;
                // Assumes at least five columns. With fewer, the exception is logged and
                // ChangeSize is skipped.
                myDataGrid.Columns[0].Width = new DataGridLength(dg_width * avgcost / sum);
                myDataGrid.Columns[1].Width = new DataGridLength(dg_width * qty / sum);
                myDataGrid.Columns[2].Width = new DataGridLength(dg_width * floatprofit / sum);
                myDataGrid.Columns[3].Width = new DataGridLength(dg_width * report / sum);
                myDataGrid.Columns[4].Width = new DataGridLength(dg_width * price / sum);
                myDataGrid.UpdateLayout();
                #endregion

                ChangeSize();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void changeWindowTitle()
        {
            // The title follows the symbol unless the property is set to something other than "0".
            // "0" is also the default when it is absent.
            if (Func.GetAppCommonProperty("FastOrderWindow_isWindowTitleNotChanged", "0").ToString() == "0")
            {
                Window.GetWindow(this).Title = symbolName;// 合成報價沒有symbolID 所以顯示symbolName
            }
        }

        private void int_IntegerUpDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void int_IntegerUpDown_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            // Dispatches on the group string. Unknown groups are ignored.
            String strInterGroupID = Group as String;

            if (strInterGroupID == "I4_ChangeSymbol")
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "I4_ChangeSymbol");

                    DataObject dataObj = MsgData as DataObject;

                    if (dataObj == null)
                        return;

                    String newSymbol = dataObj.Symbol;

                    // Receives the new symbol and runs before SetData, so it runs while the box
                    // still holds the state from the previous symbol.
                    DoUnSubSymbol2(newSymbol);

                    SetData(this.SelectedAccount.Account, this.SelectedAccount.BrokerID, newSymbol);

                    Connect();// TESTAPI 自動登入
                    
                    // Order-type lookup runs after SetData and Connect, for the currently selected
                    // account.
                    GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            else if (strInterGroupID == "DockTrader_ChangeAccount")
            {
                // Queued on the control's dispatcher because ChangeAccount changes the account
                // combo box, which must happen on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Set before the null check, so the flag is raised even when the message
                        // carries no account.
                        bkeytrader = true;
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "DockTrader_ChangeAccount");

                        if (MsgData == null)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "account = null");
                            return;
                        }
                        String strAccount = MsgData.ToString();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "account = " + strAccount);
                        // TempAccount is recorded even when empty. An empty string returns before
                        // any account change.
                        TempAccount = strAccount;
                        if (strAccount == "") return;

                    String acc = "";
                    String brokerid = "";

                    // The message carries the combined "BrokerID-Account" key. When no map entry
                    // matches, ChangeAccount receives empty strings, which builds the key "-", so
                    // normally nothing is selected.
                    foreach (KeyValuePair<String, AccountData> item in accountMap)
                    {
                        if (item.Value.BrokerID + "-" + item.Value.Account == strAccount)
                        {
                            acc = item.Value.Account;
                            brokerid = item.Value.BrokerID;
                            break;
                        }
                    }


                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "account = " + strAccount);
                    ChangeAccount(acc, brokerid);
                }
                catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            else if (strInterGroupID == "FastOrderBox_ChangeSymbol")
            {
                // Same steps as the I4_ChangeSymbol branch, plus a title update. It has no try
                // block, so exceptions here reach the caller.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "I4_ChangeSymbol");

                DataObject dataObj = MsgData as DataObject;

                if (dataObj == null)
                    return;

                String newSymbol = dataObj.Symbol;

                DoUnSubSymbol2(newSymbol);

                SetData(this.SelectedAccount.Account, this.SelectedAccount.BrokerID, newSymbol);

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "symbol= " + newSymbol);
                Connect();// TESTAPI 自動登入
                
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID);

                changeWindowTitle();
            }
        }

        /// <summary>
        /// Lists all section names. With null section and key, GetPrivateProfileString fills the
        /// buffer with null-separated names and returns the count of characters written.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                var size = GetPrivateProfileString(null, null, "", chars, capacity, filePath);

                // A count of 0 means there are no sections or the file could not be read, and the
                // method returns null rather than an empty array.
                if (size == 0)
                {
                    return null;
                }

                // When the buffer is too small the API returns capacity minus 2. Only a smaller
                // count proves the list is complete. For example, 510 with a capacity of 512
                // doubles the buffer to 1024 and the read is retried.
                if (size < capacity - 2)
                {
                    var result = new string(chars, 0, size);
                    // Splitting on the null separators leaves empty pieces from the terminators,
                    // and these are dropped.
                    return result.Split('\0').Where(r => r != string.Empty).ToArray();
                }
                capacity *= 2;
            }
        }

        /// <summary>
        /// 读取Ini文件中的value,注意，如果段落或键不存在时将获取不到值
        /// </summary>
        /// <param name="section">段落</param>
        /// <param name="key">键</param>
        /// <returns>返回获取到的值</returns>
        public static string ReadValue(string section, string key, string filePath,  string defaultValue = "")
        {
            // Reads a single value using the current shared capacity with no retry. A longer value
            // comes back truncated. A missing section or key yields defaultValue.
            StringBuilder sbText = new StringBuilder(capacity);
            GetPrivateProfileString(section, key, defaultValue, sbText, sbText.Capacity, filePath);
            return sbText.ToString();
        }

        /// <summary>
        /// 读取某一段落下的所有键
        /// </summary>
        /// <param name="section">段落</param>
        /// <param name="filePath"></param>
        /// <returns>返回给定段落下的所有键</returns>
        public static string[] ReadKeys(string section, string filePath)
        {
            // Same growing-buffer loop as ReadSections, but with the section given, so the API
            // returns that section's key names.
            while (true)
            {
                char[] chars = new char[capacity];
                var size = GetPrivateProfileString(section, null, "", chars, capacity, filePath);

                if (size == 0)
                {
                    return null;
                }

                if  (size < capacity - 2)
                {
                    var result = new String(chars, 0, size);
                    return result.Split('\0').Where(r => r != string.Empty).ToArray();
                }
                capacity *= 2;
            }
        }

        /// <summary>
        /// Empties the account, position and report maps together, so none keeps entries for
        /// accounts the others no longer hold.
        /// </summary>
        void ClearAccountData()
        {
            try
            {
                accountMap.Clear();
                positionbyAccount.Clear();
                reportMapbySymbol.Clear();
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        void RefreshReport()
        {
            ReportUpdate(null);
        }

        /// <summary>
        /// Carries a quote's bid, ask and trade strings together with the owning box, for a
        /// deferred call to ApplyFirstPrice.
        /// </summary>
        private sealed class FirstPriceState
        {
            public QuoteDataOption quote;
            public String strBidPrice;
            public String strAskPrice;
            public String strTradingPricePrice;
            public FOrderBox owner;

            public FirstPriceState()
            {
            }

            internal void ApplyFirstPrice()
            {
                // The owner's SetFirstPrice flag limits this to one write. Later calls leave the
                // limit price alone until the owner clears the flag.
                if (owner.SetFirstPrice == false)
                {
                    owner.tbk_limitprice.Text = Util.CalcMidPrice(quote.Symbol, strBidPrice, strAskPrice, strTradingPricePrice);
                    owner.SetFirstPrice = true;
                }
            }
        }

        /// <summary>
        /// Carries the owner and a symbol so subscription work can run later outside the owner's
        /// methods.
        /// </summary>
        private sealed class SubscribeState
        {
            public FOrderBox owner;
            public String symbol;

            public SubscribeState()
            {
            }

            internal void SubscribeSymbol()
            {
                String result = Quote.SubSymbol(owner.QuoteAPI, 1, symbol);
                // Records the subscribed symbol keyed by itself, so subscribing the same symbol
                // again overwrites the entry rather than adding another.
                owner.dic_subsymbol[symbol] = symbol;//加入字典
                Func.SystemLogger(Define.LogStatus.DEBUG, owner, "[SubSymbol] states" + result);
            }

            internal void Subscribe1DK()
            {
                // The flag is raised before DoSub1DK. This method uses the owner's current
                // strSymbol, not the symbol field.
                owner.isFirst1DK = true;
                String result1DK = owner.DoSub1DK(owner.strSymbol);
                Func.SystemLogger(Define.LogStatus.DEBUG, owner, "[Sub1DK] states" + result1DK);
            }
        }

        private sealed partial class AccountListState
        {
            /// <summary>
            /// List of accounts and the owning box, carried together for deferred processing.
            /// </summary>
            public List<AccountData> list;
            public FOrderBox owner;

            public AccountListState()
            {
            }
        }
    }
}
