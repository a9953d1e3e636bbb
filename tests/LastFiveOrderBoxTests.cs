using System.Collections.Generic;
using LastFiveOrderBox;
using Xunit;

namespace Tests
{
    // 005_LastFiveOrderBox is WPF throughout: MainControl (a UserControl, so its static getColorType and
    // GetTickPrice do not load without WPF), OrderBoxWindow and its ladder rows (LastFiveData holds a Cursor).
    // Those paths are checked by following the code. What runs without WPF is the rows the box binds: the info
    // rows (ProductInfoData) and the box's summary (OrderBoxData), which tell the view only of a change.
    public class LastFiveOrderBoxTests
    {
        [Fact]
        public void BoundRowsNotifyOnlyAChange()
        {
            List<string> changed = new List<string>();
            ProductInfoData row = new ProductInfoData("Delta");
            OrderBoxData box = new OrderBoxData();
            row.PropertyChanged += (s, e) => changed.Add("row." + e.PropertyName);
            box.PropertyChanged += (s, e) => changed.Add("box." + e.PropertyName);

            Assert.Equal(new object[] { "Delta", null, 0, "" }, new object[] { row.Title, row.Value, row.Color, row.RowTitle });
            row.Value = "0.5012";
            row.Value = "0.5012";
            row.Color = 0;
            row.Color = 1;
            row.RowTitle = "ignored";
            box.Product = "";
            box.Product = "";
            // A strike equal in value but not in scale is no change: the shown text keeps its first form.
            box.StrikePrice = 1.5m;
            box.StrikePrice = 1.50m;
            box.EndDate = "2026/12/16";

            Assert.Equal(new[] { "row.Value", "row.Color", "box.Product", "box.StrikePrice", "box.EndDate" }, changed);
            Assert.Equal("", row.RowTitle);
            Assert.Equal("1.5", box.StrikePrice.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
