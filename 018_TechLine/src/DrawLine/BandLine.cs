/*
 * Builds a band of two parallel strokes and lets it be turned and reshaped. TC_createCustLine lays
 * the two strokes 50 units apart, centred on the start point. TC_dragMove rotates the whole shape
 * about its first figure's start point toward the pointer. TC_reDrawPath rebuilds that figure as
 * one long line through two points.
 */
using System;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace TechLine.DrawLine
{
    class BandLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_length = length;
            PathFigureCollection pathFigureCollection = new PathFigureCollection();

            PathFigure path = new PathFigure();
            path.StartPoint = startPoint;

            // With start (100,100) and length 30, this runs to x=70 and back to x=130 along y=100.
            // The pen then jumps without stroking to (70,150) and draws to (130,150).
            path.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y), true));
            path.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y), true));
            path.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y + 50), false));
            path.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y + 50), true));

            pathFigureCollection.Add(path);
            return pathFigureCollection; //回傳
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, Components.Base.LinePath line)
        {
            Point StPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;

            double tangent = Math.Atan2(movePoint.Y - StPoint.Y, movePoint.X - StPoint.X);

            Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
            // The matrix restarts from identity each call, so the new angle replaces the last one.
            // A pointer straight below the start gives atan2 = π/2, which is 90°, turning
            // clockwise on screen because WPF's y axis points down. Data must be a PathGeometry
            // and RenderTransform a MatrixTransform for these casts.
            matrix.RotateAt(tangent * 180 / Math.PI, StPoint.X, StPoint.Y);

            ((MatrixTransform)drawPath.RenderTransform).Matrix = matrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            #region 計算最大 最小 寬(資料走樣)

            // The new segments end at 2*End-Start and 2*Start-End. With Start (0,0) and End
            // (10,5), the line runs out to (20,10) and back across to (-20,-10). It replaces both
            // strokes made at creation.
            double abss = StPoint.X - EndPoint.X;
            double absc = StPoint.Y - EndPoint.Y;
            ((PathGeometry)drawPath.Data).Figures[0].StartPoint = StPoint;

            ((PathGeometry)drawPath.Data).Figures[0].Segments.Clear();

            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point((StPoint.X - (2 * abss)), (StPoint.Y - (2 * absc))), true));
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point((EndPoint.X + (2 * abss)), (EndPoint.Y + (2 * absc))), true));
            #endregion
        }
    }
}
