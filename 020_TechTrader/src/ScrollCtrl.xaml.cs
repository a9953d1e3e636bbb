/*
 * Keeps a chart's horizontal scrollbar in step with a main chart control, and turns scrollbar
 * moves, arrow keys and zoom requests into redraw calls. Every input becomes an integer code
 * pushed onto the main control's TC_KeyRL queue. A background worker drains that queue, keeps only
 * the newest code, and runs the matching action on the UI thread about every 33 ms at most.
 * Framework messages registered in setMainControl resize the scrollbar from "DataCount" payloads,
 * and isChangeFromMessage marks those programmatic Value changes so the ValueChanged handler does
 * not queue another redraw. setMainControl must run before any other use, and TC_Clear stops the
 * worker and drops the references.
 */
namespace TechTrader {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using I4Framework;
    using static I4Framework.Define;
    using TechLine.Controller;
    using System.Threading;
    
    public partial class ScrollCtrl : UserControl {

        /// <summary>
        /// Both fields point at the same object passed to setMainControl, seen through two
        /// interfaces; they are null until then and again after TC_Clear.
        /// </summary>
        public MainControlInterface mainControl;
        public DrawControlInterface drawControl;
        
        /// <summary>
        /// m_views is the number of bars in view, kept equal to the scrollbar's ViewportSize;
        /// m_shift is the last scrollbar Value, read as a whole bar offset of at least 0.
        /// </summary>
        public int m_views = 100,
                   m_shift = 0;
        private bool isChangeFromMessage = false;
        /// <summary>
        /// The worker loop runs only while this field still holds its own thread, so setting it to
        /// null or to a newer thread ends the old loop; volatile makes the worker see that write.
        /// </summary>
        private volatile Thread workerThread = null;

        #region scrollbar thumb style

        /// <summary>
        /// These are shared by all instances: the first setMainControl caches the thumb's original
        /// style and the drag style from resources, and TC_Clear resets both to null.
        /// </summary>
        private static Style thumbNormal = null;
        private static Style thumbDrag = null;
        #endregion

        public ScrollCtrl() {
            InitializeComponent();

            scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);
            SizeChanged += ScrollCtrl_SizeChanged;
        }

        /// <summary>
        /// Keeps the thumb from getting too thin. With Maximum 8000 the floor is 200, so when only
        /// 100 bars are in view the Track's ViewportSize is raised to 200, while the scrollbar's
        /// own ViewportSize stays at 100.
        /// </summary>
        private void ScrollCtrl_SizeChanged(object sender, SizeChangedEventArgs e){
            if (m_views < scrollbar.Maximum / 40.0)
            {
                scrollbar.Track.ViewportSize = scrollbar.Maximum / 40.0;
            }
        }
        
        /// <summary>
        /// Left queues 1 and Right queues -1. Marking the event handled stops the scrollbar from
        /// moving itself, so the worker decides whether to move the info cursor or to scroll.
        /// </summary>
        private void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (Key.Left == e.Key) {
                mainControl.TC_KeyRL.Add(1);
                e.Handled = true;
            } else if (Key.Right == e.Key) {
                mainControl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }
        
        public void setMainControl(object mainCtrl) {
            // Any earlier worker is stopped before mainControl is replaced, because the wake-up 0
            // must reach the queue that the old worker reads.
            if (workerThread != null) {
                workerThread = null;
                mainControl.TC_KeyRL.Add(0);
            }
            mainControl = mainCtrl as MainControlInterface;
            drawControl = mainCtrl as DrawControlInterface;
            
            int viewsdefault = mainControl.TC_defaultViews;
            // Views below 10 are raised to 10, the same floor the zoom path uses.
            if (viewsdefault <= 10) {
                viewsdefault = 10;
            }
            m_views = viewsdefault;
            
            Func.RegisterMessage(this, mainControl.TC_ChangeSlider, false);
            Func.RegisterMessage(this, mainControl.TC_ZoomIn, false);
            Func.RegisterMessage(this, mainControl.TC_StatusChange, false);

            if (thumbNormal == null) {
                thumbNormal = scrollbar.Track.Thumb.Style;
            }
            if (thumbDrag == null) {
                thumbDrag = (Func.GetResource("styleTrackThumb", null)) as Style;
            }
            // workerThread is set before Start so that the new loop's first ownership check
            // passes.
            ThreadStart techShow = new ThreadStart(changeScrollView);
            Thread techshowThread = new Thread(techShow);
            techshowThread.IsBackground = true;
            workerThread = techshowThread;
            techshowThread.Start();
            
        }
        
        /// <summary>
        /// Teardown runs in the reverse order of setMainControl. The worker is released and woken
        /// with a 0 while mainControl is still set; then the message groups and handlers are
        /// removed and the references cleared.
        /// </summary>
        public void TC_Clear()
        {
            workerThread = null;
            mainControl.TC_KeyRL.Add(0);
            Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
            Func.UnRegisterMessage(this, mainControl.TC_ZoomIn);
            Func.UnRegisterMessage(this, mainControl.TC_StatusChange);

            scrollbar.PreviewKeyDown -= new KeyEventHandler(scrollbar_PreviewKeyDown);
            scrollbar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(scrollbar_ValueChanged);

            mainControl = null;
            drawControl = null;

            thumbNormal = null;
            thumbDrag = null;      
        }


        //Scrollbar and (MouseMoveEvent / On_KeyEvent) Show Info Out On Tech and ChangeViews Asyn Task
        /*
            * MouseMove 0
            * On_KeyPress left=1 / right=-1
            * Increase Views 2
            * Decrease Views -2
        */
        private void changeScrollView()
        {

            // The queue is captured once, so this loop keeps reading the queue it started with
            // even after mainControl changes.
            MainControlInterface ctrl = mainControl;
            while (workerThread == Thread.CurrentThread)
            {
                int idx = 0;
                // Drains everything pending and keeps only the last code, so a burst such as 1, 1,
                // 0 ends in a single action for 0.
                do
                {
                    idx = ctrl.TC_KeyRL.Take();                    
                } while (ctrl.TC_KeyRL.Count > 0);

                // The code taken may be the wake-up 0 from setMainControl or TC_Clear; a worker
                // that no longer owns workerThread exits without touching the UI.
                if (workerThread != Thread.CurrentThread)
                {
                    break;
                }

                // Runs the action on the UI thread at Send priority and waits for it, so at most
                // one action is in flight and scrollbar state is only changed on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    try
                    {
                        if (idx == 0) //mouse move
                        {
                            drawTech();
                        }
                        else if (idx == 1 || idx == -1) //On_KeyEvent
                        {
                            // The flag is set so the Value changes below do not queue another 0
                            // through scrollbar_ValueChanged; drawTech runs directly afterwards
                            // instead.
                            isChangeFromMessage = true;
                            
                            // While a drawing line type is active, a key always scrolls. Otherwise
                            // it only moves the info to the next bar unless the mouse sits on an
                            // edge. With MouseIndex 5 and idx 1, info shows bar ViewBarIndex + 4.
                            // With MouseIndex 0 and idx 1, or MouseIndex at TC_ViewsCount - 1 and
                            // idx -1, the scrollbar Value moves by idx.
                            if(drawControl.TC_DrawLineType != -1){ //畫畫線 右手
                                scrollbar.Value += idx;
                            }
                            else if ((mainControl.TC_MouseIndex > 0 && (mainControl.TC_MouseIndex < mainControl.TC_ViewsCount - 1 || idx > 0))
                                || (mainControl.TC_MouseIndex == 0 && idx < 0)) //只出info 不 scroll
                            {
                                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex - idx);
                            }
                            else
                            {
                                scrollbar.Value += idx;
                            }
                            
                            isChangeFromMessage = false;
                            drawTech();
                        }
                        else //Zoom Action
                        {
                            // Zoom codes change the view width by idx, with a floor of 10, and
                            // apply only when the width actually changes and stays at most 600.
                            // From 10, idx -2 gives 8, which is floored back to 10, so nothing
                            // happens; from 600, idx 2 gives 602 and is ignored.
                            int viewVaTemp = m_views + idx;
                            if (viewVaTemp <= 10)
                            {
                                viewVaTemp = 10;
                            }
                            if (m_views != viewVaTemp && viewVaTemp < 600 + 1)
                            {
                                changView(viewVaTemp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged by stack trace, and the worker keeps running.
                        Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                }
                )).Wait();

                // The pause caps processing at about 30 actions a second; codes that arrive
                // meanwhile are merged by the next drain.
                Thread.Sleep(33);
            }
        }

    
        /// <summary>
        /// Applies a new view width against the full data count, then returns the view to offset 0
        /// and, when an order container exists, moves its strike item to 0. The Value reset inside
        /// setScroll is not flagged here, so it can queue an extra redraw.
        /// </summary>
        public void changView(int views){
            int iTotal = mainControl.TC_DataList_All.Count;
            setScroll(views, iTotal);
            m_shift = 0;
            mainControl.TC_SetSlider(0, m_views);
            if (mainControl.TC_OrderContainer != null)
            {
                mainControl.TC_OrderContainer.TC_MoveStrikeItem(0);
            }
        }
        
        /// <summary>
        /// Returns to offset 0 with the flag set so no redraw is queued, and restores m_views to
        /// TC_defaultViews as given; the scrollbar's ViewportSize and Maximum are left unchanged.
        /// </summary>
        public void resetValue() {
            m_shift = 0;
            isChangeFromMessage = true;
            scrollbar.Value = 0;
            isChangeFromMessage = false;
            m_views = mainControl.TC_defaultViews;
        }
        
        
        /// <summary>
        /// Messages are routed by comparing Group with the three group names registered in
        /// setMainControl; parse or index errors from malformed data are caught and logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group) {
            string nGroup = Group as string;
            try {
                //scroll change-ALLTech
                if (nGroup == mainControl.TC_ZoomIn) {
                    string strData = MsgData.ToString();
                    if (strData.StartsWith("DataCount")) {
                        isChangeFromMessage = true;
                        string[] arrStr = strData.Split(new char[] { ':' });
                        // The message must be "DataCount:total:views"; other shapes are ignored.
                        // The flag stays set on the zero-total return that follows.
                        if (arrStr.Length != 3) {
                            isChangeFromMessage = false;
                            return;
                        }
                        int iTotal = int.Parse(arrStr[1]);
                        m_views = int.Parse(arrStr[2]);
                        if (iTotal == 0) {
                            return;
                        }
                        // The range comes from the locally held data count, while the position
                        // comes from the message total. With 500 bars and 100 views, Maximum
                        // becomes 400 and ViewportSize 100; a total of 500 then sets Value to 400,
                        // which puts the thumb at its maximum.
                        int count = mainControl.TC_DataList_All.Count;
                        if (count > m_views)
                        {
                            scrollbar.Maximum = count - m_views;
                            scrollbar.ViewportSize = m_views;
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                            scrollbar.ViewportSize = count;
                        }

                        if (m_views < scrollbar.Maximum / 40.0)
                        {
                            scrollbar.Track.ViewportSize = scrollbar.Maximum / 40.0;
                        }
                        scrollbar.Value = iTotal - m_views;
                        m_shift = (int)scrollbar.Value;
                        // m_shift is floored at 0 in case Value is below zero, for example when
                        // the total is smaller than the view count.
                        if (m_shift < 0) {
                            m_shift = 0;
                        }
                        isChangeFromMessage = false;
                    }
                }
                //Daily All Tech -Pop to weekMonth
                else if (nGroup == mainControl.TC_ChangeSlider) {
                    string strData = MsgData.ToString();
                    if (strData.StartsWith("DataCount")) {
                        isChangeFromMessage = true;
                        string[] arrStr = strData.Split(new char[] { ':' });
                        // A payload with fewer than three colon-separated parts throws here and is
                        // logged by the catch.
                        int tempTotal = int.Parse(arrStr[1]);
                        int tempViews = int.Parse(arrStr[2]);

                        if (tempTotal == 0) {
                            return;
                        }
                        setScroll(tempViews, tempTotal);
                        isChangeFromMessage = false;
                    }
                }
                else if (nGroup == mainControl.TC_StatusChange) {
                    string strData = MsgData.ToString();
                    if (strData.StartsWith("Command")) {
                        resetValue();
                    } 
                    else if (strData.StartsWith("ChangMins")) { //change K
                        m_shift = 0;
                        isChangeFromMessage = true;
                        scrollbar.Value = 0;
                        isChangeFromMessage = false;
                    }
                }
            }
            catch (Exception ex){
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Sizes the scrollbar for views bars out of itotal. ViewportSize is capped at the total,
        /// and when it changes the position resets to 0; Maximum is the number of bars that can be
        /// scrolled past. With views 100 and itotal 60, ViewportSize becomes 60 and Maximum 0, and
        /// m_views is then read back as 60.
        /// </summary>
        private void setScroll(int views, int itotal)
        {
            if (scrollbar.ViewportSize != views)
            {
                if (itotal > views)
                {
                    scrollbar.ViewportSize = views;
                }
                else
                {
                    scrollbar.ViewportSize = itotal;
                }
                scrollbar.Value = 0;
            }

            if (scrollbar.Maximum != itotal - views)
            {
                if (itotal > views)
                {
                    scrollbar.Maximum = itotal - views;
                }
                else
                {
                    scrollbar.Maximum = 0;
                }
            }
            
            m_views = (int)scrollbar.ViewportSize;

            // While the control is hidden, the minimum thumb size is not applied here and is left
            // to ScrollCtrl_SizeChanged.
            if (!this.IsVisible) return;

            if (m_views < scrollbar.Maximum / 40.0)
            {
                scrollbar.Track.ViewportSize = scrollbar.Maximum / 40.0;
            }
        }

        /// <summary>
        /// Scrollbar drag / mouse Move / zoom changed : draw tech-mainchart and info data out by descrease views
        /// </summary>
        private void drawTech()
        {
            // Reads the current position as the first bar offset and passes it with the view width
            // to TC_SetSlider. When TC_DrawLineType is at most 0, it also shows info for the bar
            // at ViewBarIndex + MouseIndex - 1.
            m_shift = (int)scrollbar.Value;
            if (m_shift < 0)
            {
                m_shift = 0;
            }

            mainControl.TC_SetSlider(m_shift, m_views);
            if (drawControl.TC_DrawLineType <= 0)
            {
                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex - 1);
            }
        }

     
        /// <summary>
        /// While the thumb is dragged, the cursor is hidden and the cached drag style applied;
        /// DragCompleted restores the arrow cursor and the original style.
        /// </summary>
        private void scrollbar_DragStarted(object sender, DragStartedEventArgs e){
            Cursor = Cursors.None;
            scrollbar.Track.Thumb.Style = thumbDrag;
        }

        private void scrollbar_DragCompleted(object sender, DragCompletedEventArgs e){
            Cursor = Cursors.Arrow;
            scrollbar.Track.Thumb.Style = thumbNormal;
        }

        /// <summary>
        /// Moves made by the user queue redraw code 0 for the worker; changes this class makes with
        /// isChangeFromMessage set are skipped.
        /// </summary>
        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (!isChangeFromMessage) {
                mainControl.TC_KeyRL.Add(0);
            }
        }

    }
}
