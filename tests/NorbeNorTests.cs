/*
 * xUnit tests that drive NorbeNorCom the way a COM client would, either against a full TradePeer
 * (Session) or against a bare NetMQ reply socket (Gateway) that only records requests. The Com
 * raises its events on its own threads, so Session stores each one as a formatted string under a
 * lock. Tests then compare the exact string sequences or poll for them with Until. Session
 * connects and clears the log-in events first, so each test sees only the events its own calls
 * cause, and its Dispose logs out before the peer is disposed.
 */
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json.Linq;
using NorbeNor;
using NorbeNorPeer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NorbeNorCom called as a COM client calls it, against the trade service peer on loopback.
    /// Each test has its own SystemName, so its own port.
    /// </summary>
    public class NorbeNorTests
    {
        private sealed class Session : IDisposable
        {
            public readonly string Sys;
            public readonly TradePeer Peer;
            public readonly NorbeNorCom Com = new NorbeNorCom();
            private readonly List<string> events = new List<string>();

            /// <summary>
            /// With connect set, the log-in must return 2 and the peer must see a subscriber before
            /// the test starts, so events the peer publishes are not lost.
            /// </summary>
            public Session(string sys, bool connect = true)
            {
                Sys = sys;
                Peer = new TradePeer(sys);
                // Each handler turns its event into one string with its key fields, so an assert
                // can match an exact sequence such as "Report R1 1000001 New 2@6000 True".
                Com.OnConnectionStatus += (name, s) => Add($"Status {name} {s}");
                Com.OnReportReset += () => Add("Reset");
                Com.OnExecutionReport += (o, reset) => Add($"Report {o.ReportID} {o.Account} {o.ExecType} {o.LeavesQty}@{o.Price} {reset}");
                Com.OnMarginUpdate += m => Add($"Margin {m.Account} {m.TotalEquity}");
                Com.OnPositionUpdate += p => Add($"Position {p.Account} {p.Symbol} {p.Qty}");
                if (connect)
                {
                    Assert.Equal(2, Com.Connect(sys));
                    Assert.True(Until(() => Peer.Subscribers > 0));
                    Clear();
                }
            }

            /// <summary>
            /// Returns a copy under the lock, because the Com's threads may still be adding events
            /// while a test reads.
            /// </summary>
            public List<string> Events { get { lock (events) return events.ToList(); } }
            public void Clear() { lock (events) events.Clear(); }
            private void Add(string e) { lock (events) events.Add(e); }

            /// <summary>
            /// Polls every 10 ms until the deadline. The final call to done() counts a condition
            /// that becomes true just as the time runs out.
            /// </summary>
            public static bool Until(Func<bool> done, double seconds = 5)
            {
                var end = DateTime.UtcNow.AddSeconds(seconds);
                while (!done() && DateTime.UtcNow < end) Thread.Sleep(10);
                return done();
            }

            public bool WaitFor(string e, double seconds = 5) => Until(() => Events.Contains(e), seconds);

            public void Dispose()
            {
                // Logout sits in try so the peer is disposed even when it throws.
                try { Com.Logout(Sys); }
                finally
                {
                    // The finalizer would Abort listener threads, which .NET 10 does not support.
                    GC.SuppressFinalize(Com);
                    Peer.Dispose();
                }
            }
        }

        [Fact]
        public void ConnectReturnsZeroOneOrTwoAndLogsToTheBaseDir()
        {
            using var s = new Session("NorConnect", connect: false);

            // Return codes in order: 0 for an empty name, 2 for a new connection (with status
            // event 1), 1 when the system is already connected, and 0 for a name with no peer.
            Assert.Equal(0, s.Com.Connect(""));
            Assert.Equal(2, s.Com.Connect(s.Sys));
            Assert.Equal("Status NorConnect 1", s.Events.Last());
            Assert.Equal(1, s.Com.Connect(s.Sys));
            Assert.Equal(0, s.Com.Connect("NorNobody")); // no peer: the 5 s log-in wait ends
            string logs = Path.Combine(Path.GetDirectoryName(typeof(NorbeNorCom).Assembly.Location), "Logs");
            Assert.NotEmpty(Directory.GetFiles(logs, "NorbeNor_*.log"));
        }

        [Fact]
        public void QueryAccountReplacesTheAccountsAndSkipsARepeatedOne()
        {
            using var s = new Session("NorAccount");
            string order = ",SYMBOL=ESZ6,PRICE=1,ORDERQTY=1";
            // Before the query, 1000003 is not a known account, so the order is refused with
            // -1001.
            Assert.Equal(-1001, s.Com.SendOrder(s.Sys, "ACCOUNT=1000003" + order));

            // The peer's list loses its second account, gains a copy of its first and gains
            // 1000003. After QueryAccount, 1000003 is accepted, the removed 1000002 is refused,
            // and the repeated account causes no error.
            s.Peer.Accounts.RemoveAt(1);
            s.Peer.Accounts.Add((JObject)s.Peer.Accounts[0].DeepClone());
            s.Peer.Accounts.Add(new JObject { ["BrokerID"] = "B02", ["Account"] = "1000003", ["AccountMask"] = "B02-1000003" });
            s.Com.QueryAccount(s.Sys);

            Assert.Equal(1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000003" + order));
            Assert.Equal(-1001, s.Com.SendOrder(s.Sys, "ACCOUNT=1000002" + order));
        }

        [Fact]
        public void ResotreReportResetsThenRaisesTheOrdersOfLoadedAccounts()
        {
            using var s = new Session("NorRestore");
            Assert.Equal(1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000002,SYMBOL=NQZ6,PRICE=21000,ORDERQTY=1"));
            Assert.True(s.WaitFor("Report 1 1000002 New 1@21000 False"));
            s.Clear();

            s.Com.ResotreReport(s.Sys);

            // Reset comes first, then every report of the loaded accounts with the reset flag
            // True: the peer's own R1 and then the order this test placed.
            Assert.Equal(new[] { "Reset", "Report R1 1000001 New 2@6000 True", "Report 1 1000002 New 1@21000 True" }, s.Events);
        }

        [Fact]
        public void QueryMarginsRaisesEachAccountsMargin()
        {
            using var s = new Session("NorMargin");
            s.Com.QueryMargins(s.Sys);
            Assert.Equal(new[] { "Margin 1000001 100000", "Margin 1000002 50000" }, s.Events);
        }

        [Fact]
        public void QueryPositionsRaisesEachPosition()
        {
            using var s = new Session("NorPosition");
            s.Com.QueryPositions(s.Sys);
            Assert.Equal(new[] { "Position 1000001 ESZ6 2" }, s.Events);
        }

        [Fact]
        public void SendOrderSendsTheKeysAndReturnsTheReplysSuccess()
        {
            using var s = new Session("NorOrder");

            // The uppercase keys become order fields. BrokerID B01 comes from the account list,
            // not from the order string, and TimeInForce is sent as "". An ORDERQTY of 0 is
            // refused with -1.
            Assert.Equal(1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000002,SYMBOL=NQZ6,PRICE=21000.5,SIDE=2,ORDERTYPE=2,ORDERQTY=3,USERKEY1=k1"));
            Assert.True(s.WaitFor("Report 1 1000002 New 3@21000.5 False"));
            var sent = s.Peer.Orders.Last();
            Assert.Equal("B01", (string)sent["BrokerID"]);
            Assert.Equal("k1", (string)sent["UserKey1"]);
            Assert.Equal("", (string)sent["TimeInForce"]);
            Assert.Equal(-1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000002,SYMBOL=NQZ6,ORDERQTY=0"));
        }

        [Fact]
        public void SendOrderErrorPaths()
        {
            using var s = new Session("NorErrors");

            // -2 for an empty or unknown system and -1001 for an unknown account. A key with no
            // "=" throws IndexOutOfRangeException and a repeated key throws ArgumentException, yet
            // the Com still accepts a correct order afterwards.
            Assert.Equal(-2, s.Com.SendOrder("", "ACCOUNT=1000001"));
            Assert.Equal(-2, s.Com.SendOrder("NorNobody", "ACCOUNT=1000001"));
            Assert.Equal(-1001, s.Com.SendOrder(s.Sys, "ACCOUNT=9999999,SYMBOL=ESZ6,ORDERQTY=1"));
            Assert.Throws<IndexOutOfRangeException>(() => s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,SYMBOL"));
            Assert.Throws<ArgumentException>(() => s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,ACCOUNT=1000002"));
            Assert.Equal(1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,SYMBOL=ESZ6,ORDERQTY=1"));
        }

        [Fact]
        public void DeleteOrderCancelsIt()
        {
            using var s = new Session("NorDelete");
            s.Com.DeleteOrder(s.Sys, "R1");
            Assert.True(s.WaitFor("Report R1 1000001 Canceled 0@6000 False"));
        }

        [Fact]
        public void ReplaceOrderChangesQtyAndPrice()
        {
            using var s = new Session("NorReplace");
            s.Com.ReplaceOrder(s.Sys, "REPORTID=R1,ORDERQTY=5,PRICE=6010,REPLACEEXECTYPE=0");
            Assert.True(s.WaitFor("Report R1 1000001 Replaced 5@6010 False"));
        }

        [Fact]
        public void PingIsAnsweredWithPongAndKeepsTheSystem()
        {
            using var s = new Session("NorPing");
            // At 100 ms pings the Com must answer at least three. After slowing the pings down and
            // waiting for any ping still in flight, every ping must have its pong. No status event
            // is raised, and orders are still accepted.
            s.Peer.PingInterval = TimeSpan.FromMilliseconds(100);
            Assert.True(Session.Until(() => s.Peer.Pongs >= 3));

            s.Peer.PingInterval = TimeSpan.FromSeconds(10);
            Thread.Sleep(200);
            Assert.True(Session.Until(() => s.Peer.Pongs == s.Peer.Pings));
            Thread.Sleep(100);
            Assert.Empty(s.Events);
            Assert.Equal(1, s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,SYMBOL=ESZ6,ORDERQTY=1"));
        }

        [Fact]
        public void TwentySecondsWithoutAMessageDropsTheSystem()
        {
            using var s = new Session("NorLost");
            // With pings stopped, the peer sends nothing, so after 20 seconds the Com reports
            // status -1 and then refuses orders with -2.
            s.Peer.PingInterval = TimeSpan.MaxValue;

            Assert.True(s.WaitFor("Status NorLost -1", 25));
            Assert.Equal(-2, s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,SYMBOL=ESZ6,ORDERQTY=1"));
        }

        [Fact]
        public void LogoutRaisesZeroAndDisconnects()
        {
            using var s = new Session("NorLogout");
            s.Com.Logout(s.Sys);
            // Checked with no wait, so the status 0 event is raised before Logout returns.
            Assert.Equal(new[] { "Status NorLogout 0" }, s.Events);
            Assert.Equal(-2, s.Com.SendOrder(s.Sys, "ACCOUNT=1000001,SYMBOL=ESZ6,ORDERQTY=1"));
        }

        /// <summary>A gateway on a system's port that answers the log-in with the reply given and every other
        /// request with no data, keeping the requests it got.</summary>
        private sealed class Gateway : IDisposable
        {
            private readonly ResponseSocket socket = new ResponseSocket();
            private readonly Thread thread;
            private volatile bool stop;
            private readonly List<JObject> requests = new List<JObject>();

            public Gateway(string sys, string login)
            {
                // The port is 50000 plus the sum of the characters of the system name and
                // "-Trade". For the name "A", "A-Trade" sums to 606, giving port 50606.
                socket.Bind("tcp://127.0.0.1:" + (50000 + (sys + "-Trade").Sum(c => c)));
                thread = new Thread(() =>
                {
                    while (!stop)
                    {
                        // The 50 ms receive timeout lets the loop see the stop flag. Each receive
                        // is followed by exactly one send, as a reply socket requires.
                        if (!socket.TryReceiveFrameString(TimeSpan.FromMilliseconds(50), out string text)) continue;
                        var request = JObject.Parse(text);
                        lock (requests) requests.Add(request);
                        socket.SendFrame((string)request["Request"] == OMQRequestString.Login ? login : "{\"Accounts\":[],\"Orders\":[]}");
                    }
                }) { IsBackground = true };
                thread.Start();
            }

            public List<JObject> Requests { get { lock (requests) return requests.ToList(); } }

            public void Dispose()
            {
                // The thread is joined before the socket is disposed, because only that thread
                // uses the socket.
                stop = true;
                thread.Join();
                socket.Dispose();
            }
        }

        [Fact]
        public void ARefusedLogInIsTriedAgainOnTheNextConnect()
        {
            // The gateway refuses every log-in. Connect still returns 2 each time, and the gateway
            // gets two requests, one log-in per Connect, so a refused log-in is not kept as
            // connected.
            using var gateway = new Gateway("NorRefused", "{\"Success\":\"-1\"}");
            var com = new NorbeNorCom();
            GC.SuppressFinalize(com);

            Assert.Equal(2, com.Connect("NorRefused"));
            Assert.Equal(2, com.Connect("NorRefused"));
            Assert.Equal(2, gateway.Requests.Count);
        }

        [Fact]
        public void EachSystemSendsItsOwnSessionKey()
        {
            using var a = new Gateway("NorKeyA", "{\"Success\":\"OK\",\"SubPort\":\"1\",\"SessionKey\":\"KA\"}");
            using var b = new Gateway("NorKeyB", "{\"Success\":\"OK\",\"SubPort\":\"1\",\"SessionKey\":\"KB\"}");
            var com = new NorbeNorCom();
            GC.SuppressFinalize(com);
            Assert.Equal(2, com.Connect("NorKeyA"));
            Assert.Equal(2, com.Connect("NorKeyB"));

            // Sent after NorKeyB has connected, yet the request on gateway A must carry A's key,
            // KA.
            com.DeleteOrder("NorKeyA", "R1");

            Assert.Equal("KA", (string)a.Requests.Last()["SessionKey"]);
        }
    }
}
