// Stand-in for the trading core's trade client library (COM namespace TCTradeWrapperAPILib), not the library
// itself: the classes and members the parts call, placing orders into TradingCore.Core and answering account
// and report queries from it. Order sockets: 8 stock (NOPStock), 9 futures/options (NOPFutOpt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCTradeWrapperAPILib
{
    /// <summary>
    /// Stands in for a trade client by handing orders, cancels and replaces to Core, and by
    /// answering report and account queries from Core's orders and accounts, mostly read under
    /// Core.Sync. Connect sets a flag, then posts to Core a connect message, a report reset, the
    /// account list and each account's item counts. After Disconnect clears that flag, the handlers
    /// hooked up in the constructor stop passing on Core's execution reports and account changes.
    /// Orders come in as NOP objects; answers go out by filling RPT and ADI objects from Core's
    /// records. An order object that is not a NOPOrder gives -1, and one that Core rejects gives
    /// -2.
    /// </summary>
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, string AcctMask, int nCount);
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, string strMsgString);
    public delegate void _ICTCTradeAPIExEvents_OnExecutionReportEventHandler(string strReportID);
    public delegate void _ICTCTradeAPIExEvents_OnReportResetEventHandler();

    public partial class CTCTradeAPIEx
    {
        private bool connected;
        /// <summary>The account data kind the tickets (011, 002) read the margins on, answered as 5 is.</summary>
        private const int Margins = 9;

        public event _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler OnAccountUpdate;
        public event _ICTCTradeAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ICTCTradeAPIExEvents_OnExecutionReportEventHandler OnExecutionReport;
        public event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;

        public CTCTradeAPIEx()
        {
            Core.ExecutionReport += order =>
            {
                if (!connected)
                    return;
                if (OnExecutionReport != null)
                    OnExecutionReport(order.ReportID);
                // A fill moves the positions, the margins and the closed positions.
                if (OnAccountUpdate != null && (order.ExecType == Core.Trade || order.ExecType == Core.PartialFill))
                    foreach (int dataType in new[] { (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_MARGIN, Margins, ClosedPositions })
                        OnAccountUpdate(dataType, order.BrokerID + "-" + order.Account, GetAccountDataCount(dataType, order.BrokerID + "-" + order.Account));
            };
            AccountDataChanged += (dataType, accountMask) =>
            {
                if (connected && OnAccountUpdate != null)
                    OnAccountUpdate(dataType, accountMask, GetAccountDataCount(dataType, accountMask));
            };
        }

        /// <summary>
        /// Connects to the core (in this process). Returns 2 (connected); the accounts follow as OnAccountUpdate(1),
        /// then what the core holds for each: its combination positions (6) before its positions (7), as 011's ticket
        /// drops an account's list on a 6 with no items and keeps the combination rows on a 7, and margins (5, 9).
        /// </summary>
        public int Connect(string host, string systemName, string serviceKey, int connectType)
        {
            connected = true;
            Core.Log("CONNECT", "Trade client connected (" + systemName + ")");
            Core.Post(() =>
            {
                if (OnCommandMsg != null)
                    OnCommandMsg(2, 1, "");
                if (OnReportReset != null)
                    OnReportReset();
                List<string> masks;
                lock (Core.Sync)
                    masks = Core.Accounts.Select(a => a.Mask).ToList();
                if (OnAccountUpdate != null)
                    OnAccountUpdate((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ALL_ACCOUNT, "", masks.Count);
                foreach (string mask in masks)
                    foreach (int dataType in new[] { (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_MARGIN, Margins })
                        if (OnAccountUpdate != null)
                            OnAccountUpdate(dataType, mask, GetAccountDataCount(dataType, mask));
            });
            return 2;
        }

        public void Disconnect()
        {
            connected = false;
        }

        /// <summary>The message to show when the account may not place market orders on the symbol: "" (all allowed).</summary>
        public string GetNoMarketTrans(string accountMask, string symbol)
        {
            return "";
        }

        /// <summary>Places an order object (NOPStock on socket 8, NOPFutOpt on 9 ...). Returns 1, or a negative code.</summary>
        public int NewOrder2(int socket, object order)
        {
            return NewOrder(socket, order);
        }

        public int NewOrder(int socket, object order)
        {
            NOPOrder nop = order as NOPOrder;
            if (nop == null)
                return -1;
            return Core.NewOrder(Record(nop)).ExecType == Core.Rejected ? -2 : 1;
        }

        /// <summary>
        /// A price as the order gives it: a scaled long, or "ASK|BID|LAST|MID+nT" relative to the quote, by the
        /// tick bands of the price (Core.Relative); "FILLED±nT" waits for the group's first fill (long.MinValue).
        /// </summary>
        internal static long PriceOf(string symbol, string price, int side)
        {
            long value;
            if (string.IsNullOrEmpty(price))
                return long.MinValue;
            if (long.TryParse(price, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            InstrumentData data = Core.Find(symbol);
            if (data == null)
                return long.MinValue;
            string upper = price.ToUpperInvariant();
            int sign = upper.IndexOfAny(new[] { '+', '-' });
            string field = sign < 0 ? upper : upper.Substring(0, sign);
            decimal? basePrice = field == "ASK" ? data.Quote.Ask : field == "BID" ? data.Quote.Bid : field == "LAST" ? data.Quote.Last
                : field == "MID" && data.Quote.Bid.HasValue && data.Quote.Ask.HasValue ? (data.Quote.Bid + data.Quote.Ask) / 2 : null;
            return basePrice.HasValue ? Core.Relative(symbol, basePrice.Value, upper, side) : long.MinValue;
        }

        public int CancelOrder(string reportID, string param)
        {
            return Core.Cancel(reportID) ? 1 : -1;
        }

        /// <summary>
        /// Replaces a working order from a NOPReplaceOrder: OrderQty takes that many off its working quantity
        /// (a negative one adds; all of it cancels the order), a Price other than 0 or long.MinValue moves it.
        /// </summary>
        public int ReplaceOrder(object replace)
        {
            NOPReplaceOrder order = replace as NOPReplaceOrder;
            if (order == null)
                return -1;
            OrderRecord record;
            lock (Core.Sync)
                record = Core.Orders.FirstOrDefault(o => o.ReportID == order.ReportID);
            if (record == null)
                return -1;
            if (order.OrderQty != 0 && record.LeavesQty - order.OrderQty <= 0)
                return Core.Cancel(order.ReportID) ? 1 : -1;
            return Core.Replace(order.ReportID, order.OrderQty == 0 ? 0 : record.LeavesQty - order.OrderQty, order.Price) ? 1 : -1;
        }

        /// <summary>
        /// Fills a report object: type 0 one report by id into an RPTExecutionReport; type 3 (all) the ids into an
        /// RPTReports. Returns 1 when found, else 0.
        /// </summary>
        public int GetReportData(int type, string reportID, object data)
        {
            lock (Core.Sync)
            {
                RPTReports reports = data as RPTReports;
                if (reports != null)
                {
                    reports.ReportIDs = Core.Orders.Where(o => type != (int)REPORT_TYPE.REPORT_TYPE_ACTIVE || o.LeavesQty > 0).Select(o => o.ReportID).ToList();
                    return 1;
                }
                RPTExecutionReport report = data as RPTExecutionReport;
                OrderRecord order = Core.Orders.FirstOrDefault(o => o.ReportID == reportID);
                if (report == null || order == null)
                    return 0;
                report.Fill(order);
                return 1;
            }
        }

        /// <summary>How many items GetAccountData can give for the type and account mask.</summary>
        public int GetAccountDataCount(int dataType, string accountMask)
        {
            lock (Core.Sync)
                return Items(dataType, accountMask).Count;
        }

        /// <summary>Fills the index-th item of the type (accounts, positions, margins, and Parts/Order.cs's kinds) into the object; 1 when there is one.</summary>
        public int GetAccountData(int dataType, int index, string accountMask, object data)
        {
            lock (Core.Sync)
            {
                List<object> items = Items(dataType, accountMask);
                if (index < 0 || index >= items.Count)
                    return 0;
                AccountData account = items[index] as AccountData;
                KeyValuePair<AccountData, PositionData>? position = items[index] as KeyValuePair<AccountData, PositionData>?;
                if (data is ADIAccount && account != null)
                    ((ADIAccount)data).Fill(account);
                else if (data is ADIMargin && account != null)
                    ((ADIMargin)data).Fill(account);
                else if (data is ADIPosition && position.HasValue)
                    ((ADIPosition)data).Fill(position.Value.Key, position.Value.Value);
                else if (!FillOrderItem(data, items[index]))
                    return 0;
                return 1;
            }
        }

        private static List<object> Items(int dataType, string accountMask)
        {
            IEnumerable<AccountData> accounts = Core.Accounts.Where(a => string.IsNullOrEmpty(accountMask) || a.Mask == accountMask);
            switch ((ACCOUNT_DATA_TYPE)dataType)
            {
                case ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION:
                    return accounts.SelectMany(a => a.Positions.Where(p => p.Quantity != 0).Select(p => (object)new KeyValuePair<AccountData, PositionData>(a, p))).ToList();
                default:
                    return OrderItems(dataType, accounts) ?? accounts.Cast<object>().ToList();
            }
        }

        /// <summary>
        /// Order types and their times in force the account may use on the symbol: "TYPE:TIF,TIF;..." from the
        /// instrument's "OrderTypeMatrix" attribute, else market (IOC, FOK) and limit (ROD, IOC, FOK).
        /// </summary>
        public string GetOrderTypeMatrix(string brokerID, string account, string symbol, int kind)
        {
            InstrumentData data = Core.Find(symbol);
            string matrix;
            if (data != null && data.Info.TryGetValue("OrderTypeMatrix", out matrix) && matrix != "")
                return matrix;
            return "MARKET:IOC,FOK;LIMIT:ROD,IOC,FOK";
        }
    }

    /// <summary>The fields every order object has.</summary>
    public partial class NOPOrder
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public int Side { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int PositionEffect { get; set; }
        public int OrderQty { get; set; }
        public string Price { get; set; }
        public string StopPrice { get; set; }
        public string TouchPrice { get; set; }
        public int TouchField { get; set; }
        public int TouchCondition { get; set; }
        public int DiscloseQty { get; set; }
        public int Variance { get; set; }
        public int SlicedType { get; set; }
        public int Synthetic { get; set; }
        public string Strategy { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int GroupType { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string UserKey3 { get; set; }
    }

    public partial class NOPStock : NOPOrder { }
    public partial class NOPFuture : NOPOrder { }
    public partial class NOPOption : NOPOrder { }

    public partial class NOPFutOpt : NOPOrder
    {
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int SpreadType { get; set; }
    }

    public partial class NOPReplaceOrder
    {
        public string ReportID { get; set; }
        public int OrderQty { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
        public int ReplaceExecType { get; set; }
    }

    /// <summary>One execution report.</summary>
    public partial class RPTExecutionReport
    {
        public string ReportID { get; set; }
        public string OrderID { get; set; }
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public int Side { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int PositionEffect { get; set; }
        public int OrderQty { get; set; }
        public int CumQty { get; set; }
        public int LeavesQty { get; set; }
        public int ExecType { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
        public long AvgPrice { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string UserKey3 { get; set; }
        public string Strategy { get; set; }
        public string ExtCommands { get; set; }
        public string GroupID { get; set; }
        public int SlicedType { get; set; }
        public int DiscloseQty { get; set; }
        public long TransactDate { get; set; }
        public int TransactTime { get; set; }

        internal void Fill(OrderRecord order)
        {
            ReportID = order.ReportID; OrderID = order.OrderID; BrokerID = order.BrokerID; Account = order.Account; Symbol = order.Symbol;
            Side = order.Side; OrderType = order.OrderType; TimeInForce = order.TimeInForce; PositionEffect = order.PositionEffect;
            OrderQty = order.OrderQty; CumQty = order.CumQty; LeavesQty = order.LeavesQty; ExecType = order.ExecType;
            Price = order.Price; StopPrice = order.StopPrice; AvgPrice = order.CumQty > 0 ? order.AvgPrice : long.MinValue;
            UserKey1 = order.UserKey1; UserKey2 = order.UserKey2; UserKey3 = order.UserKey3; ExtCommands = order.ExtCommands; GroupID = order.GroupID;
            SlicedType = order.SlicedType; DiscloseQty = order.DiscloseQty;
            TransactDate = long.Parse(order.Time.ToString("yyyyMMdd")); TransactTime = int.Parse(order.Time.ToString("HHmmssfff"));
        }
    }

    /// <summary>A list of report ids.</summary>
    public partial class RPTReports
    {
        internal List<string> ReportIDs = new List<string>();
        public int Count { get { return ReportIDs.Count; } }
        public string GetReportID(int index) { return ReportIDs[index]; }
    }

    public partial class ADIAccount
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public int Status { get; set; }

        internal void Fill(AccountData account)
        {
            BrokerID = account.BrokerID; BrokerName = account.BrokerID; Account = account.Account; AccountName = account.AccountName;
            AccountType = account.AccountType; Status = 2;
        }
    }

    public partial class ADIMargin
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string CurrencyToClient { get; set; }
        public string CurrencyToSystem { get; set; }
        public long ExcessEquity { get; set; }

        internal void Fill(AccountData account)
        {
            BrokerID = account.BrokerID; Account = account.Account; CurrencyToClient = account.Currency; CurrencyToSystem = account.Currency;
            ExcessEquity = (long)(account.Balance * 1000000);
        }
    }

    public partial class ADIPosition
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public int Side { get; set; }
        public int Quantity { get; set; }
        public long AvgPrice { get; set; }

        internal void Fill(AccountData account, PositionData position)
        {
            BrokerID = account.BrokerID; Account = account.Account; Symbol = position.Symbol; Side = position.Side;
            Quantity = position.Quantity; AvgPrice = Core.ToLong(position.AvgPrice); OptCombCode = position.OptCombCode ?? "";
        }
    }

    /// <summary>Kinds of GetAccountData / OnAccountUpdate.</summary>
    public enum ACCOUNT_DATA_TYPE
    {
        ACCOUNT_DATA_TYPE_ALL_ACCOUNT = 1, ACCOUNT_DATA_TYPE_FUTURE_MARGIN = 5, ACCOUNT_DATA_TYPE_POSITION = 6,
        ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION = 7, ACCOUNT_DATA_TYPE_GROUP_ACCOUNT = 31
    }

    public enum REPORT_TYPE { REPORT_TYPE_EXECUTION_REPORT = 0, REPORT_TYPE_ACTIVE = 1, REPORT_TYPE_FILL = 2, REPORT_TYPE_ALL_EXECUTION_REPORT = 3 }

    /// <summary>Execution types of the reports.</summary>
    public enum ExecType { New = 0, PartialFill = 2, Trade = 3, Replaced = 4, Canceled = 5, PendingCancel = 6, Rejected = 8, PendingNew = 11, PendingReplace = 13, Expired = 14, PendingReject = 15 }

    public enum OrderTypeConstants { otMarket = 1, otLimit = 2, otStop = 3, otStopLimit = 4 }
    public enum TouchConditionConstants { tcLAsk = 1, tcLBid = 2, tcGAsk = 3, tcGBid = 4 }
    public enum FutOptOrderKindConstants { fokStock = 8, fokFut = 9 }
    public enum TCFutOptSideConstants { fosBuy = 1, fosSell = 2 }
    public enum SlicedTypeConstants { fosNone = 0, fosManu = 4 }
    public enum E_REPLACE_EXEC_TYPE { ORDER_QTY_CHANGE = 1, ORDER_PRICE_CHANGE = 2 }
}
