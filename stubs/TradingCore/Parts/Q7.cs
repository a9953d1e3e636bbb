// Part of the trading-core stand-in (not the core itself): the members 013_Q7Quote, 014_Q7Trade, 015_Q7Trader
// and 021_TimeTable call that the shared stand-in files lack: time and sales (the trades the core fills,
// recorded per symbol), symbol classifications, the futures margin and position objects of the account
// queries, report fields, and the order objects whose prices those parts set as scaled longs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>Kinds of OnCommandMsg's first argument besides the connection state (2).</summary>
    public enum TCQuoteAPI_COMMAND_MSG { CMD_MSG_TR_RESPONSE = 3 }

    /// <summary>Codes of OnCommandMsg(2, code): the quote connection went down or came up.</summary>
    public enum QuoteCmdCode { QUOTE_CMD_DISCONNECT = 0, QUOTE_CMD_CONNECT = 1 }

    /// <summary>One trade of a symbol: Date yyyyMMdd and FilledTime HHmmss in UTC, price scaled by 10^10.</summary>
    public partial class TimeAndSalesItem
    {
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public int TradeQuantity { get; set; }
        public long TradingPrice { get; set; }
    }

    /// <summary>A symbol's trades since the core started, oldest first (data type 2, the match list).</summary>
    public partial class TimeAndSales
    {
        internal List<TimeAndSalesItem> Items = new List<TimeAndSalesItem>();

        public int ItemCount { get { return Items.Count; } }

        /// <summary>Copies the index-th trade into item; 1 when there is one, else 0.</summary>
        public int GetItem(int index, TimeAndSalesItem item)
        {
            if (item == null || index < 0 || index >= Items.Count)
                return 0;
            TimeAndSalesItem trade = Items[index];
            item.Date = trade.Date;
            item.FilledTime = trade.FilledTime;
            item.TradeQuantity = trade.TradeQuantity;
            item.TradingPrice = trade.TradingPrice;
            return 1;
        }
    }

    /// <summary>Records each fill the core makes as a trade of its symbol.</summary>
    internal static class TradeTape
    {
        private static readonly Dictionary<string, List<TimeAndSalesItem>> trades = new Dictionary<string, List<TimeAndSalesItem>>();

        /// <summary>Raised with the symbol after a trade is recorded.</summary>
        public static event Action<string> Traded;

        static TradeTape()
        {
            Core.QuoteChanged += Record;
        }

        /// <summary>Starts recording (the first use runs the static constructor).</summary>
        public static bool Start()
        {
            return true;
        }

        private static void Record(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            if (data == null)
                return;
            DateTime now = DateTime.UtcNow;
            TimeAndSalesItem trade = new TimeAndSalesItem { Date = int.Parse(now.ToString("yyyyMMdd")), FilledTime = int.Parse(now.ToString("HHmmss")) };
            lock (Core.Sync)
            {
                trade.TradeQuantity = data.Quote.TradeQuantity;
                trade.TradingPrice = Core.ToLong(data.Quote.Last);
            }
            lock (trades)
            {
                List<TimeAndSalesItem> list;
                if (!trades.TryGetValue(symbol, out list))
                    trades[symbol] = list = new List<TimeAndSalesItem>();
                list.Add(trade);
            }
            Action<string> handler = Traded;
            if (handler != null)
                handler(symbol);
        }

        public static TimeAndSales Snapshot(string symbol)
        {
            TimeAndSales result = new TimeAndSales();
            lock (trades)
            {
                List<TimeAndSalesItem> list;
                if (trades.TryGetValue(symbol, out list))
                    result.Items = list.ToList();
            }
            return result;
        }
    }

    public partial class TCQuoteAPIEx
    {
        private readonly bool tapeStarted = TradeTape.Start();
        private readonly HashSet<string> matchLists = new HashSet<string>();
        private bool tapeHooked;

        /// <summary>
        /// The classification level below the given keys (the first empty key ends them), read from the
        /// parts of the symbols "TC.kind.exchange.security.month.callput.strike": "id,name|..." for the next
        /// part's values, or, where that part is the symbols' last (or five keys are given), the matching
        /// symbols as "symbol,name|...". An option's call/put part (C or P) is the level "CALL" or "PUT" (either case).
        /// A stock's security is a level of its own (kind, exchange, security, then the symbol), so that stocks list
        /// at the level the other kinds' symbols do. The root "FPS" is one tree of every kind (exchange, product,
        /// month, call/put), the chart dialog's TechTradeClassify.
        /// </summary>
        public string GetSymbolClassifications(string key1, string key2, string key3, string key4, string key5)
        {
            string named = NamedClassifications(key1, key2, key3, key4, key5);
            if (named != null)
                return named;
            string[] keys = new[] { key1, key2, key3, key4, key5 }.TakeWhile(k => !string.IsNullOrEmpty(k))
                .Select((k, n) => n == 4 && (k.ToUpperInvariant() == "CALL" || k.ToUpperInvariant() == "PUT") ? k.Substring(0, 1).ToUpperInvariant() : k).ToArray();
            bool all = keys.Length > 0 && keys[0] == "FPS";
            Func<InstrumentData, string[]> path = i =>
            {
                string[] parts = i.Symbol.Split('.');
                return all ? new[] { "FPS" }.Concat(parts.Skip(2)).ToArray() : parts[1] == "S" ? parts.Skip(1).Concat(parts.Skip(3)).ToArray() : parts.Skip(1).ToArray();
            };
            int next = keys.Length;
            List<InstrumentData> matches;
            lock (Core.Sync)
                matches = Core.Instruments.Values.Where(i =>
                {
                    string[] parts = path(i);
                    return parts.Length > next && keys.Select((k, n) => parts[n] == k).All(same => same);
                }).OrderBy(i => i.Symbol, StringComparer.Ordinal).ToList();
            if (keys.Length == 5 || matches.Any(i => path(i).Length == next + 1))
                return string.Join("|", matches.Select(i => i.Symbol + "," + i.Name));
            return string.Join("|", matches.GroupBy(i => path(i)[next])
                .Select(g => next == 4 && (g.Key == "C" || g.Key == "P") ? (g.Key == "C" ? "CALL,Call" : "PUT,Put")
                    : g.Key + "," + (next == 2 && !all && keys[0] == "S" ? g.First().Name : keys.Length > 0 ? g.Key : g.Key == "S" ? "Stock" : g.Key == "F" ? "Future" : g.Key == "O" ? "Option" : g.Key)));
        }

        /// <summary>Subscribes a symbol's time and sales: sent at once, then after each of its trades.</summary>
        private void SubMatchList(string symbol)
        {
            lock (matchLists)
            {
                matchLists.Add(symbol);
                if (!tapeHooked)
                {
                    tapeHooked = true;
                    TradeTape.Traded += SendMatchList;
                }
            }
            Raise(() => SendMatchList(symbol));
        }

        private void UnsubMatchList(string symbol)
        {
            lock (matchLists)
                matchLists.Remove(symbol);
        }

        private void SendMatchList(string symbol)
        {
            bool wanted;
            lock (matchLists)
                wanted = matchLists.Contains(symbol);
            InstrumentData data = Core.Find(symbol);
            _ITCQuoteAPIExEvents_OnQuoteDataEventHandler handler = OnQuoteData;
            if (!wanted || data == null || handler == null)
                return;
            handler(QuoteData.From(data).SecurityType, 2, TradeTape.Snapshot(symbol));
        }
    }
}

namespace TCTradeWrapperAPILib
{
    /// <summary>ADIAccount.Status of an account that may trade (the value ADIAccount.Fill gives).</summary>
    public enum ADIAccountStatus { ADI_ENABLE = 2 }

    /// <summary>Reads the parts of a symbol "TC.kind.exchange.security.month.callput.strike".</summary>
    internal static class SymbolParts
    {
        public static string Part(string symbol, int index)
        {
            string[] parts = (symbol ?? "").Split('.');
            return parts.Length > index ? parts[index] : "";
        }

        /// <summary>An option's strike scaled by 10^10, else long.MinValue.</summary>
        public static long Strike(string symbol)
        {
            string[] parts = (symbol ?? "").Split('.');
            decimal strike;
            if (parts.Length > 6 && decimal.TryParse(string.Join(".", parts.Skip(6)), NumberStyles.Number, CultureInfo.InvariantCulture, out strike))
                return Core.ToLong(strike);
            return long.MinValue;
        }

        /// <summary>A position's open profit at the last price: quantity × (last − average) × point value, negated when short.</summary>
        public static decimal OpenProfit(TradingCore.PositionData position)
        {
            InstrumentData data = Core.Find(position.Symbol);
            string text;
            decimal point;
            if (data == null || !data.Quote.Last.HasValue || !data.Info.TryGetValue("6", out text) || !decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out point))
                return 0;
            return position.Quantity * (data.Quote.Last.Value - position.AvgPrice) * point * (position.Side == 2 ? -1 : 1);
        }
    }

    public partial class CTCTradeAPIEx
    {
        /// <summary>
        /// Asks for an account's data of a kind (5 futures margin, 7 real-time positions ...); the answer comes
        /// as OnAccountUpdate(kind, "BrokerID-Account", count). Returns 1, or -1 for an unknown account.
        /// </summary>
        public int QueryAccountData(int dataType, string brokerID, string account)
        {
            AccountData data = Core.FindAccount(brokerID, account);
            if (data == null)
                return -1;
            string mask = data.Mask;
            Core.Post(() =>
            {
                int count = GetAccountDataCount(dataType, mask);
                _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler handler = OnAccountUpdate;
                if (connected && handler != null)
                    handler(dataType, mask, count);
            });
            return 1;
        }
    }

    /// <summary>A futures account's margin figures (GetAccountData kind 5), scaled by 10^6.</summary>
    public partial class ADIFutureMargin : ADIMargin
    {
        /// <summary>
        /// A figure by name: the balance (BeginningBalance, EndingBalance), the open profit of the account's
        /// positions at the last prices (OpenTradeEquity), ExcessEquity; long.MinValue for the figures the
        /// core does not keep (deposits, commissions, margins ...).
        /// </summary>
        public long GetMarginValue(string name)
        {
            AccountData account = Core.FindAccount(BrokerID, Account);
            if (account == null)
                return long.MinValue;
            lock (Core.Sync)
                switch (name)
                {
                    case "BeginningBalance":
                    case "EndingBalance":
                        return (long)(account.Balance * 1000000);
                    case "OpenTradeEquity":
                        return (long)(account.Positions.Sum(p => SymbolParts.OpenProfit(p)) * 1000000);
                    case "ExcessEquity":
                        return ExcessEquity;
                    default:
                        return long.MinValue;
                }
        }
    }

    /// <summary>
    /// A futures or options position (GetAccountData kind 7). The core does not tell today's trades from
    /// earlier ones: the whole quantity counts as today's.
    /// </summary>
    public partial class ADIFuturePosition : ADIPosition
    {
        public string Security { get { return SymbolParts.Part(Symbol, 3); } }
        public string Month { get { return SymbolParts.Part(Symbol, 4); } }

        public int SumBuyQty { get { return Side == 1 ? Quantity : 0; } }
        public int SumSellQty { get { return Side == 2 ? Quantity : 0; } }
        public int TodayBuyQty { get { return SumBuyQty; } }
        public int TodaySellQty { get { return SumSellQty; } }
        public int YdBuyQty { get { return 0; } }
        public int YdSellQty { get { return 0; } }
        public long BuyAvgPrice { get { return Side == 1 ? AvgPrice : long.MinValue; } }
        public long SellAvgPrice { get { return Side == 2 ? AvgPrice : long.MinValue; } }
        /// <summary>The open profit at the last price, in money scaled by 10^10.</summary>
        public long UnrealizedPL
        {
            get
            {
                lock (Core.Sync)
                    return Core.ToLong(SymbolParts.OpenProfit(new TradingCore.PositionData { Symbol = Symbol, Side = Side, Quantity = Quantity, AvgPrice = Core.ToDecimal(AvgPrice) }));
            }
        }
    }

    public partial class RPTExecutionReport
    {
        public long StrikePrice { get { return SymbolParts.Strike(Symbol); } }
        public string CallPut { get { return SymbolParts.Part(Symbol, 5); } }
        /// <summary>The broker's result text; the core gives none.</summary>
        public string OrderResult { get { return ""; } }
    }

    /// <summary>A futures order; its callers set the prices as longs scaled by 10^10 (kept as the order's text price).</summary>
    public partial class NOPFuture
    {
        public new long Price { get { return NOPPrice.Get(base.Price); } set { base.Price = NOPPrice.Text(value); } }
        public new long StopPrice { get { return NOPPrice.Get(base.StopPrice); } set { base.StopPrice = NOPPrice.Text(value); } }
    }

    /// <summary>An options order; its callers set the prices as longs scaled by 10^10 (kept as the order's text price).</summary>
    public partial class NOPOption
    {
        public new long Price { get { return NOPPrice.Get(base.Price); } set { base.Price = NOPPrice.Text(value); } }
        public new long StopPrice { get { return NOPPrice.Get(base.StopPrice); } set { base.StopPrice = NOPPrice.Text(value); } }
    }

    internal static class NOPPrice
    {
        public static long Get(string text)
        {
            long value;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
