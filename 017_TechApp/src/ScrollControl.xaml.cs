/*
 * Drives a horizontal scroll bar and a view-count box that set which window of bars the main chart
 * and every added chart show, as a count (m_views) and a start offset (m_shift). Arrow keys,
 * scroll-bar moves and redraw requests are not handled directly: they are added as integers to the
 * main control's TC_KeyRL queue, and a background thread drains that queue, keeps only the last
 * value and hands it to the UI thread roughly every 33 ms. Framework messages about data counts,
 * zoom and status changes resize or reset the scroll bar. setMainControl starts the worker;
 * TC_Clear or the next setMainControl stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// ScrollControl.xaml 的互動邏輯
    /// </summary>
    public partial class ScrollControl : UserControl
    {
        /// <summary>
        /// Chart that owns the key queue and receives slider and info updates; charts in
        /// mainCtrlList get the same updates.
        /// </summary>
        MultiMainControl mainControl = null;
        /// <summary>
        /// The running worker; the worker exits once this no longer refers to it, so stopping means
        /// clearing it and then adding a value to wake the blocked Take. It is volatile because the
        /// worker thread reads it.
        /// </summary>
        private volatile System.Threading.Thread workerThread = null;
        List<MultiMainControl> mainCtrlList = new List<MultiMainControl>();
        /// <summary>
        /// Number of bars in the visible window.
        /// </summary>
        public int m_views = 100;
        /// <summary>
        /// Index of the first visible bar, taken from the scroll bar value and never negative.
        /// </summary>
        public int m_shift = 0;

        /// <summary>
        /// Set while code moves the scroll bar itself, so scrollbar_ValueChanged does not queue
        /// another redraw.
        /// </summary>
        bool isChangeFromMessage;
        Style thumbNormal;
        Style thumbDrag;
        public ScrollControl()
        {
            InitializeComponent();
            
            text_view.KeyDown += new KeyEventHandler(text_KeyDown);         
            btn_plus.Click += new RoutedEventHandler(btn_plus_Click);
            btn_minus.Click += new RoutedEventHandler(btn_minus_Click);
            scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);
        }

        void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                // Left queues +1 and Right queues -1; handling the key stops the scroll bar from
                // moving itself, so the worker decides between moving the cursor and scrolling.
                mainControl.TC_KeyRL.Add(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                mainControl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }

        public void setMainControl(object mainCtrl)
        {
            // Stops the previous worker before switching controls: the 0 goes to the old control's
            // queue, which is the one that worker is blocked on.
            if (workerThread != null)
            {
                workerThread = null;
                mainControl.TC_KeyRL.Add(0);
            }
            mainControl = mainCtrl as MultiMainControl;

            // Values of 10 or less become 10; for example a default of 5 shows 10.
            int views = mainControl.TC_defaultViews;
            if (views > 10)
            {
                text_view.Text = views.ToString();
            }
            else
            {
                text_view.Text = "10";
                views = 10;
            }
            m_views = views;

            
            // Any container type above 0 hides the view-count box and its buttons, leaving only
            // the scroll bar.
            if (mainControl.TC_ContainerType > 0)
            {
                text_view.Visibility = System.Windows.Visibility.Collapsed;
                btn_minus.Visibility = System.Windows.Visibility.Collapsed;
                btn_plus.Visibility = System.Windows.Visibility.Collapsed;
            }            
            I4Framework.Func.RegisterMessage(this, mainControl.TC_ChangeSlider, false);
            I4Framework.Func.RegisterMessage(this, mainControl.TC_ZoomIn, false);
            I4Framework.Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
            // Keeps the normal thumb style so scrollbar_DragCompleted can restore it after a drag.
            thumbNormal = scrollbar.Track.Thumb.Style;
            thumbDrag = I4Framework.Func.GetResource("styleTrackThumb", null) as Style;
            
            // The background thread drains the key queue until TC_Clear or the next
            // setMainControl stops it.
            System.Threading.Thread scrollThread = new System.Threading.Thread(new System.Threading.ThreadStart(changeScrollView));
            scrollThread.IsBackground = true;
            workerThread = scrollThread;
            scrollThread.Start();
                       
        }

        /// <summary>
        /// Added charts follow every slider and info update made on the main chart.
        /// </summary>
        public void addMainControl(MultiMainControl mainCtrl)
        {
            mainCtrlList.Add(mainCtrl);
        }

        /// <summary>
        /// Queues 0 only after clearing workerThread, so the woken worker sees it is no longer
        /// current and exits; this must run before mainControl is set to null.
        /// </summary>
        public void TC_Clear()
        {
            workerThread = null;
            mainControl.TC_KeyRL.Add(0);
            I4Framework.Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
            I4Framework.Func.UnRegisterMessage(this, mainControl.TC_ZoomIn);
            I4Framework.Func.UnRegisterMessage(this, mainControl.TC_StatusChange);

            mainControl = null;           
        }

        public void setScrollHeight(double dh)
        {
            if (dh > 1)
                scrollbar.Height = dh;
        }
        /// <summary>
        /// Return applies the typed count; a count that does not parse or is below 1 restores the
        /// current m_views. Non-digit keys are marked handled.
        /// </summary>
        void text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int views = 0;
                int.TryParse(text_view.Text, out views);
                if (views < 1)
                {
                    text_view.Text = m_views.ToString();
                    return;
                }
                else
                    changeView(views);
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                e.Handled = false;
            else e.Handled = true;
        }

        /// <summary>
        /// The box's text must parse as an integer; the result never goes below 10, so 15 becomes
        /// 10.
        /// </summary>
        void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            int views = int.Parse(text_view.Text)-10;
            if (views > 10)
                changeView(views);
            else changeView(10);
        }

        void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            int views = int.Parse(text_view.Text) + 10;
            if (views > 10)
                changeView(views);
            else changeView(10);
        }

        /// <summary>
        /// Sizes the scroll bar for a window of views bars over itotal bars. Example: views 100 and
        /// total 250 give viewport 100 and maximum 150, while total 60 gives viewport 60, maximum 0
        /// and m_views 60.
        /// </summary>
        void setScroll(int views, int itotal)
        {
            // Container type 2 counts extra bars given by TC_KbarOffset.
            if (mainControl.TC_ContainerType == 2)
                itotal += mainControl.TC_KbarOffset;

            // Changing the window size puts the scroll bar back at the start.
            if (scrollbar.ViewportSize != views)
            {
                if (itotal > views)
                    scrollbar.ViewportSize = views;
                else
                    scrollbar.ViewportSize = itotal;
                scrollbar.Value = 0;
            }
            if (scrollbar.Maximum != itotal - views)
            {
                if (itotal > views)
                    scrollbar.Maximum = itotal - views;
                else
                    scrollbar.Maximum = 0;
            }
            // m_views follows the actual viewport, so it shrinks to the total when there are fewer
            // bars than requested.
            m_views = (int)scrollbar.ViewportSize;
            // Keeps the thumb at least 1/40 of the range; with maximum 8000 and 100 views, the
            // track viewport becomes 200.
            if (m_views < scrollbar.Maximum / 40)
                scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
        }

        /// <summary>
        /// Resizes the scroll bar, restarts at offset 0 and tells every chart to show bars 0 to
        /// m_views.
        /// </summary>
        public void changeView(int views)
        {
            int itotal = mainControl.TC_DataList_All.Count;
            setScroll(views, itotal);
            m_shift = 0;
            text_view.Text = m_views.ToString();
            
            mainControl.TC_SetSlider(0, m_views);
            foreach (MultiMainControl mc in mainCtrlList)
            {
                mc.TC_SetSlider(0, m_views);
            }
        }

        /// <summary>
        /// Returns to offset 0 without queuing a redraw; the view count comes from TC_defaultViews
        /// as is, without the minimum of 10 that setMainControl applies.
        /// </summary>
        public void resetValue()
        {
            m_shift = 0;
            isChangeFromMessage = true;
            scrollbar.Value = 0;
            isChangeFromMessage = false;
            m_views = mainControl.TC_defaultViews;
            text_view.Text = m_views.ToString();
        }

        /// <summary>
        /// Handles the three registered message groups; messages are ignored while the control is
        /// hidden, and any parse error is logged with its stack trace.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (!IsVisible)
                return;
            try
            {
                string strMessageGroup = Group as string;
                if (strMessageGroup == mainControl.TC_ZoomIn)
                {
                    string strMessage = MsgData.ToString();
                    // Format "DataCount:total:views". Example: "DataCount:500:120" with 800 bars
                    // gives maximum 680, viewport 120 and value 380, so the window ends at bar
                    // 500.
                    if (strMessage.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        string[] msgsplit = strMessage.Split(':');
                        if (msgsplit.Length != 3)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        int itotal = int.Parse(msgsplit[1]);
                        m_views = int.Parse(msgsplit[2]);
                        if (itotal == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        int iDataCount = mainControl.TC_DataList_All.Count;
                        if (iDataCount > m_views)
                        {
                            scrollbar.Maximum = iDataCount - m_views;
                            scrollbar.ViewportSize = m_views;
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                            scrollbar.ViewportSize = iDataCount;
                        }
                        if (m_views < scrollbar.Maximum / 40)
                            scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
                        scrollbar.Value = itotal - m_views;
                        m_shift = (int)scrollbar.Value;
                        if (m_shift < 0)
                            m_shift = 0;
                        text_view.Text = m_views.ToString();
                        isChangeFromMessage = false;
                    }
                }
                else if (strMessageGroup == mainControl.TC_ChangeSlider)
                {
                    // Same format, but the bar count comes from the message and setScroll does the
                    // sizing.
                    string strMessage = MsgData.ToString();
                    if (strMessage.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        string[] msgsplit = strMessage.Split(':');
                        int itotal = int.Parse(msgsplit[1]);
                        int iViews = int.Parse(msgsplit[2]);
                        if (itotal == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        setScroll(iViews, itotal);
                        isChangeFromMessage = false;
                    }                   
                }
                else if (strMessageGroup == mainControl.TC_StatusChange)
                {                   
                    string strMessage = MsgData.ToString();
                    if (strMessage.StartsWith("Command"))
                    {                        
                        // A command resets the window to its default size and start.
                        resetValue();
                    }
                    else if (strMessage.StartsWith("ChangMins"))
                    {
                        // Returns to the first bar without queuing a redraw.
                        m_shift = 0;
                        isChangeFromMessage = true;
                        scrollbar.Value = 0;
                        isChangeFromMessage = false;
                    }
                }
               

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Worker loop; it keeps its own reference to the control so it can still drain that
        /// control's queue after mainControl changes.
        /// </summary>
        void changeScrollView()
        {
            MultiMainControl ctrl = mainControl;
            while (workerThread == System.Threading.Thread.CurrentThread)
            {
                int idx = 0;
                // Take blocks until a value arrives, and the loop keeps taking until the queue is
                // empty, so a burst such as 1, 1, 1 becomes a single 1.
                while (true)
                {
                    idx = ctrl.TC_KeyRL.Take();
                    if (ctrl.TC_KeyRL.Count <= 0)
                        break;
                }
                // A value queued by TC_Clear or setMainControl wakes the thread here, and it exits
                // without dispatching.
                if (workerThread != System.Threading.Thread.CurrentThread)
                    break;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new System.Threading.ThreadStart(delegate()
                {
                    // 0 means redraw at the current position, ±1 means one step left or right, and
                    // any other value changes the view count by that amount.
                    if (idx == 0)
                    {
                        drawTech();
                    }
                    else if (idx == 1 || idx == -1)
                    {
                        // Outside line-drawing mode, an arrow moves the info cursor within the
                        // window; it scrolls instead when the cursor is at the first bar moving
                        // left, at the last bar moving right, or is negative.
                        isChangeFromMessage = true;
                        if (mainControl.TC_DrawLineType != -1)
                        {
                            scrollbar.Value += idx;
                        }
                        else if ((mainControl.TC_MouseIndex > 0 && (mainControl.TC_MouseIndex < mainControl.TC_ViewsCount-1 || idx>0)) || (mainControl.TC_MouseIndex == 0 && idx < 0))
                        {
                            //bar View，idx=+1 bar往左，idx=-1 bar往右
                            mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex-idx);
                            foreach (MultiMainControl mc in mainCtrlList)
                            {
                                mc.TC_ShowInfo(mc.TC_ViewBarIndex + mc.TC_MouseIndex-idx);
                            }
                        }
                        else
                            scrollbar.Value += idx;
                        isChangeFromMessage = false;
                        drawTech();
                    }
                    else
                    {
                        // Example: a box showing 100 with idx 20 asks for 120; results of 10 or
                        // less become 10, and counts of 601 or more, or equal to m_views, are
                        // ignored.
                        int iview = int.Parse(text_view.Text) + idx;
                        if (iview <= 10)
                            iview = 10;
                        if (m_views != iview && iview < 601)
                            changeView(iview);
                    }
                }));
                // The pause limits dispatches to about 30 per second, and values queued meanwhile
                // are merged by the next drain.
                System.Threading.Thread.Sleep(33);
            }
        }

        /// <summary>
        /// Pushes the current window to every chart, clamping a negative scroll value to offset 0.
        /// </summary>
        void drawTech()
        {
            m_shift = (int)scrollbar.Value;
            if (m_shift < 0)
                m_shift = 0;

            mainControl.TC_SetSlider(m_shift, m_views);
            foreach (MultiMainControl mc in mainCtrlList)
            {
                mc.TC_SetSlider(m_shift, m_views);
            }
            // The info shown is for the bar under the mouse, one less than window start plus mouse
            // index.
            if (mainControl.TC_DrawLineType <= 0)  //非畫線時，show Tip information
            {
                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex - 1);
                foreach (MultiMainControl mc in mainCtrlList)
                {
                    mc.TC_ShowInfo(mc.TC_ViewBarIndex + mc.TC_MouseIndex - 1);
                }
            }
        }

        private void scrollbar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            scrollbar.Track.Thumb.Style = thumbNormal;
        }

        /// <summary>
        /// While dragging, the cursor is hidden and the thumb uses the styleTrackThumb resource.
        /// </summary>
        private void scrollbar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Cursor = Cursors.None;
            scrollbar.Track.Thumb.Style = thumbDrag;
        }

        /// <summary>
        /// User scrolling only queues a redraw; the worker applies it, so rapid moves are merged.
        /// </summary>
        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isChangeFromMessage)
                mainControl.TC_KeyRL.Add(0);
        }
        


    }
}
