/*
 * Hosts one chart view. It builds and wires a MultiMainControl the first time it is loaded, then
 * drives it with symbol, period and reload requests from its owner. SetMainControl and TC_Close
 * both lock on the instance, so creation and teardown don't overlap; mainControl is null before
 * the first and after the second. Framework messages come back through OnFrameworkMessageEx, which
 * updates the view count, the parent's order buttons, key input and the add-row button. Reload
 * requests can be queued from any thread and are handled by a background worker that calls back
 * onto the UI thread.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TechLine.Controller;
using TechLine.Components;
using TechLine.Components.Base;
using System.Windows;
using System.Windows.Controls;
using TechApp;

namespace TechTrader
{
	/// <summary>
	/// techcontrol.xaml 的互動邏輯
	/// </summary>
	public partial class TechControl : UserControl
	{
		/// <summary>
		/// Null until SetMainControl runs with a parent set, and null again after TC_Close. Several
		/// public methods below use it without a null check.
		/// </summary>
		MultiMainControl mainControl;
        public MultiMainControl GetMainCtrl { get { return mainControl; } }
        /// <summary>
        /// Filled by TechReload and drained by ReloadWorker.
        /// </summary>
        public BlockingCollection<int> reloadCollection = new BlockingCollection<int>();
		public string m_symbol = "", m_symbolname="";
        public string m_exchange = "";
		public int m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K;
		public int m_minute_interval = 1;
        /// <summary>
        /// Starts at 30 but is replaced by the chart's own TC_day_count_minK when the chart is
        /// built. After that, only a positive dayCnt in changePerid changes it.
        /// </summary>
        public int m_day_count_minK = 30;
		public string customFileName = "";
		public UserControl1 m_parent;
        public OrderControlInterface orderCtrl;
        public TechOrder2.OrderContainer m_orderContainer;

        /// <summary>
        /// Holds the number of bars in view as reported by DataCount messages. changeSymbol
        /// compares it with the chart's default view count to decide whether to refetch.
        /// </summary>
        public int m_views;
        /// <summary>
        /// Applied to the new chart's row count only when positive.
        /// </summary>
        public int m_rowcnt;
        public int m_Fileindex;
        public string m_symbolKind = "";
        public string s_loadPath = "";
        private int totalCount = 0;
        private int viewCount = 0;
		
		public TechControl()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(TechControl_Loaded);
            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            // Each instance starts its own worker thread. Marking it as a background thread stops
            // it from keeping the process alive, since its loop never ends.
            Thread reloadThread = new Thread(new ThreadStart(ReloadWorker));
            reloadThread.IsBackground = true;
            reloadThread.Start();
		}

        private void btn_add_Click(object sender, RoutedEventArgs e)
        { 
            techControl.addRow(false);
            // Adding stops at 11 rows; the button is enabled again when a DeleteRow status message
            // arrives.
            if (techControl.TC_GetRowCount >= 11)
                btn_add.IsEnabled = false;
        }

        #region reload

        private void ReloadWorker()
        {
            while (true)
            {
                // Take blocks until a request arrives. Recovery runs only once the queue is empty,
                // so a burst collapses into one call. With three quick requests, the first two
                // Takes leave 2 and 1 items and are skipped, and the third leaves 0 and triggers
                // recovery.
                reloadCollection.Take();
                if (reloadCollection.Count <= 0)
                {
                    // BeginInvoke moves the call onto the UI thread and Wait blocks the worker
                    // until it finishes, so recoveries never overlap; the 30 ms pause then spaces
                    // them out.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        mainControl.TC_forceRecovery();
                    }).Wait();
                    Thread.Sleep(30);
                }
            }
        }
        #endregion

		public void SaveAppStatus(int idx, string spath = "")
		{
            // The index is prefixed to the name, e.g. idx 2 with customFileName "TechTrader" gives
            // "2TechTrader". This matches the m_Fileindex prefix used when the chart is created.
            mainControl.TC_customFileName = idx.ToString()+customFileName; 
			techControl.saveTechRow(spath);
		}

        public void TechReload()
        {
            // The value is ignored; only the count of queued items matters to ReloadWorker.
            reloadCollection.Add(1);
        }

        public int getRowCnt()
        {
            return mainControl.TC_TechLineRowCount;
        }

        public BaseControl GetMainKBarChart()
        {
            return mainControl.TC_GetMainKBar(0);
        }

        public void setLineType(int itype)
        {
            mainControl.TC_DrawLineType = itype;
        }
        
        public void SetMainControl(bool isCloseing = false)
        {
            // Without a parent nothing is built, because the parent is needed below for tab
            // activation, line type and positioning.
            if (m_parent == null)
                return;

            lock (this)
            {
                try
                {
                    // The first call creates and wires the chart. Later calls only recompute the
                    // visible range and redraw, and only once data is ready.
                    if (mainControl == null)
                    {
                        customFileName = "TechTrader";
                        mainControl = new MultiMainControl("Chart");
                        mainControl.m_parent = this;
                        mainControl.Name = customFileName;
                        mainControl.TC_customFileName = m_Fileindex.ToString() + customFileName;
                        m_day_count_minK = mainControl.TC_day_count_minK;
                        if (m_rowcnt > 0)
                            mainControl.TC_TechLineRowCount = m_rowcnt;
                        // When an order control was supplied, a container links it and the chart
                        // to each other. The cast requires it to be a TechOrder2.OrderControl;
                        // otherwise the exception is logged by the catch below.
                        if (orderCtrl != null)
                        {
                            mainControl.TC_OrderCtrl = orderCtrl;
                            m_orderContainer = new TechOrder2.OrderContainer((TechOrder2.OrderControl)mainControl.TC_OrderCtrl);
                            m_orderContainer.setMainControl(mainControl);
                            mainControl.TC_OrderContainer = m_orderContainer;
                            mainControl.TC_OrderCtrl.TC_addOrderContainer(m_orderContainer);
                        }

                        m_parent.isActiveTab(this);

                        techControl.s_loadPath = s_loadPath;
                        techControl.setMainControl(mainControl);
                        rtControl.setMainControl(mainControl);
                        mainControl.TC_AddRTcontrol(rtControl);
                        mainControl.TC_SetGlobalBinding(grid_command, Control.BackgroundProperty, GlobalSettingKey.Background);
                        scrollbar.setMainControl(mainControl);

                        Style style = Func.GetResource("TimeLine.Canvas", null) as Style;
                        mainControl.AddTimeScale(main_grid, style, 2);

                        // These groups match the ones handled in OnFrameworkMessageEx and
                        // unregistered in TC_Close.
                        Func.RegisterMessage(this, mainControl.TC_ChangeSlider, false);
                        Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
                        Func.RegisterMessage(this, mainControl.TC_OrderMsg, false);
                        Func.RegisterMessage(this, "TechTrader", false);

                        setLineType(m_parent.m_lineType);
                        mainControl.RestoreCustSetting();
                        m_parent.SetPosition();

                        // Data is requested only when a symbol was set before loading and the
                        // chart is not being built during closing.
                        if (m_symbol != "" && !isCloseing)
                        {
                            Func.SendMessage(this, MessageType.MSGTYPE_UPDATE_PERFORMANCE, "Command:" + m_symbol, mainControl.TC_StatusChange);
                            Func.SystemLogger(LogStatus.SYS_DEBUG, this, new string[] { "load-changePerid:" + m_day_count_minK.ToString() });
                            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, this.m_type, 0, m_minute_interval, m_day_count_minK);
                        }
                    }
                    else
                    {
                        if (mainControl.TC_isDataReady)
                        {
                            mainControl.GetViewMaxMin();
                            mainControl.SetTechData(false);
                            mainControl.DrawTechs(true, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged with their stack trace and not rethrown.
                    Func.SystemLogger(LogStatus.SYS_MAJOR_ERROR, this, new String[] { ex.StackTrace });
                }
            }
        }
      
		public void changeSymbol(string symbol, string sname="")
		{
			// A new non-empty symbol is stored even before the chart exists, so SetMainControl
			// loads it later. An empty symbol reaches the second branch only when m_symbol is also
			// empty; otherwise it is ignored.
			if (symbol != "" && m_symbol != symbol)
			{
				m_symbol = symbol;
				m_symbolname = sname;
				if (mainControl != null)
				{
					mainControl.TC_SymbolName = m_symbolname;
					Func.SendMessage(this, MessageType.MSGTYPE_UPDATE_PERFORMANCE, "Command:" + m_symbol, mainControl.TC_StatusChange);
					mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, this.m_type, 0, m_minute_interval, m_day_count_minK);
				}
			}
			else if (m_symbol == symbol)
			{
                if (mainControl == null)
                    return; 
                // For the same symbol, data is refetched when the tracked view count differs from
                // the chart's default. Otherwise the view is zoomed with "2,1" if it is zoomed in.
                if (m_views != mainControl.TC_defaultViews)
                {
                    Func.SendMessage(this, MessageType.MSGTYPE_UPDATE_PERFORMANCE, "Command:" + m_symbol, mainControl.TC_StatusChange);
                    mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, this.m_type, 0, m_minute_interval, m_day_count_minK);
                }
                else
                {
				    if(mainControl.TC_isZoomIn)
					    mainControl.TC_ZoomView("2,1");
                }
			}
		}

        public void changePerid(int type, int typeCnt = 0, int dayCnt= 0)
        {
            Func.SystemLogger(LogStatus.SYS_DEBUG, this, new string[] { "changePerid:"+dayCnt.ToString() });
            
			m_type = type;
			// typeCnt is stored even when 0, while dayCnt replaces the day count only when
			// positive; e.g. changePerid(t, 5) keeps the previous day count. The refetch below
			// uses the chart's current view count rather than its default.
			m_minute_interval = typeCnt;
			if (dayCnt > 0)
			{
				m_day_count_minK = dayCnt;
			}

			if (mainControl != null)
			{
				Func.SendMessage(this, MessageType.MSGTYPE_UPDATE_PERFORMANCE, "ChangMins", mainControl.TC_StatusChange);
				mainControl.TC_SymbolName = m_symbolname;
				mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, this.m_type, 0, typeCnt, m_day_count_minK);
			}

        }

        public void sentPlaceOrder(int orderType, int iside, string price="0")
        {
            // The order uses the chart's current symbol, not m_symbol.
            orderCtrl.TC_NewPlaceOrder(orderType, iside, price, mainControl.TC_Symbol);
        }

        public void TC_Close()
        {
            lock (this)
            {
                try
                {
                    Func.SystemLogger(LogStatus.SYS_DEBUG, this, new string[] { "UerControl_Close" });

                    // With no chart, closing a second time or before loading does nothing beyond
                    // the log line.
                    if (mainControl == null) return;

                    Func.UnRegisterMessage(this,"TechTrader");
                    Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
                    Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
                    Func.UnRegisterMessage(this, mainControl.M_StatusChange);
                    mainControl.MainWindow_Closing(null, null);

                    // The tech rows are cleared and a fetch with an empty symbol is issued while
                    // the chart still exists, before the chart itself is cleared and released.
                    techControl.TC_Clear(0);
                    techControl = null;
                    mainControl.TC_GetKData("", mainControl.TC_start_date_k, mainControl.TC_defaultViews, this.m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);

                    this.Loaded -= new RoutedEventHandler(TechControl_Loaded);
                    btn_add.Click -= new RoutedEventHandler(btn_add_Click);
                    scrollbar.TC_Clear();
                    scrollbar = null;
                    rtControl = null;
                    m_parent = null;
                    m_orderContainer = null;
                    mainControl.TC_Clear();
                    mainControl = null;
                    orderCtrl = null;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.SYS_MAJOR_ERROR, this, new String[] { ex.StackTrace });
                }
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Messages are ignored while the control is hidden.
            if (this.IsVisible == false)
                return;
            try
            {
                string strKey = Group as string;
                if (strKey == mainControl.TC_ChangeSlider)
                {
                    string status = MsgData.ToString();
                    if (status.StartsWith("DataCount"))
                    {
                        // The expected payload is "DataCount:total:views". For example, "DataCount:120:80"
                        // gives totalCount=120 and viewCount=80. If they differ from m_views, m_views
                        // becomes the smaller of the two, 80 here.
                        string[] array = status.Split(new char[]
						{
							':'
						});
                        totalCount = int.Parse(array[1]);
                        viewCount = int.Parse(array[2]);

                        // A zero total leaves m_views unchanged. Otherwise, when the total is not
                        // above the view count, the total wins: "DataCount:50:80" sets m_views to
                        // 50.
                        if (totalCount == 0)
                            return;
                        
                        if (m_views != viewCount)
                        {
                            if (totalCount > viewCount)
                                m_views = viewCount;
                            else
                                m_views = totalCount;
                        }
                    }
                }
                else if (strKey == mainControl.TC_OrderMsg)
                {
                    string status = MsgData.ToString();
                    if (status.StartsWith("BidAsk"))
                    {
                        m_parent.setButtonText();
                    }
                }
                else if (strKey == "TechTrader")
                {
                    // The payload for this group must be a boxed int, and only non-zero values are
                    // queued on TC_KeyRL. Any other payload throws and is logged by the catch
                    // below.
                    int num = (int)MsgData;
                    if (num != 0)
                        mainControl.TC_KeyRL.Add(num);
                }
                else if (strKey == mainControl.TC_StatusChange)
                {
                    string status = MsgData.ToString();
                    if (status.StartsWith("DeleteRow") && !btn_add.IsEnabled)
                        btn_add.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.SYS_MAJOR_ERROR, this, new String[] { ex.StackTrace });
            }
        }

		private void TechControl_Loaded(object sender, RoutedEventArgs e)
		{
            // The chart is built here, so the parent, order control, row count and symbol fields
            // must be set before the control is loaded.
            SetMainControl();
			if (m_parent.btn_erase.IsChecked.Value)
				mainControl.TC_DrawCursorType = -9;

            // Applies the 11-row limit to rows already present after the chart is built.
            if (techControl.TC_GetRowCount >= 11)
                btn_add.IsEnabled = false;
		}
	}
}
