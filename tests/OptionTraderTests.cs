using System.Collections.Generic;
using OptionTrader;
using QuasaVan;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Tests
{
    // 012_OptionTrader's board, header and pickers are WPF: those paths are checked by following the code. These
    // are Common's sums and values the board and the strategy legs rest on, against the trading-core stand-in's
    // instruments (TXO point value 50, TSMC 1, TX 200).
    public class OptionTraderTests
    {
        const string Call = "TC.O.TWF.TXO.202612.C.22500", Put = "TC.O.TWF.TXO.202612.P.22500";

        static OrderData Leg(string symbol, int side, int qty, string price, string margin = "")
        {
            OrderData od = new OrderData(symbol, "", "", side, price, "", 0, "", "", "", "", "", "", "", "", "", "", "", "", price, 0, 0, 0, "", false, "", "", "");
            od.Qty = qty;
            od.Margin = margin;
            return od;
        }

        // Premium: buys pay and sells receive price x qty x point value, options only; margin: sold options and
        // futures on either side; market value: stocks only. A leg's limit price comes before its price.
        [Fact]
        public void LegsSumToPremiumMarginAndMarketValue()
        {
            if (Util.QuoteAPI == null)
                Util.QuoteAPI = new TCQuoteAPIEx();
            OrderData buyCall = Leg(Call, 1, 2, "180", "9000");
            OrderData sellPut = Leg(Put, 2, 1, "176", "12000");
            OrderData future = Leg("TC.F.TWF.FITX.202612", 1, 1, "22500", "184000");
            OrderData stock = Leg("TC.S.TWSE.2330", 2, 1000, "1090");
            List<OrderData> legs = new List<OrderData> { buyCall, sellPut, future, stock };

            Assert.Equal(2 * 180 * 50 - 176 * 50, Common.CalcCost(legs));
            Assert.Equal(12000 + 184000, Common.CalcUsedMargin(legs));
            Assert.Equal(-1090 * 1000, Common.CalcMarketValue(legs));

            sellPut.LimitPrice = "170";
            Assert.Equal(2 * 180 * 50 - 170 * 50, Common.CalcCost(legs));
            // No price at all: the leg adds nothing.
            buyCall.Price = "";
            buyCall.TradingPrice = "";
            Assert.Equal(-170 * 50, Common.CalcCost(legs));
        }

        // price_S is the strike nearest the target (the middle one without a price), H and L its neighbours.
        [Fact]
        public void StrikesAroundTheTargetPrice()
        {
            Common.list_price.Clear();
            Common.list_price.AddRange(new[] { 22400m, 22500m, 22600m, 22700m });
            Common.SetPrices(22530);
            Assert.Equal(new[] { 22500m, 22600m, 22400m }, new[] { Common.price_S, Common.price_H, Common.price_L });
            Common.SetPrices(0);
            Assert.Equal(new[] { 22600m, 22700m, 22500m }, new[] { Common.price_S, Common.price_H, Common.price_L });
            Common.SetPrices(23000);
            Assert.Equal(new[] { 22700m, 22700m, 22600m }, new[] { Common.price_S, Common.price_H, Common.price_L });
            Common.list_price.Clear();
        }
    
        // The P/L and probability charts' pricing (PLCommon), against the generalised Black-Scholes examples of
        // Haug's "Complete Guide to Option Pricing Formulas" and Hull's "Options, Futures and Other Derivatives"
        // (cost of carry b: r stock, r - q index, 0 futures).
        [Fact]
        public void BlackScholesPricesAndGreeksMatchKnownValues()
        {
            double d1 = PLCommon.D1(60, 65, 0.25, 0.08, 0.08, 0.30);
            Assert.Equal(2.1334, PLCommon.GBSOption("c", 60, 65, 0.25, 0.08, 0.08, 0.30, d1), 4);
            d1 = PLCommon.D1(100, 95, 0.5, 0.10, 0.05, 0.20);
            Assert.Equal(2.4648, PLCommon.GBSOption("p", 100, 95, 0.5, 0.10, 0.05, 0.20, d1), 4);
            d1 = PLCommon.D1(105, 100, 0.5, 0.10, 0, 0.36);
            Assert.Equal(0.5946, PLCommon.GBSDelta("c", 105, 100, 0.5, 0.10, 0, 0.36, d1), 4);
            Assert.Equal(-0.3566, PLCommon.GBSDelta("p", 105, 100, 0.5, 0.10, 0, 0.36, d1), 4);
            d1 = PLCommon.D1(55, 60, 0.75, 0.10, 0.10, 0.30);
            Assert.Equal(0.0278, PLCommon.GBSGamma("c", 55, 60, 0.75, 0.10, 0.10, 0.30, d1), 4);
            // Hull's stock option: S 49, X 50, r = b = 5 %, 20 weeks, 20 %: vega 12.1.
            d1 = PLCommon.D1(49, 50, 0.3846, 0.05, 0.05, 0.20);
            Assert.Equal(12.1, PLCommon.GBSVega("c", 49, 50, 0.3846, 0.05, 0.05, 0.20, d1), 1);
            d1 = PLCommon.D1(430, 405, 0.0833, 0.07, 0.02, 0.20);
            Assert.Equal(-31.1924, PLCommon.GBSTheta("p", 430, 405, 0.0833, 0.07, 0.02, 0.20, d1), 3);

            // Put-call parity: C - P = S e^((b-r)T) - X e^(-rT).
            d1 = PLCommon.D1(100, 110, 0.4, 0.05, 0.02, 0.25);
            double parity = PLCommon.GBSOption("c", 100, 110, 0.4, 0.05, 0.02, 0.25, d1) - PLCommon.GBSOption("p", 100, 110, 0.4, 0.05, 0.02, 0.25, d1);
            Assert.Equal(100 * System.Math.Exp(-0.03 * 0.4) - 110 * System.Math.Exp(-0.05 * 0.4), parity, 10);
        }

        // Bjerksund-Stensland (2002): never below the European value (nor, a put, its exercise value); a call
        // whose carry is at least the rate is the European call.
        [Fact]
        public void AmericanApproximationKeepsTheEuropeanBound()
        {
            foreach (double S in new[] { 80.0, 100, 120 })
            {
                double d1 = PLCommon.D1(S, 100, 0.5, 0.08, -0.04, 0.3);
                double call = PLCommon.BSAmericanApproxOption2002("c", S, 100, 0.5, 0.08, -0.04, 0.3);
                Assert.True(call >= PLCommon.GBSOption("c", S, 100, 0.5, 0.08, -0.04, 0.3, d1) - 1e-9);
                d1 = PLCommon.D1(S, 100, 0.5, 0.08, 0.08, 0.3);
                double put = PLCommon.BSAmericanApproxOption2002("p", S, 100, 0.5, 0.08, 0.08, 0.3);
                Assert.True(put >= PLCommon.GBSOption("p", S, 100, 0.5, 0.08, 0.08, 0.3, d1) - 1e-9);
                Assert.True(put >= System.Math.Max(100 - S, 0));
                Assert.Equal(PLCommon.GBSOption("c", S, 100, 0.5, 0.08, 0.08, 0.3, d1), PLCommon.BSAmericanCallApprox2002(S, 100, 0.5, 0.08, 0.08, 0.3), 10);
            }
            // Deep in the money the early exercise pays: the American put is worth its exercise value.
            Assert.Equal(60, PLCommon.BSAmericanApproxOption2002("p", 40, 100, 0.5, 0.08, 0.08, 0.2), 6);
        }

        // The probability chart's areas between break-evens: the underlying ends below K with the chance
        // N(-d2); at K = S e^(-σ²T/2) (no carry) that is one half, and the areas add up to one.
        [Fact]
        public void BreakEvenAreasTakeTheLognormalChances()
        {
            decimal target = Common.target_price_underlying;
            int days = Common.left_day;
            double sigma = PLCommon.m_sigma, carry = PLCommon.b;
            try
            {
                Common.target_price_underlying = 22500;
                Common.left_day = 73;
                PLCommon.m_sigma = 20;
                PLCommon.b = 0;
                decimal median = (decimal)(22500 * System.Math.Exp(-0.04 * 0.2 / 2));
                Common.list_bep_price.Clear();
                Common.list_bep_price.AddRange(new[] { median, 24000m });
                List<double> chances = PLCommon.CalcProb(-1);
                Assert.Equal(3, chances.Count);
                Assert.Equal(0.5, chances[0], 6);
                Assert.Equal(1.0, chances[0] + chances[1] + chances[2], 10);
                Assert.True(chances[2] > 0 && chances[2] < chances[1]);
            }
            finally
            {
                Common.list_bep_price.Clear();
                Common.target_price_underlying = target;
                Common.left_day = days;
                PLCommon.m_sigma = sigma;
                PLCommon.b = carry;
            }
        }
}
}
