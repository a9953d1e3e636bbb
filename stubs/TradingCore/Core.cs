// Stand-in for the trading core (the server the TC* client libraries talk to), not the core itself: it keeps
// instruments, quotes, accounts, positions and orders in memory, read from a plain JSON data file that the
// global setting "TCoreDataFile" points at (default: TCoreData.json beside this assembly). Orders get report
// ids and come back as execution reports; cancels and replaces change them. Prices cross the API as long
// values scaled by 10^10, as the callers convert them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace TradingCore
{
    public class InstrumentData
    {
        public string Symbol;
        public string Name;
        public string ExpirationDate = "";
        /// <summary>GetInstrumentInfo answers by these keys ("2" tick size, "6" point value, "Currency" ...).</summary>
        public Dictionary<string, string> Info = new Dictionary<string, string>();
        public QuoteValues Quote = new QuoteValues();
    }

    /// <summary>A quote snapshot in display units (decimal prices).</summary>
    public class QuoteValues
    {
        public decimal? Bid, Ask, Last, Open, High, Low, Reference, UpperLimit, LowerLimit, Settlement;
        public int BidVolume, AskVolume, TradeVolume, TradeQuantity, OpenInterest;
        public decimal?[] Bids = new decimal?[0], Asks = new decimal?[0];
        public int[] BidVolumes = new int[0], AskVolumes = new int[0];
    }

    public class AccountData
    {
        public string BrokerID, Account, AccountName, AccountType = "F", Currency = "TWD";
        public decimal Balance;
        public List<PositionData> Positions = new List<PositionData>();
        public string Mask { get { return BrokerID + "-" + Account; } }
    }

    public class PositionData
    {
        public string Symbol;
        public int Side = 1;
        public int Quantity;
        public decimal AvgPrice;
    }

    /// <summary>An order as the core keeps it; execution reports are built from it.</summary>
    public class OrderRecord
    {
        public string ReportID, OrderID, BrokerID, Account, Symbol, UserKey1, UserKey2, UserKey3, ExtCommands, GroupID;
        public int Side, OrderType, TimeInForce, PositionEffect, OrderQty, CumQty, LeavesQty, ExecType;
        public long Price, StopPrice, AvgPrice;
        public DateTime Time;
    }

    public static class Core
    {
        public const long Scale = 10000000000L;
        public static readonly object Sync = new object();
        public static Dictionary<string, InstrumentData> Instruments = new Dictionary<string, InstrumentData>();
        public static List<AccountData> Accounts = new List<AccountData>();
        public static List<OrderRecord> Orders = new List<OrderRecord>();
        public static Dictionary<string, string> ExchangeRates = new Dictionary<string, string>();
        public static List<string> Holidays = new List<string>();
        private static int nextReport = 1;

        /// <summary>Raised for each new or changed order, after the core's state is updated.</summary>
        public static event Action<OrderRecord> ExecutionReport;
        /// <summary>Raised with the symbol whose quote a fill has moved.</summary>
        public static event Action<string> QuoteChanged;
        /// <summary>Raised after Load has replaced the core's state.</summary>
        public static event Action Loaded;

        static Core()
        {
            string file = I4Framework.Func.GetAppGlobalPermanentData("TCoreDataFile", "");
            Load(file != "" ? file : Path.Combine(Path.GetDirectoryName(typeof(Core).Assembly.Location), "TCoreData.json"));
        }

        private class DataFile
        {
            public List<InstrumentData> Instruments = new List<InstrumentData>();
            public List<AccountData> Accounts = new List<AccountData>();
            public Dictionary<string, string> ExchangeRates = new Dictionary<string, string>();
            public List<string> Holidays = new List<string>();
        }

        /// <summary>Replaces the core's state with the content of a data file.</summary>
        public static void Load(string path)
        {
            DataFile data = File.Exists(path) ? JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(path)) : new DataFile();
            lock (Sync)
            {
                Instruments = data.Instruments.ToDictionary(i => i.Symbol);
                Accounts = data.Accounts;
                ExchangeRates = data.ExchangeRates;
                Holidays = data.Holidays;
                Orders = new List<OrderRecord>();
            }
            Action loaded = Loaded;
            if (loaded != null)
                loaded();
        }

        /// <summary>
        /// Raises a client event on a pool thread, as the core's events arrive. An exception of the client's
        /// handler goes back to the core, which logs it, as a COM event source gets it back.
        /// </summary>
        public static void Post(Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try { action(); }
                catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TradingCore", ex.Message + Environment.NewLine + ex.StackTrace); }
            });
        }

        public static InstrumentData Find(string symbol)
        {
            InstrumentData data;
            lock (Sync)
                return symbol != null && Instruments.TryGetValue(symbol, out data) ? data : null;
        }

        public static long ToLong(decimal? value)
        {
            return value.HasValue ? (long)(value.Value * Scale) : long.MinValue;
        }

        public static decimal ToDecimal(long value)
        {
            return (decimal)value / Scale;
        }

        public static AccountData FindAccount(string brokerID, string account)
        {
            lock (Sync)
                return Accounts.FirstOrDefault(a => a.BrokerID == brokerID && a.Account == account)
                    ?? Accounts.FirstOrDefault(a => a.Mask == account);
        }

        /// <summary>Execution types of the reports (see TCTradeWrapperAPILib.ExecType).</summary>
        public const int New = 0, Trade = 3, Replaced = 4, Canceled = 5, Rejected = 8;

        /// <summary>
        /// Accepts an order: an unknown account or symbol, or a quantity under 1, is rejected. A market
        /// order, or a limit order that meets the opposite side, fills at once; any other stays working.
        /// </summary>
        public static OrderRecord NewOrder(OrderRecord order)
        {
            lock (Sync)
            {
                order.ReportID = (nextReport++).ToString();
                order.OrderID = "O" + order.ReportID;
                order.Time = DateTime.Now;
                InstrumentData instrument = Find(order.Symbol);
                order.LeavesQty = order.OrderQty;
                if (FindAccount(order.BrokerID, order.Account) == null || instrument == null || order.OrderQty < 1)
                {
                    order.ExecType = Rejected;
                    order.LeavesQty = 0;
                }
                else
                {
                    order.ExecType = New;
                    long fill = FillPrice(order, instrument);
                    if (fill != long.MinValue)
                        Fill(order, fill);
                }
                Orders.Add(order);
            }
            Raise(order);
            return order;
        }

        private static long FillPrice(OrderRecord order, InstrumentData instrument)
        {
            decimal? opposite = order.Side == 1 ? instrument.Quote.Ask ?? instrument.Quote.Last : instrument.Quote.Bid ?? instrument.Quote.Last;
            if (!opposite.HasValue)
                return long.MinValue;
            long price = ToLong(opposite);
            if (order.OrderType == 1)
                return price;
            if (order.OrderType == 2 && (order.Side == 1 ? order.Price >= price : order.Price <= price))
                return price;
            return long.MinValue;
        }

        private static void Fill(OrderRecord order, long price)
        {
            order.CumQty = order.OrderQty;
            order.LeavesQty = 0;
            order.AvgPrice = price;
            order.ExecType = Trade;
            InstrumentData instrument = Find(order.Symbol);
            instrument.Quote.Last = ToDecimal(price);
            instrument.Quote.TradeQuantity = order.OrderQty;
            instrument.Quote.TradeVolume += order.OrderQty;
            changedQuotes.Add(order.Symbol);
            AccountData account = FindAccount(order.BrokerID, order.Account);
            PositionData position = account.Positions.FirstOrDefault(p => p.Symbol == order.Symbol);
            if (position == null)
                account.Positions.Add(position = new PositionData { Symbol = order.Symbol, Side = order.Side });
            int signed = (position.Side == 1 ? 1 : -1) * position.Quantity + (order.Side == 1 ? 1 : -1) * order.OrderQty;
            if (signed != 0 && Math.Sign(signed) == (order.Side == 1 ? 1 : -1))
                position.AvgPrice = position.Quantity == 0 || position.Side != order.Side ? ToDecimal(price)
                    : (position.AvgPrice * position.Quantity + ToDecimal(price) * order.OrderQty) / (position.Quantity + order.OrderQty);
            position.Side = signed >= 0 ? 1 : 2;
            position.Quantity = Math.Abs(signed);
        }

        /// <summary>Cancels a working order; returns false for an unknown or finished one.</summary>
        public static bool Cancel(string reportID)
        {
            OrderRecord order;
            lock (Sync)
            {
                order = Orders.FirstOrDefault(o => o.ReportID == reportID);
                if (order == null || order.LeavesQty == 0)
                    return false;
                order.LeavesQty = 0;
                order.ExecType = Canceled;
            }
            Raise(order);
            return true;
        }

        /// <summary>Changes a working order's quantity and/or price, filling it if it now meets the quote.</summary>
        public static bool Replace(string reportID, int orderQty, long price)
        {
            OrderRecord order;
            lock (Sync)
            {
                order = Orders.FirstOrDefault(o => o.ReportID == reportID);
                if (order == null || order.LeavesQty == 0)
                    return false;
                if (orderQty > 0)
                {
                    order.OrderQty = order.CumQty + orderQty;
                    order.LeavesQty = orderQty;
                }
                if (price != long.MinValue && price != 0)
                    order.Price = price;
                order.ExecType = Replaced;
                long fill = FillPrice(order, Find(order.Symbol));
                if (fill != long.MinValue)
                    Fill(order, fill);
            }
            Raise(order);
            return true;
        }

        private static readonly HashSet<string> changedQuotes = new HashSet<string>();

        private static void Raise(OrderRecord order)
        {
            Action<OrderRecord> handler = ExecutionReport;
            if (handler != null)
                handler(order);
            string[] changed;
            lock (Sync)
            {
                changed = changedQuotes.ToArray();
                changedQuotes.Clear();
            }
            Action<string> quoteHandler = QuoteChanged;
            if (quoteHandler != null)
                foreach (string symbol in changed)
                    quoteHandler(symbol);
        }

        /// <summary>Instruments whose symbol or name contains the keyword, as "symbol,name".</summary>
        public static List<string> Lookup(string keyword)
        {
            lock (Sync)
                return Instruments.Values
                    .Where(i => keyword == "" || i.Symbol.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 || (i.Name ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(i => i.Symbol + "," + i.Name).ToList();
        }
    }
}
