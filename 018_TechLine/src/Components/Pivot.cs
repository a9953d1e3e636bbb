/*
 * Computes five price levels for each bar from the previous bar's base value and range, and draws
 * each level as its own WPF path on Tech_Canvas. TC_SetTechData rebuilds the levels for all bars
 * into three lists: list_hilo holds the full set per bar, while list_k and list_dn hold the outer
 * high and low levels. DrawData draws the visible slice of all five series, TC_SetRealTimeData
 * appends or overwrites the newest set, and TC_RedrawLastBar moves the last segment of each path.
 * The three lists are cleared and grown together, so one index addresses the same bar in each.
 */
using System.Linq;
using TechLine.Components.Base;

namespace TechLine.Components
{
    public class Pivot : BaseControl
    {
        /// <summary>
        /// Joins the title with the five values TC_ShowInfo last wrote, in PIV, R1, S1, R2, S2
        /// order, so the text reflects the most recently shown bar.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            return infoItem1.text_title.Text + " : " + infoItem1.C0 + " " +
                     infoItem2.C0 + " " + 
                     infoItem3.C0 + " " +
                     infoItem4.C0 + " " +
                     infoItem5.C0;
        }

        /// <summary>
        /// One info item per path, in the same order as the paths and the settings.
        /// </summary>
        InfoItem infoItem1 = new InfoItem();
        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();
        InfoItem infoItem4 = new InfoItem();
        InfoItem infoItem5 = new InfoItem();

        /// <summary>
        /// Default colors, used as strokes until TC_SetComponent parses others.
        /// </summary>
        System.Windows.Media.SolidColorBrush colorK = System.Windows.Media.Brushes.White;
        System.Windows.Media.SolidColorBrush colorNH = System.Windows.Media.Brushes.Cyan;
        System.Windows.Media.SolidColorBrush colorAL = System.Windows.Media.Brushes.Yellow;
        System.Windows.Media.SolidColorBrush colorNL = System.Windows.Media.Brushes.Red;
        System.Windows.Media.SolidColorBrush colorS2 = System.Windows.Media.Brushes.Green;

        /// <summary>
        /// list_k holds the highest level and list_dn the lowest for each bar. list_hilo holds the
        /// full set, with its volume, open and close fields reused for the base, R1 and S1.
        /// </summary>
        System.Collections.Generic.List<double> list_k = new System.Collections.Generic.List<double>();
        System.Collections.Generic.List<double> list_dn = new System.Collections.Generic.List<double>();
        System.Collections.Generic.List<DataPoint> list_hilo = new System.Collections.Generic.List<DataPoint>();

        /// <summary>
        /// Each level has its own path, figure and geometry. DrawData fills the figures.
        /// </summary>
        System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure kPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathGeometry kPathGeometry = new System.Windows.Media.PathGeometry();

        System.Windows.Shapes.Path drawPathNH = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure nhPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathGeometry nhPathGeometry = new System.Windows.Media.PathGeometry();

        System.Windows.Shapes.Path drawPathAL = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure alPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathGeometry alPathGeometry = new System.Windows.Media.PathGeometry();

        System.Windows.Shapes.Path drawPathNL = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure nlPathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathGeometry nlPathGeometry = new System.Windows.Media.PathGeometry();

        System.Windows.Shapes.Path drawPathS2 = new System.Windows.Shapes.Path();
        System.Windows.Media.PathFigure s2PathFigure = new System.Windows.Media.PathFigure();
        System.Windows.Media.PathGeometry s2PathGeometry = new System.Windows.Media.PathGeometry();

        /// <summary>
        /// Strokes are set from the default brushes so the paths draw before TC_SetComponent runs.
        /// TC_SetComponent assigns them again.
        /// </summary>
        public Pivot()
        {
            // Init Draw Data
            this.drawPathK.Stroke = colorK;
            this.drawPathK.StrokeThickness = 1;
            this.kPathGeometry.Figures.Add(kPathFigure);
            this.drawPathK.Data = kPathGeometry;

            // Init NH Value
            this.drawPathNH.Stroke = colorNH;
            this.drawPathNH.StrokeThickness = 1;

            this.nhPathGeometry.Figures.Add(nhPathFigure);
            this.drawPathNH.Data = nhPathGeometry;

            this.drawPathAL.Stroke = colorAL;
            this.drawPathAL.StrokeThickness = 1;
            this.alPathGeometry.Figures.Add(alPathFigure);
            this.drawPathAL.Data = alPathGeometry;

            this.drawPathNL.Stroke = colorNL;
            this.drawPathNL.StrokeThickness = 1;
            this.nlPathGeometry.Figures.Add(nlPathFigure);
            this.drawPathNL.Data = nlPathGeometry;

            this.drawPathS2.Stroke = colorS2;
            this.drawPathS2.StrokeThickness = 1;
            this.s2PathGeometry.Figures.Add(s2PathFigure);
            this.drawPathS2.Data = s2PathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathNH);
            Tech_Canvas.Children.Add(drawPathAL);
            Tech_Canvas.Children.Add(drawPathNL);
            Tech_Canvas.Children.Add(drawPathS2);

            // Only the first item gets a title, so the five values read as one line after it.
            infoItem1.text_title.Text = "Pivot";
            infoItem1.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
            infoItem4.text_value.Margin = new System.Windows.Thickness(0, 0, 3, 0);
        }

        #region BaseControl Override Functions

        public override void TC_SetComponent(string param)
        {
            // A non-empty string needs at least five fields, one color each in the order PIV, R1,
            // S1, R2, S2. Otherwise the current colors stay.
            if (param != "")
            {
                string[] data = param.Split(',');
                if (data.Count() >= 5)
                {
                    // Colors are parsed in order, so a bad entry logs the stack trace and leaves
                    // that color and all later ones at their previous brushes.
                    try
                    {
                        colorK = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[0])));
                        colorNH = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[1])));
                        colorAL = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[2])));
                        colorNL = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[3])));
                        colorS2 = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(data[4])));
                    }
                    catch (System.Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.StackTrace);
                    }

                    colorK.Freeze();
                    colorNH.Freeze();
                    colorAL.Freeze();
                    colorNL.Freeze();
                    colorS2.Freeze();
                }
            }

            // Assigned outside the parse branch, so an empty string still applies the current
            // brushes.
            this.drawPathK.Stroke = colorK;
            this.drawPathNH.Stroke = colorNH;
            this.drawPathAL.Stroke = colorAL;
            this.drawPathNL.Stroke = colorNL;
            this.drawPathS2.Stroke = colorS2;

            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
            infoItem5.SetPathColorBinding(drawPathS2);
        }

        public override string TC_GetParameter()
        {
            // Writes the five strokes in the order TC_SetComponent reads them back. A solid
            // brush's text form is a hex color that ColorConverter parses.
            return string.Format("{0},{1},{2},{3},{4}", drawPathK.Stroke, drawPathNH.Stroke, drawPathAL.Stroke, drawPathNL.Stroke, drawPathS2.Stroke);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars nothing is rebuilt or passed to setDataLimit.
            if (TotalBarCount == 0) return;

            if (refreshData)
            {
                list_hilo.Clear();
                list_dn.Clear();
                list_k.Clear();

                // Bar 0 has no previous bar, so it gets a default DataPoint and 0.0 in both outer
                // lists, which keeps the three lists aligned with the bars.
                DataPoint data = new DataPoint();
                list_hilo.Add(data);
                list_dn.Add(0.0);
                list_k.Add(0.0);

                // t1 holds one base value per bar. It is read at i - 1 below, because the lists
                // are indexed by the bar the levels apply to.
                System.Collections.Generic.List<double> t1 = TechFunc.TypicalPrice(this, 0);

                // Levels for bar i use bar i - 1's base P and range H - L. The fields are: high =
                // P + range, open = 2P - L, close = 2P - H, low = P - range, volume = P. Example:
                // P = 10, H = 12, L = 8 give 14, 12, 8, 6 and 10.
                for (int i = 1; i < TotalBarCount; i++)
                {
                    TechLine.Controller.KData itemData = GetBarData(i - 1);
                    data = new DataPoint();
                    data.high = t1[i - 1] + (itemData.High - itemData.Low);
                    data.open = t1[i - 1] * 2 - itemData.Low;
                    data.close = t1[i - 1] * 2 - itemData.High;
                    data.low = t1[i - 1] - (itemData.High - itemData.Low);
                    data.volume = t1[i - 1];
                    list_hilo.Add(data);
                    list_dn.Add(data.low);
                    list_k.Add(data.high);
                }
            }

            // The outer levels go to setDataLimit, the high one with false and the low one with
            // true. When P lies between L and H, 2P - L is at most P + range and 2P - H is at
            // least P - range, so the inner levels stay between the two outer ones.
            setDataLimit(list_k, 0, false, 0);
            setDataLimit(list_dn, 0, true, 0);
        }

        void DrawData()
        {
            // Stores the unit height for TC_RedrawLastBar.
            TC_DrawDataUnitH = UnitHeight;
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0) return;

            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();

            int drawViewBarCount = ViewBarCount;
            if (drawViewBarCount == 0) return;

            // Points sit at the center of each bar slot: x = j * BarWidth + BarWidth / 2.
            double pointAdjust = BarWidth / 2;
            int startIdx = ViewBarIndex;

            double pointX = -1;
            double pointY_k = -1.0, pointY_dn = -1.0;
            double pointY_0 = -1.0, pointY_1 = -1.0, pointY_2 = -1.0;
            // All five figures get a point for each visible bar in the same pass, so they end with
            // equal segment counts. TC_RedrawLastBar depends on this.
            for (int i = startIdx, j = 0; j < drawViewBarCount && i < list_k.Count; i++, j++)
            {
                if (i < 0) break;

                pointX = (j * BarWidth) + pointAdjust;
                // The base, R1 and S1 come from list_hilo and the outer levels from list_k and
                // list_dn. All five are mapped to y with the same unit height.
                pointY_k = GetTechLineY(list_hilo[i].volume, unitHeight);
                pointY_dn = GetTechLineY(list_hilo[i].open, unitHeight);
                pointY_0 = GetTechLineY(list_hilo[i].close, unitHeight);

                pointY_1 = GetTechLineY(list_k[i], unitHeight);
                pointY_2 = GetTechLineY(list_dn[i], unitHeight);

                if (j == 0)
                {
                    kPathFigure.StartPoint = new System.Windows.Point(pointX, pointY_k);
                    nhPathFigure.StartPoint = new System.Windows.Point(pointX, pointY_dn);
                    alPathFigure.StartPoint = new System.Windows.Point(pointX, pointY_0);

                    nlPathFigure.StartPoint = new System.Windows.Point(pointX, pointY_1);
                    s2PathFigure.StartPoint = new System.Windows.Point(pointX, pointY_2);
                }
                else
                {
                    kPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY_k), true));
                    nhPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY_dn), true));
                    alPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY_0), true));

                    nlPathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY_1), true));
                    s2PathFigure.Segments.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, pointY_2), true));
                }
            }
        }

        /// <summary>
        /// Uses the previous bar's typical price and range, like the full rebuild. isAdd appends a
        /// new set of levels. Otherwise the last set is overwritten.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // At least one bar is needed.
            if (TotalBarCount < 1) return;

            DataPoint data = new DataPoint();
            // With a single bar there is no previous bar, and the levels stay at their defaults
            // like bar 0 of the rebuild. Example with the previous bar at H 12, L 8, C 10: t = 10,
            // so high is 14, open 12, close 8 and low 6.
            if (TotalBarCount >= 2)
            {
                TechLine.Controller.KData itemData = GetBarData(TotalBarCount - 2);

                double t = (itemData.High + itemData.Low + itemData.Close) / 3.0;
                data.high = t + (itemData.High - itemData.Low);
                data.open = t * 2 - itemData.Low;
                data.close = t * 2 - itemData.High;
                data.low = t - (itemData.High - itemData.Low);
                data.volume = t;
            }

            if (isAdd)
            {
                list_hilo.Add(data);
                list_dn.Add(data.low);
                list_k.Add(data.high);
            }
            else
            {
                // Overwrites only when the lists already have entries. On an empty list the update
                // is dropped.
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = data.high;
                    list_dn[list_dn.Count - 1] = data.low;
                    list_hilo[list_hilo.Count - 1] = data;
                }
            }

            // View bounds are compared against values divided by 1e+10. Both the maximum and the
            // minimum are checked in the same call.
            if (TC_viewMax < data.high / 1e+10)
            {
                TC_viewMax = data.high / 1e+10;
            }

            if (TC_viewMin > data.low / 1e+10)
            {
                TC_viewMin = data.low / 1e+10;
            }
        }

        // 실시간 차트 시에 서버에서 해당 분(1시간, 1일 등등) 봉 타임이 변경되어 현재 봉이 만들어 질 때
        // 다시 그려주어야 하는 동작
        public override void TC_RedrawLastBar()
        {
            // Uses the unit height stored by the last DrawData. The call does nothing before a
            // draw, with an inverted scale, or when fewer than two points were drawn.
            double unitHeight = TC_DrawDataUnitH;
            if (unitHeight <= 0) return;

            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;
            if (scaleMax < scaleMin) return;

            if (kPathFigure.Segments.Count < 1 || list_k.Count == 0) return;

            double drawY = GetTechLineY(list_hilo.Last().volume, unitHeight);
            double drawY2 = GetTechLineY(list_hilo.Last().open, unitHeight);
            double drawY3 = GetTechLineY(list_hilo.Last().close, unitHeight);
            double drawY4 = GetTechLineY(list_k.Last(), unitHeight);
            double drawY5 = GetTechLineY(list_dn.Last(), unitHeight);
            // The K path's last segment index and x serve all five paths, which holds because
            // DrawData adds segments to all of them together.
            int lastIndex = kPathFigure.Segments.Count - 1;
            double pointX = ((System.Windows.Media.LineSegment)kPathFigure.Segments.Last()).Point.X;

            // Each replacement keeps the x and takes its y from the newest entry in list_hilo,
            // list_k or list_dn.
            kPathFigure.Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY), true);
            nhPathFigure.Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY2), true);
            alPathFigure.Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY3), true);

            nlPathFigure.Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY4), true);
            s2PathFigure.Segments[lastIndex] = new System.Windows.Media.LineSegment(new System.Windows.Point(pointX, drawY5), true);
        }

        /// <summary>
        /// Each label is a level prefix joined to a localized color caption. The order matches
        /// TC_SetComponent.
        /// </summary>
        public override System.Collections.Generic.List<ParamControl> TC_ShowSettingItem()
        {
            return new System.Collections.Generic.List<ParamControl>()
            {
                SettingBindingColor(this.drawPathK, "PIV" + I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingColor(this.drawPathNH, "R1" + I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingColor(this.drawPathAL, "S1" + I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingColor(this.drawPathNL, "R2" + I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                SettingBindingColor(this.drawPathS2, "S2" + I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
            };
        }

        public override System.Collections.Generic.List<InfoItem> TC_GetInfoItemList()
        {
            return new System.Collections.Generic.List<InfoItem>()
            {
                infoItem1, infoItem2, infoItem3, infoItem4, infoItem5,
            };
        }

        public override void TC_ShowInfo(int idx)
        {
            // With no bars the values are cleared and the method stops.
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                // An index within the bars but past the lists leaves the previous values shown.
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_hilo[idx].volume);
                    infoItem2.C0 = TransValueFormat(list_hilo[idx].open);
                    infoItem3.C0 = TransValueFormat(list_hilo[idx].close);
                    infoItem4.C0 = TransValueFormat(list_k[idx]);
                    infoItem5.C0 = TransValueFormat(list_dn[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// Blanks all five values before the date reset.
        /// </summary>
        void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem5.C0 = "";
            // Freeze 시에는 정보가 업데이트 되지 않으므로 기본값으로 변경
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }

        #endregion

    }
}
