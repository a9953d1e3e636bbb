/*
 * Lets a COM client drive a local NetMQ request/reply service, with one connection per named
 * system. Connect derives a port from the name, logs in, stores the session key and loads the
 * account map and restored orders. It then opens a subscriber on the port named in the login reply
 * and starts a background thread that turns pushed messages into events. Every query and order
 * method looks up the system's request socket, sends one JSON request carrying that system's key
 * through SendAndReceive, and raises events from the reply. Caller threads and listener threads
 * both read and write the per-system dictionaries, and an entry in dictPriraDorSystem is what
 * every method treats as connected.
 */
using NLog;
using NLog.Config;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using NorbeNor;
using NorbeNor.Model;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;


namespace NorbeNor
{
    /// <summary>
    /// COM-visible entry point; events reach COM clients through INorbeNorEvents. One instance
    /// serves several systems keyed by SystemName, each with its own request socket, subscriber
    /// socket and listener thread.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(INorbeNorEvents))]
    [Guid("A9292FC7-6AB5-4BFA-B7FF-0969A0F9120A")]
    public class NorbeNorCom : INorbeNorCom
    {
        private Logger _logger = LogManager.GetLogger("NorbeNorLog");
        /// <summary>
        /// Host for both the request endpoint and the subscriber endpoint; only the port differs
        /// between them.
        /// </summary>
        private string _connectIP = "tcp://127.0.0.1";//IP位址
        private string _connectPort = "51938";//請求應答埠號
        /// <summary>
        /// Overwritten by each successful login, so with several systems it holds the latest one's
        /// port; each subscriber connects with the port from its own reply.
        /// </summary>
        private string _subscribePort = string.Empty;//接收回報埠號
        /// <summary>
        /// Shared by every system on this instance. Each successful login overwrites it; requests
        /// send the key stored for their own system in dictSessionKey.
        /// </summary>
        private string _sessionKey = string.Empty;
        /// <summary>
        /// Manifest resource name of the embedded NLog configuration that Connect loads. If no
        /// resource has this name, the stream is null and XmlReader.Create throws, so Connect's
        /// catch undoes the registration and returns 0.
        /// </summary>
        private string _defaultXMLConfig = "NorbeNor.Resources.nlog.Nlog.config";
        private bool _isConnected = false;

        /// <summary>
        /// Inner maps are rebuilt wholesale by QueryAccount or by an ACCOUNTS push; on a duplicate
        /// AccountID the first account is kept.
        /// </summary>
        private Dictionary<string, Dictionary<string, Account>> dictSystemToAccount = new Dictionary<string, Dictionary<string, Account>>();//SystemName->AccountID->Account
        /// <summary>
        /// A system counts as connected exactly while it has an entry here. The other per-system
        /// maps are added after it and removed with it in DelPriraDor.
        /// </summary>
        private Dictionary<string, RequestSocket> dictPriraDorSystem = new Dictionary<string, RequestSocket>();//SystemName->RequestSocket
        private Dictionary<string, SubscriberSocket> dictSubscriber = new Dictionary<string, SubscriberSocket>();//SystemName->SubscriberSocket
        /// <summary>
        /// DelPriraDor drops a thread's entry without joining it; the thread sees its subscriber is
        /// gone at its next check and ends by itself.
        /// </summary>
        private Dictionary<string, Thread> dictPriraDorSystemToSubThread = new Dictionary<string, Thread>();//SystemName-> subThread
        /// <summary>
        /// Filled at login before the first query; GetSessionKey falls back to _sessionKey for a
        /// name with no entry here.
        /// </summary>
        private Dictionary<string, string> dictSessionKey = new Dictionary<string, string>();//SystemName->SessionKey

        public delegate void OnGeneralQueryDelegate(string SystemName, string Result);
        public event OnReportResetDelegate OnReportReset;
        /// <summary>
        /// Raised on the caller's thread for restored reports and on the listener thread for pushed
        /// ones, so handlers may run on a background thread.
        /// </summary>
        public event OnExecutionReportDelegate OnExecutionReport;
        public event OnMarginUpdateDelegate OnMarginUpdate;
        public event OnPositionUpdateDelegate OnPositionUpdate;
        public event OnConnectionStatusDelegate OnConnectionStatus;
        public event OnGeneralQueryDelegate OnGeneralQuery;

        /// <summary>
        /// Runs on the finalizer thread. It enumerates dictPriraDorSystem but removes only from the
        /// other maps, so the enumeration stays valid.
        /// </summary>
        ~NorbeNorCom()
        {
            foreach (var pair in dictPriraDorSystem)
            {
                string sysName = pair.Key;
                dictSystemToAccount.Remove(sysName);
                if (dictPriraDorSystemToSubThread.ContainsKey(sysName))
                {
                    dictPriraDorSystemToSubThread[sysName].Abort();
                    dictPriraDorSystemToSubThread.Remove(sysName);
                }
            }

            _logger.Info("NorbeNorCom End.");
        }

        /// <summary>
        /// Adds the UTF-16 code units of "{name}-Trade" to 50000. For "A": 65+45+84+114+97+100+101
        /// = 606, giving port 50606. Names with the same characters in another order, such as "AB"
        /// and "BA", get the same port, and a long enough name produces a number beyond the TCP
        /// port range.
        /// </summary>
        private int GetPort(string strSystemName)
        {
            string inputstring = String.Format("{0}-Trade", strSystemName);
            int nPort = 50000;
            foreach (char c in inputstring)
                nPort += c;

            return nPort;
        }

        /// <summary>
        /// Every public method uses this lookup as its test for being connected. A null or empty
        /// name returns null without touching any map, and for a connected system the lookup also
        /// makes sure an account map exists.
        /// </summary>
        private RequestSocket GetPriraDor(string SystemName)
        {
            RequestSocket priradorSys = null;
            if (string.IsNullOrEmpty(SystemName))
            {
                return priradorSys;
            }
            if (dictPriraDorSystem.ContainsKey(SystemName))
            {
                priradorSys = dictPriraDorSystem[SystemName];

                if (!dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictSystemToAccount.Add(SystemName, new Dictionary<string, Account>());
                }
            }

            return priradorSys;
        }

        /// <summary>
        /// Returns null if the name is already registered. Connect calls it only after GetPriraDor
        /// found nothing, so there it always gets a new socket.
        /// </summary>
        private RequestSocket SetPriraDor(string SystemName)
        {
            RequestSocket priradorSys = null;
            if (!dictPriraDorSystem.ContainsKey(SystemName))
            {
                priradorSys = new RequestSocket();
                dictPriraDorSystem.Add(SystemName, priradorSys);
            }
            return priradorSys;
        }

        /// <summary>
        /// Returns false and changes nothing for an unregistered name, so when Logout and a
        /// listener timeout both remove the same system, the second call has no effect.
        /// </summary>
        private bool DelPriraDor(string SystemName)
        {
            if (dictPriraDorSystem.ContainsKey(SystemName))
            {
                dictPriraDorSystem.Remove(SystemName);
                dictSystemToAccount.Remove(SystemName);

                // Removing the subscriber's entry ends SubClientThread, which disposes the socket it
                // receives on (a NetMQ socket disposed from another thread while one receives on it
                // breaks NetMQ's I/O thread); one whose thread never started is disposed here.
                if (dictSubscriber.ContainsKey(SystemName))
                {
                    if (!dictPriraDorSystemToSubThread.ContainsKey(SystemName))
                        dictSubscriber[SystemName].Dispose();
                    dictSubscriber.Remove(SystemName);
                }

                if (dictPriraDorSystemToSubThread.ContainsKey(SystemName))
                {
                    dictPriraDorSystemToSubThread.Remove(SystemName);
                }
                dictSessionKey.Remove(SystemName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the system's own key, or the shared _sessionKey from the latest login when it
        /// has none. After system B is removed, a lookup for B yields the key of whichever system
        /// logged in last.
        /// </summary>
        private string GetSessionKey(string SystemName)
        {
            string key;
            return dictSessionKey.TryGetValue(SystemName, out key) ? key : _sessionKey;
        }

        /// <summary>
        /// Locks the socket because a request socket must alternate strictly between one send and
        /// one receive. Without the lock, the listener's PONG and a caller's query on the same
        /// system could both send first, and NetMQ throws on the second send. The receive has no
        /// timeout, so a server that never answers holds the lock and blocks every later request on
        /// that socket.
        /// </summary>
        private string SendAndReceive(RequestSocket socket, OMQRequest request)
        {
            lock (socket)
            {
                socket.SendFrame(Utility.ToJson(request));
                return socket.ReceiveFrameString();
            }
        }

        #region API

        /// <summary>
        /// Returns 0 for an empty name or any failure, 1 if the system is already connected, and 2
        /// once a login reply was parsed. A rejected login also returns 2, after the system has
        /// been removed again; only the accepted path raises OnConnectionStatus "1".
        /// </summary>
        public int Connect(string SystemName)
        {
            //宣告Socket
            RequestSocket priradorSys = null;

            #region 防呆
            if (string.IsNullOrEmpty(SystemName))
            {
                return 0;
            }

            priradorSys = GetPriraDor(SystemName);
            if (priradorSys != null)
            {
                return 1;
            }
            #endregion
            // The socket is registered before any network step so every failure path can undo it
            // through DelPriraDor.
            priradorSys = SetPriraDor(SystemName);
            _logger.Info(String.Format("Connect={0}", SystemName));
            try
            {
                int nPort = GetPort(SystemName);
                

                #region 註冊Log資訊
                // Replaces the process-wide NLog configuration on every call and points its
                // basedir variable at a Logs folder beside the assembly, so loggers across the
                // process write there afterwards.
                LogManager.Configuration = new XmlLoggingConfiguration(XmlReader.Create(this.GetType().Assembly.GetManifestResourceStream(_defaultXMLConfig)));
                var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                LogManager.Configuration.Variables["basedir"] = Path.Combine(assemblyFolder, "Logs");
                #endregion
                _logger.Info(" Start");

                #region 初始化
                string endpoint = _connectIP + ":" + nPort.ToString();
                // NetMQ connects in the background and this call does not wait for the peer; an
                // absent service shows up only as the empty reply below.
                priradorSys.Connect(endpoint);

                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.Login;
                // The login names itself with the fixed "ExcelLib"; the caller's SystemName only
                // chooses the port.
                oMQRequest.Param.SystemName = "ExcelLib";
                oMQRequest.Param.ServiceKey = "YOUR_SERVICE_KEY";
                // TrySendFrame's result is ignored; a send that cannot go out shows up as the
                // five-second wait below ending with no data.
                priradorSys.TrySendFrame(Utility.ToJson(oMQRequest));


                string strReceiveData;
                TimeSpan ts = TimeSpan.FromSeconds(5);
                // On timeout strReceiveData stays empty, so the check below removes the system and
                // returns 0.
                priradorSys.TryReceiveFrameString(ts, out strReceiveData);
                _logger.Info(String.Format("Connect. received={0}", !string.IsNullOrEmpty(strReceiveData)));



                if (string.IsNullOrEmpty(strReceiveData))
                {
                    DelPriraDor(SystemName);
                    return 0;
                }


                // Malformed JSON makes this throw, and the catch undoes the registration and
                // returns 0.
                OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);

                // Only the exact text "OK" counts as a successful login.
                if (reply.Success == "OK")
                {
                    // Session key and subscribe port must be stored before the queries below,
                    // because those requests send this system's stored key.
                    _subscribePort = reply.SubPort;
                    _sessionKey = reply.SessionKey;
                    dictSessionKey[SystemName] = reply.SessionKey;
                    // QueryAccount has to run before ResotreReport, because the restore forwards
                    // only orders whose Account is in the map QueryAccount has just filled.
                    QueryAccount(SystemName);
                    ResotreReport(SystemName);

                    SubscriberSocket subscriber = new SubscriberSocket();
                    dictSubscriber.Add(SystemName, subscriber);
                    // An empty prefix subscribes to every message published on the port.
                    subscriber.Subscribe("");
                    subscriber.Connect(_connectIP + ":" + reply.SubPort);


                    // SubClientThread indexes dictSubscriber as soon as it starts, which is why
                    // the subscriber is added to the map before the thread starts.
                    Thread subThread = new Thread(delegate ()
                    {
                        SubClientThread(SystemName);
                    });

                    // A background thread does not keep the process alive at exit.
                    subThread.IsBackground = true;
                    subThread.Start();
                    dictPriraDorSystemToSubThread.Add(SystemName, subThread);

                    //強迫UI Refresh
                    if (OnConnectionStatus != null)
                    {
                        // The status strings are "1" after this connect, "0" after Logout and "-1"
                        // when the subscriber times out.
                        OnConnectionStatus(SystemName, "1");
                    }
                }
                else
                {
                    DelPriraDor(SystemName);
                }
                #endregion

                return 2;
            }
            catch (Exception ex)
            {
                // Any exception after registration lands here; DelPriraDor also drops a subscriber
                // or thread entry if the failure came after those were added.
                DelPriraDor(SystemName);
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
                return 0;
            }
        }

        public void SetParam(string SystemName, string Key, string Val)
        {
            //目前沒有用到，只是為了迎合AP
        }

        /// <summary>
        /// 斷線/重新登入
        /// </summary>
        /// <param name="SystemName"></param>
        public void Logout(string SystemName)
        {
            // The exchange below has no try/catch, so an exception from it reaches the caller
            // before DelPriraDor runs, and the system stays registered.
            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }

            _logger.Info(String.Format("Logout={0}", SystemName));

            OMQRequest oMQRequest = new OMQRequest();
            oMQRequest.Request = OMQRequestString.Logout;
            oMQRequest.SessionKey = GetSessionKey(SystemName);
            SendAndReceive(priradorSys, oMQRequest);
            // Removing the subscriber entry makes the listener thread exit at its next check and
            // dispose the subscriber.
            DelPriraDor(SystemName);

            //強迫UI Refresh
            if (OnConnectionStatus != null)
            {
                OnConnectionStatus(SystemName, "0");
            }
        }

        /// <summary>
        /// 取得回報
        /// </summary>
        /// <param name="SystemName"></param>
        public void ResotreReport(string SystemName)
        {
            // Runs on the caller's thread, or on the listener thread after a REPORTRESET push;
            // SendAndReceive's lock keeps it from interleaving with other requests on this socket.
            // Failures are logged and swallowed.
            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }

            try
            {
                _logger.Info(" Start");

                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.ResotreReport;
                oMQRequest.SessionKey = GetSessionKey(SystemName);
                oMQRequest.QryIndex = string.Empty;
                OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));
                _logger.Info(s.ToJson());

                API_OnReportReset(SystemName, s.Orders);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// 帳務資料查詢
        /// </summary>
        /// <param name="SystemName"></param>
        public void QueryAccount(string SystemName)
        {
            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }

            try
            {
                _logger.Info("():Start");
                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.Accounts;
                oMQRequest.SessionKey = GetSessionKey(SystemName);
                OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));
                _logger.Info(s.ToJson());

                //只append同一system下的account data
                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }

                // GetPriraDor has already created the map, so this branch runs only if the system
                // was removed between the two steps.
                if (dictAccount == null)
                {
                    dictAccount = new Dictionary<string, Account>();
                    dictSystemToAccount.Add(SystemName, dictAccount);
                }
                // Clearing first means accounts absent from the reply disappear. If an item has a
                // null AccountID, Add throws after the Clear, and the map keeps only the accounts
                // added before it.
                dictAccount.Clear();

                foreach (var item in s.Accounts)
                {
                    if (!dictAccount.ContainsKey(item.AccountID))
                    {
                        dictAccount.Add(item.AccountID, item);
                    }
                }

                _logger.Info("():End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Sends one request per account in the system's map, reusing one request object with only
        /// AccountMask changed, and raises one OnMarginUpdate per returned margin. An empty map
        /// sends nothing. An exception on one account ends the loop, so the remaining accounts are
        /// not queried.
        /// </summary>
        public void QueryMargins(string SystemName)
        {
            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }

            try
            {
                _logger.Info("():Start");
                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.Margins;
                oMQRequest.SessionKey = GetSessionKey(SystemName);

                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }

                if (dictAccount != null)
                {
                    // If the listener thread rebuilds this map from an ACCOUNTS push during the
                    // loop, the enumeration throws InvalidOperationException and the catch ends
                    // the query.
                    foreach (KeyValuePair<string, Account> pair in dictAccount)
                    {
                        Account account = pair.Value;
                        oMQRequest.AccountMask = account.AccountMask;
                        OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));
                        _logger.Info(s.ToJson());

                        foreach (var margin in s.Margins)
                        {
                            if (OnMarginUpdate != null)
                            {
                                OnMarginUpdate(margin);
                            }
                        }
                    }
                }
                _logger.Info("():End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }

        }

        /// <summary>
        /// Follows the same per-account pattern as QueryMargins, except that QryIndex is set to "0"
        /// on every request and each Position goes to OnPositionUpdate.
        /// </summary>
        public void QueryPositions(string SystemName)
        {
            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }
            try
            {
                _logger.Info(" Start");
                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.Positions;
                oMQRequest.SessionKey = GetSessionKey(SystemName);

                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }

                if (dictAccount != null)
                {
                    foreach (KeyValuePair<string, Account> pair in dictAccount)
                    {
                        Account account = pair.Value;
                        oMQRequest.AccountMask = account.AccountMask;
                        oMQRequest.QryIndex = "0";

                        OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));
                        _logger.Info(s.ToJson());

                        foreach (Position position in s.Positions)
                        {
                            if (OnPositionUpdate != null)
                            {
                                OnPositionUpdate(position);
                            }
                        }
                    }
                }
                _logger.Info("End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Expects comma-separated "KEY=VALUE" pairs with uppercase keys, such as
        /// "ACCOUNT=A1,SYMBOL=X,PRICE=10"; missing keys become empty strings. Returns -2 when not
        /// connected, -1001 when no BrokerID is found, and otherwise the integer parse of the
        /// reply's Success, or 0 after any exception inside the try.
        /// </summary>
        public int SendOrder(string SystemName, string strOrderInfo)
        {
            _logger.Info(String.Format("SendOrder. {0}.{1}", SystemName, strOrderInfo));

            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null)
            {
                return -2;
            }

            int nErrCode = 0;
            var dictOrderInfo = new Dictionary<string, string>();
            // Parsing runs outside the try: a pair without '=' throws IndexOutOfRangeException and
            // a repeated key throws ArgumentException, and both reach the caller. Only the text
            // between the first and second '=' is kept, so "PRICE=1=2" gives "1", and no value can
            // contain a comma.
            string[] strOrderInfos = strOrderInfo.Split(',');
            foreach (string strInfo in strOrderInfos)
            {
                string[] arrInfo = strInfo.Split('=');
                dictOrderInfo.Add(arrInfo[0], arrInfo[1]);
            }

            try
            {
                //組合成送單命令
                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.NewOrder;
                oMQRequest.SessionKey = GetSessionKey(SystemName);

                oMQRequest.Param.Account = GetOrderInfo(ref dictOrderInfo, "ACCOUNT");
                oMQRequest.Param.Symbol = GetOrderInfo(ref dictOrderInfo, "SYMBOL");
                oMQRequest.Param.Price = GetOrderInfo(ref dictOrderInfo, "PRICE");
                oMQRequest.Param.Side = GetOrderInfo(ref dictOrderInfo, "SIDE");
                oMQRequest.Param.TimeInForce = GetOrderInfo(ref dictOrderInfo, "TIMEINFORCE");
                oMQRequest.Param.OrderType = GetOrderInfo(ref dictOrderInfo, "ORDERTYPE");
                oMQRequest.Param.OrderQty = GetOrderInfo(ref dictOrderInfo, "ORDERQTY");
                oMQRequest.Param.PositionEffect = GetOrderInfo(ref dictOrderInfo, "POSITIONEFFECT");
                oMQRequest.Param.UserKey1 = GetOrderInfo(ref dictOrderInfo, "USERKEY1"); ;
                oMQRequest.Param.UserKey2 = GetOrderInfo(ref dictOrderInfo, "USERKEY2"); ;

                // Cannot miss: GetPriraDor above created the map for a connected system.
                var dictActMask = dictSystemToAccount[SystemName];
                // An ACCOUNT value not in the map, including the empty string from an absent key,
                // leaves BrokerID unset, and the method returns -1001 without sending anything.
                if (dictActMask.ContainsKey(oMQRequest.Param.Account))
                {
                    oMQRequest.Param.BrokerID = dictActMask[oMQRequest.Param.Account].BrokerID;
                }

                if (string.IsNullOrEmpty(oMQRequest.Param.BrokerID))
                {
                    //有可能有多家BrokerID, 這邊沒辦法判斷只能error出去
                    nErrCode = -1001;
                    return nErrCode;
                }

                _logger.Info(String.Format("Start: param:{0}", Utility.ToJson(oMQRequest.Param)));

                OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));
                _logger.Info(s.Success);

                // TryParse writes 0 when Success is not an integer, so "OK" returns 0 while a
                // reply of "-5" returns -5.
                int.TryParse(s.Success, out nErrCode);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));

                nErrCode = 0;
            }

            return nErrCode;
        }

        /// <summary>
        /// Returns the empty string for an absent key; lookups are case-sensitive, so "account=A1"
        /// is not found under "ACCOUNT".
        /// </summary>
        private string GetOrderInfo(ref Dictionary<string, string> dictOrderInfo, string Key)
        {
            if (dictOrderInfo.ContainsKey(Key))
                return dictOrderInfo[Key];
            else
                return "";
        }

        /// <summary>
        /// Gives the caller no result; the reply is parsed only so that a malformed one throws into
        /// the catch and gets logged.
        /// </summary>
        public void DeleteOrder(string SystemName, string reportID)
        {
            _logger.Info(String.Format("DeleteOrder. {0}.{1}", SystemName, reportID));

            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }
            try
            {
                _logger.Info(" Start");

                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.CancelOrder;
                oMQRequest.SessionKey = GetSessionKey(SystemName);
                oMQRequest.Param.ReportID = reportID;

                Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));

                _logger.Info("End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Parses its input exactly as SendOrder does, outside the try, and sends REPORTID,
        /// ORDERQTY, PRICE, REPLACEEXECTYPE and STOPPRICE. Absent keys go out as empty strings, and
        /// the reply only reaches the log.
        /// </summary>
        public void ReplaceOrder(string SystemName, string strOrderInfo)
        {
            _logger.Info(String.Format("ReplaceOrder. {0}.{1}", SystemName, strOrderInfo));

            RequestSocket priradorSys = GetPriraDor(SystemName);
            if (priradorSys == null) { return; }

            var dictOrderInfo = new Dictionary<string, string>();
            string[] strOrderInfos = strOrderInfo.Split(',');
            foreach (string strInfo in strOrderInfos)
            {
                string[] arrInfo = strInfo.Split('=');
                dictOrderInfo.Add(arrInfo[0], arrInfo[1]);
            }

            try
            {
                //組合成送單命令
                OMQRequest oMQRequest = new OMQRequest();
                oMQRequest.Request = OMQRequestString.ReplaceOrder;
                oMQRequest.SessionKey = GetSessionKey(SystemName);

                oMQRequest.Param.ReportID = GetOrderInfo(ref dictOrderInfo, "REPORTID");
                oMQRequest.Param.OrderQty = GetOrderInfo(ref dictOrderInfo, "ORDERQTY");
                oMQRequest.Param.Price = GetOrderInfo(ref dictOrderInfo, "PRICE");
                oMQRequest.Param.ReplaceExecType = GetOrderInfo(ref dictOrderInfo, "REPLACEEXECTYPE");
                oMQRequest.Param.StopPrice = GetOrderInfo(ref dictOrderInfo, "STOPPRICE");

                OMQReply s = Utility.FromJson<OMQReply>(SendAndReceive(priradorSys, oMQRequest));

                _logger.Info("ReplaceOrder End. " + s.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, String.Format("(): {0}", ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Loops until its subscriber is no longer the system's current one or a receive times out.
        /// The request socket is captured once at start and carries every PONG.
        /// </summary>
        private void SubClientThread(string SystemName)
        {
            RequestSocket requestSocket = GetPriraDor(SystemName);
            SubscriberSocket subscriber = dictSubscriber[SystemName];
            _logger.Info("SubClientThread Start. system=" + SystemName);
            while (true)
            {
                // The loop ends once DelPriraDor has removed this system's subscriber (or a new
                // Connect has replaced it).
                if(!dictSubscriber.TryGetValue(SystemName, out SubscriberSocket current) || current != subscriber)
                {
                    break;
                }

                // Starts empty, so when the receive throws and the catch swallows the exception,
                // nothing is processed and the loop retries at once, without the usual pause.
                string strData = "";
                try
                {
                    // The service must publish something at least every 20 seconds; a silence that
                    // long counts as a lost connection.
                    TimeSpan ts = TimeSpan.FromSeconds(20);
                    bool bRecv = subscriber.TryReceiveFrameString(ts, out strData);

                    if (!bRecv)
                    {
                        // Only while this subscriber is still the system's current one does the
                        // timeout raise "-1" and drop the system; otherwise the thread just exits.
                        if (dictSubscriber.TryGetValue(SystemName, out current) && current == subscriber)
                        {
                            //強迫UI Refresh
                            if (OnConnectionStatus != null)
                            {
                                OnConnectionStatus(SystemName, "-1");
                            }
                            DelPriraDor(SystemName);
                        }
                        break;
                    }
                }
                catch (Exception)
                {

                }
                // What arrives after Logout or a new Connect replaced this subscriber is not handled.
                if (!dictSubscriber.TryGetValue(SystemName, out current) || current != subscriber)
                {
                    break;
                }
                _logger.Info(strData);
                if (!string.IsNullOrEmpty(strData))
                {
                    OMQReply reply = null;
                    try
                    {
                        reply = Utility.FromJson<OMQReply>(strData);
                    }
                    catch (Exception)
                    {
                        // A message that is not valid JSON is skipped, and continue also skips the
                        // one-millisecond sleep.
                        continue;
                    }

                    // Message types other than the four below are ignored.
                    if (reply.DataType == "EXECUTIONREPORT")
                    {
                        // Pushed reports are raised with isReportReset false and without the
                        // account filter that restored reports go through.
                        API_OnExecutionReport(reply.Report);
                    }
                    else if (reply.DataType == "ACCOUNTS")
                    {
                        //只append同一system下的account data
                        Dictionary<string, Account> dictAccount = null;
                        if (dictSystemToAccount.ContainsKey(SystemName))
                        {
                            dictAccount = dictSystemToAccount[SystemName];
                        }

                        if (dictAccount == null)
                        {
                            dictAccount = new Dictionary<string, Account>();
                            dictSystemToAccount.Add(SystemName, dictAccount);
                        }
                        // Same clear-and-refill as QueryAccount, so each push replaces the
                        // system's whole account map.
                        dictAccount.Clear();

                        foreach (var item in reply.Accounts)
                        {
                            if (!dictAccount.ContainsKey(item.AccountID))
                            {
                                dictAccount.Add(item.AccountID, item);
                            }
                        }
                    }
                    else if (reply.DataType == "REPORTRESET")
                    {
                        // Runs a full restore from this thread, so the reset event and every
                        // restored report are raised here rather than on a caller thread.
                        ResotreReport(SystemName);
                    }
                    else if (reply.DataType == "PING")
                    {
                        try
                        {
                            OMQRequest oMQRequest = new OMQRequest();
                            // The PONG goes through the request socket captured at thread start,
                            // under the same lock as caller requests; a failed exchange is ignored
                            // and raises no status change.
                            oMQRequest.Request = "PONG";
                            oMQRequest.SessionKey = GetSessionKey(SystemName);
                            Utility.FromJson<OMQReply>(SendAndReceive(requestSocket, oMQRequest));
                        }
                        catch (Exception)
                        {
                            //不處理
                        }
                    }
                    Thread.Sleep(1);
                }
            }

            subscriber.Dispose();
            _logger.Info("SubClientThread End. system=" + SystemName);
        }

        #region COMAPI

        public void GeneralQuery(string SystemName, string Key, string Val)
        {

        }


        void OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {

        }

        void OnFilledReport(string strReportID)
        {

        }

        void API_OnExecutionReport(Order report)
        {
            if (OnExecutionReport != null)
            {
                OnExecutionReport(report, false);
            }
        }

        void OnAccountUpdate(int nType, String AcctMask, int nCount)
        {

        }   

        /// <summary>
        /// Raises OnReportReset once first, then each restored order with isReportReset true, but
        /// only when its Account is a key of this system's map. If the system no longer has a map,
        /// only the reset event is raised.
        /// </summary>
        void API_OnReportReset(string SystemName, List<NorbeNor.Model.Order> orders)
        {
            //強迫UI Refresh
            if (OnReportReset != null)
            {
                OnReportReset();
            }

            //只append同一system下的account data
            Dictionary<string, Account> dictAccount = null;
            if (dictSystemToAccount.ContainsKey(SystemName))
            {
                dictAccount = dictSystemToAccount[SystemName];
            }

            if(dictAccount != null)
            {
                foreach (var order in orders)
                {
                    if(dictAccount.ContainsKey(order.Account))
                    {
                        if (OnExecutionReport != null)
                        {
                            OnExecutionReport(order, true);
                        }
                    }
                }
            }
        }

        public delegate void OnMarginUpdateDelegate(Margin magin);
        public delegate void OnExecutionReportDelegate(Order order,bool isReportReset);
        public delegate void OnPositionUpdateDelegate(Position position);
        public delegate void OnConnectionStatusDelegate(string SystemName, string s);
        [ComVisible(false)]
        public delegate void OnReportResetDelegate();

        #endregion
    }
}
