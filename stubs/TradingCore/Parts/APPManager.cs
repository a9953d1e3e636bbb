// Stand-in for the trading core's member log-in API (COM namespace TCMemberLoginAPILib) and the other TC*
// members the launcher (001_APPManager, with its settings and account windows: see the second half of this
// file) and the chart (018_TechLine) call, not the core itself. The member API
// keeps the core's member state in this process: connected clients, the logged-in member (checked against
// "Members" of the core's data file), the general-service values, and the permissions (it grants none); its
// topics and order alerts go over the core's bus between the processes (TopicBus.cs). Asked for the
// app-service-key list, it answers the member's list, which holds no key, so the launcher's service-key
// check stays in force.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using TradingCore;

namespace TCMemberLoginAPILib
{
    public delegate void _ITCMemberLoginAPIEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _ITCMemberLoginAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _ITCMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler();

    public partial class MemberLoginAPI
    {
        private static readonly List<MemberLoginAPI> clients = new List<MemberLoginAPI>();
        private static readonly Dictionary<string, string> services = new Dictionary<string, string>();
        private static JObject member;

        static MemberLoginAPI()
        {
            TopicBus.Arrived += Hear;
        }

        public event _ITCMemberLoginAPIEvents_OnSetTopicEventHandler OnSetTopic;
        public event _ITCMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITCMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;

        /// <summary>The logged-in member's ID, "" when none.</summary>
        public static string LoginID
        {
            get { lock (clients) return member == null ? "" : (string)member["ID"]; }
        }

        /// <summary>Connects to the core (in this process); reports the permissions as loaded (OnCommandMsg 4, 0). Returns 1.</summary>
        public int Connect(string host, string systemName)
        {
            lock (clients)
            {
                if (!clients.Contains(this))
                    clients.Add(this);
                services["TCSystemName"] = systemName ?? "";
            }
            TopicBus.Start();
            Core.Log("CONNECT", "Member client connected (" + systemName + ")");
            Raise(() => { if (OnCommandMsg != null) OnCommandMsg(4, 0, ""); });
            return 1;
        }

        public void Disconnect()
        {
            lock (clients)
                clients.Remove(this);
        }

        /// <summary>The core quits: the member is logged out and every client is disconnected.</summary>
        public void CoreQuit()
        {
            lock (clients)
            {
                member = null;
                clients.Clear();
            }
        }

        /// <summary>
        /// Logs a member in with the Base64 MD5 of the password, against the "Members" of the core's data file.
        /// Returns 1, or -1 for an unknown member, -2 for a wrong password, -3 when not connected.
        /// </summary>
        public int Login(string memberID, string passwordMD5)
        {
            lock (clients)
            {
                if (!clients.Contains(this))
                    return -3;
                JObject found = Members().FirstOrDefault(m => (string)m["ID"] == memberID);
                if (found == null)
                    return -1;
                if (PasswordOf(found) != passwordMD5)
                {
                    Core.Log("LOGIN", "Member " + memberID + " log-in refused: wrong password");
                    return -2;
                }
                member = found;
            }
            Core.Log("LOGIN", "Member " + memberID + " logged in");
            return 1;
        }

        /// <summary>Logs the member out; the other clients hear topic "MEMBER_LOGOUT".</summary>
        public void Logout()
        {
            string id = LoginID;
            lock (clients)
                member = null;
            TopicPublish("MEMBER_LOGOUT", 0, id, "");
        }

        /// <summary>
        /// The core's commands: 2 asks for a permission's entries (answered in OnCommandMsg(4, 1) with its name),
        /// 3 reads entry number lParam of it (this member service grants no permission: no entry is held, ""),
        /// 8 registers the client version (lParam), 12 registers the core's bitness (lParam), 20 keeps the
        /// log-in options (remember ID, password, auto log-in as three digits), 30 unlocks (told to the other
        /// clients as "App_UnlockScreen"), 33 arms the idle lock (lParam minutes, 0 off) and 100 clears the
        /// history cache (this core builds its history from the data file and caches none). Others are not
        /// supported: -1.
        /// </summary>
        public int DoSomething(int nCmd, int lParam, string strParam, ref object result)
        {
            switch (nCmd)
            {
                case 2:
                    Raise(() => { if (OnCommandMsg != null) OnCommandMsg(4, 1, strParam); });
                    return 0;
                case 3:
                    result = "";
                    return 0;
                case 8:
                    SetService("ClientVersion", lParam.ToString());
                    return 0;
                case 20:
                    SetService("LoginOptions", lParam.ToString("000"));
                    return 0;
                case 100:
                    return 0;
                case 12:
                    SetService("TCoreBits", lParam.ToString());
                    return 0;
                case 30:
                    lock (clients)
                        locked = false;
                    TopicPublish("App_UnlockScreen", 0, "", "");
                    return 0;
                case 33:
                    SetService("LockMinute", lParam.ToString());
                    lock (clients)
                        lockMinutes = lParam;
                    if (lParam > 0 && idleTimer == null)
                        idleTimer = new Timer(CheckIdle, null, 10000, 10000);
                    return 0;
                default:
                    return -1;
            }
        }

        private static int lockMinutes;
        private static bool locked;
        private static Timer idleTimer;

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>The idle lock: no input for the armed minutes sends "App_LockScreen" to every client, once until unlocked.</summary>
        private static void CheckIdle(object state)
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            if (!GetLastInputInfo(ref info))
                return;
            uint idle = (uint)Environment.TickCount - info.dwTime;
            lock (clients)
            {
                if (locked || lockMinutes <= 0 || member == null || idle < lockMinutes * 60000u)
                    return;
                locked = true;
            }
            Publish("App_LockScreen", 0, "", "");
        }

        /// <summary>Sends a topic on the core's bus: the other member clients of every process hear it (OnSetTopic), on a pool thread.</summary>
        public int TopicPublish(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            TopicBus.Publish(new TopicBus.Message { Topic = strTopic, LParam = lParam, Param = strParam, Value = pvParam == null ? null : pvParam.ToString() }, this);
            return 0;
        }

        /// <summary>
        /// A message of the bus for this process's member clients: a topic to each but its sender; a member's order
        /// alert (OnCommandMsg(6, code, order)) to each when that member is the one logged in here.
        /// </summary>
        private static void Hear(TopicBus.Message message, object sender)
        {
            MemberLoginAPI[] targets;
            lock (clients)
                targets = message.Kind == "Alert" ? (member != null && (string)member["ID"] == message.Member ? clients.ToArray() : new MemberLoginAPI[0])
                    : clients.Where(c => c != sender).ToArray();
            foreach (MemberLoginAPI api in targets)
                Raise(() =>
                {
                    object pv = message.Value;
                    if (message.Kind == "Alert" && api.OnCommandMsg != null)
                        api.OnCommandMsg(6, message.LParam, message.Param);
                    else if (message.Kind != "Alert" && api.OnSetTopic != null)
                        api.OnSetTopic(message.Topic, message.LParam, message.Param, ref pv);
                });
        }

        public int TopicPublish(string strTopic, int lParam, string strParam, object pvParam)
        {
            return TopicPublish(strTopic, lParam, strParam, ref pvParam);
        }

        /// <summary>Stores a general-service value; every client hears OnGeneralServiceUpdate.</summary>
        public void SetGeneralService(string key, string value)
        {
            SetService(key, value);
        }

        public string GetGeneralService(string key)
        {
            string value;
            lock (clients)
                return key != null && services.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>The logged-in member's expiry date of a permission ("yyyy/MM/dd"), or "" when none.</summary>
        public string GetPermissionExpire(int permissionId)
        {
            lock (clients)
                return member == null || member["Expire"] == null ? "" : (string)member["Expire"][permissionId.ToString()] ?? "";
        }

        /// <summary>The logged-in member's app service keys as a JSON list ("[]" when it holds none).</summary>
        public string GetAppServiceKeyList(string appId)
        {
            lock (clients)
                return member == null || member["ServiceKeys"] == null ? "[]" : member["ServiceKeys"].ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void SetService(string key, string value)
        {
            MemberLoginAPI[] all;
            lock (clients)
            {
                services[key] = value ?? "";
                all = clients.ToArray();
            }
            foreach (MemberLoginAPI api in all)
                Raise(() => { if (api.OnGeneralServiceUpdate != null) api.OnGeneralServiceUpdate(); });
        }

        /// <summary>
        /// The core's order alerts to the logged-in member's clients: OnCommandMsg(6, 1) for a fill, (6, 2) for a
        /// rejected order, with the order as JSON (prices scaled by 10^10).
        /// </summary>
        internal static void OrderAlert(OrderRecord order)
        {
            OrderAlert(order, order.ExecType == Core.Trade ? 1 : order.ExecType == Core.Rejected ? 2 : 0);
        }

        /// <summary>
        /// An order alert of the code (1 fill, 2 rejected, 5 market order not filled in time; 0 sends none), on the
        /// bus to the log-in clients of the order's member (UserKey1, else the member logged in here) in every process.
        /// </summary>
        internal static void OrderAlert(OrderRecord order, int code)
        {
            string memberID = string.IsNullOrEmpty(order.UserKey1) ? LoginID : order.UserKey1;
            if (code == 0 || memberID == "")
                return;
            string json = new JObject
            {
                ["BrokerName"] = order.BrokerID, ["Account"] = order.Account, ["Symbol"] = order.Symbol, ["Side"] = order.Side.ToString(),
                ["OrderQty"] = order.OrderQty.ToString(), ["CumQty"] = order.CumQty.ToString(), ["AvgPrice"] = order.AvgPrice.ToString(),
                ["ExecType"] = order.ExecType.ToString(), ["ExecTypeText"] = order.ExecType == Core.Rejected ? "Rejected" : "Trade",
                ["OrderType"] = order.OrderType.ToString(), ["OrderID"] = order.OrderID
            }.ToString(Newtonsoft.Json.Formatting.None);
            TopicBus.Publish(new TopicBus.Message { Kind = "Alert", Member = memberID, LParam = code, Param = json }, null);
        }

        /// <summary>Sends a topic from the core itself on the bus: every member client (and quote client that subscribed it) hears it.</summary>
        internal static void Publish(string strTopic, int lParam, string strParam, object pvParam)
        {
            TopicBus.Publish(new TopicBus.Message { Topic = strTopic, LParam = lParam, Param = strParam, Value = pvParam == null ? null : pvParam.ToString() }, null);
        }

        /// <summary>Members' changed passwords (Base64 MD5) by ID, kept in TCoreState.json.</summary>
        private static readonly Dictionary<string, string> memberPasswords = CoreState.Get<Dictionary<string, string>>("MemberPasswords");

        /// <summary>The member's password: the one changed last, else the data file's (call under the clients' lock).</summary>
        private static string PasswordOf(JObject found)
        {
            string changed;
            return memberPasswords.TryGetValue((string)found["ID"], out changed) ? changed : (string)found["PasswordMD5"];
        }

        /// <summary>The members of the core's data file (the global setting "TCoreDataFile", else TCoreData.json).</summary>
        private static IEnumerable<JObject> Members()
        {
            JArray members = DataFile.Section("Members") as JArray;
            return members == null ? new JObject[0] : members.OfType<JObject>();
        }

        private static void Raise(Action action)
        {
            Core.Post(action);
        }
    }
}

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx
    {
        /// <summary>
        /// A general query. The two-step verification of a trade account's log-in ("VERTIFICATE" and
        /// "VERTIFICATE_DDA_CODE" with "ACCOUNT_MASK=...&amp;PASSWORD=code[&amp;EXPIRE=1]", "VERTIFICATE_DDA" and
        /// "RESENDVERIFYCODE" to send the code) goes to the trade-account service. The other queries (an account's
        /// option exercises, hold prompts and cover shortages at its log-in) find nothing the core holds, so nothing
        /// comes back on "GENERAL.QUERY.RETURN" (whose answers the launcher shows as prompts). Returns 0.
        /// </summary>
        public int GeneralQuery(int count, string queryName, string param, int type, string userData)
        {
            TCTradeAccountAPILib.TradeAccountAPI.Verify(queryName, param ?? "", userData ?? "");
            return 0;
        }
    }
}

namespace TCQuoteAdvAPILib
{
    public partial class QuoteAdvAPI
    {
        private static int greekEngineStatus;

        /// <summary>1 while the Greeks engine runs, else 0.</summary>
        public int GreekEngineStatus()
        {
            return greekEngineStatus;
        }

        public int StartGreekEngine()
        {
            greekEngineStatus = 1;
            return 0;
        }

        public int StopGreekEngine()
        {
            greekEngineStatus = 0;
            return 0;
        }

        public string GetInstrumentInfo(string key, string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            string value;
            return data != null && data.Info.TryGetValue(key, out value) ? value : "";
        }

        public void Disconnect() { }
    }
}

namespace TCQuoteAccountAPILib
{
    public partial class QuoteAccountAPI
    {
        public void Disconnect() { }
    }
}

namespace TCTradeAccountAPILib
{
    public partial class TradeAccountAPI
    {
        /// <summary>Forgets the remembered password of a broker account; 0, or -1 for an unknown account.</summary>
        public int ResetAccountPassword(string brokerID, string account)
        {
            lock (Core.Sync)
            {
                if (Core.FindAccount(brokerID, account) == null)
                    return -1;
            }
            lock (clients)
            {
                remembered.Remove(brokerID + "-" + account);
                Save();
                return 0;
            }
        }

        public void Disconnect()
        {
            lock (clients)
                clients.Remove(this);
        }
    }

    public partial class TradeAlertItem
    {
        public string Symbol { get; set; }
    }
}

namespace TCTradeAdvAPILib
{
    public partial class TradeAdvAPI
    {
        public void Disconnect() { }
    }

    public partial class OrderSecurityItem
    {
        public string Symbol { get; set; }
    }
}

// ---- The settings and account windows of the launcher (its SystemManager): trade accounts and their
// log-in state, account groups, the alert and order-security rules, user configurations, quote sources,
// the Greeks engine's options, MCgo push settings, trade customs and the rollover orders (ExtendOrder).
// What a server keeps between runs (remembered passwords, auto log-in, groups, rules, configurations,
// options, rollovers) is kept in TCoreState.json in the users folder.

namespace TradingCore
{
    /// <summary>
    /// What the core keeps for the member between runs (its server state): sections of TCoreState.json in
    /// the users folder (Users\ at the root, the same for every app's process), read once and written on each
    /// change. Without a program root nothing is kept.
    /// </summary>
    internal static class CoreState
    {
        private static readonly object sync = new object();
        private static JObject state;

        private static string FilePath
        {
            get { return string.IsNullOrEmpty(I4Framework.Prop.AppRootPath) ? null : Path.Combine(I4Framework.Prop.AppRootPath, "Users", "TCoreState.json"); }
        }

        internal static T Get<T>(string name) where T : new()
        {
            lock (sync)
            {
                if (state == null)
                {
                    try
                    {
                        state = FilePath != null && File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                    }
                    catch (Exception ex) when (ex is IOException || ex is Newtonsoft.Json.JsonException)
                    {
                        // An unreadable file is started afresh (and replaced at the next change).
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TradingCore", "TCoreState.json: " + ex.Message);
                        state = new JObject();
                    }
                }
                JToken value = state[name];
                return value == null ? new T() : value.ToObject<T>();
            }
        }

        internal static void Set(string name, object value)
        {
            lock (sync)
            {
                if (state == null)
                    Get<JObject>(name);
                state[name] = JToken.FromObject(value);
                try
                {
                    if (FilePath != null)
                        File.WriteAllText(FilePath, state.ToString());
                }
                catch (IOException ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TradingCore", "TCoreState.json: " + ex.Message);
                }
            }
        }

        /// <summary>The number after the prefix of the highest id kept, plus one.</summary>
        internal static int Next(IEnumerable<string> ids, string prefix)
        {
            int max = 0, n;
            foreach (string id in ids)
                if (id != null && id.StartsWith(prefix) && int.TryParse(id.Substring(prefix.Length), out n) && n > max)
                    max = n;
            return max + 1;
        }
    }

    /// <summary>The sections of the core's data file (the global setting "TCoreDataFile", else TCoreData.json).</summary>
    internal static class DataFile
    {
        internal static JToken Section(string name)
        {
            string file = I4Framework.Func.GetAppGlobalPermanentData("TCoreDataFile", "");
            if (file == "")
                file = Path.Combine(Path.GetDirectoryName(typeof(Core).Assembly.Location), "TCoreData.json");
            if (!File.Exists(file))
                return null;
            return JObject.Parse(File.ReadAllText(file))[name];
        }

        /// <summary>The broker entries ("Brokers": BrokerID, BrokerName, Group, Adapter, CanChangePassword, permissions).</summary>
        internal static JObject Broker(string brokerID)
        {
            JArray brokers = Section("Brokers") as JArray;
            return brokers == null ? null : brokers.OfType<JObject>().FirstOrDefault(b => (string)b["BrokerID"] == brokerID);
        }
    }
}

namespace TCMemberLoginAPILib
{
    public partial class MemberLoginAPI
    {
        /// <summary>
        /// Encodes one character of a trade password as the core takes it: its code, mixed with 0xA5,
        /// in decimal. The trade-account API decodes it (TradeAccountAPI.Decode).
        /// </summary>
        public string IceEncode(sbyte ch)
        {
            return (((byte)ch) ^ 0xA5).ToString();
        }

        /// <summary>Removes a trade account from the member: its clients hear OnTradeStatus -1.</summary>
        public int RemoveTradeAccount(string brokerID, string inventorID)
        {
            return TCTradeAccountAPILib.TradeAccountAPI.Remove(brokerID, inventorID);
        }

        /// <summary>
        /// Changes the logged-in member's password (Base64 MD5, as at log-in). The result goes to every
        /// member client as topic PASSWORD_UPDATE "account,MEMBER,message,0" (or 1 for a wrong old password).
        /// The new password is kept in TCoreState.json ("MemberPasswords"), which Login checks before the data file.
        /// Returns 0, or -3 when no member is logged in.
        /// </summary>
        public int ChangePassword(string account, string oldPasswordMD5, string newPasswordMD5)
        {
            bool ok;
            lock (clients)
            {
                if (member == null)
                    return -3;
                ok = PasswordOf(member) == oldPasswordMD5;
                if (ok)
                {
                    memberPasswords[(string)member["ID"]] = newPasswordMD5;
                    CoreState.Set("MemberPasswords", memberPasswords);
                }
            }
            Publish("PASSWORD_UPDATE", 0, account + ",MEMBER," + (ok ? "The password was changed." : "The old password is wrong.") + "," + (ok ? "0" : "1"), "");
            return 0;
        }

        public int DoSomething(int nCmd, int lParam, string strParam)
        {
            object result = null;
            return DoSomething(nCmd, lParam, strParam, ref result);
        }

        public int TopicPublish(string strTopic, int lParam, string strParam)
        {
            object pvParam = "";
            return TopicPublish(strTopic, lParam, strParam, ref pvParam);
        }
    }
}

namespace TCTradeAccountAPILib
{
    public delegate void _ITradeAccountAPIEvents_OnAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler(int lCount);
    public delegate void _ITradeAccountAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);
    public delegate void _ITradeAccountAPIEvents_OnTradeStatusEventHandler(string BrokerID, string InventorID, string InventorName, int Status);

    /// <summary>
    /// The member's trade accounts: each account of the data file is an investor of its broker with that
    /// one account. Log-in states 0 not logged in, 1 logging in, 2 logged in; passwords from the data file's
    /// "TradeAccountPasswords" ("BrokerID-Account": password), the one of the last log-in remembered.
    /// </summary>
    public partial class TradeAccountAPI
    {
        private static readonly List<TradeAccountAPI> clients = new List<TradeAccountAPI>();
        private static readonly Dictionary<string, int> status = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> autoLogin = CoreState.Get<Dictionary<string, int>>("AutoLogin");
        private static readonly Dictionary<string, string> remembered = CoreState.Get<Dictionary<string, string>>("RememberedPasswords");
        private static readonly Dictionary<string, string> changedPasswords = CoreState.Get<Dictionary<string, string>>("TradeAccountPasswords");
        private static readonly HashSet<string> removed = CoreState.Get<HashSet<string>>("RemovedTradeAccounts");
        /// <summary>The user's groups: name and "BrokerID:Account:Type:Multiple:Name|...".</summary>
        private static readonly List<string[]> groups = CoreState.Get<List<string[]>>("AccountGroups");
        private static readonly List<TradeAlertItem> alerts = CoreState.Get<List<TradeAlertItem>>("TradeAlerts");
        private static int nextAlert = CoreState.Next(alerts.Select(a => a.AlertID), "TA");
        /// <summary>The separator of a packed "password, quote account, quote password" log-in.</summary>
        private const string Separator = "\\\\|||//";

        public event _ITradeAccountAPIEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ITradeAccountAPIEvents_OnGroupAccountUpdateEventHandler OnGroupAccountUpdate;
        public event _ITradeAccountAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITradeAccountAPIEvents_OnTradeStatusEventHandler OnTradeStatus;

        private static List<AccountData> Investors()
        {
            lock (Core.Sync)
                return Core.Accounts.Where(a => !removed.Contains(a.Mask)).ToList();
        }

        private static List<string> Brokers()
        {
            return Investors().Select(a => a.BrokerID).Distinct().ToList();
        }

        internal static int StatusOf(string brokerID, string inventorID)
        {
            int value;
            lock (clients)
                return status.TryGetValue(brokerID + "-" + inventorID, out value) ? value : 0;
        }

        /// <summary>
        /// Connects to the core: the brokers are ready (OnCommandMsg 3 with their count), then the investors,
        /// the groups and each investor's state follow. Investors set to log in automatically whose password
        /// is remembered log in.
        /// </summary>
        public int Connect(string host, string systemName)
        {
            lock (clients)
                if (!clients.Contains(this))
                    clients.Add(this);
            List<AccountData> investors = Investors();
            int brokers = Brokers().Count, groupCount;
            lock (clients)
                groupCount = groups.Count;
            Core.Post(() =>
            {
                if (OnCommandMsg != null) OnCommandMsg(3, brokers, "");
                if (OnAccountUpdate != null) OnAccountUpdate(investors.Count);
                if (OnGroupAccountUpdate != null) OnGroupAccountUpdate(groupCount);
                foreach (AccountData a in investors)
                    if (OnTradeStatus != null) OnTradeStatus(a.BrokerID, a.Account, a.AccountName, StatusOf(a.BrokerID, a.Account));
                foreach (AccountData a in investors)
                {
                    string password;
                    lock (clients)
                        password = GetValue(autoLogin, a.Mask) == 1 && StatusOf(a.BrokerID, a.Account) == 0 && remembered.ContainsKey(a.Mask) ? remembered[a.Mask] : null;
                    if (password != null)
                        Login(a.BrokerID, a.Account, password, 0);
                }
            });
            return 1;
        }

        /// <summary>Keeps the member's trade-account state (under the clients' lock) for the next run.</summary>
        private static void Save()
        {
            CoreState.Set("AutoLogin", autoLogin);
            CoreState.Set("RememberedPasswords", remembered);
            CoreState.Set("TradeAccountPasswords", changedPasswords);
            CoreState.Set("RemovedTradeAccounts", removed);
            CoreState.Set("AccountGroups", groups);
        }

        private static int GetValue(Dictionary<string, int> values, string key)
        {
            int value;
            return values.TryGetValue(key, out value) ? value : 0;
        }

        private static void SetStatus(AccountData investor, int value)
        {
            TradeAccountAPI[] all;
            lock (clients)
            {
                status[investor.Mask] = value;
                all = clients.ToArray();
            }
            foreach (TradeAccountAPI api in all)
                if (api.OnTradeStatus != null)
                    api.OnTradeStatus(investor.BrokerID, investor.Account, investor.AccountName, value);
            TCQuoteAccountAPILib.QuoteAccountAPI.BrokerChanged(investor.BrokerID);
        }

        /// <summary>The characters IceEncode gave, joined by '|', back as the typed text.</summary>
        internal static string Decode(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return "";
            try
            {
                return new string(encoded.Split('|').Select(c => (char)(int.Parse(c) ^ 0xA5)).ToArray());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string PasswordOf(string mask)
        {
            lock (clients)
                if (changedPasswords.ContainsKey(mask))
                    return changedPasswords[mask];
            JObject passwords = DataFile.Section("TradeAccountPasswords") as JObject;
            return passwords == null ? null : (string)passwords[mask];
        }

        /// <summary>
        /// Logs an investor in with its password (IceEncode'd, or packed with the quote account and password):
        /// state 1, then 2 and the password remembered, or back to 0 with OnCommandMsg(1, -1) for a wrong one.
        /// Returns 0, or -1 for an unknown investor.
        /// </summary>
        public int Login(string brokerID, string inventorID, string password, int flag)
        {
            AccountData investor = Investors().FirstOrDefault(a => a.BrokerID == brokerID && a.Account == inventorID);
            if (investor == null)
                return -1;
            string tradePassword = (password ?? "").Split(new[] { Separator }, StringSplitOptions.None)[0].Trim();
            Core.Post(() =>
            {
                SetStatus(investor, 1);
                string expected = PasswordOf(investor.Mask);
                if (expected != null && Decode(tradePassword) == expected)
                {
                    lock (clients)
                    {
                        remembered[investor.Mask] = password;
                        Save();
                    }
                    Core.Log("LOGIN", "Trade account " + investor.Mask + " logged in");
                    if (!AskVerification(investor))
                        SetStatus(investor, 2);
                }
                else
                {
                    Core.Log("LOGIN", "Trade account " + investor.Mask + " log-in refused: wrong password");
                    SetStatus(investor, 0);
                    foreach (TradeAccountAPI api in Clients())
                        if (api.OnCommandMsg != null)
                            api.OnCommandMsg(1, -1, investor.Mask + " log-in failed: wrong password");
                }
            });
            return 0;
        }

        #region two-step verification
        private static readonly Dictionary<string, string> pendingCodes = new Dictionary<string, string>();
        private static readonly HashSet<string> trusted = CoreState.Get<HashSet<string>>("TrustedTwoStep");
        private static readonly Random codes = new Random();

        /// <summary>
        /// An account with a phone in the data file's "TradeAccountTwoStep" ("BrokerID-Account": phone), not
        /// trusted from an earlier verification, stays logging in: its verification is registered and the member
        /// clients hear topic VERTIFICATE_RHQ_CODE ("BrokerID-Account;phone;7D;0"), whose window asks for the code
        /// as it opens (RESENDVERIFYCODE, or VERTIFICATE_DDA), which sends it. True when a code was asked.
        /// </summary>
        private static bool AskVerification(AccountData investor)
        {
            JObject phones = DataFile.Section("TradeAccountTwoStep") as JObject;
            string phone = phones == null ? null : (string)phones[investor.Mask];
            lock (clients)
            {
                if (string.IsNullOrEmpty(phone) || trusted.Contains(investor.Mask))
                    return false;
                pendingCodes[investor.Mask] = null;
            }
            TCMemberLoginAPILib.MemberLoginAPI.Publish("VERTIFICATE_RHQ_CODE", 0, investor.Mask + ";" + phone + ";7D;0", null);
            return true;
        }

        private static void SendCode(string mask, string phone)
        {
            string code;
            lock (clients)
                pendingCodes[mask] = code = codes.Next(0, 1000000).ToString("000000");
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TradingCore SMS", "to " + phone + ": the verification code of " + mask + " is " + code);
            Core.Log("SMS", "to " + phone + ": the verification code of " + mask + " is " + code);
        }

        /// <summary>
        /// The verification queries (see TCQuoteAPIEx.GeneralQuery). A right code logs the account in and,
        /// with EXPIRE=1, trusts it from then on; a wrong one ends the log-in. Either way the member clients
        /// hear topic TRADE.VERTIFICATE (lParam 1 or 0). False for any other query.
        /// </summary>
        internal static bool Verify(string queryName, string param, string mask)
        {
            string Value(string key) => param.Split('&').Where(p => p.StartsWith(key + "=")).Select(p => p.Substring(key.Length + 1)).FirstOrDefault() ?? "";
            if (queryName == "VERTIFICATE_DDA" || queryName == "RESENDVERIFYCODE")
            {
                JObject phones = DataFile.Section("TradeAccountTwoStep") as JObject;
                bool pending;
                lock (clients)
                    pending = pendingCodes.ContainsKey(mask);
                if (pending && phones != null && phones[mask] != null)
                    SendCode(mask, (string)phones[mask]);
                return true;
            }
            if (queryName != "VERTIFICATE" && queryName != "VERTIFICATE_DDA_CODE")
                return false;
            if (Value("ACCOUNT_MASK") != "")
                mask = Value("ACCOUNT_MASK");
            AccountData investor = Investors().FirstOrDefault(a => a.Mask == mask);
            string code;
            bool ok;
            lock (clients)
            {
                ok = investor != null && pendingCodes.TryGetValue(mask, out code) && code == Value("PASSWORD");
                pendingCodes.Remove(mask);
                if (ok && Value("EXPIRE") == "1")
                {
                    trusted.Add(mask);
                    CoreState.Set("TrustedTwoStep", trusted);
                }
            }
            if (investor != null)
                Core.Post(() =>
                {
                    SetStatus(investor, ok ? 2 : 0);
                    TCMemberLoginAPILib.MemberLoginAPI.Publish("TRADE.VERTIFICATE", ok ? 1 : 0, mask, "");
                });
            return true;
        }
        #endregion

        private static TradeAccountAPI[] Clients()
        {
            lock (clients)
                return clients.ToArray();
        }

        public int Logout(string brokerID, string inventorID)
        {
            AccountData investor = Investors().FirstOrDefault(a => a.BrokerID == brokerID && a.Account == inventorID);
            if (investor == null)
                return -1;
            Core.Post(() => SetStatus(investor, 0));
            return 0;
        }

        /// <summary>Removes an investor from the member (memberAPI.RemoveTradeAccount): its clients hear state -1.</summary>
        internal static int Remove(string brokerID, string inventorID)
        {
            AccountData investor = Investors().FirstOrDefault(a => a.BrokerID == brokerID && a.Account == inventorID);
            if (investor == null)
                return -1;
            lock (clients)
            {
                removed.Add(investor.Mask);
                status.Remove(investor.Mask);
                remembered.Remove(investor.Mask);
                Save();
            }
            Core.Post(() =>
            {
                foreach (TradeAccountAPI api in Clients())
                    if (api.OnTradeStatus != null)
                        api.OnTradeStatus(investor.BrokerID, investor.Account, investor.AccountName, -1);
            });
            return 0;
        }

        public int GetAutoLogin(string brokerID, string inventorID)
        {
            lock (clients)
                return GetValue(autoLogin, brokerID + "-" + inventorID);
        }

        public int SetAutoLogin(string brokerID, string inventorID, int value)
        {
            lock (clients)
            {
                autoLogin[brokerID + "-" + inventorID] = value;
                Save();
            }
            return 0;
        }

        /// <summary>The password of the investor's last log-in, as it was given, or "".</summary>
        public string GetAccountPassword(string brokerID, string inventorID)
        {
            string value;
            lock (clients)
                return remembered.TryGetValue(brokerID + "-" + inventorID, out value) ? value : "";
        }

        /// <summary>
        /// Changes an investor's password (both IceEncode'd). The result goes to the member clients as topic
        /// PASSWORD_UPDATE "BrokerID-Account,TRADE,message,0" (or 1 for a wrong old password). Returns 0, or -1.
        /// </summary>
        public int ChangeAccountPassword(string brokerID, string inventorID, string oldPassword, string newPassword)
        {
            AccountData investor = Investors().FirstOrDefault(a => a.BrokerID == brokerID && a.Account == inventorID);
            if (investor == null)
                return -1;
            bool ok = PasswordOf(investor.Mask) == Decode(oldPassword) && Decode(newPassword) != "";
            if (ok)
                lock (clients)
                {
                    changedPasswords[investor.Mask] = Decode(newPassword);
                    remembered.Remove(investor.Mask);
                    Save();
                }
            TCMemberLoginAPILib.MemberLoginAPI.Publish("PASSWORD_UPDATE", 0, investor.Mask + ",TRADE," + (ok ? "The password was changed." : "The old password is wrong.") + "," + (ok ? "0" : "1"), "");
            return 0;
        }

        /// <summary>The group of a broker (its "Group" in the data file's "Brokers"), else the broker itself.</summary>
        public string GetBrokerGroup(string brokerID)
        {
            JObject broker = DataFile.Broker(brokerID);
            string group = broker == null ? null : (string)broker["Group"];
            return string.IsNullOrEmpty(group) ? brokerID ?? "" : group;
        }

        /// <summary>A permission of a broker ("NeedQuotePwd" ...) from its data-file entry, or "".</summary>
        public string GetPermission(string brokerID, string key)
        {
            JObject broker = DataFile.Broker(brokerID);
            return broker == null || broker[key] == null ? "" : (string)broker[key];
        }

        /// <summary>The investor's accounts (its one account): with index -1 and no item, their count.</summary>
        public int GetAccount(string brokerID, string inventorID, int index, AccountItem item)
        {
            AccountData investor = Investors().FirstOrDefault(a => a.BrokerID == brokerID && a.Account == inventorID);
            if (investor == null)
                return 0;
            if (item == null || index < 0)
                return 1;
            if (index > 0)
                return 0;
            item.Fill(investor, StatusOf(investor.BrokerID, investor.Account), "1");
            return 1;
        }

        /// <summary>The investor's account state at its broker (0 in good standing).</summary>
        public int GetAccountStatus(string brokerID, string inventorID)
        {
            return 0;
        }

        public int GetBroker(int index, BrokerItem item)
        {
            List<string> brokers = Brokers();
            if (index < 0 || index >= brokers.Count)
                return 0;
            JObject broker = DataFile.Broker(brokers[index]);
            item.BrokerID = brokers[index];
            item.BrokerName = broker == null || broker["BrokerName"] == null ? brokers[index] : (string)broker["BrokerName"];
            item.CanChangePassword = broker == null || broker["CanChangePassword"] == null ? 0 : (int)broker["CanChangePassword"];
            return 1;
        }

        public int GetInvestor(int index, InvestorItem item)
        {
            List<AccountData> investors = Investors();
            if (index < 0 || index >= investors.Count)
                return 0;
            JObject broker = DataFile.Broker(investors[index].BrokerID);
            item.BrokerID = investors[index].BrokerID;
            item.InvestorID = investors[index].Account;
            item.InvestorName = investors[index].AccountName;
            item.Adapter = broker == null || broker["Adapter"] == null ? "" : (string)broker["Adapter"];
            return 1;
        }

        public int GetGroupAccount(int index, GroupAccountItem item)
        {
            string[] group;
            lock (clients)
            {
                if (index < 0 || index >= groups.Count)
                    return 0;
                group = groups[index];
            }
            item.UserAdd = 1;
            item.Name = group[0];
            item.Accounts = GroupAccounts(group[1]);
            return 1;
        }

        /// <summary>Adds (or replaces) a group of the user: "BrokerID:Account:Type:Multiple:Name|...".</summary>
        public int AddGroupAccount(string groupName, string accountList)
        {
            if (string.IsNullOrEmpty(groupName))
                return -1;
            lock (clients)
            {
                groups.RemoveAll(g => g[0] == groupName);
                groups.Add(new[] { groupName, accountList ?? "" });
                Save();
            }
            GroupsChanged();
            return 0;
        }

        /// <summary>A group's accounts, each with its multiple and its log-in state now.</summary>
        private static List<AccountItem> GroupAccounts(string accountList)
        {
            List<AccountItem> accounts = new List<AccountItem>();
            foreach (string entry in accountList.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split(':');
                if (f.Length < 5)
                    continue;
                AccountData data = Core.FindAccount(f[0], f[1]);
                AccountItem account = new AccountItem();
                if (data != null)
                    account.Fill(data, StatusOf(data.BrokerID, data.Account), f[3]);
                else
                {
                    account.BrokerID = f[0];
                    account.Account = f[1];
                    account.AccountType = f[2];
                    account.AccountName = f[4];
                    account.Multiple = f[3];
                }
                accounts.Add(account);
            }
            return accounts;
        }

        public int RemoveGroupAccount(string groupName)
        {
            int count;
            lock (clients)
            {
                count = groups.RemoveAll(g => g[0] == groupName);
                Save();
            }
            if (count > 0)
                GroupsChanged();
            return count > 0 ? 0 : -1;
        }

        private static void GroupsChanged()
        {
            int count;
            lock (clients)
                count = groups.Count;
            Core.Post(() =>
            {
                foreach (TradeAccountAPI api in Clients())
                    if (api.OnGroupAccountUpdate != null)
                        api.OnGroupAccountUpdate(count);
            });
        }

        #region trade-alert rules
        /// <summary>The symbols (products) that have rules, joined by ';'.</summary>
        public string GetTradeAlertSymbolList()
        {
            lock (alerts)
                return string.Join(";", alerts.Select(a => a.Symbol ?? "").Distinct());
        }

        public int GetTradeAlertItemCount(string account, string symbol)
        {
            lock (alerts)
                return alerts.Count(a => a.Account == account && (a.Symbol ?? "") == (symbol ?? ""));
        }

        public int GetTradeAlert(string account, string symbol, int index, TradeAlertItem item)
        {
            lock (alerts)
            {
                List<TradeAlertItem> found = alerts.Where(a => a.Account == account && (a.Symbol ?? "") == (symbol ?? "")).ToList();
                if (index < 0 || index >= found.Count)
                    return 0;
                found[index].CopyTo(item);
                return 1;
            }
        }

        /// <summary>
        /// Keeps a rule by its Action: 1 adds it (its AlertID is set on the item), 2 changes the rule of its
        /// AlertID, 3 deletes it; -1 and -2 delete every rule. Returns 0, or -1 for an unknown AlertID.
        /// </summary>
        public int SetTradeAlert(TradeAlertItem item)
        {
            lock (alerts)
            {
                int ret = KeepTradeAlert(item);
                CoreState.Set("TradeAlerts", alerts);
                return ret;
            }
        }

        private static int KeepTradeAlert(TradeAlertItem item)
        {
            {
                switch (item.Action)
                {
                    case 1:
                        item.AlertID = "TA" + (nextAlert++);
                        TradeAlertItem stored = new TradeAlertItem();
                        item.CopyTo(stored);
                        alerts.Add(stored);
                        return 0;
                    case 2:
                        TradeAlertItem old = alerts.FirstOrDefault(a => a.AlertID == item.AlertID);
                        if (old == null)
                            return -1;
                        item.CopyTo(old);
                        return 0;
                    case 3:
                        return alerts.RemoveAll(a => a.AlertID == item.AlertID) > 0 ? 0 : -1;
                    case -1:
                    case -2:
                        alerts.Clear();
                        return 0;
                    default:
                        return -1;
                }
            }
        }
        #endregion
    }

    public partial class TradeAlertItem
    {
        public string Account { get; set; } = "";
        public int Action { get; set; }
        public string AlertID { get; set; } = "";
        public int ConditionType { get; set; }
        public string Exchange { get; set; } = "";
        public string Frequency { get; set; } = "";
        public int Interval { get; set; }
        public int Side { get; set; }
        public int Status { get; set; }
        public string SymbolType { get; set; } = "";
        public int Trades { get; set; }
        public string UserKey { get; set; } = "";
        public string Extend { get; set; } = "";

        internal void CopyTo(TradeAlertItem to)
        {
            to.Account = Account; to.Action = Action; to.AlertID = AlertID; to.ConditionType = ConditionType; to.Exchange = Exchange;
            to.Frequency = Frequency; to.Interval = Interval; to.Side = Side; to.Status = Status; to.Symbol = Symbol;
            to.SymbolType = SymbolType; to.Trades = Trades; to.UserKey = UserKey; to.Extend = Extend;
        }
    }

    public partial class InvestorItem
    {
        public string BrokerID { get; set; } = "";
        public string InvestorID { get; set; } = "";
        public string InvestorName { get; set; } = "";
        public string Adapter { get; set; } = "";
    }

    public partial class BrokerItem
    {
        public string BrokerID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public int CanChangePassword { get; set; }
    }

    /// <summary>An account of an investor or a group; GetItemData("Mulitple") is its multiple in a group.</summary>
    public partial class AccountItem
    {
        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string AccountType { get; set; } = "";
        public int Status { get; set; }
        public string BrokerID { get; set; } = "";
        public string BrokerType { get; set; } = "";
        public string InvestorID { get; set; } = "";
        public string InvestorName { get; set; } = "";
        public string OrderExchange { get; set; } = "";
        internal string Multiple = "1";

        internal void Fill(AccountData data, int status, string multiple)
        {
            Account = data.Account; AccountName = data.AccountName; AccountType = data.AccountType; Status = status;
            BrokerID = data.BrokerID; BrokerType = data.AccountType; InvestorID = data.Account; InvestorName = data.AccountName;
            Multiple = multiple;
        }

        internal void CopyTo(AccountItem to)
        {
            to.Account = Account; to.AccountName = AccountName; to.AccountType = AccountType; to.BrokerID = BrokerID;
            to.BrokerType = BrokerType; to.InvestorID = InvestorID; to.InvestorName = InvestorName; to.OrderExchange = OrderExchange;
            to.Multiple = Multiple;
            to.Status = TradeAccountAPI.StatusOf(BrokerID, InvestorID);
        }

        /// <summary>"Mulitple" (the multiple in a group); the core keeps no other attribute of an account: "".</summary>
        public string GetItemData(string key)
        {
            return key == "Mulitple" ? Multiple : "";
        }
    }

    public partial class GroupAccountItem
    {
        public int UserAdd { get; set; }
        internal string Name = "";
        internal List<AccountItem> Accounts = new List<AccountItem>();

        public string GetGroupName() { return Name; }
        public int GetSubAccountCount() { return Accounts.Count; }

        public int GetSubAccountItem(int index, AccountItem item)
        {
            if (index < 0 || index >= Accounts.Count)
                return 0;
            Accounts[index].CopyTo(item);
            return 1;
        }
    }
}

namespace TCTradeAdvAPILib
{
    /// <summary>
    /// The advanced trade service: order-security rules, order-status alert times, the MCgo push
    /// settings and the trade customs (per account and product type, JSON).
    /// </summary>
    public partial class TradeAdvAPI
    {
        private static readonly List<OrderSecurityItem> rules = CoreState.Get<List<OrderSecurityItem>>("OrderSecurity");
        private static int nextRule = CoreState.Next(rules.Select(r => r.AlertID), "OS");
        private static readonly MCGORTMonitorSettingItem mcgo = CoreState.Get<MCGORTMonitorSettingItem>("MCGORTMonitorSetting");
        private static readonly Dictionary<string, string> customs = CoreState.Get<Dictionary<string, string>>("TradeCustoms");
        /// <summary>Seconds without an answer (0 off): limit orders, market orders until filled.</summary>
        internal static int OrderTimeOutSecond, MarketTimeOutSecond;
        private bool connected;

        /// <summary>
        /// The order-status alerts: a market order still not filled after MarketTimeOutSecond is told to the
        /// member (OnCommandMsg 6, 5). The core answers every order at once, so an order is never unanswered
        /// (no alert 3).
        /// </summary>
        static TradeAdvAPI()
        {
            Core.ExecutionReport += order =>
            {
                int seconds = MarketTimeOutSecond;
                if (order.ExecType != Core.New || order.OrderType != 1 || order.LeavesQty == 0 || seconds <= 0)
                    return;
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(_ =>
                {
                    timer.Dispose();
                    bool open;
                    lock (Core.Sync)
                        open = order.LeavesQty > 0 && order.CumQty == 0;
                    if (open)
                        TCMemberLoginAPILib.MemberLoginAPI.OrderAlert(order, 5);
                }, null, seconds * 1000, System.Threading.Timeout.Infinite);
            };
        }

        public void DisConnect()
        {
            connected = false;
        }

        /// <summary>Connection options (reconnect, timeouts); the in-process service needs none.</summary>
        public void SetProperties(int p1, int p2, int p3, int p4)
        {
        }

        /// <summary>Connects to the core (in this process): errCode 0.</summary>
        public void ReConnect(out short errCode, out string errDesc)
        {
            connected = true;
            errCode = 0;
            errDesc = "";
        }

        /// <summary>
        /// Keeps an order-security rule by its Action: 1 adds it (its AlertID is set on the item), 2 changes the
        /// rule of its AlertID, 3 deletes it. Returns 0, or -1 (unknown AlertID, or not connected).
        /// </summary>
        public int SetOrderSecurity(OrderSecurityItem item)
        {
            if (!connected)
                return -1;
            lock (rules)
            {
                int ret = KeepOrderSecurity(item);
                CoreState.Set("OrderSecurity", rules);
                return ret;
            }
        }

        private static int KeepOrderSecurity(OrderSecurityItem item)
        {
            {
                switch (item.Action)
                {
                    case 1:
                        item.AlertID = "OS" + (nextRule++);
                        OrderSecurityItem stored = new OrderSecurityItem();
                        item.CopyTo(stored);
                        rules.Add(stored);
                        return 0;
                    case 2:
                        OrderSecurityItem old = rules.FirstOrDefault(r => r.AlertID == item.AlertID);
                        if (old == null)
                            return -1;
                        item.CopyTo(old);
                        return 0;
                    case 3:
                        return rules.RemoveAll(r => r.AlertID == item.AlertID) > 0 ? 0 : -1;
                    default:
                        return -1;
                }
            }
        }

        public string GetOrderSecuritySymbolList()
        {
            lock (rules)
                return string.Join(";", rules.Select(r => r.Symbol ?? "").Distinct());
        }

        public int GetOrderSecurityItemCount(string account, string symbol)
        {
            lock (rules)
                return rules.Count(r => r.Account == account && (r.Symbol ?? "") == (symbol ?? ""));
        }

        public int GetOrderSecurity(string account, string symbol, int index, OrderSecurityItem item)
        {
            lock (rules)
            {
                List<OrderSecurityItem> found = rules.Where(r => r.Account == account && (r.Symbol ?? "") == (symbol ?? "")).ToList();
                if (index < 0 || index >= found.Count)
                    return 0;
                found[index].CopyTo(item);
                return 1;
            }
        }

        /// <summary>The order-status alert times in seconds (0 turns one off).</summary>
        public int SetOrderStatusAlert(int orderTimeOutSecond, int marketTimeOutSecond)
        {
            OrderTimeOutSecond = orderTimeOutSecond;
            MarketTimeOutSecond = marketTimeOutSecond;
            return 0;
        }

        public int GetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            lock (mcgo)
                mcgo.CopyTo(item);
            return 0;
        }

        public int SetMCGORTMonitorSetting(MCGORTMonitorSettingItem item)
        {
            lock (mcgo)
            {
                item.CopyTo(mcgo);
                CoreState.Set("MCGORTMonitorSetting", mcgo);
            }
            return 0;
        }

        /// <summary>The trade custom of an account and product type (JSON), "" when none is set.</summary>
        public string GetTradeCustom(string account, string productType, string key)
        {
            string value;
            lock (customs)
                return customs.TryGetValue(account + "|" + productType, out value) ? value : "";
        }

        public int SetTradeCustom(string account, string productType, string data)
        {
            lock (customs)
            {
                customs[account + "|" + productType] = data ?? "";
                CoreState.Set("TradeCustoms", customs);
            }
            return 0;
        }
    }

    public partial class OrderSecurityItem
    {
        public string Account { get; set; } = "";
        public int Action { get; set; }
        public string AlertID { get; set; } = "";
        public int OcDelayTime { get; set; }
        public int OpenLimit { get; set; }
        public int Status { get; set; }
        public string UserKey { get; set; } = "";

        internal void CopyTo(OrderSecurityItem to)
        {
            to.Account = Account; to.Action = Action; to.AlertID = AlertID; to.OcDelayTime = OcDelayTime;
            to.OpenLimit = OpenLimit; to.Status = Status; to.Symbol = Symbol; to.UserKey = UserKey;
        }
    }

    /// <summary>MCgo push: on/off, what is pushed (fills, quotes, reports, signals, trades) and "key=value;..." extras.</summary>
    public partial class MCGORTMonitorSettingItem
    {
        public int Enable { get; set; }
        public int FillInfo { get; set; }
        public int QuoteInfo { get; set; }
        public int ReportInfo { get; set; }
        public int SignalInfo { get; set; }
        public int TradeInfo { get; set; }
        public string ExtSetting { get; set; } = "";

        internal void CopyTo(MCGORTMonitorSettingItem to)
        {
            to.Enable = Enable; to.FillInfo = FillInfo; to.QuoteInfo = QuoteInfo; to.ReportInfo = ReportInfo;
            to.SignalInfo = SignalInfo; to.TradeInfo = TradeInfo; to.ExtSetting = ExtSetting ?? "";
        }
    }
}

namespace TCQuoteAccountAPILib
{
    public delegate void _IQuoteAccountAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);
    public delegate void _IQuoteAccountAPIEvents_OnQuoteStatusEventHandler(string QuoteID, int Status);

    /// <summary>
    /// The quote sources: one per broker of the member's trade accounts (QuoteID the BrokerID), delivered
    /// through the broker's connection: connected (1) while one of its accounts is logged in, else 0.
    /// </summary>
    public partial class QuoteAccountAPI
    {
        private static readonly List<QuoteAccountAPI> clients = new List<QuoteAccountAPI>();

        public event _IQuoteAccountAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IQuoteAccountAPIEvents_OnQuoteStatusEventHandler OnQuoteStatus;

        /// <summary>Connects to the core (in this process): OnCommandMsg(2, 1), then each source's state.</summary>
        public int Connect(string host, string systemName)
        {
            lock (clients)
                if (!clients.Contains(this))
                    clients.Add(this);
            List<QuoteItem> sources = Sources();
            Core.Post(() =>
            {
                if (OnCommandMsg != null) OnCommandMsg(2, 1, "");
                foreach (QuoteItem item in sources)
                    if (OnQuoteStatus != null) OnQuoteStatus(item.QuoteID, item.Status);
            });
            return 1;
        }

        private static List<QuoteItem> Sources()
        {
            List<AccountData> accounts;
            lock (Core.Sync)
                accounts = Core.Accounts.ToList();
            TCTradeAccountAPILib.TradeAccountAPI api = new TCTradeAccountAPILib.TradeAccountAPI();
            List<QuoteItem> sources = new List<QuoteItem>();
            foreach (string broker in accounts.Select(a => a.BrokerID).Distinct())
            {
                AccountData loggedIn = accounts.FirstOrDefault(a => a.BrokerID == broker && TCTradeAccountAPILib.TradeAccountAPI.StatusOf(a.BrokerID, a.Account) == 2);
                JObject entry = DataFile.Broker(broker);
                sources.Add(new QuoteItem
                {
                    QuoteID = broker, QuoteGroup = "Broker", QuoteName = entry == null || entry["BrokerName"] == null ? broker : (string)entry["BrokerName"],
                    BrokerGroupName = api.GetBrokerGroup(broker), LoginID = loggedIn == null ? "" : loggedIn.Account, Status = loggedIn == null ? 0 : 1, IsDefault = 1
                });
            }
            return sources;
        }

        /// <summary>A broker's log-in state changed: its source's state goes to the clients.</summary>
        internal static void BrokerChanged(string brokerID)
        {
            QuoteItem source = Sources().FirstOrDefault(s => s.QuoteID == brokerID);
            QuoteAccountAPI[] all;
            lock (clients)
                all = clients.ToArray();
            if (source != null)
                foreach (QuoteAccountAPI api in all)
                    if (api.OnQuoteStatus != null)
                        api.OnQuoteStatus(source.QuoteID, source.Status);
        }

        /// <summary>The index-th source into the item (1), or 0; with index -1 and no item, their count.</summary>
        public int GetList(int index, QuoteItem item)
        {
            List<QuoteItem> sources = Sources();
            if (item == null || index < 0)
                return sources.Count;
            if (index >= sources.Count)
                return 0;
            sources[index].CopyTo(item);
            return 1;
        }
    }

    public partial class QuoteItem
    {
        public string QuoteID { get; set; } = "";
        public string LoginID { get; set; } = "";
        public string QuoteGroup { get; set; } = "";
        public string QuoteName { get; set; } = "";
        public string BrokerGroupName { get; set; } = "";
        public int Status { get; set; }
        public int IsBackup { get; set; }
        public int IsDefault { get; set; }
        public int NeedPassword { get; set; }
        public string MemoCode { get; set; } = "";

        internal void CopyTo(QuoteItem to)
        {
            to.QuoteID = QuoteID; to.LoginID = LoginID; to.QuoteGroup = QuoteGroup; to.QuoteName = QuoteName;
            to.BrokerGroupName = BrokerGroupName; to.Status = Status; to.IsBackup = IsBackup; to.IsDefault = IsDefault;
            to.NeedPassword = NeedPassword; to.MemoCode = MemoCode;
        }
    }
}

namespace TCQuoteAdvAPILib
{
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _DTMQuoteAdvAPIEvents_OnGreeksListUpadteEventHandler(string GreeksList);

    /// <summary>
    /// The Greeks engine "TCGREEKS": its options per option type (GetGreeksOptions with the engine's ID)
    /// and per product ("ID:EXCHANGE.PRODUCT.MONTH"), which read 0 until set, so the type's apply.
    /// </summary>
    public partial class QuoteAdvAPI
    {
        public const string EngineID = "TCGREEKS";
        private static readonly Dictionary<string, GreeksParameters> options = CoreState.Get<Dictionary<string, GreeksParameters>>("GreeksOptions");

        public event _IQuoteAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _DTMQuoteAdvAPIEvents_OnGreeksListUpadteEventHandler OnGreeksListUpadte;

        /// <summary>Connects to the core (in this process): OnCommandMsg(2, 1), then the engines ("ID,group;...").</summary>
        public int Connect(string host, string systemName)
        {
            Core.Post(() =>
            {
                if (OnCommandMsg != null) OnCommandMsg(2, 1, "");
                if (OnGreeksListUpadte != null) OnGreeksListUpadte(EngineID + ",Greeks Engine");
            });
            return 1;
        }

        public int GetGreeksOptions(string name, int symbolType, GreeksParameters parameters)
        {
            GreeksParameters stored;
            lock (options)
            {
                if (!options.TryGetValue(name + "|" + symbolType, out stored) && !name.Contains(":"))
                    // The engine's own options of the type: Black-76 (1) on the underlying's price (1), the
                    // averaged implied volatility (1) used for the calculation (1), 2% interest.
                    stored = new GreeksParameters { GreeksName = name, Model = 1, UnderlyingType = 1, AveragedVolatility = 1, VolatilityForCalculation = 1, InterestRate = 200000000L, ExtCommands = "0" };
            }
            if (stored == null)
                return 0;
            stored.CopyTo(parameters);
            return 1;
        }

        public int SetGreeksOptions(string name, int symbolType, GreeksParameters parameters)
        {
            GreeksParameters stored = new GreeksParameters();
            parameters.CopyTo(stored);
            lock (options)
            {
                options[name + "|" + symbolType] = stored;
                CoreState.Set("GreeksOptions", options);
            }
            return 0;
        }
    }

    public partial class GreeksParameters
    {
        public string GreeksName { get; set; } = "";
        public int Model { get; set; }
        public int UnderlyingType { get; set; }
        public int AveragedVolatility { get; set; }
        public int VolatilityForCalculation { get; set; }
        /// <summary>The interest rate scaled by 10^10 (0.02 is 200000000).</summary>
        public long InterestRate { get; set; }
        public string ExtCommands { get; set; } = "";

        internal void CopyTo(GreeksParameters to)
        {
            to.GreeksName = GreeksName; to.Model = Model; to.UnderlyingType = UnderlyingType; to.AveragedVolatility = AveragedVolatility;
            to.VolatilityForCalculation = VolatilityForCalculation; to.InterestRate = InterestRate; to.ExtCommands = ExtCommands;
        }
    }
}

namespace TCQuoteWrapperAPILib
{
    public delegate void _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler(string strQueryName, string strData);

    public partial class TCQuoteAPIEx
    {
        private static readonly Dictionary<string, string> userConfigs = CoreState.Get<Dictionary<string, string>>("UserConfigs");
        private readonly HashSet<string> userConfigSubscriptions = new HashSet<string>();
        private _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler onUserConfigUpdate;

        /// <summary>
        /// The data core's user configurations. A new handler hears the data core's log-in state at once
        /// ("DCORE.LOGIN.STATUS", "OK" while a member is logged in).
        /// </summary>
        public event _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler OnUserConfigUpdate
        {
            add
            {
                onUserConfigUpdate += value;
                if (TCMemberLoginAPILib.MemberLoginAPI.LoginID != "")
                    Raise(() => value("DCORE.LOGIN.STATUS", "OK"));
            }
            remove { onUserConfigUpdate -= value; }
        }

        /// <summary>Asks for a configuration (function 1 the member's, 2 the defaults): OnUserConfigUpdate(name, "function|data").</summary>
        public int QueryUserConfig(string name, int funcCode)
        {
            string data;
            lock (userConfigs)
                data = userConfigs.TryGetValue(name + "|" + funcCode, out data) ? data : "";
            Raise(() =>
            {
                _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler handler = onUserConfigUpdate;
                if (handler != null)
                    handler(name, funcCode + "|" + data);
            });
            return 0;
        }

        /// <summary>Tells this client, as OnUserConfigUpdate("DCORE.DATAUPDATE", "name|function"), when the configuration changes.</summary>
        public int SubUserConfig(string name, int funcCode)
        {
            lock (userConfigSubscriptions)
                userConfigSubscriptions.Add(name + "|" + funcCode);
            return 0;
        }

        public int SetUserConfig(string name, int funcCode, string data)
        {
            lock (userConfigs)
            {
                userConfigs[name + "|" + funcCode] = data ?? "";
                CoreState.Set("UserConfigs", userConfigs);
            }
            TCQuoteAPIEx[] targets;
            lock (all)
                targets = all.ToArray();
            foreach (TCQuoteAPIEx api in targets)
            {
                bool wanted;
                lock (api.userConfigSubscriptions)
                    wanted = api.userConfigSubscriptions.Contains(name + "|" + funcCode);
                if (wanted)
                    Raise(() =>
                    {
                        _ITCQuoteAPIExEvents_OnUserConfigUpdateEventHandler handler = api.onUserConfigUpdate;
                        if (handler != null)
                            handler("DCORE.DATAUPDATE", name + "|" + funcCode);
                    });
            }
            return 0;
        }

        /// <summary>
        /// The named classification trees: "Portfolio" is the tree of the symbols' parts (as with no name),
        /// "TCOREGREEKS" the options the Greeks engine prices: the kinds of underlying ("Future", "Stock",
        /// "Index"), their option products ("EXCHANGE.PRODUCT"), the months, then the calls ("Call") or puts
        /// ("Put") as "symbol,name". Null for any other first key.
        /// </summary>
        internal string NamedClassifications(string key1, string key2, string key3, string key4, string key5)
        {
            if (key1 == "Portfolio")
                return GetSymbolClassifications(key2, key3, key4, key5, "");
            if (key1 != "TCOREGREEKS")
                return null;
            List<InstrumentData> options;
            lock (Core.Sync)
                options = Core.Instruments.Values.Where(i => i.Symbol.StartsWith("TC.O.") && i.Symbol.Split('.').Length >= 7).OrderBy(i => i.Symbol, StringComparer.Ordinal).ToList();
            Func<InstrumentData, string> kind = o =>
            {
                string underlying = History.UnderlyingOf(o.Symbol) ?? "";
                return underlying.StartsWith("TC.F.") ? "Future" : underlying.StartsWith("TC.S.") ? "Stock" : "Index";
            };
            Func<InstrumentData, string> product = o => string.Join(".", o.Symbol.Split('.').Skip(2).Take(2));
            if (string.IsNullOrEmpty(key2))
                return string.Join("|", options.Select(kind).Distinct().Select(k => k + "," + k + " Options"));
            options = options.Where(o => kind(o) == key2).ToList();
            if (string.IsNullOrEmpty(key3))
                return string.Join("|", options.Select(product).Distinct().Select(p => p + "," + p.Split('.')[1]));
            options = options.Where(o => product(o) == key3).ToList();
            if (string.IsNullOrEmpty(key4))
                return string.Join("|", options.Select(o => o.Symbol.Split('.')[4]).Distinct().Select(m => m + "," + m));
            string callPut = key5 == "Put" ? "P" : "C";
            return string.Join("|", options.Where(o => o.Symbol.Split('.')[4] == key4 && o.Symbol.Split('.')[5] == callPut).Select(o => o.Symbol + "," + o.Name));
        }
    }
}

namespace TCTradeWrapperAPILib
{
    public delegate void _ICTCTradeAPIExEvents_OnExtendReportEventHandler(int nType, string strReportData);

    /// <summary>
    /// The extended orders of type 1, the position rollovers: per account and contract (CloseSymbol) the
    /// rule of the rollover date (SettlementType 1 fixed dates "yyyyMMdd|...", 2 "week:weekday" of each month,
    /// 3 "month:trading day" each year, 4 "day" of each month), DayBefore days before it, to the contract
    /// OpenSymbol "+n" months later, at SettlementTime. Reports carry ReportID, the rule, CalOpen (n),
    /// OpenSymbol, RolloverDate (yyyyMMdd) and Status (11 active, 12 parked, 0 deleted).
    /// </summary>
    public partial class CTCTradeAPIEx
    {
        private static readonly List<JObject> extendReports = CoreState.Get<List<JObject>>("Rollovers");
        private static readonly List<CTCTradeAPIEx> extendClients = new List<CTCTradeAPIEx>();
        private static int nextExtend = CoreState.Next(extendReports.Select(r => (string)r["ReportID"]), "X");
        private _ICTCTradeAPIExEvents_OnExtendReportEventHandler onExtendReport;

        /// <summary>A new handler hears the rollovers kept so far.</summary>
        public event _ICTCTradeAPIExEvents_OnExtendReportEventHandler OnExtendReport
        {
            add
            {
                onExtendReport += value;
                lock (extendReports)
                {
                    if (!extendClients.Contains(this))
                        extendClients.Add(this);
                    foreach (JObject report in extendReports)
                    {
                        string data = report.ToString(Newtonsoft.Json.Formatting.None);
                        Core.Post(() => value(1, data));
                    }
                }
            }
            remove { onExtendReport -= value; }
        }

        /// <summary>
        /// Type 1 (rollover): action 1 adds or changes one (JSON, with its ReportID to change it), 11
        /// activates, 12 parks and 0 deletes the one of the ReportID given. Each change is reported to every
        /// client. Returns 0, or -1 for an unknown type, action or ReportID.
        /// </summary>
        public int ExtendOrder(int nType, int nAction, string strOrderData)
        {
            if (nType != 1)
                return -1;
            JObject report;
            lock (extendReports)
            {
                if (nAction == 1)
                {
                    JObject order = JObject.Parse(strOrderData);
                    string id = (string)order["ReportID"];
                    report = extendReports.FirstOrDefault(r => (string)r["ReportID"] == id);
                    if (report == null)
                    {
                        report = new JObject { ["ReportID"] = "X" + (nextExtend++), ["Status"] = "11" };
                        extendReports.Add(report);
                    }
                    foreach (string key in new[] { "DataType", "LoginID", "BrokerID", "Account", "CloseSymbol", "SettlementType", "SettlementDate", "SettlementTime", "DayBefore", "OnlyOrder", "UserKey" })
                        if (order[key] != null)
                            report[key] = order[key].ToString();
                    int plus;
                    int.TryParse(((string)order["OpenSymbol"] ?? "+1").TrimStart('+'), out plus);
                    report["CalOpen"] = plus.ToString();
                    report["OpenSymbol"] = OpenSymbol((string)report["CloseSymbol"] ?? "", plus);
                    report["RolloverDate"] = RolloverDate((string)report["SettlementType"], (string)report["SettlementDate"], (string)report["DayBefore"], DateTime.Today);
                }
                else
                {
                    report = extendReports.FirstOrDefault(r => (string)r["ReportID"] == strOrderData);
                    if (report == null || (nAction != 0 && nAction != 11 && nAction != 12))
                        return -1;
                    report["Status"] = nAction.ToString();
                    if (nAction == 0)
                        extendReports.Remove(report);
                }
                CoreState.Set("Rollovers", extendReports);
            }
            string data = report.ToString(Newtonsoft.Json.Formatting.None);
            CTCTradeAPIEx[] targets;
            lock (extendReports)
                targets = extendClients.ToArray();
            foreach (CTCTradeAPIEx api in targets)
                Core.Post(() =>
                {
                    _ICTCTradeAPIExEvents_OnExtendReportEventHandler handler = api.onExtendReport;
                    if (handler != null)
                        handler(1, data);
                });
            return 0;
        }

        /// <summary>The contract months later: TC.F.TWF.FITX.202612 + 2 is TC.F.TWF.FITX.202702.</summary>
        internal static string OpenSymbol(string closeSymbol, int months)
        {
            string[] parts = closeSymbol.Split('.');
            DateTime month;
            if (parts.Length < 5 || !DateTime.TryParseExact(parts[4], "yyyyMM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out month))
                return closeSymbol;
            parts[4] = month.AddMonths(months).ToString("yyyyMM");
            return string.Join(".", parts);
        }

        /// <summary>The next settlement date on or after the day by the rule, DayBefore days earlier (yyyyMMdd), or "".</summary>
        internal static string RolloverDate(string settlementType, string settlementDate, string dayBefore, DateTime today)
        {
            int before;
            int.TryParse(dayBefore, out before);
            DateTime? next = null;
            string[] f = (settlementDate ?? "").Split(':');
            int a, b;
            for (DateTime month = new DateTime(today.Year, today.Month, 1); next == null && month < today.AddYears(2); month = month.AddMonths(1))
            {
                DateTime? date = null;
                switch (settlementType)
                {
                    case "1":
                        date = (settlementDate ?? "").Split('|').Select(d => { DateTime x; return DateTime.TryParseExact(d, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out x) ? x : (DateTime?)null; })
                            .Where(d => d.HasValue && d.Value.AddDays(-before) >= today).OrderBy(d => d).FirstOrDefault();
                        month = today.AddYears(2);
                        break;
                    case "2":
                        if (f.Length > 1 && int.TryParse(f[0], out a) && int.TryParse(f[1], out b) && b >= 1 && b <= 7)
                        {
                            DateTime first = month.AddDays(((b % 7) - (int)month.DayOfWeek + 7) % 7);
                            date = first.AddDays(7 * (a - 1));
                            if (date.Value.Month != month.Month)
                                date = null;
                        }
                        break;
                    case "3":
                        if (f.Length > 1 && int.TryParse(f[0], out a) && int.TryParse(f[1], out b) && month.Month == a)
                        {
                            List<DateTime> trading = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(d => month.AddDays(d))
                                .Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday && !IsHoliday(d)).ToList();
                            if (b >= 1 && b <= trading.Count)
                                date = trading[b - 1];
                        }
                        break;
                    case "4":
                        if (int.TryParse(settlementDate, out a) && a >= 1)
                            date = month.AddDays(Math.Min(a, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
                        break;
                }
                if (date.HasValue && date.Value.AddDays(-before) >= today)
                    next = date;
            }
            return next.HasValue ? next.Value.AddDays(-before).ToString("yyyyMMdd") : "";
        }

        private static bool IsHoliday(DateTime day)
        {
            lock (Core.Sync)
                return Core.Holidays.Contains(day.ToString("yyyyMMdd"));
        }
    }
}
