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

        [Fact]
        public void DaysAreAFractionOfTheYear()
        {
            Assert.Equal(0.2, Common.CalcTime(73), 10);
            Assert.Equal(1.0, Common.CalcTime(365), 10);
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
    }
}
