/*
 * Draws a fan of straight rays from a start point into the area to its right, scaled by width.
 * TC_createCustLine builds the rays. TC_dragMove shifts the finished fan through the render
 * transform so its start sits under the pointer. TC_reDrawPath rebuilds the geometry at a new
 * start point and width.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace TechLine.DrawLine
{
    class GannLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;
            PathFigureCollection pathFigureCollection = new PathFigureCollection();

            PathFigure path = new PathFigure();
            path.StartPoint = startPoint;
            path.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));//從原點向右1格
            
            //方型的中心為起點
            for (int j = 0; j < 3; j++)
            {
                int Scale = j;
                // size = width*2^j/6, so width 90 gives 15, 30 and 60. Each pass draws rays from
                // the start to (X+size, Y±width) and to (X+width, Y±size). Each pair opens with an
                // unstroked move, so no line joins it to the previous ray.
                double size = m_width*(15.0 /2.0 * Math.Pow(2.0, Scale) / 45.0);
                path.Segments.Add(new LineSegment(new Point(startPoint.X + size, startPoint.Y + m_width), false));//左上至右下 
                path.Segments.Add(new LineSegment(startPoint, true));//原點          
                path.Segments.Add(new LineSegment(new Point(startPoint.X + size, startPoint.Y - m_width), true));//左下至右上 
                path.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y + size), false));//上左至下右
                path.Segments.Add(new LineSegment(startPoint, true));
                path.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y - size), true));//上右至下左
            }

            // The last rays reach the 45° corners (X+width, Y±width). A vertical stroke then spans
            // Y+width to Y-width along the start's x.
            path.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y + m_width), false));
            path.Segments.Add(new LineSegment(startPoint, true));
            path.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y - m_width), true));
            path.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y + m_width), false));
            path.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y - m_width), true));
            
            pathFigureCollection.Add(path);
            return pathFigureCollection; //回傳
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, Components.Base.LinePath line)
        {
            Point StPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;

            // A pure translation built fresh each call, so the offset is measured from the
            // figure's own start point rather than added to the previous drag.
            Matrix matrix = new Matrix(1, 0, 0, 1, movePoint.X - StPoint.X, movePoint.Y - StPoint.Y);
 
            ((MatrixTransform)drawPath.RenderTransform).Matrix=matrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            // RenderTransform is not touched here, so any offset set by TC_dragMove still applies
            // to the rebuilt fan.
            PathGeometry path = new PathGeometry();

            drawPath.Data = path;
            path.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
