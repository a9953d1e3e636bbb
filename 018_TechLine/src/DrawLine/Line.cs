/*
 * Draws a straight segment between two points. It is created with zero length at the start point,
 * and its end follows the pointer until a redraw sets both ends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class Line : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            PathFigureCollection PathCollection = new PathFigureCollection();
            PathFigure pFigure = new PathFigure();        // 선분

            pFigure.StartPoint = startPoint;  // 시작점
            // The end equals the start, so nothing visible appears until the first drag replaces
            // this segment.
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));

            PathCollection.Add(pFigure);

            return PathCollection;
        }

        /// <summary>
        /// Only the first segment is swapped, so the start point stays fixed while the end tracks
        /// the pointer.
        /// </summary>
        public override void TC_dragMove(Point movePoint, Path drawPath, LinePath line)
        {
            ((PathGeometry)drawPath.Data).Figures[0].Segments[0] = new LineSegment(movePoint, true);
        }
        
        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Clear();

            ((PathGeometry)drawPath.Data).Figures[0].StartPoint = StPoint;
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(EndPoint, true));
        }
    }
}
