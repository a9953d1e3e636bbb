/*
 * Draws a set of horizontal levels at fixed ratios of a dragged vertical distance. Creation builds
 * seven flat figures, with the base line stored last. Dragging and redrawing measure the vertical
 * offset from the base line's Y and move the other six figures above and below it by 0.382, 0.618
 * and 1 times that offset. Every method indexes by this figure order: six levels first, then the
 * base.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class Golden : BaseDrawLine
    {
        /// <summary>
        /// Stores width and length in the shared fields that the later redraw reads. The length
        /// stored here, not the one passed to redraw, sets the right end of redrawn lines.
        /// </summary>
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;
            m_length = length;

            PathFigureCollection PathCollection = new PathFigureCollection();

            PathFigure PathFigure = new PathFigure();
            PathFigure.StartPoint = new Point(m_width * -1, startPoint.Y);
            PathFigure.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));

            // All six level figures start on the base line and only spread apart once a drag or
            // redraw gives them offsets.
            for (int i = 0; i < 6; ++i)
            {
                PathFigure SubPathFigure = new PathFigure();
                SubPathFigure.StartPoint = new Point(m_width * -1, startPoint.Y);
                SubPathFigure.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));
                PathCollection.Add(SubPathFigure);
            }

            PathCollection.Add(PathFigure);

            return PathCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, LinePath line)
        {
            Point CurrentStartPoint = ((PathGeometry)drawPath.Data).Figures.Last().StartPoint;
            PathFigureCollection PathCollection = ((PathGeometry)drawPath.Data).Figures;
            double diffY = movePoint.Y - CurrentStartPoint.Y;
            double updateY = 0;
            // Count - 1 skips the last figure, the base line. With base Y 100 and pointer Y 200,
            // diffY is 100, and the levels land at 138.2, 161.8, 200, 61.8, 38.2 and 0.
            for (int i = 0; i < PathCollection.Count - 1; ++i)
            {
                switch (i)
                {
                    case 0: updateY = diffY * 0.382; break;
                    case 1: updateY = diffY * 0.618; break;
                    case 2: updateY = diffY; break;
                    case 3: updateY = diffY * -0.382; break;
                    case 4: updateY = diffY * -0.618; break;
                    case 5: updateY = diffY * -1; break;
                }

                PathCollection[i].Segments.Clear();
                PathCollection[i].StartPoint = new Point(PathCollection[i].StartPoint.X, CurrentStartPoint.Y + updateY);
                PathCollection[i].Segments.Add(new LineSegment(new Point(m_width * 2, CurrentStartPoint.Y + updateY), true));
            }
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            m_width = width;
            PathFigureCollection PathCollection = ((PathGeometry)drawPath.Data).Figures;

            // Index 6 is the base line appended last at creation. It is reset to the new start Y
            // before the levels are measured from it.
            PathCollection[6].Segments.Clear();
            PathCollection[6].StartPoint = new Point(m_width * -1, StPoint.Y);
            PathCollection[6].Segments.Add(new LineSegment(new Point(m_length, StPoint.Y), true));

            double diffY = EndPoint.Y - StPoint.Y;
            double updateY = 0;
            for (int i = 0; i < PathCollection.Count - 1; ++i)
            {
                switch (i)
                {
                    case 0: updateY = diffY * 0.382; break;
                    case 1: updateY = diffY * 0.618; break;
                    case 2: updateY = diffY; break;
                    case 3: updateY = diffY * -0.382; break;
                    case 4: updateY = diffY * -0.618; break;
                    case 5: updateY = diffY * -1; break;
                }

                PathCollection[i].Segments.Clear();
                PathCollection[i].StartPoint = new Point(PathCollection[i].StartPoint.X, StPoint.Y + updateY);
                PathCollection[i].Segments.Add(new LineSegment(new Point(m_length, StPoint.Y + updateY), true));
            }
        }
    }
}
