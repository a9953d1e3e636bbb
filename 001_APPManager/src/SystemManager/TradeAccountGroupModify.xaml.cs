/*
 * Shows one trade-account group as a list of TradeAccountSelectItem rows, read-only when the
 * static userAdd is 0 and editable otherwise. UpdateAccountInfo rebuilds the rows on the UI thread
 * from TradeAccount's static tables. In view mode it lists only the group's entries from
 * hash_trade_group_default. In edit mode it lists the group's entries from hash_trade_group,
 * pre-checked, followed by every other account from hash_trade_account2. The OK button turns the
 * checked rows into a delimited string, replaces the group through TradeAccountAPI and navigates
 * back to page10. groupItem and userAdd are read only when the dispatched rebuild runs, so both
 * must be set before then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroupModify.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountGroupModify : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance; each constructor call
        /// overwrites it.
        /// </summary>
        public static TradeAccountGroupModify self;
        /// <summary>
        /// The group being shown or edited. When it is null, the name box isn't prefilled, no group
        /// rows are listed, and OK creates a group without removing one.
        /// </summary>
        public TradeAccountGroupItem groupItem;
        /// <summary>
        /// Static mode switch shared by every instance: 0 selects read-only view mode and any other
        /// value selects edit mode. It is read when UpdateAccountInfo's dispatched callback runs,
        /// not when that method is called.
        /// </summary>
        public static int userAdd = 0;

        /// <summary>
        /// Makes only the first Loaded event build the list. WPF raises Loaded again each time the
        /// control re-enters the visual tree, and those later events leave the rows as they are.
        /// </summary>
        bool isFirstLoad = true;

        public TradeAccountGroupModify()
        {
            this.InitializeComponent();
            TradeAccountGroupModify.self = this;

            // These settings select the embedded-page layout: the group box is hidden, a title and
            // back image are shown, and the first row is sized to its content. GoPreviousPage
            // tests the same values to pick the host to return to.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = System.Windows.Visibility.Collapsed;
                text_title.Visibility = System.Windows.Visibility.Visible;
                image_back.Visibility = System.Windows.Visibility.Visible;
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }

            image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;
            checkBox_all.Click += checkBox_all_Click;
            btn_ok.Click += btn_ok_Click;
            btn_reset.Click += btn_reset_Click;
            btn_cancel.Click += btn_cancel_Click;
            Loaded += TradeAccountGroupModify_Loaded;

            // In the dark theme the back arrow is loaded from the white image file instead of the
            // XAML default.
            if (MainContent.AppExtendedResources == "Dark")
            {
                //Image
                image_back.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }
        }

        /// <summary>
        /// Leaves without saving; no API call is made, so the stored group is unchanged.
        /// </summary>
        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoPreviousPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilding from the stored tables discards unsaved checks, multipliers and name
                // edits, and the name is restored only when groupItem is set. Because the rebuild
                // is dispatched, this handler returns before the rows change.
                UpdateAccountInfo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The old group is removed only when groupItem is set. Because removal runs before
                // AddGroupAccount, a failure between the two calls leaves the group removed.
                if (groupItem != null)
                {
                    MainContent.TradeAccountAPI.RemoveGroupAccount(groupItem.groupName);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TradeAccountAPI.RemoveGroupAccount GroupName=" + groupItem.groupName);
                }
                // The new name is written into groupItem and its caption before the API call, so
                // the caption shows it even if AddGroupAccount then throws.
                string groupName = textBox_name.Text;
                if (groupItem != null)
                {
                    groupItem.groupName = groupName;
                    groupItem.text1.Text = groupName;
                }
                // Each checked row adds one entry
                // brokerID:account:accountType:multiplier:accountName, and entries are separated
                // by '|'. For example, two checked rows give B1:A1:SF:2:N1|B2:A2:S:1:N2, and with
                // none checked AddGroupAccount receives an empty string.
                string accountList = "";
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    if (item.checkBox.IsChecked == true)
                    {
                        if (accountList.Length > 0)
                            accountList += "|";
                        string multiple = "";
                        // The app setting MultiplierOnlyInteger, defaulting to "1", chooses which
                        // multiplier control is read: the integer one when the setting is "1",
                        // otherwise the decimal one.
                        if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
                        {
                            multiple = item.intUpDown_multiplier.Value.ToString();
                        }
                        else
                        {
                            multiple = item.intUpDown_multiplier2.Value.ToString();
                        }
                        accountList += item.brokerID + ":" + item.account + ":" + item.accountType + ":" + multiple + ":" + item.accountName;
                    }
                }

                // The name is taken from the text box as typed and may differ from the removed
                // name, so this remove-then-add pair is also how a group is renamed.
                MainContent.TradeAccountAPI.AddGroupAccount(groupName, accountList);
                Func.SystemLogger(Define.LogStatus.INFO, this, "TradeAccountAPI.AddGroupAccount GroupName=" + groupName + " AccountList=" + accountList);
                // Navigation happens only after both API calls succeed; on an exception the
                // handler logs it and the page stays open.
                GoPreviousPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    // Copies the header box's state to every row, including rows added unchecked
                    // from the full account list.
                    item.checkBox.IsChecked = checkBox_all.IsChecked;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void UpdateAccountInfo()
        {
            // The rebuild is queued on the control's dispatcher at Normal priority and runs later.
            // Exceptions inside it are caught and logged there, not by the caller's try block.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // View mode hides every editing control and disables the name box, and edit
                    // mode shows them again. Changing userAdd and calling this method therefore
                    // switches the page between modes.
                    if (userAdd == 0)
                    {
                        checkBox_all.Visibility = Visibility.Collapsed;
                        textBox_name.IsEnabled = false;
                        text_multiple.Visibility = Visibility.Collapsed;
                        btn_ok.Visibility = Visibility.Collapsed;
                        btn_cancel.Visibility = Visibility.Collapsed;
                        btn_reset.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        checkBox_all.Visibility = Visibility.Visible;
                        textBox_name.IsEnabled = true;
                        text_multiple.Visibility = Visibility.Visible;
                        btn_ok.Visibility = Visibility.Visible;
                        btn_cancel.Visibility = Visibility.Visible;
                        btn_reset.Visibility = Visibility.Visible;
                    }

                    if (groupItem != null)
                    {
                        textBox_name.Text = groupItem.groupName;
                    }

                    // Rows are always rebuilt from scratch, so nothing of the previous list or its
                    // check state survives.
                    stackPanel.Children.Clear();
                    if (userAdd == 0)
                    {
                        // The keys are scanned for the one equal to groupItem.groupName, and break
                        // stops at the first match. With no match or a null groupItem the list
                        // stays empty.
                        foreach (string accountGroup in TradeAccount.hash_trade_group_default.Keys)
                        {
                            if (groupItem != null && groupItem.groupName == accountGroup)
                            {
                                foreach (string account in (List<string>)TradeAccount.hash_trade_group_default[accountGroup])
                                {
                                    // Each stored entry is comma separated with at least eight
                                    // fields: account, name, type letters, status, multiplier,
                                    // broker ID, inventorID and inventorName. Fewer fields make
                                    // the indexing throw, and the catch below then ends the
                                    // rebuild with the rows added so far.
                                    string[] words = account.Split(new Char[] { ',' });
                                    string account_temp = words[0];
                                    string accountname_temp = words[1];
                                    string accounttype_temp = words[2];
                                    string status_temp = words[3];
                                    int multiple_temp = 1;
                                    // A failed TryParse writes 0, so the initial value is lost and
                                    // the clamp restores 1. For example, "2.5" gives int 0, then
                                    // 1, while the decimal gets 2.5; "0" gives int 1 but decimal
                                    // 0. A failed decimal parse leaves 0 in the decimal
                                    // multiplier.
                                    int.TryParse(words[4], out multiple_temp);
                                    if (multiple_temp < 1)
                                    {
                                        multiple_temp = 1;
                                    }
                                    decimal multiple_temp2 = 1;
                                    decimal.TryParse(words[4], out multiple_temp2);
                                    string broker_temp = words[5];
                                    string inventorID_temp = words[6];
                                    string inventorName_temp = words[7];
                                    // A blank inventorID falls back to the account-to-inventorID
                                    // table when the account is listed there.
                                    if (inventorID_temp == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_temp))
                                    {
                                        inventorID_temp = TradeAccount.dict_account_inventorID[account_temp];
                                    }

                                    TradeAccountSelectItem tempItem = new TradeAccountSelectItem();
                                    tempItem.inventorID = inventorID_temp;
                                    tempItem.inventorName = inventorName_temp;
                                    tempItem.brokerID = broker_temp;
                                    tempItem.account = account_temp;
                                    tempItem.accountName = accountname_temp;
                                    tempItem.accountType = accounttype_temp;
                                    // Live status is looked up under "<broker
                                    // group>-<inventorID>", and the stored status field is used
                                    // only when that key is absent.
                                    string accountgroup_temp = MainContent.TradeAccountAPI.GetBrokerGroup(broker_temp);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(accountgroup_temp + "-" + inventorID_temp))
                                    {
                                        tempItem.status = TradeAccount.dict_subBrokerAcc_status[accountgroup_temp + "-" + inventorID_temp] + "";
                                    }
                                    else
                                    {
                                        tempItem.status = status_temp;
                                    }
                                    tempItem.intUpDown_multiplier.Value = multiple_temp;
                                    tempItem.intUpDown_multiplier2.Value = multiple_temp2;
                                    // Status "2" shows logged in, "1" shows logging in, and any
                                    // other value, including empty, shows not logged in.
                                    if (tempItem.status == "2")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                    }
                                    else if (tempItem.status == "1")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                    }
                                    else
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                    }

                                    // Turns the type letters into a slash-separated label. "SF"
                                    // becomes "S/F/", the last character is cut to give "S/F", and
                                    // then each letter becomes its localized name, such as
                                    // Stock/Future. This needs at least one letter, because an
                                    // empty type makes Substring throw.
                                    string types_temp = System.Text.RegularExpressions.Regex.Replace(tempItem.accountType, ".{1}", "$0/").Trim();
                                    types_temp = types_temp.Substring(0, types_temp.Length - 1);
                                    types_temp = types_temp.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                    types_temp = types_temp.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                    types_temp = types_temp.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");

                                    tempItem.text5.Text = types_temp;

                                    //檢視模式
                                    tempItem.checkBox.Visibility = Visibility.Collapsed;
                                    // The multiplier controls are hidden as well, so view-mode
                                    // rows show only the account details, status and type label.
                                    tempItem.intUpDown_multiplier.Visibility = Visibility.Collapsed;
                                    tempItem.intUpDown_multiplier2.Visibility = Visibility.Collapsed;

                                    stackPanel.Children.Add(tempItem);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Edit mode first lists the group's current members from hash_trade_group,
                        // parsed as in view mode and pre-checked so that OK keeps them unless they
                        // are unchecked.
                        foreach (string accountGroup in TradeAccount.hash_trade_group.Keys)
                        {
                            if (groupItem != null && groupItem.groupName == accountGroup)
                            {
                                foreach (string account in (List<string>)TradeAccount.hash_trade_group[accountGroup])
                                {
                                    string[] words = account.Split(new Char[] { ',' });
                                    string account_temp = words[0];
                                    string accountname_temp = words[1];
                                    string accounttype_temp = words[2];
                                    string status_temp = words[3];
                                    int multiple_temp = 1;
                                    int.TryParse(words[4], out multiple_temp);
                                    if (multiple_temp < 1)
                                    {
                                        multiple_temp = 1;
                                    }
                                    decimal multiple_temp2 = 1;
                                    decimal.TryParse(words[4], out multiple_temp2);
                                    string broker_temp = words[5];
                                    string inventorID_temp = words[6];
                                    string inventorName_temp = words[7];
                                    if (inventorID_temp == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_temp))
                                    {
                                        inventorID_temp = TradeAccount.dict_account_inventorID[account_temp];
                                    }

                                    TradeAccountSelectItem tempItem = new TradeAccountSelectItem();
                                    tempItem.inventorID = inventorID_temp;
                                    tempItem.inventorName = inventorName_temp;
                                    tempItem.brokerID = broker_temp;
                                    tempItem.account = account_temp;
                                    tempItem.accountName = accountname_temp;
                                    tempItem.accountType = accounttype_temp;
                                    string accountgroup_temp = MainContent.TradeAccountAPI.GetBrokerGroup(broker_temp);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(accountgroup_temp + "-" + inventorID_temp))
                                    {
                                        tempItem.status = TradeAccount.dict_subBrokerAcc_status[accountgroup_temp + "-" + inventorID_temp] + "";
                                    }
                                    else
                                    {
                                        tempItem.status = status_temp;
                                    }
                                    tempItem.intUpDown_multiplier.Value = multiple_temp;
                                    tempItem.intUpDown_multiplier2.Value = multiple_temp2;
                                    if (tempItem.status == "2")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                    }
                                    else if (tempItem.status == "1")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                    }
                                    else
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                    }

                                    string types_temp = System.Text.RegularExpressions.Regex.Replace(tempItem.accountType, ".{1}", "$0/").Trim();
                                    types_temp = types_temp.Substring(0, types_temp.Length - 1);
                                    types_temp = types_temp.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                    types_temp = types_temp.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                    types_temp = types_temp.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");

                                    tempItem.text5.Text = types_temp;
                                    tempItem.checkBox.IsChecked = true;

                                    stackPanel.Children.Add(tempItem);
                                }
                                break;
                            }
                        }

                        // Then every known account from hash_trade_account2 is offered. Each key
                        // holds broker ID, inventorID and inventorName separated by commas, and
                        // each listed entry starts with account, name, type and status.
                        foreach (string accountGroup in TradeAccount.hash_trade_account2.Keys)
                        {
                            string[] words2 = accountGroup.Split(new Char[] { ',' });
                            string broker_temp2 = words2[0];
                            string inventorID_temp2 = words2[1];
                            string inventorName_temp2 = words2[2];
                            foreach (string account in (List<string>)TradeAccount.hash_trade_account2[accountGroup])
                            {
                                string[] words = account.Split(new Char[] { ',' });
                                string account_temp = words[0];
                                string accountname_temp = words[1];
                                string accounttype_temp = words[2];
                                string status_temp = words[3];
                                // inventorID_temp2 is declared once per key, so once it is filled
                                // from this table it keeps that value for the key's later
                                // accounts.
                                if (inventorID_temp2 == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_temp))
                                {
                                    inventorID_temp2 = TradeAccount.dict_account_inventorID[account_temp];
                                }

                                // add_account is set when a row with the same account ID already
                                // exists, and only accounts not yet listed get a new row. Group
                                // members therefore appear once and keep their stored multiplier.
                                bool add_account = false;
                                foreach (TradeAccountSelectItem temp in stackPanel.Children)
                                {
                                    if (temp.account == account_temp)
                                    {
                                        add_account = true;
                                        break;
                                    }
                                }

                                if (add_account == false)
                                {
                                    // These extra rows get no multiplier values from the data and
                                    // are not checked here, so their controls keep the defaults of
                                    // TradeAccountSelectItem.
                                    TradeAccountSelectItem tempItem = new TradeAccountSelectItem();
                                    tempItem.inventorID = inventorID_temp2;
                                    tempItem.inventorName = inventorName_temp2;
                                    tempItem.brokerID = broker_temp2;
                                    tempItem.account = account_temp;
                                    tempItem.accountName = accountname_temp;
                                    tempItem.accountType = accounttype_temp;
                                    string accountgroup_temp = MainContent.TradeAccountAPI.GetBrokerGroup(broker_temp2);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(accountgroup_temp + "-" + inventorID_temp2))
                                    {
                                        tempItem.status = TradeAccount.dict_subBrokerAcc_status[accountgroup_temp + "-" + inventorID_temp2] + "";
                                    }
                                    else
                                    {
                                        tempItem.status = status_temp;
                                    }
                                    if (tempItem.status == "2")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k143", "Logged in") + "";
                                    }
                                    else if (tempItem.status == "1")
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k145", "Logging in") + "";
                                    }
                                    else
                                    {
                                        tempItem.text4.Text = Func.GetResource("SM.k144", "Not Logged in") + "";
                                    }

                                    string types_temp = System.Text.RegularExpressions.Regex.Replace(tempItem.accountType, ".{1}", "$0/").Trim();
                                    types_temp = types_temp.Substring(0, types_temp.Length - 1);
                                    types_temp = types_temp.Replace("S", Func.GetResource("SM.k118.S", "Stock") + "");
                                    types_temp = types_temp.Replace("F", Func.GetResource("SM.k118.F", "Future") + "");
                                    types_temp = types_temp.Replace("O", Func.GetResource("SM.k118.O", "Option") + "");

                                    tempItem.text5.Text = types_temp;

                                    stackPanel.Children.Add(tempItem);
                                }
                            }
                        }

                    }
                    // Syncs the header box with the new rows, which are now all in place.
                    UpdateCheckAllStatus();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        void TradeAccountGroupModify_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    UpdateAccountInfo();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        void GoPreviousPage()
        {
            try
            {
                // Postfix "4" returns through allSettingWin and does nothing when that window is
                // null. NewAppManager "1" or "2" returns through SystemSettingPage, and every
                // other setting returns through MainContent.self; in each case the host's Context
                // shows page10.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = MainContent.page10;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page10;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page10;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void UpdateCheckAllStatus()
        {
            try
            {
                // Only a row that is explicitly false clears the result. A row whose IsChecked is
                // null counts as selected, and an empty list leaves the header box checked.
                bool isAllSelected = true;
                foreach (TradeAccountSelectItem item in stackPanel.Children)
                {
                    if (item.checkBox.IsChecked == false)
                    {
                        isAllSelected = false;
                        break;
                    }
                }
                checkBox_all.IsChecked = isAllSelected;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns to page10 in the same way as the back image.
        /// </summary>
        void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }
    }
}
