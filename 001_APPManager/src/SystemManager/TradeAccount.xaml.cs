/*
 * Keeps the trade-account view and a set of static lookup tables in step with a trade-account
 * service, and keeps the service's trade-alert and order-security rules in step with the risk
 * defaults. TradeAccountAPIConnect builds the service object on a worker thread and attaches four
 * callbacks. Broker lists arrive through OnCommandMsg, investor adapters through OnAccountUpdate,
 * account groups through OnGroupAccountUpdate and per-account status through OnTradeStatus. Each
 * callback fills the static dictionaries first and then posts its panel, dialog and
 * connection-grid changes through the dispatcher. Rules are loaded by
 * GetTradeAlertSettingFromTCore, seeded by SetTradeAlertItem and SetOrderSecurityItem, and
 * reconciled by the two Modify methods, which send Action 1, 2 or 3 through the Add, Update and
 * Delete wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCMemberLoginAPILib;
using TCTradeAccountAPILib;
using System.Windows.Threading;
using System.Collections.Concurrent;
using TCTradeAdvAPILib;
using OrderSecurityItem = TCTradeAdvAPILib.OrderSecurityItem;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Only the first instance built claims this slot, and it keeps it. SetTradeAlertItem,
        /// SetOrderSecurityItem and ModifyOrderSecurityItem call back through it, so those calls
        /// reach the first instance even when made on another one.
        /// </summary>
        public static TradeAccount self = null;

        /// <summary>
        /// Maps BrokerID to display name. It is filled from the broker list in a type-3 command
        /// message, and only the first name recorded for an ID is kept. SaveBrokerName writes it to
        /// broker_name.txt. Any ID missing here is displayed as the raw ID.
        /// </summary>
        public static Dictionary<string, string> dict_broker_name = new Dictionary<string, string>();
        /// <summary>
        /// Maps InventorID to the BrokerID string the account last reached status 2 with. It is
        /// loaded from last_broker_id.txt as 'account,broker' lines and saved back on each status-2
        /// event. When UseLastBrokerID is '0' it is cleared instead and the file is deleted.
        /// </summary>
        public static Dictionary<string, string> dict_last_acc_broker = new Dictionary<string, string>();
        /// <summary>
        /// Account list items keyed 'BrokerID,InventorID'. A combined BrokerID is also filed under
        /// each single part, so for broker 'A,B' and investor '123' the keys 'A,B,123', 'A,123' and
        /// 'B,123' can all point at one item. Code that walks the values can therefore meet the
        /// same item more than once.
        /// </summary>
        public static Dictionary<string, AccountListItem> dict_account = new Dictionary<string, AccountListItem>();
        /// <summary>
        /// Connection rows with the same keys and sharing as dict_account. It is only written when
        /// MainWindowPostfix is '4', which is the only mode whose code reads it.
        /// </summary>
        public static Dictionary<string, ConnectionData> dict_conn = new Dictionary<string, ConnectionData>();
        /// <summary>
        /// Maps 'BrokerID,InventorID' to that account's sub-account lines, each shaped
        /// 'Account,AccountName,AccountType,Status,BrokerID'. The list is replaced on every status
        /// event that reaches the sub-account reload.
        /// </summary>
        public static Hashtable hash_trade_account = new Hashtable();
        /// <summary>
        /// Holds the same lists as hash_trade_account, under a key that adds InventorName as a
        /// third comma part, for example 'A,123,Name'.
        /// </summary>
        public static Hashtable hash_trade_account2 = new Hashtable();
        /// <summary>
        /// Maps a group name to its eight-field sub-account lines for every group whose UserAdd is
        /// not 1.
        /// </summary>
        public static Hashtable hash_trade_group_default = new Hashtable();
        /// <summary>
        /// Maps a group name to its eight-field sub-account lines for groups whose UserAdd is 1.
        /// Those groups are the ones that can show a delete icon in the group panel.
        /// </summary>
        public static Hashtable hash_trade_group = new Hashtable();
        /// <summary>
        /// Holds the CanChangePassword value per BrokerID from the broker list. As with names, only
        /// the first value seen for an ID is kept.
        /// </summary>
        public static Dictionary<string, int> dict_broker_canChangePwd = new Dictionary<string, int>();
        /// <summary>
        /// Maps 'BrokerID-Account' to the OrderExchange reported for that sub-account, overwritten
        /// on every reload.
        /// </summary>
        public static Dictionary<string, string> dict_orderExchange = new Dictionary<string, string>();
        /// <summary>
        /// Keyed 'BrokerID-InventorID'. This code only reads, updates and removes entries. A key
        /// present here makes OnTradeStatus send a BindingTradeAccountResult message, and for
        /// statuses other than 2 it stops the list update for that event.
        /// </summary>
        public static Dictionary<string, int> dict_binding_account_status = new Dictionary<string, int>();
        /// <summary>
        /// Maps an account key, 'ALL' or a group-based account string, to its trade-alert rules.
        /// Rules deleted by DeleteTradeAlertItem stay in these lists with Action 3, so every scan
        /// skips items at Action 3.
        /// </summary>
        public static Dictionary<string, List<TradeAlertItem>> dict_tradeAlertItem = new Dictionary<string, List<TradeAlertItem>>();
        /// <summary>
        /// Maps AlertID to rule for every rule fetched or added. A type-8 command message carries
        /// only the AlertID, and this is how it is traced back to a rule.
        /// </summary>
        public static Dictionary<string, TradeAlertItem> dict_tradeAlertID = new Dictionary<string, TradeAlertItem>();
        /// <summary>
        /// Maps AlertID to order-security item, filled by AddOrderSecurity. A type-8 message is
        /// checked here when the ID is not a trade-alert rule.
        /// </summary>
        public static Dictionary<string, TCTradeAdvAPILib.OrderSecurityItem> dict_orderSecurityID = new Dictionary<string, TCTradeAdvAPILib.OrderSecurityItem>();
        /// <summary>
        /// The accounts whose rules are loaded. It is built from the comma-separated
        /// TradeAlertAccount setting, with each entry's first '-' part replaced by its broker
        /// group. Rebuilds happen under a lock on the list itself.
        /// </summary>
        public static List<string> list_tradeAlertAccount = new List<string>();
        /// <summary>
        /// Maps an account key to the distinct symbols or products that have rules for it. It is
        /// cleared on reload and grown by AddTradeAlertItem, AddOrderSecurity and the rule loader.
        /// </summary>
        public static Dictionary<string, List<string>> dict_tradeAlertSymbolList = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps 'Group-Account' to 'Account (AccountName)'. Only the first value for a key is
        /// stored.
        /// </summary>
        public static Dictionary<string, string> dict_showName = new Dictionary<string, string>();
        /// <summary>
        /// Set to false while GetTradeAlertSettingFromTCore rebuilds the rule tables, and to true
        /// once the service has been read.
        /// </summary>
        public static bool tradeAlertItemReady = false;
        /// <summary>
        /// Maps BrokerID to the group that GetBrokerGroup returned for it during a sub-account
        /// reload.
        /// </summary>
        public static Dictionary<string, string> dict_broker_group = new Dictionary<string, string>();
        /// <summary>
        /// Maps BrokerID to the investor's adapter name. An adapter starting with 'AlgoTradeSIM'
        /// makes the status handler set MainContent.sim_broker and mark the account as not
        /// deletable.
        /// </summary>
        public static Dictionary<string, string> dict_broker_adapter = new Dictionary<string, string>();
        /// <summary>
        /// Becomes true on the first type-3 command message. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public static bool is_COMMAND_MSG_BROKER_READY = false;
        /// <summary>
        /// Maps 'Group-InventorID' to the status of the last sub-account read for that group. It is
        /// set to 0 when a status-0 event returns no sub-accounts.
        /// </summary>
        public static Dictionary<string, int> dict_subBrokerAcc_status = new Dictionary<string, int>();
        /// <summary>
        /// Maps 'BrokerID-InventorID' to its sub-accounts as 'BrokerID-Account' strings. An event
        /// that returns no sub-accounts leaves the previous list in place.
        /// </summary>
        public static Dictionary<string, List<string>> dict_brokerAcc_subAcc = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps a sub-account to its InventorID. The last reload wins if two investors report the
        /// same sub-account.
        /// </summary>
        public static Dictionary<string, string> dict_account_inventorID = new Dictionary<string, string>();
        /// <summary>
        /// Maps 'BrokerID-InventorID' to status 2 only. Any other status removes the key. A second
        /// status 2 for a key already at 2 ends the event early.
        /// </summary>
        public static Dictionary<string, int> dict_mainBrokerAcc_status = new Dictionary<string, int>();
        /// <summary>
        /// Maps 'Group-InventorID' to the latest status. It is only kept when UseLastBrokerID is
        /// '0', where a drop from 1 or 2 to 0 clears the row's selected broker.
        /// </summary>
        public static Dictionary<string, int> dict_brokerGroupAcc_status = new Dictionary<string, int>();

        /// <summary>
        /// Makes only the first type-3 message under postfix '4' load or clear the alert rules.
        /// Later type-3 messages only refresh broker names.
        /// </summary>
        bool is_first_time_GetTradeAlertItemCount = true;
        List<string> list_accLogined = new List<string>();

        /// <summary>
        /// Builds the view and claims self if it is still free. It sets button visibility from
        /// settings, loads the watched-account list from the TradeAlertAccount setting, and fills
        /// dict_last_acc_broker from disk before any status event can use it.
        /// </summary>
        public TradeAccount()
        {
            InitializeComponent();

            if (TradeAccount.self == null)
            {
                TradeAccount.self = this;
            }

            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                this.groupBox.Visibility = System.Windows.Visibility.Collapsed;
                this.grid.Margin = new Thickness(0);
            }

            btn_openAccount.Click += btn_openAccount_Click;
            btn_delete.Click += btn_delete_Click;
            btn_done.Click += btn_done_Click;

            Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);

            // With ShowOpenAccount '1' the open-account button shows. The delete button shows only
            // if border_notlogin is visible at this point in construction. Any other value hides
            // both buttons.
            string ShowOpenAccount = Func.GetAppGlobalPermanentData("ShowOpenAccount", "0", false);
            if (ShowOpenAccount == "1")
            {
                btn_openAccount.Visibility = System.Windows.Visibility.Visible;

                if (this.border_notlogin.Visibility == System.Windows.Visibility.Visible)
                {
                    btn_delete.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                btn_openAccount.Visibility = System.Windows.Visibility.Collapsed;
                btn_delete.Visibility = System.Windows.Visibility.Collapsed;
            }

            try
            {
                // The list is shared with GetTradeAlertSettingFromTCore and the command handler,
                // which lock the same object before they clear or rebuild it.
                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    // Entries are comma-separated, and each one is split on '-'. With a service
                    // object, the first part is replaced by its broker group and the rest is
                    // re-joined, so 'A1-123' with group 'G' becomes 'G-123' and 'A1-123-X' becomes
                    // 'G-123-X'. Empty entries, and raw entries already in the list, are skipped.
                    string saved_setting = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "TradeAlertAccount=" + saved_setting);
                    string[] array = saved_setting.Split(',');
                    foreach (string item in array)
                    {
                        if (item != "" && !list_tradeAlertAccount.Contains(item))
                        {
                            string[] brokeracc = item.Split('-');
                            string group = brokeracc[0];
                            // Without a service object the raw first part is kept as the group, so
                            // the entry is stored unchanged.
                            if (MainContent.TradeAccountAPI != null)
                            {
                                group = MainContent.TradeAccountAPI.GetBrokerGroup(brokeracc[0]);
                            }
                            string new_broker_acc = group;
                            for (int i = 1; i < brokeracc.Length; i++)
                            {
                                new_broker_acc += "-" + brokeracc[i];
                            }

                            list_tradeAlertAccount.Add(new_broker_acc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Loading the last broker per account here means the first status-2 event adds to the
            // saved map instead of replacing it.
            GetLastBroker();

            // The account filter box is only offered when NewAppManager is '2'. In every other
            // mode it stays collapsed.
            if (MainContent.NewAppManager == "2")
            {
                this.grid_filter_account.Visibility = Visibility.Visible;
            }
            else
            {
                this.grid_filter_account.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Leaves delete mode. The open-account and delete buttons return, the done button hides,
        /// and every account item gets its hand cursor, highlight and arrow back with the delete
        /// icon hidden.
        /// </summary>
        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The guard makes the handler a no-op unless delete mode is on. UserControl_Loaded
                // relies on this when it calls the handler with null arguments.
                if (btn_done.Visibility != Visibility.Visible)
                    return;

                btn_openAccount.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Visible;
                btn_done.Visibility = Visibility.Collapsed;

                // Walks the dictionary instead of the two panels, so it also reaches items that
                // are not in a panel. Shared items are simply reset more than once.
                foreach (AccountListItem item in dict_account.Values)
                {
                    item.grid.Cursor = Cursors.Hand;
                    item.border_highlight.Visibility = System.Windows.Visibility.Visible;
                    item.image_delete.Visibility = System.Windows.Visibility.Collapsed;
                    item.image_arrow.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enters delete mode. The open-account and delete buttons hide and the done button shows.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_openAccount.Visibility = Visibility.Collapsed;
                btn_delete.Visibility = Visibility.Collapsed;
                btn_done.Visibility = Visibility.Visible;

                // Items in stackPanel1 (status 2 from AddToAccountList) lose their cursor,
                // highlight and arrow but never get a delete icon, so accounts at status 2 cannot
                // be deleted from here.
                foreach (AccountListItem item in stackPanel1.Children)
                {
                    item.grid.Cursor = Cursors.Arrow;
                    item.border_highlight.Visibility = System.Windows.Visibility.Collapsed;
                    item.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                }
                // In stackPanel2 only items with canDelete true get the delete icon. The status
                // handler sets canDelete to false for accounts whose adapter starts with
                // 'AlgoTradeSIM'.
                foreach (AccountListItem item in stackPanel2.Children)
                {
                    item.grid.Cursor = Cursors.Arrow;
                    item.border_highlight.Visibility = System.Windows.Visibility.Collapsed;
                    if (item.canDelete)
                    {
                        item.image_delete.Visibility = System.Windows.Visibility.Visible;
                    }
                    item.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates and connects the service object on a new thread so the caller returns at once. A
        /// second call finds MainContent.TradeAccountAPI already set and does nothing, so only one
        /// object is ever built this way.
        /// </summary>
        public void TradeAccountAPIConnect()
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPIConnect]");
            new Thread(new ThreadStart(delegate ()
            {
                try
                {
                    // The check runs on the new thread, so two calls made close together can both
                    // pass it before either assigns the object.
                    if (MainContent.TradeAccountAPI != null)
                        return;
                    // Each non-blank line of DontShowSettlementMsg.txt is an account key in
                    // 'BrokerID-InventorID' form. Status events compare against this list to send
                    // CTP_SETTLEMENT and set AutoCheckSettlement.
                    string settlementFile = Prop.AppUsersRootPath + "DontShowSettlementMsg.txt";
                    if (File.Exists(settlementFile))
                        MainContent.list_autoCheckSettlement_account = File.ReadAllLines(settlementFile).Where(l => l.Trim() != "").ToList();
                    MainContent.ReadTradeAccountRememberPwd();
                    TradeAccountAPI api = new TradeAccountAPI();
                    // Handlers are attached, and the object is stored in MainContent, before
                    // Connect runs. Callbacks raised during Connect can therefore already reach
                    // the object through MainContent.TradeAccountAPI.
                    api.OnAccountUpdate += TradeAccountAPI_OnAccountUpdate;
                    api.OnGroupAccountUpdate += TradeAccountAPI_OnGroupAccountUpdate;
                    api.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
                    api.OnTradeStatus += TradeAccountAPI_OnTradeStatus;
                    MainContent.TradeAccountAPI = api;
                    // The host comes from the TCHostAddress setting and defaults to '.'. The
                    // return code is only logged, and nothing here retries a failed connect.
                    int ret = api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPIConnect] Connect ret=" + ret);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            })).Start();
        }

        /// <summary>
        /// Receives the investor count and reads each investor by index into a fresh item. Each
        /// adapter is recorded under its BrokerID. Later investors overwrite earlier ones that
        /// share a BrokerID.
        /// </summary>
        private void TradeAccountAPI_OnAccountUpdate(int lCount)
        {
            try
            {
                for (int i = 0; i < lCount; i++)
                {
                    InvestorItem investor = Common.Get_TCTradeAccountAPILib_InvestorItem();
                    MainContent.TradeAccountAPI.GetInvestor(i, investor);
                    // The adapter map is read later by OnTradeStatus to decide canDelete and
                    // MainContent.sim_broker, so it should be filled before status events for
                    // those brokers arrive.
                    dict_broker_adapter[investor.BrokerID] = investor.Adapter;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_openAccount_Click(object sender, RoutedEventArgs e)
        {
            MainContent.OpenTradeAccount();
        }

        /// <summary>
        /// Rebuilds the group tables from the service and then posts a panel pass. The pass adds a
        /// TradeAccountGroupItem for each new group and removes rows whose group is no longer
        /// reported. Names no longer reported stay in the two hashtables; only the panel drops
        /// them.
        /// </summary>
        private void TradeAccountAPI_OnGroupAccountUpdate(int lCount)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPI_OnGroupAccountUpdate] lCount=" + lCount);
                List<string> list_groupName = new List<string>();
                List<string> list_groupName_default = new List<string>();
                List<string> list_groupName_all = new List<string>();
                // Every index from 0 to lCount-1 is read. A zero or negative count gives empty
                // lists, so the posted pass then removes every existing group row.
                for (int i = 0; i < lCount; i++)
                {
                    GroupAccountItem group = Common.Get_TCTradeAccountAPILib_GroupAccountItem();
                    // Only a result of 1 is used. Any other result skips that index, and its name
                    // then stays out of list_groupName_all, so an existing row with that name
                    // would be removed.
                    if (MainContent.TradeAccountAPI.GetGroupAccount(i, group) == 1)
                    {
                        int UserAdd = group.UserAdd;
                        string groupName = group.GetGroupName();
                        int count__ = group.GetSubAccountCount();
                        list_groupName_all.Add(groupName);
                        Func.SystemLogger(Define.LogStatus.ERROR, this, groupName + " : UserAdd=" + UserAdd + " GetSubAccountCount=" + count__);
                        List<string> list_AccountItem = new List<string>();
                        for (int j = 0; j < count__; j++)
                        {
                            AccountItem accItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                            if (group.GetSubAccountItem(j, accItem) == 1)
                            {
                                string mulitple = accItem.GetItemData("Mulitple");
                                Func.SystemLogger(Define.LogStatus.ERROR, this, groupName + " : Account=" + accItem.Account + " AccountName=" + accItem.AccountName + " AccountType=" + accItem.AccountType + " Mulitple=" + mulitple + " Status=" + accItem.Status + " BrokerID=" + accItem.BrokerID + " InvestorID=" + accItem.InvestorID + " InvestorName=" + accItem.InvestorName + " OrderExchange=" + accItem.OrderExchange);
                                // One comma-joined line per sub-account with eight fields, in
                                // order: Account, AccountName, AccountType, Status, Mulitple,
                                // BrokerID, InvestorID, InvestorName.
                                list_AccountItem.Add(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", accItem.Account, accItem.AccountName, accItem.AccountType, accItem.Status, mulitple, accItem.BrokerID, accItem.InvestorID, accItem.InvestorName));
                            }
                        }

                        // UserAdd 1 files the group as user-added. Every other value, including 0,
                        // files it as a default group.
                        if (UserAdd == 1)
                        {
                            hash_trade_group[groupName] = list_AccountItem;
                            list_groupName.Add(groupName);
                        }
                        else
                        {
                            hash_trade_group_default[groupName] = list_AccountItem;
                            list_groupName_default.Add(groupName);
                        }
                    }
                }
                // Sorting fixes the add order. User groups are appended in name order. Default
                // groups are each inserted at index 0, so new ones A then B end up as B, A at the
                // top.
                list_groupName.Sort();
                list_groupName_default.Sort();
                // Posted through BeginInvoke so panel children are changed on the dispatcher
                // thread, whichever thread raised the callback. The three lists are only read
                // after posting, so the closure sees complete data.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        // Default groups are handled before user groups. This puts defaults at the
                        // front while user groups go to the end.
                        foreach (string groupName in list_groupName_default)
                        {
                            // The flag becomes true when a child already carries the name. Only
                            // names with no matching child get a new row, so repeated updates
                            // never add a row twice.
                            bool not_found = false;
                            foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (item.groupName == groupName)
                                {
                                    not_found = true;
                                    break;
                                }
                            }
                            if (!not_found)
                            {
                                // Rows are created with userAdd fixed to 0 here and 1 in the
                                // second loop. The inner userAdd test therefore always takes the
                                // same branch for each loop.
                                TradeAccountGroupItem item = new TradeAccountGroupItem();
                                item.groupName = groupName;
                                item.userAdd = 0;

                                if (item.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, item);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(item);
                                }

                                // If the group panel is in delete mode, shown by its done button
                                // being visible, a new row gets the same arrow-less look as its
                                // neighbours. Only user-added rows get a delete icon.
                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    item.grid.Cursor = Cursors.Arrow;
                                    item.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                                    if (item.userAdd == 1)
                                    {
                                        item.image_delete.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }
                        // Same pass for user groups. They are appended, so they follow every
                        // default group and any rows already present.
                        foreach (string groupName in list_groupName)
                        {
                            bool not_found = false;
                            foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (item.groupName == groupName)
                                {
                                    not_found = true;
                                    break;
                                }
                            }
                            if (!not_found)
                            {
                                TradeAccountGroupItem item = new TradeAccountGroupItem();
                                item.groupName = groupName;
                                item.userAdd = 1;

                                if (item.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, item);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(item);
                                }

                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    item.grid.Cursor = Cursors.Arrow;
                                    item.image_arrow.Visibility = System.Windows.Visibility.Collapsed;
                                    if (item.userAdd == 1)
                                    {
                                        item.image_delete.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }

                        // Iterates over a copied list because removing from Children while
                        // enumerating it directly would throw. Any row whose group was not
                        // reported in this update is dropped, whatever its userAdd.
                        foreach (TradeAccountGroupItem item in TradeAccountGroup.self.stackPanel.Children.Cast<TradeAccountGroupItem>().ToList())
                        {
                            if (!list_groupName_all.Contains(item.groupName))
                            {
                                TradeAccountGroup.self.stackPanel.Children.Remove(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // This runs at once on the callback's thread, not inside the posted delegate.
                // TradeAccountGroupModify can therefore refresh before the group panel has been
                // updated.
                if (TradeAccountGroupModify.self != null)
                {
                    TradeAccountGroupModify.self.UpdateAccountInfo();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the view in normal mode by reusing the done handler. The handler returns early
        /// unless the done button is visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            btn_done_Click(null, null);
        }

        /// <summary>
        /// Rewrites broker_name.txt in the parent folder of the user root as one 'BrokerID,Name'
        /// line per entry. The StreamWriter path constructor overwrites the file each time, so it
        /// always mirrors the whole dictionary.
        /// </summary>
        private void SaveBrokerName()
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                StreamWriter sw = new StreamWriter(dirInfo.Parent.FullName + "\\broker_name.txt");

                string line;
                // Keys are copied first, so the loop works on a fixed set while it indexes the
                // dictionary for each name.
                List<string> brokerIDs = new List<string>(dict_broker_name.Keys);
                foreach (string bID in brokerIDs)
                {
                    line = bID + "," + dict_broker_name[bID];
                    sw.WriteLine(line);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves dict_last_acc_broker to last_broker_id.txt in the user root's parent folder, one
        /// 'InventorID,BrokerID' line per entry. The whole file is rewritten on every status-2
        /// event.
        /// </summary>
        public void SaveLastBroker()
        {
            try
            {
                string UseLastBrokerID = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false);
                // UseLastBrokerID '0' deletes the file instead of saving, so nothing is remembered
                // across runs in that mode.
                if (UseLastBrokerID == "0")
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = dirInfo.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                    // A combined BrokerID is written as is, so a line can read '123,A,B'.
                    StreamWriter sw = new StreamWriter(dirInfo.Parent.FullName + "\\last_broker_id.txt");

                    string line;
                    List<string> accounts = new List<string>(dict_last_acc_broker.Keys);
                    foreach (string account in accounts)
                    {
                        string brokerID = dict_last_acc_broker[account];
                        line = account + "," + brokerID;
                        sw.WriteLine(line);
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills dict_last_acc_broker from last_broker_id.txt, or deletes the file when
        /// UseLastBrokerID is '0'. A missing file leaves the dictionary unchanged. Later lines
        /// overwrite earlier ones for the same account.
        /// </summary>
        private void GetLastBroker()
        {
            try
            {
                string UseLastBrokerID = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false);
                if (UseLastBrokerID == "0")
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = dirInfo.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                    string file = dirInfo.Parent.FullName + "\\last_broker_id.txt";

                    Trace.WriteLine("file = " + file);
                    // A missing file is a normal first-run case and loads nothing.
                    if (File.Exists(file))
                    {
                        StreamReader sr = new StreamReader(file);
                        string line = "";
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines without a comma are skipped, and only the first two fields are
                            // used. '123,A' loads 123 → 'A', and '123,A,B' also loads 123 → 'A'.
                            string[] tmp = line.Split(',');
                            if (tmp.Length > 1)
                            {
                                dict_last_acc_broker[tmp[0]] = tmp[1];
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reloads the watched accounts and all trade-alert rules from the service. Rules that are
        /// product-level in JALRELOR/TW modes, have no UserKey, belong to an unwatched account or
        /// duplicate another are deleted on the service. Default rules are then seeded for "ALL",
        /// and a pending order-security fetch runs.
        /// </summary>
        public void GetTradeAlertSettingFromTCore()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[GetTradeAlertSettingFromTCore] start");
                // The list lock is held for the whole reload, including every service call. The
                // constructor and the command handler cannot rebuild the list mid-scan, but they
                // wait for the full reload.
                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();

                    // 'ALL' goes in first. Rules for it are fetched like any other account, and
                    // the deletion test below keeps them without checking membership.
                    list_tradeAlertAccount.Add("ALL");

                    // Entries are converted the same way as in the constructor, so 'A1-123'
                    // becomes 'G-123' when A1's group is G. Rules stored under the converted form
                    // are the ones kept.
                    string saved_setting = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "TradeAlertAccount=" + saved_setting);
                    string[] array = saved_setting.Split(',');
                    foreach (string item in array)
                    {
                        if (item != "" && !list_tradeAlertAccount.Contains(item))
                        {
                            string[] brokeracc = item.Split('-');
                            string group = brokeracc[0];
                            if (MainContent.TradeAccountAPI != null)
                            {
                                group = MainContent.TradeAccountAPI.GetBrokerGroup(brokeracc[0]);
                            }
                            string new_broker_acc = group;
                            for (int i = 1; i < brokeracc.Length; i++)
                            {
                                new_broker_acc += "-" + brokeracc[i];
                            }

                            list_tradeAlertAccount.Add(new_broker_acc);
                        }
                    }

                    // Per-account rule lists and symbol lists start empty, and the flag shows them
                    // as incomplete. dict_tradeAlertID is not cleared, so IDs from an earlier load
                    // stay mapped.
                    dict_tradeAlertItem.Clear();
                    dict_tradeAlertSymbolList.Clear();
                    tradeAlertItemReady = false;
                    // The symbol list is ';'-separated, and every account is queried with every
                    // symbol. Two accounts and three symbols make six count calls. An empty list
                    // string still splits into one empty symbol, which is queried too.
                    string symbol_list = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "GetTradeAlertSymbolList=" + symbol_list);

                    List<string> list_symbol = symbol_list.Split(';').ToList();

                    foreach (string broker_acc in list_tradeAlertAccount)
                    {
                        foreach (string symbol in list_symbol)
                        {

                            // The count call is followed by one GetTradeAlert per index. Each call
                            // fills a fresh item, so every rule kept below is its own object.
                            int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(broker_acc, symbol);
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[GetTradeAlertItemCount] count=" + count + " broker_acc=" + broker_acc + " symbol=" + symbol);
                            for (int i = 0; i < count; i++)
                            {
                                TradeAlertItem tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();

                                MainContent.TradeAccountAPI.GetTradeAlert(broker_acc, symbol, i, tradeAlertItem);
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[GetTradeAlert] Account=" + tradeAlertItem.Account + " Action=" + tradeAlertItem.Action + " AlertID=" + tradeAlertItem.AlertID + " ConditionType=" + tradeAlertItem.ConditionType + " Exchange=" + tradeAlertItem.Exchange + " Frequency=" + tradeAlertItem.Frequency + " Interval=" + tradeAlertItem.Interval + " Side=" + tradeAlertItem.Side + " Status=" + tradeAlertItem.Status + " Symbol=" + tradeAlertItem.Symbol + " SymbolType=" + tradeAlertItem.SymbolType + " Trades=" + tradeAlertItem.Trades + " UserKey=" + tradeAlertItem.UserKey + " Extend=" + tradeAlertItem.Extend);

                                // Every fetched rule is indexed before the keep-or-delete checks.
                                // A type-8 message for a rule deleted here can still find it and
                                // resend it as an update.
                                dict_tradeAlertID[tradeAlertItem.AlertID] = tradeAlertItem;

                                // JALRELOR and TW builds keep no product-level rules for FUTURE,
                                // OPTION or STOCK and delete them. Their defaults are seeded under
                                // an empty product instead.
                                if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW) &&
                                     (tradeAlertItem.Symbol == "FUTURE" || tradeAlertItem.Symbol == "OPTION" || tradeAlertItem.Symbol == "STOCK"))
                                {
                                    DeleteTradeAlertItem(tradeAlertItem);
                                }
                                else if (tradeAlertItem.UserKey == null || tradeAlertItem.UserKey == "")
                                {
                                    DeleteTradeAlertItem(tradeAlertItem);
                                }
                                else if (tradeAlertItem.Account != "ALL" &&
                                    !list_tradeAlertAccount.Contains(tradeAlertItem.Account))
                                {
                                    DeleteTradeAlertItem(tradeAlertItem);
                                }
                                else if (tradeAlertItem.Action == 3)
                                {

                                }
                                else
                                {
                                    // The per-account list is created on first use and stored back
                                    // in both cases, so the dictionary entry exists before the
                                    // duplicate scan reads it.
                                    List<TradeAlertItem> saved_list = null;
                                    if (dict_tradeAlertItem.ContainsKey(tradeAlertItem.Account))
                                    {
                                        saved_list = dict_tradeAlertItem[tradeAlertItem.Account];
                                    }
                                    else
                                    {
                                        saved_list = new List<TradeAlertItem>();
                                    }
                                    dict_tradeAlertItem[tradeAlertItem.Account] = saved_list;

                                    // A rule is a duplicate when account, symbol and UserKey all
                                    // match one already kept in this load. The first one read
                                    // stays and each later one is deleted on the service.
                                    bool is_duplicate = false;
                                    foreach (TradeAlertItem item in dict_tradeAlertItem[tradeAlertItem.Account])
                                    {
                                        if (item.Account == tradeAlertItem.Account && item.Symbol == tradeAlertItem.Symbol && item.UserKey == tradeAlertItem.UserKey)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, "setting duplicated --> delete AlertID=" + tradeAlertItem.AlertID + " Account=" + tradeAlertItem.Account + " Symbol=" + tradeAlertItem.Symbol + " UserKey=" + tradeAlertItem.UserKey);
                                            DeleteTradeAlertItem(tradeAlertItem);
                                            is_duplicate = true;
                                            break;
                                        }
                                    }
                                    if (!is_duplicate)
                                    {
                                        saved_list.Add(tradeAlertItem);
                                        // Symbols of kept rules are recorded per account. Rules
                                        // with an empty or null Symbol are kept but leave no
                                        // symbol entry.
                                        if (tradeAlertItem.Symbol != null && tradeAlertItem.Symbol != "")
                                        {
                                            if (list_tradeAlertAccount.Contains(tradeAlertItem.Account))
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey(tradeAlertItem.Account))
                                                {
                                                    List<string> list__ = new List<string>();
                                                    dict_tradeAlertSymbolList[tradeAlertItem.Account] = list__;
                                                }
                                                if (!dict_tradeAlertSymbolList[tradeAlertItem.Account].Contains(tradeAlertItem.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList[tradeAlertItem.Account].Add(tradeAlertItem.Symbol);
                                                }
                                            }
                                            else
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey("ALL"))
                                                {
                                                    List<string> list__ = new List<string>();
                                                    dict_tradeAlertSymbolList["ALL"] = list__;
                                                }
                                                if (!dict_tradeAlertSymbolList["ALL"].Contains(tradeAlertItem.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList["ALL"].Add(tradeAlertItem.Symbol);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Set before the defaults are seeded, so readers can see the tables as ready while
                // SetTradeAlertItem is still adding missing rules.
                tradeAlertItemReady = true;
                // JALRELOR/TW seed one set for "ALL" with an empty product. Other builds seed
                // FUTURE, OPTION and STOCK, unless SyncApConfig is "1" or "2" and both RiskSetting
                // documents are already loaded and non-empty.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                {
                    SetTradeAlertItem("ALL", "");
                }
                else
                {
                    string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "SyncApConfig=" + SyncApConfig);
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        if (!RiskSetting.getUserSetting || !RiskSetting.getDefaultSetting ||
                            RiskSetting.userSettingData == "" || RiskSetting.defaultSettingData == "")
                        {
                            SetTradeAlertItem("ALL", "FUTURE");
                            SetTradeAlertItem("ALL", "OPTION");
                            SetTradeAlertItem("ALL", "STOCK");
                        }
                    }
                    else
                    {
                        SetTradeAlertItem("ALL", "FUTURE");
                        SetTradeAlertItem("ALL", "OPTION");
                        SetTradeAlertItem("ALL", "STOCK");
                    }
                }
                // Runs last, after loading and seeding. Setting.GetOrderSecurity is only called
                // when Setting.waiting_get_orderSecurity is true.
                if (Setting.waiting_get_orderSecurity)
                {
                    Setting.GetOrderSecurity();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        

        /// <summary>
        /// Public entry that fills BrokerName through GetDisplayBrokerName. Any error is logged
        /// rather than passed back to the caller.
        /// </summary>
        public void UpdateBrokerName(ConnectionData connData)
        {
            try
            {
                connData.BrokerName = GetDisplayBrokerName(connData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the text shown as the broker of a connection row. With ShowBrokerGroupName '0'
        /// it joins a name per comma part of BrokerID. Otherwise it returns a single name, or an
        /// empty string when none is found. If anything throws, it returns the raw BrokerID.
        /// </summary>
        string GetDisplayBrokerName(ConnectionData connData)
        {
            String brokerNames = "";
            try
            {
                if (Func.GetAppGlobalPermanentData("ShowBrokerGroupName", "0", false) == "0")
                {
                    // Each part maps to its name or stays raw. With only A named 'Alpha', 'A,B'
                    // gives 'Alpha,B'.
                    string[] tmpBrokerIDs = connData.BrokerID.Split(',');

                    for (int i = 0; i < tmpBrokerIDs.Length; i++)
                    {
                        if (dict_broker_name.ContainsKey(tmpBrokerIDs[i]))
                        {
                            if (brokerNames.Length > 0)
                            {
                                brokerNames += ",";
                            }
                            brokerNames += dict_broker_name[tmpBrokerIDs[i]];
                        }
                        else
                        {
                            if (brokerNames.Length > 0)
                            {
                                brokerNames += ",";
                            }
                            brokerNames += tmpBrokerIDs[i];
                        }
                    }
                }
                else
                {
                    // The group mode first tries SelectBrokerID. For a row with SelectBrokerID 'B'
                    // and B named 'Beta', the result is 'Beta' whatever BrokerID holds.
                    if (!string.IsNullOrEmpty(connData.SelectBrokerID) && dict_broker_name.ContainsKey(connData.SelectBrokerID))
                    {
                        brokerNames = dict_broker_name[connData.SelectBrokerID];
                    }
                    if (brokerNames == "")
                    {
                        // With no selected name, a combined ID is resolved through the group of
                        // its first part only. For 'A,B' with A in group 'G' named 'Gamma', the
                        // result is 'Gamma'. A single ID uses its own name. An unnamed ID gives an
                        // empty string.
                        if (connData.BrokerID.Contains(','))
                        {
                            String[] tmp = connData.BrokerID.Split(',');
                            String bg = MainContent.TradeAccountAPI.GetBrokerGroup(tmp[0]);
                            if (dict_broker_name.ContainsKey(bg))
                            {
                                brokerNames = dict_broker_name[bg];
                            }
                        }
                        else if (dict_broker_name.ContainsKey(connData.BrokerID))
                        {
                            brokerNames = dict_broker_name[connData.BrokerID];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                brokerNames = connData.BrokerID;
            }
            return brokerNames;
        }

        /// <summary>
        /// Handles service command messages. Type 2 with code -1 is dropped without logging. Type 3
        /// carries a broker count in MsgCode and refreshes broker tables and names. Type 8 carries
        /// an AlertID in Msg and shows the notice tied to that rule. Other types are only logged.
        /// </summary>
        public void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                // This pair returns before the log line, so it never shows in the log.
                if (MsgType == 2 && MsgCode == -1)
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.ERROR, this, string.Format("[TradeAccountAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, Msg={2}", MsgType, MsgCode, Msg));

                // Type 3 sets the broker-ready flag before any rule work, so code that checks
                // is_COMMAND_MSG_BROKER_READY sees it during the rule load below.
                if (MsgType == 3)
                {
                    is_COMMAND_MSG_BROKER_READY = true;
                    // Rule loading happens only on the first type-3 message and only under postfix
                    // '4'. Under other postfixes this handler loads no rules.
                    if (MainContent.MainWindowPostfix == "4" && is_first_time_GetTradeAlertItemCount)
                    {
                        is_first_time_GetTradeAlertItemCount = false;

                        // EnableRiskSetting '0' empties the watched accounts and the saved
                        // TradeAlertAccount setting. When the service exists, it also sends one
                        // blank item with Action -1 and clears the local rule and symbol tables.
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                        {
                            lock (list_tradeAlertAccount)
                            {
                                list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");
                            if (MainContent.TradeAccountAPI != null)
                            {
                                // Only Action is set on this item. Every other field keeps the
                                // value that Common.Get_TCTradeAccountAPILib_TradeAlertItem gives
                                // it.
                                TradeAlertItem not_this = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                not_this.Action = -1;
                                MainContent.TradeAccountAPI.SetTradeAlert(not_this);
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPI_OnCommandMsg] delete RiskSetting all item SetTradeAlert Action=" + not_this.Action);

                                dict_tradeAlertItem.Clear();
                                dict_tradeAlertSymbolList.Clear();
                            }
                        }
                        else if (!MainContent.TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Common.version_type != Common.VersionType.TW)
                        {
                            GetTradeAlertSettingFromTCore();

                            string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                            Func.SystemLogger(Define.LogStatus.ERROR, null, "[TradeAccountAPI_OnCommandMsg] SyncApConfig=" + SyncApConfig);
                            // With SyncApConfig '1' or '2' and RiskSetting.getUserSetting true, an
                            // empty user setting calls
                            // RiskSetting.self.SetTCoreSavedSettingToApConfig. A non-empty one
                            // clears the watched accounts and saved setting and sends a blank item
                            // with Action -2.
                            if ((SyncApConfig == "1" || SyncApConfig == "2") && RiskSetting.getUserSetting)
                            {
                                if (RiskSetting.userSettingData == "")
                                {
                                    RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                }
                                else
                                {
                                    lock (list_tradeAlertAccount)
                                    {
                                        list_tradeAlertAccount.Clear();
                                        Func.SetAppPermanentData("TradeAlertAccount", "");
                                    }
                                    if (MainContent.TradeAccountAPI != null)
                                    {
                                        TradeAlertItem not_this = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                        not_this.Action = -2;
                                        MainContent.TradeAccountAPI.SetTradeAlert(not_this);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "delete RiskSetting all Load item SetTradeAlert Action=" + not_this.Action);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // JALRELOR and TW builds only load. The load then deletes
                            // product-level rules and seeds 'ALL' with an empty product.
                            GetTradeAlertSettingFromTCore();
                        }
                    }

                    // Here MsgCode is the broker count. A zero or negative count reads no brokers
                    // but still rewrites the name file and refreshes the displayed names.
                    int mCount = MsgCode;
                    for (int i = 0; i < mCount; i++)
                    {
                        BrokerItem broker = Common.Get_TCTradeAccountAPILib_BrokerItem();
                        // GetBroker must return a positive value. Names and password flags are
                        // only added for IDs not yet known, so a later message with a new name for
                        // a known ID changes nothing.
                        if (MainContent.TradeAccountAPI.GetBroker(i, broker) > 0)
                        {
                            if (!dict_broker_name.ContainsKey(broker.BrokerID))
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, string.Format("[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2}", broker.BrokerID, broker.BrokerName, broker.CanChangePassword));
                                dict_broker_name[broker.BrokerID] = broker.BrokerName;
                            }
                            if (!dict_broker_canChangePwd.ContainsKey(broker.BrokerID))
                            {
                                dict_broker_canChangePwd[broker.BrokerID] = broker.CanChangePassword;
                            }
                        }
                    }

                    // Written after the loop, so broker_name.txt always holds every name known so
                    // far, not just this message's brokers.
                    SaveBrokerName();

                    // List items rebuild their text with the per-part rule whatever
                    // ShowBrokerGroupName is. Connection rows go through GetDisplayBrokerName and
                    // so follow that setting.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        try
                        {
                            foreach (AccountListItem item in dict_account.Values)
                            {
                                String brokerNames = "";
                                String[] tmpBrokerIDs = item.brokerID.Split(',');

                                for (int i = 0; i < tmpBrokerIDs.Length; i++)
                                {
                                    if (dict_broker_name.ContainsKey(tmpBrokerIDs[i]))
                                    {
                                        if (brokerNames.Length > 0)
                                        {
                                            brokerNames += ",";
                                        }
                                        brokerNames += dict_broker_name[tmpBrokerIDs[i]];
                                    }
                                    else
                                    {
                                        if (brokerNames.Length > 0)
                                        {
                                            brokerNames += ",";
                                        }
                                        brokerNames += tmpBrokerIDs[i];
                                    }
                                }
                                item.brokerName = brokerNames;
                                item.text2.Text = brokerNames;
                            }

                            // Every row in dict_conn is renamed. A row shared by several keys is
                            // renamed once per key, each time to the same value.
                            foreach (ConnectionData connData in dict_conn.Values)
                            {
                                connData.BrokerName = GetDisplayBrokerName(connData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (MsgType == 8)
                {
                    // For type 8 the message text is the AlertID.
                    string alertID = Msg;
                    // Codes -1 and -2 set the rule's Status to 1 and resend it as an update. An ID
                    // unknown to both tables is sent as a delete to both services, using blank
                    // items that carry only the AlertID.
                    if (MsgCode == -1 || MsgCode == -2)
                    {
                        if (dict_tradeAlertID.ContainsKey(alertID))
                        {
                            dict_tradeAlertID[alertID].Status = 1;
                            UpdateTradeAlertItem(dict_tradeAlertID[alertID]);
                        }
                        else if (dict_orderSecurityID.ContainsKey(alertID))
                        {
                            dict_orderSecurityID[alertID].Status = 1;
                            UpdateOrderSecurity(dict_orderSecurityID[alertID]);
                        }
                        else
                        {
                            // The trade-alert table is checked before the order-security table. An
                            // AlertID present in both is only handled as a trade-alert rule.
                            TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                            item.AlertID = alertID;
                            DeleteTradeAlertItem(item);
                            OrderSecurityItem item_ = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                            item_.AlertID = alertID;
                            DeleteOrderSecurity(item_);
                        }
                    }

                    // The notice is posted for every type-8 code, not only -1 and -2. It shows
                    // something only when the ID is known and its UserKey has a case below.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        try
                        {
                            if (dict_tradeAlertID.ContainsKey(alertID))
                            {
                                // Each case strips every 'ALL' substring from the account before
                                // display, so a global rule shows an empty account in the text.
                                switch (dict_tradeAlertID[alertID].UserKey)
                                {
                                    // Interval notice: the resource text gets the account and the
                                    // rule's Interval and shows as a tray message. The title is
                                    // the app name plus the culture's postfix setting.
                                    case "TradeAlert_Interval":
                                        string acc1 = dict_tradeAlertID[alertID].Account;
                                        acc1 = acc1.Replace("ALL", "");
                                        string msg_C_k996 = Func.GetResource("APPM.k990", "").ToString();
                                        msg_C_k996 = msg_C_k996.Replace("[ACCOUNT]", acc1).Replace("[VALUE]", dict_tradeAlertID[alertID].Interval.ToString());
                                        MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), msg_C_k996, "", "", "", false, 0, 0, "", "", "", "", true);
                                        break;
                                    // Frequency is stored as 'count/...', and only the part before
                                    // the first '/' is shown, so '5/60' shows '5'. A value without
                                    // '/' is shown whole.
                                    case "TradeAlert_Frequency":
                                        string val1 = dict_tradeAlertID[alertID].Frequency.Split('/')[0];
                                        string acc2 = dict_tradeAlertID[alertID].Account;
                                        acc2 = acc2.Replace("ALL", "");
                                        string msg_C_k990 = Func.GetResource("APPM.k996", "").ToString();
                                        msg_C_k990 = msg_C_k990.Replace("[ACCOUNT]", acc2).Replace("[ACCOUNT]", acc2).Replace("[VALUE]", val1);
                                        MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), msg_C_k990, "", "", "", false, 0, 0, "", "", "", "", true);
                                        break;
                                    // TradesAlert notices open dialog type 46. At most one stays
                                    // open per account, and later notices for that account update
                                    // it instead of opening another.
                                    case "TradeAlert_TradesAlert":
                                        string acc3 = dict_tradeAlertID[alertID].Account;
                                        acc3 = acc3.Replace("ALL", "");
                                        // An open, loaded type-46 dialog for the same account is
                                        // reused. Its count goes up by one and the text shows
                                        // count + 1. Toggling Topmost brings it to the front, and
                                        // the return ends the whole posted delegate.
                                        foreach (DialogWindow dw in DialogWindow.list_all_dialogWindow)
                                        {
                                            if (dw.IsLoaded && dw.m_type == 46 && dw.broker_acc == acc3)
                                            {
                                                dw.count += 1;
                                                dw.text3.Text = Func.GetResource("APPM.k991.1", "").ToString().Replace("[ACCOUNT]", acc3).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (dw.count + 1).ToString());
                                                dw.Topmost = false;
                                                dw.Topmost = true;
                                                dw.Activate();
                                                return;
                                            }
                                        }
                                        // Otherwise a new dialog is built. If setting Owner or the
                                        // start position throws, the catch centers the dialog,
                                        // shows it in the taskbar and gives it the login-window
                                        // title with the postfix.
                                        DialogWindow dialogWindow = new DialogWindow(46, true, "", acc3);
                                        try
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                dialogWindow.Owner = Application.Current.MainWindow;
                                            }
                                            // Under postfix '4' the dialog is centered on the
                                            // screen, even when it has an owner.
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialogWindow.ShowInTaskbar = true;
                                            dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                        }
                                        dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[ACCOUNT]", acc3).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                        // Under postfix '4' the dialog stays on top. In other
                                        // modes the main window is shown and activated first, so
                                        // the modal dialog appears over it.
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dialogWindow.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }
                                        // ShowDialog blocks this posted delegate until the dialog
                                        // closes. The posted work after it, and the break, wait
                                        // for the user.
                                        dialogWindow.ShowDialog();
                                        break;
                                    // TradesBlock notices always open a new dialog type 47, with
                                    // no reuse check. Its text gets the account and the Trades
                                    // value.
                                    case "TradeAlert_TradesBlock":
                                        DialogWindow dialogWindow3 = new DialogWindow(47);
                                        try
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                dialogWindow3.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                dialogWindow3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            dialogWindow3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialogWindow3.ShowInTaskbar = true;
                                            dialogWindow3.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                        }
                                        string account = dict_tradeAlertID[alertID].Account;
                                        account = account.Replace("ALL", "");
                                        dialogWindow3.text3.Text = dialogWindow3.text3.Text.Replace("[ACCOUNT]", account).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dialogWindow3.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }
                                        dialogWindow3.ShowDialog();
                                        break;
                                    // MaxQty notices apply only outside TW builds. They open
                                    // dialog type 71 and fill in just the account.
                                    case "TradeAlert_MaxQty":
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            DialogWindow dialogWindow7 = new DialogWindow(71);
                                            try
                                            {
                                                if (Application.Current.MainWindow.IsLoaded)
                                                {
                                                    dialogWindow7.Owner = Application.Current.MainWindow;
                                                }
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    dialogWindow7.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                dialogWindow7.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialogWindow7.ShowInTaskbar = true;
                                                dialogWindow7.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                            }
                                            string account7 = dict_tradeAlertID[alertID].Account;
                                            account7 = account7.Replace("ALL", "");
                                            dialogWindow7.text3.Text = dialogWindow7.text3.Text.Replace("[ACCOUNT]", account7);
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                dialogWindow7.Topmost = true;
                                            }
                                            else
                                            {
                                                Prop.MainWindow.Show();
                                                Prop.MainWindow.Activate();
                                            }
                                            dialogWindow7.ShowDialog();
                                        }
                                        break;
                                    // OCInterval notices take the value from the 'OCInterval' key
                                    // of the rule's Extend JSON. Missing or unreadable JSON leaves
                                    // the value blank in the tray message.
                                    case "TradeAlert_OCInterval":
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            string account9 = dict_tradeAlertID[alertID].Account;
                                            account9 = account9.Replace("ALL", "");
                                            string value = "";
                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["OCInterval"] != null)
                                                    {
                                                        value = jo["OCInterval"].ToString();
                                                    }
                                                }
                                                catch (Exception) { }
                                            }
                                            string msg_C_k99039 = Func.GetResource("APPM.k99039", "").ToString();
                                            msg_C_k99039 = msg_C_k99039.Replace("[ACCOUNT]", account9);
                                            msg_C_k99039 = msg_C_k99039.Replace("[VALUE]", value);
                                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), msg_C_k99039, "", "", "", false, 0, 0, "", "", "", "", true);
                                        }
                                        break;
                                    // PlaceCount notices read PlaceCount and PlaceInterval from
                                    // Extend. The interval shows as '1' when the key is missing.
                                    case "TradeAlert_PlaceCount":
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            string account10 = dict_tradeAlertID[alertID].Account;
                                            account10 = account10.Replace("ALL", "");
                                            string count = "";
                                            string interval = "1";
                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["PlaceCount"] != null)
                                                    {
                                                        count = jo["PlaceCount"].ToString();
                                                    }
                                                    if (jo["PlaceInterval"] != null)
                                                    {
                                                        interval = jo["PlaceInterval"].ToString();

                                                        // The interval is divided by 1000 with integer
                                                        // division and raised to at least 1. 2500 gives 2,
                                                        // 500 gives 0 and then 1, and non-numeric text
                                                        // parses as 0 and also gives 1.
                                                        int interval_sec = 0;
                                                        int.TryParse(interval, out interval_sec);
                                                        interval_sec = interval_sec / 1000;
                                                        if (interval_sec <= 0)
                                                        {
                                                            interval_sec = 1;
                                                        }

                                                        interval = interval_sec.ToString();
                                                    }
                                                }
                                                catch (Exception) { }
                                            }
                                            string msg_C_k99038 = Func.GetResource("APPM.k99038", "").ToString();
                                            msg_C_k99038 = msg_C_k99038.Replace("[ACCOUNT]", account10);
                                            msg_C_k99038 = msg_C_k99038.Replace("[VALUE]", count).Replace("[VALUE2]", interval);
                                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), msg_C_k99038, "", "", "", false, 0, 0, "", "", "", "", true);
                                        }
                                        break;
                                    // CancelCount notices follow the PlaceCount path with the
                                    // CancelCount and CancelInterval keys and their own resource
                                    // text. The same divide-by-1000 rule applies, so 3000 shows 3.
                                    case "TradeAlert_CancelCount":
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            string account11 = dict_tradeAlertID[alertID].Account;
                                            account11 = account11.Replace("ALL", "");
                                            string count = "";
                                            string interval = "1";
                                            if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
                                            {
                                                try
                                                {
                                                    JObject jo = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
                                                    if (jo["CancelCount"] != null)
                                                    {
                                                        count = jo["CancelCount"].ToString();
                                                    }
                                                    if (jo["CancelInterval"] != null)
                                                    {
                                                        interval = jo["CancelInterval"].ToString();

                                                        int interval_sec = 0;
                                                        int.TryParse(interval, out interval_sec);
                                                        interval_sec = interval_sec / 1000;
                                                        if (interval_sec <= 0)
                                                        {
                                                            interval_sec = 1;
                                                        }

                                                        interval = interval_sec.ToString();
                                                    }
                                                }
                                                catch (Exception) { }
                                            }
                                            string msg_C_k99038 = Func.GetResource("APPM.k99062", "").ToString();
                                            msg_C_k99038 = msg_C_k99038.Replace("[ACCOUNT]", account11);
                                            msg_C_k99038 = msg_C_k99038.Replace("[VALUE]", count).Replace("[VALUE2]", interval);
                                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), msg_C_k99038, "", "", "", false, 0, 0, "", "", "", "", true);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else if (dict_orderSecurityID.ContainsKey(alertID))
                            {
                                // Order-security notices switch on the item's UserKey. Only
                                // TradeAlert_OpenLimit shows anything.
                                switch (dict_orderSecurityID[alertID].UserKey)
                                {
                                    // OpenLimit notices open dialog type 44 with the account and
                                    // the item's OpenLimit value. The owner, position and
                                    // main-window steps are the same as for the trade-alert
                                    // dialogs.
                                    case "TradeAlert_OpenLimit":
                                        DialogWindow dialogWindow8 = new DialogWindow(44);
                                        try
                                        {
                                            if (Application.Current.MainWindow.IsLoaded)
                                            {
                                                dialogWindow8.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                dialogWindow8.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            dialogWindow8.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialogWindow8.ShowInTaskbar = true;
                                            dialogWindow8.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                                        }
                                        string account8 = dict_orderSecurityID[alertID].Account;
                                        account8 = account8.Replace("ALL", "");
                                        dialogWindow8.text3.Text = dialogWindow8.text3.Text.Replace("[ACCOUNT]", account8).Replace("[VALUE]", dict_orderSecurityID[alertID].OpenLimit.ToString());
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dialogWindow8.Topmost = true;
                                        }
                                        else
                                        {
                                            Prop.MainWindow.Show();
                                            Prop.MainWindow.Activate();
                                        }
                                        dialogWindow8.ShowDialog();
                                        break;
                                    case "TradeAlert_OcDelayTime":
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles one status event for an investor under one or more comma-joined broker IDs. It
        /// updates the status maps, saves the last broker, publishes App_TradeAccountUpdate, and
        /// posts the UI work that moves the account between panels or connection grids and reloads
        /// its sub-accounts.
        /// </summary>
        private void TradeAccountAPI_OnTradeStatus(String BrokerID, String InventorID, String InventorName, int Status)
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status);
            try
            {
                // BrokerID 'tradecc' is not treated as an account. InventorID 'S', 'F' or 'O'
                // picks which MainContent counter takes Status, any other ID is ignored, and the
                // event ends here.
                if (BrokerID == "tradecc")
                {
                    switch (InventorID)
                    {
                        case "S":
                            MainContent.trade_count_s = Status;
                            break;
                        case "F":
                            MainContent.trade_count_f = Status;
                            break;
                        case "O":
                            MainContent.trade_count_o = Status;
                            break;
                    }
                    return;
                }

                // Events with an empty BrokerID or InventorID end after the log line, with no
                // tables touched.
                if (BrokerID == "" || InventorID == "")
                {
                    return;
                }
                // Set only in the UseLastBrokerID '0' branch below. It later blanks the row's
                // SelectBrokerID.
                bool need_clear_select_brokerid = false;
                string UseLastBrokerID = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false);
                // With UseLastBrokerID '0' the status is tracked per broker group. The first part
                // of a combined ID, or the whole ID, goes through GetBrokerGroup and falls back to
                // the raw ID when the group is empty.
                if (UseLastBrokerID == "0")
                {
                    string group = "";
                    if (BrokerID.IndexOf(",") > 0)
                    {
                        group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
                        if (group == "")
                        {
                            group = BrokerID.Split(',')[0];
                        }
                    }
                    else
                    {
                        group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                        if (group == "")
                        {
                            group = BrokerID;
                        }
                    }
                    // A move from 1 or 2 to 0 for the same group and investor sets the flag. Any
                    // other move leaves it false.
                    if (dict_brokerGroupAcc_status.ContainsKey(group + "-" + InventorID))
                    {
                        if (dict_brokerGroupAcc_status[group + "-" + InventorID] == 2 || dict_brokerGroupAcc_status[group + "-" + InventorID] == 1)
                        {
                            if (Status == 0)
                            {
                                need_clear_select_brokerid = true;
                            }
                        }
                    }
                    // The status is stored after the comparison, so the next event compares
                    // against this one.
                    dict_brokerGroupAcc_status[group + "-" + InventorID] = Status;
                }

                // Any status other than 2 removes the key for each comma-separated part and for
                // the full string. For BrokerID "A,B" and InventorID "123", it clears "A-123",
                // "B-123" and "A,B-123".
                if (Status != 2)
                {
                    String[] tmp = BrokerID.Split(',');
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        if (dict_mainBrokerAcc_status.ContainsKey(tmp[i] + "-" + InventorID))
                        {
                            dict_mainBrokerAcc_status.Remove(tmp[i] + "-" + InventorID);
                        }
                    }
                    dict_mainBrokerAcc_status.Remove(BrokerID + "-" + InventorID);
                }
                else
                {
                    // A status 2 repeated for a key already at 2 is treated as a refresh. Only the
                    // matching connection row's AutoLogin is re-read, and the method returns
                    // before settlement, publishing and every UI step.
                    if (dict_mainBrokerAcc_status.ContainsKey(BrokerID + "-" + InventorID) &&
                        dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] == Status)
                    {
                        if (dict_conn.ContainsKey(BrokerID + "," + InventorID))
                        {
                            // AutoLogin is fetched on its own thread. The early return does not
                            // wait for it.
                            new Thread(new ThreadStart(delegate ()
                            {
                                try
                                {
                                    String brokerIDs = dict_conn[BrokerID + "," + InventorID].SelectBrokerID;
                                    if (string.IsNullOrEmpty(brokerIDs))
                                    {
                                        brokerIDs = dict_conn[BrokerID + "," + InventorID].BrokerID.Split(',')[0];
                                    }
                                    dict_conn[BrokerID + "," + InventorID].AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs, dict_conn[BrokerID + "," + InventorID].InventorID);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })).Start();
                        }
                        return;
                    }
                    dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] = Status;
                }

                if (Status == 2)
                {
                    // On status 2, an account listed in DontShowSettlementMsg.txt gets a
                    // CTP_SETTLEMENT topic sent with 'BrokerID-InventorID,OK' and lParam 0.
                    if (MainContent.list_autoCheckSettlement_account.Contains(BrokerID + "-" + InventorID))
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + InventorID + ",OK");
                        object obj = "";
                        MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, BrokerID + "-" + InventorID + ",OK", ref obj);
                    }
                    // With UseLastBrokerID '0', the map is emptied instead of saved. Otherwise
                    // this investor's broker is recorded and the whole file is rewritten.
                    if (UseLastBrokerID == "0")
                    {
                        dict_last_acc_broker.Clear();
                    }
                    else
                    {
                        dict_last_acc_broker[InventorID] = BrokerID;
                        SaveLastBroker();
                    }
                }

                try
                {
                    // Every event that gets this far is published as a one-element JSON array,
                    // whatever its status. Broker 'A', investor '123' and status 2 give
                    // [{"BrokerID":"A","InventorID":"123","InventorName":"…","Status":2}].
                    JArray ja = new JArray();
                    JObject jo = new JObject();
                    jo["BrokerID"] = BrokerID;
                    jo["InventorID"] = InventorID;
                    jo["InventorName"] = InventorName;
                    jo["Status"] = Status;
                    ja.Add(jo);

                    string data = ja.ToString(Formatting.None);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "send topic App_TradeAccountUpdate " + 1 + " " + data);
                    object recev = "";
                    // The publish result in recev is not read, and a failure is logged without
                    // stopping the UI update.
                    MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 1, data, ref recev);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Panel, dialog and grid work is posted at Background priority. It runs after the
                // maps above are already updated.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate()
                {
                    try
                    {
                        string[] bIDs = BrokerID.Split(',');

                        // Status 0 closes any open password-change window for each broker part and
                        // drops it from the map. Errors here are ignored.
                        if (Status == 0)
                        {
                            try
                            {
                                foreach (string bID in bIDs)
                                {
                                    string bID_acct = bID + "-" + InventorID;
                                    if (MainContent.dict_changePwd_win.ContainsKey(bID_acct))
                                    {
                                        MainContent.dict_changePwd_win[bID_acct].Close();
                                        MainContent.dict_changePwd_win.Remove(bID_acct);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPI_OnTradeStatus] close first need change password window broker_acc=" + bID_acct);
                                    }
                                }
                            }
                            catch (Exception) { }
                        }

                        // A combined ID handles binding and window cleanup per part. A single ID
                        // does the same with the whole BrokerID.
                        if (bIDs.Length > 1)
                        {
                            // For status 2 every bound part is removed, and one
                            // BindingTradeAccountResult is sent per bound part. With two bound
                            // parts, two messages go out.
                            if (Status == 2)
                            {
                                foreach (string bID in bIDs)
                                {
                                    if (dict_binding_account_status.ContainsKey(bID + "-" + InventorID))
                                    {
                                        dict_binding_account_status.Remove(bID + "-" + InventorID);
                                        Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, Status, "BindingTradeAccountResult");
                                    }
                                }
                            }
                            else
                            {
                                // For other statuses a bound part sends a result only when its
                                // stored status changes, and it is removed on 0.
                                bool hasBinding = false;
                                foreach (string bID in bIDs)
                                {
                                    if (dict_binding_account_status.ContainsKey(bID + "-" + InventorID))
                                    {
                                        hasBinding = true;
                                        if (dict_binding_account_status[bID + "-" + InventorID] != Status)
                                        {
                                            dict_binding_account_status[bID + "-" + InventorID] = Status;
                                            Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, Status, "BindingTradeAccountResult");
                                        }
                                        if (Status == 0)
                                        {
                                            dict_binding_account_status.Remove(bID + "-" + InventorID);
                                        }
                                    }
                                }
                                // If any part was bound, the event ends here. The account lists,
                                // rows and sub-account tables are left as they were.
                                if (hasBinding)
                                {
                                    return;
                                }
                                else if (Status == 0)
                                {
                                    // Status 0 with no binding resets the single-broker account
                                    // lines. Keys 'A,123' and 'B,123' get empty lists in
                                    // hash_trade_account.
                                    foreach (string bID in bIDs)
                                    {
                                        List<string> keys_tmp = new List<string>(hash_trade_account.Keys.Cast<string>());
                                        foreach (string bid in keys_tmp)
                                        {
                                            if (bid == bID + "," + InventorID)
                                            {
                                                List<string> list = new List<string>();
                                                hash_trade_account[bid] = list;
                                                if (list.Count > 0)
                                                {
                                                    Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, null, "UpdateBrokerName");
                                                }
                                            }
                                        }
                                        // The same reset is applied to the name-extended keys in
                                        // hash_trade_account2, such as 'A,123,Name'.
                                        keys_tmp = new List<string>(hash_trade_account2.Keys.Cast<string>());
                                        foreach (string bid in keys_tmp)
                                        {
                                            if (bid == bID + "," + InventorID + "," + InventorName)
                                            {
                                                List<string> list = new List<string>();
                                                hash_trade_account2[bid] = list;
                                            }
                                        }
                                    }
                                    // Authentication windows of both kinds open for
                                    // 'part-InventorID' are closed. They stay in their dict_win
                                    // maps as far as this code goes.
                                    foreach (string bID in bIDs)
                                    {
                                        try
                                        {
                                            List<string> keys_tmp = new List<string>(AuthenticationTwoStepWindow.dict_win.Keys);
                                            foreach (string bid in keys_tmp)
                                            {
                                                if (bid == bID + "-" + InventorID)
                                                {
                                                    AuthenticationTwoStepWindow.dict_win[bid].Close();
                                                }
                                            }
                                            keys_tmp = new List<string>(AuthenticationWindow.dict_win.Keys);
                                            foreach (string bid in keys_tmp)
                                            {
                                                if (bid == bID + "-" + InventorID)
                                                {
                                                    AuthenticationWindow.dict_win[bid].Close();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-ID binding follows the same rules as the combined case, with
                            // one key.
                            if (Status == 2)
                            {
                                if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
                                {
                                    dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                    Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, Status, "BindingTradeAccountResult");
                                }
                            }
                            else
                            {
                                // A bound single ID ends the event here for statuses other than 2,
                                // after any result message.
                                bool hasBinding = false;
                                if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID))
                                {
                                    hasBinding = true;
                                    if (dict_binding_account_status[BrokerID + "-" + InventorID] != Status)
                                    {
                                        dict_binding_account_status[BrokerID + "-" + InventorID] = Status;
                                        Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, Status, "BindingTradeAccountResult");
                                    }
                                    if (Status == 0)
                                    {
                                        dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                    }
                                }
                                if (hasBinding)
                                {
                                    return;
                                }
                            }
                            // Status 0 closes the investor's authentication windows for this
                            // BrokerID, whether or not a binding entry existed.
                            if (Status == 0)
                            {
                                try
                                {
                                    List<string> keys_tmp = new List<string>(AuthenticationTwoStepWindow.dict_win.Keys);
                                    foreach (string bid in keys_tmp)
                                    {
                                        if (bid == BrokerID + "-" + InventorID)
                                        {
                                            AuthenticationTwoStepWindow.dict_win[bid].Close();
                                        }
                                    }
                                    keys_tmp = new List<string>(AuthenticationWindow.dict_win.Keys);
                                    foreach (string bid in keys_tmp)
                                    {
                                        if (bid == BrokerID + "-" + InventorID)
                                        {
                                            AuthenticationWindow.dict_win[bid].Close();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }

                        // Status -1 removes the account's row and ends the handler. Under postfix
                        // '4' the row leaves both connection lists; otherwise the item leaves both
                        // panels. Dictionary entries are kept.
                        if (Status == -1)
                        {
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                foreach (ConnectionData connItem in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList())
                                {
                                    // The match uses BrokerID.Contains with the row's broker, so
                                    // event 'A,B' matches a row for 'A'. Only the first match in
                                    // each list is removed.
                                    if (BrokerID.Contains(connItem.BrokerID) && InventorID == connItem.InventorID)
                                    {
                                        ConnectionWindow.connDatas.Remove(connItem);
                                        break;
                                    }
                                }
                                foreach (ConnectionData connItem in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList())
                                {
                                    if (BrokerID.Contains(connItem.BrokerID) && InventorID == connItem.InventorID)
                                    {
                                        ConnectionWindow.connDatas_login.Remove(connItem);
                                        break;
                                    }
                                }
                                ConnectionWindow.self.UpdateDataGridHeight();
                            }
                            else
                            {
                                foreach (AccountListItem item in stackPanel1.Children.Cast<AccountListItem>().ToList())
                                {
                                    if (BrokerID.Contains(item.brokerID) && InventorID == item.account)
                                    {
                                        stackPanel1.Children.Remove(item);
                                        break;
                                    }
                                }
                                foreach (AccountListItem item in stackPanel2.Children.Cast<AccountListItem>().ToList())
                                {
                                    if (BrokerID.Contains(item.brokerID) && InventorID == item.account)
                                    {
                                        stackPanel2.Children.Remove(item);
                                        break;
                                    }
                                }
                            }
                            return;
                        }

                        // There are three cases. A known key updates its item. A combined ID whose
                        // part is known links that item under the new key and updates it. Anything
                        // else builds a new item.
                        AccountListItem accItem = null;
                        ConnectionData connectionData = null;
                        // A known key keeps its item and takes the event's BrokerID, which for a
                        // shared item may be a combined ID.
                        if (dict_account.ContainsKey(BrokerID + "," + InventorID))
                        {
                            accItem = dict_account[BrokerID + "," + InventorID];
                            accItem.brokerID = BrokerID;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                // Under postfix '4' the row is read from dict_conn under the same
                                // key as the item.
                                connectionData = dict_conn[BrokerID + "," + InventorID];
                                connectionData.BrokerID = BrokerID;
                                if (need_clear_select_brokerid)
                                {
                                    connectionData.SelectBrokerID = "";
                                }
                            }
                            // An adapter starting with 'AlgoTradeSIM' makes the account
                            // undeletable and records it in MainContent.sim_broker. The lookup
                            // uses the whole BrokerID as its key.
                            if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM"))
                            {
                                MainContent.sim_broker = accItem.brokerID;
                                // The member query runs only when MainContent.canQueryPermission
                                // is set, QueryAddress is empty and sim_broker is set.
                                if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                {
                                    object recev = "";
                                    MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref recev);
                                    Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                }
                                accItem.canDelete = false;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.CanDelete = false;
                                }
                            }
                            else
                            {
                                accItem.canDelete = true;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.CanDelete = true;
                                }
                            }
                            // Names are joined per part, with unnamed parts shown raw. The result
                            // goes to the list item and to AccountInfoPage.
                            string names = "";
                            for (int i = 0; i < bIDs.Length; i++)
                            {
                                if (dict_broker_name.ContainsKey(bIDs[i]))
                                {
                                    if (names.Length > 0)
                                    {
                                        names += ",";
                                    }
                                    names += dict_broker_name[bIDs[i]];
                                }
                                else
                                {
                                    if (names.Length > 0)
                                    {
                                        names += ",";
                                    }
                                    names += bIDs[i];
                                }
                            }
                            accItem.brokerName = names;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                connectionData.BrokerName = GetDisplayBrokerName(connectionData);
                            }
                            // Under postfix '4' the row takes the status and a fresh AutoLogin
                            // read, using SelectBrokerID or else the first part of BrokerID.
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                connectionData.Status = Status;
                                string brokerIDs_ = connectionData.SelectBrokerID;
                                if (string.IsNullOrEmpty(brokerIDs_))
                                {
                                    brokerIDs_ = connectionData.BrokerID.Split(',')[0];
                                }
                                connectionData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID);
                                // A row goes into connDatas_login for status 1 or 2 and into
                                // connDatas otherwise, but only when it is in neither list yet.
                                // Rows already listed stay where they are here.
                                if (!ConnectionWindow.connDatas_login.Contains(connectionData) && !ConnectionWindow.connDatas.Contains(connectionData))
                                {
                                    if (Status == 1 || Status == 2)
                                    {
                                        if (!ConnectionWindow.connDatas_login.Contains(connectionData))
                                        {
                                            ConnectionWindow.connDatas_login.Add(connectionData);
                                        }
                                    }
                                    else
                                    {
                                        if (!ConnectionWindow.connDatas.Contains(connectionData))
                                        {
                                            ConnectionWindow.connDatas.Add(connectionData);
                                        }
                                    }
                                }
                                ConnectionWindow.self.UpdateDataGridHeight();
                                // AutoCheckSettlement is 1 only when 'BrokerID-InventorID' is in
                                // the settlement list read at connect time.
                                if (MainContent.list_autoCheckSettlement_account.Contains(connectionData.BrokerID + "-" + connectionData.InventorID))
                                {
                                    connectionData.AutoCheckSettlement = 1;
                                }
                                else
                                {
                                    connectionData.AutoCheckSettlement = 0;
                                }

                                // In JALRELOR mode, reaching status 2 turns auto-login on for the
                                // selected broker, or for the first part when none is selected.
                                // The setting is written only when it is not already 1.
                                if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) &&
                                    Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID) != 1)
                                {
                                    MainContent.TradeAccountAPI.SetAutoLogin(brokerIDs_, connectionData.InventorID, 1);
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + brokerIDs_ + " InventorID=" + connectionData.InventorID + " AutoLogin=" + 1);
                                }
                            }
                            else
                            {
                                // Without postfix '4', status 2 moves the item to stackPanel1 and
                                // 0 or 1 moves it to stackPanel2, through AddToAccountList so the
                                // sorted order holds. Other statuses only store the value.
                                accItem.status = Status;
                                if (Status == 2)
                                {
                                    if (stackPanel2.Children.Contains(accItem))
                                    {
                                        stackPanel2.Children.Remove(accItem);
                                    }
                                    if (!stackPanel1.Children.Contains(accItem))
                                    {
                                        AddToAccountList(accItem);
                                    }
                                }
                                else if (Status == 0 || Status == 1)
                                {
                                    if (stackPanel1.Children.Contains(accItem))
                                    {
                                        stackPanel1.Children.Remove(accItem);
                                    }
                                    if (!stackPanel2.Children.Contains(accItem))
                                    {
                                        AddToAccountList(accItem);
                                    }
                                }
                                // JALRELOR mode turns on auto-login at status 2 using the item's
                                // own broker and account, and writes it only when it is not
                                // already 1.
                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                {
                                    if (Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account) != 1)
                                    {
                                        MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
                                    }
                                }
                            }

                            // GetAccount with index -1 and a null item returns the sub-account
                            // count. Each index is then read into one reused AccountItem, so
                            // values taken from it after the loop are those of the last
                            // sub-account.
                            List<string> list_AccountItem = new List<string>();
                            AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                            // A zero count leaves the loop empty. The account lines become an
                            // empty list and the sub-account map keeps its old entry.
                            int count_ = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                            List<string> list_bID_acc = new List<string>();
                            bool need_change_password = false;
                            for (int i = 0; i < count_; i++)
                            {
                                MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, accountItem);
                                dict_account_inventorID[accountItem.Account] = InventorID;
                                // BrokerType is overwritten on each pass, so the last sub-account
                                // read decides the item's BrokerType.
                                accItem.BrokerType = accountItem.BrokerType;
                                string level = accountItem.GetItemData("Level");
                                list_AccountItem.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID));
                                dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType + " Level=" + level);

                                // Each sub-account at status 2 triggers three GeneralQuery calls
                                // keyed 'BrokerID-Account', but only when the quote service object
                                // exists.
                                if (accountItem.Status == 2 && MainContent.QuoteAPI != null)
                                {
                                    string broker_account = accountItem.BrokerID + "-" + accountItem.Account;
                                    int status = 0;
                                    MainContent.QuoteAPI.GeneralQuery(status, "QueryExecEtfOptExercise", "", 1, broker_account);
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + broker_account);
                                    MainContent.QuoteAPI.GeneralQuery(status, "QueryHoldPrompt", "", 1, broker_account);
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + broker_account);
                                    MainContent.QuoteAPI.GeneralQuery(status, "QueryCoverShortage", "", 1, broker_account);
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + broker_account);
                                }

                                // For TORTEZO systems, only the first sub-account of a status-2
                                // event decides NeedTradePassword. The flag set on the next line
                                // stops later sub-accounts in the same event from asking again.
                                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
                                {
                                    if (Status == 2 && !need_change_password)
                                    {
                                        need_change_password = true;

                                        MainContent.NeedTradePassword = accountItem.GetItemData("NeedTradePassword");

                                        if (MainContent.NeedTradePassword == "1")
                                        {
                                            MainContent.GetTradePassword();
                                            if (MainContent.TradePassword == "")
                                            {
                                                MainContent.NeedTradePassword_BrokerAcc = accountItem.BrokerID + "-" + accountItem.Account;
                                                MainContent.ShowTradePasswordWindow(accountItem.BrokerID + "-" + accountItem.Account);
                                            }
                                        }
                                    }
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.BrokerType = accountItem.BrokerType;
                                    // AccountType collects each sub-account type once, using a
                                    // substring test. Types 'F' then 'S' give 'FS', and a type
                                    // already inside the string is not added again.
                                    if (!connectionData.AccountType.Contains(accountItem.AccountType))
                                    {
                                        connectionData.AccountType += accountItem.AccountType;
                                    }
                                    if (level != "")
                                    {
                                        connectionData.Level = level;
                                    }
                                }
                                list_bID_acc.Add(accountItem.BrokerID + "-" + accountItem.Account);
                                // The status key uses the group and InventorID, not the
                                // sub-account. With several sub-accounts in one group, the last
                                // one read sets the value.
                                string group = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                dict_broker_group[accountItem.BrokerID] = group;
                                dict_subBrokerAcc_status[group + "-" + InventorID] = accountItem.Status;
                                // A show name is set only the first time a 'Group-Account' key
                                // appears. RiskSetting.self.Reload runs when that key is one of
                                // the watched accounts.
                                if (!dict_showName.ContainsKey(group + "-" + accountItem.Account))
                                {
                                    dict_showName[group + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";
                                    if (list_tradeAlertAccount.Contains(group + "-" + accountItem.Account))
                                    {
                                        RiskSetting.self.Reload();
                                    }
                                }
                            }
                            // Both account tables get the same list object. UpdateBrokerName is
                            // only broadcast when at least one sub-account was read.
                            hash_trade_account[BrokerID + "," + InventorID] = list_AccountItem;
                            hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list_AccountItem;
                            if (list_AccountItem.Count > 0)
                            {
                                Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, null, "UpdateBrokerName");
                            }
                            // Sub-accounts replace the stored list. With none, status 0 sets each
                            // part's group status to 0, and other statuses change nothing.
                            if (list_bID_acc.Count > 0)
                            {
                                dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_bID_acc;
                            }
                            else if (Status == 0)
                            {
                                if (bIDs.Length > 1)
                                {
                                    foreach (string bid in bIDs)
                                    {
                                        string group = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
                                        dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                    }
                                }
                                else
                                {
                                    string group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                    dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                }
                            }

                            // AccountInfoPage refreshes only when it is showing this exact item.
                            // It gets the BrokerType of the last sub-account read.
                            if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem)
                            {
                                AccountInfoPage.self.status = Status;
                                AccountInfoPage.self.brokerID = BrokerID;
                                AccountInfoPage.self.brokerName = names;
                                AccountInfoPage.self.BrokerType = accountItem.BrokerType;
                                AccountInfoPage.self.UpdateAccountInfo(false);
                            }
                            if (TradeAccountGroupModify.self != null)
                            {
                                TradeAccountGroupModify.self.UpdateAccountInfo();
                            }
                        }
                        else
                        {
                            // A combined ID looks for an item already stored under one of its
                            // parts. The first part found supplies the item and, under postfix
                            // '4', the row.
                            if (bIDs.Length > 1)
                            {
                                for (int i = 0; i < bIDs.Length; i++)
                                {
                                    if (dict_account.ContainsKey(bIDs[i] + "," + InventorID))
                                    {
                                        accItem = dict_account[bIDs[i] + "," + InventorID];
                                        // The found item and row are filed under the combined key
                                        // and under every part key that is missing. Parts that
                                        // already had their own item keep it.
                                        dict_account[BrokerID + "," + InventorID] = accItem;
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            connectionData = dict_conn[bIDs[i] + "," + InventorID];
                                            dict_conn[BrokerID + "," + InventorID] = connectionData;
                                            if (need_clear_select_brokerid)
                                            {
                                                connectionData.SelectBrokerID = "";
                                            }
                                        }
                                        for (int j = 0; j < bIDs.Length; j++)
                                        {
                                            if (!dict_account.ContainsKey(bIDs[j] + "," + InventorID))
                                            {
                                                dict_account[bIDs[j] + "," + InventorID] = accItem;
                                                if (MainContent.MainWindowPostfix == "4")
                                                {
                                                    dict_conn[bIDs[j] + "," + InventorID] = connectionData;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }

                            // Names are built before the new-or-linked split because both branches
                            // show them.
                            string names = "";
                            for (int i = 0; i < bIDs.Length; i++)
                            {
                                if (dict_broker_name.ContainsKey(bIDs[i]))
                                {
                                    if (names.Length > 0)
                                    {
                                        names += ",";
                                    }
                                    names += dict_broker_name[bIDs[i]];
                                }
                                else
                                {
                                    if (names.Length > 0)
                                    {
                                        names += ",";
                                    }
                                    names += bIDs[i];
                                }
                            }

                            // No item was found under the key or any part, so a new one is built
                            // with the event's IDs, name list and InventorName.
                            if (accItem == null)
                            {
                                accItem = new AccountListItem();
                                accItem.brokerID = BrokerID;
                                accItem.brokerName = names;
                                accItem.account = InventorID;
                                accItem.accountName = InventorName;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    // Under postfix '4' a row is built at the same time.
                                    // AccountStatus is read only here, so an existing row keeps
                                    // the AccountStatus it was built with.
                                    connectionData = new ConnectionData(BrokerID, InventorID, InventorName, Status);
                                    string brokerIDs_ = connectionData.SelectBrokerID;
                                    if (string.IsNullOrEmpty(brokerIDs_))
                                    {
                                        brokerIDs_ = connectionData.BrokerID.Split(',')[0];
                                    }
                                    connectionData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID);
                                    if (MainContent.list_autoCheckSettlement_account.Contains(connectionData.BrokerID + "-" + connectionData.InventorID))
                                    {
                                        connectionData.AutoCheckSettlement = 1;
                                    }
                                    else
                                    {
                                        connectionData.AutoCheckSettlement = 0;
                                    }

                                    connectionData.BrokerName = GetDisplayBrokerName(connectionData);
                                    // AccountStatus uses SelectBrokerID when set and otherwise the
                                    // first broker part. A fresh row built from these arguments
                                    // most likely uses the first part.
                                    connectionData.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(brokerIDs_, connectionData.InventorID);
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "AccountStatus=" + connectionData.AccountStatus + " BrokerID=" + brokerIDs_ + " InventorID=" + connectionData.InventorID);
                                }
                                if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM"))
                                {
                                    MainContent.sim_broker = accItem.brokerID;
                                    if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                    {
                                        object recev = "";
                                        MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref recev);
                                        Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                    }
                                    accItem.canDelete = false;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.CanDelete = false;
                                    }
                                }
                                else
                                {
                                    accItem.canDelete = true;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.CanDelete = true;
                                    }
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.Status = Status;
                                    string brokerIDs_ = connectionData.SelectBrokerID;
                                    if (string.IsNullOrEmpty(brokerIDs_))
                                    {
                                        brokerIDs_ = connectionData.BrokerID.Split(',')[0];
                                    }
                                    connectionData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID);

                                    // A new row goes into connDatas_login for status 1 or 2 and
                                    // into connDatas otherwise. The grid height is refreshed right
                                    // away only for the login list.
                                    if (!ConnectionWindow.connDatas_login.Contains(connectionData) && !ConnectionWindow.connDatas.Contains(connectionData))
                                    {
                                        if (Status == 1 || Status == 2)
                                        {
                                            if (!ConnectionWindow.connDatas_login.Contains(connectionData))
                                            {
                                                ConnectionWindow.connDatas_login.Add(connectionData);
                                            }
                                            ConnectionWindow.self.UpdateDataGridHeight();
                                        }
                                        else
                                        {
                                            if (!ConnectionWindow.connDatas.Contains(connectionData))
                                            {
                                                ConnectionWindow.connDatas.Add(connectionData);
                                            }
                                        }
                                    }
                                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) &&
                                        Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID) != 1)
                                    {
                                        MainContent.TradeAccountAPI.SetAutoLogin(brokerIDs_, connectionData.InventorID, 1);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + brokerIDs_ + " InventorID=" + connectionData.InventorID + " AutoLogin=" + 1);
                                    }
                                }
                                else
                                {
                                    // Without postfix '4', a new item at status 0, 1 or 2 is
                                    // placed with AddToAccountList. Any other status stores the
                                    // item in dict_account but shows it in neither panel.
                                    if (Status == 2)
                                    {
                                        accItem.status = Status;
                                        AddToAccountList(accItem);
                                    }
                                    else if (Status == 0 || Status == 1)
                                    {
                                        accItem.status = Status;
                                        AddToAccountList(accItem);
                                    }
                                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                    {
                                        if (Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account) != 1)
                                        {
                                            MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
                                        }
                                    }
                                }

                                // Sub-accounts of the new item are loaded the same way as for a
                                // known key. The item is filed in dict_account only after this
                                // loop.
                                List<string> list_AccountItem = new List<string>();
                                AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                                int count_ = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                List<string> list_bID_acc = new List<string>();
                                bool need_change_password = false;
                                for (int i = 0; i < count_; i++)
                                {
                                    MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, accountItem);
                                    dict_account_inventorID[accountItem.Account] = InventorID;
                                    accItem.BrokerType = accountItem.BrokerType;
                                    string level = accountItem.GetItemData("Level");
                                    list_AccountItem.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID, accountItem.BrokerID));
                                    dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType + " Level=" + level);

                                    if (accountItem.Status == 2 && MainContent.QuoteAPI != null)
                                    {
                                        string broker_account = accountItem.BrokerID + "-" + accountItem.Account;
                                        int status = 0;
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryExecEtfOptExercise", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + broker_account);
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryHoldPrompt", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + broker_account);
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryCoverShortage", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + broker_account);
                                    }
                                    if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
                                    {
                                        if (Status == 2 && !need_change_password)
                                        {
                                            need_change_password = true;

                                            MainContent.NeedTradePassword = accountItem.GetItemData("NeedTradePassword");

                                            // On this path NeedTradePassword_BrokerAcc is set
                                            // whenever NeedTradePassword is '1', before the
                                            // empty-password check. The known-key path sets it
                                            // only when the password is empty.
                                            if (MainContent.NeedTradePassword == "1")
                                            {
                                                MainContent.GetTradePassword();
                                                MainContent.NeedTradePassword_BrokerAcc = accountItem.BrokerID + "-" + accountItem.Account;
                                                if (MainContent.TradePassword == "")
                                                {
                                                    MainContent.ShowTradePasswordWindow(accountItem.BrokerID + "-" + accountItem.Account);
                                                }
                                            }
                                        }
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.BrokerType = accountItem.BrokerType;
                                        if (!connectionData.AccountType.Contains(accountItem.AccountType))
                                        {
                                            connectionData.AccountType += accountItem.AccountType;
                                        }
                                        if (level != "")
                                        {
                                            connectionData.Level = level;
                                        }
                                    }
                                    list_bID_acc.Add(accountItem.BrokerID + "-" + accountItem.Account);
                                    string group = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                    dict_broker_group[accountItem.BrokerID] = group;
                                    dict_subBrokerAcc_status[group + "-" + InventorID] = accountItem.Status;
                                    if (!dict_showName.ContainsKey(group + "-" + accountItem.Account))
                                    {
                                        dict_showName[group + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";
                                        if (list_tradeAlertAccount.Contains(group + "-" + accountItem.Account))
                                        {
                                            RiskSetting.self.Reload();
                                        }
                                    }
                                }
                                hash_trade_account[BrokerID + "," + InventorID] = list_AccountItem;
                                hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list_AccountItem;
                                if (list_AccountItem.Count > 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, null, "UpdateBrokerName");
                                }
                                if (list_bID_acc.Count > 0)
                                {
                                    dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_bID_acc;
                                }
                                else if (Status == 0)
                                {
                                    if (bIDs.Length > 1)
                                    {
                                        foreach (string bid in bIDs)
                                        {
                                            string group = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
                                            dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                        }
                                    }
                                    else
                                    {
                                        string group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                        dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                    }
                                }

                                // Filing happens last, so another event handled before this point
                                // would not find the item yet. Posted delegates run one at a time
                                // on the dispatcher.
                                dict_account[BrokerID + "," + InventorID] = accItem;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    dict_conn[BrokerID + "," + InventorID] = connectionData;
                                }
                            }
                            else
                            {
                                // A linked item takes the combined ID and its names. Under postfix
                                // '4' the row's display name is recomputed from the new ID.
                                accItem.brokerID = BrokerID;
                                accItem.brokerName = names;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.BrokerID = BrokerID;
                                    connectionData.BrokerName = GetDisplayBrokerName(connectionData);
                                }
                                if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM"))
                                {
                                    MainContent.sim_broker = accItem.brokerID;
                                    if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                    {
                                        object recev = "";
                                        MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref recev);
                                        Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff"));
                                    }
                                    accItem.canDelete = false;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.CanDelete = false;
                                    }
                                }
                                else
                                {
                                    accItem.canDelete = true;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.CanDelete = true;
                                    }
                                }
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    connectionData.Status = Status;
                                    string brokerIDs_ = connectionData.SelectBrokerID;
                                    if (string.IsNullOrEmpty(brokerIDs_))
                                    {
                                        brokerIDs_ = connectionData.BrokerID.Split(',')[0];
                                    }
                                    connectionData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID);
                                    if (!ConnectionWindow.connDatas_login.Contains(connectionData) && !ConnectionWindow.connDatas.Contains(connectionData))
                                    {
                                        if (Status == 1 || Status == 2)
                                        {
                                            if (!ConnectionWindow.connDatas_login.Contains(connectionData))
                                            {
                                                ConnectionWindow.connDatas_login.Add(connectionData);
                                            }
                                            ConnectionWindow.self.UpdateDataGridHeight();
                                        }
                                        else
                                        {
                                            if (!ConnectionWindow.connDatas.Contains(connectionData))
                                            {
                                                ConnectionWindow.connDatas.Add(connectionData);
                                            }
                                        }
                                    }
                                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) &&
                                        Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(brokerIDs_, connectionData.InventorID) != 1)
                                    {
                                        MainContent.TradeAccountAPI.SetAutoLogin(brokerIDs_, connectionData.InventorID, 1);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + brokerIDs_ + " InventorID=" + connectionData.InventorID + " AutoLogin=" + 1);
                                    }
                                }
                                else
                                {
                                    // Status 2 re-sorts the item only if it is in stackPanel2, and
                                    // 0 or 1 only if it is in stackPanel1. An item in neither
                                    // panel stays hidden.
                                    if (Status == 2)
                                    {
                                        accItem.status = Status;
                                        if (stackPanel2.Children.Contains(accItem))
                                        {
                                            stackPanel2.Children.Remove(accItem);
                                            AddToAccountList(accItem);
                                        }
                                    }
                                    else if (Status == 0 || Status == 1)
                                    {
                                        accItem.status = Status;
                                        if (stackPanel1.Children.Contains(accItem))
                                        {
                                            stackPanel1.Children.Remove(accItem);
                                            AddToAccountList(accItem);
                                        }
                                    }
                                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                    {
                                        if (Status == 2 && MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account) != 1)
                                        {
                                            MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
                                        }
                                    }
                                }

                                // This reload has no NeedTradePassword step, so a linked item
                                // never opens the trade-password window here.
                                List<string> list_AccountItem = new List<string>();
                                AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                                int count_ = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                List<string> list_bID_acc = new List<string>();
                                for (int i = 0; i < count_; i++)
                                {
                                    MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, accountItem);
                                    dict_account_inventorID[accountItem.Account] = InventorID;
                                    accItem.BrokerType = accountItem.BrokerType;
                                    string level = accountItem.GetItemData("Level");
                                    list_AccountItem.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID, accountItem.BrokerID));
                                    dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType + " Level=" + level);

                                    if (accountItem.Status == 2 && MainContent.QuoteAPI != null)
                                    {
                                        string broker_account = accountItem.BrokerID + "-" + accountItem.Account;
                                        int status = 0;
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryExecEtfOptExercise", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + broker_account);
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryHoldPrompt", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryHoldPrompt " + broker_account);
                                        MainContent.QuoteAPI.GeneralQuery(status, "QueryCoverShortage", "", 1, broker_account);
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "QuoteAPI.GeneralQuery QueryCoverShortage " + broker_account);
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        connectionData.BrokerType = accountItem.BrokerType;
                                        if (!connectionData.AccountType.Contains(accountItem.AccountType))
                                        {
                                            connectionData.AccountType += accountItem.AccountType;
                                        }
                                        if (level != "")
                                        {
                                            connectionData.Level = level;
                                        }
                                    }
                                    list_bID_acc.Add(accountItem.BrokerID + "-" + accountItem.Account);
                                    string group = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                    dict_broker_group[accountItem.BrokerID] = group;
                                    dict_subBrokerAcc_status[group + "-" + InventorID] = accountItem.Status;
                                    if (!dict_showName.ContainsKey(group + "-" + accountItem.Account))
                                    {
                                        dict_showName[group + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";
                                        if (list_tradeAlertAccount.Contains(group + "-" + accountItem.Account))
                                        {
                                            RiskSetting.self.Reload();
                                        }
                                    }
                                }
                                hash_trade_account[BrokerID + "," + InventorID] = list_AccountItem;
                                hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list_AccountItem;
                                if (list_AccountItem.Count > 0)
                                {
                                    Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, null, "UpdateBrokerName");
                                }
                                if (list_bID_acc.Count > 0)
                                {
                                    dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list_bID_acc;
                                }
                                else if (Status == 0)
                                {
                                    if (bIDs.Length > 1)
                                    {
                                        foreach (string bid in bIDs)
                                        {
                                            string group = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
                                            dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                        }
                                    }
                                    else
                                    {
                                        string group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                        dict_subBrokerAcc_status[group + "-" + InventorID] = 0;
                                    }
                                }

                                // AccountInfoPage is refreshed here too when it is showing the
                                // linked item.
                                if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem)
                                {
                                    AccountInfoPage.self.status = Status;
                                    AccountInfoPage.self.brokerID = BrokerID;
                                    AccountInfoPage.self.brokerName = names;
                                    AccountInfoPage.self.BrokerType = accountItem.BrokerType;
                                    AccountInfoPage.self.UpdateAccountInfo(false);
                                }
                                if (TradeAccountGroupModify.self != null)
                                {
                                    TradeAccountGroupModify.self.UpdateAccountInfo();
                                }
                            }
                        }

                        // For a combined ID, every part key still missing is pointed at the item
                        // and row, so later single-part events find it. Part keys that already
                        // exist are not replaced.
                        if (bIDs.Length > 1)
                        {
                            for (int j = 0; j < bIDs.Length; j++)
                            {
                                if (!dict_account.ContainsKey(bIDs[j] + "," + InventorID))
                                {
                                    dict_account[bIDs[j] + "," + InventorID] = accItem;
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        dict_conn[bIDs[j] + "," + InventorID] = connectionData;
                                    }
                                }
                            }
                        }
                        // Under postfix "4" the quote connection status and the connection window's
                        // grids (rows moved by status, views re-sorted) are refreshed after every
                        // status event that gets this far, including brand-new accounts.
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            QuoteAccountEX.UpdateConnectQuoteStatus();
                            ConnectionWindow.self.UpdateDataStatus();
                            ConnectionWindow.RefreshView();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // The end line is logged even when the posted UI work has not run yet, since that work
            // is only queued.
            Func.SystemLogger(Define.LogStatus.ERROR, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status + " ......end");
        }

        /// <summary>
        /// Builds a blank rule for an account. Every numeric field is 0, Frequency and UserKey are
        /// empty, and Symbol is kept as given. Returns null if building it throws.
        /// </summary>
        public TradeAlertItem NewTradeAlertItem(string broker_acc, string symbol)
        {
            TradeAlertItem item = null;
            try
            {
                string productID = "";
                string exchangeID = "";
                // The symbol is split on '.': the second part becomes SymbolType and the third
                // Exchange, so 'X.P.E' gives SymbolType 'P' and Exchange 'E'. A product with no
                // dot, such as 'FUTURE', or an empty symbol leaves both empty.
                if (symbol != "")
                {
                    string[] array = symbol.Split('.');
                    if (array.Length >= 2)
                    {
                        productID = array[1];
                    }
                    if (array.Length >= 3)
                    {
                        exchangeID = array[2];
                    }
                }

                item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                item.Account = broker_acc;
                item.Action = 0;
                item.ConditionType = 0;
                item.Exchange = exchangeID;
                item.Frequency = "";
                item.Interval = 0;
                item.Side = 0;
                item.Status = 0;
                item.Symbol = symbol;
                item.SymbolType = productID;
                item.Trades = 0;
                item.UserKey = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return item;
        }

        /// <summary>
        /// Seeds one account's rules for a product from defaults. Only kinds with no live rule of
        /// the same product and UserKey are sent to ModifyTradeAlertItem, so existing rules are
        /// never changed here.
        /// </summary>
        public void SetTradeAlertItem(string broker_acc, string product)
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetTradeAlertItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                string Interval = "0";
                string Frequency = "0";
                string OpenSizeRange = "0";
                string MarginCallSize = "0";
                string MaxQty = "0";
                string CancelCount = "0";
                string CancelInterval = "1000";
                string Interval_Enable = "0";
                string Frequency_Enable = "0";
                string OpenSizeRange_Enable = "0";
                string MarginCallSize_Enable = "0";
                string MaxQty_Enable = "0";
                string CancelCount_Enable = "0";
                string OCInterval = "0";
                string OCInterval_Enable = "0";
                string PlaceCount = "0";
                string PlaceCount_Enable = "0";
                string PlaceInterval = "1000";

                // Defaults are always read from the 'ALL' entry, even for another account. A parse
                // failure keeps the built-in defaults: value 0, disabled, and 1000 for the two
                // intervals.
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") &&
                    RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    string defaultSettingData = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        JObject jo = JsonConvert.DeserializeObject(defaultSettingData) as JObject;
                        if (jo["TradeAlert_Interval_Enable"] != null)
                        {
                            Interval_Enable = jo["TradeAlert_Interval_Enable"].ToString();
                        }
                        if (jo["TradeAlert_Interval"] != null)
                        {
                            Interval = jo["TradeAlert_Interval"].ToString();
                        }
                        if (jo["TradeAlert_Frequency_Enable"] != null)
                        {
                            Frequency_Enable = jo["TradeAlert_Frequency_Enable"].ToString();
                        }
                        if (jo["TradeAlert_Frequency"] != null)
                        {
                            Frequency = jo["TradeAlert_Frequency"].ToString();
                        }
                        // TW builds read only the Interval, Frequency, TradesAlert and TradesBlock
                        // keys. The other kinds stay at built-in values and are skipped below.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (jo["TradeAlert_MaxQty_Enable"] != null)
                            {
                                MaxQty_Enable = jo["TradeAlert_MaxQty_Enable"].ToString();
                            }
                            if (jo["TradeAlert_MaxQty"] != null)
                            {
                                MaxQty = jo["TradeAlert_MaxQty"].ToString();
                            }
                            if (jo["TradeAlert_OCInterval_Enable"] != null)
                            {
                                OCInterval_Enable = jo["TradeAlert_OCInterval_Enable"].ToString();
                            }
                            if (jo["TradeAlert_OCInterval"] != null)
                            {
                                OCInterval = jo["TradeAlert_OCInterval"].ToString();
                            }
                            if (jo["TradeAlert_PlaceCount_Enable"] != null)
                            {
                                PlaceCount_Enable = jo["TradeAlert_PlaceCount_Enable"].ToString();
                            }
                            if (jo["TradeAlert_PlaceCount"] != null)
                            {
                                PlaceCount = jo["TradeAlert_PlaceCount"].ToString();
                            }
                            if (jo["TradeAlert_PlaceInterval"] != null)
                            {
                                PlaceInterval = jo["TradeAlert_PlaceInterval"].ToString();
                            }
                            if (jo["TradeAlert_CancelCount_Enable"] != null)
                            {
                                CancelCount_Enable = jo["TradeAlert_CancelCount_Enable"].ToString();
                            }
                            if (jo["TradeAlert_CancelCount"] != null)
                            {
                                CancelCount = jo["TradeAlert_CancelCount"].ToString();
                            }
                            if (jo["TradeAlert_CancelInterval"] != null)
                            {
                                CancelInterval = jo["TradeAlert_CancelInterval"].ToString();
                            }
                        }
                        // TradeAlert_TradesAlert fills OpenSizeRange and TradeAlert_TradesBlock
                        // fills MarginCallSize. Those are the values sent under the matching
                        // UserKeys.
                        if (jo["TradeAlert_TradesAlert_Enable"] != null)
                        {
                            OpenSizeRange_Enable = jo["TradeAlert_TradesAlert_Enable"].ToString();
                        }
                        if (jo["TradeAlert_TradesAlert"] != null)
                        {
                            OpenSizeRange = jo["TradeAlert_TradesAlert"].ToString();
                        }
                        if (jo["TradeAlert_TradesBlock_Enable"] != null)
                        {
                            MarginCallSize_Enable = jo["TradeAlert_TradesBlock_Enable"].ToString();
                        }
                        if (jo["TradeAlert_TradesBlock"] != null)
                        {
                            MarginCallSize = jo["TradeAlert_TradesBlock"].ToString();
                        }
                    }
                    catch (Exception) { }
                }

                // EnableRiskSetting '0' forces every Enable flag to 0. The values still come from
                // the defaults, so rules are created but disabled.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                {
                    Interval_Enable = "0";
                    Frequency_Enable = "0";
                    OpenSizeRange_Enable = "0";
                    MarginCallSize_Enable = "0";
                    MaxQty_Enable = "0";
                    OCInterval_Enable = "0";
                    PlaceCount_Enable = "0";
                    CancelCount_Enable = "0";
                }

                // The list is created before taking the lock, so the noSend scans below always
                // find an entry for the account.
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = list;
                }

                // int.Parse throws on values that are not whole numbers, such as '1.5' or ''. The
                // inner catch logs it, and every kind after the failing one is skipped for this
                // call.
                lock (dict_tradeAlertItem)
                {
                    int value1 = 0;
                    string value2 = "";
                    int enable = 0;
                    string valueType = "";
                    try
                    {
                        value1 = int.Parse(Interval);
                        value2 = "";
                        enable = Interval_Enable == "1" ? 1 : 0;
                        valueType = "TradeAlert_Interval";
                        // A rule counts as existing when it is not at Action 3 and matches the
                        // product and UserKey. Rules deleted earlier do not block reseeding.
                        bool noSend = false;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                            {
                                if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                {
                                    noSend = true;
                                    break;
                                }
                            }
                        }
                        if (!noSend)
                        {
                            self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                        }

                        value1 = 0;
                        // Frequency is passed as text in value2 with value1 set to 0, because it
                        // is stored as a string on the rule.
                        value2 = Frequency;
                        enable = Frequency_Enable == "1" ? 1 : 0;
                        valueType = "TradeAlert_Frequency";
                        noSend = false;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                            {
                                if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                {
                                    noSend = true;
                                    break;
                                }
                            }
                        }
                        if (!noSend)
                        {
                            self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                        }

                        // TradesAlert and TradesBlock both set Trades on the rule. They are told
                        // apart only by UserKey and ConditionType.
                        value1 = int.Parse(OpenSizeRange);
                        value2 = "";
                        enable = OpenSizeRange_Enable == "1" ? 1 : 0;
                        valueType = "TradeAlert_TradesAlert";
                        noSend = false;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                            {
                                if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                {
                                    noSend = true;
                                    break;
                                }
                            }
                        }
                        if (!noSend)
                        {
                            self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                        }

                        value1 = int.Parse(MarginCallSize);
                        value2 = "";
                        enable = MarginCallSize_Enable == "1" ? 1 : 0;
                        valueType = "TradeAlert_TradesBlock";
                        noSend = false;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                            {
                                if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                {
                                    noSend = true;
                                    break;
                                }
                            }
                        }
                        if (!noSend)
                        {
                            self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                        }
                        // MaxQty, OCInterval, PlaceCount and CancelCount are seeded only outside
                        // TW builds. Their values go into the rule's Extend JSON.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            value1 = int.Parse(MaxQty);
                            value2 = "";
                            enable = MaxQty_Enable == "1" ? 1 : 0;
                            valueType = "TradeAlert_MaxQty";
                            noSend = false;
                            if (dict_tradeAlertItem.ContainsKey(broker_acc))
                            {
                                foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                                {
                                    if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                    {
                                        noSend = true;
                                        break;
                                    }
                                }
                            }
                            if (!noSend)
                            {
                                self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                            }
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            value1 = int.Parse(OCInterval);
                            value2 = "";
                            enable = OCInterval_Enable == "1" ? 1 : 0;
                            valueType = "TradeAlert_OCInterval";
                            noSend = false;
                            if (dict_tradeAlertItem.ContainsKey(broker_acc))
                            {
                                foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                                {
                                    if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                    {
                                        noSend = true;
                                        break;
                                    }
                                }
                            }
                            if (!noSend)
                            {
                                self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                            }
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            value1 = int.Parse(PlaceCount);
                            // PlaceCount also passes PlaceInterval as value2. ModifyTradeAlertItem
                            // raises that to at least 1000 before storing it.
                            value2 = PlaceInterval;
                            enable = PlaceCount_Enable == "1" ? 1 : 0;
                            valueType = "TradeAlert_PlaceCount";
                            noSend = false;
                            if (dict_tradeAlertItem.ContainsKey(broker_acc))
                            {
                                foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                                {
                                    if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                    {
                                        noSend = true;
                                        break;
                                    }
                                }
                            }
                            if (!noSend)
                            {
                                self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                            }
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            value1 = int.Parse(CancelCount);
                            // CancelCount passes CancelInterval in value2 under the same 1000
                            // minimum.
                            value2 = CancelInterval;
                            enable = CancelCount_Enable == "1" ? 1 : 0;
                            valueType = "TradeAlert_CancelCount";
                            noSend = false;
                            if (dict_tradeAlertItem.ContainsKey(broker_acc))
                            {
                                foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                                {
                                    if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                                    {
                                        noSend = true;
                                        break;
                                    }
                                }
                            }
                            if (!noSend)
                            {
                                self.ModifyTradeAlertItem(broker_acc, value1, value2, enable, valueType, product);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Seeds order-security items in Setting.dict_orderSecurityItem. OpenLimit always, and
        /// OcDelayTime outside TW, are taken from the 'ALL' defaults for the product and created
        /// through ModifyOrderSecurityItem only when no live item of that kind exists.
        /// </summary>
        public void SetOrderSecurityItem(string broker_acc, string product)
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "[SetOrderSecurityItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                string OpenLimit = "0";
                string OcDelayTime = "0";
                string OpenLimit_Enable = "0";
                string OcDelayTime_Enable = "0";

                // EnableRiskSetting is not checked here, so the default Enable values are sent as
                // read.
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") &&
                    RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    string defaultSettingData = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        JObject jo = JsonConvert.DeserializeObject(defaultSettingData) as JObject;
                        if (jo["TradeAlert_OpenLimit_Enable"] != null)
                        {
                            OpenLimit_Enable = jo["TradeAlert_OpenLimit_Enable"].ToString();
                        }
                        if (jo["TradeAlert_OpenLimit"] != null)
                        {
                            OpenLimit = jo["TradeAlert_OpenLimit"].ToString();
                        }
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (jo["TradeAlert_OcDelayTime_Enable"] != null)
                            {
                                OcDelayTime_Enable = jo["TradeAlert_OcDelayTime_Enable"].ToString();
                            }
                            if (jo["TradeAlert_OcDelayTime"] != null)
                            {
                                OcDelayTime = jo["TradeAlert_OcDelayTime"].ToString();
                            }
                        }
                    }
                    catch (Exception) { }
                }

                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }

                // A non-integer value makes int.Parse throw into the outer catch. The rest of the
                // seeding is skipped and the error is logged.
                lock (Setting.dict_orderSecurityItem)
                {
                    int value1 = int.Parse(OpenLimit);
                    string value2 = "";
                    int enable = OpenLimit_Enable == "1" ? 1 : 0;
                    string valueType = "TradeAlert_OpenLimit";
                    bool noSend = false;
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                        {
                            noSend = true;
                            break;
                        }
                    }
                    if (!noSend)
                    {
                        self.ModifyOrderSecurityItem(broker_acc, value1, value2, enable, valueType, product);
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        value1 = int.Parse(OcDelayTime);
                        value2 = "";
                        enable = OcDelayTime_Enable == "1" ? 1 : 0;
                        valueType = "TradeAlert_OcDelayTime";
                        noSend = false;
                        foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            if (item.Action != 3 && item.Symbol == product && item.UserKey == valueType)
                            {
                                noSend = true;
                                break;
                            }
                        }
                        if (!noSend)
                        {
                            self.ModifyOrderSecurityItem(broker_acc, value1, value2, enable, valueType, product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes the account hold one live rule for the symbol and UserKey, with the given value
        /// and Status. A kept rule is updated only if something differs. With none kept, a new rule
        /// is built, stored locally and sent as an add.
        /// </summary>
        public void ModifyTradeAlertItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            try
            {
                // The list is created before the lock, so the scan below always has a list to
                // walk.
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = list;
                }

                TradeAlertItem item_ = null;
                // The lock is taken on the dictionary object, the same one SetTradeAlertItem holds
                // when it calls in. Since a Monitor lock can be taken again by the thread that
                // holds it, those nested calls go straight through.
                lock (dict_tradeAlertItem)
                {
                    foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                    {
                        // Deleted rules keep Action 3 in the list, and this test skips them. A
                        // null valueType matches nothing, so the method always builds a new rule
                        // for it.
                        if (item.Action != 3 && item.Symbol == symbol && item.UserKey == valueType && valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_Interval":
                                    // && binds tighter than ||, so an Interval rule is dropped
                                    // when Frequency is set to something other than '/', when
                                    // Trades is non-zero, or when Extend is non-empty. A rule with
                                    // only Interval stays.
                                    if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Extend != "")
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else
                                    {
                                        item_ = item;
                                    }
                                    break;
                                case "TradeAlert_Frequency":
                                    // A Frequency rule is dropped when it carries an Interval,
                                    // Trades or Extend value. A second clean one with the same
                                    // Symbol and SymbolType is deleted as a duplicate.
                                    if (item.Interval != 0 || item.Trades != 0 || item.Extend != "")
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else
                                    {
                                        item_ = item;
                                    }
                                    break;
                                case "TradeAlert_TradesAlert":
                                    // TradesAlert and TradesBlock rules may carry only Trades. Any
                                    // Interval, any Frequency other than '' or '/', or any Extend
                                    // makes them go.
                                    if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/" || item.Extend != "")
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else
                                    {
                                        item_ = item;
                                    }
                                    break;
                                case "TradeAlert_TradesBlock":
                                    if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/" || item.Extend != "")
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                    }
                                    else
                                    {
                                        item_ = item;
                                    }
                                    break;
                                case "TradeAlert_MaxQty":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        // Extend-based kinds must have their own key name inside
                                        // Extend. For example, a MaxQty rule whose Extend lacks
                                        // 'MaxQty' is deleted, as is one that also sets Frequency,
                                        // Trades or Interval.
                                        if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("MaxQty"))
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else
                                        {
                                            item_ = item;
                                        }
                                    }
                                    break;
                                case "TradeAlert_OCInterval":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("OCInterval"))
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else
                                        {
                                            item_ = item;
                                        }
                                    }
                                    break;
                                case "TradeAlert_PlaceCount":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("PlaceCount"))
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else
                                        {
                                            item_ = item;
                                        }
                                    }
                                    break;
                                case "TradeAlert_CancelCount":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("CancelCount"))
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else if (item_ != null && item_.Symbol == item.Symbol && item_.SymbolType == item.SymbolType)
                                        {
                                            DeleteTradeAlertItem(item);
                                        }
                                        else
                                        {
                                            item_ = item;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // No clean rule was found, so a blank one is built and only the field of this
                    // kind is set.
                    if (item_ == null)
                    {
                        item_ = NewTradeAlertItem(broker_acc, symbol);
                        if (valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_Interval":
                                    item_.Interval = value1;
                                    // Interval, Frequency, TradesBlock and every Extend kind use
                                    // ConditionType 1. TradesAlert uses 0.
                                    item_.ConditionType = 1;
                                    break;
                                case "TradeAlert_Frequency":
                                    item_.Frequency = value2;
                                    item_.ConditionType = 1;
                                    break;
                                case "TradeAlert_TradesAlert":
                                    item_.Trades = value1;
                                    // TradesAlert keeps ConditionType 0, as set by
                                    // NewTradeAlertItem, so it differs from TradesBlock only in
                                    // ConditionType and UserKey.
                                    item_.ConditionType = 0;
                                    break;
                                case "TradeAlert_TradesBlock":
                                    item_.Trades = value1;
                                    item_.ConditionType = 1;
                                    break;
                                case "TradeAlert_MaxQty":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        // Extend holds only this kind's key. MaxQty 10 gives
                                        // {"MaxQty":10}.
                                        JObject jo = new JObject();
                                        jo["MaxQty"] = value1;
                                        item_.Extend = jo.ToString(Formatting.None);
                                        item_.ConditionType = 1;
                                    }
                                    break;
                                case "TradeAlert_OCInterval":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        JObject jo = new JObject();
                                        jo["OCInterval"] = value1;
                                        item_.Extend = jo.ToString(Formatting.None);
                                        item_.ConditionType = 1;
                                    }
                                    break;
                                case "TradeAlert_PlaceCount":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        JObject jo = new JObject();
                                        jo["PlaceCount"] = value1;
                                        // The interval is raised to at least 1000. '500' becomes
                                        // 1000, '2000' stays, and text that does not parse gives 0
                                        // and then 1000. Count 5 with '2000' gives
                                        // {"PlaceCount":5,"PlaceInterval":2000}.
                                        int interval = 1;
                                        int.TryParse(value2, out interval);
                                        if (interval < 1000)
                                        {
                                            interval = 1000;
                                        }
                                        jo["PlaceInterval"] = interval;
                                        item_.Extend = jo.ToString(Formatting.None);
                                        item_.ConditionType = 1;
                                    }
                                    break;
                                case "TradeAlert_CancelCount":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        JObject jo = new JObject();
                                        jo["CancelCount"] = value1;
                                        int interval = 1;
                                        int.TryParse(value2, out interval);
                                        if (interval < 1000)
                                        {
                                            interval = 1000;
                                        }
                                        jo["CancelInterval"] = interval;
                                        item_.Extend = jo.ToString(Formatting.None);
                                        item_.ConditionType = 1;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Status carries the enable flag and UserKey the kind. The rule is added
                        // to the local list before it is sent, so the next scan sees it even if
                        // the send fails.
                        item_.Status = enable;
                        item_.UserKey = valueType;
                        dict_tradeAlertItem[broker_acc].Add(item_);
                        AddTradeAlertItem(item_);
                    }
                    else
                    {
                        // A kept rule is compared field by field, and an update is sent only if
                        // something changed. This stops repeated seeding from resending identical
                        // rules.
                        bool changed = false;
                        if (valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_Interval":
                                    if (item_.Interval != value1)
                                    {
                                        item_.Interval = value1;
                                        changed = true;
                                    }
                                    break;
                                case "TradeAlert_Frequency":
                                    if (item_.Frequency != value2)
                                    {
                                        item_.Frequency = value2;
                                        changed = true;
                                    }
                                    break;
                                case "TradeAlert_TradesAlert":
                                    if (item_.Trades != value1)
                                    {
                                        item_.Trades = value1;
                                        changed = true;
                                    }
                                    break;
                                case "TradeAlert_TradesBlock":
                                    if (item_.Trades != value1)
                                    {
                                        item_.Trades = value1;
                                        changed = true;
                                    }
                                    break;
                                case "TradeAlert_MaxQty":
                                    // Extend kinds compare the stored JSON number with value1. A
                                    // missing key, a value that is not a number, or JSON that will
                                    // not parse all count as changed, and Extend is then rebuilt
                                    // with only this kind's key.
                                    if (Common.version_type != Common.VersionType.TW && item_.Extend != null)
                                    {
                                        try
                                        {
                                            JObject jo = JsonConvert.DeserializeObject(item_.Extend) as JObject;
                                            if (jo["MaxQty"] != null)
                                            {
                                                string qty = jo["MaxQty"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3 != value1)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            JObject jo = new JObject();
                                            jo["MaxQty"] = value1;
                                            item_.Extend = jo.ToString(Formatting.None);
                                        }
                                    }
                                    break;
                                case "TradeAlert_OCInterval":
                                    if (Common.version_type != Common.VersionType.TW && item_.Extend != null)
                                    {
                                        try
                                        {
                                            JObject jo = JsonConvert.DeserializeObject(item_.Extend) as JObject;
                                            if (jo["OCInterval"] != null)
                                            {
                                                string qty = jo["OCInterval"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3 != value1)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            JObject jo = new JObject();
                                            jo["OCInterval"] = value1;
                                            item_.Extend = jo.ToString(Formatting.None);
                                        }
                                    }
                                    break;
                                case "TradeAlert_PlaceCount":
                                    if (Common.version_type != Common.VersionType.TW && item_.Extend != null)
                                    {
                                        try
                                        {
                                            JObject jo = JsonConvert.DeserializeObject(item_.Extend) as JObject;
                                            if (jo["PlaceCount"] != null)
                                            {
                                                string qty = jo["PlaceCount"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3 != value1)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                            // The stored interval is compared as text with value2.
                                            // Stored 2000 against '2000' is unchanged, and a
                                            // missing PlaceInterval counts as changed.
                                            if (jo["PlaceInterval"] != null)
                                            {
                                                string qty = jo["PlaceInterval"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3.ToString() != value2)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            JObject jo = new JObject();
                                            jo["PlaceCount"] = value1;
                                            // The rebuilt interval gets the same 1000 minimum as a
                                            // new rule, so a value2 of '0' stores 1000.
                                            int interval = 1000;
                                            int.TryParse(value2, out interval);
                                            if (interval < 1000)
                                            {
                                                interval = 1000;
                                            }
                                            jo["PlaceInterval"] = interval;
                                            item_.Extend = jo.ToString(Formatting.None);
                                        }
                                    }
                                    break;
                                case "TradeAlert_CancelCount":
                                    if (Common.version_type != Common.VersionType.TW && item_.Extend != null)
                                    {
                                        try
                                        {
                                            JObject jo = JsonConvert.DeserializeObject(item_.Extend) as JObject;
                                            if (jo["CancelCount"] != null)
                                            {
                                                string qty = jo["CancelCount"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3 != value1)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                            if (jo["CancelInterval"] != null)
                                            {
                                                string qty = jo["CancelInterval"].ToString();
                                                int i3 = 0;
                                                if (int.TryParse(qty, out i3))
                                                {
                                                    if (i3.ToString() != value2)
                                                    {
                                                        changed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    changed = true;
                                                }
                                            }
                                            else
                                            {
                                                changed = true;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            JObject jo = new JObject();
                                            jo["CancelCount"] = value1;
                                            int interval = 1000;
                                            int.TryParse(value2, out interval);
                                            if (interval < 1000)
                                            {
                                                interval = 1000;
                                            }
                                            jo["CancelInterval"] = interval;
                                            item_.Extend = jo.ToString(Formatting.None);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // The enable flag is compared on its own, so turning a rule on or off
                        // sends an update even when its value is the same.
                        if (item_.Status != enable)
                        {
                            item_.Status = enable;
                            changed = true;
                        }
                        // UpdateTradeAlertItem sets Action 2 and sends the whole rule.
                        if (changed)
                        {
                            UpdateTradeAlertItem(item_);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Gives order-security items the same reconcile-then-add-or-update behaviour as
        /// ModifyTradeAlertItem, on Setting.dict_orderSecurityItem. New items come from
        /// Setting.NewOrderSecurityItem and are sent through self.AddOrderSecurity.
        /// </summary>
        public void ModifyOrderSecurityItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            try
            {
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }

                OrderSecurityItem item_ = null;
                lock (Setting.dict_orderSecurityItem)
                {
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (item.Action != 3 && item.Symbol == symbol && item.UserKey == valueType && valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_OpenLimit":
                                    // An OpenLimit item is dropped when it also carries an
                                    // OcDelayTime, and an OcDelayTime item when it carries an
                                    // OpenLimit. Duplicates are matched on Symbol alone.
                                    if (item.OcDelayTime != 0)
                                    {
                                        DeleteOrderSecurity(item);
                                    }
                                    else if (item_ != null && item_.Symbol == item.Symbol)
                                    {
                                        DeleteOrderSecurity(item);
                                    }
                                    else
                                    {
                                        item_ = item;
                                    }
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        if (item.OpenLimit != 0)
                                        {
                                            DeleteOrderSecurity(item);
                                        }
                                        else if (item_ != null && item_.Symbol == item.Symbol)
                                        {
                                            DeleteOrderSecurity(item);
                                        }
                                        else
                                        {
                                            item_ = item;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if (item_ == null)
                    {
                        // Only the field of this kind is set on a new item. In TW builds an
                        // OcDelayTime item is still created, with OcDelayTime left as built.
                        item_ = Setting.NewOrderSecurityItem(broker_acc, symbol);
                        if (valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_OpenLimit":
                                    item_.OpenLimit = value1;
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        item_.OcDelayTime = value1;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        item_.Status = enable;
                        item_.UserKey = valueType;
                        Setting.dict_orderSecurityItem[broker_acc].Add(item_);
                        self.AddOrderSecurity(item_);
                    }
                    else
                    {
                        // Only OpenLimit, OcDelayTime and Status are compared. An update goes out
                        // only when one of them differs.
                        bool changed = false;
                        if (valueType != null)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_OpenLimit":
                                    if (item_.OpenLimit != value1)
                                    {
                                        item_.OpenLimit = value1;
                                        changed = true;
                                    }
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    if (Common.version_type != Common.VersionType.TW && item_.OcDelayTime != value1)
                                    {
                                        item_.OcDelayTime = value1;
                                        changed = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (item_.Status != enable)
                        {
                            item_.Status = enable;
                            changed = true;
                        }
                        if (changed)
                        {
                            self.UpdateOrderSecurity(item_);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the item's symbol under its account, sets Action 1 and sends the item through
        /// TradeAdvAPI. Without TradeAdvAPI nothing is sent and nothing is indexed, but the symbol
        /// list is still updated.
        /// </summary>
        public void AddOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                {
                    List<string> list = new List<string>();
                    dict_tradeAlertSymbolList[item.Account] = list;
                }
                if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                {
                    dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                }
                // Action 1 is the add marker. UpdateOrderSecurity uses 2 and DeleteOrderSecurity
                // uses 3.
                item.Action = 1;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    // The item is indexed by its AlertID after the send call, so type-8 messages
                    // for that ID reach it.
                    dict_orderSecurityID[item.AlertID] = item;
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 2 and resends the whole item. The item's local entries are left as they are.
        /// </summary>
        public void UpdateOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                item.Action = 2;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 3 and sends the item. It stays in local lists and in dict_orderSecurityID,
        /// and the scans skip it by its Action.
        /// </summary>
        public void DeleteOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                item.Action = 3;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[DeleteOrderSecurity] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[DeleteOrderSecurity] TradeAdvAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 1 and sends the rule. Unlike AddOrderSecurity, the symbol list is only
        /// updated when TradeAccountAPI exists.
        /// </summary>
        public void AddTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                item.Action = 1;
                if (MainContent.TradeAccountAPI != null)
                {
                    if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                    {
                        List<string> list = new List<string>();
                        dict_tradeAlertSymbolList[item.Account] = list;
                    }
                    if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                    {
                        dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                    }

                    // The rule is indexed by AlertID after the send, the same way AddOrderSecurity
                    // indexes order-security items.
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    dict_tradeAlertID[item.AlertID] = item;
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 2 and resends the whole rule. Type-8 handling and the Modify path both use
        /// it.
        /// </summary>
        public void UpdateTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                item.Action = 2;
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets Action 3 and sends the rule. It stays in dict_tradeAlertItem and dict_tradeAlertID,
        /// which is why every scan skips rules at Action 3.
        /// </summary>
        public void DeleteTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                item.Action = 3;
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[DeleteTradeAlertItem] Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[DeleteTradeAlertItem] TradeAccountAPI is null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Inserts the item into stackPanel1 for status 2 or stackPanel2 for status 0 or 1, ordered
        /// by brokerName and then account. Items with any other status are not added.
        /// </summary>
        private void AddToAccountList(AccountListItem accItem)
        {
            try
            {
                if (accItem.status == 2)
                {
                    int i = -1;
                    // The scan keeps the index after the last smaller-or-equal item and stops at
                    // the first larger one. For [Alpha/1, Beta/1], adding Alpha/2 gives i=1, so
                    // the panel becomes [Alpha/1, Alpha/2, Beta/1].
                    foreach (AccountListItem it in stackPanel1.Children.Cast<AccountListItem>().ToList())
                    {
                        int brokerNum = String.Compare(it.brokerName, accItem.brokerName);
                        if (brokerNum > 0)
                        {
                            i = stackPanel1.Children.IndexOf(it);
                            break;
                        }
                        else if (brokerNum < 0)
                        {
                            i = stackPanel1.Children.IndexOf(it) + 1;
                        }
                        else
                        {
                            int accNum = String.Compare(it.account, accItem.account);
                            if (accNum > 0)
                            {
                                i = stackPanel1.Children.IndexOf(it);
                                break;
                            }
                            else if (accNum < 0)
                            {
                                i = stackPanel1.Children.IndexOf(it) + 1;
                            }
                            else
                            {
                                i = stackPanel1.Children.IndexOf(it) + 1;
                            }
                        }
                    }
                    // An empty panel leaves i at -1, and an item larger than all gives i equal to
                    // Count. Both cases append.
                    if (i >= 0)
                    {
                        if (i > stackPanel1.Children.Count - 1)
                            stackPanel1.Children.Add(accItem);
                        else
                        {
                            // If Insert throws, the item is appended instead, so it still shows,
                            // just possibly out of order.
                            try
                            {
                                stackPanel1.Children.Insert(i, accItem);
                            }
                            catch (Exception)
                            {
                                stackPanel1.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel1.Children.Add(accItem);
                    }
                }
                else if (accItem.status == 1 || accItem.status == 0)
                {
                    // Status 0 and 1 share stackPanel2 and the same ordering rules. An item equal
                    // to an existing one goes after it.
                    int i = -1;
                    foreach (AccountListItem it in stackPanel2.Children.Cast<AccountListItem>().ToList())
                    {
                        int brokerNum = String.Compare(it.brokerName, accItem.brokerName);

                        if (brokerNum > 0)
                        {
                            i = stackPanel2.Children.IndexOf(it);
                            break;
                        }
                        else if (brokerNum < 0)
                        {
                            i = stackPanel2.Children.IndexOf(it) + 1;
                        }
                        else
                        {
                            int accNum = String.Compare(it.account, accItem.account);
                            if (accNum > 0)
                            {
                                i = stackPanel2.Children.IndexOf(it);
                                break;
                            }
                            else if (accNum < 0)
                            {
                                i = stackPanel2.Children.IndexOf(it) + 1;
                            }
                            else
                            {
                                i = stackPanel2.Children.IndexOf(it) + 1;
                            }
                        }
                    }
                    if (i >= 0)
                    {
                        if (i > stackPanel2.Children.Count - 1)
                            stackPanel2.Children.Add(accItem);
                        else
                        {
                            try
                            {
                                stackPanel2.Children.Insert(i, accItem);
                            }
                            catch (Exception)
                            {
                                stackPanel2.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel2.Children.Add(accItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the filter box. Hiding it also clears the text, which through TextChanged makes
        /// every item visible again.
        /// </summary>
        private void image_filter_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_filter_account.Visibility == Visibility.Visible)
                {
                    textBox_filter_account.Visibility = Visibility.Collapsed;
                    // Clearing the text after collapsing runs TextChanged with an empty string,
                    // which shows every item.
                    textBox_filter_account.Text = "";
                }
                else
                {
                    textBox_filter_account.Visibility = Visibility.Visible;
                    textBox_filter_account.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows items whose account or accountName contains the text, ignoring case. 'ab' matches
        /// 'AB123' and 'xAby'. Hidden items stay in their panels.
        /// </summary>
        private void textBox_filter_account_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Both sides are lowered with ToLower, so matching follows the current culture's
                // case rules.
                string name = textBox_filter_account.Text.ToLower();

                if (name == "")
                {
                    foreach (AccountListItem show in stackPanel1.Children)
                    {
                        show.Visibility = Visibility.Visible;
                    }
                    foreach (AccountListItem show in stackPanel2.Children)
                    {
                        show.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (AccountListItem show in stackPanel1.Children)
                    {
                        if (show.account.ToLower().Contains(name) || show.accountName.ToLower().Contains(name))
                        {
                            show.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            show.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (AccountListItem show in stackPanel2.Children)
                    {
                        if (show.account.ToLower().Contains(name) || show.accountName.ToLower().Contains(name))
                        {
                            show.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            show.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides and clears the box, with the same effect as the toggle's hide path.
        /// </summary>
        private void textBox_filter_account_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    textBox_filter_account.Visibility = Visibility.Collapsed;
                    textBox_filter_account.Text = "";
                    break;
            }
        }
    }
}
