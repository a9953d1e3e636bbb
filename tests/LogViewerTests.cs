using System.Collections.Generic;
using LogViewer;
using Xunit;

namespace Tests
{
    public class LogViewerTests
    {
        [Fact]
        public void RowKeepsItsColumnsAndNotifiesEachChangeByName()
        {
            LogItem row = new LogItem("2024/01/02 09:30:00.000", "Info", "MainContent", "started");
            List<string> changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal(new[] { "2024/01/02 09:30:00.000", "Info", "MainContent", "started" }, new[] { row.Time, row.Type, row.Component, row.Message });
            row.Time = "t";
            row.Type = "Debug";
            row.Component = "c";
            row.Message = "m";

            Assert.Equal(new[] { "Time", "Type", "Component", "Message" }, changed);
            Assert.Equal(new[] { "t", "Debug", "c", "m" }, new[] { row.Time, row.Type, row.Component, row.Message });
        }
    }
}
