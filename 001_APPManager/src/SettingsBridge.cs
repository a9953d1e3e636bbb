// Bridge until issue 5 (settings and account windows) brings 001_APPManager/src/SystemManager/, TradePreference
// and InvestGroupModifyWindow into the build: the classes the launcher's own code calls, with only the members it
// calls, so that the launcher compiles now. They hold no settings logic. A class leaves this file when its real
// file joins the build (the real file then declares the same members); see README.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    // Classes whose files are in SystemManager/ but do not compile yet.

    public partial class TradeAccount : UserControl
    {
        public static TradeAccount self = null;
        public StackPanel stackPanel1 = new StackPanel();
        public StackPanel stackPanel2 = new StackPanel();
        public Image imageStatus = new Image();
        public static Dictionary<string, string> dict_broker_name = new Dictionary<string, string>();
        public static Dictionary<string, AccountListItem> dict_account = new Dictionary<string, AccountListItem>();
        public static Hashtable hash_trade_account = new Hashtable();
        public static Hashtable hash_trade_account2 = new Hashtable();
        public static Hashtable hash_trade_group_default = new Hashtable();
        public static Hashtable hash_trade_group = new Hashtable();
        public static Dictionary<string, int> dict_broker_canChangePwd = new Dictionary<string, int>();
        public static Dictionary<string, List<TradeAlertItem>> dict_tradeAlertItem = new Dictionary<string, List<TradeAlertItem>>();
        public static List<string> list_tradeAlertAccount = new List<string>();
        public static Dictionary<string, List<string>> dict_tradeAlertSymbolList = new Dictionary<string, List<string>>();
        public void DeleteTradeAlertItem(TradeAlertItem item) { }
        public void DeleteOrderSecurity(OrderSecurityItem item) { }
    }

    public partial class ConnectionWindow : Window
    {
        public static ConnectionWindow self = null;
        public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
        public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
        public void DisconnectAndConnect(string brokerid, string account) { }
    }

    public partial class Setting : UserControl
    {
        public static Dictionary<string, List<OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<string, List<OrderSecurityItem>>();
        public static void DisableNoSystemSuspend() { }
        public static OrderStatusAlert GetOrderStatusAlert() { return new OrderStatusAlert(); }

        public class OrderStatusAlert
        {
            public int TimeOutSecond = 0;
            public int TimeOutFilledSecond = 0;
        }
    }

    public partial class QuoteAccountEX : UserControl
    {
        public static string GreeksList = "";
        public StackPanel stackPanel1 = new StackPanel();
    }

    public partial class RiskSetting : UserControl
    {
        public void Reload() { }
    }

    public partial class AllSettingWindow : Window
    {
        public void ChangeSettingSection(int section, int page = -1) { }
    }

    public partial class MCgoSettingWindow : Window
    {
        public void Reload() { }
    }

    public partial class HelpWindow : Window { }
    public partial class GreeksSettingWindow2 : Window { }
    public partial class TradeAccountGroupWindow : Window { }
    public partial class QuoteAccountWindow : Window { }

    // Classes no file holds yet (issue 5 writes them).

    public partial class ConnectionData
    {
        public string BrokerID = "";
        public string SelectBrokerID = "";
        public string InventorID = "";
        public string InventorID_Quote = "";
        public string InventorName = "";
        public int Status = 0;
        public string BrokerName = "";
        public string Password = "";
        public string Password_Quote = "";
    }

    public partial class AccountListItem : UserControl
    {
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string password = "";
    }

    public partial class SettingWindow : Window
    {
        public TabControl tabs_window = new TabControl();
    }

    public partial class SlicedSettingWindow : Window
    {
        public Border border = new Border();
    }

    public partial class GeneralSettingWindow : Window { }
    public partial class RiskSettingWindow : Window { }
    public partial class InvestGroupSettingWindow : Window { }
    public partial class MarketConvertSettingWin : Window { }
    public partial class TradePreferenceWindow : Window { }
    public partial class LayoutSettingWindow : Window { }
    public partial class PriceDisplayWindow : Window { }

    public partial class SlicedSetting : UserControl
    {
        public void Reload() { }
    }

    public partial class MarketConvertSetting : UserControl
    {
        public void Reload() { }
    }

    public partial class InvestGroupSetting : UserControl
    {
        public void Reload() { }
    }

    public partial class LayoutSetting : UserControl
    {
        public static LayoutSetting self = null;
        public void LoadLayout(string layoutName) { }
    }
}

namespace APPManager
{
    // TradePreference.xaml.cs does not compile yet.
    public partial class TradePreference : UserControl
    {
        public void Reload() { }
    }

    // No file holds them yet (issue 5 writes them; the launcher only keeps the open ones).
    public partial class AdjustedPriceSetting : UserControl { }
    public partial class DialogWindow_ChangePassword : Window { }
}
