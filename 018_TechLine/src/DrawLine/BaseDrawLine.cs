/*
 * Abstract base for the line tools. Each subclass builds its shape's figures at a start point,
 * updates the shown path during a drag, and rebuilds it from points. The stroke fields default to
 * aqua at thickness 1.
 */
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    public abstract class BaseDrawLine
    {
        public Brush m_Stroke = Brushes.Aqua;
        public double m_StrokeThickness = 1;
        public double m_width;
        public double m_height;
        public double m_length;

        public abstract PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length);
        public abstract void TC_dragMove(Point movePoint, Path drawPath, LinePath line);
        public abstract void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length); //重畫線段
    }
}
