using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using TechLine.Components.Base;
using TechLine.Controller;
using TechLine.DrawLine;

namespace TechOrder2.OrderLine
{
    /// <summary>
    /// A line the chart trader draws on a chart's price row with the chart's drawing tools: setComponent
    /// puts the chart in the tool's drawing mode (the tool of LineList.txt with that class), on that row, in
    /// the given colour; the chart's next press and drag draws the line.
    /// </summary>
    public abstract class BaseOrderLine
    {
        private readonly string lineClass;

        protected BaseOrderLine(string lineClass)
        {
            this.lineClass = lineClass;
        }

        public void setComponent(BaseControl techline, MultiMainControl mainControl, Brush brush)
        {
            if (mainControl.mapLine.Count == 0)
                mainControl.GetmapLine();
            int type = mainControl.mapLine.Where(l => l.Value == lineClass).Select(l => l.Key).DefaultIfEmpty(-1).First();
            if (type < 0)
                return;
            if (mainControl.TC_DrawLineClass(type) == null)
            {
                Type tool = Assembly.Load(lineClass.Split('.')[0]).GetType(lineClass);
                if (tool == null)
                    return;
                mainControl.TC_AddLineClass(type, (BaseDrawLine)Activator.CreateInstance(tool));
            }
            SolidColorBrush color = brush as SolidColorBrush;
            if (color != null)
                mainControl.TC_DrawLineColor = color;
            mainControl.TC_DrawLineControl = techline;
            mainControl.TC_DrawLineType = type;
        }
    }

    /// <summary>A level line at a price (an order's price).</summary>
    public class OrderLine : BaseOrderLine
    {
        public OrderLine() : base("TechLine.DrawLine.HorizontalLine") { }
    }

    public class TrendLine : BaseOrderLine
    {
        public TrendLine() : base("TechLine.DrawLine.TrendLine") { }
    }

    /// <summary>The golden section levels between two prices.</summary>
    public class GoldenLine : BaseOrderLine
    {
        public GoldenLine() : base("TechLine.DrawLine.Golden") { }
    }
}
