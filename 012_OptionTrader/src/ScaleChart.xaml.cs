/*
 * Draws the axis frame and tick labels for a chart canvas. It draws a rectangular border, rotated
 * price labels along the bottom spanning the range of Common.list_S, and, for type 0, a single "0"
 * label on the left at the height where profit/loss crosses zero. Sizes are read from myCanvas on
 * Loaded and in ClearData and cached in width and height, which all drawing uses. Label drawing is
 * queued after Loaded and is redone when registered framework messages reach OnFrameworkMessageEx.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace OptionTrader
{
	/// <summary>
	/// ScaleChart.xaml 的互動邏輯
	/// </summary>
	public partial class ScaleChart : UserControl
	{
		/// <summary>
		/// Geometries bound to path_x and path_y in the constructor; DrawScaleYLine replaces
		/// path_y.Data with a parsed geometry, so pathGeoY is shown only until then.
		/// </summary>
		private PathFigure pathFigX = new PathFigure();
		private PathGeometry pathGeoX = new PathGeometry();
		private PathFigure pathFigY = new PathFigure();
		private PathGeometry pathGeoY = new PathGeometry();
		/// <summary>
		/// Cached canvas size in pixels, refreshed only on Loaded and in ClearData, so labels keep
		/// the size read at the last of those calls.
		/// </summary>
		private double width = 0;
		private double height = 0;
		private int type = 0;	// type - 0:盈虧	1:PDF

		public PLChartContainer parent;

		public ScaleChart(int type)
		{
			this.InitializeComponent();
			this.type = type;

			path_x.Data = pathGeoX;
			pathFigX.IsClosed = true;
			pathGeoX.Figures.Add(pathFigX);

			path_y.Data = pathGeoY;
			pathFigY.IsClosed = true;
			pathGeoY.Figures.Add(pathFigY);

			this.Loaded += ScaleChart_Loaded;
			this.Unloaded += ScaleChart_Unloaded;

			// Only type 0 also listens for profit/loss changes, matching the type check in
			// OnFrameworkMessageEx.
			Func.RegisterMessage(this, "OptionTrader_CreatePDFChart", false);
			if (type == 0)
			{
				Func.RegisterMessage(this, "OptionTrader_ChangePLValue", false);
			}

		}

		private void ScaleChart_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void ScaleChart_Loaded(object sender, RoutedEventArgs e)
		{
			width = myCanvas.ActualWidth;
			height = myCanvas.ActualHeight;
			DrawBorder();

			// Queued at ContextIdle priority, which the dispatcher runs after pending layout and
			// render work; exceptions are logged, not rethrown.
			this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
			{
				try
				{
					DrawScaleXLine();
					AddScaleXText();

					if (type == 0)
					{
						DrawScaleYLine();
					}

				}
				catch (Exception ex)
				{
					Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}
			}));
		}

		private void DrawBorder()
		{
			try
			{
				string strBorderXY = String.Format("M 0 0 L 0 {0} L {1} {2} L {3} 0 L 0 0",
					height, width, height, width);
				path_border.Data = Geometry.Parse(strBorderXY);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void DrawScaleXLine()
		{
		}

		private void AddText(double y, decimal pl)
		{
			TextBlock txt = new TextBlock();
			txt.Foreground = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
			txt.TextAlignment = TextAlignment.Right;

			txt.FontSize = 12;
			// A bottom offset of y - 8 lowers the 12-point text by about half its height, so it
			// centres on the pixel height y measured from the canvas bottom.
			Canvas.SetBottom(txt, y - 8);
			Canvas.SetRight(txt, 1);

			txt.Text = ((double)pl).ToString();
			canvas_left.Children.Add(txt);
		}

		public void ClearData()
		{
			canvas_left.Children.Clear();
			canvas_bottom.Children.Clear();

			// Re-reads the size before redrawing; the left zero label cleared here comes back only
			// on the next DrawScaleYLine.
			width = myCanvas.ActualWidth;
			height = myCanvas.ActualHeight;

			DrawBorder();
			AddScaleXText();
		}

		private void DrawScaleYLine()
		{
			try
			{
				canvas_left.Children.Clear();
				string strScaleX = "M 0 0";

				// Zero cost leaves path_y as a bare move and draws no zero label.
				if (PLChartContainer.m_cost == 0)
				{
					path_y.Data = Geometry.Parse(strScaleX);
					return;
				}

				if (parent != null && parent.m_greeks_type == "")
				{
					// Height of zero above the bottom, linear in the P/L range: pl_min -200,
					// pl_max 600 and height 400 give 400 * 200 / 800 = 100.
					double y_zero = (double)((height) * (double)(0 - PLChartContainer.self.pl_min) / ((double)PLChartContainer.self.pl_max - (double)PLChartContainer.self.pl_min));

					// The label is drawn only when zero lies strictly inside the range.
					if (PLChartContainer.self.pl_max > 0 && PLChartContainer.self.pl_min < 0)
					{
						AddText(y_zero, 0);
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void AddScaleXText()
		{
			try
			{
				canvas_bottom.Children.Clear();

				if (Common.list_S.Count == 0)
				{
					return;
				}

				decimal PStart = Common.list_S.Min();
				decimal PEnd = Common.list_S.Max();

				decimal tempStart = PStart;
				decimal gridLineSpacing = 0m;

				// 根據起始資料決定顯示間隔，改變第一個起始顯示值
				if (tempStart < 10)
				{
					// Below 10 the start is truncated to a whole number (5.3 becomes 5); from 10
					// to 99 and from 100 up it rounds up to the next multiple of 10 or 100 (47
					// becomes 50, 1234.5 becomes 1300).
					if (tempStart % 1 > 0)
						tempStart = (int)(tempStart / 1) * 1;

					gridLineSpacing = Common.target_tick_underlying * 100;
				}
				else if (tempStart < 100)
				{
					if (tempStart % 10 > 0)
						tempStart = (int)(tempStart / 10) * 10 + 10;

					gridLineSpacing = Common.target_tick_underlying * 100;
				}
				else
				{
					if (tempStart % 100 > 0)
						tempStart = (int)(tempStart / 100) * 100 + 100;

					// At 100 and above the spacing is a fixed 100 price units; below that it is
					// 100 underlying ticks.
					gridLineSpacing = 100;
				}

				double lastWidthScale = -1;

				// A zero spacing would keep gridLine from ever advancing, so the case is logged
				// and abandoned.
				if (gridLineSpacing == 0)
				{
					Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddScaleXText] underlying ticksize = 0");
					return;
				}

				for (decimal gridLine = tempStart; gridLine <= PEnd; gridLine += gridLineSpacing)
				{
					// Linear map from price to pixel, with PStart at 0 and PEnd at width.
					double targetWidth = width * (double)(gridLine - PStart) / (double)(PEnd - PStart);

					// -1 marks that no label has been drawn yet, so the first label is always
					// kept; later labels are skipped until they sit at least price_text_length
					// pixels right of the last one drawn.
					if (lastWidthScale == -1)
					{
						lastWidthScale = targetWidth;
					}
					else
					{
						if (targetWidth - lastWidthScale < Common.price_text_length)
						{
							continue;
						}
						else
						{
							lastWidthScale = targetWidth;
						}
					}

					TextBlock txt = new TextBlock();
					txt.Foreground = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
					txt.FontSize = 12;
					txt.Width = 50;
					RotateTransform moverotate = new RotateTransform(-40);
					txt.LayoutTransform = moverotate;
					txt.TextAlignment = TextAlignment.Center;
					txt.VerticalAlignment = VerticalAlignment.Top;
					// Width 50 with Left at targetWidth - 25 centres the rotated text on its grid
					// position.
					Canvas.SetTop(txt, -9);
					Canvas.SetLeft(txt, targetWidth - txt.Width / 2);

					txt.Text = ((double)gridLine).ToString();
					canvas_bottom.Children.Add(txt);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.NORMAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
				Func.SystemLogger(Define.LogStatus.NORMAL, this, "[Width]=" + width + " PStart= " + Common.list_S.Min() + " [PEnd]=" + Common.list_S.Max() + " [TickSize]=" + Common.target_tick_underlying);
			}

		}

		#region 訊息註冊，定義接收到框架訊息的繼承實作函式

		/// <summary>
		/// 實作OnFrameworkMessage，接收外部廣播函式
		/// <para>[public]sender - 指定呼叫物件</para>
		/// <para>[public]MsgType - 指定呼叫動作/值型態</para>
		/// <para>[public]MsgData - 指定呼叫資料</para>
		/// <para>[public]Group - 指定呼叫群組</para>
		/// </summary>
		public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
		{
			if (Group.ToString() == "OptionTrader_CreatePDFChart")
			{
				DrawScaleXLine();
				AddScaleXText();
			}
			else if (Group.ToString() == "OptionTrader_ChangePLValue" && type == 0)
			{
				DrawScaleYLine();
			}
		}

		#endregion
	}
}
