using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// The rows of a chart: a TechLineContainer per row, in the grid's rows 0, 2, 4 ... (the rows between
    /// stay empty, as the containers and the controller count rows in steps of 2), and the cross over them.
    /// The full chart (setMainControl type 0) restores the rows its controller counts; a simple chart gets
    /// its rows from simpleTechLine. The mouse over a row shows the bar under it (its info, and the cross in
    /// cross mode); the first row's chart width sets the bar width.
    /// </summary>
    public partial class TechLineControl : UserControl, TechLineControlInterface
    {
        private MultiMainControl mainControl;
        private int m_type;
        private int m_containerType;
        private int m_mouseIdx = -1;
        private bool m_mouseIn;
        private readonly TranslateTransform ttV = new TranslateTransform(), ttH = new TranslateTransform();
        private readonly List<string> messageGroups = new List<string>();
        private static readonly DependencyPropertyDescriptor labelVisibility = DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(Label));

        /// <summary>The folder the rows' saved indicators are read from ("" for the users folder).</summary>
        public string s_loadPath = "";

        public TechLineControl()
        {
            InitializeComponent();
            lineV.RenderTransform = ttV;
            lineH.RenderTransform = ttH;
        }

        /// <summary>0 the chart form; 1 rows without info headers; 2 the intraday trend.</summary>
        public int iContainerType { get { return m_containerType; } }

        /// <summary>The bar under the mouse, else the newest bar.</summary>
        public int GetMouseIdx
        {
            get { return m_mouseIdx >= 0 || mainControl == null ? m_mouseIdx : mainControl.TC_DataList_All.Count - 1; }
        }

        public int TC_GetRowCount { get { return Containers.Count; } }

        private List<TechLineContainer> Containers
        {
            get { return grid.Children.OfType<TechLineContainer>().OrderBy(c => c.rowIndex).ToList(); }
        }

        /// <summary>Takes the chart; type 0 builds the rows the chart counts, from their saved indicators.</summary>
        public void setMainControl(MultiMainControl mainCtrl, int type = 0)
        {
            mainControl = mainCtrl;
            m_type = type;
            mainControl.ttH = ttH;
            mainControl.TC_SetGlobalBinding(lineV, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor);
            mainControl.TC_SetGlobalBinding(lineH, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor);
            if (type == 0)
                for (int i = 0; i < mainControl.TC_TechLineRowCount; i++)
                    AddContainer().RestoreStatus(s_loadPath);
        }

        /// <summary>Builds a simple chart's rows: rows split by ';', a row's indicators by '`'.</summary>
        public void simpleTechLine(string techline_param, int containerType)
        {
            m_containerType = containerType;
            foreach (string row in techline_param.Split(';'))
            {
                TechLineContainer container = AddContainer();
                foreach (string line in row.Split('`'))
                    container.CreateTechLine(line);
            }
        }

        /// <summary>Adds a row below the others, counted by the chart: with its saved indicators, or empty.</summary>
        public void addRow(bool isRestore)
        {
            TechLineContainer container = AddContainer();
            mainControl.TC_TechLineRowCount++;
            if (isRestore)
                container.RestoreStatus(s_loadPath);
        }

        /// <summary>Saves each row's indicators under the chart's file name.</summary>
        public void saveTechRow(string spath)
        {
            foreach (TechLineContainer container in Containers)
            {
                container.customFileName = mainControl.TC_customFileName;
                container.SaveStatus(spath);
            }
        }

        /// <summary>Clears the rows from that grid row on; 0 clears them all and lets the chart go.</summary>
        public void TC_Clear(int fromRow)
        {
            foreach (TechLineContainer container in Containers.Where(c => c.rowIndex >= fromRow))
                ClearContainer(container);
            if (fromRow <= 0)
            {
                grid.RowDefinitions.Clear();
                foreach (string group in messageGroups)
                    Func.UnRegisterMessage(this, group);
                messageGroups.Clear();
                mainControl.ttH = null;
                mainControl = null;
            }
            else if (grid.RowDefinitions.Count > fromRow - 1)
                grid.RowDefinitions.RemoveRange(fromRow - 1, grid.RowDefinitions.Count - fromRow + 1);
        }

        /// <summary>Hears the positions ([x, y] on the first row) the chart sends there: the cross goes to them.</summary>
        public void regMessage(string group)
        {
            messageGroups.Add(group);
            Func.RegisterMessage(this, group);
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            List<double> pos = MsgData as List<double>;
            TechLineContainer first = Containers.FirstOrDefault();
            if (!m_mouseIn || pos == null || pos.Count < 2 || first == null || !messageGroups.Contains(Group as string))
                return;
            Point point = first.M_Charts.TranslatePoint(new Point(pos[0], pos[1]), crossCanvas);
            ttV.X = point.X;
            ttH.Y = point.Y;
            lineV.Visibility = lineH.Visibility = Visibility.Visible;
        }

        public void showInfoItem(bool isVisible)
        {
            foreach (TechLineContainer container in Containers)
                container.showInfoItem(isVisible);
        }

        public void SetCrossThickness(double thickness)
        {
            lineV.StrokeThickness = lineH.StrokeThickness = thickness;
        }

        #region Mouse over the rows
        public void canvas_MouseEnter()
        {
            m_mouseIn = true;
            if (mainControl != null)
                mainControl.TC_MOUSEIN = true;
        }

        public void canvas_MouseLeave()
        {
            m_mouseIn = false;
            m_mouseIdx = -1;
            lineV.Visibility = lineH.Visibility = Visibility.Collapsed;
            if (mainControl == null)
                return;
            mainControl.TC_MOUSEIN = false;
            if (mainControl.TC_DrawLineType <= 0 && mainControl.TC_DataList_All.Count > 0)
                mainControl.TC_ShowInfo(mainControl.TC_DataList_All.Count - 1);
        }

        /// <summary>The bar under the mouse shows its info (unless a line is drawn); cross mode puts the cross on it.</summary>
        public void canvas_MouseMove()
        {
            TechLineContainer first = Containers.FirstOrDefault();
            if (mainControl == null || first == null || mainControl.TC_BarWidth <= 0)
                return;
            int shift = Math.Max(0, Math.Min((int)(Mouse.GetPosition(first.M_Charts).X / mainControl.TC_BarWidth), mainControl.TC_ViewBarCount - 1));
            mainControl.m_mouseShift = shift;
            m_mouseIdx = mainControl.TC_ViewBarIndex + shift;
            if (mainControl.TC_DrawLineType <= 0 && m_mouseIdx < mainControl.TC_DataList_All.Count)
                mainControl.TC_ShowInfo(m_mouseIdx);
            if (mainControl.TC_DrawLineType == (int)LineType.HorLine && m_containerType != 2)
            {
                Point origin = first.M_Charts.TranslatePoint(new Point(0, 0), crossCanvas);
                ttV.X = origin.X + (shift + 0.5) * mainControl.TC_BarWidth;
                ttH.Y = Mouse.GetPosition(crossCanvas).Y;
                lineV.Visibility = lineH.Visibility = Visibility.Visible;
            }
            else if (m_containerType != 2)
                lineV.Visibility = lineH.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Rows
        private TechLineContainer AddContainer()
        {
            int row = grid.RowDefinitions.Count;
            if (row > 0)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
                row++;
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(row == 0 ? 3 : 1, GridUnitType.Star) });
            TechLineContainer container = new TechLineContainer { rowIndex = row, ttH = ttH };
            Grid.SetRow(container, row);
            grid.Children.Add(container);
            container.Init(mainControl, mainControl, this);
            container.SizeChanged += Container_SizeChanged;
            labelVisibility.AddValueChanged(container.M_Label, Row_LabelChanged);
            return container;
        }

        private void ClearContainer(TechLineContainer container)
        {
            container.SizeChanged -= Container_SizeChanged;
            labelVisibility.RemoveValueChanged(container.M_Label, Row_LabelChanged);
            container.TC_Clear();
            grid.Children.Remove(container);
        }

        /// <summary>The first row's chart width is the width the bars share; a row's new size is drawn again.</summary>
        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TechLineContainer container = (TechLineContainer)sender;
            if (mainControl == null)
                return;
            if (container.rowIndex == 0)
                mainControl.TC_SetScaleWidth(container.M_Charts.ActualWidth);
            mainControl.DrawTechs(false, true);
        }

        /// <summary>A row of the chart form (not the first) whose last indicator was closed goes.</summary>
        private void Row_LabelChanged(object sender, EventArgs e)
        {
            TechLineContainer container = Containers.FirstOrDefault(c => c.M_Label == sender);
            if (m_type != 0 || container == null || container.rowIndex == 0 || container.M_Label.Visibility != Visibility.Visible
                || container.M_Charts.Children.Count > 2)
                return;
            Dispatcher.BeginInvoke(new Action(() => RemoveRow(container)));
        }

        /// <summary>Takes a row out; the rows below move up, and the chart is told ("DeleteRow").</summary>
        private void RemoveRow(TechLineContainer container)
        {
            if (mainControl == null || !grid.Children.Contains(container))
                return;
            int row = container.rowIndex;
            ClearContainer(container);
            grid.RowDefinitions.RemoveRange(row - 1, 2);
            mainControl.TC_RemoveRow(row);
            foreach (TechLineContainer later in Containers.Where(c => c.rowIndex > row))
            {
                int old = later.rowIndex;
                later.rowIndex = old - 2;
                Grid.SetRow(later, later.rowIndex);
                foreach (BaseControl tech in later.M_Charts.Children.OfType<BaseControl>())
                {
                    tech.TC_row = later.rowIndex;
                    BaseScale scale = tech.TC_ScaleInterface as BaseScale;
                    if (scale != null)
                        scale.TC_row = later.rowIndex;
                    if (tech is KBar)
                        mainControl.TC_AddMainKBar(tech);
                }
                mainControl.mapScaleList.Remove(old);
                mainControl.TC_AddMainScale((BaseScale)later.background.TC_ScaleInterface);
            }
            Func.SendMessage(this, Define.MessageType.Command, "DeleteRow", mainControl.TC_StatusChange);
        }
        #endregion

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            lineV.Y2 = ActualHeight;
            lineH.X2 = ActualWidth;
        }
    }
}
