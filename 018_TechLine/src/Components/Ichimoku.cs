/*
 * Computes five Ichimoku-style series from the bar data that BaseControl exposes and draws them as
 * WPF Path lines on Tech_Canvas, with a translucent filled region between the two forward-shifted
 * lines. TC_SetComponent applies the colours and the three periods (TS, KS, SSB). TC_SetTechData
 * rebuilds the rolling high/low midpoints for each period, and DrawData turns those lists into
 * path segments for the visible bars and for any chart slots beyond them. TC_SetRealTimeData and
 * TC_RedrawLastBar keep the newest bar current without a full rebuild. The drawing and info
 * methods read the shared lists and the max/min maps with offsets built from the periods, so the
 * periods must not change between a rebuild and the draws that follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Controller;
using TechLine.Components.Base;
using I4Framework;

namespace TechLine.Components {
    /// <summary>
    /// Overrides the BaseControl hooks. Data flows from the bars into the lists, from the lists
    /// into the figures, and from the figures onto the Path shapes built in the constructor.
    /// </summary>
    public class Ichimoku : BaseControl {

        /// <summary>
        /// idx is ignored. The text is built from whatever C0 values the last TC_ShowInfo call left
        /// in the five info items.
        /// </summary>
        override public string TC_GetInfo(int idx) { //顯示按住Ctrl組技術指標
            return infoItem1.text_title.Text + " : " + infoItem1.C0 + " " + infoItem2.C0 + " " + infoItem3.C0 + " " + infoItem4.C0 + " " + infoItem5.C0;
        }

        /// <summary>
        /// Each line is wired as Path -&gt; PathGeometry -&gt; PathFigureCollection -&gt; one
        /// PathFigure. Drawing code only replaces that figure's Segments, so this chain is built
        /// once and never rebuilt.
        /// </summary>
        public Ichimoku()
            : base() {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            drawPathK.IsHitTestVisible = false;

            drawPathNH.StrokeThickness = 1;
            nhPathFigureCollection.Add(nhPathFigure);
            nhPathGeometry.Figures = nhPathFigureCollection;
            drawPathNH.Data = nhPathGeometry;
            drawPathNH.IsHitTestVisible = false;

            drawPathAL.StrokeThickness = 1;
            alPathFigureCollection.Add(alPathFigure);
            alPathGeometry.Figures = alPathFigureCollection;
            drawPathAL.Data = alPathGeometry;
            drawPathAL.IsHitTestVisible = false;

            // The two forward-shifted lines, NL and S2, are drawn thicker (1.5) than the other
            // three lines (1).
            drawPathNL.StrokeThickness = 1.5;
            nlPathFigureCollection.Add(nlPathFigure);
            nlPathGeometry.Figures = nlPathFigureCollection;
            drawPathNL.Data = nlPathGeometry;
            drawPathNL.IsHitTestVisible = false;

            drawPathS2.StrokeThickness = 1.5;
            s2PathFigureCollection.Add(s2PathFigure);
            s2PathGeometry.Figures = s2PathFigureCollection;
            drawPathS2.Data = s2PathGeometry;
            drawPathS2.IsHitTestVisible = false;

            // IsClosed makes the cloud figure return to its start point, so the
            // NL-then-reversed-S2 outline built in DrawData forms a fillable polygon. The 0.4
            // opacity lets the lines beneath it show through.
            drawPathIchimoku.Opacity = 0.4;
            IchimokuPathFigure.IsClosed = true;
            IchimokuPathGeometry.Figures.Add(IchimokuPathFigure);
            drawPathIchimoku.Data = IchimokuPathGeometry;
            drawPathIchimoku.IsHitTestVisible = false;

            // Children are stacked in the order they are added. The cloud is added last, so it
            // paints over the five lines.
            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathNH);
            Tech_Canvas.Children.Add(drawPathAL);
            Tech_Canvas.Children.Add(drawPathNL);
            Tech_Canvas.Children.Add(drawPathS2);
            Tech_Canvas.Children.Add(drawPathIchimoku);

            // Only the first info item gets a title; the other four show values only.
            infoItem1.text_title.Text = Func.GetResource("TechLine.Ichimoku.k01", "Ichimoku").ToString();
            // The first four values get a right margin as a separator; the fifth, the last one
            // shown, gets none.
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem4.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();
        private InfoItem infoItem4 = new InfoItem();
        private InfoItem infoItem5 = new InfoItem();

        /// <summary>
        /// These defaults stay in effect when TC_SetComponent receives an empty string or fewer
        /// than nine fields.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Green;
        private SolidColorBrush colorNH = Brushes.Blue;
        private SolidColorBrush colorAL = Brushes.Orange;
        private SolidColorBrush colorNL = Brushes.Red;
        private SolidColorBrush colorS2 = Brushes.LawnGreen;
        private SolidColorBrush colorKumo = Brushes.White;
        /// <summary>
        /// The periods start at 0 and are set by TC_SetComponent. The settings dialog limits them
        /// to 1..Int32.MaxValue.
        /// </summary>
        public BaseProperty<int> i_TS = new BaseProperty<int>(0);
        public BaseProperty<int> i_KS = new BaseProperty<int>(0);
        public BaseProperty<int> i_SSB = new BaseProperty<int>(0);


        /// <summary>
        /// param is a comma list with nine fields: six colour strings (K, NH, AL, NL, S2, cloud)
        /// followed by the TS, KS and SSB periods, in the order that TC_GetParameter writes them.
        /// </summary>
        public override void TC_SetComponent(string param) { //設定使用著設定
            if (param != "") {
                string[] column = param.Split(',');
                // A string with fewer than nine fields is ignored and the current values are kept.
                // Fields past the ninth are not read.
                if (column.Count() >= 9) {

                    // Assignments run in order, so a bad field stops at that point. Fields before
                    // it are already applied and fields after it keep their old values; the
                    // exception is only logged.
                    try {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[0]));
                        colorNH = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[1]));
                        colorAL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[2]));
                        colorNL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[3]));
                        colorS2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[4]));
                        colorKumo = new SolidColorBrush((Color)ColorConverter.ConvertFromString(column[5]));
                        // Freezing the new brushes makes them read-only, which lets WPF share them
                        // without change tracking.
                        colorK.Freeze();
                        colorNH.Freeze();
                        colorAL.Freeze();
                        colorNL.Freeze();
                        colorS2.Freeze();
                        colorKumo.Freeze();

                        // Int32.Parse throws on non-numeric text, and the catch below handles that
                        // like a bad colour.
                        i_TS.Value = Int32.Parse(column[6]);
                        i_KS.Value = Int32.Parse(column[7]);
                        i_SSB.Value = Int32.Parse(column[8]);
                    }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace); }
                }
            }
            // Runs even when param was empty or rejected, so the paths always get a stroke from
            // the current brush fields.
            drawPathK.Stroke = colorK;
            drawPathNH.Stroke = colorNH;
            drawPathAL.Stroke = colorAL;
            drawPathNL.Stroke = colorNL;
            drawPathS2.Stroke = colorS2;
            drawPathIchimoku.Fill = colorKumo;

            // Each info item takes its colour from the matching path, in the same order as
            // TC_GetInfoItemList.
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
            infoItem5.SetPathColorBinding(drawPathS2);

        }

        /// <summary>
        /// SolidColorBrush.ToString yields a #AARRGGBB string that ColorConverter can parse, so
        /// this output round-trips through TC_SetComponent.
        /// </summary>
        override public string TC_GetParameter() {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", drawPathK.Stroke, drawPathNH.Stroke, drawPathAL.Stroke, drawPathNL.Stroke, drawPathS2.Stroke, drawPathIchimoku.Fill, i_TS.Value, i_KS.Value, i_SSB.Value);
        }

        override public void TC_DrawTech() {
            DrawData();
        }

        /// <summary>
        /// Clears the base view and then empties every figure. The lists are kept, so a later
        /// DrawData can repaint without a rebuild.
        /// </summary>
        override public void TC_ClearView() {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
            IchimokuPathFigure.Segments.Clear();
        }

        /// <summary>
        /// list_k[i] holds the close of bar i + KS. With 100 bars and KS = 26 it has 74 entries.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// list_ts, list_ks and list_ssb hold (max High + min Low) / 2 for the TS, KS and SSB
        /// windows. Entry j covers the window that ends at bar j + period - 1.
        /// </summary>
        private List<double> list_ts = new List<double>();
        private List<double> list_ks = new List<double>();
        private List<double> list_ssb = new List<double>();
        /// <summary>
        /// Keyed by period length. If two periods are equal they share one entry, and the later
        /// setDataList call replaces it.
        /// </summary>
        private Dictionary<int, List<double>> map_MaxList = new Dictionary<int, List<double>>(); //用來記錄最大值列表
        private Dictionary<int, List<double>> map_MinList = new Dictionary<int, List<double>>(); //用來記錄最小值列表

        /// <summary>
        /// When refreshData is false the lists are kept and only setDataLimit is re-applied.
        /// </summary>
        override public void TC_SetTechData(bool refreshData) {
            if (TotalBarCount == 0) {
                return;
            }

            if (refreshData) {
                list_k.Clear();
                list_ts.Clear();
                list_ks.Clear();
                list_ssb.Clear();


                map_MaxList.Clear();
                map_MinList.Clear();


                // Shifts the closes back by KS bars. For example, with KS = 26, list_k[0] is bar
                // 26's close.
                for (int i = 0; i < TotalBarCount - i_KS.Value; i++) {
                    KData _data = GetBarData(i + i_KS.Value);
                    list_k.Add(_data.Close);
                }
                // These calls must run before the loops below, because the loops read map_MaxList
                // and map_MinList under these exact period keys.
                setDataList(i_TS.Value, 0);
                setDataList(i_KS.Value, 0);
                setDataList(i_SSB.Value, 0);

                // With 100 bars, TS = 9 gives 92 midpoints, KS = 26 gives 75 and SSB = 52 gives
                // 49. A period longer than the bar count gives an empty list.
                double value=0;
                for (int i = 0; i < map_MaxList[i_TS.Value].Count; i++) {                    
                    value = (map_MaxList[i_TS.Value][i] + map_MinList[i_TS.Value][i]) / 2;
                    list_ts.Add(value);
                }
                for (int i = 0; i < map_MaxList[i_KS.Value].Count; i++) {
                    value = (map_MaxList[i_KS.Value][i] + map_MinList[i_KS.Value][i]) / 2;
                    list_ks.Add(value);
                }
                for (int i = 0; i < map_MaxList[i_SSB.Value].Count; i++) {
                    value = (map_MaxList[i_SSB.Value][i] + map_MinList[i_SSB.Value][i]) / 2;
                    list_ssb.Add(value);
                }
            }

            // Each shift passed here matches the index offset that DrawData uses for that series:
            // 0 for K, TS, KS, and KS + SSB for the cloud's lower edge.
            setDataLimit(list_k, 0, false, 0);
            setDataLimit(list_ts, 0, true, i_TS.Value);
            setDataLimit(list_ks, 0, true, i_KS.Value);
            setDataLimit(list_ssb, 0, true, i_SSB.Value+i_KS.Value);
        }

        /// <summary>
        /// Rebuilds every figure from scratch for the current view. It needs TC_SetTechData to have
        /// filled the lists first.
        /// </summary>
        void DrawData() {
            // Stores the unit height so that TC_RedrawLastBar converts values with the same scale
            // as this full draw.
            TC_DrawDataUnitH = UnitHeight;
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) {
                return;
            }

            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
            IchimokuPathFigure.Segments.Clear();

            // The figures are already cleared at this point, so an empty data set leaves all six
            // lines blank.
            if (list_k.Count < 1) {
                return;
            }

            int viewCount = ViewBarCount;
            if (viewCount == 0) { return; }
            // Each point sits at the centre of its bar slot. For example, with BarWidth 8, slot 3
            // maps to X = 28.
            double plusBarWidth = (BarWidth) / 2;
            int DataIndex = ViewBarIndex;
            double posX = -1;

            // kpIndex (2 * KS) and ssbIndex (KS + SSB) are the total backward offsets that place
            // the NL average and the SSB midpoint KS bars ahead of the bars they come from.
            int kpIndex = i_KS.Value * 2;
            int ssbIndex = i_KS.Value + i_SSB.Value;
            double valuek = -1;
            double valuenh = -1;
            double valueal = -1;
            double valuenl = -1;
            double values2 = -1;


            // pindex starts at the first visible bar and is used directly as the list index after
            // subtracting each series' offset.
            int pindex=DataIndex ;
            for (int i = 0; i < viewCount; i++) {
                if (pindex < 0) { 
                    break;
                }
                posX = i * BarWidth + plusBarWidth;
                // The first point of each figure sets its StartPoint and is also added as a
                // segment. So every line's segment count equals its number of drawn points, which
                // TC_RedrawLastBar depends on.
                if (pindex < list_k.Count) {
                    valuek = GetTechLineY(list_k[pindex], unitH);
                    if (kPathFigure.Segments.Count == 0) {
                        kPathFigure.StartPoint = new Point(posX, valuek);
                    }
                    kPathFigure.Segments.Add(new LineSegment(new Point(posX, valuek), true));
                }
                // list_ts[pindex - TS] covers bars pindex - TS through pindex - 1. For example,
                // with TS = 9, pindex 20 reads entry 11, which covers bars 11..19.
                if (pindex >= i_TS.Value && list_ts.Count > pindex - i_TS.Value) {
                    valuenh = GetTechLineY(list_ts[pindex - i_TS.Value], unitH);
                    if (nhPathFigure.Segments.Count == 0) {
                        nhPathFigure.StartPoint = new Point(posX, valuenh);
                    }
                    nhPathFigure.Segments.Add(new LineSegment(new Point(posX, valuenh), true));
                }
                // list_ks[pindex - KS] follows the same pattern with the KS window.
                if (pindex >= i_KS.Value && list_ks.Count > pindex - i_KS.Value) {
                    valueal = GetTechLineY(list_ks[pindex - i_KS.Value], unitH);
                    if (alPathFigure.Segments.Count == 0) {
                        alPathFigure.StartPoint = new Point(posX, valueal);
                    }
                    alPathFigure.Segments.Add(new LineSegment(new Point(posX, valueal), true));

                    // The ts/ks average is computed only inside the ks branch. Its list_ts index
                    // is pindex - TS - KS, so it is read only once pindex also reaches
                    // TS + KS.
                    if (pindex >= kpIndex && pindex >= i_TS.Value + i_KS.Value) { //非延伸到未來的範圍都可以算          
                        valuenl = GetTechLineY((list_ks[pindex - kpIndex] + list_ts[pindex - i_TS.Value - i_KS.Value]) / 2, unitH);
                        if (nlPathFigure.Segments.Count == 0) {
                            nlPathFigure.StartPoint = new Point(posX, valuenl);
                        }
                        nlPathFigure.Segments.Add(new LineSegment(new Point(posX, valuenl), true));
                    }
                }
                // list_ssb[pindex - KS - SSB] is the SSB midpoint of a window that ends KS + 1
                // bars before pindex, which pushes it KS bars forward.
                if (pindex >= ssbIndex && list_ssb.Count > pindex - ssbIndex ) {
                    values2 = GetTechLineY(list_ssb[pindex - ssbIndex], unitH);
                    if (s2PathFigure.Segments.Count == 0) {
                        s2PathFigure.StartPoint = new Point(posX, values2);
                    }
                    s2PathFigure.Segments.Add(new LineSegment(new Point(posX, values2), true));
                }

                pindex++;
            }

            //延伸到未來
            if (TC_mainCtrl.TC_ViewsCount > viewCount) {
                // Slots past the last visible bar draw only NL and S2, because those two are the
                // only series shifted forward. For example, with 100 bars, KS = 26 and 75 list_ks
                // entries, NL keeps drawing while pindex - 52 < 75.
                int total = TC_mainCtrl.TC_ViewsCount;
                for (int i = viewCount; i < total; i++) {
                    if (pindex < 0) {
                        break;
                    }
                    posX = i * BarWidth + plusBarWidth;

                    // Here the NL branch checks its own list bounds, because the K, NH and AL
                    // checks from the main loop are not repeated.
                    if (pindex >= kpIndex
                        && list_ks.Count > pindex - kpIndex
                        && list_ts.Count > pindex - i_TS.Value - i_KS.Value  ) {
                        valuenl = GetTechLineY((list_ks[pindex - kpIndex] + list_ts[pindex - i_TS.Value - i_KS.Value]) / 2, unitH);
                        if (nlPathFigure.Segments.Count == 0) {
                            nlPathFigure.StartPoint = new Point(posX, valuenl);
                        }
                        nlPathFigure.Segments.Add(new LineSegment(new Point(posX, valuenl), true));
                    }

                    if (pindex >= ssbIndex
                        && list_ssb.Count > pindex - ssbIndex
                        ) {
                        values2 = GetTechLineY(list_ssb[pindex - ssbIndex], unitH);
                        if (s2PathFigure.Segments.Count == 0) {
                            s2PathFigure.StartPoint = new Point(posX, values2);
                        }
                        s2PathFigure.Segments.Add(new LineSegment(new Point(posX, values2), true));
                    }

                    pindex++;
                }
            }

            // The cloud outline runs along NL from left to right and then back along S2 from right
            // to left. IsClosed then joins S2's first point to NL's start.
            IchimokuPathFigure.StartPoint = nlPathFigure.StartPoint;
            // The cloud gets a cloned collection, so editing the cloud's NL part in
            // TC_RedrawLastBar leaves nlPathFigure unchanged.
            IchimokuPathFigure.Segments = nlPathFigure.Segments.Clone();
            // Reversed order makes S2's last point land at index NL count, right after NL's last
            // point, which is the index TC_RedrawLastBar writes as last + 1.
            for (int i = s2PathFigure.Segments.Count - 1; i >= 0; i--) {
                IchimokuPathFigure.Segments.Add(s2PathFigure.Segments[i]);
            }

        }

        /// <summary>
        /// Builds rolling maximum High and minimum Low for windows of iperiod bars. Entry j covers
        /// bars j..j + iperiod - 1, so the lists get TotalBarCount - iperiod + 1 entries. istar is
        /// not read.
        /// </summary>
        void setDataList(int iperiod, int istar = 0) {
            List<double> llist_maxValue = new List<double>();
            List<double> llist_minValue = new List<double>();
            double lMax = 0;
            double lMin = 0;
            for (int i = 0; i < TotalBarCount; i++) {
                // Bars before the first full window produce no entry.
                if (i >= iperiod - 1) {
                    KData _data = GetBarData(i);
                    // The bar at i - iperiod is the one leaving the window as bar i enters it.
                    if (i > iperiod - 1) {
                        KData _predata = GetBarData(i - iperiod);
                        // If the leaving bar's High is strictly below the current max, the max is
                        // still inside the window and only the new bar can raise it. Otherwise
                        // (ties included) the window is rescanned.
                        if (lMax > _predata.High) {
                            if (lMax < _data.High) {
                                lMax = _data.High;
                            }

                        }
                        else {
                            lMax = getLimitValue(iperiod, i, 0);
                        }
                        llist_maxValue.Add(lMax);

                        // Mirror rule for the minimum: a leaving Low strictly above lMin cannot
                        // have been the minimum.
                        if (lMin < _predata.Low) {
                            if (lMin > _data.Low) {
                                lMin = _data.Low;
                            }

                        }
                        else {
                            lMin = getLimitValue(iperiod, i, 1);

                        }
                        llist_minValue.Add(lMin);
                    }
                    else if (i == iperiod - 1) {
                        // The first full window has no previous max or min, so both are scanned
                        // directly.
                        lMax = getLimitValue(iperiod, i, 0);
                        llist_maxValue.Add(lMax);
                        lMin = getLimitValue(iperiod, i, 1);
                        llist_minValue.Add(lMin);
                    }

                }

            }
            // Stored under the period, so each later lookup must use the same period value.
            map_MaxList[iperiod] = llist_maxValue;
            map_MinList[iperiod] = llist_minValue;

        }

        /// <summary>
        /// Scans from bar idx back over at most period bars, stopping at bar 0. type 0 returns the
        /// highest High and type 1 the lowest Low. For example, period 9 with idx 20 scans bars 20
        /// down to 12. The result is 0 if the loop never runs.
        /// </summary>
        double getLimitValue(int period, int idx, int type) {
            double lValue = 0;
            for (int i = idx; i >= 0 && i > idx - period; i--) {
                KData _data = GetBarData(i);
                if (i == idx) {
                    if (type == 0) {
                        lValue = _data.High;
                    }
                    else {
                        lValue = _data.Low;
                    }
                }
                else {
                    if (type == 0 && lValue < _data.High) {
                        lValue = _data.High;
                    }
                    else if (type == 1 && lValue > _data.Low) {
                        lValue = _data.Low;
                    }
                }
            }

            return lValue;
        }

        /// <summary>
        /// Only the last value of each series is compared. Both TC_viewMax and TC_viewMin can be
        /// widened in the same call.
        /// </summary>
        void setViewLimit() { //設定顯示元件的上下限
            // Both bounds start from the latest close, so every series is measured against the
            // same starting point.
            if (list_k.Count > 0) {
                double lMax = list_k.Last();
                double lMin = list_k.Last();

                // The else-if is enough here, because a value above lMax cannot also be below lMin
                // while lMin <= lMax.
                if (list_ts.Count > 0) {
                    if (list_ts.Last() > lMax) {
                        lMax = list_ts.Last();
                    }
                    else if (list_ts.Last() < lMin) {
                        lMin = list_ts.Last();
                    }
                }

                if (list_ks.Count > 0) {
                    if (list_ks.Last() > lMax) {
                        lMax = list_ks.Last();
                    }
                    else if (list_ks.Last() < lMin) {
                        lMin = list_ks.Last();
                    }
                }

                if (list_ssb.Count > 0) {
                    if (list_ssb.Last() > lMax) {
                        lMax = list_ssb.Last();
                    }
                    else if (list_ssb.Last() < lMin) {
                        lMin = list_ssb.Last();
                    }
                }

                // Limits only ever widen here; a series moving back inside the range never narrows
                // them.
                if (TC_viewMax < (double)lMax / 10000000000) {
                    TC_viewMax = (double)lMax / 10000000000;
                }
                if (TC_viewMin > (double)lMin / 10000000000) {
                    TC_viewMin = (double)lMin / 10000000000;
                }
            }
        }

        /// <summary>
        /// Updates the lists for the newest bar instead of rebuilding them. It assumes that a
        /// refresh has already created the map entries for all three periods.
        /// </summary>
        override public void TC_SetRealTimeData(bool isAdd = false) {
            if (TotalBarCount < 1) {
                return;
            }
            // sIdx is the newest bar. Each window built from it ends at sIdx, matching the last
            // entry that setDataList produces.
            int sIdx = TotalBarCount - 1;
            KData _data = GetLastBarData(0);
            // A new bar appends one entry to each list. This keeps list_k at TotalBarCount - KS
            // entries and each midpoint list aligned with its map.
            if (isAdd) {
                list_k.Add(_data.Close);
                map_MaxList[i_TS.Value].Add(getLimitValue(i_TS.Value, sIdx, 0));
                map_MinList[i_TS.Value].Add(getLimitValue(i_TS.Value, sIdx, 1));
                list_ts.Add((map_MaxList[i_TS.Value].Last() + map_MinList[i_TS.Value].Last()) / 2);

                map_MaxList[i_KS.Value].Add(getLimitValue(i_KS.Value, sIdx, 0));
                map_MinList[i_KS.Value].Add(getLimitValue(i_KS.Value, sIdx, 1));
                list_ks.Add((map_MaxList[i_KS.Value].Last() + map_MinList[i_KS.Value].Last()) / 2);

                map_MaxList[i_SSB.Value].Add(getLimitValue(i_SSB.Value, sIdx, 0));
                map_MinList[i_SSB.Value].Add(getLimitValue(i_SSB.Value, sIdx, 1));
                list_ssb.Add((map_MaxList[i_SSB.Value].Last() + map_MinList[i_SSB.Value].Last()) / 2);

            }
            else {
                // Without a new bar, the last entry of each list is updated in place as the live
                // bar changes.
                if (list_k.Count > 0) {
                    list_k[list_k.Count - 1] = _data.Close;
                }
                // The stored extremes are replaced only when the live bar breaks above the window
                // high or below the window low. In that case each is widened to include this
                // bar's own High and Low.
                if (list_ts.Count > 0) {
                    if (_data.High > map_MaxList[i_TS.Value].Last()
                        || _data.Low < map_MinList[i_TS.Value].Last()) {
                        // The map lists and the midpoint list for a period have equal lengths, so
                        // index Count - 1 addresses the last entry of both.
                        map_MaxList[i_TS.Value][list_ts.Count-1] = Math.Max(map_MaxList[i_TS.Value].Last(), _data.High);
                        map_MinList[i_TS.Value][list_ts.Count-1] = Math.Min(map_MinList[i_TS.Value].Last(), _data.Low);
                        list_ts[list_ts.Count - 1] = (map_MaxList[i_TS.Value].Last() + map_MinList[i_TS.Value].Last()) / 2;
                    }
                }
                if (list_ks.Count > 0) {
                    if (_data.High > map_MaxList[i_KS.Value].Last()
                        || _data.Low < map_MinList[i_KS.Value].Last()) {
                        map_MaxList[i_KS.Value][list_ks.Count-1] = Math.Max(map_MaxList[i_KS.Value].Last(), _data.High);
                        map_MinList[i_KS.Value][list_ks.Count-1] = Math.Min(map_MinList[i_KS.Value].Last(), _data.Low);
                        list_ks[list_ks.Count - 1] = (map_MaxList[i_KS.Value].Last() + map_MinList[i_KS.Value].Last()) / 2;
                    }
                }
                if (list_ssb.Count > 0) {
                    if (_data.High > map_MaxList[i_SSB.Value].Last()
                        || _data.Low < map_MinList[i_SSB.Value].Last()) {
                        map_MaxList[i_SSB.Value][list_ssb.Count-1] = Math.Max(map_MaxList[i_SSB.Value].Last(), _data.High);
                        map_MinList[i_SSB.Value][list_ssb.Count-1] = Math.Min(map_MinList[i_SSB.Value].Last(), _data.Low);
                        list_ssb[list_ssb.Count - 1] = (map_MaxList[i_SSB.Value].Last() + map_MinList[i_SSB.Value].Last()) / 2;
                    }
                }
            }

            // Widens the view limits after every update, whether a bar was added or changed.
            setViewLimit();
        }

        /// <summary>
        /// Moves only the final point of each line to the latest values and keeps that point's X
        /// position. This avoids a full DrawData.
        /// </summary>
        override public void TC_RedrawLastBar() {
            double unitH = TC_DrawDataUnitH;
            if (unitH <= 0) {
                return;
            }
            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;
            if (scaleMax < scaleMin) {
                return;
            }
            // Returns when DrawData has produced no S2 point or SSB data is missing, because the
            // code below indexes the last segment of each figure.
            if (s2PathFigureCollection[0].Segments.Count < 1 || list_ssb.Count == 0) {
                return;
            }

            double valuek = GetTechLineY(list_k.Last(), unitH);
            double valuenh = GetTechLineY(list_ts.Last(), unitH);
            double valueal = GetTechLineY(list_ks.Last(), unitH);
            int last = kPathFigureCollection[0].Segments.Count - 1;
            double pX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[last] = new LineSegment(new Point(pX, valuek), true);
                       
            // NH's last X is reused for AL, since both end at the same last visible bar.
            pX = ((LineSegment)nhPathFigureCollection[0].Segments.Last()).Point.X;
            last = nhPathFigureCollection[0].Segments.Count - 1;
            nhPathFigureCollection[0].Segments[last] = new LineSegment(new Point(pX, valuenh), true);
            last = alPathFigureCollection[0].Segments.Count - 1;
            alPathFigureCollection[0].Segments[last] = new LineSegment(new Point(pX, valueal), true);
            // NL's and S2's last points lie in the future region only when it extends at least KS
            // slots past the visible bars. Otherwise their last points are left unchanged.
            if (TC_mainCtrl.TC_ViewsCount > ViewBarCount + i_KS.Value) { //還有未來區域
                double valuenl = GetTechLineY((list_ks.Last() + list_ts.Last()) / 2, unitH);
                double values2 = GetTechLineY(list_ssb.Last(), unitH);
                pX = ((LineSegment)nlPathFigureCollection[0].Segments.Last()).Point.X;
                last = nlPathFigureCollection[0].Segments.Count - 1;
                nlPathFigureCollection[0].Segments[last] = new LineSegment(new Point(pX, valuenl), true);
                // In the cloud, index last is NL's last point and last + 1 is S2's last point,
                // placed there by the reversed copy in DrawData.
                IchimokuPathFigure.Segments[last] = new LineSegment(new Point(pX, valuenl), true); //雲圖
                IchimokuPathFigure.Segments[last + 1] = new LineSegment(new Point(pX, values2), true); //雲圖
                last = s2PathFigureCollection[0].Segments.Count - 1;
                s2PathFigureCollection[0].Segments[last] = new LineSegment(new Point(pX, values2), true);
            }
        }

        /// <summary>
        /// The order here sets the order of rows in the settings dialog. The colour rows bind to
        /// the path brushes directly, so edits change the drawn lines.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem() {
            return new List<ParamControl> {
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Ichimoku.k02", "Chikou").ToString(), 0),  
                SettingBindingColor(drawPathNH, Func.GetResource("TechLine.Ichimoku.k03", "Color").ToString(), 0), 
                SettingBindingColor(drawPathAL, Func.GetResource("TechLine.Ichimoku.k04", "Color").ToString(), 0), 
                SettingBindingColor(drawPathNL, Func.GetResource("TechLine.Ichimoku.k05", "Color").ToString(), 0), 
                SettingBindingColor(drawPathS2, Func.GetResource("TechLine.Ichimoku.k06", "Color").ToString(), 0), 
                SettingBindingColor(drawPathIchimoku, Func.GetResource("TechLine.Ichimoku.k08", "Color").ToString(),1), 
                SettingBindingInteger(i_TS,Func.GetResource("TechLine.MACD.k05","Period").ToString(),1,Int32.MaxValue),
                SettingBindingInteger(i_KS,Func.GetResource("TechLine.Ichimoku.k07","Period").ToString(),1,Int32.MaxValue),
                SettingBindingInteger(i_SSB,Func.GetResource("TechLine.MACD.k04","Period").ToString(),1,Int32.MaxValue)
            };
        }

        /// <summary>
        /// The order here matches the order of the colour bindings in TC_SetComponent.
        /// </summary>
        override public List<InfoItem> TC_GetInfoItemList() {
            return new List<InfoItem>() { infoItem1, infoItem2, infoItem3, infoItem4, infoItem5 };
        }



        /// <summary>
        /// idx is a bar index. Each value is read with the same offsets DrawData uses for that
        /// line, so the info shows what is drawn at that bar.
        /// </summary>
        override public void TC_ShowInfo(int idx) {
            if (TotalBarCount == 0) {
                clearInfo();
                return;
            }

            // An index outside the bars blanks every value instead of showing stale numbers.
            if (idx >= 0 && idx < TotalBarCount) {
                if (idx < list_k.Count) {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
                else {
                    infoItem1.C0 = "";
                }
                if (idx > i_TS.Value && idx - i_TS.Value < list_ts.Count) {
                    infoItem2.C0 = TransValueFormat(list_ts[idx - i_TS.Value]);
                }
                else {
                    infoItem2.C0 = "";
                }
                
                int kpIndex = i_KS.Value * 2;
                // infoItem4 is only computed inside this branch, so it is blank whenever the KS
                // value is blank.
                if (idx > i_KS.Value && idx - i_KS.Value < list_ks.Count) {
                    infoItem3.C0 = TransValueFormat(list_ks[idx - i_KS.Value]);
                    // Reads the same two entries that DrawData averages for NL at this bar.
                    if (idx - i_TS.Value < list_ts.Count && idx > kpIndex && idx >= i_TS.Value + i_KS.Value) {
                        infoItem4.C0 = TransValueFormat((list_ts[idx - i_TS.Value - i_KS.Value] + list_ks[idx - kpIndex]) / 2);
                    }
                    else {
                        infoItem4.C0 = "";
                    }
                }
                else {
                    infoItem3.C0 = "";
                    infoItem4.C0 = "";
                }
                // infoItem5 reads the SSB midpoint shifted forward by KS + SSB, like the S2 line.
                int ssbIndex = i_KS.Value + i_SSB.Value;
                if (idx > ssbIndex && idx - i_SSB.Value < list_ssb.Count) {
                    infoItem5.C0 = TransValueFormat(list_ssb[idx - ssbIndex]);
                }
                else {
                    infoItem5.C0 = "";
                }


            }
            else {
                clearInfo();
            }

        }

        /// <summary>
        /// Releases the data and nulls the info items and figures. Drawing and info methods
        /// dereference these, so they must not run after this call.
        /// </summary>
        override public void TC_Close() { //釋放記憶體
            base.TC_Close();
            list_k.Clear();
            list_ts.Clear();
            list_ks.Clear();
            list_ssb.Clear();
            map_MaxList.Clear();
            map_MinList.Clear();

            infoItem1 = null;
            infoItem2 = null;
            infoItem3 = null;
            infoItem4 = null;
            infoItem5 = null;

            kPathFigure = null;
            nhPathFigure = null;
            alPathFigure = null;
            nlPathFigure = null;
            s2PathFigure = null;
            IchimokuPathFigure = null;
        }

        /// <summary>
        /// The date text is only cleared while the control accepts hit tests.
        /// </summary>
        void clearInfo() {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem5.C0 = "";
            if (IsHitTestVisible) {
                setDateInfo("", "");
            }
        }

        /// <summary>
        /// The figure collection fields are kept so that TC_RedrawLastBar can reach each line's
        /// figure through index 0.
        /// </summary>
        private System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathNH = new System.Windows.Shapes.Path();
        private PathFigure nhPathFigure = new PathFigure();
        private PathFigureCollection nhPathFigureCollection = new PathFigureCollection();
        private PathGeometry nhPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathAL = new System.Windows.Shapes.Path();
        private PathFigure alPathFigure = new PathFigure();
        private PathFigureCollection alPathFigureCollection = new PathFigureCollection();
        private PathGeometry alPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathNL = new System.Windows.Shapes.Path();
        private PathFigure nlPathFigure = new PathFigure();
        private PathFigureCollection nlPathFigureCollection = new PathFigureCollection();
        private PathGeometry nlPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathS2 = new System.Windows.Shapes.Path();
        private PathFigure s2PathFigure = new PathFigure();
        private PathFigureCollection s2PathFigureCollection = new PathFigureCollection();
        private PathGeometry s2PathGeometry = new PathGeometry();

        /// <summary>
        /// The cloud has no separate figure collection; its figure goes into the geometry's own
        /// Figures collection.
        /// </summary>
        private System.Windows.Shapes.Path drawPathIchimoku = new System.Windows.Shapes.Path();
        private PathFigure IchimokuPathFigure = new PathFigure();
        private PathGeometry IchimokuPathGeometry = new PathGeometry();
        

    }
}
