/*
 * Computes and draws a single-line indicator from bar closes and volumes: each bar's volume counts
 * as up, down or unchanged against the previous close, and a window's value is (up + unchanged/2)
 * / (down + unchanged/2). TC_SetComponent applies the "color,period[,1]" settings, TC_SetTechData
 * rebuilds list_k for every bar, and TC_SetRealTimeData appends or overwrites only its last entry.
 * DrawData turns the visible slice of list_k into one polyline on kPathFigure, and
 * TC_RedrawLastBar moves only that polyline's final vertex. list_k is shared by every method and
 * holds one value per bar index, starting with 0 for bar 0.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class VR : BaseControl
    {
        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// One indicator value per bar, indexed like GetBarData; DrawData, TC_ShowInfo and
        /// showScaleItem all read it by that index.
        /// </summary>
        List<double> list_k = new List<double>();

        Path drawPathK = new Path();
        /// <summary>
        /// The only figure in the geometry; redraws clear and refill its segments rather than
        /// building new path objects, and TC_RedrawLastBar reaches it as kPathFigureCollection[0].
        /// </summary>
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// The window length in bars; the settings dialog limits it to at least 1.
        /// </summary>
        public BaseProperty<int> m_VR = new BaseProperty<int>(0);
        bool isLastPrice = false;
        public VR()
        {
            this.drawPathK.StrokeThickness = 1;

            // The figure, collection, geometry and visible Path are linked once here, so later
            // changes to kPathFigure's segments show up on the canvas without rewiring.
            this.kPathFigureCollection.Add(this.kPathFigure);
            this.kPathGeometry.Figures = this.kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;

            this.Tech_Canvas.Children.Add(this.drawPathK);
        }

        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                // Expected form is "color,period" with an optional third field; "1" there turns
                // the value tag on by default.
                string[] split = param.Split(',');
                if (split.Count() >= 2)
                {
                    try
                    {
                        // If the color parses but the period does not, the new color is kept and
                        // only the period stays unchanged, because both assignments sit in the
                        // same try block.
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(split[0]));
                        this.m_VR.Value = int.Parse(split[1]);
                        if (split.Length >= 3 && split[2] == "1")
                        {
                            this.isLastPrice = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.StackTrace });
                    }
                    // The brush is frozen whether or not parsing worked.
                    this.colorK.Freeze();
                   

                }
            }
            // The show-tag setting is fetched once; later calls keep that object, so a changed
            // third field only matters the first time.
            if (this.isShowPriceTag == null)
            {
                this.isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "VR", this.isLastPrice) as BaseProperty<bool>;
            }
            this.drawPathK.Stroke = this.colorK;
            this.infoItem1.SetPathColorBinding(this.drawPathK); //信息欄位
            this.DecimalCnt = 2;
            this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);

        }

        public override string TC_GetParameter()
        {
            // Writes the same comma order that TC_SetComponent reads; a SolidColorBrush prints as
            // a hex color string that ColorConverter can parse back.
            return string.Format("{0},{1},{2}", this.drawPathK.Stroke, this.m_VR.Value, this.isShowPriceTag.Number);
        }
        /// <summary>
        ///訊號繪圖進入點
        /// </summary>
        public override void TC_DrawTech()
        {
            this.DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars the list and its data limits stay as they were.
            if (this.TotalBarCount == 0)
            {
                return;
            }

            // When refreshData is false the list is kept and only the value range is recomputed.
            if (refreshData == true)
            {
                this.TC_Period = "(" + this.m_VR.Value.ToString() + ")";
                this.infoItem1.text_title.Text = "VR" + this.TC_Period;
                this.list_k.Clear();
                double K_U = 0;
                double K_D = 0;
                double K_NC = 0;
                double K_S = 0;
                // Bar 0 has no previous close to compare with, so it gets a fixed 0.
                this.list_k.Add(0);
                for (int i = 1; i < this.TotalBarCount; i++)
                {
                    KData current = this.GetBarData(i);
                    KData before = this.GetBarData(i - 1);

                    //首次計算資料
                    if (i <= this.m_VR.Value)
                    {
                        if (current.Close > before.Close)
                        {
                            K_U += current.Volume;
                        }
                        else if (current.Close < before.Close)
                        {
                            K_D += current.Volume;
                        }
                        else
                        {
                            K_NC += current.Volume;
                        }
                    }
                    else
                    {
                        // Past the period, the window of the last m_VR bars is summed again from
                        // scratch, each bar compared with the one before it; the earliest bar read
                        // is i - m_VR, which is at least 0 here.
                        K_U = 0;
                        K_D = 0;
                        K_NC = 0;

                        for (int j = 0; j < this.m_VR.Value; j++)
                        {
                            KData current_2 = this.GetBarData(i - j);
                            KData before_2 = this.GetBarData(i - j - 1);

                            if (current_2.Close > before_2.Close)
                            {
                                K_U += current_2.Volume;
                            }
                            else if (current_2.Close < before_2.Close)
                            {
                                K_D += current_2.Volume;
                            }
                            else
                            {
                                K_NC += current_2.Volume;
                            }
                        }
                    }
                    K_S = K_D + K_NC / 2;
                    // An empty denominator (no down or unchanged volume) stores 0, not an infinite
                    // ratio.
                    if (K_S > 0)
                    {
                        this.list_k.Add((K_U + K_NC / 2) / K_S);
                    }
                    else
                    {
                        this.list_k.Add(0);
                    }

                }

            }
            this.setDataLimit(this.list_k, 2, false, 0);
        }
        //繪製整體圖形

        private void DrawData()
        {
            // Stores the unit height that TC_RedrawLastBar later uses.
            this.TC_DrawDataUnitH = this.UnitHeight;
            double unitH = this.TC_DrawDataUnitH;

            if (unitH <= 0)
            {
                return;
            }

            this.kPathFigure.Segments.Clear();

            int count = this.ViewBarCount;//可見項目數量

            if (count == 0)
            {
                return;
            }

            // Points sit at bar centers: with BarWidth 8, the first visible bar is at x=4 and the
            // third at x=20.
            double half = this.BarWidth / 2;

            int viewIdx = this.ViewBarIndex;
            double oneX = -1;
            double oneY = -1;
            // The loop stops at the end of list_k even when fewer than count bars are drawn; the
            // first point becomes StartPoint and every later one a LineSegment.
            for (int i = viewIdx, idx = 0; idx < count && i < this.list_k.Count; i++, idx++)
            {
                if (i < 0) break;
                oneX = idx * this.BarWidth + half;
                oneY = GetTechLineY(this.list_k[i], unitH);
                if (idx == 0)
                {
                    this.kPathFigure.StartPoint = new Point(oneX, oneY);
                }
                else
                {
                    this.kPathFigure.Segments.Add(new LineSegment(new Point(oneX, oneY), true));
                }
            }
            // Passing the visible count makes the tag show the rightmost visible bar's value.
            this.showScaleItem(count);
        }

        /// <summary>
        /// With idx &gt; 0 the tag shows bar ViewBarIndex + idx - 1, the last visible one; with the
        /// default -1 it shows the newest value. An empty dictionary is still passed on, so a
        /// hidden or missing value clears the tag.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> drawItems = new Dictionary<string, string>();
            if (this.isShowPriceTag.Value && this.list_k.Count > 0)
            {
                if (idx > 0)
                {

                    int realIdx = this.ViewBarIndex + idx - 1;

                    if (realIdx < this.list_k.Count)
                    {
                        drawItems.Add("value", TransValueFormat(this.list_k[realIdx]));
                    }


                }
                else
                {
                    drawItems.Add("value", TransValueFormat(this.list_k.Last()));
                }

            }

            this.TC_ScaleInterface.TC_DrawItem(drawItems);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (this.TotalBarCount < 1) return;

            int lastIndex = this.TotalBarCount - 1;
            double K_U = 0;
            double K_D = 0;
            double K_NC = 0;
            double K_S = 0;

            // While the newest bar is within the period, all bars from 1 on are summed, matching
            // the cumulative early rule in TC_SetTechData.
            if (lastIndex <= this.m_VR.Value)
            {
                for (int i = 1; i < TotalBarCount; i++)
                {
                    KData current = this.GetBarData(i);
                    KData before = this.GetBarData(i - 1);
                    if (current.Close > before.Close)
                    {
                        K_U += current.Volume;
                    }
                    else if (current.Close < before.Close)
                    {
                        K_D += current.Volume;
                    }
                    else
                    {
                        K_NC += current.Volume;
                    }
                }
            }
            else
            {
                // Otherwise the same m_VR-bar window ending at the newest bar is summed, so the
                // result equals what a full refresh would store there.
                for (int j = 0; j < this.m_VR.Value; j++)
                {
                    KData current_2 = this.GetBarData(lastIndex - j);
                    KData before_2 = this.GetBarData(lastIndex - j - 1);

                    if (current_2.Close > before_2.Close)
                    {
                        K_U += current_2.Volume;
                    }
                    else if (current_2.Close < before_2.Close)
                    {
                        K_D += current_2.Volume;
                    }
                    else
                    {
                        K_NC += current_2.Volume;
                    }
                }
            }

            K_S = K_D + K_NC / 2;

        

            // isAdd appends a value for a new bar; otherwise the value for the bar still forming
            // is overwritten.
            if (isAdd)
            {
                if (K_S > 0)
                {
                    this.list_k.Add((K_U + K_NC / 2) / K_S);
                }
                else
                {
                    this.list_k.Add(0);
                }

            }
            else if (this.list_k.Count > 0)
            {
                if (K_S > 0)
                {
                    this.list_k[this.list_k.Count - 1] = (K_U + K_NC / 2) / K_S;
                }
                else
                {
                    this.list_k[this.list_k.Count - 1] = 0;
                }
            }


            // An update without isAdd on an empty list stores nothing, so there is no value for
            // the view range.
            if (this.list_k.Count == 0) return;

            // The view range only grows here, and because of the else-if, a value above the
            // maximum is never also checked against the minimum.
            if (this.TC_viewMax < this.list_k.Last())
            {
                this.TC_viewMax = this.list_k.Last();
            }
            else if (this.TC_viewMin > this.list_k.Last())
            {
                this.TC_viewMin = this.list_k.Last();
            }//計算最大最小值



        }

        public override void TC_RedrawLastBar()
        {
            // Relies on the unit height stored by the last DrawData call.
            double unitH = this.TC_DrawDataUnitH;
            if (unitH <= 0)
            {
                return;
            }

            double cmax = this.TC_scaleMax;
            double cmin = this.TC_scaleMin;

            if (cmax < cmin)
            {
                return;
            }

            // At least one segment is needed, meaning two drawn points; the last segment is then
            // the newest visible bar's vertex.
            if (this.kPathFigureCollection[0].Segments.Count < 1 || this.list_k.Count == 0)
            {
                return;
            }
            //K資料線
            double K_y = this.GetTechLineY(this.list_k.Last(), unitH);

            int index = this.kPathFigureCollection[0].Segments.Count - 1;
            // The old x is kept and only y changes, so the bar spacing set by DrawData stays
            // intact.
            double X = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[index] = new LineSegment(new Point(X, K_y), true);

            // Without an index the tag shows the newest value.
            this.showScaleItem();
        }


        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> bindList = new List<ParamControl>();
            bindList.Add(BaseControl.SettingBindingInteger(m_VR, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue)); //計算週期
            bindList.Add(BaseControl.SettingBindingColor(this.drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0));
            bindList.Add(BaseControl.SettingBindingBoolean(this.isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));
            return bindList;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { this.infoItem1 };
        }

        public override void TC_ShowInfo(int idx)
        {
            if (this.TotalBarCount == 0)
            {
                this.clearInfo();
                return;
            }
            // The index must fall inside the bars; an index past list_k leaves the previous text
            // in place instead of clearing it.
            if (idx >= 0 && idx < this.TotalBarCount) //idx為最左邊 < 全部資料數
            {
                if (idx < this.list_k.Count)
                {
                    this.infoItem1.C0 = TransValueFormat(this.list_k[idx]);
                }
            }
            else
            {
                this.clearInfo();
            }
        }
        private void clearInfo()
        {
            this.infoItem1.C0 = "";
            // The date fields are cleared only when the control takes hit tests.
            if (this.IsHitTestVisible)
            {
                this.setDateInfo("", "");
            }
        }
    }
}
