/*
 * Lets the user pick an account, a product, a combination strategy by its index and one or two
 * open positions, then sends a combination request for them through the trade API and closes.
 * Choices cascade from one box to the next: the Loaded handler fills the account box, and an
 * account change rebuilds the product box from the shared position list and
 * CombPositionStrategySetting.ini. A product change shows only the strategy indices that the ini
 * allows, and strategy or symbol changes refill the first and second symbol boxes and the quantity
 * limit. The list_product field, filled by FilterProduct, decides which positions SelectSymbol1
 * and SelectSymbol2 may offer, so it must be rebuilt before they run for a new account. Each
 * symbol item carries its PositionData in Tag and a signed quantity text such as "+3 name" in
 * Content, and later steps read the sign and the number back from that text.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Order
{
    /// <summary>
    /// PositionAssembleSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionAssembleSettingWindow : Window
    {
        /// <summary>
        /// Account the caller wants preselected, in "BrokerID-Account" form. The Loaded handler
        /// compares it with each account item's Tag, which uses the same form, so a value in any
        /// other form simply selects nothing and the first account is used instead.
        /// </summary>
        private string m_broker_acc = "";
        /// <summary>
        /// First four dot-separated symbol fields of every product that FilterProduct found
        /// configured in the ini for the current account. SelectSymbol1 and SelectSymbol2 only
        /// offer positions whose prefix is in this list. It is cleared and refilled on each account
        /// change, so it always reflects the account currently selected.
        /// </summary>
        private List<string> list_product = new List<string>();

        /// <summary>
        /// Stores the account to preselect and applies the dark window style when the application's
        /// extended resources are "Dark". The combo boxes are not filled here but once the window
        /// has loaded.
        /// </summary>
        public PositionAssembleSettingWindow(string broker_acc)
        {
            this.InitializeComponent();
            m_broker_acc = broker_acc;

            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                // The element named line is only made visible for the Dark theme; otherwise it
                // keeps the visibility its markup gives it.
                line.Visibility = Visibility.Visible;
            }

            // Account filling is left to the Loaded handler; selecting an account there is what
            // starts the chain of selection handlers that fills the rest of the window.
            this.Loaded += new RoutedEventHandler(PositionAssembleSettingWindow_Loaded);
            // Reuses the application main window's icon, so that window must already exist when
            // this one is constructed.
            this.Icon = Application.Current.MainWindow.Icon;
        }

        /// <summary>
        /// Fills the account box with one item per distinct broker and account found among the
        /// shown positions, then selects the requested account or, failing that, the first one.
        /// </summary>
        void PositionAssembleSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // l_product collects distinct "BrokerID,Account" keys; dict maps each key to the
                // ShowAccount of the first shown position found with that key, which becomes the
                // item's display text.
                List<string> l_product = new List<string>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // ToList iterates a copy of the shared position list, so changes made to that list
                // elsewhere during the loop do not disturb the enumeration.
                foreach (PositionData pd in Common.list_all_position.ToList())
                {
                    // Positions with IsShow false contribute no account, so an account whose
                    // positions are all hidden never appears in the box.
                    if (pd.IsShow)
                    {
                        string broker_acc = pd.BrokerID + "," + pd.Account;
                        if (!l_product.Contains(broker_acc))
                        {
                            l_product.Add(broker_acc);
                            dict[broker_acc] = pd.ShowAccount;
                        }
                    }
                }
                // Sorting uses the default string comparer on the whole key, so items are ordered
                // by broker ID first and then by account.
                l_product.Sort();
                foreach (string tmp in l_product)
                {
                    ComboBoxItem com_item = new ComboBoxItem();
                    // Example: key "B1,123" splits into broker "B1" and account "123", and the Tag
                    // becomes "B1-123", the same form that m_broker_acc and every later account
                    // match in this window use.
                    string[] pp = tmp.Split(',');
                    string broker = pp[0];
                    string acc = pp[1];
                    com_item.Tag = broker + "-" + acc;
                    com_item.Content = dict[tmp];
                    comboBox_account.Items.Add(com_item);
                    // Only an exact Tag match preselects; if several items could match, the last
                    // one added wins because each match overwrites the selection.
                    if (broker + "-" + acc == m_broker_acc)
                    {
                        comboBox_account.SelectedItem = com_item;
                    }
                }
                // When nothing matched, the first account is selected. With no shown positions the
                // box stays empty and no selection change fires, so products, strategies and
                // symbols all stay empty.
                if (comboBox_account.SelectedIndex < 0 && comboBox_account.Items.Count > 0)
                {
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Every method here catches all exceptions and logs the message and stack trace at
                // FAIL level. A failure therefore stops that step silently and leaves the boxes in
                // whatever partial state they had reached.
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Hooks the close button and title bar of the window's custom template. Either part may be
        /// missing, for example when the dark style is not applied, in which case the lookup
        /// returns null and that hook is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn_close = this.GetTemplateChild("PART_Close") as Button;
                if (btn_close != null)
                {
                    btn_close.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr_title != null)
                {
                    bdr_title.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be held, which holds here because it is
            // only called from the title bar's MouseLeftButtonDown.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Marks typed text handled, and so discards it, whenever IsTextAllowed_PosInt rejects it,
        /// so the quantity box only receives characters that check accepts.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Blocks copy, cut and paste on the quantity box; pasted text does not pass through
        /// PreviewTextInput and would otherwise skip the character filter above.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reacts to a new strategy index by showing or hiding the second-leg rows of the grid and
        /// rebuilding the first symbol box for the new strategy.
        /// </summary>
        private void ComboBox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int index = this.comboBox_strategy.SelectedIndex;
                // Indices 6 and 7 are the only ones for which SetQtyMax and Btn_ok use just the
                // first symbol, so grid rows 5 and 6 collapse to zero height; every other index
                // restores a 10-pixel row and an auto-sized row.
                if (index == 6 || index == 7)
                {
                    this.grid.RowDefinitions[5].Height = new GridLength(0);
                    this.grid.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    this.grid.RowDefinitions[5].Height = new GridLength(10);
                    this.grid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                }

                // A different strategy changes which positions qualify as the first leg. Refilling
                // that box can change its selection, whose handler then rebuilds the second leg
                // and the quantity limit.
                this.SelectSymbol1();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On an account change, rebuilds the product list for that account and then the first
        /// symbol box.
        /// </summary>
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = (ComboBoxItem)comboBox_account.SelectedItem;
                // FilterProduct must run first: it refills list_product and selects a product, and
                // SelectSymbol1 reads both to decide which positions to list.
                this.FilterProduct();
                this.SelectSymbol1();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds the product box and list_product from the selected account's positions, keeping
        /// only products that CombPositionStrategySetting.ini configures, and selects the first
        /// product found.
        /// </summary>
        private void FilterProduct()
        {
            try
            {
                // Starting state is an empty box with the "no product" text showing; the text is
                // hidden again only if at least one product gets added below.
                this.comboBox_product.Items.Clear();
                this.text_no_product.Visibility = Visibility.Visible;
                this.list_product.Clear();
                string broker_acc = "";
                ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    // The Tag holds the "BrokerID-Account" string. With no account selected,
                    // broker_acc stays empty, no position can match it and the box stays empty.
                    broker_acc = item.Tag.ToString();
                }
                // The ini is looked for under the application root path first and under the
                // manager path second; if neither exists, no product is added.
                string ini = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                if (!File.Exists(ini))
                {
                    ini = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }
                if (File.Exists(ini))
                {
                    // Section names of the ini. A position is only considered when the third field
                    // of its symbol is one of these names.
                    string[] exchs = QuasaVan.Util.ReadSections(ini);
                    List<PositionData> list = Common.list_all_position.ToList();
                    foreach (PositionData pd in list)
                    {
                        // Positions are matched to the account by rebuilding the same
                        // "BrokerID-Account" form the account item's Tag uses.
                        if (broker_acc == pd.BrokerID + "-" + pd.Account)
                        {
                            // Symbols are expected to have at least four dot-separated fields; a
                            // shorter symbol throws when a missing field is read, and the rebuild
                            // ends in the catch with only the products already added.
                            string[] ss = pd.Symbol.Split('.');
                            if (exchs.Contains(ss[2]))
                            {
                                // The lookup result, also written to the debug trace, is used only
                                // to choose the display name below and has no effect on which
                                // products qualify.
                                List<string> l_sym = QuasaVan.Quote.SymbolLookup(UserControl4.QuoteAPI, -2, pd.Symbol);
                                System.Diagnostics.Trace.WriteLine("SymbolLookup symbol=" + pd.Symbol + " reslut=" + string.Join("&", l_sym));
                                // Example: for symbol "A.B.C.D.E", tmp1 is "A.B.C", tmp2 is
                                // "A.B.C.D" and tmp3 is "A.B2.C.D", where the digit 2 is appended
                                // to the second field.
                                string tmp1 = ss[0] + "." + ss[1] + "." + ss[2];//TXO
                                string tmp2 = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];//TXO.TWF.202102
                                string tmp3 = ss[0] + "." + ss[1] + "2." + ss[2] + "." + ss[3];//TXO.TWF2.202102
                                // The display name defaults to tmp1 and is replaced by the third
                                // field of the first lookup result when that result has more than
                                // two fields, so "X.Y.Z" gives "Z".
                                string product = tmp1;
                                if (l_sym.Count > 0)
                                {
                                    string[] ss2 = l_sym[0].Split('.');
                                    if (ss2.Length > 2)
                                    {
                                        product = ss2[2];
                                    }
                                }
                                // Every section's keys are scanned, not only the section named by
                                // the symbol's third field, so a matching key in any section
                                // qualifies the product.
                                foreach (string exch in exchs)
                                {
                                    string[] keys = QuasaVan.Util.ReadKeys(exch, ini);
                                    foreach (string key in keys)
                                    {
                                        bool b_add = false;
                                        // Two key forms qualify: one that starts with tmp3
                                        // followed by "^", or one equal to tmp1. Either way the
                                        // product added is tmp2, and the list_product check adds
                                        // each tmp2 once even when several positions or keys match
                                        // it.
                                        if (key.StartsWith(tmp3 + "^"))
                                        {
                                            if (!list_product.Contains(tmp2))
                                            {
                                                list_product.Add(tmp2);
                                                b_add = true;
                                            }
                                        }
                                        else if (key == tmp1 && !list_product.Contains(tmp2))
                                        {
                                            list_product.Add(tmp2);
                                            b_add = true;
                                        }
                                        if (b_add)
                                        {
                                            ComboBoxItem com_item = new ComboBoxItem();
                                            com_item.Tag = tmp2;
                                            // Display text is the fourth symbol field, a space and
                                            // the display name, e.g. "D Z". The Tag keeps tmp2,
                                            // which FilterStrategy and SelectSymbol1 later read.
                                            com_item.Content = ss[3] + " " + product;
                                            this.comboBox_product.Items.Add(com_item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Selecting the first product raises the product box's selection change, which
                // filters the strategies. With no products, the "no product" text stays visible
                // and nothing is selected.
                if (this.comboBox_product.Items.Count > 0)
                {
                    this.comboBox_product.SelectedIndex = 0;
                    this.text_no_product.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Passes the selected product's tag to FilterStrategy. A null selection, as after
        /// FilterProduct clears the box, passes an empty string, which only clears the strategy
        /// selection.
        /// </summary>
        private void ComboBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.comboBox_product.SelectedItem == null)
                {
                    this.FilterStrategy("");
                    return;
                }
                ComboBoxItem item = this.comboBox_product.SelectedItem as ComboBoxItem;
                string product = item.Tag.ToString();
                this.FilterStrategy(product);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows only the strategy items whose indices the ini lists for the given product and
        /// selects the first visible one.
        /// </summary>
        private void FilterStrategy(string product)
        {
            try
            {
                // The reset comes first. If a strategy was selected, the selection change it
                // raises makes SelectSymbol1 empty the first symbol box. For an empty product the
                // method stops here, and the items keep the visibility set by the previous call.
                this.comboBox_strategy.SelectedIndex = -1;
                if (product == "")
                {
                    return;
                }
                // Every item is hidden first so that only the indices listed in the ini end up
                // visible.
                for (int i = 0; i < this.comboBox_strategy.Items.Count; i++)
                {
                    ComboBoxItem item = this.comboBox_strategy.Items[i] as ComboBoxItem;
                    item.Visibility = Visibility.Collapsed;
                }
                // product is a tmp2 value such as "A.B.C.D"; the same three prefixes as in
                // FilterProduct are rebuilt from its fields.
                string[] ss = product.Split('.');
                string tmp1 = ss[0] + "." + ss[1] + "." + ss[2];//TXO
                string tmp2 = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];//TXO.TWF.202102
                string tmp3 = ss[0] + "." + ss[1] + "2." + ss[2] + "." + ss[3];//TXO.TWF2.202102
                string ini = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                if (!File.Exists(ini))
                {
                    ini = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }
                if (File.Exists(ini))
                {
                    // Unlike FilterProduct, only the section named after the product's third field
                    // is read here.
                    string ss4 = ss[2];
                    string[] keys = QuasaVan.Util.ReadKeys(ss4, ini);
                    foreach (string key in keys)
                    {
                        if (key == tmp1)
                        {
                            // The value is a comma-separated list of strategy item indices:
                            // "0,3,8" makes items 0, 3 and 8 visible. Each token must equal the
                            // index text exactly, so a token "1" does not show item 10.
                            string str = QuasaVan.Util.ReadString(ss4, key, "", ini, "utf-8", 1024);
                            string[] ss5 = str.Split(',');
                            for (int i = 0; i < this.comboBox_strategy.Items.Count; i++)
                            {
                                ComboBoxItem item = this.comboBox_strategy.Items[i] as ComboBoxItem;
                                if (ss5.Contains(i.ToString()))
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        // A product can match both a tmp1 key and a tmp3 key; their lists add up
                        // because this loop only ever makes items visible.
                        if (key.StartsWith(tmp3 + "^"))
                        {
                            string str = QuasaVan.Util.ReadString(ss4, key, "", ini, "utf-8", 1024);
                            string[] ss5 = str.Split(',');
                            for (int i = 0; i < this.comboBox_strategy.Items.Count; i++)
                            {
                                ComboBoxItem item = this.comboBox_strategy.Items[i] as ComboBoxItem;
                                if (ss5.Contains(i.ToString()))
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                // Selecting the first visible item raises the strategy selection change, which
                // rebuilds the symbols. If the ini lists nothing for this product, every item
                // stays hidden and nothing is selected.
                foreach (ComboBoxItem item in this.comboBox_strategy.Items)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Lists the positions that can serve as the first leg for the selected account, product
        /// and strategy, and selects the first of them.
        /// </summary>
        private void SelectSymbol1()
        {
            try
            {
                string broker_acc = "";
                int strategy = -1;
                ComboBoxItem com_item1 = this.comboBox_account.SelectedItem as ComboBoxItem;
                if (com_item1 != null)
                {
                    broker_acc = com_item1.Tag.ToString();
                }
                // Each control is null-checked before use, and with no strategy selected the index
                // stays -1.
                if (this.comboBox_strategy != null)
                {
                    strategy = this.comboBox_strategy.SelectedIndex;
                }
                ComboBoxItem com_item = this.comboBox_product.SelectedItem as ComboBoxItem;
                string product = "";
                if (com_item != null && com_item.Tag != null)
                {
                    product = com_item.Tag.ToString();
                }
                // The box is cleared before any test, so it stays empty whenever the account or
                // strategy checks below fail.
                if (comboBox_symbol1 != null)
                {
                    this.comboBox_symbol1.Items.Clear();
                }
                if (broker_acc != "" && strategy >= 0)
                {
                    string call_put1 = "";
                    string long_short1 = "";
                    // Maps the strategy index to the first leg's option type (C, P, or CP for
                    // either) and to the quantity used: L long available, S short available, C
                    // covered, LS both sides. Indices 8 to 10 have no option type and take the
                    // second branch; indices outside 0 to 11 leave both values empty and list
                    // nothing.
                    switch (strategy)
                    {
                        case 0: call_put1 = "C"; long_short1 = "L"; break;
                        case 1: call_put1 = "P"; long_short1 = "L"; break;
                        case 2: call_put1 = "P"; long_short1 = "L"; break;
                        case 3: call_put1 = "C"; long_short1 = "L"; break;
                        case 4: call_put1 = "C"; long_short1 = "S"; break;
                        case 5:
                            // For index 5 the side depends on the product tag: a put when the tag
                            // contains ".DCE", a call otherwise, in both cases on the short side.
                            if (product.Contains(".DCE"))
                            {
                                call_put1 = "P"; long_short1 = "S";
                            }
                            else
                            {
                                call_put1 = "C"; long_short1 = "S";
                            }
                            break;
                        case 6: call_put1 = "C"; long_short1 = "S"; break;
                        case 7: call_put1 = "C"; long_short1 = "C"; break;
                        case 8: call_put1 = ""; long_short1 = "L"; break;
                        case 9: call_put1 = ""; long_short1 = "LS"; break;
                        case 10: call_put1 = ""; long_short1 = "LS"; break;
                        case 11: call_put1 = "CP"; long_short1 = "S"; break;
                    }
                    if (call_put1 != "" && long_short1 != "")
                    {
                        // Option branch for indices 0 to 7 and 11: positions of the account whose
                        // symbol starts with the product, e.g. "A.B.C.D.E" under product
                        // "A.B.C.D".
                        List<PositionData> list = Common.list_all_position.ToList();
                        foreach (PositionData pd in list)
                        {
                            if (broker_acc == pd.BrokerID + "-" + pd.Account && pd.Symbol.StartsWith(product))
                            {
                                int qty = 0;
                                if (long_short1 == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (long_short1 == "S")
                                {
                                    qty = pd.ShortAvailable;
                                }
                                else if (long_short1 == "C")
                                {
                                    qty = pd.Covered;
                                }
                                string[] ss = pd.Symbol.Split('.');
                                string tmp = ss[0] + "." + ss[1] + "." + ss[2];
                                // The product must also be in list_product, the position shown and
                                // the chosen quantity above zero. Entries in list_product always
                                // contain dots, so an empty product never passes this test and
                                // nothing is listed.
                                if (this.list_product.Contains(product) && pd.IsShow && qty > 0)
                                {
                                    bool b = false;
                                    // For "CP" either a call or a put is accepted; otherwise the
                                    // position's CallPut must equal the letter exactly.
                                    if (call_put1 == "CP")
                                    {
                                        if (pd.CallPut == "C" || pd.CallPut == "P")
                                        {
                                            b = true;
                                        }
                                    }
                                    if (pd.CallPut == call_put1)
                                    {
                                        b = true;
                                    }
                                    if (b)
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Tag = pd;
                                        // Content is "+qty name" for long and "-qty name" for
                                        // short or covered; 3 long lots of X give "+3 X".
                                        // SetQtyMax, the symbol handlers, SelectSymbol2 and Btn_ok
                                        // all read the sign or the number back from this text.
                                        if (long_short1 == "L")
                                        {
                                            item.Content = "+" + qty.ToString() + " " + pd.Product;
                                        }
                                        else if (long_short1 == "S" || long_short1 == "C")
                                        {
                                            item.Content = "-" + qty.ToString() + " " + pd.Product;
                                        }
                                        this.comboBox_symbol1.Items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else if (long_short1 != "")
                    {
                        // Non-option branch for indices 8 to 10: candidates must have an empty
                        // CallPut and a first four symbol fields equal to the product exactly.
                        List<PositionData> list = Common.list_all_position.ToList();
                        foreach (PositionData pd in list)
                        {
                            if (broker_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0, qty1 = 0, qty2 = 0;
                                // For LS both sides are read separately, and a side whose
                                // available quantity is zero or below counts as zero.
                                if (long_short1 == "LS")
                                {
                                    if (pd.LongAvailable > 0)
                                    {
                                        qty1 = pd.LongAvailable;
                                    }
                                    if (pd.ShortAvailable > 0)
                                    {
                                        qty2 = pd.ShortAvailable;
                                    }
                                }
                                else if (long_short1 == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (long_short1 == "S")
                                {
                                    qty = pd.ShortAvailable;
                                }
                                else if (long_short1 == "C")
                                {
                                    qty = pd.Covered;
                                }
                                string[] ss = pd.Symbol.Split('.');
                                string tmp1 = ss[0] + "." + ss[1] + "." + ss[2];
                                string tmp2 = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];
                                string tmp3 = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];
                                string tmp4 = ss[0] + "." + ss[1] + "2." + ss[2] + "." + ss[3];
                                if (tmp2 == product)
                                {
                                    // Index 9 lists a position once as "+long" and once as
                                    // "-short" when both sides are available, so the same
                                    // PositionData can appear twice with opposite signs.
                                    if (strategy == 9)
                                    {
                                        if (pd.IsShow && (qty1 > 0 || qty2 > 0) && pd.CallPut == "" && long_short1 == "LS")
                                        {
                                            if (qty1 > 0)
                                            {
                                                ComboBoxItem item = new ComboBoxItem();
                                                item.Tag = pd;
                                                item.Content = "+" + qty1.ToString() + " " + pd.Product;
                                                this.comboBox_symbol1.Items.Add(item);
                                            }
                                            if (qty2 > 0)
                                            {
                                                ComboBoxItem item = new ComboBoxItem();
                                                item.Tag = pd;
                                                item.Content = "-" + qty2.ToString() + " " + pd.Product;
                                                this.comboBox_symbol1.Items.Add(item);
                                            }
                                        }
                                    }
                                    else if (strategy == 10)
                                    {
                                        // Index 10 also needs an ini key in the section named by
                                        // the third field that starts with tmp4 and "^" and whose
                                        // value contains the text "10". The first such key that
                                        // adds items ends the key loop, so the position is added
                                        // only once.
                                        if (pd.IsShow && (qty1 > 0 || qty2 > 0) && pd.CallPut == "")
                                        {
                                            string ini = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                            if (!File.Exists(ini))
                                            {
                                                ini = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                            }
                                            if (File.Exists(ini))
                                            {
                                                string[] keys = QuasaVan.Util.ReadKeys(ss[2], ini);
                                                if (keys != null)
                                                {
                                                    foreach (string key in keys)
                                                    {
                                                        if (key.StartsWith(tmp4 + "^"))
                                                        {
                                                            string str = QuasaVan.Util.ReadString(ss[2], key, "", ini, "utf-8", 1024);
                                                            // This is a plain substring test on the raw value:
                                                            // "8,10" matches, and so does any value containing
                                                            // those two characters in a row.
                                                            if (str.Contains(strategy.ToString()))
                                                            {
                                                                if (long_short1 == "LS")
                                                                {
                                                                    bool b = false;
                                                                    if (qty1 > 0)
                                                                    {
                                                                        ComboBoxItem item = new ComboBoxItem();
                                                                        item.Tag = pd;
                                                                        item.Content = "+" + qty1.ToString() + " " + pd.Product;
                                                                        this.comboBox_symbol1.Items.Add(item);
                                                                        b = true;
                                                                    }
                                                                    if (qty2 > 0)
                                                                    {
                                                                        ComboBoxItem item = new ComboBoxItem();
                                                                        item.Tag = pd;
                                                                        item.Content = "-" + qty2.ToString() + " " + pd.Product;
                                                                        this.comboBox_symbol1.Items.Add(item);
                                                                        b = true;
                                                                    }
                                                                    if (b)
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (list_product.Contains(tmp3) && pd.IsShow && qty > 0 && pd.CallPut == "")
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Tag = pd;
                                        if (long_short1 == "L")
                                        {
                                            item.Content = "+" + qty.ToString() + " " + pd.Product;
                                        }
                                        else if (long_short1 == "S" || long_short1 == "C")
                                        {
                                            item.Content = "-" + qty.ToString() + " " + pd.Product;
                                        }
                                        this.comboBox_symbol1.Items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    // Selecting the first entry raises the first symbol box's selection change,
                    // which fills the leg-one labels, sets the quantity limit and rebuilds the
                    // second symbol box.
                    if (this.comboBox_symbol1.Items.Count > 0)
                    {
                        this.comboBox_symbol1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Lists the positions that can pair with the selected first-leg position under the chosen
        /// strategy, and selects the first of them.
        /// </summary>
        private void SelectSymbol2()
        {
            try
            {
                string broker_acc = "";
                int strategy = -1;
                PositionData pd1 = null;
                ComboBoxItem com_item1 = this.comboBox_account.SelectedItem as ComboBoxItem;
                if (com_item1 != null)
                {
                    broker_acc = com_item1.Tag.ToString();
                }
                if (this.comboBox_strategy != null)
                {
                    strategy = this.comboBox_strategy.SelectedIndex;
                }
                ComboBoxItem com_item = this.comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (com_item != null && com_item.Tag != null)
                {
                    pd1 = com_item.Tag as PositionData;
                }
                if (comboBox_symbol2 != null)
                {
                    this.comboBox_symbol2.Items.Clear();
                }
                // Nothing is listed unless an account, a strategy and a first-leg position are all
                // selected; the box has already been cleared above.
                if (broker_acc != "" && strategy >= 0 && pd1 != null)
                {
                    string call_put1 = "";
                    string long_short1 = "";
                    string strike_price = "";
                    // Sets the second leg's option type, side and required strike relation to leg
                    // one: H higher, L lower, E equal. Indices 6, 7 and any unknown index set
                    // nothing, so the box stays empty. For 11 the side follows leg one: long for a
                    // call, short for a put.
                    switch (strategy)
                    {
                        case 0: call_put1 = "C"; long_short1 = "S"; strike_price = "H"; break;
                        case 1: call_put1 = "P"; long_short1 = "S"; strike_price = "L"; break;
                        case 2: call_put1 = "P"; long_short1 = "S"; strike_price = "H"; break;
                        case 3: call_put1 = "C"; long_short1 = "S"; strike_price = "L"; break;
                        case 4: call_put1 = "P"; long_short1 = "S"; strike_price = "E"; break;
                        case 5:
                            // For index 5 the selected product's tag decides: with ".DCE", a call
                            // above leg one's strike; otherwise a put below it. This case reads
                            // the product selection directly and needs it to be set.
                            ComboBoxItem com_item_product = this.comboBox_product.SelectedItem as ComboBoxItem;
                            string product = com_item_product.Tag.ToString();
                            if (product.Contains(".DCE"))
                            {
                                call_put1 = "C"; long_short1 = "S"; strike_price = "H";
                            }
                            else
                            {
                                call_put1 = "P"; long_short1 = "S"; strike_price = "L";
                            }
                            break;
                        case 8: call_put1 = ""; long_short1 = "S"; break;
                        case 9: call_put1 = ""; long_short1 = "LS"; break;
                        case 10: call_put1 = ""; long_short1 = "LS"; break;
                        case 11:
                            call_put1 = ""; 
                            if (pd1.CallPut == "C")
                            {
                                long_short1 = "L";
                            }
                            else if (pd1.CallPut == "P")
                            {
                                long_short1 = "S";
                            }
                            break;
                    }
                    // Strike-based branch for indices 0 to 5, where the side is always short.
                    if (call_put1 != "" && long_short1 != "" && strike_price != "")
                    {
                        List<PositionData> list = Common.list_all_position.ToList();
                        foreach (PositionData pd in list)
                        {
                            if (broker_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0;
                                if (long_short1 == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (long_short1 == "S")
                                {
                                    qty = pd.ShortAvailable;
                                }
                                string[] ss = pd.Symbol.Split('.');
                                string tmp = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];
                                string product = ss[0] + "." + ss[1] + "." + ss[2];
                                // A candidate must be in list_product, shown, with short quantity,
                                // the required option type, a different PositionData from leg one,
                                // and the same Underlying and Month as leg one.
                                if (list_product.Contains(tmp) && pd.IsShow && qty > 0 && pd.CallPut == call_put1 && pd != pd1 && pd.Underlying == pd1.Underlying && pd.Month == pd1.Month)
                                {
                                    decimal d1 = 0, d2 = 0;
                                    // Strikes that do not parse become 0. Worked example: with leg
                                    // one at 100 and a candidate at 105, "H" keeps it (100 < 105),
                                    // while "L" and "E" skip it.
                                    decimal.TryParse(pd1.StrikePrice, out d1);
                                    decimal.TryParse(pd.StrikePrice, out d2);
                                    if (strike_price == "H")
                                    {
                                        if (d1 >= d2)//被購買商品履約價比組合商品高
                                        {
                                            continue;
                                        }
                                    }
                                    else if (strike_price == "L")
                                    {
                                        if (d1 <= d2)//被購買商品履約價比組合商品低
                                        {
                                            continue;
                                        }
                                    }
                                    else if (strike_price == "E")
                                    {
                                        if (d1 != d2)//被購買商品履約價比組合商品不等於組合商品
                                        {
                                            continue;
                                        }
                                    }
                                    decimal d3 = 0, d4 = 0;
                                    // Point values are compared numerically: "50" and "50.0"
                                    // match, "50" and "10" do not. Two values that both fail to
                                    // parse compare equal as 0.
                                    string pv1 = QuasaVan.Util.GetInstrumentInfo(pd1.Symbol).PointValue;
                                    string pv2 = QuasaVan.Util.GetInstrumentInfo(pd.Symbol).PointValue;
                                    decimal.TryParse(pv1, out d3);
                                    decimal.TryParse(pv2, out d4);
                                    if (d3 == d4)//被購買商品跟組合商品PointValue要一致
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Tag = pd;
                                        if (long_short1 == "L")
                                        {
                                            item.Content = "+" + qty.ToString() + " " + pd.Product;
                                        }
                                        else if (long_short1 == "S")
                                        {
                                            item.Content = "-" + qty.ToString() + " " + pd.Product;
                                        }
                                        this.comboBox_symbol2.Items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else if (long_short1 != "")//轉倉
                    {
                        List<PositionData> list = Common.list_all_position.ToList();
                        foreach (PositionData pd in list)
                        {
                            if (broker_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0, qty1 = 0, qty2 = 0;
                                if (long_short1 == "LS")
                                {
                                    if (pd.LongAvailable > 0)
                                    {
                                        qty1 = pd.LongAvailable;
                                    }
                                    if (pd.ShortAvailable > 0)
                                    {
                                        qty2 = pd.ShortAvailable;
                                    }
                                }
                                else if (long_short1 == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (long_short1 == "S")
                                {
                                    qty = pd.ShortAvailable;
                                }
                                string[] ss = pd.Symbol.Split('.');
                                string tmp1 = ss[0] + "." + ss[1] + "." + ss[2] + "." + ss[3];
                                string tmp2 = ss[0] + "." + ss[1] + "." + ss[2];

                                string[] ss2 = pd1.Symbol.Split('.');
                                string tmp3 = ss2[0] + "." + ss2[1] + "." + ss2[2] + "." + ss2[3];
                                string tmp4 = ss2[0] + "." + ss2[1] + "." + ss2[2] + "." + ss2[3];
                                string tmp5 = ss2[0] + "." + ss2[1] + "2." + ss2[2] + "." + ss2[3];

                                if (strategy == 9)
                                {
                                    // Index 9 needs the same exchange and fourth field as leg one
                                    // and a different, numerically later month: leg one at 202102
                                    // pairs with 202103 but not with 202101. Non-numeric months
                                    // never pair.
                                    if (pd.IsShow && pd.CallPut == "" && pd.Exchange == pd1.Exchange && ss[3] == ss2[3] && pd.Month != pd1.Month)
                                    {
                                        int i1 = 0, i2 = 0;
                                        if (int.TryParse(pd1.Month, out i1) && int.TryParse(pd.Month, out i2))
                                        {
                                            if (i1 < i2)//被購買商品月份要大於組合商品
                                            {
                                                // The candidate is offered on the side opposite leg
                                                // one: a "+" first leg lists the candidate's short
                                                // quantity as "-", and a "-" first leg lists its
                                                // long quantity as "+".
                                                if (com_item.Content.ToString().StartsWith("+"))
                                                {
                                                    if (qty2 > 0)
                                                    {
                                                        ComboBoxItem item = new ComboBoxItem();
                                                        item.Tag = pd;
                                                        item.Content = "-" + qty2.ToString() + " " + pd.Product;
                                                        this.comboBox_symbol2.Items.Add(item);
                                                    }
                                                }
                                                else if (com_item.Content.ToString().StartsWith("-"))
                                                {
                                                    if (qty1 > 0)
                                                    {
                                                        ComboBoxItem item = new ComboBoxItem();
                                                        item.Tag = pd;
                                                        item.Content = "+" + qty1.ToString() + " " + pd.Product;
                                                        this.comboBox_symbol2.Items.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (strategy == 10)
                                {
                                    if (pd.IsShow && pd.CallPut == "")
                                    {
                                        // Index 10 pairs a candidate when a key in leg one's
                                        // third-field section, whose value contains "10", equals
                                        // tmp5, "^" and the candidate's fourth field: leg one
                                        // "A.B.C.D.x" and candidate "A.B.C.F.y" need key
                                        // "A.B2.C.D^F". Sides are opposite, as for 9.
                                        string ini = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                        if (!File.Exists(ini))
                                        {
                                            ini = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                        }
                                        if (File.Exists(ini))
                                        {
                                            string[] keys = QuasaVan.Util.ReadKeys(ss2[2], ini);
                                            foreach (string key in keys)
                                            {
                                                string str = QuasaVan.Util.ReadString(ss2[2], key, "", ini, "utf-8", 1024);
                                                if (str.Contains(strategy.ToString()))
                                                {
                                                    if (key == tmp5 + "^" + ss[3])
                                                    {
                                                        if (com_item.Content.ToString().StartsWith("+"))
                                                        {
                                                            if (qty2 > 0)
                                                            {
                                                                ComboBoxItem item = new ComboBoxItem();
                                                                item.Tag = pd;
                                                                item.Content = "-" + qty2.ToString() + " " + pd.Product;
                                                                this.comboBox_symbol2.Items.Add(item);
                                                            }
                                                        }
                                                        else if (com_item.Content.ToString().StartsWith("-"))
                                                        {
                                                            if (qty1 > 0)
                                                            {
                                                                ComboBoxItem item = new ComboBoxItem();
                                                                item.Tag = pd;
                                                                item.Content = "+" + qty1.ToString() + " " + pd.Product;
                                                                this.comboBox_symbol2.Items.Add(item);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (list_product.Contains(tmp1) && pd.IsShow && qty > 0 && pd.CallPut == "" && pd.Exchange == pd1.Exchange)
                                {
                                    // Index 8 may pair leg one with itself; every other index here
                                    // requires a different position.
                                    if (strategy == 8 || pd != pd1)
                                    {
                                        bool b = false;
                                        if (strategy == 8)
                                        {
                                            // Index 8 needs the same fourth field and month. Since
                                            // leg one comes from the long side and this leg from
                                            // the short side, a position with both sides available
                                            // can pair with itself.
                                            if (ss[3] == ss2[3] && pd.Month == pd1.Month)
                                            {
                                                b = true;
                                            }
                                        }
                                        else if (strategy == 10)
                                        {
                                            if (ss[3] != ss2[3] && pd.Month == pd1.Month)
                                            {
                                                b = true;
                                            }
                                        }
                                        else if (strategy == 11)
                                        {
                                            // Index 11 requires the candidate's full symbol to
                                            // equal leg one's Underlying.
                                            if (pd1.Underlying == pd.Symbol)
                                            {
                                                b = true;
                                            }
                                        }
                                        if (b)
                                        {
                                            ComboBoxItem item = new ComboBoxItem();
                                            item.Tag = pd;
                                            if (long_short1 == "L")
                                            {
                                                item.Content = "+" + qty.ToString() + " " + pd.Product;
                                            }
                                            else if (long_short1 == "S")
                                            {
                                                item.Content = "-" + qty.ToString() + " " + pd.Product;
                                            }
                                            this.comboBox_symbol2.Items.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Clearing or filling the box can raise the second box's selection change,
                    // whose handler reruns SetQtyMax with the final pair.
                    if (this.comboBox_symbol2.Items.Count > 0)
                    {
                        this.comboBox_symbol2.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills the leg-one labels from the selected position and its signed text, then recomputes
        /// the quantity limit and rebuilds leg two, in that order; SetQtyMax therefore runs first
        /// with the old second selection and again when leg two's selection changes.
        /// </summary>
        private void ComboBox_symbol1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem com_item = this.comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (com_item != null && com_item.Tag != null)
                {
                    PositionData pd1 = com_item.Tag as PositionData;
                    // The point value shown is the instrument's raw PointValue text, the same
                    // value SelectSymbol2 compares between the two legs.
                    string point_value1 = QuasaVan.Util.GetInstrumentInfo(pd1.Symbol).PointValue;
                    this.text_symbolinfo1.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    this.text_pointValue1.Text = point_value1;
                    // Calls use the up colour and puts the down colour. A non-option position gets
                    // ideographic spaces instead of an empty label.
                    if (pd1.CallPut == "C")
                    {
                        this.text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        this.text_callPut1.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (pd1.CallPut == "P")
                    {
                        this.text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        this.text_callPut1.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    else
                    {
                        this.text_callPut1.Text = "　　";
                    }
                    // Long or short is taken from the sign of the item text rather than from the
                    // position, because for indices 9 and 10 the same position can be listed on
                    // either side.
                    if (com_item.Content.ToString().StartsWith("+"))
                    {
                        this.text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        this.text_longShort1.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else
                    {
                        this.text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        this.text_longShort1.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    // Leg one's strike label is the counterpart of SelectSymbol2's strike rule:
                    // for index 0 leg two must be higher, so leg one shows Low. Index 5 tests
                    // ".DCE." in the position symbol, where SelectSymbol1 and SelectSymbol2 test
                    // ".DCE" in the product tag.
                    int index = this.comboBox_strategy.SelectedIndex;
                    switch (index)
                    {
                        case 0: this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 1: this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 2: this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 3: this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 4: this.text_strikePrice1.Text = "　　　　"; break;
                        case 5:
                            if (pd1.Symbol.Contains(".DCE."))
                            {
                                this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            else
                            {
                                this.text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            break;
                        case 6: this.text_strikePrice1.Text = "　　　　"; break;
                        case 7: this.text_strikePrice1.Text = "　　　　"; break;
                        case 8: this.text_strikePrice1.Text = "　　　　"; break;
                        case 9: this.text_strikePrice1.Text = "　　　　"; break;
                        case 10: this.text_strikePrice1.Text = "　　　　"; break;
                        case 11: this.text_strikePrice1.Text = "　　　　"; break;
                    }
                }
                else
                {
                    // With no selection, every leg-one label is emptied, and the calls below still
                    // run so that the limit and leg two follow.
                    this.text_symbolinfo1.Text = "";
                    this.text_pointValue1.Text = "";
                    this.text_callPut1.Text = "";
                    this.text_longShort1.Text = "";
                    this.text_strikePrice1.Text = "";
                }
                this.SetQtyMax();
                this.SelectSymbol2();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills the leg-two labels from the selected second position and its signed text, then
        /// recomputes the quantity limit.
        /// </summary>
        private void ComboBox_symbol2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                PositionData pd1 = null;
                ComboBoxItem com_item1 = this.comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (com_item1 != null && com_item1.Tag != null)
                {
                    pd1 = com_item1.Tag as PositionData;
                }
                ComboBoxItem com_item2 = this.comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (com_item2 != null && com_item2.Tag != null)
                {
                    PositionData pd2 = com_item2.Tag as PositionData;
                    string point_value2 = QuasaVan.Util.GetInstrumentInfo(pd2.Symbol).PointValue;
                    this.text_symbolinfo2.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    this.text_pointValue2.Text = point_value2;
                    if (pd2.CallPut == "C")
                    {
                        this.text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        this.text_callPut2.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (pd2.CallPut == "P")
                    {
                        this.text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        this.text_callPut2.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    else
                    {
                        this.text_callPut2.Text = "　　";
                    }
                    if (com_item2.Content.ToString().StartsWith("+"))
                    {
                        this.text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        this.text_longShort2.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else
                    {
                        this.text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        this.text_longShort2.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    // Leg two's strike label follows SelectSymbol2's rule: "H" cases show High and
                    // "L" cases show Low, the opposite of leg one's label.
                    int index = this.comboBox_strategy.SelectedIndex;
                    switch (index)
                    {
                        case 0: this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;//C高賣
                        case 1: this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;//P低賣
                        case 2: this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;//P高賣
                        case 3: this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;//C低賣
                        case 4: this.text_strikePrice2.Text = "　　　　"; break;//P等值賣
                        case 5:
                            if (pd2.Symbol.Contains(".DCE."))
                            {
                                this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            else
                            {
                                this.text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            break;
                        // Indices 6 and 7 use no second leg, so every leg-two label is emptied
                        // whatever is selected.
                        case 6:
                            this.text_symbolinfo2.Text = "";
                            this.text_pointValue2.Text = "";
                            this.text_callPut2.Text = "";
                            this.text_longShort2.Text = "";
                            this.text_strikePrice2.Text = "";
                            break;
                        case 7:
                            this.text_symbolinfo2.Text = "";
                            this.text_pointValue2.Text = "";
                            this.text_callPut2.Text = "";
                            this.text_longShort2.Text = "";
                            this.text_strikePrice2.Text = "";
                            break;
                        case 8: this.text_strikePrice2.Text = "　　　　"; break;//間間價差組合交易
                        case 9: this.text_strikePrice2.Text = "　　　　"; break;//現貨跨月組合交易
                        case 10: this.text_strikePrice2.Text = "　　　　"; break;//現貨跨商品組合交易
                        case 11: this.text_strikePrice2.Text = "　　　　"; break;//只有一買方單，轉空方單交易
                    }
                }
                else
                {
                    this.text_symbolinfo2.Text = "";
                    this.text_pointValue2.Text = "";
                    this.text_callPut2.Text = "";
                    this.text_longShort2.Text = "";
                    this.text_strikePrice2.Text = "";
                }
                // Recomputing the limit here makes the quantity follow whichever pair is now
                // selected.
                this.SetQtyMax();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets the quantity box and OK button from the selected legs. Each quantity is parsed from
        /// the text before the first space: "+5 X" gives 5 and "-3 Y" gives -3, which Abs turns
        /// into 3. A pair's maximum is the smaller of the two, 3 here, and the value starts at that
        /// maximum.
        /// </summary>
        private void SetQtyMax()
        {
            try
            {
                int qty1 = 0;
                int qty2 = 0;
                PositionData pd2 = null;
                ComboBoxItem com_item1 = this.comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (com_item1 != null && com_item1.Tag != null)
                {
                    string str = com_item1.Content.ToString();
                    string[] ss = str.Split(' ');
                    // Text that does not parse leaves the quantity at 0, which disables the box
                    // and the OK button below.
                    int.TryParse(ss[0], out qty1);
                    qty1 = Math.Abs(qty1);
                }
                ComboBoxItem com_item2 = this.comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (com_item2 != null && com_item2.Tag != null)
                {
                    string str = com_item2.Content.ToString();
                    string[] ss = str.Split(' ');
                    int.TryParse(ss[0], out qty2);
                    qty2 = Math.Abs(qty2);
                }
                int index = this.comboBox_strategy.SelectedIndex;
                // Indices 6 and 7 need only leg one's quantity; every other index needs both legs
                // above zero.
                if (index == 6 || index == 7)
                {
                    if (qty1 > 0)
                    {
                        this.intUpDown_qty.IsEnabled = true;
                        this.intUpDown_qty.Maximum = 1;
                        this.intUpDown_qty.Maximum = qty1;
                        this.intUpDown_qty.Value = this.intUpDown_qty.Maximum;
                        this.btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        // Without a usable quantity the box is disabled, both its maximum and
                        // value drop to 0, and OK cannot be pressed.
                        this.intUpDown_qty.IsEnabled = false;
                        this.intUpDown_qty.Maximum = 0;
                        this.intUpDown_qty.Maximum = 0;
                        this.intUpDown_qty.Value = 0;
                        this.btn_ok.IsEnabled = false;
                    }
                }
                else
                {
                    if (qty1 > 0 && qty2 > 0)
                    {
                        this.intUpDown_qty.IsEnabled = true;
                        this.intUpDown_qty.Maximum = 1;
                        this.intUpDown_qty.Maximum = Math.Min(qty1, qty2);
                        this.intUpDown_qty.Value = this.intUpDown_qty.Maximum;
                        this.btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        this.intUpDown_qty.IsEnabled = false;
                        this.intUpDown_qty.Maximum = 0;
                        this.intUpDown_qty.Maximum = 0;
                        this.intUpDown_qty.Value = 0;
                        this.btn_ok.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Checks the selections, builds the combination request string from the two legs, the
        /// strategy and the quantity, sends it for leg one's account and closes the window.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionData pd1 = null;
                ComboBoxItem com_item1 = this.comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (com_item1 != null && com_item1.Tag != null)
                {
                    pd1 = com_item1.Tag as PositionData;
                }
                PositionData pd2 = null;
                ComboBoxItem com_item2 = this.comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (com_item2 != null && com_item2.Tag != null)
                {
                    pd2 = com_item2.Tag as PositionData;
                }
                int index = this.comboBox_strategy.SelectedIndex;
                // A negative index, a missing leg one, or a missing leg two for the two-leg
                // strategies is logged at ERROR and ends the method without sending anything.
                if (index < 0)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[Btn_ok_Click] strategy<0 strategy=" + index.ToString() });
                    return;
                }
                else if (index == 6 || index == 7)
                {
                    if (pd1 == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[Btn_ok_Click] pd1 is null strategy=" + index.ToString() });
                        return;
                    }
                }
                else
                {
                    if (pd1 == null || pd2 == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[Btn_ok_Click] pd1 & pd2 are null strategy=" + index.ToString() });
                        return;
                    }
                }
                string strategyA = "";

                // The account sent with the request comes from leg one's position in
                // "BrokerID-Account" form, not from the account box.
                string broker_acc = pd1.BrokerID + "-" + pd1.Account;
                switch (index)
                {
                    case 0:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            // Indices 0 to 3 and 8 send SIDEA=1 and SIDEB=2, indices 4 and 5 send
                            // 2 for both, and 6 and 7 send a single SYMBOL with SIDE 2 or 1.
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                            break;
                        }

                    case 1:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                            break;
                        }

                    case 2:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                            break;
                        }

                    case 3:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                            break;
                        }

                    case 4:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";
                            break;
                        }

                    case 5:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";
                            break;
                        }

                    case 6:
                        {
                            if (pd1 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOL=" + pd1.Symbol + "&SIDE=2";
                            break;
                        }

                    case 7:
                        {
                            if (pd1 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOL=" + pd1.Symbol + "&SIDE=1";
                            break;
                        }

                    case 8:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                            break;
                        }

                    case 9:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            // The sides come from leg one's sign: "+" gives SIDEA=1 and SIDEB=2,
                            // "-" gives 2 and 1, matching the opposite sides that SelectSymbol2
                            // offers for this index.
                            int side1 = 0;
                            int side2 = 0;
                            if (com_item1.Content.ToString().StartsWith("+"))
                            {
                                side1 = 1;
                                side2 = 2;
                            }
                            else if (com_item1.Content.ToString().StartsWith("-"))
                            {
                                side1 = 2;
                                side2 = 1;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=" + side1.ToString() + "&SIDEB=" + side2.ToString();
                            break;
                        }

                    case 10:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            // Same sign rule as for index 9: "+" gives 1 then 2, "-" gives 2 then
                            // 1.
                            int side3 = 0;
                            int side4 = 0;
                            if (com_item1.Content.ToString().StartsWith("+"))
                            {
                                side3 = 1;
                                side4 = 2;
                            }
                            else if (com_item1.Content.ToString().StartsWith("-"))
                            {
                                side3 = 2;
                                side4 = 1;
                            }
                            strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=" + side3.ToString() + "&SIDEB=" + side4.ToString();
                            break;
                        }

                    case 11:
                        {
                            if (pd1 == null || pd2 == null)
                            {
                                return;
                            }
                            // Leg one's option type picks SIDEB: 1 after a call, 2 after a put,
                            // with SIDEA 2 in both cases.
                            if (pd1.CallPut == "C")
                            {
                                strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=1";//賣-轉換成空頭賣方單不分，空頭買方要分，所以SIDEB=1
                            }
                            else if (pd1.CallPut == "P")
                            {
                                strategyA = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";//賣-轉換成空頭賣方單不分，空頭賣方要分，所以SIDEB=2
                            }
                            break;
                        }

                }
                // Worked example: index 3 with quantity 4 appends
                // "&VOLUME=4&ACTIONTYPE=1&OPTCOMB_CODE=4", the code being the index plus one.
                // HedgeFlag2 is added only when a second leg exists.
                strategyA += "&VOLUME=" + this.intUpDown_qty.Value.ToString() + "&ACTIONTYPE=1&OPTCOMB_CODE=" + (index + 1).ToString();
                strategyA += "&HedgeFlag=" + pd1.HedgeFlag;
                if (pd2 != null)
                {
                    strategyA += "&HedgeFlag2=" + pd2.HedgeFlag;
                }
                // The quantity is checked after the string is built but before sending; a null or
                // non-positive value logs an error and sends no request.
                if (this.intUpDown_qty.Value == null || this.intUpDown_qty.Value <= 0)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "[Btn_ok_Click] qty<=0 strategy=" + index.ToString() });
                    return;
                }
                // Sends the request through GeneralQuery with "OPTCOMB" and the account, logs it,
                // then closes the window; this code does not wait for or handle any reply.
                ToggleButtons.TradeAPI.GeneralQuery(1, "OPTCOMB", strategyA, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "建立組合 TradeAPI.GeneralQuery OPTCOMB " + strategyA + " " + broker_acc });
                Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
