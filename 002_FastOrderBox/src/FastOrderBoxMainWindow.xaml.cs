/*
 * Hosts an FOrderBox in a custom-chrome WPF window whose close button, title bar, title text and
 * resize thumbs come from named template parts. OnApplyTemplate and the load handler attach
 * handlers to those parts, each skipped when the part is missing. Size is shared through two app
 * properties: the size-change handler writes them, and a title-bar double-click reads them back.
 * ChangeAccount and ChangeSymbol let outside code pass changes to the hosted box. On close, the
 * box's trade and quote connections are dropped and the window is removed from MutilControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace FastOrderBox
{
    /// <summary>
    /// FastOrderBoxMainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FastOrderBoxMainWindow : Window
    {
        /// <summary>
        /// Needs Application.Current.MainWindow to be non-null, since both Owner and Icon are read
        /// from it.
        /// </summary>
        public FastOrderBoxMainWindow()
        {
            this.InitializeComponent();

            //設定Owner
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
        }

        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name and used only when the cast succeeds, so a
            // template that lacks a part still applies.
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                // The "as Brush" cast yields null when the resource is not a Brush, which clears
                // the title bar background.
                bdr.Background = I4Framework.Func.GetResource("FastOrderTitleBackground", null) as Brush;
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
            TextBlock tbk = this.GetTemplateChild("PART_Tbk") as TextBlock;
            if (tbk != null)
            {
                tbk.Foreground = I4Framework.Func.GetResource("FastOrderForeground", null) as Brush;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The Closed event raised by Close() is where the hosted box's connections get
            // dropped, provided Window_Closed is attached to it.
            Close();    //會關Trade API
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click resets the window to the stored size. If a stored value is missing or
            // not an integer, the size falls back to 350 by 700.
            if (e.ClickCount == 2)
            {
                int width = 350, height = 700;
                int value;
                // The default "" fails TryParse, so width stays 350. The value variable is reused
                // for height because TryParse overwrites it.
                if (int.TryParse(I4Framework.Func.GetAppCommonDefaultProperty("FastOrderBox_Width", "").ToString(), out value))
                    width = value;
                if (int.TryParse(I4Framework.Func.GetAppCommonDefaultProperty("FastOrderBox_Height", "").ToString(), out value))
                    height = value;
                this.Width = width;
                this.Height = height;
            }

            // This runs for single clicks and double clicks alike. DragMove needs the left button
            // to be down, which is true inside this handler.
            this.DragMove();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // If Content is not an FOrderBox, fob is null and the exception is logged. A
                // failure at any step skips the steps after it, including the RemoveWin call.
                FOrderBox fob = this.Content as FOrderBox;
                fob.TradeAPI.Disconnect();
                fob.QuoteAPI.Disconnect();
                MutilControl.RemoveWin(this);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 由外部更換帳號
        /// </summary>
        /// <param name="account"></param>
        /// <param name="brokerid"></param>
        public void ChangeAccount(string account, string brokerid)
        {
            try
            {
                FOrderBox fob = this.Content as FOrderBox;
                // Errors are logged and not rethrown, so the caller gets no failure signal.
                fob.ChangeAccount(account, brokerid);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 由外部更換商品
        /// </summary>
        /// <param name="symbol"></param>
        public void ChangeSymbol(string symbol)
        {
            try
            {
                FOrderBox fob = this.Content as FOrderBox;
                // The old subscription is dropped before SetData so the quote is not subscribed
                // twice. The account stays the current SelectedAccount, and only the symbol
                // changes.
                fob.DoUnSubSymbol2(symbol); //避免重訂報價
                fob.SetData(fob.SelectedAccount.Account, fob.SelectedAccount.BrokerID, symbol);
                fob.Connect();
                //更新委託類型
                fob.GetOrderTypeMatrix(fob.SelectedAccount.Account, fob.SelectedAccount.BrokerID);
                fob.changeWindowTitle(); 
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // All eight thumbs share one DragDelta handler. It tells the edges apart by each
            // thumb's Tag, not by the thumb's name.
            Thumb tumbL = this.GetTemplateChild("ResizeLeft") as Thumb;
            Thumb tumbT = this.GetTemplateChild("ResizeTop") as Thumb;
            Thumb tumbR = this.GetTemplateChild("ResizeRight") as Thumb;
            Thumb tumbB = this.GetTemplateChild("ResizeBottom") as Thumb;
            Thumb tumbLT = this.GetTemplateChild("ResizeTopLeft") as Thumb;           
            Thumb tumbRT = this.GetTemplateChild("ResizeTopRight") as Thumb;
            Thumb tumbRB = this.GetTemplateChild("ResizeBottomRight") as Thumb;
            Thumb tumbLB = this.GetTemplateChild("ResizeBottomLeft") as Thumb;

            if (tumbL != null)
            {
                tumbL.Visibility = System.Windows.Visibility.Visible;
                tumbL.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbT != null)
            {
                tumbT.Visibility = System.Windows.Visibility.Visible;
                tumbT.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbR != null)
            {
                tumbR.Visibility = System.Windows.Visibility.Visible;
                tumbR.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbB != null)
            {
                tumbB.Visibility = System.Windows.Visibility.Visible;
                tumbB.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbLT != null)
            {
                tumbLT.Visibility = System.Windows.Visibility.Visible;
                tumbLT.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbRT != null)
            {
                tumbRT.Visibility = System.Windows.Visibility.Visible;
                tumbRT.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbRB != null)
            {
                tumbRB.Visibility = System.Windows.Visibility.Visible;
                tumbRB.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }

            if (tumbLB != null)
            {
                tumbLB.Visibility = System.Windows.Visibility.Visible;
                tumbLB.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            }
        }

        #region Resize
        /// <summary>
        /// Tag is read as a string of side letters, and each letter present runs its own branch. A
        /// corner whose Tag contains "T" and "L" resizes both height and width. A null Tag throws,
        /// and the exception is logged.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                Thumb tumb = (Thumb)sender;
                string _Side = (string)tumb.Tag;

                if (_Side.Contains("T"))
                {
                    double _lastHeight = this.Height;
                    // Dragging the top edge up gives a negative VerticalChange, which grows the
                    // height within MinHeight and MaxHeight. Top then moves by the applied
                    // difference so the bottom edge stays put. For example, with a height of 700
                    // and a drag of -20, the new height is 720 and Top moves up by 20.
                    double _newHeight = Math.Min(Math.Max(this.MinHeight, this.ActualHeight - e.VerticalChange), this.MaxHeight);
                    this.Top = this.Top + (_lastHeight - _newHeight);
                    this.Height = _newHeight;
                }

                if (_Side.Contains("L"))
                {
                    double _lastWidth = this.Width;
                    // This is the same anchoring as the top edge, applied horizontally: Left
                    // shifts so the right edge stays fixed.
                    double _newWidth = Math.Min(Math.Max(this.MinWidth, this.ActualWidth - e.HorizontalChange), this.MaxWidth);
                    this.Left = this.Left + (_lastWidth - _newWidth);
                    this.Width = _newWidth;
                }

                if (_Side.Contains("B"))
                {
                    // The bottom and right edges only change size, because the top-left position
                    // is already the anchor.
                    this.Height = Math.Min(Math.Max(this.MinHeight, this.ActualHeight + e.VerticalChange), this.MaxHeight);
                }

                if (_Side.Contains("R"))
                {
                    this.Width = Math.Min(Math.Max(this.MinWidth, this.ActualWidth + e.HorizontalChange), this.MaxWidth);
                }

                // Marking the event handled stops it from bubbling further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change stores the current Width and Height as strings under the keys the
            // title-bar double-click reads. A fractional value such as "350.5" fails int.TryParse
            // there, so the default is used instead.
            string height = this.Height.ToString();
            string width = this.Width.ToString();
            I4Framework.Func.SetAppCommonProperty("FastOrderBox_Width", width);
            I4Framework.Func.SetAppCommonProperty("FastOrderBox_Height", height);
        }
    }
}
