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
        /// <summary>The account's attributes by name ("Level" ...), answered by ADIAccount.GetStringItem.</summary>
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public List<PositionData> Positions = new List<PositionData>();
        /// <summary>The positions the data file gave (held before the day's fills, which closed positions replay from).</summary>
        [JsonIgnore]
        public List<PositionData> Opening = new List<PositionData>();
        public string Mask { get { return BrokerID + "-" + Account; } }
    }

    public class PositionData
    {
        public string Symbol;
        public int Side = 1;
        public int Quantity;
        public decimal AvgPrice;
        /// <summary>A combination position's code (account data 6); null for a plain one.</summary>
        [JsonIgnore]
        public string OptCombCode;
    }

    /// <summary>An order as the core keeps it; execution reports are built from it.</summary>
    public class OrderRecord
    {
        public string ReportID, OrderID, BrokerID, Account, Symbol, UserKey1, UserKey2, UserKey3, ExtCommands, GroupID;
        public int Side, OrderType, TimeInForce, PositionEffect, OrderQty, CumQty, LeavesQty, ExecType;
        public long Price, StopPrice, AvgPrice, TouchPrice = long.MinValue;
        public DateTime Time;
        /// <summary>The place of its last fill among the core's fills (0: none), the order closed positions replay them in.</summary>
        public long Filled;
        /// <summary>Group kind (3 OTO, 4 OTOCO) and the order whose fill this one waits for (the group's first order).</summary>
        public int GroupType;
        public string ParentID;
        /// <summary>Prices given as "FILLED+nT" / "FILLED-nT": worked out from the parent's fill price.</summary>
        public string PriceText, StopText, TouchText;
        /// <summary>An iceberg (SlicedType not 0) shows and fills DiscloseQty at a time.</summary>
        public int SlicedType, DiscloseQty;
        /// <summary>The sides of a spread's legs (0: the order's side).</summary>
        public int[] LegSides = new int[0];
        /// <summary>A stop or touch order whose trigger the last price has crossed: it works as market or limit.</summary>
        public bool Triggered;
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
        private static long fills;

        /// <summary>Raised for each new or changed order, after the core's state is updated.</summary>
        public static event Action<OrderRecord> ExecutionReport;
        /// <summary>Raised with the symbol whose quote a fill has moved.</summary>
        public static event Action<string> QuoteChanged;
        /// <summary>Raised after Load has replaced the core's state.</summary>
        public static event Action Loaded;

        static Core()
        {
            // Every order's fill or rejection is an alert to its member's log-in clients, in whatever process they are.
            ExecutionReport += TCMemberLoginAPILib.MemberLoginAPI.OrderAlert;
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
                foreach (AccountData account in Accounts)
                    account.Opening = account.Positions.Select(p => new PositionData { Symbol = p.Symbol, Side = p.Side, Quantity = p.Quantity, AvgPrice = p.AvgPrice }).ToList();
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
        public const int New = 0, PartialFill = 2, Trade = 3, Replaced = 4, Canceled = 5, Rejected = 8;

        /// <summary>
        /// Accepts an order: an unknown account or symbol (a spread "TC.O2.…^…": any of its legs), or a quantity
        /// under 1, is rejected. An order of an OTO/OTOCO group after its first (same GroupID) waits for that
        /// first order's fill. A market order, or a limit order that meets the opposite side, fills at once (an
        /// iceberg its disclosed part at a time); a stop or touch order first waits for the last price to cross
        /// its trigger. Each change is reported, and the orders a fill sets off are worked in turn.
        /// </summary>
        public static OrderRecord NewOrder(OrderRecord order)
        {
            lock (Sync)
            {
                order.ReportID = (nextReport++).ToString();
                order.OrderID = "O" + order.ReportID;
                order.Time = DateTime.Now;
                string[] legs = Legs(order.Symbol);
                order.LeavesQty = order.OrderQty;
                if (FindAccount(order.BrokerID, order.Account) == null || legs.Length == 0 || legs.Any(l => Find(l) == null) || order.OrderQty < 1)
                {
                    order.ExecType = Rejected;
                    order.LeavesQty = 0;
                }
                else
                {
                    order.ExecType = New;
                    OrderRecord parent = order.ParentID == null && (order.GroupType == 3 || order.GroupType == 4) && !string.IsNullOrEmpty(order.GroupID)
                        ? Orders.FirstOrDefault(o => o.GroupID == order.GroupID && o.ParentID == null && o.ExecType != Rejected) : null;
                    if (parent != null)
                        order.ParentID = parent.ReportID;
                    parent = Orders.FirstOrDefault(o => o.ReportID == order.ParentID);
                    if (parent != null && parent.CumQty > 0 && parent.LeavesQty == 0)
                        PriceFromFill(order, parent);
                    Step(order);
                }
                Orders.Add(order);
            }
            Log("ORDER", "New order " + order.ReportID + ": " + order.BrokerID + "-" + order.Account + " " + order.Symbol + " side " + order.Side + " type " + order.OrderType
                + " qty " + order.OrderQty + " price " + order.Price + " stop " + order.StopPrice + (order.ParentID != null ? " after " + order.ParentID : ""));
            Work(order);
            return order;
        }

        /// <summary>The legs of a symbol: itself, or a spread's ("TC.O2.X.A…^B…" gives TC.O.X.A… and TC.O.X.B…).</summary>
        public static string[] Legs(string symbol)
        {
            string[] parts = (symbol ?? "").Split('^');
            if (parts.Length == 1)
                return parts;
            string[] first = parts[0].Split('.');
            if (first.Length < 4)
                return new string[0];
            string prefix = first[0] + "." + first[1].TrimEnd('2') + "." + first[2] + ".";
            return new[] { prefix + string.Join(".", first.Skip(3)) }.Concat(parts.Skip(1).Select(p => prefix + p)).ToArray();
        }

        /// <summary>
        /// Fills the next part of an order that can fill now (called under Sync); false when it can't. An IOC or FOK
        /// order (time in force 2, 3) that can't fill at once is cancelled whole (a fill here takes the whole quantity
        /// at the price, an iceberg's parts in turn), unless it is a stop or touch order not yet triggered or a group's
        /// order waiting for its first order's fill; so is a group's order whose first order ended unfilled.
        /// </summary>
        private static bool Step(OrderRecord order)
        {
            if (order.LeavesQty <= 0 || order.ExecType == Rejected || order.ExecType == Canceled)
                return false;
            long fill = FillPrice(order);
            OrderRecord parent = order.ParentID == null ? null : Orders.FirstOrDefault(o => o.ReportID == order.ParentID);
            bool waiting = parent != null && parent.LeavesQty > 0 || new[] { 3, 4, 7, 8 }.Contains(order.OrderType) && !order.Triggered;
            if (fill == long.MinValue && (parent != null && parent.LeavesQty == 0 && parent.CumQty == 0 || (order.TimeInForce == 2 || order.TimeInForce == 3) && !waiting))
            {
                order.LeavesQty = 0;
                order.ExecType = Canceled;
                return true;
            }
            if (fill == long.MinValue)
                return false;
            Fill(order, fill);
            return true;
        }

        /// <summary>Reports the order and what its change set off, then works every order that can now fill, a part at a time.</summary>
        private static void Work(OrderRecord first)
        {
            Raise(first);
            while (true)
            {
                OrderRecord next;
                lock (Sync)
                    next = Orders.FirstOrDefault(Step);
                if (next == null)
                    return;
                Raise(next);
            }
        }

        /// <summary>Each leg of the order with the side it trades and the opposite side's price (else the last).</summary>
        private static List<Tuple<string, int, decimal?>> LegPrices(OrderRecord order)
        {
            return Legs(order.Symbol).Select((leg, n) =>
            {
                int side = n < order.LegSides.Length && order.LegSides[n] != 0 ? order.LegSides[n] : order.Side;
                QuoteValues quote = Find(leg).Quote;
                return Tuple.Create(leg, side, side == 1 ? quote.Ask ?? quote.Last : quote.Bid ?? quote.Last);
            }).ToList();
        }

        private static long FillPrice(OrderRecord order)
        {
            OrderRecord parent = order.ParentID == null ? null : Orders.FirstOrDefault(o => o.ReportID == order.ParentID);
            if (parent != null && (parent.CumQty == 0 || parent.LeavesQty > 0))
                return long.MinValue;
            int type = order.OrderType;
            if (type == 3 || type == 4 || type == 7 || type == 8)
            {
                // A buy stop and a sell touch fire when the last price rises to the trigger, the others when it falls to it.
                long trigger = type <= 4 ? order.StopPrice : order.TouchPrice, last = ToLong(Find(Legs(order.Symbol)[0]).Quote.Last);
                bool rising = (type <= 4) == (order.Side == 1);
                if (!order.Triggered && (trigger == long.MinValue || last == long.MinValue || (rising ? last < trigger : last > trigger)))
                    return long.MinValue;
                order.Triggered = true;
                type = type == 3 || type == 7 ? 1 : 2;
            }
            List<Tuple<string, int, decimal?>> legs = LegPrices(order);
            if (legs.Any(l => !l.Item3.HasValue))
                return long.MinValue;
            // What the legs cost together (sells take in); a credit meets a limit it takes in at least.
            decimal cost = legs.Sum(l => l.Item2 == 1 ? l.Item3.Value : -l.Item3.Value);
            long price = ToLong(Math.Abs(cost));
            if (type == 1)
                return price;
            if (type == 2 && (cost >= 0 ? price <= order.Price : price >= order.Price))
                return price;
            return long.MinValue;
        }

        /// <summary>Fills the order's next part (all of it, or an iceberg's disclosed part) on each of its legs.</summary>
        private static void Fill(OrderRecord order, long price)
        {
            int qty = order.SlicedType != 0 && order.DiscloseQty > 0 ? Math.Min(order.DiscloseQty, order.LeavesQty) : order.LeavesQty;
            order.AvgPrice = order.CumQty == 0 ? price : ToLong((ToDecimal(order.AvgPrice) * order.CumQty + ToDecimal(price) * qty) / (order.CumQty + qty));
            order.CumQty += qty;
            order.LeavesQty -= qty;
            order.ExecType = order.LeavesQty > 0 ? PartialFill : Trade;
            order.Filled = ++fills;
            AccountData account = FindAccount(order.BrokerID, order.Account);
            foreach (Tuple<string, int, decimal?> leg in LegPrices(order))
            {
                InstrumentData instrument = Find(leg.Item1);
                instrument.Quote.Last = leg.Item3;
                instrument.Quote.TradeQuantity = qty;
                instrument.Quote.TradeVolume += qty;
                changedQuotes.Add(leg.Item1);
                Hold(account, leg.Item1, leg.Item2, qty, leg.Item3.Value);
            }
            // The group: a filled first order prices and frees the orders waiting for it; an OTOCO order's fill cancels the others.
            foreach (OrderRecord other in Orders.Where(o => o.LeavesQty > 0 && o.ExecType != Rejected))
                if (other.ParentID == order.ReportID && order.LeavesQty == 0)
                {
                    PriceFromFill(other, order);
                    changed.Add(other);
                }
                else if (order.ParentID != null && order.GroupType == 4 && other.ParentID == order.ParentID && other != order)
                {
                    other.LeavesQty = 0;
                    other.ExecType = Canceled;
                    changed.Add(other);
                }
        }

        /// <summary>Moves the account's position in the symbol by a fill.</summary>
        private static void Hold(AccountData account, string symbol, int side, int qty, decimal price)
        {
            PositionData position = account.Positions.FirstOrDefault(p => p.Symbol == symbol);
            if (position == null)
                account.Positions.Add(position = new PositionData { Symbol = symbol, Side = side });
            int signed = (position.Side == 1 ? 1 : -1) * position.Quantity + (side == 1 ? 1 : -1) * qty;
            if (signed != 0 && Math.Sign(signed) == (side == 1 ? 1 : -1))
                position.AvgPrice = position.Quantity == 0 || position.Side != side ? price
                    : (position.AvgPrice * position.Quantity + price * qty) / (position.Quantity + qty);
            position.Side = signed >= 0 ? 1 : 2;
            position.Quantity = Math.Abs(signed);
        }

        /// <summary>Works out the "FILLED±nT" prices of a group's order from its first order's fill price.</summary>
        private static void PriceFromFill(OrderRecord order, OrderRecord parent)
        {
            decimal filled = ToDecimal(parent.AvgPrice);
            if ((order.PriceText ?? "").StartsWith("FILLED"))
                order.Price = Relative(order.Symbol, filled, order.PriceText, order.Side);
            if ((order.StopText ?? "").StartsWith("FILLED"))
                order.StopPrice = Relative(order.Symbol, filled, order.StopText, order.Side);
            if ((order.TouchText ?? "").StartsWith("FILLED"))
                order.TouchPrice = Relative(order.Symbol, filled, order.TouchText, order.Side);
        }

        /// <summary>
        /// A price "BASE+nT" / "BASE-nT" (BASE given) moved by n ticks of the bands the instrument's tick size
        /// ("2": "from:tick;from:tick…") sets for each price, one tick at a time as QuasaVan.Util.GetPriceByTick;
        /// a base off the ticks (a mid) goes to the tick below for a buy, above for a sell.
        /// </summary>
        public static long Relative(string symbol, decimal basePrice, string text, int side)
        {
            decimal ticks = 0;
            int sign = text.IndexOfAny(new[] { '+', '-' });
            if (sign >= 0)
                decimal.TryParse(text.Substring(sign).TrimEnd('T', 't'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out ticks);
            List<KeyValuePair<decimal, decimal>> bands = new List<KeyValuePair<decimal, decimal>>();
            InstrumentData data = Find(symbol);
            string tickText;
            if (data != null && data.Info.TryGetValue("2", out tickText))
                foreach (string band in tickText.Split(';'))
                {
                    string[] kv = band.Split(':');
                    decimal from = 0, tick;
                    if (decimal.TryParse(kv.Last(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out tick)
                        && (kv.Length == 1 || decimal.TryParse(kv[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out from)))
                        bands.Add(new KeyValuePair<decimal, decimal>(from, tick));
                }
            if (bands.Count == 0 || bands.Any(b => b.Value <= 0))
                return ToLong(basePrice);
            // The step up from a price is its band's (a band starts at its own price); the step down the band below a start.
            Func<decimal, bool, decimal> step = (p, up) => bands.Where(b => up ? b.Key <= p : b.Key < p).Select(b => b.Value).DefaultIfEmpty(bands[0].Value).Last();
            decimal down = step(basePrice, false), price = Math.Floor(basePrice / down) * down;
            if (price != basePrice && side != 1)
                price += step(price, true);
            for (int n = 0; n < (int)Math.Abs(ticks); n++)
                price += ticks > 0 ? step(price, true) : -step(price, false);
            return ToLong(price);
        }

        /// <summary>Cancels a working order (and the group orders waiting for it); returns false for an unknown or finished one.</summary>
        public static bool Cancel(string reportID)
        {
            OrderRecord order;
            lock (Sync)
            {
                order = Orders.FirstOrDefault(o => o.ReportID == reportID);
                if (order == null || order.LeavesQty == 0)
                    return false;
                Log("ORDER", "Cancel " + reportID);
                order.LeavesQty = 0;
                order.ExecType = Canceled;
                if (order.CumQty == 0)
                    foreach (OrderRecord child in Orders.Where(o => o.ParentID == reportID && o.LeavesQty > 0))
                    {
                        child.LeavesQty = 0;
                        child.ExecType = Canceled;
                        changed.Add(child);
                    }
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
                Log("ORDER", "Replace " + reportID + " qty " + orderQty + " price " + price);
                if (orderQty > 0)
                {
                    order.OrderQty = order.CumQty + orderQty;
                    order.LeavesQty = orderQty;
                }
                if (price != long.MinValue && price != 0)
                    order.Price = price;
                order.ExecType = Replaced;
                Step(order);
            }
            Work(order);
            return true;
        }

        private static readonly HashSet<string> changedQuotes = new HashSet<string>();
        /// <summary>Other orders a change has moved (a group's), reported after it.</summary>
        private static readonly List<OrderRecord> changed = new List<OrderRecord>();

        private static void Raise(OrderRecord order)
        {
            OrderRecord[] others;
            string[] quotes;
            lock (Sync)
            {
                others = changed.Where(o => o != order).Distinct().ToArray();
                changed.Clear();
                quotes = changedQuotes.ToArray();
                changedQuotes.Clear();
            }
            foreach (OrderRecord o in new[] { order }.Concat(others))
                Log("REPORT", "Report " + o.ReportID + " " + o.Symbol + " exec type " + o.ExecType + " cum " + o.CumQty + " leaves " + o.LeavesQty + " avg " + o.AvgPrice);
            Action<OrderRecord> handler = ExecutionReport;
            if (handler != null)
                foreach (OrderRecord o in new[] { order }.Concat(others))
                    handler(o);
            Action<string> quoteHandler = QuoteChanged;
            if (quoteHandler != null)
                foreach (string symbol in quotes)
                    quoteHandler(symbol);
        }

        private static readonly object logLock = new object();

        /// <summary>
        /// Writes a line to the core's own log, TCoreRelease\Logs\TCoreLog_&lt;yyyyMMdd&gt;.txt under the program root,
        /// in the fixed-width layout 007_LogViewer reads: the time (23 characters), the type (17), a space, the message.
        /// </summary>
        public static void Log(string type, string message)
        {
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + type.PadRight(16) + " " + (message ?? "").Replace("\r", " ").Replace("\n", " ");
            try
            {
                lock (logLock)
                {
                    string path = I4Framework.Func.LocalPath(I4Framework.Prop.AppRootPath + "TCoreRelease\\Logs\\TCoreLog_" + now.ToString("yyyyMMdd") + ".txt");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(fs))
                        writer.WriteLine(line);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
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
