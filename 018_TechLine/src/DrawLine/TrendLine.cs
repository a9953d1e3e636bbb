/*
 * Draws a line of fixed half-length centred on a start point and turns it toward a second point by
 * rotating its render transform, never by moving its vertices. The length kept at creation is
 * reused when the line is redrawn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class TrendLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_length = length;

            PathFigureCollection PathCollection = new PathFigureCollection();
            PathFigure pFigure = new PathFigure();

            pFigure.StartPoint = startPoint;
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y), true));
            pFigure.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y), true));

            PathCollection.Add(pFigure);

            return PathCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, LinePath line)
        {
            Point CurrentStartPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;

            // Atan2 gives radians, while RotateAt takes degrees, hence the conversion. With the
            // pointer 10 right and 10 below the start, the angle is 45 degrees, and since screen Y
            // grows downward the line tilts down to the right.
            double dRad = Math.Atan2((movePoint.Y - CurrentStartPoint.Y), (movePoint.X - CurrentStartPoint.X));
            Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
            matrix.RotateAt(dRad * (180 / Math.PI), CurrentStartPoint.X, CurrentStartPoint.Y);

            ((MatrixTransform)drawPath.RenderTransform).Matrix = matrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            // Installing a new MatrixTransform makes sure the cast further down succeeds whatever
            // transform the path had before.
            MatrixTransform matrixTransform = new MatrixTransform();
            matrixTransform.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawPath.RenderTransform = matrixTransform;

            ((PathGeometry)drawPath.Data).Figures[0].StartPoint = StPoint;

            ((PathGeometry)drawPath.Data).Figures[0].Segments.Clear();
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point(StPoint.X - m_length, StPoint.Y), true));
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point(StPoint.X + m_length, StPoint.Y), true));

            double dRad = Math.Atan2((EndPoint.Y - StPoint.Y), (EndPoint.X - StPoint.X));
            Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
            matrix.RotateAt(dRad * (180 / Math.PI), StPoint.X, StPoint.Y);

            ((MatrixTransform)drawPath.RenderTransform).Matrix = matrix;
        }
    }
}
