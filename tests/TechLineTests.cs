using System.Collections.Generic;
using System.Linq;
using TechLine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The chart library's logic that needs no WPF type: the EMA over a series (MACD's DIF and signal lines).
    /// Everything else of 018 is a WPF control (the controller, the indicators) and does not load on Linux.
    /// </summary>
    public class TechLineTests
    {
        [Fact]
        public void EmaWarmsUpWithRunningMeansThenSeedsFromThePeriodsAverage()
        {
            List<double> prices = new List<double> { 10, 12, 11, 13, 15, 14, 16 };

            List<double> ema = TechFunc.EMA(3, prices);

            // Bars 0..2 give the running mean; bar 3 starts from the mean of bars 0..2 (11) with k = 2/4.
            List<double> expected = new List<double> { 10, 11, 11 };
            double k = 0.5, previous = 11;
            for (int i = 3; i < prices.Count; i++)
                expected.Add(previous = prices[i] * k + previous * (1 - k));
            Assert.Equal(expected, ema.Select(v => System.Math.Round(v, 10)));
        }

        [Fact]
        public void NoPeriodOrNoDataGivesNoLine()
        {
            Assert.Empty(TechFunc.EMA(0, new List<double> { 1, 2, 3 }));
            Assert.Empty(TechFunc.EMA(5, new List<double>()));
        }
    }
}
