/*
 * Freehand drawing. The figure starts as a zero-length segment at the start point, and each
 * TC_dragMove call appends a stroked segment to the pointer position, so the path gains one point
 * per move.
 */
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace TechLine.DrawLine
{
    class DrawPath : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            PathFigureCollection pathFigureCollection = new PathFigureCollection();

            PathFigure path = new PathFigure();
            path.StartPoint = startPoint;
            path.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));

            pathFigureCollection.Add(path);
            return pathFigureCollection; //回傳
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, Components.Base.LinePath line)
        {
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(movePoint, true));
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            // A fresh geometry holding only StPoint replaces Data, so every point appended by
            // TC_dragMove is dropped.
            PathGeometry path = new PathGeometry();

            drawPath.Data = path;
            path.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
