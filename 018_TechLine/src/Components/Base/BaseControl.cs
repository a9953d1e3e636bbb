using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Controller;
using TechLine.DrawLine;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Base of every chart component of a row (the background, the foundation, the K bars, volume and
    /// the indicators). The component is a canvas over the row; it draws on Tech_Canvas, which follows
    /// its size. Bars come from the main control; values of chart type 0 are prices scaled by 10^10 and
    /// are mapped onto the row's scale (TC_scaleMax..TC_scaleMin, display units) like every other type.
    /// </summary>
    public class BaseControl : Canvas, TechInterface
    {
        public static class EnumStyle
        {
            /// <summary>The price chart type (row of K bars).</summary>
            public const int Chart = 0;
        }

        /// <summary>How far below the canvas a filled area is closed, so its bottom edge stays out of sight.</summary>
        public const double CanvasBoundOffset = 10;

        public Canvas Tech_Canvas = new Canvas();
        public Mutex m_quoteData = new Mutex();
        public MultiMainControl TC_mainCtrl;
        public ScaleInterface TC_ScaleInterface;
        public BaseProperty<bool> isShowPriceTag;

        public int TC_row;
        public int TC_Container { get; set; }
        public int ChartType;
        public int DecimalCnt;
        public string TC_TechName = "";
        public string TC_Title = "";
        public string TC_Period = "";

        /// <summary>The range of the component's own values in the visible bars (display units).</summary>
        public double TC_viewMax = double.MinValue, TC_viewMin = double.MaxValue;
        /// <summary>A floor the view range always reaches down to (0 for volumes); NaN when none.</summary>
        public double TC_scaleOldMin = double.NaN;
        /// <summary>The unit height of the last full draw, which the last-bar redraw reuses.</summary>
        public double TC_DrawDataUnitH;

        public BaseControl()
        {
            SetSizeBinding(Tech_Canvas);
            Children.Add(Tech_Canvas);
        }

        private void SetSizeBinding(FrameworkElement element)
        {
            element.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
            element.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });
        }

        public Canvas TC_Tech_Canvas { get { return Tech_Canvas; } }

        /// <summary>Only one component of this kind may be in a row.</summary>
        public virtual bool TC_IsOnlyOne { get { return false; } }

        #region Bars and view
        public int TotalBarCount { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_TotalBarCount; } }
        public int ViewBarIndex { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_ViewBarIndex; } }
        public int ViewBarCount { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_ViewBarCount; } }
        public double BarWidth { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_BarWidth; } }
        public double BarGap { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_BarGap; } }
        public int TimeType { get { return TC_mainCtrl.TC_TimeType; } }

        public double TC_scaleMax { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_GetScaleMax(TC_row); } }
        public double TC_scaleMin { get { return TC_mainCtrl == null ? 0 : TC_mainCtrl.TC_GetScaleMin(TC_row); } }

        /// <summary>Pixels per display unit of the row's scale; 0 before layout or without a range.</summary>
        public double UnitHeight
        {
            get
            {
                double range = TC_scaleMax - TC_scaleMin;
                return range > 0 && ActualHeight > 0 ? ActualHeight / range : 0;
            }
        }

        public KData GetBarData(int idx)
        {
            return TC_mainCtrl.TC_DataList_All[idx];
        }

        /// <summary>The newest bar, or the one `back` bars before it.</summary>
        public KData GetLastBarData(int back = 0)
        {
            List<KData> bars = TC_mainCtrl.TC_DataList_All;
            return bars[bars.Count - 1 - back];
        }

        /// <summary>Y of a value (a price scaled by 10^10 for chart type 0) on the row's scale.</summary>
        public double GetTechLineY(double value, double unitHeight)
        {
            double v = ChartType == EnumStyle.Chart ? value / 10000000000.0 : value;
            return (TC_scaleMax - v) * unitHeight;
        }

        /// <summary>A value shown as the chart type shows it (a price of type 0 in the symbol's format).</summary>
        public string TransValueFormat(double value)
        {
            return TC_mainCtrl.TC_ValueFormat(value, ChartType, DecimalCnt);
        }

        /// <summary>
        /// Sets (or, with append, widens) the view range from the values of the visible bars. Element j of
        /// the list belongs to bar j + offset; NaN elements are skipped. Type 0 values are prices scaled by
        /// 10^10.
        /// </summary>
        public void setDataLimit(List<double> list, int type, bool append = false, int offset = 0)
        {
            double max = double.MinValue, min = double.MaxValue;
            for (int i = ViewBarIndex, n = 0; n < ViewBarCount; i++, n++)
            {
                int j = i - offset;
                if (j < 0 || j >= list.Count || double.IsNaN(list[j]) || double.IsInfinity(list[j]))
                    continue;
                double v = type == EnumStyle.Chart ? list[j] / 10000000000.0 : list[j];
                if (v > max) max = v;
                if (v < min) min = v;
            }
            if (append)
            {
                TC_viewMax = Math.Max(TC_viewMax, max);
                TC_viewMin = Math.Min(TC_viewMin, min);
            }
            else
            {
                TC_viewMax = max;
                TC_viewMin = min;
            }
            if (!double.IsNaN(TC_scaleOldMin) && TC_viewMax >= TC_viewMin)
                TC_viewMin = Math.Min(TC_viewMin, TC_scaleOldMin);
        }
        #endregion

        #region Main control, settings and date info
        public virtual void SetMainControl(MainControlInterface main)
        {
            TC_mainCtrl = main as MultiMainControl;
        }

        /// <summary>A setting shared by the charts of one binding name, created with the default on first use.</summary>
        public object GetGlobalProperty(GlobalSettingType type, string key, object defaultValue)
        {
            return TC_mainCtrl.TC_getGlobalBinding(type, key, defaultValue.ToString());
        }

        public void SetGlobalBinding(FrameworkElement element, DependencyProperty property, GlobalSettingKey key)
        {
            TC_mainCtrl.TC_SetGlobalBinding(element, property, key);
        }

        /// <summary>Shows a bar's date and time in the row's date items (the main K bar's header).</summary>
        public void setDateInfo(string date, string time)
        {
            BaseControl main = TC_mainCtrl == null ? null : TC_mainCtrl.TC_GetMainKBar(TC_row);
            if (main != null && main != this)
                main.setDateInfo(date, time);
            else if (dateItems.Count > 1)
            {
                dateItems[0].C0 = date == "" ? "" : TC_mainCtrl.TC_GetTimeFormat(date, 1);
                dateItems[1].C0 = time;
            }
        }

        private readonly List<InfoItem> dateItems = new List<InfoItem>();

        /// <summary>The two items (date, time) that setDateInfo fills.</summary>
        public List<InfoItem> getDateInfoItem(int type)
        {
            if (dateItems.Count == 0)
            {
                dateItems.Add(new InfoItem());
                dateItems.Add(new InfoItem());
            }
            return dateItems;
        }

        /// <summary>A setting change redraws the component only once bars are shown.</summary>
        public bool IsReDrawChart()
        {
            return TC_mainCtrl != null && TotalBarCount > 0;
        }
        #endregion

        #region Drawing tools
        public SolidColorBrush DrawLineColor { get { return TC_mainCtrl.TC_DrawLineColor; } }
        public int DrawLineWidth { get { return TC_mainCtrl.TC_DrawLineWidth; } }
        public int DrawLineType { get { return TC_mainCtrl.TC_DrawLineType; } }

        public BaseDrawLine GetDrawLineClass(int type)
        {
            return TC_mainCtrl.TC_DrawLineClass(type);
        }
        #endregion

        #region Component members
        public virtual void TC_ClearView() { }
        public virtual void TC_ShowInfo(int idx) { }
        public virtual void TC_RedrawLastBar() { }
        public virtual void TC_DrawTech() { }
        public virtual void TC_SetComponent(string param) { }
        public virtual string TC_GetParameter() { return ""; }
        public virtual void TC_SetTechData(bool refreshData) { }
        public virtual void TC_SetRealTimeData(bool isAdd = false) { }
        public virtual List<ParamControl> TC_ShowSettingItem() { return null; }
        public virtual List<InfoItem> TC_GetInfoItemList() { return null; }
        public virtual string TC_GetInfo(int idx) { return ""; }
        public virtual void TC_ColorChanged() { }
        public virtual bool TC_TechLineOnLine(int idx, Point P) { return false; }

        public virtual void TC_Close()
        {
            TC_mainCtrl = null;
        }
        #endregion

        #region Setting rows (BaseSetting)
        /// <summary>A colour row for a path's stroke (which 0) or fill (which 1).</summary>
        public static ParamControl SettingBindingColor(Path path, string title, int which = 0)
        {
            Binding binding = new Binding(which == 1 ? "Fill" : "Stroke") { Source = path, Mode = BindingMode.TwoWay, Converter = new BrushToColorValueConverter() };
            return new ParamControl { type = 2, Title = title, bindObj = binding };
        }

        public static ParamControl SettingBindingInteger(BaseProperty<int> property, string title, int min = 1, int max = int.MaxValue)
        {
            Binding binding = new Binding("Value") { Source = property, Mode = BindingMode.TwoWay };
            return new ParamControl { type = 6, Title = title, bindObj = binding, bindValMin = min, bindValMax = max };
        }

        public static ParamControl SettingBindingBoolean(BaseProperty<bool> property, string title)
        {
            Binding binding = new Binding("Value") { Source = property, Mode = BindingMode.TwoWay };
            return new ParamControl { type = 4, Title = title, bindObj = binding };
        }

        public static ParamControl SettingBindingStrokeThickness(Path path, string title, int max)
        {
            Binding binding = new Binding("StrokeThickness") { Source = path, Mode = BindingMode.TwoWay };
            return new ParamControl { type = 5, Title = title, bindObj = binding, bindValMax = max };
        }

        /// <summary>A row that only shows its title.</summary>
        public static ParamControl SettingLabelString(string title)
        {
            return new ParamControl { Title = title };
        }
        #endregion
    }
}
