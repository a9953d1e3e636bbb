using System.Collections.Generic;
using TimeTable;
using Xunit;

namespace Tests
{
    public class TimeTableTests
    {
        // The ticker rewrites every row on each trade and blanks them on hide: a row tells only real changes.
        [Fact]
        public void RowNotifiesOnlyTheValuesThatChange()
        {
            TimeTableData row = new TimeTableData("TX 2612", "1", "22,500", "09:30:15");
            List<string> changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            row.C0 = "TX 2612";
            row.C1 = "2";
            row.C2 = "22,500";
            row.PriceFG = 0;
            row.PriceFG = 2;
            row.PriceBG = 2;
            row.RowTitle = "x";

            Assert.Equal(new[] { "C1", "PriceFG", "PriceBG" }, changed);
            Assert.Equal(new[] { "TX 2612", "2", "22,500", "09:30:15", "" }, new[] { row.C0, row.C1, row.C2, row.C3, row.RowTitle });
        }
    }
}
