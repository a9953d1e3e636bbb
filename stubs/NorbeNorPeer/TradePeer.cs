// Stand-in for the trade service 016_NorbeNor talks to; not part of the program.
// A ResponseSocket on 127.0.0.1:(50000 + the char codes of "<SystemName>-Trade") answers each request in
// order; an XPublisherSocket on a free port (the SubPort told at log-in) sends execution reports and a PING.
// Accounts, orders, margins and positions are kept in memory, loaded from a plain JSON data file.
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json.Linq;
using NorbeNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NorbeNorPeer
{
    public sealed class TradePeer : IDisposable
    {
        private readonly ResponseSocket _responder = new ResponseSocket();
        private readonly XPublisherSocket _publisher = new XPublisherSocket();
        private readonly Thread _thread;
        private volatile bool _stop;
        private int _nextReportID = 1;
        private int _pings, _pongs, _subscribers;

        public int Port { get; }
        public int SubPort { get; }
        public List<JObject> Accounts { get; }
        public List<JObject> Orders { get; }
        public List<JObject> Margins { get; }
        public List<JObject> Positions { get; }
        /// <summary>How often a PING is published; the client drops the system after 20 s of silence.</summary>
        public TimeSpan PingInterval { get; set; } = TimeSpan.FromSeconds(10);
        public int Pings => Volatile.Read(ref _pings);
        public int Pongs => Volatile.Read(ref _pongs);
        /// <summary>Subscriptions the publisher has seen (published messages reach only those).</summary>
        public int Subscribers => Volatile.Read(ref _subscribers);

        public TradePeer(string systemName, string dataFile = null)
        {
            var data = JObject.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "peer-data.json")));
            Accounts = List(data, "Accounts");
            Orders = List(data, "Orders");
            Margins = List(data, "Margins");
            Positions = List(data, "Positions");

            Port = 50000 + (systemName + "-Trade").Sum(c => c);
            _responder.Bind("tcp://127.0.0.1:" + Port);
            SubPort = _publisher.BindRandomPort("tcp://127.0.0.1");
            _thread = new Thread(Run) { IsBackground = true, Name = "NorbeNorPeer " + systemName };
            _thread.Start();
        }

        private static List<JObject> List(JObject data, string name)
        {
            return (data[name] as JArray)?.Cast<JObject>().ToList() ?? new List<JObject>();
        }

        private void Run()
        {
            DateTime lastPing = DateTime.UtcNow;
            while (!_stop)
            {
                if (_responder.TryReceiveFrameString(TimeSpan.FromMilliseconds(50), out string request))
                {
                    _responder.SendFrame(Answer(request).ToString(Newtonsoft.Json.Formatting.None));
                }
                while (_publisher.TryReceiveFrameBytes(out byte[] subscription))
                {
                    Interlocked.Add(ref _subscribers, subscription[0] == 1 ? 1 : -1);
                }
                if (DateTime.UtcNow - lastPing >= PingInterval)
                {
                    Publish(new JObject { ["DataType"] = "PING" });
                    Interlocked.Increment(ref _pings);
                    lastPing = DateTime.UtcNow;
                }
            }
        }

        private JObject Answer(string text)
        {
            try
            {
                var request = JObject.Parse(text);
                var param = request["Param"] as JObject ?? new JObject();
                Func<string, string> p = key => (string)param[key] ?? "";
                switch ((string)request["Request"])
                {
                    case OMQRequestString.Login:
                        return new JObject { ["Success"] = "OK", ["SubPort"] = SubPort.ToString(), ["SessionKey"] = Guid.NewGuid().ToString("N") };
                    case OMQRequestString.Accounts:
                        return new JObject { ["Accounts"] = new JArray(Accounts) };
                    case OMQRequestString.ResotreReport:
                        return new JObject { ["Orders"] = new JArray(Orders) };
                    case OMQRequestString.Margins:
                        return new JObject { ["Margins"] = new JArray(OfMask(Margins, (string)request["AccountMask"])) };
                    case OMQRequestString.Positions:
                        return new JObject { ["Positions"] = new JArray(OfMask(Positions, (string)request["AccountMask"])) };
                    case OMQRequestString.NewOrder:
                        return Success(NewOrder(p));
                    case OMQRequestString.CancelOrder:
                        return Success(ChangeOrder(p("ReportID"), order => { order["LeavesQty"] = "0"; return "Canceled"; }));
                    case OMQRequestString.ReplaceOrder:
                        return Success(ChangeOrder(p("ReportID"), order => Replace(order, p)));
                    case OMQRequestString.Logout:
                        return Success(true);
                    case "PONG":
                        Interlocked.Increment(ref _pongs);
                        return new JObject();
                    default:
                        return Success(false);
                }
            }
            catch (Exception)
            {
                return Success(false);
            }
        }

        private static JObject Success(bool ok)
        {
            return new JObject { ["Success"] = ok ? "1" : "-1" };
        }

        private IEnumerable<JObject> OfMask(List<JObject> items, string accountMask)
        {
            var account = Accounts.FirstOrDefault(a => (string)a["AccountMask"] == accountMask);
            return items.Where(i => account != null && (string)i["Account"] == (string)account["Account"]);
        }

        private bool NewOrder(Func<string, string> p)
        {
            bool known = Accounts.Any(a => (string)a["Account"] == p("Account") && (string)a["BrokerID"] == p("BrokerID"));
            if (!known || p("Symbol") == "" || !int.TryParse(p("OrderQty"), out int qty) || qty <= 0)
            {
                return false;
            }
            var order = new JObject { ["ReportID"] = (_nextReportID++).ToString(), ["OriginalQty"] = qty.ToString(), ["CumQty"] = "0", ["LeavesQty"] = qty.ToString() };
            foreach (string key in new[] { "Account", "BrokerID", "Symbol", "Side", "Price", "OrderType", "OrderQty", "TimeInForce", "PositionEffect", "UserKey1", "UserKey2" })
            {
                order[key] = p(key);
            }
            order["OrderID"] = order["ReportID"];
            Orders.Add(order);
            Report(order, "New");
            return true;
        }

        /// <summary>Applies a change to a live order (LeavesQty above 0) and reports it.</summary>
        private bool ChangeOrder(string reportID, Func<JObject, string> change)
        {
            var order = Orders.FirstOrDefault(o => (string)o["ReportID"] == reportID);
            if (order == null || (string)order["LeavesQty"] == "0")
            {
                return false;
            }
            Report(order, change(order));
            return true;
        }

        private static string Replace(JObject order, Func<string, string> p)
        {
            if (int.TryParse(p("OrderQty"), out int qty) && qty > 0)
            {
                order["OrderQty"] = qty.ToString();
                order["LeavesQty"] = (qty - int.Parse((string)order["CumQty"] ?? "0")).ToString();
            }
            if (p("Price") != "") order["Price"] = p("Price");
            if (p("StopPrice") != "") order["StopPrice"] = p("StopPrice");
            return "Replaced";
        }

        private void Report(JObject order, string execType)
        {
            order["ExecType"] = execType;
            order["TransactDate"] = DateTime.Now.ToString("yyyyMMdd");
            order["TransactTime"] = DateTime.Now.ToString("HHmmss");
            Publish(new JObject { ["DataType"] = "EXECUTIONREPORT", ["Report"] = order.DeepClone() });
        }

        private void Publish(JObject message)
        {
            _publisher.SendFrame(message.ToString(Newtonsoft.Json.Formatting.None));
        }

        public void Dispose()
        {
            _stop = true;
            _thread.Join();
            _responder.Dispose();
            _publisher.Dispose();
        }
    }
}
