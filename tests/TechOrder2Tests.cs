/*
 * Drives FunctionClass's order methods against the trading core and reads back what the core
 * received. Each parameter carries a fresh mark in both UserKey3 and ocoUserKey3, and Sent picks
 * out the records whose UserKey3 holds that mark. This keeps every case apart even though
 * Core.Orders is a single static list that all tests add to. The static constructor must run
 * first, because each order carries App.Name from the loaded dictionary. Each test then compares
 * the records' type, time in force, prices, ExtCommands and UserKey3 with expected tuples; a
 * method returns 1 when it sends and 0 when it refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCTradeWrapperAPILib;
using TechOrder2;
using TradingCore;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 019_TechOrder2's order building (FunctionClass) into the trading-core stand-in: each kind's order type, time
    /// in force and local commands, the OCO legs, the option route and the refusals. The order panel and the chart
    /// parts are WPF and are checked by following the code.
    /// </summary>
    public class TechOrder2Tests
    {
        /// <summary>
        /// FUT goes through the future paths, and OPT is the symbol that takes the option route in
        /// the protected-order and refusal tests.
        /// </summary>
        private const string FUT = "TC.F.TWF.FITX.HOT", OPT = "TC.O.TWF.TXO.202612.C.22500";
        /// <summary>
        /// Prices are longs in core units: with S = Core.Scale, 20000 * S stands for a price of
        /// 20000.
        /// </summary>
        private const long S = Core.Scale;
        /// <summary>
        /// The prices are ordered STOP 19000 &lt; LIMIT 20000 &lt; TRADE 22500 &lt; PROFIT 24000,
        /// so each value in an ExtCommands string or a leg's price can be traced to one constant.
        /// </summary>
        private const long LIMIT = 20000 * S, STOP = 19000 * S, PROFIT = 24000 * S, TRADE = 22500 * S;
        /// <summary>
        /// These are the numeric codes the order records carry for order type and time in force,
        /// compared as ints in the asserts.
        /// </summary>
        private const int MARKET = 1, LMT = 2, STOPMKT = 3, STOPLMT = 4, ROD = 1, IOC = 2, FOK = 3;

        /// <summary>
        /// A static constructor runs once, before the first test instance is built.
        /// </summary>
        static TechOrder2Tests()
        {
            // The app's dictionary holds App.Name, which each order carries (as the host loads it).
            string dir = AppContext.BaseDirectory;
            // Climbs parent directories from the build output until one holds Trading.sln, so the
            // tests must run from inside the solution tree.
            while (!File.Exists(Path.Combine(dir, "Trading.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Func.LoadResourceDictionary(Path.Combine(dir, "020_TechTrader", "layout", "AppFiles", "TechTrader", "Dictionaries", "TechTrader.xaml"));
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own FunctionClass; only
        /// the core's order list is shared.
        /// </summary>
        private readonly FunctionClass function = new FunctionClass(new CTCTradeAPIEx());

        /// <summary>
        /// Side defaults to 1; stop and profit cases pass 2. Putting the same mark in ocoUserKey3
        /// lets Sent find both OCO legs.
        /// </summary>
        private static OrderParam Param(string symbol, long price, int side = 1)
        {
            // The "N" format gives 32 hex digits with no hyphens, unique per call, so no two
            // parameters share a mark.
            string mark = Guid.NewGuid().ToString("N");
            return new OrderParam
            {
                Symbol = symbol, BrokerID = "SIM", Account = "F000001", OrderQty = 1, Side = side, price = price,
                UserKey3 = new JObject { ["T"] = mark }, ocoUserKey3 = new JObject { ["T"] = mark }
            };
        }

        /// <summary>The orders the core got for a parameter, in order.</summary>
        private static List<OrderRecord> Sent(OrderParam param)
        {
            // The order record's UserKey3 is a JSON string, so a substring match on the mark finds
            // it.
            string mark = (string)param.UserKey3["T"];
            // Filters and copies the list while holding Core.Sync, so the returned list is a
            // snapshot that later orders do not change.
            lock (Core.Sync)
                return Core.Orders.Where(o => o.UserKey3.Contains(mark)).ToList();
        }

        [Fact]
        public void EachKindSendsItsOrderTypeAndTimeInForce()
        {
            // A price of 0 means a market order. For example, Place_Fut_BuySell sends MARKET/IOC
            // at 0 but LMT/ROD at LIMIT.
            var cases = new (Func<OrderParam, int> place, long price, int type, int tif)[]
            {
                (function.Place_Fut_IOC, 0, MARKET, IOC), (function.Place_Fut_IOC, LIMIT, LMT, IOC),
                (function.Place_Fut_ROD, LIMIT, LMT, ROD), (function.Place_Fut_FOK, LIMIT, LMT, FOK),
                (function.Place_Fut_BuySell, 0, MARKET, IOC), (function.Place_Fut_BuySell, LIMIT, LMT, ROD)
            };
            foreach (var c in cases)
            {
                OrderParam param = Param(FUT, c.price);
                Assert.Equal(1, c.place(param));
                // Assert.Single also checks that exactly one order went out for the parameter.
                OrderRecord order = Assert.Single(Sent(param));
                Assert.Equal((c.type, c.tif, (int)PositionEffectType.AutoOpenClose, FUT), (order.OrderType, order.TimeInForce, order.PositionEffect, order.Symbol));
            }
        }

        [Fact]
        public void StopProfitAndCustomOrdersCarryTheirLocalCommands()
        {
            // Stop and profit exits are sells (side 2) with no price of their own unless one is
            // given.
            OrderParam stopMarket = Param(FUT, 0, 2);
            stopMarket.StopPrice = STOP;
            OrderParam stopLimit = Param(FUT, LIMIT, 2);
            stopLimit.StopPrice = STOP;
            OrderParam profitMarket = Param(FUT, 0, 2);
            profitMarket.ProfitPrice = PROFIT;
            OrderParam profitLimit = Param(FUT, PROFIT + S, 2);
            profitLimit.ProfitPrice = PROFIT;
            OrderParam custom = Param(FUT, LIMIT);
            // The custom order sets its type, time in force, position effect and commands, and the
            // test expects them passed through as given.
            custom.OrderType = STOPLMT;
            custom.TimeInForce = FOK;
            custom.PositionEffect = 0;
            custom.ExtCommands = "StopLocal";
            custom.StopPrice = STOP;

            // The stop-limit call passes false as a second argument, and its expected ExtCommands
            // is empty where the stop-market one gets "StopLocal".
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { function.Place_Fut_StopLoss(stopMarket), function.Place_Fut_StopLoss(stopLimit, false),
                function.Place_Fut_Profit(profitMarket), function.Place_Fut_Profit(profitLimit), function.Place_Fut_Custom(custom) });

            var sent = new[] { stopMarket, stopLimit, profitMarket, profitLimit, custom }.Select(p => Assert.Single(Sent(p)))
                .Select(o => (o.OrderType, o.TimeInForce, o.Price, o.StopPrice, o.ExtCommands, o.PositionEffect)).ToArray();
            // A stop-market order goes with price 0, the stop price, and PositionEffect 4.
            Assert.Equal((STOPMKT, IOC, 0L, STOP, "StopLocal", 4), sent[0]);
            Assert.Equal((STOPLMT, ROD, LIMIT, STOP, "", 4), sent[1]);
            // A market take-profit is a local IOC limit at the profit price; a limit one rests at its price and is
            // triggered at the profit price.
            Assert.Equal((LMT, IOC, PROFIT, long.MinValue, "LimitLocal;", 4), sent[2]);
            Assert.Equal((LMT, ROD, PROFIT + S, long.MinValue, "LimitLocal;AlertPrice=" + PROFIT + ";", 4), sent[3]);
            // The custom order keeps PositionEffect 0 rather than the 4 the stop and profit kinds
            // get.
            Assert.Equal((STOPLMT, FOK, LIMIT, STOP, "StopLocal", 0), sent[4]);
        }

        [Fact]
        public void OcoLegsShareOneIdAndTheSecondLegTakesTheStopOrItsOwnPrice()
        {
            OrderParam both = Param(FUT, LIMIT);
            both.ProfitPrice = PROFIT;
            both.StopPrice = STOP;
            both.ocoTradePrice = TRADE;
            // Both a profit and a stop price are set, so two OCO legs are expected.
            Assert.Equal(1, function.Place_Fut_BothStop(both));
            List<OrderRecord> legs = Sent(both);
            Assert.Equal(2, legs.Count);
            // Captures the digits between "OCOID=" and ";" on the first leg; the next assert
            // requires exactly 11 of them.
            string id = Regex.Match(legs[0].ExtCommands, "OCOID=([0-9]+);").Groups[1].Value;
            Assert.Equal(11, id.Length);
            // The first leg rests as a ROD limit at LIMIT, carries TradePrice=22500*S, and is
            // triggered at PROFIT.
            Assert.Equal(("LimitLocal;OCOID=" + id + ";TradePrice=" + TRADE + ";AlertPrice=" + PROFIT + ";", ROD, LIMIT), (legs[0].ExtCommands, legs[0].TimeInForce, legs[0].Price));
            // With no second price the stop leg fires locally (IOC) at the stop price.
            Assert.Equal(("LimitLocal;OCOID=" + id + ";TradePrice=" + TRADE + ";", IOC, STOP, LMT), (legs[1].ExtCommands, legs[1].TimeInForce, legs[1].Price, legs[1].OrderType));
            // Both legs store the same id under OCOUID in their UserKey3 JSON.
            Assert.All(legs, l => Assert.Equal(id, (string)JObject.Parse(l.UserKey3)["OCOUID"]));

            OrderParam oco = Param(FUT, LIMIT);
            // The test sets MSG to "ROD" before placing and expects "ROD" followed by the OCO id
            // on the first leg.
            oco.UserKey3["MSG"] = "ROD";
            oco.ocoSide2 = 2;
            oco.ocoPrice2 = PROFIT;
            Assert.Equal(1, function.Place_Fut_OCO(oco));
            legs = Sent(oco);
            id = Regex.Match(legs[0].ExtCommands, "OCOID=([0-9]+);").Groups[1].Value;
            // No profit or stop price: each leg is triggered at its own price; the second leg takes its side.
            Assert.Equal("LimitLocal;OCOID=" + id + ";TradePrice=0;AlertPrice=" + LIMIT + ";", legs[0].ExtCommands);
            // The second leg takes side 2 from ocoSide2 and price PROFIT from ocoPrice2, with
            // TradePrice=0 because ocoTradePrice was left unset.
            Assert.Equal(("LimitLocal;OCOID=" + id + ";TradePrice=0;AlertPrice=" + PROFIT + ";", 2, ROD, PROFIT), (legs[1].ExtCommands, legs[1].Side, legs[1].TimeInForce, legs[1].Price));
            Assert.Equal("ROD" + id, (string)JObject.Parse(legs[0].UserKey3)["MSG"]);
        }

        [Fact]
        public void OptionsGoAsProtectedOrdersWhoseExitsFollowTheFill()
        {
            // The option entry is a market buy at price 0 with a stop at 100 and a profit at 300,
            // in core units.
            OrderParam option = Param(OPT, 0);
            option.StopPrice = 100 * S;
            option.ProfitPrice = 300 * S;
            OrderParam future = Param(FUT, 0);
            future.StopPrice = STOP;

            Assert.Equal(1, function.Place_Fut_IOC(option));
            Assert.Equal(1, function.Place_Fut_IOC(future));

            List<OrderRecord> sent = Sent(option);
            // ExecType Core.Trade shows the entry filled, which is what brings the exit orders in
            // sent[1] and sent[2].
            Assert.Equal((MARKET, IOC, Core.Trade), (sent[0].OrderType, sent[0].TimeInForce, sent[0].ExecType));
            Assert.Equal("IOC", (string)JObject.Parse(sent[0].UserKey3)["MSG"]);
            // The filled entry brought its exits, on the other side: the stop and the profit limit.
            Assert.Equal(new[] { (STOPMKT, 2, 100 * S, long.MinValue), (LMT, 2, long.MinValue, 300 * S) },
                sent.Skip(1).Select(o => (o.OrderType, o.Side, o.StopPrice, o.Price)));
            // A future's IOC order is a plain order: no exits, no message.
            OrderRecord plain = Assert.Single(Sent(future));
            // For the plain future order, MSG is absent from the JSON, so the indexer gives null.
            Assert.Null(JObject.Parse(plain.UserKey3)["MSG"]);
        }

        [Fact]
        public void AlertOrderIsSentWhenItsPriceIsMet()
        {
            // This buy limit at 1 * S, placed with 2 as the second argument, is expected to be
            // sent at once and keep its IOC time in force.
            OrderParam met = Param(FUT, 1 * S);
            met.TimeInForce = IOC;

            Assert.Equal(1, function.Place_Order_Alert(met, 2));

            Assert.Equal(IOC, Assert.Single(Sent(met)).TimeInForce);
        }

        [Fact]
        public void BadInputSendsNothingAndGivesZero()
        {
            // Each spoiler zeroes or empties one required field: quantity, symbol, broker or
            // account.
            var bad = new Action<OrderParam>[] { p => p.OrderQty = 0, p => p.Symbol = "", p => p.BrokerID = "", p => p.Account = "" };
            var kinds = new (Func<OrderParam, int> place, string symbol)[]
            {
                (function.Place_Fut_ROD, FUT), (function.Place_Fut_IOC_OCO, OPT), (function.Place_Fut_OCO, FUT), (p => function.Place_Order_Alert(p, 2), FUT)
            };
            // Four spoilers times four kinds gives sixteen cases, and each must return 0 and leave
            // no order under its mark.
            foreach (Action<OrderParam> spoil in bad)
                foreach (var kind in kinds)
                {
                    OrderParam param = Param(kind.symbol, LIMIT);
                    spoil(param);
                    Assert.Equal(0, kind.place(param));
                    Assert.Empty(Sent(param));
                }

            // A first leg the core refuses (unknown account) sends no second leg.
            OrderParam refused = Param(FUT, LIMIT);
            // The core refuses account "NONE", so one record comes back with ExecType Rejected and
            // the method returns 0.
            refused.Account = "NONE";
            Assert.Equal(0, function.Place_Fut_BothStop(refused));
            Assert.Equal(Core.Rejected, Assert.Single(Sent(refused)).ExecType);
            // Without an API nothing is sent.
            Assert.Equal(0, new FunctionClass((CTCTradeAPIEx)null).Place_Fut_ROD(Param(FUT, LIMIT)));
        }
    }
}
