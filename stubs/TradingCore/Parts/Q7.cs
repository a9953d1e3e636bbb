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
