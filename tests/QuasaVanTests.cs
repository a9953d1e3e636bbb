/*
 * Exercises QuasaVan's static Util helpers against the trading core's loaded instruments. It
 * covers price scaling between long integers and display text, instrument info and its per-symbol
 * cache, tick bands and mid prices, display and spread names, error texts, bond units, and neutral
 * results for unknown input. Every test reads the one quote API that the constructor attaches.
 * Util's caches and ReadINI's broker table are static, so what one test puts there stays for later
 * tests. The reload test sits in its own non-parallel collection because it swaps the core's data
 * file and then restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuasaVan;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// QuasaVan's jobs against the trading-core stand-in (stubs/TradingCore/TCoreData.json) as Util.QuoteAPI.
    /// Util's caches are static and never cleared here, so a symbol keeps one role across the tests.
    /// </summary>
    public class QuasaVanTests
    {
        /// <summary>
        /// Prices travel as longs scaled by F: 117 * F is shown as "117", and 1175000000000 is
        /// 117.5.
        /// </summary>
        const long F = 10000000000;
        /// <summary>
        /// NONE is absent from the core's data and serves for the fallback paths.
        /// </summary>
        const string TX = "TC.F.TWF.FITX.202612", TX01 = "TC.F.TWF.FITX.202701", TXO = "TC.O.TWF.TXO.202612.C.22500",
            ZB = "TC.F.CBOT.ZB.202612", TSMC = "TC.S.TWSE.2330", BOND = "TC.S.SSE.019666", NONE = "TC.F.TWF.NONE.202612";

        public QuasaVanTests()
        {
            // The null check attaches the API only once across all test instances, since the
            // static stays set.
            if (Util.QuoteAPI == null)
                Util.QuoteAPI = new TCQuoteAPIEx();
        }

        [Fact]
        public void PricesShowAsFractionsDecimalsOrMarketAndReadBack()
        {
            // ZB's denominator is 32, so 117.5 is shown as 117 and 16/32.
            Assert.Equal("117 16/32", Util.ConvertToDisplay(ZB, 1175000000000));
            // 1175312500000 is 117.53125, exactly 117 and 17/32.
            Assert.Equal("117 17/32", Util.ConvertToDisplay2(ZB, 1175312500000));
            Assert.Equal("117", Util.ConvertToDisplay(ZB, 117 * F));
            // 181.25 is shown to one decimal place as 181.3.
            Assert.Equal("181.3", Util.ConvertToDisplay(TXO, 1812500000000));
            // 22500.6 is shown as a whole number, 22501.
            Assert.Equal("22501", Util.ConvertToDisplay(TX, 225006000000000));
            Assert.Equal("181.00", Util.ConvertToDisplay2(TXO, 181 * F, true, 2));
            Assert.Equal("1090.00", Util.ConvertToDisplay2(TSMC, 1090 * F));
            // This magnitude, in either sign, shows as the text Market and not as a price.
            Assert.Equal("Market", Util.ConvertToDisplay(TX, 9999999990000000));
            Assert.Equal("Market", Util.ConvertToDisplay2(TX, -9999999990000000));
            // Zero prints as "0", and long.MinValue, which means no price, prints as "-".
            Assert.Equal(new[] { "0", "-" }, new[] { Util.ConvertToDisplay(ZB, 0), Util.ConvertToDisplay(ZB, long.MinValue) });

            Assert.Equal(1175000000000, Util.ConvertToTrade(ZB, "117 16/32"));
            // The sign covers the whole value: -1 and 16/32 is -1.5, or -15 * 10^9.
            Assert.Equal(-15000000000, Util.ConvertToTrade(ZB, "-1 16/32"));
            // Reading back gives 181.3 and not 181.25, so the display and read-back round trip is
            // lossy.
            Assert.Equal(1813000000000, Util.ConvertToTrade(TXO, "181.3"));
            // Display text with no number reads back as 0.
            Assert.Equal(0, Util.ConvertToTrade(TX, "-"));
        }

        [Fact]
        public void InstrumentInfoParsesBandsAndSessionsAndIsCachedBySymbol()
        {
            Util.InstrumentInfo stock = Util.GetInstrumentInfo(TSMC);
            Assert.Equal("0.01", stock.TickSize);
            Assert.Equal(6, stock.TickSizeList.Count);
            // The sixth band starts at a price of 1000 with a step of 5.
            Assert.Equal(new[] { 1000m, 5m }, new[] { stock.TickSizeList[5].price, stock.TickSizeList[5].value });
            // The stock's day sessions total 4.5 hours.
            Assert.Equal(4.5, stock.TotalTradableHour);
            Assert.Equal(new[] { "1", "1", "1", "1000" }, new[] { stock.PointValue, stock.Numerator, stock.Denominator, stock.BUnit });

            // The night session 15:00~05:00 runs past midnight: 5 + 14 hours.
            Assert.Equal(19, Util.GetInstrumentInfo(TX).TotalTradableHour);
            // The 32 denominator here is what drives the fractional display above.
            Assert.Equal(new[] { "32", "1000" }, new[] { Util.GetInstrumentInfo(ZB).Denominator, Util.GetInstrumentInfo(ZB).PointValue });
            // SSE gets a 0.001 step when the core has none.
            Assert.Equal("0.001", Util.GetInstrumentInfo(BOND).TickSize);

            // Cached by symbol: a later key mapping does not rebuild it.
            Assert.Equal("0.01", Util.GetInstrumentInfo(TSMC, "{\"2\":\"6\"}").TickSize);
        }

        [Fact]
        public void TicksFollowThePriceBands()
        {
            // A price of 15 falls in a 0.05 band, while 10 stays in the 0.01 band.
            Assert.Equal(0.05m, Util.GetPriceTickSize(TSMC, 15m));
            Assert.Equal(0.01m, Util.GetPriceTickSize(TSMC, 10m));
            // Two ticks span 1.5 points here, so the step changes within this range; stepping back
            // by -2 returns to 49.5.
            Assert.Equal(51m, Util.GetPriceByTick(TXO, 49.5m, 2));
            Assert.Equal(49.5m, Util.GetPriceByTick(TXO, 51m, -2));

            // The mid on a tick is taken; between two ticks the one nearer the last trade, the lower on a tie.
            Assert.Equal("181", Util.CalcMidPrice(TXO, "180", "182", "177"));
            // The mid 180.5 is not on a tick, so the nearer neighbour to the last trade of 181
            // wins.
            Assert.Equal("181", Util.CalcMidPrice(TXO, "180", "181", "181"));
            // The last trade sits exactly between 180 and 181, and the tie goes to the lower
            // price.
            Assert.Equal("180", Util.CalcMidPrice(TXO, "180", "181", "180.5"));
            // The long overload applies the same rule to scaled prices.
            Assert.Equal(181 * F, Util.CalcMidPrice(TXO, 180 * F, 182 * F, 177 * F));
            // A missing bid (long.MinValue) gives no mid.
            Assert.Equal(long.MinValue, Util.CalcMidPrice(TXO, long.MinValue, 182 * F, 177 * F));
        }

        [Fact]
        public void DisplayNamesComeFromTheSymbolAndTheCore()
        {
            Assert.Equal("TXO 2612 22500 C", Util.GetProductShowName(TXO));
            Assert.Equal("FITX 2612", Util.GetProductShowName(TX));
            Assert.Equal("FITX HOT", Util.GetProductShowName("TC.F.TWF.FITX.HOT"));
            Assert.Equal("2330", Util.GetProductShowName(TSMC));
            Assert.Equal("TXO 2612 C22500", Util.GetProductShowName2(TXO));
            Assert.Equal("22500-C 2612 TXO", Util.GetProductShowName3(TXO));
            // The adjustment mark follows the month in the shown name.
            Assert.Equal("TXO 2612A 22600 P", Util.GetProductShowNameWithSetPRIADJ("TC.O.TWF.TXOA.202612.P.22600", "A"));
            Assert.Equal("TXO 2026/12 C22500", Util.GetSymbolName(TXO));
            // The expiration date comes from the core's data, not from the symbol.
            Assert.Equal("20261216", Util.GetExpirationDate(TXO));
        }

        [Fact]
        public void SpreadsShowTheirTypeAndBothLegs()
        {
            string product = "", name = "";
            // A type "2" with the prefix "SPD" prefixes both names; the next call with both empty
            // leaves only the two legs.
            Util.GetProductAndProductName("TC.F2.TWF.FITX.202612^202701", TX, TX01, "2", "SPD", ref product, ref name);
            Assert.Equal(new[] { "SPD FITX 2612 & FITX 2701", "SPD TX 2026/12 & TX 2027/01" }, new[] { product, name });
            Util.GetProductAndProductName("TC.F2.TWF.FITX.202612^202701", TX, TX01, "", "", ref product, ref name);
            Assert.Equal(new[] { "FITX 2612 & FITX 2701", "TX 2026/12 & TX 2027/01" }, new[] { product, name });

            // The same numeric type maps to different labels per exchange, and TWF keeps the
            // number itself.
            Assert.Equal("SPD", Util.ConvertSpreadType("TC.F2.CZCE.SR.2409^2501", 2));
            Assert.Equal("SP", Util.ConvertSpreadType("TC.F2.DCE.m.2409^2501", 2));
            Assert.Equal("2", Util.ConvertSpreadType("TC.F2.TWF.FITX.202612^202701", 2));
            Assert.Equal("IPS", Util.ConvertSpreadType("TC.F2.CZCE.SR.2409^2501", 7));
            Assert.Equal("PS", Util.ConvertSpreadType("TC.O2.TWF.TXO.202612", 1));
        }

        [Fact]
        public void ErrorTextsComeFromTheBrokerTableOrTheReportText()
        {
            Assert.Equal("", Util.GetNewOrderErrorMsg(0));
            // A code with no text falls back to a generic message that includes the code.
            Assert.Equal("Unknow Error(-5)", Util.GetNewOrderErrorMsg(-5));

            // This write to the static table stays for the rest of the run.
            ReadINI.ErrCode.dict_broker_errCode["SIM"] = new Dictionary<string, string> { { "12", "Insufficient margin" } };
            // Code 12 is in SIM's table, so the table text replaces the report text.
            Assert.Equal("Insufficient margin", Util.ExecTypeTextToErrorMessage("ERRCODE_SIM(12)margin", -1));
            // Code 99 is missing from the table, so the text from the parenthesis on is kept.
            Assert.Equal("(99)over limit", Util.ExecTypeTextToErrorMessage("ERRCODE_SIM(99)over limit", -1));
            // A broker with no table leaves the whole text unchanged.
            Assert.Equal("ERRCODE_XX(1)x", Util.ExecTypeTextToErrorMessage("ERRCODE_XX(1)x", -1));
            // Text inside square brackets is taken as the message.
            Assert.Equal("Price out of range", Util.ExecTypeTextToErrorMessage("Rejected [Price out of range]", -777));
            Assert.Equal("", Util.ExecTypeTextToErrorMessage("Rejected", -3));
            Assert.Equal("", Util.ExecTypeTextToErrorMessage("ERRCODE_SIM", 0));
        }

        [Fact]
        public void BondUnitsComeFromTheInstrument()
        {
            // The bond trades 10 long and 1 short, while the stock uses its BUnit of 1000 for both
            // sides.
            Assert.Equal(new[] { 10, 1 }, new[] { Util.GetBondsLongTradingUnit(BOND), Util.GetBondsShortTradingUnit(BOND) });
            Assert.Equal(new[] { 1000, 1000 }, new[] { Util.GetBondsLongTradingUnit(TSMC), Util.GetBondsShortTradingUnit(TSMC) });
        }

        [Fact]
        public void EmptyOrUnknownSymbolsAndBadParamsGiveNeutralValues()
        {
            // An empty symbol gets unit point values, no tick bands and a full 24-hour day.
            Util.InstrumentInfo empty = Util.GetInstrumentInfo("");
            Assert.Equal(new[] { "1", "1", "1" }, new[] { empty.PointValue, empty.Numerator, empty.Denominator });
            Assert.Empty(empty.TickSizeList);
            Assert.Equal(24, empty.TotalTradableHour);
            Assert.Equal("", Util.GetProductShowName(""));
            Assert.Equal("TC.S.X", Util.GetProductShowName2("TC.S.X"));

            Assert.Equal(new[] { "", "" }, new[] { Util.GetSymbolName(NONE), Util.GetExpirationDate(NONE) });
            // Without instrument info the value prints as a plain decimal, 12.345.
            Assert.Equal("12.345", Util.ConvertToDisplay(NONE, 123450000000));
            Assert.Equal(0, Util.ConvertToTrade(NONE, "abc"));
            // A fraction with no whole part does not read back and gives 0.
            Assert.Equal(0, Util.ConvertToTrade(ZB, "16/32"));
            Assert.Equal(10m, Util.GetPriceByTick(NONE, 10m, 3));
            // The string form gives "-" when no tick is known, while the long form returns the
            // plain average of 10.5 * F.
            Assert.Equal("-", Util.CalcMidPrice(NONE, "10", "11", "10"));
            Assert.Equal(105 * F / 10, Util.CalcMidPrice(NONE, 10 * F, 11 * F, 10 * F));
            Assert.Equal(0, Util.GetBondsLongTradingUnit(NONE));

            // Bad JSON falls back to the default keys.
            Util.InstrumentInfo info = Util.GetInstrumentInfo(TX01, "{bad");
            // Malformed key-mapping JSON still yields the core's tick, point value and sessions.
            Assert.Equal(new[] { "1", "200", "08:45~13:45;15:00~05:00" }, new[] { info.TickSize, info.PointValue, info.TradableTime });
        }

        [Fact]
        public void OrderTextsComeFromTheLaidOutDictionary()
        {
            // The root's culture dictionary, as the host loads it for every process.
            string dir = AppContext.BaseDirectory;
            // The loop walks up from the test binaries until it reaches the directory that holds
            // the solution file.
            while (!File.Exists(Path.Combine(dir, "Trading.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            I4Framework.Func.LoadResourceDictionary(Path.Combine(dir, "001_APPManager", "layout", "Dictionaries", "en-US", "QuasaVan.Strings.xaml"));

            // The order uses the unknown account NONE, so the call returns an error code whose
            // text comes from the loaded dictionary.
            int ret = new TCTradeWrapperAPILib.CTCTradeAPIEx().NewOrder2(9, new TCTradeWrapperAPILib.NOPFutOpt { BrokerID = "SIM", Account = "NONE", Symbol = TX, Side = 1, OrderType = 2, TimeInForce = 1, OrderQty = 1, Price = "22500" });
            Assert.Equal("The order was rejected (account, symbol or quantity)", Util.GetNewOrderErrorMsg(ret));
            Assert.Equal(new[] { "Limit", "ROD", "Filled" }, new[] { Util.GetOrderTypeText(2), Util.GetTimeInForceText(1), Util.GetExecTypeText(3) });
        }

        // An option spread as 011 fills it when the core gives no numeric SpreadType: both legs, each with the order's side.
        [Fact]
        public void SpreadOrderGetsItsLegsAndSides()
        {
            // The combined symbol is split into two option legs, and each leg takes the order's
            // side of 2.
            TCTradeWrapperAPILib.NOPFutOpt order = Util.FillSpreadOrderSymbolSide(new TCTradeWrapperAPILib.NOPFutOpt { Symbol = "TC.O2.TWF.TXO.202612.C.22500^TXO.202612.P.22500", Side = 2 });

            Assert.Equal((TXO, "TC.O.TWF.TXO.202612.P.22500", 2, 2), (order.SymbolA, order.SymbolB, order.Side1, order.Side2));
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test while the
    /// core's data is swapped.
    /// </summary>
    [CollectionDefinition("TradingCore reload", DisableParallelization = true)]
    public class TradingCoreReload { }

    /// <summary>Reloads the core's data, so it runs alone.</summary>
    [Collection("TradingCore reload")]
    public class QuasaVanReloadTests
    {
        [Fact]
        public void InstrumentCacheIsRebuiltWhenTheCoreReloads()
        {
            const string NEW = "TC.F.TWF.FITX.202703";
            if (Util.QuoteAPI == null)
                Util.QuoteAPI = new TCQuoteAPIEx();
            // The data file is the one deployed next to the TradingCore assembly.
            string file = Path.Combine(Path.GetDirectoryName(typeof(TradingCore.Core).Assembly.Location), "TCoreData.json");
            string temp = Path.GetTempFileName();
            // The new instrument is inserted first in the Instruments array, with key "2" set to
            // "1", which surfaces as its tick size.
            File.WriteAllText(temp, File.ReadAllText(file).Replace("\"Instruments\": [", "\"Instruments\": [ { \"Symbol\": \"" + NEW + "\", \"Info\": { \"2\": \"1\" } },"));
            try
            {
                // Before the reload the symbol is unknown, and this empty result goes into the
                // cache.
                Assert.Equal("", Util.GetInstrumentInfo(NEW).TickSize);
                TradingCore.Core.Load(temp);
                // The rebuild may land after Load returns, so the test polls up to 50 times at 100
                // ms, about 5 s in total.
                for (int i = 0; i < 50 && Util.GetInstrumentInfo(NEW).TickSize != "1"; i++)
                    Thread.Sleep(100);
                Assert.Equal("1", Util.GetInstrumentInfo(NEW).TickSize);
            }
            finally
            {
                // Reloading the original file restores the core's data for other tests even when
                // an assertion fails.
                TradingCore.Core.Load(file);
                File.Delete(temp);
            }
        }
    }
}
