using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using QuasaVan;
using TCTradeWrapperAPILib;

namespace OptionTrader
{
    /// <summary>
    /// The option page's account picker and its trade connection: it keeps the accounts, the group accounts
    /// with their members and each account's positions, and sets Common.m_trade_account to the account picked.
    /// </summary>
    public partial class AccountSelector : UserControl
    {
        public static AccountSelector self = null;
        public static CTCTradeAPIEx TradeAPI = null;
        /// <summary>Accounts and group accounts by "BrokerID-Account", and each group's members ("BrokerID-Account").</summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        /// <summary>Each account's ("BrokerID-Account") positions by symbol.</summary>
        public static ConcurrentDictionary<string, Dictionary<string, ADIPosition>> dict_account_position = new ConcurrentDictionary<string, Dictionary<string, ADIPosition>>();

        public AccountSelector()
        {
            InitializeComponent();
            self = this;
            combobox_account.SelectionChanged += combobox_account_SelectionChanged;
            if (TradeAPI == null)
                new Thread(() =>
                {
                    CTCTradeAPIEx api = Trade.GetTradeAPI();
                    api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                    TradeAPI = api;
                    Trade.Connect(api);
                }).Start();
        }

        /// <summary>The accounts (1), the group accounts (31) and an account's real-time positions (7).</summary>
        private void TradeAPI_OnAccountUpdate(int nType, string AcctMask, int nCount)
        {
            try
            {
                if (nType == Defines.ACCOUNT_DATA_TYPE_ACCOUNT)
                {
                    List<ADIAccount> accounts = new List<ADIAccount>();
                    for (int i = 0; i < nCount; i++)
                    {
                        ADIAccount account = new ADIAccount();
                        if (TradeAPI.GetAccountData(nType, i, "", account) != 1)
                            continue;
                        accountMap[account.BrokerID + "-" + account.Account] = account;
                        accounts.Add(account);
                    }
                    foreach (ADIAccount account in accounts)
                        TradeAPI.QueryAccountData(Defines.ACCOUNT_DATA_TYPE_REALTIME_POSITION, account.BrokerID, account.Account);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ShowAccounts(accounts)));
                }
                else if (nType == Defines.ACCOUNT_DATA_TYPE_GROUP_ACCOUNT)
                {
                    accountGroupMap.Clear();
                    accountGroupDetail.Clear();
                    for (int i = 0; i < nCount; i++)
                    {
                        ADIAccount group = new ADIAccount();
                        if (TradeAPI.GetAccountData(nType, i, "", group) != 1)
                            continue;
                        string key = group.BrokerID + "-" + group.Account;
                        accountGroupMap[key] = group;
                        // Members come as "BrokerID:Account".
                        accountGroupDetail[key] = Enumerable.Range(0, group.GetSubAccountCount())
                            .Select(n => group.GetSubAccountData(n).Replace(':', '-')).ToList();
                    }
                }
                else if (nType == Defines.ACCOUNT_DATA_TYPE_REALTIME_POSITION)
                {
                    Dictionary<string, ADIPosition> positions = new Dictionary<string, ADIPosition>();
                    for (int i = 0; i < nCount; i++)
                    {
                        ADIPosition position = new ADIPosition();
                        if (TradeAPI.GetAccountData(nType, i, AcctMask, position) == 1)
                            positions[position.Symbol] = position;
                    }
                    dict_account_position[AcctMask] = positions;
                    Func.SendMessage(this, Define.MessageType.NotifyMessage, AcctMask, "OrderManager_UpdatePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Lists the accounts, keeping the one picked (the first when it is gone).</summary>
        private void ShowAccounts(List<ADIAccount> accounts)
        {
            string picked = Common.m_trade_account == null ? "" : Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
            combobox_account.Items.Clear();
            foreach (ADIAccount account in accounts)
                combobox_account.Items.Add(new ComboBoxItem { Tag = account.BrokerID + "-" + account.Account, Content = account.BrokerID + "-" + account.Account + " " + account.AccountName });
            int index = combobox_account.Items.Cast<ComboBoxItem>().ToList().FindIndex(item => item.Tag.ToString() == picked);
            if (combobox_account.Items.Count > 0)
                combobox_account.SelectedIndex = index < 0 ? 0 : index;
        }

        /// <summary>The account picked becomes the page's trade account; the board and the legs follow it.</summary>
        private void combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = combobox_account.SelectedItem as ComboBoxItem;
                ADIAccount account;
                if (item == null || !accountMap.TryGetValue(item.Tag.ToString(), out account))
                    return;
                Common.m_trade_account = account;
                Func.SendMessage(this, Define.MessageType.NotifyMessage, item.Tag.ToString(), "OptionTrader_ChangeAccount");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, item.Tag.ToString(), "OrderManager_UpdatePosition");
                Func.SendMessage(this, Define.MessageType.NotifyMessage, item.Tag.ToString(), "OptionTrader_UpdateWorkBuySellQty");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
