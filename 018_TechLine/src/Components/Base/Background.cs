using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Controller;

namespace TechLine.Components.Base
{
    /// <summary>
    /// The bottom layer of a row: the chart background colour and the grid, a horizontal line at each tick
    /// of the row's scale (Background_Scale) and a vertical line at each label of the time scale.
    /// </summary>
    public class Background : BaseControl
    {
        private Path gridPath = new Path { StrokeThickness = 1, IsHitTestVisible = false, StrokeDashArray = new DoubleCollection { 2, 2 } };

        public Background()
        {
            Tech_Canvas.Children.Add(gridPath);
        }

        public override void TC_SetComponent(string param)
        {
            SetGlobalBinding(this, BackgroundProperty, GlobalSettingKey.ChartBackground);
            SetGlobalBinding(gridPath, Shape.StrokeProperty, GlobalSettingKey.GridLineColor);
        }

        public override void TC_DrawTech()
        {
            StreamGeometry grid = new StreamGeometry();
            int count = TC_ScaleInterface == null ? 0 : TC_ScaleInterface.TC_ScaleCount;
            double height = ActualHeight, width = ActualWidth;
            using (StreamGeometryContext ctx = grid.Open())
            {
                for (int i = 0; count > 1 && i < count; i++)
                {
                    double y = height - height / (count - 1) * i;
                    ctx.BeginFigure(new Point(0, y), false, false);
                    ctx.LineTo(new Point(width, y), true, false);
                }
                foreach (double x in TC_mainCtrl.TC_GetXPosList)
                {
                    ctx.BeginFigure(new Point(x, 0), false, false);
                    ctx.LineTo(new Point(x, height), true, false);
                }
            }
            gridPath.Data = grid;
        }

        public override void TC_ClearView()
        {
            gridPath.Data = null;
        }
    }

    /// <summary>
    /// The top layer of a row, which takes the mouse: with a drawing tool chosen (TC_DrawLineType above 0)
    /// a press starts a line (LinePath) where the mouse is, dragging shapes it and the release adds it to
    /// the main control's drawn lines; TC_putDrawLine puts back a line saved by TC_SaveDrawLine.
    /// </summary>
    public class Foundation : BaseControl
    {
        private LinePath drawing;

        public Foundation()
        {
            Background = Brushes.Transparent;
            MouseLeftButtonDown += Foundation_MouseLeftButtonDown;
            MouseMove += Foundation_MouseMove;
            MouseLeftButtonUp += Foundation_MouseLeftButtonUp;
        }

        /// <summary>Takes the chart's line command: a drawing tool (above 0) shows the pen, -1 the arrow.</summary>
        public void TC_LineCommand(int type)
        {
            if (type > 0)
                Cursor = Cursors.Pen;
            else if (type == -1)
                Cursor = Cursors.Arrow;
        }

        private void Foundation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int type = TC_mainCtrl == null ? -1 : TC_mainCtrl.TC_DrawLineType;
            if (type <= 0 || TC_mainCtrl.TC_DrawLineClass(type) == null)
                return;
            LinePath line = new LinePath(this, TC_mainCtrl);
            if (!line.creatCustLine(e.GetPosition(Tech_Canvas)))
                return;
            drawing = line;
            Tech_Canvas.Children.Add(line.drawPath);
            CaptureMouse();
            e.Handled = true;
        }

        private void Foundation_MouseMove(object sender, MouseEventArgs e)
        {
            if (drawing != null)
                drawing.mouseMove(e.GetPosition(Tech_Canvas));
        }

        private void Foundation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (drawing == null)
                return;
            LinePath line = drawing;
            drawing = null;
            ReleaseMouseCapture();
            line.finishDraw(e.GetPosition(Tech_Canvas));
            TC_mainCtrl.TC_DrawLineControl = this;
            TC_mainCtrl.TC_AddCustomLine(line);
        }

        /// <summary>Redraws the row's drawn lines on the current view.</summary>
        public override void TC_DrawTech()
        {
            if (TC_mainCtrl != null)
                TC_mainCtrl.TC_drawLineSlider(this, true);
        }

        /// <summary>Puts back one saved line: the 17 fields LinePath.saveStatus writes.</summary>
        public void TC_putDrawLine(string[] arr)
        {
            LinePath line = new LinePath(this, TC_mainCtrl);
            line.m_lineType = int.Parse(arr[1]);
            line.startPoint = new Point(double.Parse(arr[2]), double.Parse(arr[3]));
            line.m_stPrice = double.Parse(arr[4]);
            line.m_offsetX1 = double.Parse(arr[5]);
            line.m_endPrice = double.Parse(arr[6]);
            line.m_offsetX2 = double.Parse(arr[7]);
            line.m_stIndex = int.Parse(arr[8]);
            line.m_endIndex = int.Parse(arr[9]);
            line.Stroke = (Brush)new BrushConverter().ConvertFromString(arr[10]);
            line.StrokeThickness = double.Parse(arr[11]);
            line.StartDate = int.Parse(arr[13]);
            line.StartTime = arr[14];
            line.EndDate = int.Parse(arr[15]);
            line.EndTime = arr[16];
            Tech_Canvas.Children.Add(line.drawPath);
            TC_mainCtrl.TC_DrawLineControl = this;
            if (!line.RestorePath())
                Tech_Canvas.Children.Remove(line.drawPath);
        }
    }
}
