/*
 * Holds two chart helpers. LimitItem is a marker showing a value in green with one image for type
 * 1, or red with another otherwise; drawRighArrow and drawLeftArrow choose which of two image
 * copies shows and push the panel out past the text to the right or left, and SizeChanged redoes
 * that margin when the text width changes. LinePath is one user-drawn line on a chart row:
 * creatCustLine fixes the start from a click, mouseMove drags through the line class, finishDraw
 * fixes the end, and reDrawPath maps stored prices and bars back to pixels. Endpoints are kept as
 * prices and as bar indices re-found by bar date and time, so a line follows changes of scale and
 * data; saveStatus writes them out and RestorePath rebuilds the geometry from them.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using I4Framework;
using QuasaVan;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using System.Reflection;
using TechLine.Controller;
using TechLine.DrawLine;

namespace TechLine.Components.Base
{
    public partial class LimitItem : UserControl
    {
        public Path drawRArrow = new Path();
        public Path drawLArrow = new Path();

        /// <summary>
        /// Current side: 0 until an arrow method runs, 1 after drawRighArrow, 2 after
        /// drawLeftArrow.
        /// </summary>
        private int m_iDirect;
        /// <summary>
        /// Text width at the last margin update, so SizeChanged acts only on width changes.
        /// </summary>
        private double m_dOldWidth;

        /// <summary>
        ///  Constructor
        ///  [Konstrukteur]
        /// </summary>
        /// <param name="itype">1 = buy, otherwise sell</param>
        public LimitItem(int itype)
        {
            InitializeComponent();

            // Read right after InitializeComponent, before layout, so the first measured width
            // counts as a change.
            m_dOldWidth = text_value.ActualWidth;
            this.SizeChanged += new SizeChangedEventHandler(LimitItem_SizeChanged);

            //Buy
            if (itype == 1)
            {
                // Both images get the same picture; the arrow methods only choose which one is
                // visible.
                text_value.Foreground = Brushes.Green;
                Limit_Img.Source = Func.GetBitmapImage(this, "position_b.png");
                Limit_Img2.Source = Func.GetBitmapImage(this, "position_b.png");
            }
            //Sell
            else
            {
                text_value.Foreground = Brushes.Red;
                Limit_Img.Source = Func.GetBitmapImage(this, "position_t.png");
                Limit_Img2.Source = Func.GetBitmapImage(this, "position_t.png");
            }
        }

        /// <summary>
        ///  [SizeChanged]
        /// </summary>
        private void LimitItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a change in text width matters, because the margin is derived from it.
            if (m_dOldWidth == text_value.ActualWidth)
                return;

            m_dOldWidth = text_value.ActualWidth;

            //buy
            if (m_iDirect == 1)
            {
                Limit_Img.Visibility = Visibility.Visible;
                Limit_Img2.Visibility = Visibility.Collapsed;
                // A right margin of -(8 + text width) lets the panel reach past the control's
                // right edge by that much.
                panel.Margin = new Thickness(0, 0, -8 - text_value.ActualWidth, 0);
            }
            //Sell
            else if (m_iDirect == 2)
            {
                Limit_Img.Visibility = Visibility.Collapsed;
                Limit_Img2.Visibility = Visibility.Visible;
                // The mirror case: the panel reaches past the left edge.
                panel.Margin = new Thickness(-8 - text_value.ActualWidth, 0, 0, 0);
            }
        }

        /// <summary>
        /// [Create Arrow]
        /// </summary>
        private void creatArrow()
        {
            drawRighArrow();
        }

        /// <summary>
        /// [draw Righ Arrow]
        /// </summary>
        public void drawRighArrow()
        {
            // Calls after the first are no-ops; SizeChanged keeps the margin current from then on.
            if (m_iDirect == 1)
            {
                return;
            }
            Limit_Img.Visibility = Visibility.Visible;
            Limit_Img2.Visibility = Visibility.Collapsed;
            panel.Margin = new Thickness(0, 0, -8 - text_value.ActualWidth, 0);
            m_iDirect = 1;
        }

        /// <summary>
        /// [drawLeft Arrow]
        /// </summary>
        public void drawLeftArrow()
        {
            // Same guard as drawRighArrow, for side 2.
            if (m_iDirect == 2)
            {
                return;
            }
            Limit_Img.Visibility = Visibility.Collapsed;
            Limit_Img2.Visibility = Visibility.Visible;
            panel.Margin = new Thickness(-8 - text_value.ActualWidth, 0, 0, 0);
            m_iDirect = 2;
        }
    }
}

namespace TechLine.Components.Base
{
    public class LinePath
    {
        #region variable

        /// <summary>
        /// m_stkid is the main control's symbol at creation; m_name is the parent's ToString text,
        /// written by saveStatus.
        /// </summary>
        public string m_stkid, m_name;
        /// <summary>
        /// m_type is the parent's time type; m_lineType picks the line class, and 6 makes
        /// reDrawPath draw a horizontal line from the left edge.
        /// </summary>
        public int m_type, m_lineType, m_lineWidth;
        public int m_row;
        /// <summary>
        /// Bar indices into TC_DataList_All, re-found from the stored date and time whenever the
        /// data count changes.
        /// </summary>
        public int m_stIndex, m_endIndex;
        /// <summary>
        /// Prices at the two ends, taken from pixel y and the scale at draw time.
        /// </summary>
        public double m_stPrice, m_endPrice;
        /// <summary>
        /// Horizontal pixel offsets of each end from the left edge of its bar.
        /// </summary>
        public double m_offsetX1, m_offsetX2;
        public double m_width, m_height;
        public double m_max, m_min;
        /// <summary>
        /// Diagonal of the primary screen in pixels, passed to the line class along with the canvas
        /// size.
        /// </summary>
        public double m_length;
        private BaseControl m_parent;
        public System.Windows.Point startPoint, endPoint;
        public SolidColorBrush m_lineColor;

        public Path drawPath;
        private BaseDrawLine drawLine;
        public MultiMainControl mainCtrl;

        /// <summary>
        /// Shared by every LinePath and read from the global DrawLineColor setting by the first
        /// constructor only.
        /// </summary>
        private static BaseProperty<Brush> m_drawLineBrush;

        #endregion

        #region proparty

        public BaseControl TC_parent  //BaseControl
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Stroke and StrokeThickness pass straight through to drawPath.
        /// </summary>
        public Brush Stroke
        {
            get { return drawPath.Stroke; }
            set { drawPath.Stroke = value; }
        }

        public double StrokeThickness
        {
            get { return drawPath.StrokeThickness; }
            set { drawPath.StrokeThickness = value; }
        }

        /// <summary>
        /// Date and time of the bar at each end; together they identify the bars when the indices
        /// are rebuilt.
        /// </summary>
        public string StartTime{ get; set; }
        public int StartDate { get; set; }

        public string EndTime{ get; set; }
        public int EndDate { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LinePath(BaseControl bctrl, MultiMainControl main)
        {
            m_parent = bctrl;
            m_name = bctrl.ToString();
            mainCtrl = main;

            if (m_drawLineBrush == null)
            {
                m_drawLineBrush = mainCtrl.TC_getGlobalBinding(GlobalSettingType.BrushProperty,
                    GlobalSettingKey.DrawLineColor.ToString(), "Transparent") as BaseProperty<Brush>;
            }

            drawPath = new Path();
            // A global colour other than Brushes.Transparent, compared by reference, overrides the
            // parent's own line colour.
            if (m_drawLineBrush.Value != Brushes.Transparent)
            {
                drawPath.Stroke = m_drawLineBrush.Value;
            }
            else
            {
                drawPath.Stroke = bctrl.DrawLineColor;
            }

            drawPath.StrokeThickness = bctrl.DrawLineWidth;
            m_lineType = bctrl.DrawLineType;

            // Uses Width and Height, not the actual sizes; reDrawPath refreshes them together with
            // the scale.
            m_width = bctrl.Tech_Canvas.Width;
            m_height = bctrl.Tech_Canvas.Height;
            m_length = Math.Sqrt(Math.Pow(SystemParameters.PrimaryScreenWidth, 2) + Math.Pow(SystemParameters.PrimaryScreenHeight, 2));

            // Scale limits at creation turn the click y into a price in creatCustLine.
            m_max = bctrl.TC_scaleMax;
            m_min = bctrl.TC_scaleMin;

            m_stkid = mainCtrl.TC_Symbol;
            m_type = bctrl.TimeType;
            m_row = bctrl.TC_row;
        }

        public bool RestorePath()
        {
            Point enPt = new Point(), stPt = new Point();

            try
            {
                int rIndx = 0;
                // Allidx starts at 0, so the first call with data scans, and later calls rescan
                // only when the bar count changed. The loop stops early only once both indices are
                // non-zero; a bar not found leaves its index at 0.
                if (Allidx != mainCtrl.TC_DataList_All.Count())
                {
                    m_stIndex = 0;
                    m_endIndex = 0;
                    Allidx = mainCtrl.TC_DataList_All.Count();

                    foreach (KData k1 in mainCtrl.TC_DataList_All)
                    {
                        if (k1.Date == StartDate && k1.Time == StartTime)
                        {
                            m_stIndex = rIndx;
                        }

                        if (k1.Date == EndDate && k1.Time == EndTime)
                        {
                            m_endIndex = rIndx;
                        }
                        if (m_stIndex != 0 && m_endIndex != 0)
                        {
                            break;
                        }

                        rIndx++;
                    }
                }
                
                //X
                enPt.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                // Here enPt holds the start index and price and stPt the end; only enPt goes to
                // TC_createCustLine.
                stPt.X = (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                //Y
                enPt.Y = (m_height) / (m_max - m_min) * (m_max - m_stPrice); //mPrice
                stPt.Y = (m_height) / (m_max - m_min) * (m_max - m_endPrice); //rPrice

                // mapLine maps a line type to a dotted name whose first segment is the assembly
                // and whole text is the type name; it is loaded when empty.
                if (mainCtrl.mapLine.Count == 0)
                {
                    mainCtrl.GetmapLine();
                }
                if (mainCtrl.TC_DrawLineClass(m_lineType) == null)
                {
                    if (mainCtrl.mapLine.ContainsKey(m_lineType))
                    {
                        string[] tt = mainCtrl.mapLine[m_lineType].Split('.');
                        Assembly assembly = Assembly.Load(tt[0]);
                        Type t = null;
                        string all_path = tt[0];

                        // The loop rebuilds the same dotted text, so the full name is looked up in
                        // that assembly.
                        for (int i = 1; i < tt.Length; i++)
                        {
                            all_path = all_path + "." + tt[i];
                        }
                        t = assembly.GetType(all_path);
                        if (t == null)
                        {
                            return false;
                        }

                        // A type that is not a BaseDrawLine casts to null and is not registered.
                        BaseDrawLine d = Activator.CreateInstance(t) as BaseDrawLine;
                        if (d != null)
                        {
                            mainCtrl.TC_AddLineClass(m_lineType, d);
                        }
                        mainCtrl.TC_DrawLineWidth = 2;
                    }
                }

                // An identity transform resets any earlier transform on the path before new
                // geometry is set.
                MatrixTransform myMatrixTransform = new MatrixTransform();
                myMatrixTransform.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
                drawPath.RenderTransform = myMatrixTransform;

                drawLine = m_parent.GetDrawLineClass(m_lineType);
                PathGeometry myPathGeometry = new PathGeometry();
                
                myPathGeometry.Figures = drawLine.TC_createCustLine(enPt, m_width, m_height, m_length);

                drawPath.Data = myPathGeometry;

                // reDrawPath then recomputes both ends from the parent's current size and scale
                // before the line is registered.
                reDrawPath();
                mainCtrl.TC_AddCustomLine(this);
               
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        public bool SaveFileLine()
        {
            return true;
        }

        /// <summary>
        /// [Create a Custom Line]
        /// </summary>
        public bool creatCustLine(Point stPoint)
        {
            try
            {
                // No bars means no index to anchor to, so nothing is created.
                if (mainCtrl.TC_DataList_All == null || mainCtrl.TC_DataList_All.Count == 0)
                {
                    return false;
                }

                startPoint = stPoint;
                // y to price, the inverse of reDrawPath's mapping: y 100 with height 400 and
                // limits 90 to 110 gives 110 - 0.05*100 = 105.
                m_stPrice =  m_max - (m_max - m_min) / m_height * startPoint.Y;

                // Bar under the click, clamped to the last bar; BarWidth 8, ViewBarIndex 100 and x
                // 37 give bar 104.
                m_stIndex = (int)(startPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;

                if (m_stIndex >= mainCtrl.TC_DataList_All.Count)
                {
                    m_stIndex = mainCtrl.TC_DataList_All.Count - 1;
                }

                // The point snaps to the bar centre, 4*8 + 4 = 36 in that example, so the offset
                // stored next is half a bar.
                startPoint.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                m_offsetX1 = startPoint.X - (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth;

                // Date and time are kept so the index can be found again after the data list
                // changes.
                StartDate = mainCtrl.TC_DataList_All[m_stIndex].Date;
                StartTime = mainCtrl.TC_DataList_All[m_stIndex].Time;

                MatrixTransform myMatrixTransform = new MatrixTransform();
                myMatrixTransform.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
                drawPath.RenderTransform = myMatrixTransform;

                // drawLine stays set for mouseMove and reDrawPath.
                drawLine = m_parent.GetDrawLineClass(m_lineType);
                PathGeometry myPathGeometry = new PathGeometry();
                myPathGeometry.Figures = drawLine.TC_createCustLine(startPoint, m_width, m_height, m_length);
                drawPath.Data = myPathGeometry;

                Func.SystemLogger(Define.LogStatus.XML, this, "creatCustLine " + StartDate + " " + StartTime + " :" + m_stIndex); //Logger
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// [Move Custom Line]
        /// </summary>
        /// <param name="mPoint"></param>
        public void mouseMove(Point mPoint)
        {
            // Dragging does nothing until creatCustLine or RestorePath has set drawLine.
            if (drawLine != null)
            {
                // The pointer snaps to a bar centre like the start point; the line class also
                // receives this LinePath.
                int mX = (int)(mPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;

                if (mX >= mainCtrl.TC_DataList_All.Count)
                {
                    mX = mainCtrl.TC_DataList_All.Count - 1;
                }

                mPoint.X = (mX - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;

                drawLine.TC_dragMove(mPoint, drawPath, this);
            }
        }

        public void finishDraw(Point ePoint)
        {
            try
            {
                endPoint = ePoint;
                // End price from y as in creatCustLine; unlike the start, the end x is not snapped
                // to a bar centre.
                m_endPrice = m_max - (m_max - m_min) / m_height * endPoint.Y;

                m_endIndex = (int)(endPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;
                // The offset is taken from the index before the clamp below.
                m_offsetX2 = endPoint.X - (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth;

                if (m_endIndex >= mainCtrl.TC_DataList_All.Count)
                {
                    m_endIndex = mainCtrl.TC_DataList_All.Count - 1;
                }

                // reDrawPath and RestorePath use this date and time to find m_endIndex again.
                EndDate = mainCtrl.TC_DataList_All[m_endIndex].Date;
                EndTime = mainCtrl.TC_DataList_All[m_endIndex].Time;

                Func.SystemLogger(Define.LogStatus.XML, this, "Finish End " + EndDate + " " + EndTime + " :" + m_endIndex);   //Logger
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// [Redraw the Custom Line]
        /// </summary>
        public void reDrawPath()
        {
            try
            {
                // Size and scale are re-read on each call, so after a rescale the line moves to
                // keep its prices.
                m_width = m_parent.Tech_Canvas.Width;
                m_height = m_parent.Tech_Canvas.Height;
                m_max = m_parent.TC_scaleMax;
                m_min = m_parent.TC_scaleMin;

                int rIndx = 0;
                if (Allidx != mainCtrl.TC_DataList_All.Count())
                {
                    m_stIndex = 0;
                    m_endIndex = 0;
                    Allidx = mainCtrl.TC_DataList_All.Count();
                    foreach (KData k1 in mainCtrl.TC_DataList_All)
                    {
                        if (k1.Date == StartDate && k1.Time == StartTime)
                        {
                            m_stIndex = rIndx;
                        }

                        if (k1.Date == EndDate && k1.Time == EndTime)
                        {
                            m_endIndex = rIndx;
                        }
                        if (m_stIndex != 0 && m_endIndex != 0)
                        {
                            break;
                        }

                        rIndx++;
                    }
                }

                Point stPt = new Point(), enPt = new Point();

                // Line type 6 runs horizontally from x 0 at the start price to the end bar; the
                // end price is not used.
                if (m_lineType == 6)
                {
                    stPt.X = 0;
                    enPt.X = (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                    stPt.Y = (m_height) / (m_max - m_min) * (m_max - m_stPrice);
                    enPt.Y = stPt.Y; //rPrice
                }
                else
                {
                    //X
                    stPt.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                    enPt.X = (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
                    //Y
                    stPt.Y = (m_height) / (m_max - m_min) * (m_max - m_stPrice); //mPrice
                    enPt.Y = (m_height) / (m_max - m_min) * (m_max - m_endPrice); //rPrice
                }

                if (drawLine != null)
                {
                    // The line class receives the previous startPoint next to the new ends;
                    // startPoint is updated only afterwards.
                    drawLine.TC_reDrawPath(drawPath, startPoint, stPt, enPt, m_width, m_height, m_length);
                }
                startPoint = stPt;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        public string saveStatus()
        {
            // Seventeen comma-separated fields in fixed order: row, line type, start x and y,
            // start price, start offset, end price, end offset, both indices, stroke, thickness,
            // name, start date, start time, end date, end time. Numbers use the current culture
            // and the stroke is written through its ToString.
            return String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16}",
                                m_row, m_lineType, startPoint.X, startPoint.Y, m_stPrice, m_offsetX1,
                                m_endPrice, m_offsetX2, m_stIndex, m_endIndex, drawPath.Stroke,
                                drawPath.StrokeThickness, m_name, StartDate, StartTime, EndDate, EndTime);
        }

        #endregion
        /// <summary>
        /// Bar count at the last index scan; 0 until the first scan.
        /// </summary>
        private int Allidx;
    }
}
