using Q7_Trade;
using QuasaVan;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Tests
{
    // The keyboard trader's account picker (014 AccountManager's enabled-account filter) and its column dialog
    // (015 ColumnSettingWindow) are WPF controls: those paths are checked by following the code.
    public class Q7Tests
    {
        // Margin: dynamic equity = ending balance + gross PL + option PL + open equity - commission; risk = margin / dynamic.
        [Fact]
        public void MarginWorksOutDynamicEquityAndRiskAsItsFiguresArrive()
        {
            MarginData margin = new MarginData("", "F000001", "F000001");
            margin.EndingBalance = 1000m.ToString("N");
            margin.GrossPL = "200";
            margin.GrossOptionPL = "-100";
            margin.OpenTradeEquity = "150";
            margin.Commission = "50";
            margin.CurrMargin = "300";

            Assert.Equal(1200m.ToString("N"), margin.Dynamic);
            Assert.Equal(0.25m.ToString("##.##%"), margin.Risk);

            // With no equity left nothing is divided: the risk keeps its last value.
            margin.Commission = "1250";
            Assert.Equal(0m.ToString("N"), margin.Dynamic);
            Assert.Equal(0.25m.ToString("##.##%"), margin.Risk);
        }

        // A position's PL when the core's instrument information arrives (AccountManager's instrument-info handler):
        // quantity x (last - average) x the core's point value, negated when short.
        [Fact]
        public void PositionPLFollowsTheCoresPointValueAndTheSide()
        {
            if (Util.QuoteAPI == null)
                Util.QuoteAPI = new TCQuoteAPIEx();
            PositionData held = Position("1"), sold = Position("2");

            held.CalcCost();
            sold.CalcCost();

            Assert.Equal(new[] { 40000d.ToString("N"), (-40000d).ToString("N") }, new[] { held.PL, sold.PL });
            Assert.Equal(new[] { 1, 2 }, new[] { held.ColorPL, sold.ColorPL });
        }

        private static PositionData Position(string side)
        {
            return new PositionData("F000001", "TX", side, 2, 2, 0, 2, 0, "22400", "22400", "", long.MinValue, "SIM", "TC.F.TWF.FITX.202612", "TWD", "Futures demo",
                "", "", "", "", "", "", "22500", "", "", 0, true);
        }

        // A report row: the order id shown when there is one, the position-effect code as its label (day trade
        // marked), cancel allowed only for live states, and the side and state colour codes.
        [Fact]
        public void ReportRowReadsItsCodes()
        {
            ReportData newOrder = Report("R5", "", "0", 0);
            ReportData dayTrade = Report("R6", "O6", "3", 3);
            ReportData rejected = Report("R7", "", "9", 8);

            Assert.Equal(new[] { "R5", "O6" }, new[] { newOrder.ShowID, dayTrade.ShowID });
            Assert.Equal(new[] { "开仓", "当冲", "9" }, new[] { newOrder.C7, dayTrade.C7, rejected.C7 });
            Assert.Equal(new[] { null, "Y" }, new[] { newOrder.C14, dayTrade.C14 });
            Assert.Equal(new[] { true, false, false }, new[] { newOrder.BtnEnable, dayTrade.BtnEnable, rejected.BtnEnable });
            Assert.Equal(new[] { 3, 4 }, new[] { newOrder.ColorSide, Report("R8", "", "0", 0, "2").ColorSide });
            Assert.Equal(new[] { 1, 2, 3 }, new[] { newOrder.ColorExecType, dayTrade.ColorExecType, rejected.ColorExecType });
            Assert.Equal(new[] { "F1 (Demo)", "F1" }, new[] { newOrder.ShowAccount, Report("R9", "", "0", 0, "1", "").ShowAccount });

            newOrder.ExecType = 3;
            Assert.Equal(2, newOrder.ColorExecType);
        }

        private static ReportData Report(string reportID, string orderID, string c7, int execType, string side = "1", string accountName = "Demo")
        {
            return new ReportData("2024/01/02", "09:30:00", "F1", reportID, "TX 2612", side, c7, execType + ": ", 2, 0, "", "22,500", "",
                execType.ToString(), "", "", "Limit", "ROD", orderID, "", "", execType, 2, "", "", "TC.F.TWF.FITX.202612", accountName);
        }
    }
}
