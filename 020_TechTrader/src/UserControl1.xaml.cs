/*
 * Hosts a tabbed chart-trading panel in which each tab pairs a TechControl with a symbol, and
 * manages the shared order controls for the selected tab. Tab contents are kept in three
 * collections that must stay in step: TechTab.Items, techlist at the same index, and symbolTabMap
 * keyed by symbol. Symbols arrive from framework messages, from the new-chart dialog, or from
 * comma-separated lists restored at load. saveParam writes those lists back under the keys
 * InitCtrl reads, and SaveChart_Click and LoadChart_Click do the same through a text file. Most
 * handlers act only on techlist[TechTab.SelectedIndex], and the isAddTab flag keeps selection
 * handlers from running while a tab is being built.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text;
using System.Windows.Input;
using TechLine.Controller;
using TechLine.Components.Base;
using TechLine.Components;
using TechOrder2.OrderLine;
using System.Reflection;
using System.IO;
using Xceed.Wpf.Toolkit;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TechTrader
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>

    public partial class UserControl1 : UserControl
    {
        #region =====[成員變數]=====
        /// <summary>
        /// One popup is reused for the period picker and the colour pad; its m_type records which
        /// content and anchor it was last set up for, so placement is only reset when that changes.
        /// </summary>
        private myPopup m_Popup = new myPopup();

        /// <summary>
        /// Created in InitCtrl and shared with the order control, the account combo, the new-chart
        /// dialog and the line-class registry, so InitCtrl must run before anything that touches
        /// it.
        /// </summary>
        private MultiMainControl mainControl;

        /// <summary>
        /// Created in main_usercontrol_Loaded only when the order panel is shown, so every order
        /// path checks it for null first.
        /// </summary>
        private TechOrder2.OrderControl   orderCtrl = null;
        /// <summary>
        /// m_window hosts the settings control and is created once by btn_setting_Click; both
        /// windows are hidden when this control becomes invisible.
        /// </summary>
        private myWindow m_window = null, m_LineWindow;

        /// <summary>
        /// Maps a symbol to its tab. It is used to refuse duplicate tabs, because Dictionary.Add
        /// throws on a key that already exists.
        /// </summary>
        private Dictionary<string, TabItem> symbolTabMap = new Dictionary<string, TabItem>();
        /// <summary>
        /// One TechControl per tab, kept at the same index as its TabItem in TechTab.Items;
        /// addTabItem and btn_close_Click add and remove in both collections to keep them aligned.
        /// </summary>
        private List<TechControl> techlist = new List<TechControl>();
        /// <summary>
        /// Minute intervals shown in cboMinsType. The combo has one extra item after them (1 day),
        /// so a combo index equal to minsList.Count means daily bars.
        /// </summary>
        private List<int> minsList = new List<int>();
        /// <summary>
        /// Period picker shown in m_Popup by the tick and volume buttons; it is created on first
        /// use.
        /// </summary>
        private TechPeriodControl m_Period = null; 
        private TechSettingControl m_setting = null;
        // 新商品
        private NewChartControl m_newChar = null;
        /// <summary>
        /// The drawing-colour picker. It is bound to the global colour setting in
        /// main_usercontrol_Loaded, and saveParam stores its colour under DrawLineColor.
        /// </summary>
        private ColorCanvas colorpad = new ColorCanvas();
        // 按鈕設定是否可用
        private BaseProperty< bool > m_visible = null;

        // 存偵用
        private string m_symbolList = "";
        /// <summary>
        /// Set to NoDrawLine or HorLine by the mouse and cross buttons, then restored on a tab
        /// after a custom line. saveParam stores it as TechTradeMouseType, and a non-"0" stored
        /// value makes Loaded call MouseButton_Click.
        /// </summary>
        public int m_lineType = 0;    // 游標類型
        /// <summary>
        /// The tab count read from TechLineTabCount or from a chart file; LoadTabInfo builds at
        /// most this many tabs.
        /// </summary>
        private int m_count = 0;      // 頁數
        /// <summary>
        /// This field and the ones below hold comma-separated per-tab lists read by InitCtrl or
        /// LoadChart_Click, and LoadTabInfo consumes them by tab position.
        /// </summary>
        private string m_rowcountList = "";
        private string m_symbol = "";
        private int m_tabIdx = 0;
        /// <summary>
        /// Per-tab values stored as m_day_count_minK.
        /// </summary>
        private string m_datacount = "";
        private string m_symbolKind = "";
        private string m_exchange = "";
        private string m_timeType = "";
        private string m_GroupName = "";
        private string m_time_interval = "";

        /// <summary>
        /// Created at the end of main_usercontrol_Loaded with a 3 second interval, and used to
        /// re-enable the reload button after a reload.
        /// </summary>
        private DispatcherTimer timer;          // 按鍵3秒鈕鎖控制器

        // !狀態旗標
        private bool isAddTab = false;          // 是否在建立頁
        /// <summary>
        /// True when this control is built with a group name or tagged "I3". The order panel is
        /// then collapsed and no OrderControl is created.
        /// </summary>
        private bool isHideOrder = false;       // 是否顯示下單介面
        /// <summary>
        /// isLoad is set at the end of Loaded and isConnect by a QuoteConnect status message.
        /// Whichever happens second publishes the ready topic, so the topic goes out only once both
        /// are true.
        /// </summary>
        private bool isLoad = false;            // 是否初始化完成
        private bool isConnect = false;         // 是否主機連線
        /// <summary>
        /// Folder prefix handed to each new TechControl. LoadChart_Click sets it only for the
        /// duration of LoadTabInfo so that restored tabs read from the chosen folder.
        /// </summary>
        private string s_loadPath = "";
        /// <summary>
        /// Prefix of the order report window title, made from a resource string plus " - "; the
        /// account and account name are appended later.
        /// </summary>
        private string s_reportTitle = "";        // 委託回報視窗標題

        /// <summary>
        /// Holds a symbol that arrived before the control was loaded. main_usercontrol_Loaded then
        /// opens it and clears the field.
        /// </summary>
        private string s_tmpSymbol = "";
        private string s_tmpSymbolName = "";
        #endregion
        #region  =====[建構後即時事件]=====
        /// <summary>
        /// Used when the order panel is shown. It listens on "i3SendTopic" and on the quote status
        /// topic instead of a symbol group, so m_GroupName stays empty here.
        /// </summary>
        public UserControl1()
        {
            InitCtrl();
            Func.RegisterMessage(this, "i3SendTopic", false);
            // Status changes deliver QuoteConnect, which drives the ready-topic publish in
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
            mainControl.subTopic();
        }

        /// <summary>
        /// Chart-only variant: it collapses the order panel and follows symbol changes published on
        /// strGroupName. A null or empty name falls back to "ChangeSymbol".
        /// </summary>
        public UserControl1(string strGroupName)
        {
            isHideOrder = true;
            InitCtrl();
            OrderPanel.Visibility = System.Windows.Visibility.Collapsed;
            // 設定msg topic 訂閱
            if (string.IsNullOrEmpty(strGroupName))
            {
                m_GroupName = "ChangeSymbol";
            }
            else
            {
                m_GroupName = strGroupName;
            }

            Func.RegisterMessage(this, m_GroupName, false);
        }

        /// <summary>
        /// Shared setup for both constructors. It builds the XAML tree and mainControl, hooks key,
        /// close and visibility events, and reads the stored tab lists that LoadTabInfo consumes
        /// later in Loaded. It also fills cboMinsType and hides the unused period buttons.
        /// </summary>
        private void InitCtrl()
        {
            InitializeComponent();
            mainControl = new MultiMainControl("Chart");

            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(UserControl1_PreviewKeyDown);
            Prop.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl1_IsVisibleChanged);
            
            // TryParse leaves m_count at 0 if the stored value is not a number, and LoadTabInfo
            // then restores no tabs.
            int.TryParse(Func.GetAppCommonProperty("TechLineTabCount", "0").ToString(), out m_count);
            m_symbolList = Func.GetAppCommonProperty("TechTradeSymbolList", "").ToString();
            m_rowcountList = Func.GetAppCommonProperty("TechTradeRowCountList", "").ToString();
            m_datacount = Func.GetAppCommonProperty("TechTradeDataCount", "").ToString();
            m_symbolKind = Func.GetAppCommonProperty("TechTradeSymbolKind", "").ToString();
            m_exchange = Func.GetAppCommonProperty("TechTradeExchange", "").ToString();
            m_timeType = Func.GetAppCommonProperty("TechTradeTimeType", "").ToString();
            m_time_interval = Func.GetAppCommonProperty("TechTradeTimeInterval", "").ToString();
            m_tabIdx = int.Parse(Func.GetAppCommonProperty("TechTradeTabIndex", "0").ToString());
            // 刷新委託狀態
            Func.RegisterMessage(this, mainControl.TC_OrderMsg, false);
            // 設定popup
            m_Popup.m_parent = this;

            // The account combo wraps an inner ComboBox, so the handler goes on
            // cboAccount.cboAccount.
            cboAccount.cboAccount.SelectionChanged += new SelectionChangedEventHandler(cboAccount_SelectionChanged);
            s_reportTitle = Func.GetResource("TechTrader.k45") + " - ";

            // With these eight intervals the combo ends up with items 0..7 for minutes and item 8
            // for one day; for example, index 3 means 5 minutes.
            this.minsList = new List<int>(new int[] { 1, 2, 3, 5, 10, 15, 30, 60 });
            string strMins = Func.GetResource("TechTrader.k17", "Mins").ToString();

            foreach (int m in this.minsList)
            {
                this.cboMinsType.Items.Add(string.Format("{0} {1}", m, strMins));
            }
            strMins = Func.GetResource("TechTrader.k18", "Day").ToString();
            this.cboMinsType.Items.Add(string.Format("{0} {1}",  1, strMins));

            // The indicator grid starts collapsed, and AddTechLine_Click toggles it.
            gridChart.Visibility = System.Windows.Visibility.Collapsed;

            btn_VolumeType.Visibility = System.Windows.Visibility.Hidden;
            btn_TickType.Visibility = System.Windows.Visibility.Hidden;
            btn_weekType.Visibility = System.Windows.Visibility.Hidden;
            btn_dayType.Visibility = System.Windows.Visibility.Hidden; 
            btn_Detail.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Wired to the host window's Deactivated and to the settings window's Deactivated, so tab
        /// state is saved each time focus leaves either window.
        /// </summary>
        private void UserControl1_Deactivated(object sender, EventArgs e)
        {
            saveParam();
        }

        /// <summary>
        /// When the control is hidden, it closes the popup and hides the dialogs it owns so they do
        /// not float over other content. Nothing is reopened when it becomes visible again.
        /// </summary>
        private void UserControl1_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                if (m_Popup.IsOpen)
                {
                    m_Popup.IsOpen = false;
                }

                if (m_newChar != null)
                {
                    m_newChar.Visibility = System.Windows.Visibility.Hidden;
                }

                if (m_window != null)
                {
                    m_window.Visibility = System.Windows.Visibility.Hidden;
                }

                if (m_LineWindow != null)
                {
                    m_LineWindow.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Dispatches framework messages by the group they arrive on. Order messages refresh the
        /// account list, status messages track the quote connection, and symbol messages open or
        /// select a tab for that symbol.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as string;

            if (strGroup == mainControl.TC_OrderMsg)
            {
                // Account updates are ignored when there is no order panel, because cboAccount
                // then has no OrderControl to read from.
                if (!this.isHideOrder && orderCtrl != null)
                {
                    string EventRaw = MsgData.ToString();
                    if (EventRaw.StartsWith("AccountUpdate"))
                    {
                        List<string> strAccount = orderCtrl.TC_getAccountList;
                        cboAccount.setAccount(strAccount);
                    }
                }
            }
            else if (strGroup == mainControl.TC_StatusChange)
            {
                string EventRaw = MsgData.ToString();
                if (EventRaw.StartsWith("QuoteConnect"))
                {
                    isConnect = true;
                    // If Loaded has not run yet, only isConnect is recorded, and
                    // main_usercontrol_Loaded publishes the topic itself.
                    if (isLoad)
                    {
                        string topic = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                        mainControl.PublicTopic(topic, 0, "Ready");
                    }
                }
            }
            else if (strGroup == m_GroupName || strGroup == "i3SendTopic")
            {
                // Symbol broadcasts are ignored while the control is hidden, so a hidden chart
                // does not open tabs.
                if (!this.IsVisible)
                {
                    return;
                }

                try
                {
                    QuasaVan.DataObject data = MsgData as QuasaVan.DataObject;

                    Func.SystemLogger(LogStatus.固定, this, m_GroupName + ":" + data.Symbol);

                    // A message for the symbol already current is skipped, which avoids
                    // reselecting the same tab.
                    if (data != null && m_symbol != data.Symbol)
                    {

                        // Before the control is loaded, LoadTabInfo has not built the saved tabs
                        // yet, so the symbol is parked in s_tmpSymbol. Loaded opens it after
                        // restoring the saved tabs.
                        if (this.IsLoaded)
                        {
                            m_symbol = data.Symbol;
                            addSymbol(data.SecurityName);
                        }
                        else
                        {
                            this.s_tmpSymbol = data.Symbol;
                            this.s_tmpSymbolName = data.SecurityName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
                }
            }
        }
        #endregion

        #region =====[公開函式]=====
        /// <summary>
        /// Returns true only when the order panel is shown and tc is the selected tab. As a side
        /// effect it points DataContext at that tab's position object, so the order panel bindings
        /// follow the active chart.
        /// </summary>
        public bool isActiveTab(TechControl tc)
        {
            if (!isHideOrder && (techlist.IndexOf(tc) == TechTab.SelectedIndex))   // 目前頁面才動作委託
            {
                this.DataContext = this.techlist[TechTab.SelectedIndex].m_orderContainer.m_position;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 關閉setting popup
        /// </summary>
        public void HidePopup()
        {
            // Closes the shared popup whatever content it is showing, either the period picker or
            // the colour pad.
            m_Popup.IsOpen = false; 
        }

        /// <summary>
        /// Applies a period to the selected tab. It is called by the period controls and by
        /// cboMinsType, and it does nothing while isAddTab is set, because the new tab sets its own
        /// period.
        /// </summary>
        public void changePerid(int type, int typeCnt = 0)
        {
            if (TechTab.SelectedIndex != -1 && !isAddTab)
            {
                techlist[TechTab.SelectedIndex].changePerid(type, typeCnt, 0);
            }
        }
        #endregion

        #region [元件內建事件]
        //按鍵事件    
        private void UserControl1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up, numeric-pad + and the main-keyboard + send -10 on the Link_SetAction message
            // with group "TechTrader", and the matching minus keys send 10. These are the same
            // values btn_plus_Click and btn_minus_Click send. e.Handled stops the keys from
            // reaching child controls.
            if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Add || e.Key == System.Windows.Input.Key.OemPlus)
            {
                Func.SendMessage(this, MessageType.Link_SetAction, -10, "TechTrader");
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Subtract || e.Key == System.Windows.Input.Key.OemMinus)
            {
                Func.SendMessage(this, MessageType.Link_SetAction, 10, "TechTrader");
                e.Handled = true;
            }
        }

        //處理視窗關閉事件
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A cancelled close keeps the window open, so nothing is saved or unregistered. A null
            // argument also returns here.
            if (e == null || e.Cancel)
            {
                return;
            }

            Func.SystemLogger(LogStatus.固定, this, "MainWindow_Closing");

            saveParam();
            // Unregistering stops order and symbol messages from reaching this control after the
            // window is gone. The group name is empty for the default constructor, so that call is
            // skipped there.
            Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
            if(!string.IsNullOrEmpty(m_GroupName))
            {
                Func.UnRegisterMessage(this, m_GroupName);
            }
         }

        /// <summary>
        /// Stores the tab count, cursor type, one comma-terminated list per tab field, the selected
        /// index and the drawing colour. For each tab it also deletes its old status files and
        /// calls SaveAppStatus. Each list carries a trailing comma: for two tabs the symbol list
        /// looks like "A,B,". Split then gives three entries, and LoadTabInfo ignores the last
        /// empty one because it loops only up to m_count.
        /// </summary>
        private void saveParam()
        {
            Func.SetAppCommonProperty("TechLineTabCount", TechTab.Items.Count.ToString(),false,null);

            // 游標類型
            Func.SetAppCommonProperty("TechTradeMouseType", m_lineType.ToString(), false, null);

            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Prop.AppUsersRootPath);
            StringBuilder strName = new StringBuilder();
            StringBuilder strRowCnt = new StringBuilder();
            StringBuilder strDayOrK = new StringBuilder();
            StringBuilder strSymbolKind = new StringBuilder();
            StringBuilder strExchange = new StringBuilder();
            StringBuilder strTimeType = new StringBuilder();
            StringBuilder strTimeInterval = new StringBuilder();

            // With no tabs open, every file matching the per-tab pattern with a one-character
            // prefix is deleted, so no stale tab files remain.
            if (TechTab.Items.Count == 0)
            {
                System.IO.FileInfo[] ifile = dir.GetFiles("?TechTrader?Tech.txt");
                foreach (System.IO.FileInfo fi in ifile)
                {
                    fi.Delete();
                }
            }

            foreach (TabItem item in TechTab.Items)
            {
                if (item != null)
                {
                    // idx is both the tab position and the techlist index, and it is also the file
                    // index passed to SaveAppStatus. The lists below are therefore written in tab
                    // order.
                    int idx = TechTab.Items.IndexOf(item);

                    // A tab whose chart was never initialised gets SetMainControl(true) before its
                    // values are read. Otherwise the files for that index are deleted first and
                    // then rewritten by SaveAppStatus below.
                    if (techlist[idx].GetMainCtrl == null)
                    {
                        techlist[idx].SetMainControl(true);
                    }
                    else
                    {
                        System.IO.FileInfo[] ifile = dir.GetFiles(idx.ToString() + "TechTrader?Tech.txt");
                        foreach (System.IO.FileInfo fi in ifile)
                        {
                            fi.Delete();
                        }
                    }

                    strName.AppendFormat("{0},", this.techlist[idx].m_symbol);
                    strRowCnt.AppendFormat("{0},", techlist[idx].getRowCnt());
                    strDayOrK.AppendFormat("{0},", techlist[idx].m_day_count_minK);
                    strSymbolKind.AppendFormat("{0},", techlist[idx].m_symbolKind);
                    strExchange.AppendFormat("{0},", techlist[idx].m_exchange);
                    strTimeType.AppendFormat("{0},", techlist[idx].m_type);
                    strTimeInterval.AppendFormat("{0},", techlist[idx].m_minute_interval);
                    techlist[idx].SaveAppStatus(idx, "");
                    Func.SystemLogger(LogStatus.固定, this, "MainWindow_Closing-save:" + item.Header.ToString());
                }
            }

            // 頁面symbol紀錄
            Func.SetAppCommonProperty("TechTradeSymbolList", strName.ToString(), false,null);
            Func.SetAppCommonProperty("TechTradeRowCountList", strRowCnt.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeDataCount", strDayOrK.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeSymbolKind", strSymbolKind.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeExchange", strExchange.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeTimeType", strTimeType.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeTimeInterval", strTimeInterval.ToString(), false, null);
            Func.SetAppCommonProperty("TechTradeTabIndex", TechTab.SelectedIndex.ToString(), false, null);

            // 畫線顏色
            string strColor = string.Format("4:{0}", colorpad.SelectedColor.ToString());
            Func.SetAppCommonProperty("DrawLineColor", strColor, false, null);

            // The settings of the selected tab are also saved through a TechSettingControl, which
            // is created here if the settings dialog was never opened.
            if (TechTab.SelectedIndex != -1)
            {
                if(m_setting == null)
                {
                    m_setting = new TechSettingControl();
                }
                m_setting.loadValue(techlist[TechTab.SelectedIndex]);
                m_setting.saveValue();
            }
        }

        /// <summary>
        /// Creates a TechControl and its TabItem, appends both at the same index, and registers the
        /// symbol. The caller must have checked symbolTabMap first, since Add throws on a duplicate
        /// symbol. m_Fileindex equals the new tab's index because it is read before the item is
        /// added. The returned control can be configured at once, while content, style and
        /// close-button wiring are queued at Background priority to run after the current work.
        /// </summary>
        private TechControl addTabItem(string symbol,string sname="")
        {
            TabItem item = new TabItem();

            item.Header =  MultiMainControl.TC_getShowSymbol(symbol);
            TechControl tctrl = new TechControl();
            tctrl.m_symbol = symbol;
            tctrl.m_Fileindex = TechTab.Items.Count;
            tctrl.s_loadPath = this.s_loadPath;
            techlist.Add(tctrl);

            TechTab.Items.Add(item);
            this.symbolTabMap.Add(symbol, item);

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    tctrl.orderCtrl = this.orderCtrl;
                    tctrl.m_parent = this;
                    item.Content = tctrl;
                    item.Style = Func.GetResource("CloseTabItemStyle") as Style;
                    item.ApplyTemplate();

                    // The close button comes from the CloseTabItemStyle template. The item and the
                    // button reference each other through Tag, so btn_close_Click can find the tab
                    // from the button, and LoadChart_Click can find the button from the tab.
                    Button CloseButton = item.Template.FindName("CloseButton",item) as Button;
                    if (CloseButton != null)
                    {
                        CloseButton.Click += new System.Windows.RoutedEventHandler(this.btn_close_Click);
                        item.Tag = CloseButton;
                        CloseButton.Tag = item;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
                }
            }));

            return tctrl;
        }

        /// <summary>
        /// Opens m_symbol, which the caller must set beforehand. If a tab for it exists, that tab
        /// is selected; otherwise a new tab with one-minute bars is added and selected. Combo index
        /// 0 matches the one-minute interval, and isAddTab keeps both selection handlers from
        /// reapplying a period while the tab is built.
        /// </summary>
        private void addSymbol(string sName)
        {
            if(m_symbol != "")
            {
                if (this.symbolTabMap.ContainsKey(m_symbol))
                {
                    TechTab.SelectedItem = this.symbolTabMap[m_symbol];
                    return;
                }

                isAddTab = true;
                TechControl tctrl = addTabItem(m_symbol, "");
                tctrl.m_symbolname = sName;
                tctrl.changePerid((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K, 1);
                TechTab.SelectedIndex = TechTab.Items.Count - 1;
                this.cboMinsType.SelectedIndex = 0;
                isAddTab = false;
                ChangeTitle();
            }
        }

        /// <summary>
        /// Rebuilds tabs from the comma-separated lists, where position i in every list belongs to
        /// tab i. A symbol entry is either "symbol:name" (written by SaveChart_Click) or just
        /// "symbol" (written by saveParam), and in the second case the name is looked up. An
        /// optional list is applied only if it has at least m_count entries and the entry is not
        /// empty. For example, with m_count 2 and a time-type list of "," nothing from that list is
        /// applied.
        /// </summary>
        private void LoadTabInfo()
        {
            Func.SystemLogger(LogStatus.固定, this, "Do LoadTabInfo");
            String[] symbol = m_symbolList.Split(','); 
            String[] rcnt = m_rowcountList.Split(',');
            String[] dayK = m_datacount.Split(',');
            String[] symbolKind = m_symbolKind.Split(',');
            String[] exchangeKind = m_exchange.Split(',');
            String[] timeType = m_timeType.Split(',');
            String[] timeInterval = m_time_interval.Split(',');
            if (m_count > 0)
            {
                isAddTab = true;
                try 
                {
                    for (int i = 0; i < m_count; i++)
                    {
                        if (i < symbol.Length)
                        {
                            TechControl tctrl = null;

                            string[] symbolItem = symbol[i].Split(new char[] { ':' });

                            if (symbolItem.Length > 1)
                            {
                                tctrl = addTabItem(symbolItem[0]);
                                tctrl.changeSymbol(symbolItem[0], symbolItem[1]);
                            }
                            else
                            {
                                tctrl = addTabItem(symbol[i]);
                                tctrl.changeSymbol(symbol[i], FindSymbolName(symbol[i]));
                            }

                            if (dayK.Length >= m_count && !string.IsNullOrEmpty(dayK[i]))
                            {
                                tctrl.m_day_count_minK = int.Parse(dayK[i]);
                            }

                            if (symbolKind.Length >= m_count && !string.IsNullOrEmpty(symbolKind[i]))
                            {
                                tctrl.m_symbolKind = symbolKind[i];
                            }

                            if (exchangeKind.Length >= m_count && !string.IsNullOrEmpty(exchangeKind[i]))
                            {
                                tctrl.m_exchange = exchangeKind[i];
                            }

                            if (timeType.Length >= m_count && !string.IsNullOrEmpty(timeType[i]))
                            {
                                tctrl.m_type = int.Parse(timeType[i]);
                            }

                            // The minute interval is applied only to minute-bar tabs, so the
                            // intervals stored for other bar types are ignored.
                            if (timeInterval.Length >= m_count && !string.IsNullOrEmpty(timeInterval[i]) && tctrl.m_type == (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K)
                            {
                                tctrl.m_minute_interval = int.Parse(timeInterval[i]);
                            }

                            if (tctrl != null)
                            {
                                tctrl.m_rowcnt = int.Parse(rcnt[i]);
                            }
                        }
                    }
                }catch (Exception ex )
                {
                    Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
                }
                // isAddTab is cleared before the saved tab is selected so that
                // TechTab_SelectionChanged runs for it. If the index already matches, no event
                // fires, so the combo is synced by hand below: the interval's position for minute
                // bars, or the day item (index minsList.Count) for any other type.
                this.isAddTab = false;

                if(TechTab.SelectedIndex != this.m_tabIdx)
                {
                    TechTab.SelectedIndex = this.m_tabIdx;
                }
                else
                {
                    if( this.m_tabIdx!=-1)
                    {
                        if(techlist[m_tabIdx].m_type==(int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K)
                        {
                            int id = this.minsList.IndexOf(techlist[m_tabIdx].m_minute_interval);
                            cboMinsType.SelectedIndex = id;
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = this.minsList.Count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the second comma field of the first lookup row, so "X,Name,..." gives "Name". A
        /// null or empty result, a row containing "(null)", or a row with no comma gives "".
        /// </summary>
        private string FindSymbolName(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                List<string> reData = mainControl.TC_SymbolLookup(symbol);

                if (reData == null || reData.Count == 0 || reData[0].ToLower().Contains("(null)"))
                {
                    return "";
                }

                string[] temp = reData[0].Split(',');
                if (temp.Length >= 2)
                {
                    return temp[1];
                }
            }
            return "";
        }

        /// <summary>
        /// The three order button groups are disabled in Loaded and enabled once an account is
        /// selected.
        /// </summary>
        private void setEnableOrder(bool isEnableOrder)
        {
            OrderGroup1.IsEnabled = isEnableOrder;
            OrderGroup2.IsEnabled = isEnableOrder;
            OrderGroup3.IsEnabled = isEnableOrder;
        }

        /// <summary>
        /// Swaps the image named "Image" inside a radio button's template; if the template has no
        /// such element, nothing changes.
        /// </summary>
        private void ChangeImage(RadioButton ctrl, string imageName)
        {
            Image img = ctrl.Template.FindName("Image", ctrl) as Image;
            if (img != null)
            {
                img.Source = Func.GetBitmapImage(ctrl, imageName);
            }
        }

        /// <summary>
        /// Keeps the host window title up to the first "-" plus two characters, then appends the
        /// selected tab's header. For example, "Chart - OLD" becomes "Chart - NEW". It only runs
        /// when the control is hosted directly in a Window.
        /// </summary>
        private void ChangeTitle()
        {
            if (this.Parent is Window)
            {
                TabItem item = (TabItem)TechTab.SelectedItem;
                string s1 = ((Window)this.Parent).Title;
                string s2 = s1.Substring(0, s1.IndexOf("-") + 2);
                s1 = s2 + item.Header.ToString().Trim();
                ((Window)this.Parent).Title = s1;
            }
        }

        /// <summary>
        /// Refreshes the selected tab's position, points DataContext at it, and binds the ask and
        /// bid texts to that tab's real-time data. A tab selection must exist, and the tab's chart
        /// must have a main control for the bindings.
        /// </summary>
        public void SetPosition()
        {
            TechControl tc = techlist[TechTab.SelectedIndex];
            if (tc.m_orderContainer != null)
            {
                tc.m_orderContainer.SetPosition();
                this.DataContext = this.techlist[TechTab.SelectedIndex].m_orderContainer.m_position;
                TextBinding(txt_ask, "ASK", new  ValueToPriceConverter());
                TextBinding(txt_bid, "BID", new  ValueToPriceConverter());
            }
        }

        /// <summary>
        /// Colours the ask and bid texts against the open price of the selected tab's order
        /// container.
        /// </summary>
        public void setButtonText()
        {
            if (TechTab.SelectedIndex != -1)
            {     
                TechControl tc = techlist[TechTab.SelectedIndex];
                if (tc.m_orderContainer != null)
                {
                    txt_ask.SetBinding(TextBlock.ForegroundProperty, GetUpDnColor(techlist[TechTab.SelectedIndex].m_orderContainer.l_open, techlist[TechTab.SelectedIndex].m_orderContainer.l_ask));
                    txt_bid.SetBinding(TextBlock.ForegroundProperty, GetUpDnColor(techlist[TechTab.SelectedIndex].m_orderContainer.l_open, techlist[TechTab.SelectedIndex].m_orderContainer.l_bid));
                }  
            }
        }

        /// <summary>
        /// Picks the global colour key by comparing a price with the open. For example, open 100
        /// with ask 101 gives UpColor, 99 gives DnColor, and 100 gives FlatColor. The binding
        /// source is the global settings table, so the colour follows later changes to that
        /// setting.
        /// </summary>
        private System.Windows.Data.Binding GetUpDnColor(long open, long val)
        {
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Source = mainControl.TC_GlobalSetDB;
            if (val > open)
            {
                binding.Path = new PropertyPath(GlobalSettingKey.UpColor.ToString());
            }
            else if (val < open)
            {
                binding.Path = new PropertyPath(GlobalSettingKey.DnColor.ToString());
            }
            else
            {
                binding.Path = new PropertyPath(GlobalSettingKey.FlatColor.ToString());
            }
            return binding;
        }

        /// <summary>
        /// The binding path is a real-time field name such as "ASK". The converter receives the
        /// tab's main control as its parameter, presumably so it can format the price for that
        /// chart.
        /// </summary>
        private void TextBinding(TextBlock tb, string strName, IValueConverter conver = null)
        {
            System.Windows.Data.Binding b = new System.Windows.Data.Binding(strName);
            b.Source = techlist[TechTab.SelectedIndex].GetMainCtrl.TC_RealTimeDB;
            if (conver != null)
            {
                b.Converter = conver;
                b.ConverterParameter = techlist[TechTab.SelectedIndex].GetMainCtrl;
            }
            tb.SetBinding(TextBlock.TextProperty, b);
        }
        #endregion

        #region =====[Control按鈕Event]=====
        /// <summary>
        /// Also called by LoadChart_Click with a tab's Tag as the sender and a null event. If the
        /// closed tab held the current symbol, m_symbol is cleared so the symbol can later be
        /// reopened by addSymbol. Its map entry is removed, the control is closed, and techlist and
        /// the tab items lose the same index together.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            TabItem titem = btn.Tag as TabItem;

            if (titem != null)
            {
                int idx = TechTab.Items.IndexOf(titem);

                if (idx != -1)
                {
                    TechControl tmp_tc = techlist[idx];

                    if (this.m_symbol == tmp_tc.m_symbol)
                    {
                        this.m_symbol = "";
                    }

                    this.symbolTabMap.Remove(tmp_tc.m_symbol);
                    tmp_tc.TC_Close();
                    techlist.Remove(tmp_tc);
                    titem.Visibility = System.Windows.Visibility.Hidden;
                    titem.Content = null;
                    TechTab.Items.Remove(titem);

                    // The collect, wait for finalizers, collect sequence also reclaims objects
                    // released by finalizers that run after the first pass.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Sends the same value as the minus key in UserControl1_PreviewKeyDown.
        /// </summary>
        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, MessageType.Link_SetAction, 10, "TechTrader");
        }

        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, MessageType.Link_SetAction, -10, "TechTrader");
        }

        /// <summary>
        /// Reloads the selected tab with m_symbol, which TechTab_SelectionChanged keeps equal to
        /// that tab's symbol.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && !isAddTab)
            {
                techlist[TechTab.SelectedIndex].changeSymbol(m_symbol);
            }
        }

        /// <summary>
        /// Shows the new-chart dialog in create mode (m_dlgType 0). The dialog is built once and
        /// reused, owned by the host window or by the application main window. If the user confirms
        /// a symbol, that tab is selected or a new one is built with two chart rows and the chosen
        /// period. The chosen exchange and symbol kind are stored as defaults even if the dialog
        /// was cancelled.
        /// </summary>
        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_newChar == null)
            {
                this.m_newChar = new NewChartControl();

                if (this.Parent is Window)
                {
                    m_newChar.Owner = this.Parent as Window;
                }
                else
                {
                    m_newChar.Owner = Application.Current.MainWindow;
                }

                m_newChar.setMainControl(mainControl);
                if (this.isHideOrder)
                {
                    m_newChar.cbo_Period.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            m_newChar.isOK = false;
            m_newChar.m_dlgType = 0;
            m_newChar.Title = Func.GetResource("TechTrader.k10").ToString();
            m_newChar.Icon = Func.GetBitmapImage(m_window, "new2.png");
            m_newChar.ShowDialog();

            if (m_newChar.isOK)
            {
                m_symbol = m_newChar.m_symbol;
                if (m_symbol != "")
                {
                    if (this.symbolTabMap.ContainsKey(m_symbol))
                    {
                        TechTab.SelectedItem = this.symbolTabMap[m_symbol];
                    }
                    else
                    {
                        this.isAddTab = true;
                        TechControl tmp_tc = addTabItem((m_symbol));
                        tmp_tc.m_rowcnt = 2;
                        tmp_tc.m_symbolname = m_newChar.m_symbolName;
                        tmp_tc.m_symbol = m_symbol;
                        tmp_tc.m_symbolKind = m_newChar.m_symbolKind;
                        tmp_tc.m_exchange = m_newChar.m_exchange;
                        tmp_tc.changePerid(m_newChar.m_type, m_newChar.m_minute_interval, m_newChar.m_day_count_minK);

                        TechTab.SelectedIndex = TechTab.Items.Count - 1;
                        // IndexOf returns -1 for an interval not in minsList, for example when a
                        // day period is chosen, and that leaves the combo blank.
                        this.cboMinsType.SelectedIndex = this.minsList.IndexOf(m_newChar.m_minute_interval);
                        this.isAddTab = false;
                        ChangeTitle();
                    }
                }
            }
            Func.SetAppProperty("DefaultExchange", m_newChar.m_exchange, false, null);
            Func.SetAppProperty("DefaultSymbolKind", m_newChar.m_symbolKind, false, null);
        }

        /// <summary>
        /// Shows the same dialog in edit mode (m_dlgType 1), prefilled from the selected tab. A new
        /// symbol replaces the tab's symbol only if no other tab holds it; if one does, the method
        /// returns with nothing changed. If the symbol is unchanged, the dialog's other choices are
        /// not applied.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1)
            {
                return;
            }

            if (this.m_newChar == null)
            {
                this.m_newChar = new NewChartControl();

                if (this.Parent is Window)
                {
                    m_newChar.Owner = this.Parent as Window;
                }
                else
                {
                    m_newChar.Owner = Application.Current.MainWindow;
                }

                m_newChar.setMainControl(mainControl);
            }

            m_newChar.isOK = false;
            m_newChar.m_dlgType = 1;
            m_newChar.Title = Func.GetResource("TechTrader.k27").ToString();
            m_newChar.Icon = Func.GetBitmapImage(m_window, "edit2.png");
            m_newChar.u_exchange = techlist[TechTab.SelectedIndex].m_exchange;
            m_newChar.m_symbol = m_symbol;
            m_newChar.u_symbolKind = techlist[TechTab.SelectedIndex].m_symbolKind;
            m_newChar.m_day_count_minK = techlist[TechTab.SelectedIndex].m_day_count_minK;
            m_newChar.ShowDialog();

            if (m_newChar.isOK && m_symbol != m_newChar.m_symbol)
            {
                if (!this.symbolTabMap.ContainsKey(m_newChar.m_symbol))
                {
                    // The map is re-keyed in place so the same TabItem now answers to the new
                    // symbol.
                    this.symbolTabMap.Remove(m_symbol);
                    m_symbol = m_newChar.m_symbol;
                    TabItem selitm = (TabItem)TechTab.SelectedItem;
                    this.symbolTabMap.Add(m_symbol, selitm);
                    techlist[TechTab.SelectedIndex].m_symbol = m_symbol;
                    techlist[TechTab.SelectedIndex].m_exchange = m_newChar.u_exchange;
                    techlist[TechTab.SelectedIndex].m_symbolKind = m_newChar.m_symbolKind;
                    techlist[TechTab.SelectedIndex].m_symbolname = FindSymbolName(m_symbol);
                    techlist[TechTab.SelectedIndex].m_day_count_minK = m_newChar.m_day_count_minK;
                    selitm.Header = MultiMainControl.TC_getShowSymbol(m_symbol);
                    ChangeTitle();
                }
                else
                {
                    return;
                }

                if (m_symbol != "")
                {
                    techlist[TechTab.SelectedIndex].changePerid(m_newChar.m_type, m_newChar.m_minute_interval, m_newChar.m_day_count_minK);
                }
            }


        }

        private void SaveChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl fdCtrl = new FloderDialogControl();
            fdCtrl.Title = Func.GetResource("TechTrader.k29","0").ToString();

            if (this.Parent is Window)
            {
                fdCtrl.Owner = this.Parent as Window;
            }
            else
            {
                fdCtrl.Owner = Application.Current.MainWindow;
            }
            
            fdCtrl.Icon = Func.GetBitmapImage(this.m_window, "save2.png");
            fdCtrl.ShowDialog();
            if (fdCtrl.IsOk)
            {
                try
                {
                    System.IO.FileStream fs = new System.IO.FileStream(fdCtrl.SelectedPath + "\\ChartTrader.txt", System.IO.FileMode.OpenOrCreate);
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs, Encoding.UTF8))
                    {
                        string tabCount = string.Format("{0},{1}", TechTab.Items.Count, TechTab.SelectedIndex);
                        writer.WriteLine(tabCount);
                        StringBuilder strName = new StringBuilder();
                        StringBuilder strRowCnt = new StringBuilder();
                        StringBuilder strDayOrK = new StringBuilder();
                        StringBuilder strSymbolKind = new StringBuilder();
                        StringBuilder strExchange = new StringBuilder();
                        foreach (TabItem item in TechTab.Items)
                        {
                            if (item != null)
                            {
                                int idx = TechTab.Items.IndexOf(item);

                                // Charts that were never initialised get SetMainControl(false)
                                // here, while saveParam passes true.
                                if (techlist[idx].GetMainCtrl == null)
                                {
                                    techlist[idx].SetMainControl(false);
                                }
                             
                                strName.AppendFormat("{0}:{1},", techlist[idx].m_symbol,techlist[idx].m_symbolname);
                                strRowCnt.AppendFormat("{0},", techlist[idx].getRowCnt());
                                strDayOrK.AppendFormat("{0},", techlist[idx].m_day_count_minK);
                                strSymbolKind.AppendFormat("{0},", techlist[idx].m_symbolKind);
                                strExchange.AppendFormat("{0},", techlist[idx].m_exchange);                                

                                techlist[idx].SaveAppStatus(idx, fdCtrl.SelectedPath + "\\");
                            }
                        }
                        writer.WriteLine(strName);
                        writer.WriteLine(strRowCnt);
                        writer.WriteLine(strDayOrK);
                        writer.WriteLine(strSymbolKind);
                        writer.WriteLine(strExchange);
                        writer.Close();
                    }
                    fs.Close();
                    fs = null;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Reads a ChartTrader.txt written by SaveChart_Click. It first closes every tab from last
        /// to first, so the indices still to be closed stay valid. It then loads the lines into the
        /// same fields InitCtrl fills and rebuilds the tabs with s_loadPath pointing at the folder.
        /// A first line that does not split into exactly two numbers leaves m_count and m_tabIdx
        /// unchanged.
        /// </summary>
        private void LoadChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl fdCtrl = new FloderDialogControl();
            fdCtrl.Title = Func.GetResource("TechTrader.k28","0").ToString();
            fdCtrl.ShowNewFolder = false;
            if (this.Parent is Window)
            {
                fdCtrl.Owner = this.Parent as Window;
            }
            else
            {
                fdCtrl.Owner = Application.Current.MainWindow;
            }

            fdCtrl.Icon = Func.GetBitmapImage(this.m_window, "open2.png");
            fdCtrl.ShowDialog();
            if (fdCtrl.IsOk)
            {
                string filePath = fdCtrl.SelectedPath + "\\ChartTrader.txt";
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        for (int i = TechTab.Items.Count - 1; i >= 0; i--)
                        {
                            btn_close_Click(((TabItem)TechTab.Items[i]).Tag, null);
                        }
                        this.m_timeType = "";
                        this.m_time_interval = "";
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(filePath))
                        {
                            int idx = 0;
                            string temp;
                            while ((temp = reader.ReadLine()) != null)
                            {
                                if (idx == 1)
                                {
                                    this.m_symbolList = temp;
                                }
                                else if (idx == 2)
                                {
                                    this.m_rowcountList = temp;
                                }
                                else if (idx == 3)
                                {
                                    this.m_datacount = temp;
                                }
                                else if (idx == 4)
                                {
                                    this.m_symbolKind = temp;
                                }
                                else if (idx == 5)
                                {
                                    this.m_exchange = temp;
                                }
                                else if (idx == 0)
                                {
                                    string[] temp2 = temp.Split(new char[] { ',' });
                                    if (temp2.Length == 2)
                                    {
                                        int.TryParse(temp2[0], out this.m_count);
                                        int.TryParse(temp2[1], out this.m_tabIdx);
                                    }
                                }
                                idx++;
                            }
                            reader.Close();
                        }

                        s_loadPath = fdCtrl.SelectedPath + "\\";
                        LoadTabInfo();
                        s_loadPath = "";
                        MainWindow_Closing(null, null);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
                    }
                }
            }

        }

        /// <summary>
        /// Loads the selected tab into the shared settings control and shows it in m_window as a
        /// modal dialog. The window is created once, and its Deactivated event saves all tab state.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1)
            {
                return;
            }

            if (m_setting == null)
            {
                m_setting = new TechSettingControl();
            }

            m_setting.loadValue(techlist[TechTab.SelectedIndex]);

            if (m_window == null)
            {
                m_window = new myWindow();
                
                if (this.Parent is Window)
                {
                    m_window.Owner = this.Parent as Window;
                }
                else
                {
                    m_window.Owner = Application.Current.MainWindow;
                }
                m_window.Deactivated += new EventHandler(UserControl1_Deactivated);
                m_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            m_window.Icon = Func.GetBitmapImage(m_window, "setting.png");
            m_window.Title = Func.GetResource("TechTrader.k12").ToString();
            m_window.changeContent(m_setting);
            m_window.ShowDialog();

        }

        /// <summary>
        /// Switches the selected tab to daily bars; no interval is needed.
        /// </summary>
        private void btn_dayType_Click(object sender, RoutedEventArgs e)
        {
            changePerid((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_DAY_K, 0);
        }

        private void btn_weekType_Click(object sender, RoutedEventArgs e)
        {
            changePerid((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_WEEK_K, 0);
        }

        /// <summary>
        /// Shows the period picker under the tick button. The anchor and picker type are reset only
        /// when the popup was last used for something else (m_type 3 is tick, 4 is volume, 5 is
        /// colour). The selected tab's interval and type are copied in each time so the picker
        /// shows the current values. StaysOpen false lets a click outside close it.
        /// </summary>
        private void btn_TickType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }

            if (m_Popup.m_type != 3)
            {
                m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                m_Popup.PlacementTarget = (Button)sender;
                m_Popup.m_type = 3;
                m_Period.m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K;
            }

            if (TechTab.SelectedIndex != -1)
            {
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
            }

            m_Popup.StaysOpen = false;
            m_Popup.changeContent(this.m_Period);
            m_Popup.IsOpen = true;
        }

        /// <summary>
        /// Same as the tick button, with popup type 4 and volume bars.
        /// </summary>
        private void btn_VolumeType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }

            if (m_Popup.m_type != 4)
            {
                m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                m_Popup.PlacementTarget = (Button)sender;
                m_Popup.m_type = 4;
                m_Period.m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_VOLUMN_K;
            }

            if (TechTab.SelectedIndex != -1)
            {
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
            }


            m_Popup.StaysOpen = false;
            m_Popup.changeContent(this.m_Period);
            m_Popup.IsOpen = true;
        }

        /// <summary>
        /// Opens the order detail window and titles it with the prefix, the account and the account
        /// name shown in the combo.
        /// </summary>
        private void btn_ShowReport_Click(object sender, RoutedEventArgs e)
        {
            if (this.orderCtrl == null)
            {
                return;
            }
            this.orderCtrl.TC_ShowOrderDetail();
            orderCtrl.winReport.Title = string.Format("{0}{1} {2}", s_reportTitle, orderCtrl.TC_Account, this.cboAccount.m_accName);
        }
        #endregion

        #region =====[行為事件]=====
        /// <summary>
        /// Makes the newly selected tab current: symbol, window title, order bindings and price
        /// colours. The combo is first set to -1 so the next assignment always raises
        /// cboMinsType_SelectionChanged, which then reapplies the tab's period. A tab whose minute
        /// interval is not in minsList leaves the combo at -1.
        /// </summary>
        private void TechTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (TechTab.SelectedIndex != -1 && !isAddTab)
                {
                    m_symbol = techlist[TechTab.SelectedIndex].m_symbol;
                    ChangeTitle();


                    SetPosition();
                    setButtonText();

                    cboMinsType.SelectedIndex = -1;
                    if (techlist[TechTab.SelectedIndex].m_type == (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K)
                    {
                        int id = this.minsList.IndexOf(techlist[TechTab.SelectedIndex].m_minute_interval);
                        cboMinsType.SelectedIndex = id;
                    }
                    else
                    {
                        cboMinsType.SelectedIndex = this.minsList.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the chosen account to the order control, enables order buttons and broadcasts
        /// the change on "OrderManager_ChangeAccount". Order items are re-put unless the order
        /// control reports isReset. An empty account leaves everything unchanged.
        /// </summary>
        private void cboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(cboAccount.m_account))
                {
                    orderCtrl.TC_Account = cboAccount.m_account;
                    setEnableOrder(true);

                    if (TechTab.SelectedIndex != -1)
                    {
                        if (!orderCtrl.isReset)
                        {
                            orderCtrl.TC_PutOrderItem();

                        }
                        techlist[TechTab.SelectedIndex].m_orderContainer.SetPosition();
                        Func.SendMessage(this, MessageType.Link_SetAction, this.orderCtrl.TC_Account, "OrderManager_ChangeAccount");

                        orderCtrl.winReport.Title = s_reportTitle + orderCtrl.TC_Account;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Places an order line on the selected tab's main K-bar chart in the global drawing
        /// colour. It needs both a chart and an order container. Doing so unchecks the order status
        /// toggle and turns order mode off. If the tab was in custom-draw mode, the saved cursor
        /// type is restored.
        /// </summary>
        private void OrderLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl bc = tc.GetMainKBarChart();
                if (bc != null && tc.m_orderContainer != null)
                {
                    OrderLine oLine = new OrderLine();

                     oLine.setComponent(bc, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][(GlobalSettingKey.GlobalSetColor).ToString()] as System.Windows.Media.Brush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }

                if (tc.GetMainCtrl.TC_DrawLineType == (int)TechLine.Controller.LineType.CustomerLine)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Same flow as OrderLineButton_Click, but draws a trend line.
        /// </summary>
        private void TrendLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl bc = tc.GetMainKBarChart();
                if (bc != null && tc.m_orderContainer != null)
                {
                    TrendLine oLine = new TrendLine();

                    oLine.setComponent(bc, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][(GlobalSettingKey.GlobalSetColor).ToString()] as System.Windows.Media.Brush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }

                if (tc.GetMainCtrl.TC_DrawLineType == (int)TechLine.Controller.LineType.CustomerLine)
                {
                    tc.setLineType(m_lineType);
                }
            }

        }

        /// <summary>
        /// Same flow as OrderLineButton_Click, but draws a golden line.
        /// </summary>
        private void GoldenLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl bc = tc.GetMainKBarChart();
                if (bc != null && tc.m_orderContainer != null)
                {
                    GoldenLine oLine = new GoldenLine();

                    oLine.setComponent(bc, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][(GlobalSettingKey.GlobalSetColor).ToString()] as System.Windows.Media.Brush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }

                if (tc.GetMainCtrl.TC_DrawLineType == (int)TechLine.Controller.LineType.CustomerLine)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Puts the selected tab into free drawing. The CustomerLine drawing class is copied from
        /// mainControl the first time, with width 1, and the colour is taken from the global
        /// setting each time.
        /// </summary>
        private void CustomDrawButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType((int)TechLine.Controller.LineType.CustomerLine);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                if (tc.GetMainCtrl.TC_DrawLineClass((int)TechLine.Controller.LineType.CustomerLine) == null)
                {
                    tc.GetMainCtrl.TC_AddLineClass((int)TechLine.Controller.LineType.CustomerLine, mainControl.TC_DrawLineClass((int)TechLine.Controller.LineType.CustomerLine));
                    tc.GetMainCtrl.TC_DrawLineWidth = 1;
                }

                tc.GetMainCtrl.TC_DrawLineColor = mainControl.TC_GlobalSetDB.Rows[0][(GlobalSettingKey.GlobalSetColor).ToString()] as System.Windows.Media.SolidColorBrush;

            }
        }

        /// <summary>
        /// Toggles the indicator grid between visible and collapsed.
        /// </summary>
        private void AddTechLine_Click(object sender, RoutedEventArgs e)
        {
            if (gridChart.Visibility == System.Windows.Visibility.Collapsed)
            {
                gridChart.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                gridChart.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reloads the selected tab and disables the button until timer_Tick fires 3 seconds later.
        /// The timer exists only after main_usercontrol_Loaded has run.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                btn_reload.IsEnabled = false;
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.TechReload();
                timer.Start();
            }
        }

        /// <summary>
        /// Stopped on its first tick, so the timer acts as a one-shot delay.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            btn_reload.IsEnabled = true;
        }

        /// <summary>
        /// Also called with null arguments from Loaded. m_lineType is updated even with no tab
        /// open, so the choice is still saved.
        /// </summary>
        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = (int)TechLine.Controller.LineType.NoDrawLine;
            if (TechTab.SelectedIndex != -1)
            {
                btn_mouse.IsChecked = true;

                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType((int)TechLine.Controller.LineType.NoDrawLine);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = (int)TechLine.Controller.LineType.HorLine;
            if (TechTab.SelectedIndex != -1)
            {
                btn_cross.IsChecked = true;
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType((int)TechLine.Controller.LineType.HorLine);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }

        /// <summary>
        /// Cursor type -9 is set on the selected tab's main control, and order mode is turned off
        /// as with the line buttons.
        /// </summary>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = -9;
                btn_status.IsChecked = false;

                if (orderCtrl != null)
                {
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }
                if (tc.GetMainCtrl.TC_DrawLineType == (int)TechLine.Controller.LineType.CustomerLine)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Shows the colour picker centred over the tab control, passing in the tab's current
        /// draw-line type.
        /// </summary>
        private void ColorPad_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                if (m_Popup.m_type != 5)
                {
                    m_Popup.PlacementTarget = TechTab;
                    m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    m_Popup.m_type = 5;
                }

                //取得畫線的記錄
                TechControl tc = techlist[TechTab.SelectedIndex];
                m_Popup.m_linetype = tc.GetMainCtrl.TC_DrawLineType;
                m_Popup.StaysOpen = false;
                m_Popup.changeContent(colorpad);
                m_Popup.IsOpen = true;
            }
        }
        #endregion

        #region =====[下單控制按鈕事件]=====
        /// <summary>
        /// Value.Value assumes the up-down control always holds a value.
        /// </summary>
        private void intUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            orderCtrl.TC_Quantity = intUpDown.Value.Value;
        }

        private void cbo_ordertype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            // Order types are numbered from 1, so the first combo item is type 1.
            orderCtrl.m_OrderType = cbo_ordertype.SelectedIndex + 1;
        }

        /// <summary>
        /// Indices 0..7 map to minsList, for example index 6 gives 30-minute bars, and index 8
        /// (equal to minsList.Count) gives daily bars. Index -1, set while switching tabs, and the
        /// isAddTab window are ignored.
        /// </summary>
        private void cboMinsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboMinsType.SelectedIndex != -1 && !isAddTab)
            {
                if (cboMinsType.SelectedIndex < this.minsList.Count)
                {
                    int interval = this.minsList[this.cboMinsType.SelectedIndex];
                    this.changePerid((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K, interval);
                }
                else
                {
                    this.changePerid((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_DAY_K, 0);
                }
            }
        }

        /// <summary>
        /// Price "0" is passed for a market order, and side 1 is the buy side (SellMarket_Click
        /// passes 2).
        /// </summary>
        private void BuyMarket_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 1, "0");
            }
        }

        private void SellMarket_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 2, "0");
            }
        }

        /// <summary>
        /// The limit price is the ask text exactly as displayed, after the price converter formats
        /// it.
        /// </summary>
        private void BuyLimit_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 1, txt_ask.Text);
            }
        }

        private void SellLimit_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 2, txt_bid.Text);
            }
        }

        /// <summary>
        /// Closes the buy position with a side-2 order for its full quantity; a zero or negative
        /// quantity sends nothing.
        /// </summary>
        private void CloseCall_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            if (TechTab.SelectedIndex != -1)
            {
                int qty = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.buyPosition);
                if (qty > 0)
                {
                    this.orderCtrl.sentBuySell(m_symbol, qty, 2);
                }
            }
        }

        /// <summary>
        /// Closes the sell position with a side-1 order for its full quantity.
        /// </summary>
        private void ClosePut_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            if (TechTab.SelectedIndex != -1)
            {
                int qty = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.sellPosition);
                if (qty > 0)
                {
                    this.orderCtrl.sentBuySell(m_symbol, qty, 1);
                }
            }
        }

        /// <summary>
        /// Sends the sell-side close first, then the buy-side close, each only for a positive
        /// quantity.
        /// </summary>
        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            if (TechTab.SelectedIndex != -1)
            {
                int sellqty = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.sellPosition);
                int buyqty = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.buyPosition);

                if (sellqty > 0)
                {
                    this.orderCtrl.sentBuySell(m_symbol, sellqty, 1);
                }

                if (buyqty > 0)
                {
                    this.orderCtrl.sentBuySell(m_symbol, buyqty, 2);
                }
            }
        }

        /// <summary>
        /// Removes every order held in the selected tab's order container.
        /// </summary>
        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1)
            {
                techlist[TechTab.SelectedIndex].m_orderContainer.DeleteAllOrder();
            }
        }

        /// <summary>
        /// Order mode can only be turned on with an account selected; otherwise the toggle is reset
        /// and a message is shown.
        /// </summary>
        private void OrderStatus_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(cboAccount.m_account))
            {
                orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
            }
            else
            {
                btn_status.IsChecked = false;
                System.Windows.MessageBox.Show(Func.GetResource("TechApp.TechOrder.k44", "").ToString());
            }
        }

        /// <summary>
        /// The profit target is enabled or cleared with the checkbox state and the value from
        /// txt_profit.
        /// </summary>
        private void Profit_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            orderCtrl.TC_setProfit((sender as System.Windows.Controls.CheckBox).IsChecked.Value, txt_profit.Value.Value, "0", "0", 1);
        }

        private void StopLoss_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null)
            {
                return;
            }
            orderCtrl.TC_setStopLoos((sender as System.Windows.Controls.CheckBox).IsChecked.Value, txt_stoploss.Value.Value, "0", "0", 1);
        }
        #endregion

        /// <summary>
        /// Finishes setup once the visual tree exists: order control, saved tabs, account combo,
        /// cursor type, deactivation saves, colour and visibility bindings, button images and the
        /// custom drawing class. It then publishes the ready topic if the quote connection is
        /// already up, opens a symbol that arrived early, or opens the new-chart dialog when
        /// nothing was saved. The reload timer is created after the try block.
        /// </summary>
        private void main_usercontrol_Loaded(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // I3加入後的初始化動作
                if (this.Tag != null && this.Tag.ToString() == "I3")
                {
                    this.Background = System.Windows.Media.Brushes.WhiteSmoke;
                    this.OrderPanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.isHideOrder = true;
                    
                }
   
                // The order control must exist before LoadTabInfo, because addTabItem hands
                // orderCtrl to each new tab.
                if (!this.isHideOrder)
                {
                    // 初始化下單物件                 
                    orderCtrl = new TechOrder2.OrderControl();                        
                    orderCtrl.setMainControl(mainControl);
                    orderCtrl.TC_isOrderOn = false;                 
                }

                LoadTabInfo();
                cboAccount.setMainControl(mainControl);
                if (Func.GetAppCommonProperty("TechTradeMouseType", "0").ToString() != "0")
                {
                    MouseButton_Click(null, null);
                }


                // Order buttons stay disabled until cboAccount_SelectionChanged sees an account.
                setEnableOrder(false);

                if (this.Parent is Window)
                {
                    ((Window)this.Parent).Deactivated += new EventHandler(UserControl1_Deactivated);
                }
                else
                {
                    Prop.MainWindow.Deactivated += new EventHandler(UserControl1_Deactivated);
                }

                this.isLoad = true;

                mainControl.TC_SetGlobalBinding(this.colorpad, ColorCanvas.SelectedColorProperty, GlobalSettingKey.GlobalSetColor, new BrushToColorValueConverter());

                // The Order_Canvas option is bound to the orderVisible toggle through its Value
                // property.
                m_visible = mainControl.TC_getGlobalBinding(GlobalSettingType.POHSOption, "Order_Canvas", "true") as BaseProperty<bool>;

                Binding b = new Binding("Value");
                b.Source = m_visible;
                orderVisible.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, b);
                // 圖型設定
                ChangeImage(btn_colorpad, "colorpad.png");
                ChangeImage(btn_trend, "trendline.png");
                ChangeImage(btn_erase, "chart_trader_35.png");
                ChangeImage(btn_draw, "draw.png");
                ChangeImage(btn_golden, "chart_trader_40.png");

                // The CustomerLine class is registered once on mainControl by loading the type by
                // name through reflection. If the type is not found, the method returns here and
                // the ready publish and pending-symbol steps below are skipped.
                if (mainControl.TC_DrawLineClass((int)TechLine.Controller.LineType.CustomerLine) == null)
                {
                    string tmp = "TechLine.DrawLine.DrawPath";

                    string[] sk = tmp.Split(new char[] { '.' });
                    Assembly s = Assembly.Load(sk[0]);
                    Type item = null;
                    string tempSK = sk[0];
                    for (int x = 1; x < sk.Length; x++)
                    {
                        tempSK = tempSK + '.' + sk[x];
                    }
                    item = s.GetType(tempSK);
                    if (item == null)
                    {
                        return;
                    }
                    var obj = Activator.CreateInstance(item) as TechLine.DrawLine.BaseDrawLine;
                    if (obj != null)
                    {
                        mainControl.TC_AddLineClass((int)TechLine.Controller.LineType.CustomerLine, obj);
                    }
                }

                if (this.isConnect)
                {
                    string topic = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    mainControl.PublicTopic(topic, 0, "Ready");
                }


                // A symbol parked by OnFrameworkMessageEx before loading takes priority. With none
                // parked and no saved tabs, the order-enabled control opens the new-chart dialog
                // so the user starts with a chart.
                if(!string.IsNullOrEmpty(s_tmpSymbol))
                {
                    m_symbol = s_tmpSymbol;
                    s_tmpSymbol = "";
                    addSymbol(s_tmpSymbolName);
                }
                else if (string.IsNullOrEmpty(this.m_symbolList) && !this.isHideOrder)
                {
                    this.btn_find_Click(btn_find, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.錯誤, this, ex.StackTrace);
            }
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += new EventHandler(timer_Tick);
        }
    }

}
