// Part of the trading-core stand-in (not the core itself): the members 004_Order calls that the shared files
// lack. Account data: positions with the figures the core can tell (cost, working and today's quantities),
// margins (balance, total equity, realised profit), closed positions (replayed from the core's fills), lock
// requests (general query COVER_LOCK, kind 21 = exercise status; COVER_QTY answers the locked shares as the
// host message NewOrderBox_UpdateEnableCoverQty, which 011's ticket hears) and combination orders (general query OPTCOMB,
// kind 22); the general query QueryHoldLimit writes the account's hold limits to a CSV file and answers its path
// through OnCommandMsg(7, 1, "QueryHoldLimit,<file>"). Figures the core does not keep read long.MinValue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCTradeWrapperAPILib
{
    /// <summary>Kinds of GetAccountData besides ACCOUNT_DATA_TYPE (closed positions are 12).</summary>
    public enum ADIAccountStatusDataType { ACCOUNT_DATA_TYPE_LOCK = 21, ACCOUNT_DATA_TYPE_COMBINATION_ORDER = 22 }

    public partial class CTCTradeAPIEx
    {
        private const int ClosedPositions = 12;
        private static readonly List<Dictionary<string, string>> locks = new List<Dictionary<string, string>>();
        private static readonly List<Dictionary<string, string>> combinations = new List<Dictionary<string, string>>();

        /// <summary>Commands to the core: 12 registers its client libraries (nothing to register in this process: 0); others -1.</summary>
        public int DoSomething(int command, int lParam, string strParam, ref object pvParam)
        {
            return command == 12 ? 0 : -1;
        }

        /// <summary>The items of the kinds this part keeps (null for the others): called under Core.Sync.</summary>
        private static List<object> OrderItems(int dataType, IEnumerable<AccountData> accounts)
        {
            List<string> masks = accounts.Select(a => a.Mask).ToList();
            if (dataType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION)
                return accounts.SelectMany(a => CombinationPositions(a).Select(p => (object)new KeyValuePair<AccountData, TradingCore.PositionData>(a, p))).ToList();
            if (dataType == ClosedPositions)
                return accounts.SelectMany(a => ClosedTrades(a)).Cast<object>().ToList();
            List<Dictionary<string, string>> records = dataType == (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK ? locks
                : dataType == (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_COMBINATION_ORDER ? combinations : null;
            return records == null ? null : records.Where(r => masks.Contains(r["BrokerID"] + "-" + r["Account"])).Cast<object>().ToList();
        }

        /// <summary>Fills a closed position or an item record from this part's items; false for other objects.</summary>
        private static bool FillOrderItem(object data, object item)
        {
            ADIFutureClosedPosition closed = data as ADIFutureClosedPosition;
            ItemRecord record = data as ItemRecord;
            if (closed != null && item is ADIFutureClosedPosition)
                ((ADIFutureClosedPosition)item).CopyTo(closed);
            else if (record != null && item is Dictionary<string, string>)
                record.Items = new Dictionary<string, string>((Dictionary<string, string>)item);
            else
                return false;
            return true;
        }

        /// <summary>
        /// The account's closed positions: its fills replayed in the order they filled; a fill against the held side
        /// closes that much at the average open price.
        /// </summary>
        private static List<ADIFutureClosedPosition> ClosedTrades(AccountData account)
        {
            List<ADIFutureClosedPosition> result = new List<ADIFutureClosedPosition>();
            Dictionary<string, int> net = account.Opening.ToDictionary(p => p.Symbol, p => p.Side == 1 ? p.Quantity : -p.Quantity);
            Dictionary<string, long> average = account.Opening.ToDictionary(p => p.Symbol, p => Core.ToLong(p.AvgPrice));
            foreach (OrderRecord order in Core.Orders.Where(o => o.BrokerID == account.BrokerID && o.Account == account.Account && o.CumQty > 0).OrderBy(o => o.Filled))
            {
                int held, sign = order.Side == 1 ? 1 : -1;
                net.TryGetValue(order.Symbol, out held);
                long open = average.ContainsKey(order.Symbol) ? average[order.Symbol] : order.AvgPrice;
                int closing = Math.Sign(held) == -sign ? Math.Min(Math.Abs(held), order.CumQty) : 0;
                if (closing > 0)
                {
                    decimal profit = (Core.ToDecimal(order.AvgPrice) - Core.ToDecimal(open)) * closing * PointValue(order.Symbol) * -sign;
                    result.Add(new ADIFutureClosedPosition
                    {
                        Account = account.Account, AccountName = account.AccountName, BrokerID = account.BrokerID, BrokerName = account.BrokerID,
                        Symbol = order.Symbol, Exchange = Part(order.Symbol, 2), Side = order.Side, OrderID = order.OrderID, OrgOrderID = order.OrderID,
                        CloseQuantity = closing, OpenPrice = open, ClosePrice = order.AvgPrice, CloseProfitByDate = Core.ToLong(profit),
                        CloseProfitByTrade = Core.ToLong(profit), Fee = long.MinValue, Tax = long.MinValue,
                        TradingDay = Date(order.Time), TransactDate = Date(order.Time), TransactTime = int.Parse(order.Time.ToString("HHmmss")), OpenDate = 0
                    });
                }
                int after = held + sign * order.CumQty;
                if (after != 0 && (held == 0 || Math.Sign(held) != Math.Sign(after)))
                    average[order.Symbol] = order.AvgPrice;
                else if (closing == 0)
                    average[order.Symbol] = (long)((Core.ToDecimal(open) * Math.Abs(held) + Core.ToDecimal(order.AvgPrice) * order.CumQty) / Math.Abs(after) * Core.Scale);
                net[order.Symbol] = after;
            }
            return result;
        }

        /// <summary>The general queries this part answers ("OPTCOMB", "COVER_LOCK", "QueryHoldLimit"); others are only accepted.</summary>
        private void OrderQuery(string queryName, string param, string accountMask)
        {
            Dictionary<string, string> p = (param ?? "").Split('&').Select(kv => kv.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2).GroupBy(kv => kv[0].ToUpperInvariant()).ToDictionary(g => g.Key, g => g.Last()[1]);
            AccountData account = Core.FindAccount("", accountMask);
            string now = DateTime.UtcNow.ToString("HHmmss"), id;
            int volume;
            int.TryParse(Get(p, "VOLUME"), out volume);
            if (queryName == "OPTCOMB")
            {
                bool build = Get(p, "ACTIONTYPE") == "1";
                List<KeyValuePair<string, int>> legs = p.ContainsKey("SYMBOL") ? new List<KeyValuePair<string, int>> { Leg(p, "SYMBOL", "SIDE") }
                    : new List<KeyValuePair<string, int>> { Leg(p, "SYMBOLA", "SIDEA"), Leg(p, "SYMBOLB", "SIDEB") };
                string code = Get(p, "OPTCOMB_CODE"), message;
                lock (Core.Sync)
                {
                    // A split takes from the combination it names (by its combined symbol or a leg, of its code if given) that
                    // holds that much: that combination's legs, sides and code.
                    Dictionary<string, string> from = build ? null : combinations.LastOrDefault(c => c["BrokerID"] + "-" + c["Account"] == accountMask
                        && c["CombSide"] == "1" && c["ExecType"] == "3" && (code == "" || c["OptCombCode"] == code) && Core.Legs(Get(p, "SYMBOL")).All(c["Symbol"].Split('^').Contains)
                        && combinations.Where(o => o["BrokerID"] + "-" + o["Account"] == accountMask && o["ExecType"] == "3" && o["OptCombCode"] + o["Symbol"] + o["Sides"] == c["OptCombCode"] + c["Symbol"] + c["Sides"])
                            .Sum(o => int.Parse(o["FilledQuantity"]) * (o["CombSide"] == "1" ? 1 : -1)) >= volume);
                    if (from != null)
                    {
                        legs = from["Symbol"].Split('^').Select((s, n) => new KeyValuePair<string, int>(s, int.Parse(from["Sides"].Split('^')[n]))).ToList();
                        code = from["OptCombCode"];
                    }
                    // Building needs each leg held on its side beyond what is combined already.
                    bool ok = volume > 0 && (build ? legs.All(leg =>
                    {
                        TradingCore.PositionData held = account.Positions.FirstOrDefault(h => h.Symbol == leg.Key && h.Side == leg.Value);
                        return held != null && held.Quantity - Combined(accountMask, leg.Key, leg.Value, null) >= volume;
                    }) : from != null);
                    message = ok ? "OK" : build ? "Insufficient position" : "Insufficient combined position";
                    id = "C" + (combinations.Count + 1);
                    combinations.Add(new Dictionary<string, string>
                    {
                        { "BrokerID", account.BrokerID }, { "Account", account.Account }, { "CombSide", build ? "1" : "2" }, { "StatusMsg", message },
                        { "ExecType", ok ? "3" : "8" }, { "InsertTime", now }, { "FilledTime", ok ? now : "" }, { "OptCombCode", code }, { "OrderID", id },
                        { "FilledID", ok ? id : "" }, { "Quantity", volume.ToString() }, { "FilledQuantity", ok ? volume.ToString() : "0" },
                        { "Symbol", string.Join("^", legs.Select(l => l.Key)) }, { "Sides", string.Join("^", legs.Select(l => l.Value)) }, { "SpreadType", code }
                    });
                }
                // The positions (7) after the combination positions (6): 011's ticket drops an account's list on a 6 with no items.
                Tell(accountMask, (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_COMBINATION_ORDER, (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION,
                    (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION);
            }
            else if (queryName == "COVER_LOCK")
            {
                lock (Core.Sync)
                {
                    // Locking takes held shares not locked yet; unlocking ("0") takes locked ones.
                    int locked = Locked(account, Get(p, "SYMBOL"));
                    bool ok = volume > 0 && (Get(p, "ACTIONTYPE") == "1" ? Held(account, Get(p, "SYMBOL")) - locked >= volume : locked >= volume);
                    id = "L" + (locks.Count + 1);
                    locks.Add(new Dictionary<string, string>
                    {
                        { "LoginID", account.Account }, { "UserName", account.AccountName }, { "BrokerID", account.BrokerID }, { "BrokerName", account.BrokerID },
                        { "Account", account.Account }, { "AccountName", account.AccountName }, { "Symbol", Get(p, "SYMBOL") }, { "Volume", volume.ToString() },
                        { "OrderID", id }, { "ActionType", Get(p, "ACTIONTYPE") }, { "ExchangeID", Part(Get(p, "SYMBOL"), 2) },
                        { "ExchangeInstID", Part(Get(p, "SYMBOL"), 3) }, { "InsertDate", DateTime.UtcNow.ToString("yyyyMMdd") }, { "InsertTime", now },
                        { "UpdateTime", now }, { "ExecResult", ok ? "0" : "1" }, { "StatusMsg", ok ? "OK" : "Insufficient position" }, { "LockStatus", Get(p, "ACTIONTYPE") }
                    });
                }
                Tell(accountMask, (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK);
            }
            else if (queryName == "COVER_QTY")
            {
                // The symbol's locked shares (free for covered opening, the most to unlock), as 011's ticket hears it.
                int locked;
                lock (Core.Sync)
                    locked = Locked(account, Get(p, "SYMBOL"));
                ThreadPool.QueueUserWorkItem(_ => I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, locked, "NewOrderBox_UpdateEnableCoverQty"));
            }
            else if (queryName == "QueryHoldLimit")
            {
                string file = Path.Combine(Path.GetTempPath(), "HoldLimit_" + accountMask + ".csv");
                File.WriteAllLines(file, HoldLimits(account));
                ThreadPool.QueueUserWorkItem(_ => { if (connected && OnCommandMsg != null) OnCommandMsg(7, 1, "QueryHoldLimit," + file); });
            }
        }

        /// <summary>
        /// One line per exchange, kind and product of the core's instruments: market, kind, product, currency, the
        /// account's balance as its limit, the market value it holds there, and what is left.
        /// </summary>
        private static List<string> HoldLimits(AccountData account)
        {
            lock (Core.Sync)
                return Core.Instruments.Values.GroupBy(i => Part(i.Symbol, 2) + "," + Part(i.Symbol, 1) + "," + Part(i.Symbol, 3)).Select(g =>
                {
                    InstrumentData first = g.First();
                    string currency;
                    first.Info.TryGetValue("Currency", out currency);
                    decimal held = account.Positions.Where(h => g.Any(i => i.Symbol == h.Symbol)).Sum(h =>
                        h.Quantity * (Core.Find(h.Symbol).Quote.Last ?? h.AvgPrice) * PointValue(h.Symbol));
                    return string.Join(",", g.Key, currency, account.Balance.ToString(CultureInfo.InvariantCulture),
                        held.ToString(CultureInfo.InvariantCulture), (account.Balance - held).ToString(CultureInfo.InvariantCulture));
                }).ToList();
        }

        /// <summary>Raised with the kind and account mask of account data that changed: every trade API tells its client.</summary>
        private static event Action<int, string> AccountDataChanged;

        /// <summary>Tells every connected trade API (in this process) that the kinds of account data changed for the account, in turn.</summary>
        private static void Tell(string accountMask, params int[] dataTypes)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Action<int, string> handler = AccountDataChanged;
                if (handler != null)
                    foreach (int dataType in dataTypes)
                        handler(dataType, accountMask);
            });
        }

        /// <summary>
        /// The account's combination positions (account data 6): the net volume of its filled combination orders per
        /// code and legs, as the combined symbol ("TC.O2.X.A…^B…") with the code.
        /// </summary>
        private static List<TradingCore.PositionData> CombinationPositions(AccountData account)
        {
            return combinations.Where(c => c["BrokerID"] == account.BrokerID && c["Account"] == account.Account && c["ExecType"] == "3")
                .GroupBy(c => c["OptCombCode"] + "|" + c["Symbol"] + "|" + c["Sides"])
                .Select(g => new TradingCore.PositionData
                {
                    Symbol = Combined(g.First()["Symbol"].Split('^')), Side = 1, OptCombCode = g.First()["OptCombCode"],
                    Quantity = g.Sum(c => int.Parse(c["FilledQuantity"]) * (c["CombSide"] == "1" ? 1 : -1))
                }).Where(p => p.Quantity > 0).ToList();
        }

        /// <summary>The combined symbol of legs: the first's kind with "2", then each later leg from its security on.</summary>
        private static string Combined(string[] legs)
        {
            string[] first = legs[0].Split('.');
            return first.Length < 3 ? string.Join("^", legs) : first[0] + "." + first[1] + "2." + string.Join(".", first.Skip(2))
                + string.Concat(legs.Skip(1).Select(l => "^" + string.Join(".", l.Split('.').Skip(3))));
        }

        /// <summary>The account's long holding of the symbol.</summary>
        private static int Held(AccountData account, string symbol)
        {
            return account.Positions.Where(h => h.Symbol == symbol && h.Side == 1).Sum(h => h.Quantity);
        }

        /// <summary>The account's shares of the symbol locked by its accepted lock requests less its unlocks.</summary>
        private static int Locked(AccountData account, string symbol)
        {
            return locks.Where(l => l["BrokerID"] == account.BrokerID && l["Account"] == account.Account && l["Symbol"] == symbol && l["ExecResult"] == "0")
                .Sum(l => int.Parse(l["Volume"]) * (l["ActionType"] == "1" ? 1 : -1));
        }

        /// <summary>The volume of the symbol on that side in the account's filled combination orders (of one code, or of all: none or "").</summary>
        private static int Combined(string accountMask, string symbol, int side, string code)
        {
            return combinations.Where(c => c["BrokerID"] + "-" + c["Account"] == accountMask && c["ExecType"] == "3" && (string.IsNullOrEmpty(code) || c["OptCombCode"] == code))
                .Sum(c => c["Symbol"].Split('^').Select((s, n) => s == symbol && c["Sides"].Split('^')[n] == side.ToString() ? 1 : 0).Sum()
                    * int.Parse(c["FilledQuantity"]) * (c["CombSide"] == "1" ? 1 : -1));
        }

        private static KeyValuePair<string, int> Leg(Dictionary<string, string> p, string symbol, string side)
        {
            int value;
            int.TryParse(Get(p, side), out value);
            return new KeyValuePair<string, int>(Get(p, symbol), value);
        }

        private static string Get(Dictionary<string, string> p, string key)
        {
            string value;
            return p.TryGetValue(key, out value) ? value : "";
        }

        private static string Part(string symbol, int index)
        {
            return SymbolParts.Part(symbol, index);
        }

        private static long Date(DateTime time)
        {
            return long.Parse(time.ToString("yyyyMMdd"));
        }

        internal static decimal PointValue(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            string text;
            decimal point;
            return data != null && data.Info.TryGetValue("6", out text) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out point) ? point : 1;
        }
    }

    /// <summary>An account data item read by name (GetItemData); "" for a name it does not have.</summary>
    public partial class ItemRecord
    {
        internal Dictionary<string, string> Items = new Dictionary<string, string>();

        public string GetItemData(string key)
        {
            string value;
            return Items.TryGetValue(key, out value) ? value : "";
        }
    }

    /// <summary>A lock (exercise-status) request, GetAccountData kind 21.</summary>
    public partial class ADIExerciseStatus : ItemRecord { }

    /// <summary>A combination order (build or split), GetAccountData kind 22.</summary>
    public partial class adiCombinationOrderItem : ItemRecord { }

    /// <summary>A closed position (GetAccountData kind 12): money scaled by 10^10, prices as the API's longs.</summary>
    public partial class ADIFutureClosedPosition
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string OrderID { get; set; }
        public string OrgOrderID { get; set; }
        public int Side { get; set; }
        public int CloseQuantity { get; set; }
        public long OpenPrice { get; set; }
        public long ClosePrice { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public long Fee { get; set; }
        public long Tax { get; set; }
        /// <summary>yyyyMMdd (0: not known).</summary>
        public long TradingDay { get; set; }
        public long OpenDate { get; set; }
        public long TransactDate { get; set; }
        /// <summary>HHmmss.</summary>
        public int TransactTime { get; set; }

        internal void CopyTo(ADIFutureClosedPosition target)
        {
            foreach (System.Reflection.PropertyInfo property in GetType().GetProperties())
                property.SetValue(target, property.GetValue(this, null), null);
        }
    }

    public partial class ADIPosition
    {
        private AccountData AccountOf { get { return Core.FindAccount(BrokerID, Account); } }
        private IEnumerable<OrderRecord> Orders { get { return Core.Orders.Where(o => o.BrokerID == BrokerID && o.Account == Account && o.Symbol == Symbol); } }

        public string AccountName { get { AccountData a = AccountOf; return a == null ? "" : a.AccountName; } }
        /// <summary>A combination position's legs ("" for a plain one).</summary>
        public string SymbolA { get { string[] legs = Core.Legs(Symbol); return legs.Length > 1 ? legs[0] : ""; } }
        public string SymbolB { get { string[] legs = Core.Legs(Symbol); return legs.Length > 1 ? legs[1] : ""; } }
        public string OptCombCode { get; set; }
        public string Exchange { get { return SymbolParts.Part(Symbol, 2); } }
        public string CallPut { get { return SymbolParts.Part(Symbol, 5); } }
        public long StrikePrice { get { return SymbolParts.Strike(Symbol); } }

        /// <summary>The currency of the symbol's instrument, for a combination that of its first leg.</summary>
        public string CurrencyToSystem
        {
            get
            {
                InstrumentData data = Core.Find(Core.Legs(Symbol).FirstOrDefault());
                string currency;
                return data != null && data.Info.TryGetValue("Currency", out currency) ? currency : "";
            }
        }

        public int ShortAvailable { get { return Side == 2 ? Quantity : 0; } }
        public long OpenPrice { get { return AvgPrice; } }
        /// <summary>Quantity x average price x point value, scaled by 10^10.</summary>
        public long PositionCost { get { return Core.ToLong(Quantity * Core.ToDecimal(AvgPrice) * CTCTradeAPIEx.PointValue(Symbol)); } }
        public long OpenCost { get { return PositionCost; } }
        public long SettlementPrice { get { InstrumentData d = Core.Find(Symbol); lock (Core.Sync) return d == null ? long.MinValue : Core.ToLong(d.Quote.Settlement); } }
        /// <summary>The working orders' quantity on each side, and the quantity filled today on each side.</summary>
        public int WorkingLong { get { lock (Core.Sync) return Orders.Where(o => o.Side == 1).Sum(o => o.LeavesQty); } }
        public int WorkingShort { get { lock (Core.Sync) return Orders.Where(o => o.Side == 2).Sum(o => o.LeavesQty); } }
        public int TdBuyQty { get { lock (Core.Sync) return Orders.Where(o => o.Side == 1 && o.Time.Date == DateTime.Today).Sum(o => o.CumQty); } }
        public int TdSellQty { get { lock (Core.Sync) return Orders.Where(o => o.Side == 2 && o.Time.Date == DateTime.Today).Sum(o => o.CumQty); } }
        public int TdTotalQty { get { return TdBuyQty + TdSellQty; } }

        /// <summary>HHmmss of the symbol's last fill in the account (0: none).</summary>
        public int TransactTime
        {
            get
            {
                lock (Core.Sync)
                {
                    OrderRecord last = Orders.Where(o => o.CumQty > 0).OrderBy(o => o.Time).LastOrDefault();
                    return last == null ? 0 : int.Parse(last.Time.ToString("HHmmss"));
                }
            }
        }

        // The core keeps no margins, fees, frozen amounts or other days' figures per position.
        public long UsedMargin { get { return long.MinValue; } }
        public long FrozenMargin { get { return long.MinValue; } }
        public long Commission { get { return long.MinValue; } }
        public long PrevSettlementPrice { get { return long.MinValue; } }
        public long LongFrozenAmount { get { return long.MinValue; } }
        public long ShortFrozenAmount { get { return long.MinValue; } }
        public long OpenAmount { get { return long.MinValue; } }
        public long CloseAmount { get { return long.MinValue; } }
        public long CloseProfitByDate { get { return long.MinValue; } }
        public long CloseProfitByTrade { get { return long.MinValue; } }
        public long PreMargin { get { return long.MinValue; } }
        public long FrozenCash { get { return long.MinValue; } }
        public long CashIn { get { return long.MinValue; } }
        public long StrikeFrozenAmount { get { return long.MinValue; } }
        public int LongFrozen { get { return 0; } }
        public int ShortFrozen { get { return 0; } }
        public int OpenVolume { get { return 0; } }
        public int CloseVolume { get { return 0; } }
        public int StrikeFrozen { get { return 0; } }
        public int AbandonFrozen { get { return 0; } }
        public int CombLongFrozen { get { return 0; } }
        public int CombShortFrozen { get { return 0; } }
        public int CombPosition { get { return 0; } }
        public int Covered { get { return 0; } }
        public int Lock_ExecFrozen { get { return 0; } }
    }

    public partial class ADIMargin
    {
        private AccountData AccountOf { get { return Core.FindAccount(BrokerID, Account); } }

        private long Money(Func<AccountData, decimal> figure)
        {
            AccountData account = AccountOf;
            lock (Core.Sync)
                return account == null ? long.MinValue : (long)(figure(account) * 1000000);
        }

        public string AccountName { get { AccountData a = AccountOf; return a == null ? "" : a.AccountName; } }
        public string LoginID { get { return Account; } }
        public string UserName { get { return AccountName; } }
        public long BeginningBalance { get { return Money(a => a.Balance); } }
        public long EndingBalance { get { return BeginningBalance; } }
        /// <summary>Balance plus the profit of the positions closed and the open positions' profit at the last prices.</summary>
        public long TotalEquity { get { return Money(a => a.Balance + CTCTradeAPIEx.ClosedProfit(a) + a.Positions.Sum(p => SymbolParts.OpenProfit(p))); } }
        /// <summary>The profit of the positions closed (by the fills replayed).</summary>
        public long GrossPL { get { return Money(a => CTCTradeAPIEx.ClosedProfit(a)); } }
        public long TransactDate { get { return long.Parse(DateTime.Now.ToString("yyyyMMdd")); } }
        public int TransactTime { get { return int.Parse(DateTime.Now.ToString("HHmmss")); } }

        // The core keeps no deposits, credits, fees, margins or other days' figures.
        public long PreCredit { get { return long.MinValue; } }
        public long PreMortgage { get { return long.MinValue; } }
        public long Mortgage { get { return long.MinValue; } }
        public long Deposit { get { return long.MinValue; } }
        public long Withdraw { get { return long.MinValue; } }
        public long Commissions { get { return long.MinValue; } }
        public long CurrMargin { get { return long.MinValue; } }
        public long FrozenMargin { get { return long.MinValue; } }
        public long FrozenCommission { get { return long.MinValue; } }
        public long OptionPremium { get { return long.MinValue; } }
        public long FrozenCash { get { return long.MinValue; } }
        public long Credit { get { return long.MinValue; } }
        public long ReserveBalance { get { return long.MinValue; } }
        public long WithdrawQuota { get { return long.MinValue; } }
        public long PreMargin { get { return long.MinValue; } }
        public long CashIn { get { return long.MinValue; } }
        public long DeliveryMargin { get { return long.MinValue; } }
        public long NetPL { get { return long.MinValue; } }
        public long ExchangeClearinigFee { get { return long.MinValue; } }
        public long CashActivity { get { return long.MinValue; } }
        public long OptionNetMarketValue { get { return long.MinValue; } }
        public long InitialMarginRequirement { get { return long.MinValue; } }
        public long PreDeposit { get { return long.MinValue; } }
        public long ExchangeMargin { get { return long.MinValue; } }
        public long ExerciseIncome { get { return long.MinValue; } }
        public long MarginDeficit { get { return long.MinValue; } }
        public long BrokerageFee { get { return long.MinValue; } }
        public long AccountValueAtMarket { get { return long.MinValue; } }
        public long ExchangeDeliveryMargin { get { return long.MinValue; } }
        public long CurrencyConversionRate { get { return long.MinValue; } }
        public long IncomeBalance { get { return long.MinValue; } }
        public long Interest { get { return long.MinValue; } }
        public long InterestBase { get { return long.MinValue; } }
        public long ConvertedAccountValueAtMkt { get { return long.MinValue; } }
    }

    public partial class CTCTradeAPIEx
    {
        /// <summary>The account's realised profit over its closed positions (in money).</summary>
        internal static decimal ClosedProfit(AccountData account)
        {
            return ClosedTrades(account).Sum(c => Core.ToDecimal(c.CloseProfitByTrade));
        }
    }
}
