using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.DrawLine;

namespace TechLine.Controller
{
    /// <summary>
    /// One bar (or tick). Prices and greeks are scaled by 10^10; utcDate/utcTime are the feed's yyyyMMdd and
    /// HHmmss, Date/Time the bar's shown date (yyyyMMdd) and "HH:mm"; iOpenTime/iCloseTime its session.
    /// </summary>
    public struct KData
    {
        public int utcDate, utcTime, Date, iOpenTime, iCloseTime, UnchVolume, cellsX, cellsUP;
        public string Time, Title;
        public long Open, High, Low, Close, Volume, todayVolume;
        public long ImpVol, VIX, VIX1, VIX2, BIV, SIV, Delta, Gamma, Vega, Theta, Rho, CallOI, CallVol, PutOI, PutVol;
        public long TAOPEN, TAHIGH, TALOW, TACLOSE, TAVOL, TATRADINGDATE;

        public KData Clone()
        {
            return this;
        }
    }

    /// <summary>A symbol's history request waiting for its turn (TimerOrderData).</summary>
    public class SymbolOrder
    {
        public string symbol, start_time, end_time;
        public int type;
    }

    public enum QuoteAPIJobType { SubQuote, UnsubQuote }

    /// <summary>A subscription (or its cancel) waiting for the shared one-chart-at-a-time queue (DoQuoteAPIJob).</summary>
    public class QuoteAPIJob
    {
        public QuoteAPIJobType JobType;
        public int DataType;
        public TCQuoteWrapperAPILib.DataParameters DataParameters;
    }

    /// <summary>Mouse modes of TC_DrawLineType: no drawing, the cross, and the free-hand tool of LineList.txt.</summary>
    public enum LineType { NoDrawLine = -1, HorLine = 0, CustomerLine = 8 }

    /// <summary>Container kinds (TC_ContainerType): the normal form, and the intraday trend chart.</summary>
    public static class ContainerBase
    {
        public const int FORM = 0;
    }

    public static class ContainerType
    {
        public const int OnlyWeekK = 2;
    }

    public enum KindInfoType { VolumeChart = 2 }

    /// <summary>What the containers and the hosts use of the chart controller.</summary>
    public interface MainControlInterface
    {
        string TC_Symbol { get; }
        string TC_SymbolName { get; set; }
        string TC_GroupName { get; }
        string TC_OrderMsg { get; }
        string TC_StatusChange { get; }
        string TC_ChangeSlider { get; }
        string TC_ZoomIn { get; }
        string TC_OrderBox_FindSymbol { get; }
        string TC_HashCode { get; set; }
        string TC_customFileName { get; set; }
        string TC_defaultTechline { get; set; }
        string TC_start_date_k { get; }
        int TC_day_count_minK { get; }
        int TC_defaultViews { get; }
        int TC_ViewsCount { get; set; }
        int TC_ViewBarIndex { get; }
        int TC_MouseIndex { get; }
        int TC_changeViews { get; }
        double TC_GetTickValue { get; }
        double TC_ShiftHeader { get; set; }
        double TC_ShiftBottom { get; set; }
        double TC_ScalseWidth { get; }
        bool TC_isLeftScalse { get; }
        Window TC_OwnerWindow { get; set; }
        UserControl TC_DragUserCtrl { get; set; }
        Dictionary<string, string> TC_MapCustSetting { get; }
        List<KData> TC_DataList_All { get; }
        BlockingCollection<int> TC_KeyRL { get; }
        dynamic TC_OrderContainer { get; set; }

        void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, string symbol2 = "");
        void TC_GetKData2(string symbol, string name);
        void TC_setOprate(int oprate, int num1, int num2);
        void TC_SetSlider(int shift, int views);
        void TC_ShowInfo(int idx);
        void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, System.Windows.Data.IValueConverter BindConvert = null);
        void TC_AddComponent(BaseControl tech);
        void TC_RemoveComponent(BaseControl tech);
        void TC_AddMainKBar(BaseControl tech);
        BaseControl TC_GetMainKBar(int row = 0);
        void TC_AddMainScale(BaseScale techScale);
        void TC_RemoveMainScale(BaseScale techScale);
        BaseScale TC_GetMainScale(int row);
        void TC_AddTechContainer(TechLineContainer techcontainer);
        void TC_SetTechData(BaseControl tech, bool refreshData);
        void TC_SetViewLimit(BaseControl tech, bool isRefresh);
        void TC_DrawChangeViews();
    }

    /// <summary>What the drawing tools use of the chart controller.</summary>
    public interface DrawControlInterface
    {
        int TC_DrawLineType { get; set; }
        int TC_DrawLineWidth { get; set; }
        SolidColorBrush TC_DrawLineColor { get; set; }
        BaseControl TC_DrawLineControl { get; set; }
        string TC_DrawType { get; }
        List<string> TC_LoadLineList();
        void TC_AddLineClass(int type, BaseDrawLine lineComponent);
        BaseDrawLine TC_DrawLineClass(int type);
        void TC_drawLineClear();
        void TC_drawLineReverse();
    }

    /// <summary>A chart component as its container sees it.</summary>
    public interface TechInterface
    {
        int TC_Container { get; set; }
    }

    /// <summary>A panel showing the live bar (RealTimeInfo).</summary>
    public interface RealTimeInterface
    {
        void TC_RealTimeData(KData data);
        void TC_Close();
    }

    /// <summary>The host of the chart rows (TechLineControl).</summary>
    public interface TechLineControlInterface
    {
        int iContainerType { get; }
        int GetMouseIdx { get; }
        void canvas_MouseEnter();
        void canvas_MouseLeave();
        void canvas_MouseMove();
    }

    /// <summary>The order panel of a chart (TechOrder2's OrderControl).</summary>
    public interface OrderControlInterface
    {
        void TC_NewPlaceOrder(int type, int side, string price, string symbol);
        void TC_addOrderContainer(UserControl container);
    }
}
