// Stand-in for the trading core's member log-in API (COM namespace TCMemberLoginAPILib) and the other TC*
// members the launcher (001_APPManager) and the chart (018_TechLine) call, not the core itself. The member API
// keeps the core's member state in this process: connected clients, the logged-in member (checked against
// "Members" of the core's data file), the general-service values, the topic bus between member clients, and
// the permissions (it grants none). Asked for the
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
            Core.ExecutionReport += OrderAlert;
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
                if ((string)found["PasswordMD5"] != passwordMD5)
                    return -2;
                member = found;
            }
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
        /// 8 registers the client version (lParam), 12 registers the core's bitness (lParam), 30 unlocks (told
        /// to the other clients as "App_UnlockScreen") and 33 arms the idle lock (lParam minutes, 0 off). Others
        /// are not supported: -1.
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

        /// <summary>Sends a topic to the other connected member clients (OnSetTopic), on a pool thread.</summary>
        public int TopicPublish(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            MemberLoginAPI[] targets;
            lock (clients)
                targets = clients.Where(c => c != this).ToArray();
            object value = pvParam;
            foreach (MemberLoginAPI api in targets)
                Raise(() =>
                {
                    object pv = value;
                    if (api.OnSetTopic != null)
                        api.OnSetTopic(strTopic, lParam, strParam, ref pv);
                });
            return 0;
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
        private static void OrderAlert(OrderRecord order)
        {
            int code = order.ExecType == Core.Trade ? 1 : order.ExecType == Core.Rejected ? 2 : 0;
            MemberLoginAPI[] all;
            lock (clients)
                all = member == null || code == 0 ? new MemberLoginAPI[0] : clients.ToArray();
            string json = new JObject
            {
                ["BrokerName"] = order.BrokerID, ["Account"] = order.Account, ["Symbol"] = order.Symbol, ["Side"] = order.Side.ToString(),
                ["OrderQty"] = order.OrderQty.ToString(), ["CumQty"] = order.CumQty.ToString(), ["AvgPrice"] = order.AvgPrice.ToString(),
                ["ExecType"] = order.ExecType.ToString(), ["ExecTypeText"] = order.ExecType == Core.Rejected ? "Rejected" : "Trade",
                ["OrderType"] = order.OrderType.ToString(), ["OrderID"] = order.OrderID
            }.ToString(Newtonsoft.Json.Formatting.None);
            foreach (MemberLoginAPI api in all)
                Raise(() => { if (api.OnCommandMsg != null) api.OnCommandMsg(6, code, json); });
        }

        /// <summary>Sends a topic from the core itself to every connected member client.</summary>
        internal static void Publish(string strTopic, int lParam, string strParam, object pvParam)
        {
            MemberLoginAPI[] all;
            lock (clients)
                all = clients.ToArray();
            foreach (MemberLoginAPI api in all)
                Raise(() =>
                {
                    object pv = pvParam;
                    if (api.OnSetTopic != null)
                        api.OnSetTopic(strTopic, lParam, strParam, ref pv);
                });
        }

        /// <summary>The members of the core's data file (the global setting "TCoreDataFile", else TCoreData.json).</summary>
        private static IEnumerable<JObject> Members()
        {
            string file = I4Framework.Func.GetAppGlobalPermanentData("TCoreDataFile", "");
            if (file == "")
                file = Path.Combine(Path.GetDirectoryName(typeof(Core).Assembly.Location), "TCoreData.json");
            if (!File.Exists(file))
                return new JObject[0];
            JArray members = JObject.Parse(File.ReadAllText(file))["Members"] as JArray;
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
        /// A general query: the answer comes back to the member clients as topic "GENERAL.QUERY.RETURN"
        /// (strParam the query name, pvParam the answer). The core holds no data for general queries, so each
        /// answer is "ERROR:-1". Returns 0.
        /// </summary>
        public int GeneralQuery(int count, string queryName, string param, int type, string userData)
        {
            TCMemberLoginAPILib.MemberLoginAPI.Publish("GENERAL.QUERY.RETURN", 0, queryName, "ERROR:-1");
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
                return Core.FindAccount(brokerID, account) == null ? -1 : 0;
        }

        public void Disconnect() { }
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
