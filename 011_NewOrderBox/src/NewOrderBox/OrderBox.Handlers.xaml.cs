/*
 * Handles input on an order-entry control. Clicks on price and volume cells fill the price,
 * stop-price, limit-price and quantity fields. Character filters and lost-focus checks keep prices
 * to allowed characters and to multiples of m_priceInterval, and combo boxes ignore keyboard and
 * wheel changes. The lock and unlock buttons check the volume against their maximum boxes and pass
 * it to DoCoverLock, which sends a COVER_LOCK general query for the current broker and account and
 * then closes the host window. Contract search runs through the DoSymbolLookup overloads, which
 * query the quote API, work out the page count and refill symbolList on the dispatcher; static
 * helpers read INI sections, keys and values, doubling the shared capacity field whenever a buffer
 * is too small.
 */
namespace NewOrderBox
{
    using I4Framework;
    using static I4Framework.Define;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using QuasaVan;
    using Xceed.Wpf.Toolkit;

    public partial class OrderBox : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Copies one of the five quick-price cells into the box that price_list_flag names (1
        /// price, 2 stop price, 3 limit price). It then resets the flag to 0 and closes
        /// floatingTip, so the next pick needs the flag set again. A Tag outside "1" to "5" leaves
        /// text empty, and that empty string still overwrites the chosen box.
        /// </summary>
        private void border_price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string text = "";
                Border border = sender as Border;
                switch (border.Tag.ToString())
                {
                    case "1":
                        text = this.text_price1.Text;
                        break;

                    case "2":
                        text = this.text_price2.Text;
                        break;

                    case "3":
                        text = this.text_price3.Text;
                        break;

                    case "4":
                        text = this.text_price4.Text;
                        break;

                    case "5":
                        text = this.text_price5.Text;
                        break;
                }
                if (this.price_list_flag == 1)
                {
                    this.textBox_price.Text = text;
                }
                else if (this.price_list_flag == 2)
                {
                    this.textBox_stopPrice.Text = text;
                }
                else if (this.price_list_flag == 3)
                {
                    this.textBox_limitPrice.Text = text;
                }
                this.price_list_flag = 0;
                this.floatingTip.IsOpen = false;
            }
            catch (Exception exception)
            {
                // Any failure, such as a sender that is not a Border or a null Tag, is logged with
                // its stack trace and the click is ignored.
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Prepares the order-type list before opening it. Items tagged "+" are collapsed and items
        /// tagged "300" or "400" are made visible. Items with other tags keep their current
        /// visibility, and entries that are not ComboBoxItem are skipped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (object obj2 in this.combobox_OrderType.Items)
                {
                    ComboBoxItem item = obj2 as ComboBoxItem;
                    if (item != null)
                    {
                        string str = item.Tag.ToString();
                        if (str == "+")
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else if ((str == "300") || (str == "400"))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
                // The list is opened only after the visibilities are adjusted, so it opens already
                // filtered.
                this.combobox_OrderType.IsDropDownOpen = true;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Checks the volume against textBox_MaxLockvolume before a lock request. A volume of 0 or
        /// less always fails, and so does text that won't parse, since TryParse leaves it at 0. The
        /// maximum applies only when its own box parses, so an empty maximum sets no upper bound.
        /// Example: volume 5 with max 3 shows the dialog; volume 5 with an empty max goes through.
        /// </summary>
        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int volume = 0;
                int maxVolume = 0;
                int.TryParse(this.textBox_volume.Text, out volume);
                int.TryParse(this.textBox_MaxLockvolume.Text, out maxVolume);
                if ((volume <= 0) || (int.TryParse(this.textBox_MaxLockvolume.Text, out maxVolume) && (volume > maxVolume)))
                {
                    // The dialog shows only its confirm button, because the checkbox and the No
                    // button are collapsed. A non-positive volume gets the same over-max message.
                    new DialogWindow(false) { 
                        Owner = DialogOwner,
                        txtBlock1 = { Text = Func.GetResource("NewOrderBox.k93.2", "Over Max Lock Volume").ToString() },
                        checkBox = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed }
                    }.ShowDialog();
                }
                else
                {
                    // The lock path passes action type "1" to DoCoverLock; the unlock handler
                    // passes "0".
                    this.DoCoverLock("1", volume);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Mirrors btn_Lock_Click, using textBox_MaxUnLockvolume as the limit and its own message,
        /// and sends action type "0" to DoCoverLock.
        /// </summary>
        private void btn_UnLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int volume = 0;
                int maxVolume = 0;
                int.TryParse(this.textBox_volume.Text, out volume);
                int.TryParse(this.textBox_MaxUnLockvolume.Text, out maxVolume);
                if ((volume <= 0) || (int.TryParse(this.textBox_MaxUnLockvolume.Text, out maxVolume) && (volume > maxVolume)))
                {
                    new DialogWindow(false) { 
                        Owner = DialogOwner,
                        txtBlock1 = { Text = Func.GetResource("NewOrderBox.k93.1", "Over Max Unlock Volume").ToString() },
                        checkBox = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed }
                    }.ShowDialog();
                }
                else
                {
                    this.DoCoverLock("0", volume);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Swallows every key press before the combo box handles it, so arrow keys or typing cannot
        /// change the selection.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Stops mouse-wheel scrolling from changing the selection of the combo box this handler is
        /// attached to.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Runs when an order-type entry is released. The clicked entry is collapsed, then every
        /// entry tagged "300" or "400" is shown again. The clicked entry therefore stays hidden
        /// unless it carries one of those two tags.
        /// </summary>
        private void ComboBoxItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((ComboBoxItem) sender).Visibility = Visibility.Collapsed;
                // Each entry in Items is cast to ComboBoxItem, so an element of any other type
                // throws and ends in the logger below.
                foreach (ComboBoxItem item in this.combobox_OrderType.Items)
                {
                    if (item.Tag != null)
                    {
                        string str = item.Tag.ToString();
                        if ((str == "300") || (str == "400"))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Marking the mouse-up as handled stops it from routing any further up the element
                // tree.
                e.Handled = true;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Mouse-wheel turns over the order-type list are swallowed so they cannot change the
        /// selected order type.
        /// </summary>
        private void combobox_OrderType_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Mouse-wheel turns over the time-in-force list are swallowed in the same way.
        /// </summary>
        private void combobox_TimeInForce_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sends a COVER_LOCK general query and then closes the order window. It needs a non-empty
        /// orderData.Account plus either a selected account or a non-empty account name; otherwise
        /// it shows a login prompt instead. In both paths, when the control sits in an
        /// OrderBoxWindow, UnSubAll runs before WindowClose so the subscriptions are dropped before
        /// the window goes away.
        /// </summary>
        private void DoCoverLock(string ActionType, int Volumn)
        {
            try
            {
                if ((this.orderData.Account != "") && ((this.combobox_account.SelectedItem != null) || (this.textBox_accountname.Text != "")))
                {
                    // The account mask joins broker and account with a dash; for example, BrokerID
                    // "B1" and Account "123" give "B1-123".
                    string masks = this.orderData.BrokerID + "-" + this.orderData.Account;
                    // The parameters are query-style pairs. For symbol "ABC", volume 5 and action
                    // "1" the string is "SYMBOL=ABC&VOLUME=5&ACTIONTYPE=1". An empty symbol is not
                    // checked for here, unlike in DoCoverQty.
                    string param = "SYMBOL=" + this.orderData.Symbol + "&VOLUME=" + Volumn + "&ACTIONTYPE=" + ActionType;
                    string queryName = "COVER_LOCK";
                    MutilControl.TradeAPI.GeneralQuery(1, queryName, param, 1, masks);
                    // The exact query name, parameters and mask are logged at HINT level so each
                    // request can be traced.
                    Func.SystemLogger(LogStatus.HINT, this, new string[] { "[DoCoverLock] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + masks });
                    OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                    if (parent != null)
                    {
                        this.UnSubAll();
                        parent.WindowClose();
                        // The main window gets focus back only when it is visible, after a 10 ms
                        // pause on the UI thread.
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        {
                            Thread.Sleep(10);
                            Application.Current.MainWindow.Activate();
                        }
                    }
                }
                else
                {
                    // A fixed 300 by 150 dialog with only the confirm button carries the login
                    // prompt.
                    DialogWindow window = new DialogWindow(false) {
                        SizeToContent = SizeToContent.Manual,
                        Height = 150.0,
                        Width = 300.0
                    };
                    window.checkBox.Visibility = Visibility.Collapsed;
                    // The owner is the host OrderBoxWindow when there is one and the application's
                    // main window otherwise, so the modal prompt stays above the right window.
                    OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                    if (parent != null)
                    {
                        window.Owner = parent;
                    }
                    else
                    {
                        window.Owner = Application.Current.MainWindow;
                    }
                    window.btn_no.Visibility = Visibility.Collapsed;
                    window.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    window.ShowDialog();
                    // ShowDialog blocks until the prompt is dismissed, so the order window closes
                    // only after the user has acknowledged it.
                    if (parent != null)
                    {
                        this.UnSubAll();
                        parent.WindowClose();
                    }
                }
            }
            catch (Exception exception)
            {
                // If anything throws before WindowClose, the window stays open and the error is
                // only logged.
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sends a COVER_QTY general query for the current symbol. It uses the same account check
        /// and broker-account mask as DoCoverLock, but it does nothing when the account is not set
        /// or the symbol is empty, and it never closes the window. The first GeneralQuery argument
        /// here is 0, where DoCoverLock passes 1.
        /// </summary>
        private void DoCoverQty()
        {
            try
            {
                if ((this.orderData.Account != "") && ((this.combobox_account.SelectedItem != null) || (this.textBox_accountname.Text != "")))
                {
                    if (this.orderData.Symbol == "")
                    {
                        return;
                    }
                    string masks = this.orderData.BrokerID + "-" + this.orderData.Account;
                    string param = "SYMBOL=" + this.orderData.Symbol;
                    string queryName = "COVER_QTY";
                    MutilControl.TradeAPI.GeneralQuery(0, queryName, param, 1, masks);
                    Func.SystemLogger(LogStatus.HINT, this, new string[] { "[DoCoverQty] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + masks });
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// The quantity box accepts digits only; setting e.Handled to true throws the typed text
        /// away.
        /// </summary>
        private void intUpDown_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// The stop-loss spinner accepts digits only, like the quantity box.
        /// </summary>
        private void intUpDown_stopLoss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// The stop-profit spinner accepts digits only, like the quantity box.
        /// </summary>
        private void intUpDown_stopProfit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// The tick spinner also accepts a minus sign, so a tick value can be typed as negative.
        /// </summary>
        private void intUpDown_tick_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// Each filter checks only which characters one input chunk contains, not the shape of a
        /// number. This one allows digits and '-', so "1-2" passes. An empty chunk has no match and
        /// is allowed.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            return !new Regex("[^0-9-]+").IsMatch(text);
        }

        /// <summary>
        /// Allows digits, '.' and '-'.
        /// </summary>
        private static bool IsTextAllowed_Num(string text)
        {
            return !new Regex("[^0-9.-]+").IsMatch(text);
        }

        /// <summary>
        /// Allows digits only, so signs and decimal points are rejected.
        /// </summary>
        private static bool IsTextAllowed_PosInt(string text)
        {
            return !new Regex("[^0-9]+").IsMatch(text);
        }

        /// <summary>
        /// Allows digits and '.', so a chunk like "1.2.3" still passes.
        /// </summary>
        private static bool IsTextAllowed_PosNum(string text)
        {
            return !new Regex("[^0-9.]+").IsMatch(text);
        }

        /// <summary>
        /// Allows the same characters as IsTextAllowed_Num. The price boxes use it for symbols that
        /// permit a minus sign.
        /// </summary>
        private static bool IsTextAllowed_PosNum2(string text)
        {
            return !new Regex("[^0-9.-]+").IsMatch(text);
        }

        /// <summary>
        /// Symbols containing "TC.F2" or "TC.O2" may have a minus sign in the limit price; every
        /// other symbol gets digits and '.' only.
        /// </summary>
        private void textBox_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.m_symbol.Contains("TC.F2") && !this.m_symbol.Contains("TC.O2"))
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum2(e.Text);
            }
        }

        /// <summary>
        /// When the limit-price box loses focus, checks that the price is a whole multiple of
        /// m_priceInterval and warns if it is not. The text is left exactly as typed. Example with
        /// interval 0.2: 10.4 % 0.2 is 0 and passes, while 10.5 % 0.2 is 0.1 and shows the dialog.
        /// </summary>
        private void textBox_limitPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal result = 0M;
                // Empty or unparseable text leaves result at 0, and 0 is a multiple of any
                // interval, so no warning appears. A zero m_priceInterval makes decimal modulo
                // throw DivideByZeroException, which the catch logs.
                decimal.TryParse(this.textBox_limitPrice.Text, out result);
                if ((result % this.m_priceInterval) != 0M)
                {
                    DialogWindow window1 = new DialogWindow(false) {
                        SizeToContent = SizeToContent.Manual,
                        Height = 150.0,
                        Width = 300.0
                    };
                    window1.checkBox.Visibility = Visibility.Collapsed;
                    // The dialog's owner falls back to the main window when the control's parent
                    // is not a Window.
                    Window parent = this.Parent as Window;
                    if (parent != null)
                    {
                        window1.Owner = parent;
                    }
                    else
                    {
                        window1.Owner = Application.Current.MainWindow;
                    }
                    window1.btn_no.Visibility = Visibility.Collapsed;
                    // The default text says the entered price is not a multiple of the minimum
                    // price step.
                    window1.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    window1.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Cancels copy, cut and paste on the text boxes this handler is attached to, so text
        /// cannot be pasted in around the PreviewTextInput character filters.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((e.Command == ApplicationCommands.Copy) || ((e.Command == ApplicationCommands.Cut) || (e.Command == ApplicationCommands.Paste)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs the same price-step check as textBox_limitPrice_LostFocus, for the main price box.
        /// </summary>
        private void textBox_price_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal result = 0M;
                decimal.TryParse(this.textBox_price.Text, out result);
                if ((result % this.m_priceInterval) != 0M)
                {
                    DialogWindow window1 = new DialogWindow(false) {
                        SizeToContent = SizeToContent.Manual,
                        Height = 150.0,
                        Width = 300.0
                    };
                    window1.checkBox.Visibility = Visibility.Collapsed;
                    Window parent = this.Parent as Window;
                    if (parent != null)
                    {
                        window1.Owner = parent;
                    }
                    else
                    {
                        window1.Owner = Application.Current.MainWindow;
                    }
                    window1.btn_no.Visibility = Visibility.Collapsed;
                    window1.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    window1.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Uses the same symbol-based choice of filter as the limit-price box, for the main price
        /// box.
        /// </summary>
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.m_symbol.Contains("TC.F2") && !this.m_symbol.Contains("TC.O2"))
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum2(e.Text);
            }
        }

        /// <summary>
        /// Builds the ratio spinner's tooltip from the disclose quantity and the variance percent.
        /// The range is disclose minus and plus that percentage, truncated to int and raised to at
        /// least 1. Example: disclose 100 with variance 20 gives 80 and 120. Disclose 1 with
        /// variance 50 gives 0.5 and 1.5, which truncate to 0 and 1, and the 0 is then raised to 1.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                IntegerUpDown down = sender as IntegerUpDown;
                if (down != null)
                {
                    // Reading .Value on an empty spinner throws InvalidOperationException; the
                    // catch logs it and the tooltip stays as it was.
                    int num = this.intUpDown_disclose.Value.Value;
                    int num2 = this.intUpDown_Variance.Value.Value;
                    double num3 = num - (((double)num * num2) / 100.0);
                    double num4 = num + (((double)num * num2) / 100.0);
                    int num5 = (int) num3;
                    int num6 = (int) num4;
                    if (num5 <= 0)
                    {
                        num5 = 1;
                    }
                    if (num6 <= 0)
                    {
                        num6 = 1;
                    }
                    // The resource text gets [N] replaced by the percent and [X] and [Y] by the
                    // lower and upper bounds. An empty resource gives an empty tooltip.
                    down.ToolTip = Func.GetResource("NewOrderBox.k70", "").ToString().Replace("[N]", num2.ToString()).Replace("[X]", num5.ToString()).Replace("[Y]", num6.ToString());
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Returns every key name in an INI section, or null when the section has none. A null key
        /// makes GetPrivateProfileString write all the key names into the buffer, each ending in a
        /// null character.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                char[] value = new char[capacity];
                int privateProfileString = GetPrivateProfileString(section, null, "", value, capacity, filePath);
                // A return of zero characters means there are no keys, or the section or file
                // could not be read.
                if (privateProfileString == 0)
                {
                    return null;
                }
                // When the buffer is too small the API returns capacity minus 2, so a smaller
                // result proves the list is complete. Otherwise the shared static capacity doubles
                // and the read repeats, and later calls of every helper start from the larger
                // size.
                if (privateProfileString < (capacity - 2))
                {
                    string str = new string(value, 0, privateProfileString);
                    // new char[1] is a single '\0' separator; RemoveEmptyEntries drops the empty
                    // strings left by the closing nulls.
                    return str.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                capacity *= 2;
            }
        }

        /// <summary>
        /// Returns a section's entries as "key=value" strings, or null when the section is empty.
        /// The buffer is unmanaged memory of capacity * 2 bytes, two per character, and it is freed
        /// on every path before the method returns or retries.
        /// </summary>
        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            while (true)
            {
                IntPtr keyValue = Marshal.AllocCoTaskMem(capacity * 2);
                int privateProfileSection = GetPrivateProfileSection(section, keyValue, capacity, filePath);
                if (privateProfileSection == 0)
                {
                    Marshal.FreeCoTaskMem(keyValue);
                    return null;
                }
                // Uses the same truncation rule as ReadKeys: a result of capacity minus 2 means
                // the buffer was too small.
                if (privateProfileSection < (capacity - 2))
                {
                    // Reads one character fewer than reported before splitting on '\0'. Unlike
                    // ReadKeys, empty entries are not removed here.
                    string str = Marshal.PtrToStringAuto(keyValue, privateProfileSection - 1);
                    Marshal.FreeCoTaskMem(keyValue);
                    return str.Split(new char[] { '\0' });
                }
                Marshal.FreeCoTaskMem(keyValue);
                capacity *= 2;
            }
        }

        /// <summary>
        /// Lists all section names in the file. With a null section and a null key,
        /// GetPrivateProfileString returns the section names, and the same grow-and-retry loop as
        /// ReadKeys applies.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] value = new char[capacity];
                int privateProfileString = GetPrivateProfileString(null, null, "", value, capacity, filePath);
                if (privateProfileString == 0)
                {
                    return null;
                }
                if (privateProfileString < (capacity - 2))
                {
                    string str = new string(value, 0, privateProfileString);
                    return str.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                capacity *= 2;
            }
        }

        /// <summary>
        /// Reads once with no retry: a value longer than capacity is cut short, and a missing key
        /// yields defaultValue.
        /// </summary>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            StringBuilder value = new StringBuilder(capacity);
            GetPrivateProfileString(section, key, defaultValue, value, value.Capacity, filePath);
            return value.ToString();
        }

        /// <summary>
        /// Does the same range calculation as intUpDown_ratio_ToolTipOpening, for a TextBlock
        /// sender.
        /// </summary>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock block = sender as TextBlock;
                if (block != null)
                {
                    int num = this.intUpDown_disclose.Value.Value;
                    int num2 = this.intUpDown_Variance.Value.Value;
                    double num3 = num - (((double)num * num2) / 100.0);
                    double num4 = num + (((double)num * num2) / 100.0);
                    int num5 = (int) num3;
                    int num6 = (int) num4;
                    if (num5 <= 0)
                    {
                        num5 = 1;
                    }
                    if (num6 <= 0)
                    {
                        num6 = 1;
                    }
                    block.ToolTip = Func.GetResource("NewOrderBox.k70", "").ToString().Replace("[N]", num2.ToString()).Replace("[X]", num5.ToString()).Replace("[Y]", num6.ToString());
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// When the contract search list closes with a selection, reloads the control for the
        /// chosen symbol ID through SetData. It reuses m_account, m_brokerid and the current
        /// OrderType, which becomes 0 if it does not parse. Closing the list with nothing selected
        /// does nothing.
        /// </summary>
        private void textBox_contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                if (this.textBox_contract.SelectedItem == null)
                {
                    return;
                }
                // An item that is not a SymbolLookupData becomes null and throws when .ID is read,
                // which ends in the logger.
                SymbolLookupData selectedItem = this.textBox_contract.SelectedItem as SymbolLookupData;
                string iD = selectedItem.ID;
                string name = selectedItem.Name;
                int result = 0;
                int.TryParse(this.OrderType, out result);
                this.SetData(1, this.m_account, this.m_brokerid, iD, 1, result, "", null, 0, "0", false);
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { "[textBox_contract_DropDownClosing]" });
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Quantity cells carry their size in Tag, and a click sets intUpDown_qty to it. For
        /// example, Tag "10" sets 10, while a non-numeric Tag leaves the quantity unchanged.
        /// </summary>
        private void border_volume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string str = (sender as Border).Tag.ToString();
                int result = 0;
                if (int.TryParse(str, out result))
                {
                    this.intUpDown_qty.Value = new int?(result);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Runs the same price-step check as textBox_limitPrice_LostFocus, for the stop-price box.
        /// </summary>
        private void textBox_stopPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal result = 0M;
                decimal.TryParse(this.textBox_stopPrice.Text, out result);
                if ((result % this.m_priceInterval) != 0M)
                {
                    DialogWindow window1 = new DialogWindow(false) {
                        SizeToContent = SizeToContent.Manual,
                        Height = 150.0,
                        Width = 300.0
                    };
                    window1.checkBox.Visibility = Visibility.Collapsed;
                    Window parent = this.Parent as Window;
                    if (parent != null)
                    {
                        window1.Owner = parent;
                    }
                    else
                    {
                        window1.Owner = Application.Current.MainWindow;
                    }
                    window1.btn_no.Visibility = Visibility.Collapsed;
                    window1.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    window1.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Uses the same symbol-based choice of filter as the limit-price box, for the stop-price
        /// box.
        /// </summary>
        private void textBox_stopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.m_symbol.Contains("TC.F2") && !this.m_symbol.Contains("TC.O2"))
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum2(e.Text);
            }
        }

        /// <summary>
        /// Sends a clicked price to the stop-price box for order types tagged "3", "4", "300",
        /// "400", "7" or "8", and to the main price box for every other type. With no order type
        /// selected, reading the Tag throws and the error is logged.
        /// </summary>
        private void border_price_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string clickedPrice = (sender as Border).Tag.ToString();
                string orderTypeTag = (this.combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString();
                if ((orderTypeTag == "3") || (((orderTypeTag == "4") || (orderTypeTag == "300")) || ((orderTypeTag == "400") || (orderTypeTag == "7") || (orderTypeTag == "8"))))
                {
                    this.textBox_stopPrice.Text = clickedPrice;
                }
                else
                {
                    this.textBox_price.Text = clickedPrice;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Autocomplete population starts a fresh lookup from page 1 with the typed text. It is
        /// skipped while isDoSymbolLookup is set, so a lookup already in progress is not started
        /// again.
        /// </summary>
        private void textBox_contract_Populating(object sender, PopulatingEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { "[textBox_contract_Populating]" });
                if (!this.isDoSymbolLookup)
                {
                    this.PageSelectedValue = "1";
                    this.DoSymbolLookup(this.textBox_contract.Text);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Key == Key.Return) && (this.symbolList.Count != 0))
                {
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Looks up one page of results. page arrives 1-based and is sent 0-based, so "3" becomes
        /// "2", and text that won't parse becomes "-1". With listResultCount 20 and symbol "ABC",
        /// the query is "2||20||ABC". An empty symbol sends no query.
        /// </summary>
        private void DoSymbolLookup(string symbol, string page)
        {
            try
            {
                int result = 0;
                int.TryParse(page, out result);
                page = (result - 1).ToString();
                // The flag is set for the query and cleared at the end, once the UI update is
                // queued but before that update runs.
                this.isDoSymbolLookup = true;
                List<string> strList = null;
                if (symbol != "")
                {
                    strList = Quote.SymbolLookup(this.QuoteAPI, 0, page + "||" + this.listResultCount.ToString() + "||" + symbol);
                }
                // CheckPageNum runs before symbolList is refilled, because the refill is only
                // queued here.
                this.CheckPageNum();
                // The list update is queued at ContextIdle priority, so it runs after pending
                // input and layout work. It replaces the contents of symbolList and opens the
                // drop-down.
                base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate {
                    try
                    {
                        this.symbolList.Clear();
                        // Entry 0 holds the total count, so the loop starts at 1 and takes at most
                        // listResultCount rows. Each row is "ID,Name", and a row without a comma
                        // is skipped.
                        for (int i = 1; (i < strList.Count) && (i <= this.listResultCount); i++)
                        {
                            string[] strArray = strList[i].Split(new char[] { ',' });
                            if (strArray.Length > 1)
                            {
                                SymbolLookupData item = new SymbolLookupData(strArray[0], strArray[1]);
                                this.symbolList.Add(item);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                    if (!this.textBox_contract.IsDropDownOpen)
                    {
                        this.textBox_contract.IsDropDownOpen = true;
                    }
                }));
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
            // The flag is cleared even when the lookup threw.
            this.isDoSymbolLookup = false;
        }

        /// <summary>
        /// Looks up the page named by PageSelectedValue and also recomputes TotalCount and
        /// PageCount, which CheckPageNum uses before the list is refreshed.
        /// </summary>
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                this.PageCount = 0;
                this.isDoSymbolLookup = true;
                int result = 0;
                int.TryParse(this.PageSelectedValue, out result);
                List<string> strList = null;
                if (symbol != "")
                {
                    strList = Quote.SymbolLookup(this.QuoteAPI, 0, (result - 1) + "||" + this.listResultCount.ToString() + "||" + symbol);
                }
                this.TotalCount = 0;
                if ((strList != null) && (strList.Count > 0))
                {
                    // The first entry is parsed as the total match count; a non-numeric first
                    // entry leaves TotalCount at 0.
                    int.TryParse(strList[0], out this.TotalCount);
                }
                // Page count is the total divided by the page size, rounded up. With 20 per page,
                // 40 results give 2 pages and 45 give 3. No result or a zero total keeps PageCount
                // at 0.
                if (((this.TotalCount % this.listResultCount) == 0) && (this.TotalCount != 0) && (strList != null))
                {
                    this.PageCount = this.TotalCount / this.listResultCount;
                }
                else if (((this.TotalCount % this.listResultCount) != 0) && (this.TotalCount != 0) && (strList != null))
                {
                    this.PageCount = (this.TotalCount / this.listResultCount) + 1;
                }
                this.CheckPageNum();
                base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate {
                    // No result, an empty list, or a first entry containing "(null)" in any letter
                    // case clears the list and closes the drop-down.
                    if ((strList == null) || (strList.Count == 0) || strList[0].ToLower().Contains("(null)"))
                    {
                        this.symbolList.Clear();
                        this.textBox_contract.IsDropDownOpen = false;
                        return;
                    }
                    try
                    {
                        this.symbolList.Clear();
                        for (int i = 1; (i < strList.Count) && (i <= this.listResultCount); i++)
                        {
                            string[] strArray = strList[i].Split(new char[] { ',' });
                            if (strArray.Length > 1)
                            {
                                SymbolLookupData item = new SymbolLookupData(strArray[0], strArray[1]);
                                this.symbolList.Add(item);
                            }
                        }
                        // The drop-down opens only after the list has been filled, so it never
                        // shows stale rows.
                        if (!this.textBox_contract.IsDropDownOpen)
                        {
                            this.textBox_contract.IsDropDownOpen = true;
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                }));
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
            this.isDoSymbolLookup = false;
        }

        /// <summary>
        /// Records that the account drop-down has been opened; nothing in this class sets the flag
        /// back to false.
        /// </summary>
        private void combobox_account_DropDownOpened(object sender, EventArgs e)
        {
            this.isComboboxAccountDropDown = true;
        }

        /// <summary>
        /// Steps the volume by 1 in the spin direction. Non-numeric text counts as 0, and the
        /// result never goes below 0. For example, "abc" with a decrease gives "0", and "4" with an
        /// increase gives "5".
        /// </summary>
        private void buttonSpinner_volume_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int num = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }
                int result = 0;
                int.TryParse(this.textBox_volume.Text, out result);
                result = num + result;
                if (result < 0)
                {
                    result = 0;
                }
                this.textBox_volume.Text = result.ToString();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
    }
}
