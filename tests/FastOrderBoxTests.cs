using System.Collections.Generic;
using FastOrderBox;
using Xunit;

namespace Tests
{
    // 002_FastOrderBox is WPF throughout (the ladder, its windows and the rows); what runs without WPF is the
    // quantity the box shows (OrderData).
    public class FastOrderBoxTests
    {
        [Fact]
        public void QuantityStartsAtOneAndNotifiesOnlyAChange()
        {
            OrderData data = new OrderData();
            List<string> changed = new List<string>();
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("1", data.btn_ShowQty);
            data.btn_ShowQty = "1";
            data.btn_ShowQty = "25";
            data.btn_ShowQty = "25";
            data.btn_Fontsize = 13;
            data.btn_Fontsize = 16;

            Assert.Equal(new[] { "btn_ShowQty", "btn_Fontsize" }, changed);
            Assert.Equal("25", data.btn_ShowQty);
        }
    }
}
