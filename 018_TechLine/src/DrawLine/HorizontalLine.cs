/*
 * Draws a horizontal line through a start point that reaches two widths to each side. Dragging
 * moves it with a render transform rather than by changing its geometry, and redrawing rebuilds
 * the geometry at a new point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class HorizontalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;

            PathFigureCollection PathCollection = new PathFigureCollection();
            PathFigure pFigure = new PathFigure();

            pFigure.StartPoint = startPoint;
            // The figure runs from the start point left to x minus 2 times width, then right to x
            // plus 2 times width, so it covers four widths centred on the start.
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X + m_width * -2, startPoint.Y), true));
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X + m_width * 2, startPoint.Y), true));

            PathCollection.Add(pFigure);

            return PathCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, LinePath line)
        {
            // The offset is measured from the unchanged geometry's start, so the translation is
            // absolute for the whole drag. RenderTransform must already be a MatrixTransform.
            Point CurrentStartPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;

            // 상대 좌표
            Matrix matrix = new Matrix(1, 0, 0, 1, movePoint.X - CurrentStartPoint.X, movePoint.Y - CurrentStartPoint.Y);

            ((MatrixTransform)drawPath.RenderTransform).Matrix = matrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            PathGeometry data = new PathGeometry();
            drawPath.Data = data;
            data.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
