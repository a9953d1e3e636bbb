// Part of the trading-core stand-in (not the core itself): the members the chart apps' order part
// (019_TechOrder2) calls that the shared files lack. An order with protection places its entry and its exit
// orders as the core's OTO/OTOCO group (Core.NewOrder): the exits (a stop and a profit limit, one cancelling the
// other when it fills) wait for the entry's fill; an alert order is held until the last price meets its
// condition, then placed.
using System;
using System.Collections.Generic;
using System.Linq;
using TradingCore;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx
    {
        /// <summary>Held alert orders: the order, its condition (1 the price falls to, 2 rises to) and its price.</summary>
        private static readonly List<Tuple<NOPOrder, int, long>> alerts = new List<Tuple<NOPOrder, int, long>>();

        static CTCTradeAPIEx()
        {
            Core.QuoteChanged += FireAlerts;
        }

        /// <summary>
        /// Places an order whose fill brings its exits: a stop at stopPrice and a profit limit at profitPrice
        /// (scaled by 10^10; 0 or less for none), on the other side, for the filled quantity. Returns 1, or a
        /// negative code when the entry is refused.
        /// </summary>
        public int NewOCOProtectOrder(int symbolType, object order, long stopPrice, long profitPrice, int tickSize, int priceSource)
        {
            NOPOrder nop = order as NOPOrder;
            if (nop == null)
                return -1;
            OrderRecord entry = Core.NewOrder(Record(nop));
            if (entry.ExecType == Core.Rejected)
                return -2;
            int side = entry.Side == 1 ? 2 : 1, groupType = stopPrice > 0 && profitPrice > 0 ? 4 : 3;
            if (stopPrice > 0)
                Core.NewOrder(Exit(entry, side, 3, long.MinValue, stopPrice, groupType));
            if (profitPrice > 0)
                Core.NewOrder(Exit(entry, side, 2, profitPrice, long.MinValue, groupType));
            return 1;
        }

        /// <summary>
        /// Holds an order until the last price meets the condition (1: falls to alertPrice or below, 2: rises to it
        /// or above), then places it. field names the watched price: 1, the last trade. Returns 1, or -1 for an
        /// unknown symbol or account.
        /// </summary>
        public int NewAlertOrder(int symbolType, object order, int field, int condition, long alertPrice)
        {
            NOPOrder nop = order as NOPOrder;
            if (nop == null || Core.Find(nop.Symbol) == null || Core.FindAccount(nop.BrokerID, nop.Account) == null)
                return -1;
            lock (alerts)
                alerts.Add(Tuple.Create(nop, condition, alertPrice));
            FireAlerts(nop.Symbol);
            return 1;
        }

        private static OrderRecord Record(NOPOrder nop)
        {
            return new OrderRecord
            {
                BrokerID = nop.BrokerID, Account = nop.Account, Symbol = nop.Symbol, Side = nop.Side, OrderType = nop.OrderType,
                TimeInForce = nop.TimeInForce, PositionEffect = nop.PositionEffect, OrderQty = nop.OrderQty, UserKey1 = nop.UserKey1,
                UserKey2 = nop.UserKey2, UserKey3 = nop.UserKey3, ExtCommands = nop.ExtCommands, GroupID = nop.GroupID, GroupType = nop.GroupType,
                Price = PriceOf(nop.Symbol, nop.Price, nop.Side), StopPrice = PriceOf(nop.Symbol, nop.StopPrice, nop.Side),
                TouchPrice = PriceOf(nop.Symbol, nop.TouchPrice, nop.Side), PriceText = nop.Price, StopText = nop.StopPrice, TouchText = nop.TouchPrice,
                SlicedType = nop.SlicedType, DiscloseQty = nop.DiscloseQty, LegSides = nop is NOPFutOpt ? new[] { ((NOPFutOpt)nop).Side1, ((NOPFutOpt)nop).Side2 } : new int[0]
            };
        }

        /// <summary>An exit of the entry's group, waiting for the entry's fill.</summary>
        private static OrderRecord Exit(OrderRecord entry, int side, int orderType, long price, long stopPrice, int groupType)
        {
            return new OrderRecord
            {
                BrokerID = entry.BrokerID, Account = entry.Account, Symbol = entry.Symbol, Side = side, OrderType = orderType,
                TimeInForce = 1, PositionEffect = entry.PositionEffect, OrderQty = entry.OrderQty, UserKey1 = entry.UserKey1,
                UserKey2 = entry.UserKey2, UserKey3 = entry.UserKey3, ExtCommands = "", GroupID = entry.GroupID, Price = price, StopPrice = stopPrice,
                ParentID = entry.ReportID, GroupType = groupType
            };
        }

        /// <summary>Places the held alert orders of the symbol whose condition the last price now meets.</summary>
        private static void FireAlerts(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            long last;
            lock (Core.Sync)
                last = data == null ? long.MinValue : Core.ToLong(data.Quote.Last);
            if (last == long.MinValue)
                return;
            List<Tuple<NOPOrder, int, long>> due;
            lock (alerts)
            {
                due = alerts.Where(a => a.Item1.Symbol == symbol && (a.Item2 == 1 ? last <= a.Item3 : a.Item2 == 2 && last >= a.Item3)).ToList();
                alerts.RemoveAll(due.Contains);
            }
            foreach (Tuple<NOPOrder, int, long> alert in due)
                Core.NewOrder(Record(alert.Item1));
        }
    }
}
