/*
 * Draws the chart's bar components and the time axis on WPF canvases. BarChart keeps three Paths
 * (flat, up, down) and rebuilds one StreamGeometry per colour on each draw, while each subclass
 * supplies the shape of one bar and picks its colour. KBar draws price bars with the
 * highest/lowest marks and the last-price tag; Volume and OptVol draw bars up from zero. A
 * component sets its view range in TC_SetTechData, widens it with live bars in TC_SetRealTimeData
 * and draws in TC_DrawTech, reading bars and shared settings through the main control. TimeScale
 * is a separate canvas that labels marked bars and shows the cursor bar's time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    /// <summary>Kinds of the settings shared by the charts of one binding name (TC_getGlobalBinding).</summary>
    public enum GlobalSettingType { IntegerProperty, BooleanProperty, BrushProperty, Color, BrushCustom, POHSOption }

    /// <summary>The chart settings; each name is the common property holding it as "type:value" (1 int, 3 bool, 4 brush).</summary>
    public enum GlobalSettingKey
    {
        /// <summary>
        /// Setting reads each member by its name (key.ToString()) as a column of the shared
        /// settings table, so renaming a member changes which column is read.
        /// </summary>
        UpColor, DnColor, ParColor, FlatColor, ChartUpColor, ChartDnColor, ChartBackground, ChartBackgroundColor, Background,
        ChartFontColor, ChartTitleColor, ChartBorderColor, GridLineColor, CrossLineColor, GlobalSetColor, DrawLineColor,
        KType, MinMax, LastPrice, TEXT_FORECOLOR, VOLUME_FORECOLOR, UP_FORECOLOR, DOWN_FORECOLOR, INDICATOR_TITLE_FORECOLOR
    }

    /// <summary>The value an option panel shows (OptGreeks' second parameter).</summary>
    public enum OptTechType { IV = 0, Delta = 1, Gamma = 2, Vega = 3, Theta = 4, Rho = 5, VIX = 6, VIX1 = 7, VIX2 = 8, OI = 9 }

    /// <summary>Scale kinds: a price scale (chart type 0) formats its values as the symbol's prices.</summary>
    public enum ScaleType { NumberValue = 0 }

    /// <summary>One bar of prices and volume an indicator keeps for itself.</summary>
    public class DataPoint
    {
        public double open, high, low, close, volume;
    }

    /// <summary>What a component needs of its value scale (BaseScale).</summary>
    public interface ScaleInterface
    {
        int TC_Decimal { get; set; }
        int TC_ScaleCount { get; }
        Visibility Visibility { get; set; }
        void TC_SetComponent(int type, string param);
        /// <summary>
        /// ReDrawChart calls this with the component's scale max and min and a count of 6.
        /// </summary>
        void TC_DrawScale(double max, double min, int count);
        /// <summary>
        /// KBar's drawLastPrice passes an empty dictionary when no last price is shown, otherwise
        /// the keys "value" and "color".
        /// </summary>
        void TC_DrawItem(Dictionary<string, string> param);
        void TC_ClearView();
        void TC_Close();
        void SetPathColorBinding(Path dPath);
        void SetPathTagBinding(Path dPath);
    }

    /// <summary>Shared drawing of the bar charts: one geometry per colour, filled and stroked in that colour.</summary>
    public abstract class BarChart : BaseControl
    {
        /// <summary>
        /// Bars of each colour share one Path, so a redraw builds three geometries instead of one
        /// shape per bar.
        /// </summary>
        protected Path upPath = new Path { StrokeThickness = 1 }, dnPath = new Path { StrokeThickness = 1 }, flatPath = new Path { StrokeThickness = 1 };

        protected BarChart()
        {
            // The paths ignore the mouse, so clicks reach the elements behind them. Adding flat,
            // then up, then down puts down bars on top where they overlap.
            upPath.IsHitTestVisible = dnPath.IsHitTestVisible = flatPath.IsHitTestVisible = false;
            Tech_Canvas.Children.Add(flatPath);
            Tech_Canvas.Children.Add(upPath);
            Tech_Canvas.Children.Add(dnPath);
        }

        protected static SolidColorBrush Brush(string text, SolidColorBrush otherwise)
        {
            // Text the BrushConverter cannot parse throws FormatException, and the given fallback
            // brush is used instead.
            try { return (SolidColorBrush)new BrushConverter().ConvertFromString(text); }
            catch (FormatException) { return otherwise; }
        }

        /// <summary>
        /// Fill and Stroke get the same brush, so candle bodies and wicks share one colour.
        /// </summary>
        protected void SetColors(SolidColorBrush flat, SolidColorBrush up, SolidColorBrush dn)
        {
            flatPath.Stroke = flatPath.Fill = flat;
            upPath.Stroke = upPath.Fill = up;
            dnPath.Stroke = dnPath.Fill = dn;
        }

        /// <summary>A shared setting's current value, or the default when the table has no such column.</summary>
        protected T Setting<T>(GlobalSettingKey key, T otherwise)
        {
            System.Data.DataTable table = TC_mainCtrl.TC_GlobalSetDB;
            // Reads row 0 of the settings table, so the table must hold at least one row. A
            // missing column or a value of another type gives the default; for example, KType
            // stored as a string falls back to 0.
            return table.Columns.Contains(key.ToString()) && table.Rows[0][key.ToString()] is T ? (T)table.Rows[0][key.ToString()] : otherwise;
        }

        /// <summary>Rebuilds the three geometries from the visible bars; draw(bar, x, unit, context of its colour).</summary>
        protected void DrawBars(Action<KData, double, double, StreamGeometryContext> draw, Func<KData, int> colorOf)
        {
            // The unit is stored so drawMinMax positions its texts with the same scale the bars
            // were drawn with.
            TC_DrawDataUnitH = UnitHeight;
            double unit = TC_DrawDataUnitH;
            StreamGeometry up = new StreamGeometry(), dn = new StreamGeometry(), flat = new StreamGeometry();
            // With no height (unit 0) or no bars, the paths still get empty geometries, which
            // erases the earlier drawing.
            if (unit > 0 && TotalBarCount > 0)
            {
                // A StreamGeometry's content is only final once its context is disposed, which the
                // using block does before the geometries are assigned.
                using (StreamGeometryContext upCtx = up.Open(), dnCtx = dn.Open(), flatCtx = flat.Open())
                {
                    // j counts screen slots and i counts bars. A negative i is skipped, but j
                    // still advances: with ViewBarIndex -3, the first three slots stay empty and
                    // bar 0 is drawn at 3 * BarWidth.
                    for (int i = ViewBarIndex, j = 0; j < ViewBarCount && i < TotalBarCount; i++, j++)
                    {
                        if (i < 0)
                            continue;
                        KData bar = GetBarData(i);
                        int color = colorOf(bar);
                        // A positive colorOf result goes to the up geometry, a negative one to the
                        // down geometry and zero to flat.
                        draw(bar, j * BarWidth, unit, color > 0 ? upCtx : color < 0 ? dnCtx : flatCtx);
                    }
                }
            }
            upPath.Data = up;
            dnPath.Data = dn;
            flatPath.Data = flat;
        }

        protected static void Rect(StreamGeometryContext ctx, double x1, double y1, double x2, double y2)
        {
            // Keeps a body at least one pixel high: y1 50 and y2 50.4 become 50 and 51, so an open
            // equal to the close still shows.
            if (Math.Abs(y2 - y1) < 1) y2 = y1 + 1;
            // The figure is filled and closed, unlike Line's open, unfilled stroke.
            ctx.BeginFigure(new Point(x1, y1), true, true);
            ctx.LineTo(new Point(x2, y1), true, false);
            ctx.LineTo(new Point(x2, y2), true, false);
            ctx.LineTo(new Point(x1, y2), true, false);
        }

        protected static void Line(StreamGeometryContext ctx, double x1, double y1, double x2, double y2)
        {
            ctx.BeginFigure(new Point(x1, y1), false, false);
            ctx.LineTo(new Point(x2, y2), true, false);
        }

        public override void TC_ClearView()
        {
            upPath.Data = dnPath.Data = flatPath.Data = null;
        }

        public override void TC_RedrawLastBar()
        {
            TC_DrawTech();
        }
    }

    /// <summary>
    /// The price bars of the main row ("flat,up,down" colours): candles, OHLC bars or a close line by the
    /// KType setting (0, 1, 2), the highest and lowest price of the view (MinMax) and the last price tag
    /// (LastPrice).
    /// </summary>
    public class KBar : BarChart
    {
        /// <summary>
        /// Header items for the cursor bar's open, high, low and close; TC_ShowInfo fills their C0
        /// values.
        /// </summary>
        private InfoItem infoOpen = new InfoItem(), infoHigh = new InfoItem(), infoLow = new InfoItem(), infoClose = new InfoItem();
        private TextBlock maxText = new TextBlock { FontSize = 11 }, minText = new TextBlock { FontSize = 11 };

        public KBar()
        {
            Tech_Canvas.Children.Add(maxText);
            Tech_Canvas.Children.Add(minText);
            // Defaults until TC_SetComponent reads "flat,up,down" colours.
            SetColors(Brushes.White, Brushes.Red, Brushes.Green);
        }

        public override bool TC_IsOnlyOne { get { return true; } }

        public override void TC_SetComponent(string param)
        {
            string[] colors = param.Split(',');
            // With fewer than three parts, the current colours stay; an unreadable part falls back
            // to its own default only.
            if (colors.Length >= 3)
                SetColors(Brush(colors[0], Brushes.White), Brush(colors[1], Brushes.Red), Brush(colors[2], Brushes.Green));
            infoOpen.text_title.Text = Func.GetResource("TechLine.KBar.k03", "O").ToString();
            infoHigh.text_title.Text = Func.GetResource("TechLine.KBar.k04", "H").ToString();
            infoLow.text_title.Text = Func.GetResource("TechLine.KBar.k05", "L").ToString();
            infoClose.text_title.Text = Func.GetResource("TechLine.KBar.k06", "C").ToString();
            // Path and text colours are also bound to the shared settings of this binding name.
            SetGlobalBinding(flatPath, Shape.StrokeProperty, GlobalSettingKey.ParColor);
            SetGlobalBinding(flatPath, Shape.FillProperty, GlobalSettingKey.ParColor);
            SetGlobalBinding(upPath, Shape.StrokeProperty, GlobalSettingKey.UpColor);
            SetGlobalBinding(upPath, Shape.FillProperty, GlobalSettingKey.UpColor);
            SetGlobalBinding(dnPath, Shape.StrokeProperty, GlobalSettingKey.DnColor);
            SetGlobalBinding(dnPath, Shape.FillProperty, GlobalSettingKey.DnColor);
            SetGlobalBinding(maxText, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            SetGlobalBinding(minText, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
        }

        public override string TC_GetParameter()
        {
            // A SolidColorBrush prints as its colour text, which Brush can parse back, so this
            // string round-trips through TC_SetComponent.
            return string.Format("{0},{1},{2}", flatPath.Stroke, upPath.Stroke, dnPath.Stroke);
        }

        /// <summary>The view range is the visible bars' price range, which the main control finds (GetViewMaxMin).</summary>
        public override void TC_SetTechData(bool refreshData)
        {
            // Without bars, the previous range is kept.
            if (TotalBarCount == 0)
                return;
            // Prices are scaled by 10^10: a raw 1234500000000 becomes 123.45.
            TC_viewMax = TC_mainCtrl.TC_PriceMax / 10000000000.0;
            TC_viewMin = TC_mainCtrl.TC_PriceMin / 10000000000.0;
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount == 0)
                return;
            KData bar = GetLastBarData();
            // Live bars only widen the range: a max of 120 with a last high of 123 becomes 123,
            // and a lower high leaves it unchanged.
            TC_viewMax = Math.Max(TC_viewMax, bar.High / 10000000000.0);
            TC_viewMin = Math.Min(TC_viewMin, bar.Low / 10000000000.0);
        }

        public override void TC_DrawTech()
        {
            // 0 (the default) draws candles, 1 OHLC bars and 2 a close line.
            int kType = Setting(GlobalSettingKey.KType, 0);
            double gap = BarGap;
            DrawBars((bar, x, unit, ctx) =>
            {
                double mid = x + BarWidth / 2;
                double yOpen = GetTechLineY(bar.Open, unit), yHigh = GetTechLineY(bar.High, unit), yLow = GetTechLineY(bar.Low, unit), yClose = GetTechLineY(bar.Close, unit);
                // The close line's segment from the previous bar's centre (mid - BarWidth) to this
                // one takes this bar's up/down colour.
                if (kType == 2)
                {
                    // A close line: each bar joins its close to the previous bar's close.
                    Line(ctx, mid - BarWidth, previousClose(bar, unit), mid, yClose);
                    return;
                }
                // The vertical stroke from the high to the low, for both candles and OHLC bars.
                Line(ctx, mid, yHigh, mid, yLow);
                if (kType == 1)
                {
                    // The OHLC open tick points left of the centre and the close tick points
                    // right.
                    Line(ctx, x + gap, yOpen, mid, yOpen);
                    Line(ctx, mid, yClose, x + BarWidth - gap, yClose);
                }
                else
                    Rect(ctx, x + gap, Math.Min(yOpen, yClose), x + BarWidth - gap, Math.Max(yOpen, yClose));
            }, bar => Math.Sign(bar.Close - bar.Open));
            drawMinMax();
            drawLastPrice();
        }

        /// <summary>
        /// lastDrawn and hasLast carry the previous visible bar from one close-line segment to the
        /// next during a single DrawBars pass.
        /// </summary>
        private KData lastDrawn;
        private bool hasLast;

        /// <summary>The previous visible bar's close for the close line (the bar itself for the first).</summary>
        private double previousClose(KData bar, double unit)
        {
            // The first bar has no predecessor, so its own close is used, giving a flat stub one
            // bar wide.
            double y = GetTechLineY((hasLast ? lastDrawn : bar).Close, unit);
            lastDrawn = bar;
            hasLast = true;
            return y;
        }

        private void drawMinMax()
        {
            // DrawBars has finished by now, so clearing this makes the next draw start its line
            // fresh.
            hasLast = false;
            bool show = Setting(GlobalSettingKey.MinMax, false) && TotalBarCount > 0 && TC_DrawDataUnitH > 0;
            maxText.Visibility = minText.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show)
                return;
            int maxIdx = TC_mainCtrl.max_price_index, minIdx = TC_mainCtrl.min_price_index;
            // Indices outside the data return here with the texts left as they were.
            if (maxIdx < 0 || maxIdx >= TotalBarCount || minIdx < 0 || minIdx >= TotalBarCount)
                return;
            maxText.Text = TransValueFormat(GetBarData(maxIdx).High);
            minText.Text = TransValueFormat(GetBarData(minIdx).Low);
            Canvas.SetLeft(maxText, (maxIdx - ViewBarIndex) * BarWidth);
            // The high's text sits 15 pixels above the high; the low's text has its top at the
            // low, so it hangs below.
            Canvas.SetTop(maxText, GetTechLineY(GetBarData(maxIdx).High, TC_DrawDataUnitH) - 15);
            Canvas.SetLeft(minText, (minIdx - ViewBarIndex) * BarWidth);
            Canvas.SetTop(minText, GetTechLineY(GetBarData(minIdx).Low, TC_DrawDataUnitH));
        }

        private void drawLastPrice()
        {
            Dictionary<string, string> item = new Dictionary<string, string>();
            if (Setting(GlobalSettingKey.LastPrice, false) && TotalBarCount > 0)
            {
                KData last = GetLastBarData();
                item.Add("value", TransValueFormat(last.Close));
                // The tag takes the brush of the path that the last bar's direction selects, the
                // same rule as the bars.
                item.Add("color", (last.Close > last.Open ? upPath : last.Close < last.Open ? dnPath : flatPath).Stroke.ToString());
            }
            // Called even when the dictionary is empty, so the scale always receives the current
            // state.
            TC_ScaleInterface.TC_DrawItem(item);
        }

        public override void TC_ShowInfo(int idx)
        {
            // A cursor off the data clears the header values and the date.
            if (idx < 0 || idx >= TotalBarCount)
            {
                infoOpen.C0 = infoHigh.C0 = infoLow.C0 = infoClose.C0 = "";
                setDateInfo("", "");
                return;
            }
            KData bar = GetBarData(idx);
            infoOpen.C0 = TransValueFormat(bar.Open);
            infoHigh.C0 = TransValueFormat(bar.High);
            infoLow.C0 = TransValueFormat(bar.Low);
            infoClose.C0 = TransValueFormat(bar.Close);
            setDateInfo(bar.Date.ToString(), bar.Time);
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoOpen, infoHigh, infoLow, infoClose };
        }
    }

    /// <summary>Volume bars ("up,down" colours) from 0, in units of the main control's volume divisor.</summary>
    public class Volume : BarChart
    {
        private InfoItem infoVolume = new InfoItem();

        public Volume()
        {
            // Volume starts at zero, so the lower scale bound is pinned to 0.
            TC_scaleOldMin = 0;
            SetColors(Brushes.White, Brushes.Red, Brushes.Green);
        }

        public override void TC_SetComponent(string param)
        {
            string[] colors = param.Split(',');
            // Volume's parameter is "up,down"; the flat colour is not part of it.
            if (colors.Length >= 2)
                SetColors(Brushes.White, Brush(colors[0], Brushes.Red), Brush(colors[1], Brushes.Green));
            flatPath.Stroke = flatPath.Fill = upPath.Fill;
            infoVolume.text_title.Text = Func.GetResource("InfoItem.k13", "Volume").ToString();
            infoVolume.line_type = 1;
            SetGlobalBinding(infoVolume.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR);
            DecimalCnt = 0;
        }

        public override string TC_GetParameter()
        {
            return string.Format("{0},{1}", upPath.Stroke, dnPath.Stroke);
        }

        private double Value(KData bar)
        {
            // Example: a volume of 250000 with a divisor of 1000 shows as 250.
            return (double)bar.Volume / TC_mainCtrl.m_nShowVolumeDivUnit;
        }

        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;
            // The range runs from 0 to the main control's volume maximum, so every bar stands on
            // the zero line.
            TC_viewMax = TC_mainCtrl.TC_VolumeMax;
            TC_viewMin = 0;
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount > 0)
                TC_viewMax = Math.Max(TC_viewMax, Value(GetLastBarData()));
        }

        public override void TC_DrawTech()
        {
            double gap = BarGap;
            // Each bar is a rectangle from its volume down to 0; Rect's one-pixel minimum keeps
            // zero-volume bars visible.
            DrawBars((bar, x, unit, ctx) => Rect(ctx, x + gap, GetTechLineY(Value(bar), unit), x + BarWidth - gap, GetTechLineY(0, unit)),
                bar => bar.Close >= bar.Open ? 1 : -1);
        }

        public override void TC_ShowInfo(int idx)
        {
            infoVolume.C0 = idx >= 0 && idx < TotalBarCount ? TransValueFormat(Value(GetBarData(idx))) : "";
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoVolume };
        }
    }

    /// <summary>Option volume: each bar's call volume (left half) and put volume (right half), "call,put" colours.</summary>
    public class OptVol : BarChart
    {
        private InfoItem infoCall = new InfoItem(), infoPut = new InfoItem();
        /// <summary>
        /// One entry per bar, by bar index; call and put are always added and replaced together, so
        /// both lists keep the same length.
        /// </summary>
        private List<double> list_call = new List<double>(), list_put = new List<double>();

        public OptVol()
        {
            TC_scaleOldMin = 0;
            SetColors(Brushes.White, Brushes.Red, Brushes.Green);
        }

        public override void TC_SetComponent(string param)
        {
            string[] colors = param.Split(',');
            if (colors.Length >= 2)
                SetColors(Brushes.White, Brush(colors[0], Brushes.Red), Brush(colors[1], Brushes.Green));
            infoCall.text_title.Text = "Call";
            infoPut.text_title.Text = "Put";
            infoCall.SetPathColorBinding(upPath);
            infoPut.SetPathColorBinding(dnPath);
        }

        public override string TC_GetParameter()
        {
            return string.Format("{0},{1}", upPath.Stroke, dnPath.Stroke);
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // Only a refresh rebuilds the lists from all bars; otherwise the stored values are
            // kept.
            if (refreshData)
            {
                list_call.Clear();
                list_put.Clear();
                for (int i = 0; i < TotalBarCount; i++)
                {
                    list_call.Add(GetBarData(i).CallVol);
                    list_put.Add(GetBarData(i).PutVol);
                }
            }
            setDataLimit(list_call, 1);
            setDataLimit(list_put, 1, true);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount == 0)
                return;
            KData bar = GetLastBarData();
            // A new bar, or an empty list, appends; otherwise the live values replace the last
            // entry.
            if (isAdd || list_call.Count == 0)
            {
                list_call.Add(bar.CallVol);
                list_put.Add(bar.PutVol);
            }
            else
            {
                list_call[list_call.Count - 1] = bar.CallVol;
                list_put[list_put.Count - 1] = bar.PutVol;
            }
            // The range only widens, by the larger of the two live volumes.
            TC_viewMax = Math.Max(TC_viewMax, Math.Max(bar.CallVol, bar.PutVol));
        }

        public override void TC_DrawTech()
        {
            TC_DrawDataUnitH = UnitHeight;
            double unit = TC_DrawDataUnitH;
            StreamGeometry call = new StreamGeometry(), put = new StreamGeometry();
            if (unit > 0)
            {
                using (StreamGeometryContext callCtx = call.Open(), putCtx = put.Open())
                {
                    // Bounded by list_call.Count rather than the bar count, so bars not yet copied
                    // into the lists are not drawn.
                    for (int i = ViewBarIndex, j = 0; j < ViewBarCount && i < list_call.Count; i++, j++)
                    {
                        if (i < 0)
                            continue;
                        double x = j * BarWidth, mid = x + BarWidth / 2, zero = GetTechLineY(0, unit);
                        Rect(callCtx, x + BarGap, GetTechLineY(list_call[i], unit), mid, zero);
                        // Example with BarWidth 10 and BarGap 1 at x 0: calls span 1 to 5 and puts
                        // span 5 to 9.
                        Rect(putCtx, mid, GetTechLineY(list_put[i], unit), x + BarWidth - BarGap, zero);
                    }
                }
            }
            upPath.Data = call;
            dnPath.Data = put;
        }

        public override void TC_ShowInfo(int idx)
        {
            // Both lists are indexed by list_call's bounds, since they grow together.
            bool valid = idx >= 0 && idx < list_call.Count;
            infoCall.C0 = valid ? TransValueFormat(list_call[idx]) : "";
            infoPut.C0 = valid ? TransValueFormat(list_put[idx]) : "";
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoCall, infoPut };
        }
    }

    /// <summary>
    /// The time axis under the chart: a label at each bar the main control marks (timeScaleMonthList: a
    /// new day, hour, month or year), and the cursor bar's date and time. posList holds the labels' x.
    /// </summary>
    public class TimeScale : Canvas
    {
        /// <summary>
        /// x positions of every marked bar in view, including those whose label was left out;
        /// TC_ClearView empties the list.
        /// </summary>
        public List<double> posList = new List<double>();
        private MultiMainControl mainCtrl;
        private TextBlock cursor = new TextBlock { FontSize = 11, Padding = new Thickness(2, 0, 2, 0) };

        public void setComponet(MultiMainControl main)
        {
            mainCtrl = main;
            ClipToBounds = true;
            // The cursor label swaps the chart's font and background colours, so it stands out
            // from the plain labels.
            main.TC_SetGlobalBinding(cursor, TextBlock.BackgroundProperty, GlobalSettingKey.ChartFontColor);
            main.TC_SetGlobalBinding(cursor, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground);
        }

        /// <summary>
        /// With the scale on the left, labels shift right by the scale width to line up with the
        /// bars.
        /// </summary>
        private double Left { get { return mainCtrl.TC_isLeftScalse ? mainCtrl.TC_ScalseWidth : 0; } }

        private TextBlock Label(string text)
        {
            TextBlock label = new TextBlock { Text = text, FontSize = 11 };
            mainCtrl.TC_SetGlobalBinding(label, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            return label;
        }

        public void TC_DrawTech(bool refreshData)
        {
            TC_ClearView();
            if (mainCtrl == null || mainCtrl.TC_TotalBarCount == 0)
                return;
            int first = mainCtrl.TC_ViewBarIndex, count = mainCtrl.TC_ViewBarCount;
            // Starting at double.MinValue lets the first label always pass the 50-pixel check.
            double lastX = double.MinValue;
            foreach (int idx in mainCtrl.timeScaleMonthList.Distinct().ToList())
            {
                if (idx < first || idx >= first + count || idx >= mainCtrl.TC_TotalBarCount)
                    continue;
                KData bar = mainCtrl.TC_DataList_All[idx];
                // x is the bar's centre within the view; the label's left edge is placed there.
                double x = (idx - first) * mainCtrl.TC_BarWidth + mainCtrl.TC_BarWidth / 2;
                posList.Add(x);
                // Labels closer than 50 pixels to the previous one are left out.
                if (x - lastX < 50)
                    continue;
                lastX = x;
                // Minute bars (TimeType 4) show "MM/dd" on the first bar of a day and the bar's
                // time otherwise.
                string text = mainCtrl.TC_TimeType == 4
                    ? (idx > 0 && mainCtrl.TC_DataList_All[idx - 1].Date != bar.Date ? mainCtrl.TC_GetTimeFormat(bar.Date.ToString(), 0) : bar.Time)
                    : (bar.Date / 10000 != mainCtrl.TC_DataList_All[Math.Max(0, idx - 1)].Date / 10000 ? (bar.Date / 10000).ToString() : string.Format("{0:00}", bar.Date / 100 % 100));
                TextBlock label = Label(text);
                Canvas.SetLeft(label, Left + x);
                Children.Add(label);
            }
        }

        /// <summary>Shows the date (and time for minute bars) of bar idx under it; nothing for an index off the data.</summary>
        public void TC_ShowTime(int idx)
        {
            // The cursor is removed before it is added again, because adding an element that
            // already belongs to the panel throws.
            Children.Remove(cursor);
            if (mainCtrl == null || idx < 0 || idx >= mainCtrl.TC_TotalBarCount)
                return;
            KData bar = mainCtrl.TC_DataList_All[idx];
            cursor.Text = mainCtrl.TC_GetTimeFormat(bar.Date.ToString(), 1) + (mainCtrl.TC_TimeType == 4 ? " " + bar.Time : "");
            Canvas.SetLeft(cursor, Left + (idx - mainCtrl.TC_ViewBarIndex) * mainCtrl.TC_BarWidth);
            // Z-index 1 keeps the cursor above the labels, which have the default of 0.
            Panel.SetZIndex(cursor, 1);
            Children.Add(cursor);
        }

        public void TC_ClearView()
        {
            // Clearing the children also removes the cursor label.
            Children.Clear();
            posList.Clear();
        }

        public void TC_Close()
        {
            // Without the main control, later draws and time displays return at once.
            mainCtrl = null;
        }
    }
}
