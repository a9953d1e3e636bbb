using Order;
using QuasaVan;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Tests
{
    // 004_Order's screens and its account-data side (ToggleButtons) are WPF: those paths are checked by following
    // the code. These are Common's helpers and the position row's computed values, against the trading-core
    // stand-in's instruments (stubs/TradingCore/TCoreData.json).
    public class OrderTests
    {
        const string TX = "TC.F.TWF.FITX.202612", TXO = "TC.O.TWF.TXO.202612.C.22500";

        // Colours: 0 black, 1 red (up), 2 green (down), 3 yellow (at the upper limit), 4 blue (at the lower one).
        [Fact]
        public void ColourComparesWithTheLimitsFirstAndFallsBackToTheReference()
        {
            Assert.Equal(3, Common.getColorType(1, 110, 100, 110, 90));
            Assert.Equal(4, Common.getColorType(1, 90, 100, 110, 90));
            Assert.Equal(1, Common.getColorType(1, 105, 100, 110, 90));
            // Without both limits the limit type compares with the reference only.
            Assert.Equal(1, Common.getColorType(1, 110, 100, 0, 90));
            Assert.Equal(2, Common.getColorType(1, 80, 100, long.MinValue, 90));
            // No price (none, or 0) and the reference itself stay black; an unknown type too.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Common.getColorType(0, long.MinValue, 100, 110, 90),
                Common.getColorType(0, 0, 100, 110, 90), Common.getColorType(0, 100, 100, 110, 90), Common.getColorType(2, 105, 100, 110, 90) });
        }

        // A combination symbol "A^B" gives its two legs; outputs already set are kept.
        [Fact]
        public void CombinationSymbolSplitsIntoItsLegs()
        {
            string a = "", b = "";
            Common.GetSymbolAB("TC.F2.TWF.FITX.202612^FITX.202701", ref a, ref b);
            Assert.Equal(new[] { "TC.F.TWF.FITX.202612", "TC.F.TWF.FITX.202701" }, new[] { a, b });

            a = ""; b = "";
            Common.GetSymbolAB("TC.FO.TWF.TXO.202612.C.22500^FITX.202612", ref a, ref b);
            Assert.Equal(new[] { TXO, "TC.F.TWF.FITX.202612" }, new[] { a, b });

            a = "kept"; b = "";
            Common.GetSymbolAB("TC.F2.TWF.FITX.202612^FITX.202701", ref a, ref b);
            Assert.Equal(new[] { "kept", "" }, new[] { a, b });
            a = ""; b = "";
            Common.GetSymbolAB(TX, ref a, ref b);
            Assert.Equal(new[] { "", "" }, new[] { a, b });
        }

        [Fact]
        public void TextChecksAcceptOnlyTheirCharactersAndNormalizeDropsTrailingZeros()
        {
            Assert.True(Common.IsTextAllowed_Num("-12.5"));
            Assert.False(Common.IsTextAllowed_Num("1e5"));
            Assert.True(Common.IsTextAllowed_PosNum("12.5"));
            Assert.False(Common.IsTextAllowed_PosNum("-1"));
            Assert.True(Common.IsTextAllowed_PosInt("120"));
            Assert.False(Common.IsTextAllowed_PosInt("1.5"));
            Assert.True(Common.IsTextAllowed_PosInt(""));

            Assert.Equal("1.25", Common.Normalize(1.2500m).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("3", Common.Normalize(3.000m).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // A position row works out its market value from the net quantity, the last price and the point value.
        [Fact]
        public void PositionRowWorksOutItsMarketValue()
        {
            if (Util.QuoteAPI == null)
                Util.QuoteAPI = new TCQuoteAPIEx();
            PositionData future = new PositionData { Symbol = TX, SumLongQty = 1, SumShortQty = 3, TradingPrice = "22500" };
            future.CalcMarketValue();
            Assert.Equal(new[] { -9000000m, 9000000m, -9000000m }, new[] { future.MarketValue, future.AbsMarketValue, future.SumNetMarketValue });

            // No price yet: no value.
            future.TradingPrice = "";
            future.CalcMarketValue();
            Assert.Equal(0m, future.MarketValue);
        }
    }
}
