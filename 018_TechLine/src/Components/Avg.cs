/*
 * Draws a moving-average line of closing price (ChartType 0) or of volume (any other ChartType) on
 * the chart canvas, with an optional gradient fill under it and a small triangle marking a bar
 * near the averaging window. In the main container it also adds a horizontal line at the latest
 * average and a hover dot. TC_SetComponent parses the comma-separated settings and wires brushes,
 * TC_SetTechData fills list_avg (one entry per bar index) through TechFunc.SMA, and TC_DrawTech
 * rebuilds the path segments for the visible bars. For real-time ticks, TC_SetRealTimeData
 * recomputes the last average and TC_RedrawLastBar moves only the final segment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using I4Framework;
using TechLine.Components.Base;
using TechLine.Controller;
using System;
using Path = System.Windows.Shapes.Path;

namespace TechLine.Components
{


  /// <summary>
  /// ***** 주가이동평균 또는 거래량이동평균 그래프 *****
  /// </summary>
  public class Avg : BaseControl
  {
    private Ellipse myRound;
    
    /// <summary>
    /// View start index and visible bar count, copied from ViewBarIndex and ViewBarCount on each
    /// DrawData call.
    /// </summary>
    private int m_index;
    private int m_count;
    
    private BaseProperty<int> avg_day = new BaseProperty<int>(0);
    private BaseProperty<bool> isFillLine = new BaseProperty<bool>(false);
    /// <summary>
    /// Indexed like the bars: list_avg[i] is the average ending at bar i; leading entries may be
    /// NaN and are skipped when drawing.
    /// </summary>
    private List<double> list_avg = new List<double>();

    private SolidColorBrush line_color = Brushes.White;
    private int line_thickness = 1;
    private InfoItem infoItem2 = new InfoItem();
    private bool isLastPrice;
    /// <summary>
    /// Last fill state applied to drawPath2.Fill; it starts false, so the gradient brush is built
    /// only once isFillLine becomes true.
    /// </summary>
    private bool OldisFillLine;

    private Path triangle = new Path();
    private PathGeometry trianglePathGeometry = new PathGeometry();
    private PathFigure triangleFigure = new PathFigure();
    /// <summary>
    /// Each figure is attached to its geometry and path once here; later code only clears and
    /// re-adds segments. Canvas children order sets drawing order, so the triangle sits beneath the
    /// lines.
    /// </summary>
    public Avg()
    {
      trianglePathGeometry.Figures.Add(triangleFigure);
      triangle.Data = trianglePathGeometry;
      triangle.IsHitTestVisible = false;
      Tech_Canvas.Children.Add(triangle);

      myPathGeometry.Figures.Add(myPathFigure);
      drawPath.Data = myPathGeometry;
      drawPath.IsHitTestVisible = false;

      myPathGeometryLast.Figures.Add(myPathFigureLast);
      drawPathLast.Data = myPathGeometryLast;
      drawPathLast.IsHitTestVisible = false;

      myPathGeometry2.Figures.Add(myPathFigure2);
      drawPath2.Data = myPathGeometry2;
      drawPath2.IsHitTestVisible = false;
      // The fill path gets a transparent stroke so only its gradient shows and the visible line
      // comes from drawPath.
      drawPath2.Stroke = Brushes.Transparent;

      Tech_Canvas.Children.Add(drawPath);
      Tech_Canvas.Children.Add(drawPathLast);
      Tech_Canvas.Children.Add(drawPath2);
    }

    public override string TC_GetInfo(int idx)
    {
      // line_type is set from ChartType in TC_SetComponent, so a ChartType of 1 contributes no
      // info text.
      if (infoItem2.line_type == 1)
        return "";
      else
        return infoItem2.text_title.Text + " : " + infoItem2.C0;
    }

    public override bool TC_TechLineOnLine(int idx, Point P)
    {
      // Always reports the point as not on this line.
      return false;
    }
    public override void TC_SetComponent(string param)
    {
      if (param != "")
      {
        string[] temp_array = param.Split(',');
        if (temp_array.Length > 1)
        {
          int period = 0;
          if (int.TryParse(temp_array[0], out period) == false)
          {
            period = 5;
          }
          avg_day.Value = period;
          infoItem2.line_type = ChartType;
          // A bad color or thickness throws and is only logged; values parsed before the failure
          // keep them and the rest stay at defaults.
          try
          {
            line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(temp_array[1]);
            if (temp_array.Length >= 3)
            {
              line_thickness = int.Parse(temp_array[2]);
              if (temp_array.Length >= 4)
              {
                if (temp_array[3] == "1")
                  isLastPrice = true;
                if (temp_array.Length > 4)
                {
                  if (temp_array[4] == "1")
                    isFillLine.Value = true;
                }
              }
            }
          }
          catch (Exception ex)
          {
            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { ex.StackTrace });
          }
        }
      }

      // Looked up once per instance and keyed by ChartType; isLastPrice only serves as the default
      // value of that shared setting.
      if (isShowPriceTag == null)
        isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty,"AVG"+ChartType.ToString(), isLastPrice) as BaseProperty<bool>;

      line_color.Freeze();
      drawPath.Stroke = line_color;
      drawPath.StrokeThickness = line_thickness;
      TC_ScaleInterface.SetPathColorBinding(drawPath);


      triangle.Stroke = line_color;

      drawPathLast.Stroke = line_color;
      drawPathLast.StrokeThickness = line_thickness;

      // For ChartType 1 the scale minimum is pinned to 0 and values show two decimals.
      if (ChartType == 1)
      {
        TC_scaleOldMin = 0;
        DecimalCnt = 2;
      }

      if (TC_Container == 0) // 0 : chart 1 : scale 2 : main
      {
        infoItem2.SetPathColorBinding(drawPath);
      }
      else if (TC_Container == 2)
      {
        infoItem2.SetTextBinding(TC_mainCtrl);
        // An 8x8 marker whose position TC_ShowInfo offsets by 4 so it is centered on the hovered
        // point.
        myRound = new Ellipse();
        myRound.Height = 8;
        myRound.Width = 8;
        TC_mainCtrl.TC_SetGlobalBinding(myRound, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor);
        TC_mainCtrl.TC_SetGlobalBinding(myRound, Shape.FillProperty, GlobalSettingKey.CrossLineColor);
        var mathPathGeometry = new PathGeometry();
        mathPathGeometry.Figures.Add(myPathFigure3);
        drawPath3.Data = mathPathGeometry;
        drawPath3.IsHitTestVisible = false;
        // drawPath3 exists on the canvas only in the main container, which is also the only case
        // in which drawPriceLine fills it.
        Tech_Canvas.Children.Add(drawPath3);
      }
    }

    private Path drawPath3 = new Path();
    private PathFigure myPathFigure3 = new PathFigure();

    public override void TC_DrawTech()
    {
      DrawData();
    }

    private Path drawPath = new Path();
    private PathFigure myPathFigure = new PathFigure();
    private PathGeometry myPathGeometry = new PathGeometry();

    private Path drawPathLast = new Path();
    private PathFigure myPathFigureLast = new PathFigure();
    private PathGeometry myPathGeometryLast = new PathGeometry();

    public override void TC_ClearView()
    {
      base.TC_ClearView();
      triangleFigure.Segments.Clear();

      myPathFigure.Segments.Clear();
      myPathFigureLast.Segments.Clear();
      myPathFigure2.Segments.Clear();
      myPathFigure3.Segments.Clear();

      // In the main container the main scale's item for this row is also taken off its canvas.
      if (TC_Container == 2)
      {
        BaseScale mainScale = TC_mainCtrl.TC_GetMainScale(TC_row);
        mainScale.Item_Canvas.Children.Remove(mainScale.tItem);
      }
    }

    /// <summary>
    /// Only a refresh rebuilds the title and the averages; setDataLimit runs on every call with the
    /// current list and period.
    /// </summary>
    public override void TC_SetTechData(bool refreshData)
    {
      if (refreshData)
      {
        TC_Period = "(" + avg_day.Value + ")";
        if (ChartType == 0)
        {
          infoItem2.text_title.Text = Func.GetResource("InfoItem.k07", "Avg Price") + TC_Period;
        }
        else
        {
          infoItem2.text_title.Text = Func.GetResource("InfoItem.k08", "Avg Volume") + TC_Period;
        }

        list_avg.Clear();
        list_avg = TechFunc.SMA(avg_day.Value, this, ChartType, TC_mainCtrl.m_nShowVolumeDivUnit);
      }

      setDataLimit(list_avg, ChartType, false, avg_day.Value);
    }

    private void DrawData()
    {
      // DrawData is where TC_DrawDataUnitH is stored; drawPriceLine, TC_RedrawLastBar and
      // TC_ShowInfo read it and do nothing until it is positive.
      TC_DrawDataUnitH = UnitHeight; // 단위높이
      double drawDataUnitH = TC_DrawDataUnitH;
      if (drawDataUnitH <= 0) return;

      triangleFigure.Segments.Clear();
      // Bar just before the last avg_day bars. Example: 100 bars, period 5 gives bar 94, drawn
      // only if it lies in the visible range, at x = (94 - ViewBarIndex) * BarWidth + BarWidth /
      // 2.
      var lastbar = TotalBarCount - avg_day.Value - 1;
      if (lastbar >= ViewBarIndex && lastbar < ViewBarIndex + ViewBarCount )
      {
        var lastx = (lastbar - ViewBarIndex) * BarWidth + BarWidth / 2;
        // TC_scaleMin is multiplied back by the same factor TC_SetRealTimeData divides price
        // averages by before comparing them with the view range.
        var lasty = GetTechLineY(TC_scaleMin*10000000000, drawDataUnitH);
        triangleFigure.StartPoint = new Point(lastx, lasty);
        // Apex at the computed point, base 14 units below and 14 wide, closed back to the apex.
        triangleFigure.Segments.Add(new LineSegment(new Point(lastx+7, lasty+14), isStroked: true));
        triangleFigure.Segments.Add(new LineSegment(new Point(lastx-7, lasty+14), isStroked: true));
        triangleFigure.Segments.Add(new LineSegment(new Point(lastx, lasty), isStroked: true));
      }

      myPathFigure.Segments.Clear();
      // The real-time last-segment figure is cleared too, so TC_RedrawLastBar splits the line
      // again after each full draw.
      myPathFigureLast.Segments.Clear();
      myPathFigure2.Segments.Clear();
      myPathFigure3.Segments.Clear();

      // 현재 차트에 표시할 개수
      m_count = ViewBarCount;

      // 차트에 표시할 개수가 0 이면 그리지 않는다.
      if (m_count == 0)
      {
        return;
      }

      if (TotalBarCount < avg_day.Value)
        return;

      m_index = ViewBarIndex;

      double x = -1;
      double y = -1;

      if (list_avg.Count > 0)
      {
        if (Tech_Canvas.ActualHeight <= 0)
        {
          return;
        }

        if (ChartType == 1)
        {
          if (TC_viewMax < 0 || TC_viewMin < 0)
          {
            return;
          }
        }

        if (drawDataUnitH <= 0)
          return;

        double gap = BarWidth / 2;

        // idx walks bar indexes from the view start while j counts screen slots, so x follows j;
        // the loop stops at the list end or past the last bar.
        for (int idx = m_index, j = 0; j < m_count && idx < list_avg.Count; ++idx, ++j)
        {
          if (idx < 0 || idx > TotalBarCount - 1)
            break;

          double data = list_avg[idx];
          // NaN entries add no point, so the first real average becomes StartPoint and later
          // points connect across any skipped slot.
          if (double.IsNaN(data))
            continue;

          x = (j * BarWidth) + gap;

          y = GetTechLineY(data, drawDataUnitH);
          if (myPathFigure.Segments.Count == 0)
          {
            // The first point is both StartPoint and a zero-length segment; TC_RedrawLastBar
            // relies on segment counts that include it.
            myPathFigure.StartPoint = new Point(x, y);
          }

          myPathFigure.Segments.Add(new LineSegment(new Point(x, y), isStroked: true));
          if (isFillLine.Value)
            myPathFigure2.Segments.Add(new LineSegment(new Point(x, y), isStroked: true));
        }

        drawPriceLine();

        // The fill figure starts at the canvas bottom under the first point and ends at the bottom
        // under the last x, so its fill closes the area below the line.
        if (isFillLine.Value && myPathFigure.Segments.Count > 0)
        {
          myPathFigure2.StartPoint = new Point(((LineSegment)myPathFigure.Segments.First()).Point.X, Tech_Canvas.ActualHeight + CanvasBoundOffset);
          myPathFigure2.Segments.Add(new LineSegment(new Point(x, Tech_Canvas.ActualHeight + CanvasBoundOffset), isStroked: true));
        }

        if (OldisFillLine != isFillLine.Value)
        {
          OldisFillLine = isFillLine.Value;

          if (isFillLine.Value)
          {
            // Gradient runs top to bottom in relative units, from the line color to fully
            // transparent.
            LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush(((SolidColorBrush)drawPath.Stroke).Color,
                    Color.FromArgb(0, 255, 255, 255),
                    new Point(0, 0), new Point(0, 1));
            drawPath2.Fill = myLinearGradientBrush;
          }
          else
          {
            drawPath2.Fill = null;
          }
        }
        // Passing the visible count makes showScaleItem pick the last visible bar.
        showScaleItem(m_count);
      }
    }

    private void showScaleItem(int idx = -1)
    {
      Dictionary<string, string> itemDict = new Dictionary<string, string>();

      // When the tag is off or there is no data, an empty dictionary is still sent to the scale.
      if (isShowPriceTag.Value && list_avg.Count > 0)
      {
        if (TC_Container == 2)
        {
          // The main container shows the latest real-time close, not the average: red above the
          // reference price, green below, gray when equal.
          KData tData = TC_mainCtrl.realData.Clone();
          itemDict.Add("value", TransValueFormat(tData.Close));
          if (tData.Close > TC_mainCtrl.TC_RefPrice)
          {
            itemDict.Add("color", "Red");
          }
          else if (tData.Close < TC_mainCtrl.TC_RefPrice)
          {
            itemDict.Add("color", "Green");
          }
          else
          {
            itemDict.Add("color", "Gray");
          }
        }
        else
        {
          if (idx >= 0)
          {
            // Last visible bar: with ViewBarIndex 50 and 40 visible bars this is 89; if that is
            // past the list, the last average is used.
            var nidx = ViewBarIndex + idx - 1;
            if (nidx < list_avg.Count)
            {
              itemDict.Add("value", TransValueFormat(list_avg[nidx]));
            }
            else
            {
              itemDict.Add("value", TransValueFormat(list_avg.Last()));
            }
          }
          else
          {
            itemDict.Add("value", TransValueFormat(list_avg.Last()));
          }
        }
      }

      // 스케일에 등록한다.
      TC_ScaleInterface.TC_DrawItem(itemDict);
    }

    //그려준다(TechLine 사용)
    private void drawPriceLine()
    {
      //DrawData에서 모든 조건 만족시 호출
      double drawDataUnitH = TC_DrawDataUnitH;
      if (drawDataUnitH <= 0)
        return;

      if (TC_Container == 2)
      {
        myPathFigure3.Segments.Clear();

        var data = list_avg.Last();
        double axisY = GetTechLineY(data, drawDataUnitH);
        // The line is drawn only when the latest average falls within the canvas height.
        if (axisY >= 0 && axisY <= Tech_Canvas.ActualHeight)
        {
          myPathFigure3.StartPoint = new Point(0, axisY);
          myPathFigure3.Segments.Add(new LineSegment(new Point(Tech_Canvas.ActualWidth, axisY), isStroked: true));
          KData bar = GetLastBarData();
          // Colored by the last bar: green when it closed below its open, red when above, gray
          // when equal.
          if (bar.Open > bar.Close)
          {
            drawPath3.Stroke = Brushes.Green;
          }
          else if (bar.Open < bar.Close)
          {
            drawPath3.Stroke = Brushes.Red;
          }
          else
          {
            drawPath3.Stroke = Brushes.Gray;
          }
        }
      }
    }

    // 실시간 데이타를 처리한다.
    public override void TC_SetRealTimeData(bool isAdd = false)
    {
      if (TotalBarCount < avg_day.Value)
        return;

      // Recomputes only the newest average from the last avg_day bars: closes 100, 110, 120 with
      // period 3 give 330 / 3 = 110.
      long sum = 0;
      for (int i = 0; i < avg_day.Value && i < TotalBarCount; i++)
      {
        long lAvg;

        KData nData = GetBarData(TotalBarCount - 1 - i);
        if (ChartType == 0)
          lAvg = nData.Close;
        else
          lAvg = nData.Volume / TC_mainCtrl.m_nShowVolumeDivUnit;

        sum += lAvg;
      }

      double d = (double)sum / avg_day.Value;

      // 실시간 데이터 처리인 경우, 마지막 데이터 단순 교체
      if (isAdd)
        list_avg.Add(d);
      else if (list_avg.Count > 0)
        list_avg[list_avg.Count - 1] = d;

      if (ChartType == 0)
        d = d / 10000000000;

      // 실시간 중에는 보이지 않는 자리도 포함해서 실행한다.
      if (TC_viewMax < d)
      {
        TC_viewMax = d;
        return;
      }

      if (ChartType != 1 && TC_viewMin > d)
      {
        TC_viewMin = d;
      }
    }


    // 실시간시 마지막 봉 수정(실시간 avg값 수정)
    public override void TC_RedrawLastBar()
    {
      double drawDataUnitH = TC_DrawDataUnitH;
      if (drawDataUnitH <= 0)
        return;

      if (drawPath.Data == null || drawPathLast.Data == null || TC_scaleMax < TC_scaleMin)
      {
        return;
      }

      if (list_avg.Count == 0)
      {
        return;
      }

      // On the first tick after a full draw, the last segment moves into myPathFigureLast so later
      // ticks can redraw just that piece.
      if (myPathFigureLast.Segments.Count < 1 && myPathFigure.Segments.Count > 0)
      {
        // 원래 라인에서 마지막 선을 제거해야 부드러운 움직임을 표현할 수 있다.
        var lastLine = myPathFigure.Segments.Last() as LineSegment;
        myPathFigure.Segments.Remove(lastLine);


        myPathFigureLast.Segments.Add(lastLine);

        // The split figure starts at the previous point; with one segment or none left, the main
        // figure's start point is used.
        if (myPathFigure.Segments.Count > 1)
        {
          lastLine = myPathFigure.Segments.Last() as LineSegment;
          myPathFigureLast.StartPoint = new Point(lastLine.Point.X, lastLine.Point.Y);
        }
        else
        {
          myPathFigureLast.StartPoint = new Point(myPathFigure.StartPoint.X, myPathFigure.StartPoint.Y);
        }
      }

      if (myPathFigureLast.Segments.Count > 0)
      {
        double data = list_avg.Last();
        double y = GetTechLineY(data, drawDataUnitH);
        double x = ((LineSegment)myPathFigureLast.Segments.Last()).Point.X;
        // Keeps the segment's x and moves its y to the newest average each tick.
        myPathFigureLast.Segments[0] = new LineSegment(new Point(x, y), isStroked: true);
      }
      showScaleItem();
    }

    // 보조지표 파라미터 정보를 XML로 저장
    public override string TC_GetParameter()
    {
      // Field order matches what TC_SetComponent parses, so the saved string can be read back in.
      return string.Format("{0},{1},{2},{3},{4}", avg_day.Value, drawPath.Stroke, drawPath.StrokeThickness, isShowPriceTag.Number, isFillLine.Number);
    }

    private PathFigure myPathFigure2 = new PathFigure();
    private PathGeometry myPathGeometry2 = new PathGeometry();
    private Path drawPath2 = new Path();
    public override List<InfoItem> TC_GetInfoItemList()
    {
      return new List<InfoItem>() { infoItem2 };
    }

    /// <summary>
    /// Rebuilds the gradient from the current stroke color, copies the stroke to the last segment
    /// and shares it with the triangle.
    /// </summary>
    public override void TC_ColorChanged() // 색상 바뀔때
    {
      if (isFillLine.Value)
      {
        drawPath2.Fill = null;
        LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush(((SolidColorBrush)drawPath.Stroke).Color,
                Color.FromArgb(0, 255, 255, 255),
                new Point(0, 0), new Point(0, 1));
        drawPath2.Fill = myLinearGradientBrush;
      }
      drawPathLast.Stroke = drawPath.Stroke.Clone();
      triangle.Stroke = drawPath.Stroke;
    }

    public override List<ParamControl> TC_ShowSettingItem()
    {
      List<ParamControl> itemList = new List<ParamControl>();

      // Period accepts 1 up to int.MaxValue.
      itemList.Add(SettingBindingInteger(avg_day,Func.GetResource("TechLine.Avg.k01","Period").ToString(),1,int.MaxValue));
      itemList.Add(SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0));
      itemList.Add(SettingBindingStrokeThickness(drawPath, Func.GetResource("TechLine.Avg.k05", "Width").ToString(), int.MaxValue));
      itemList.Add(SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));


      // The fill option is left out when the main control's global binding name equals this one
      // literal.
      if(TC_mainCtrl.m_GlogbalBindingName != "SolviTec")
        itemList.Add(SettingBindingBoolean(isFillLine, Func.GetResource("TechLine.Avg.k09", "FillLine").ToString()));

      return itemList;
    }

    // ========================================================
    // 마우스 이벤트 구간 - 마우스 오버 오른쪽 상단 텍스트 구간
    // ========================================================

    public override void TC_ShowInfo(int idx) // 마우스 오바 표시정보 변경될때(박스에 정보 표시 등을 할때 염두)
    {
      double drawDataUnitH = TC_DrawDataUnitH;
      if (drawDataUnitH <= 0)
        return;

      if (TotalBarCount == 0)
      {
        clearInfo();
        return;
      }
      // idx is a bar index, not a screen slot; it must lie inside both list_avg and the bar data.
      if (idx >= 0 && idx < list_avg.Count && idx < TotalBarCount)
      {
        // Bars before the window fills have no value: with period 5, bars 0 to 3 show an empty
        // value.
        if (idx < avg_day.Value - 1)
        {
          infoItem2.C0 = "";
          return;
        }

        if (IsHitTestVisible || (TC_Container == 2 && TC_row == 0))
        {
          KData nData = GetBarData(idx);

          setDateInfo(nData.Date.ToString(), nData.Time);
        }

        // 마우스 위치정보를 차트에 보내준다.
        if (TC_Container == 2 && TC_row == 0)
        {
          List<double> Pos = new List<double>();
          int scr_idx = idx - ViewBarIndex;
          // Center of the bar's screen slot minus the gap: BarWidth 10, BarGap 2 and slot 3 give
          // 35 - 2 = 33.
          double pPosX = BarWidth * (scr_idx + 0.5) - BarGap;
          Pos.Add(pPosX);

          var data = list_avg[idx];
          double y = GetTechLineY(data, drawDataUnitH);

          Pos.Add(y);
          Func.SendMessage(this, Define.MessageType.POSITION, Pos, TC_mainCtrl.TC_MoveByBar);
          Canvas.SetTop(myRound, y - 4);
          Canvas.SetLeft(myRound, pPosX - 4);
          if (!TC_Tech_Canvas.Children.Contains(myRound))
            TC_Tech_Canvas.Children.Add(myRound);
        }

        infoItem2.C0 = TransValueFormat(list_avg[idx]);
      }
      else
      {
        clearInfo();
      }
    }

    public override void TC_Close()
    {
      // Drops this instance's data and drawing references after the base class closes.
      base.TC_Close();
      list_avg.Clear();
      infoItem2 = null;
      drawPath = null;
      myPathFigure = null;
      myPathGeometry = null;      
      myRound = null;
    }

    /// <summary>
    /// Clears the value, clears the date only when hit-testable, and in the main container removes
    /// the hover marker.
    /// </summary>
    private void clearInfo()
    {
      infoItem2.C0 = "";
      if (IsHitTestVisible)
        setDateInfo("", "");
      if (TC_Container == 2)
        TC_Tech_Canvas.Children.Remove(myRound);
    }
  }
}
