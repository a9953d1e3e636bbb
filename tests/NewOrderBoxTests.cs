using System.Collections.Generic;
using NewOrderBox;
using Xunit;

namespace Tests
{
    // The order ticket itself (OrderBox, MutilControl) is WPF through and through: those paths are checked by
    // following the code. These are its data classes, which the account cache and the checks rest on.
    public class NewOrderBoxTests
    {
        [Fact]
        public void PositionAndMarginRowsNotifyOnlyRealChangesAndStartFromTheirMarkers()
        {
            PositionData position = new PositionData();
            MarginData margin = new MarginData();
            List<string> changed = new List<string>();
            position.PropertyChanged += (s, e) => changed.Add("P." + e.PropertyName);
            margin.PropertyChanged += (s, e) => changed.Add("M." + e.PropertyName);

            // A row read from the core before any value: empty texts, and no usable excess equity
            // (long.MinValue, which the funds check refuses).
            Assert.Equal("", position.Symbol);
            Assert.Equal(new decimal(long.MinValue), margin.ExcessEquityQuery);

            position.Symbol = "TC.S.SSE.600000";
            position.Symbol = "TC.S.SSE.600000";
            position.Qty = -5;
            position.Qty = -5;
            position.Available = 3;
            margin.ExcessEquityQuery = 2500;
            margin.ExcessEquityQuery = 2500;

            Assert.Equal(new[] { "P.Symbol", "P.Qty", "P.Available", "M.ExcessEquityQuery" }, changed);
        }
    }
}
