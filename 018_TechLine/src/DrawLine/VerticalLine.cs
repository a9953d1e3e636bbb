/*
 * Draws a vertical line at the start point's X, spanning from Y 0 to the given height. Both drag
 * and redraw discard the old geometry and build a new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class VerticalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_height = height;
            PathFigureCollection PathCollection = new PathFigureCollection();
            PathFigure pFigure = new PathFigure();

            pFigure.StartPoint = startPoint;
            // The figure goes up from the start to Y 0, then down to Y height, so the start's Y
            // does not change the line's extent.
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X, 0), true));
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X, height), true));

            PathCollection.Add(pFigure);

            return PathCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, LinePath line)
        {
            PathGeometry data = new PathGeometry();
            drawPath.Data = data;
            // Width and height come from the passed line object rather than from this instance's
            // fields.
            data.Figures = TC_createCustLine(movePoint, line.m_width, line.m_height, m_length);
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            PathGeometry data = new PathGeometry();
            drawPath.Data = data;
            data.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
