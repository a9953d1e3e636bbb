/*
 * Lets the user pick a trading symbol and a chart period in a dialog window that is hidden rather
 * than closed, so one instance can be shown again and again. Choices come from
 * QuoteAPI.GetSymbolClassifications as text of the form "ID,NAME|ID,NAME", queried with more
 * arguments at each level: first the classification alone for exchanges, then the exchange, the
 * kind and the month. Each combo's selection handler fills the next level into its DataTable. A
 * result containing "TC." holds symbol-level entries, which go straight into symbol_db and leave
 * the remaining combos hidden. m_dlgType decides whether defaults come from the m_ fields (0) or
 * whether the u_ fields and m_symbol are restored (1).
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TechLine.Controller;
using Xceed.Wpf.Toolkit;

namespace TechTrader
{
    /// <summary>
    /// NewChartControl.xaml 的互動邏輯
    /// </summary>
    public partial class NewChartControl : Window
    {
        /// <summary>
        /// Supplies the day-count ceiling for minute K. It stays null until setMainControl is
        /// called, which is why cbo_Period_SelectionChanged checks it before use.
        /// </summary>
        private MainControlInterface mainControl;

        /// <summary>
        /// Rows of the symbol list. ID is the code stored into m_symbol on OK, while SYMBOL and
        /// MONTH are display text derived from the name or the code.
        /// </summary>
        private DataTable symbol_db;
        /// <summary>
        /// Every default view here is unsorted, so a combo's SelectedIndex is also the row index,
        /// and the handlers rely on that when they read Rows[SelectedIndex].
        /// </summary>
        private DataTable exchange_db;
        private DataTable symKind_db;
        private DataTable month_db;
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Interval choices per time unit type, used to fill cbo_count for tick, minute and volume
        /// K. Day and week K have no entry here.
        /// </summary>
        private Dictionary<int, List<int>> listMap = new Dictionary<int, List<int>>();

        /// <summary>
        /// Parsed from the chosen cbo_count text, but only for minute and tick K.
        /// </summary>
        public int m_minute_interval = 1;
        public int m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K;
        /// <summary>
        /// Overwritten on OK from txt_dayCnt and written back into the box when m_dlgType is 1.
        /// </summary>
        public int m_day_count_minK = 30;

        public string m_symbol = "";
        public string m_symbolName = "";
        /// <summary>
        /// Replaced in the constructor by the TechTradeClassify property (default "FPS") and split
        /// on commas into classifyAry. Every handler queries these classifications in order until
        /// one returns data.
        /// </summary>
        public string m_classify = "gQuote_TC";
        private string[] classifyAry;
        /// <summary>
        /// m_ fields hold the current choice and the defaults used with m_dlgType 0, and u_ fields
        /// hold values to restore with m_dlgType 1.
        /// </summary>
        public string m_exchange = "";
        public string u_exchange = "";
        public string m_symbolKind = "";
        public string u_symbolKind = "";
        public string m_month = "";
        public string u_month = "";

        /// <summary>
        /// 0 selects defaults from m_exchange and m_symbolKind, and 1 restores u_exchange,
        /// u_symbolKind and m_symbol.
        /// </summary>
        public int m_dlgType = 0;
        /// <summary>
        /// True once getUpdate has found exchange data. It is set back to false before a reload so
        /// that getUpdate clears exchange_db before appending.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Set only by btn_OK_Click, and never reset by this class.
        /// </summary>
        public bool isOK = false;


        public NewChartControl()
        {
            InitializeComponent();

            // For example "FPS,ABC" gives classifyAry {"FPS", "ABC"}.
            m_classify = Func.GetAppCommonProperty("TechTradeClassify", "FPS").ToString();
            classifyAry = m_classify.Split(',');

            symbol_db = new DataTable("SYMBOLDATA");
            symbol_db.Columns.Add("RowTitle", typeof(string));
            symbol_db.Columns.Add("ID", typeof(string));
            symbol_db.Columns.Add("NAME", typeof(string));
            symbol_db.Columns.Add("SYMBOL", typeof(string));
            symbol_db.Columns.Add("MONTH", typeof(string));
            symbol_db.DefaultView.AllowDelete = false;
            symbol_db.DefaultView.AllowEdit = false;
            symbol_db.DefaultView.AllowNew = false;
            symbol_db.DefaultView.ApplyDefaultSort = false;
            // Binding the view lets rows added or cleared later appear in the list without setting
            // ItemsSource again.
            symbolList.ItemsSource = symbol_db.DefaultView;

            exchange_db = CreatDataTable("EXCHANGEDATA");
            cbo_Exchange.ItemsSource = exchange_db.DefaultView;

            symKind_db = CreatDataTable("KINDDATA");
            cbo_Symbol.ItemsSource = symKind_db.DefaultView;

            month_db = CreatDataTable("MONTHDATA");
            cbo_Month.ItemsSource = month_db.DefaultView;

            QuoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            // Subscribed before Connect so that an update raised after connecting is handled.
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            // In a SIM session the system name gets a "_SIM" suffix, e.g. "X" becomes "X_SIM".
            string sysName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
            if (Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
                sysName += "_SIM";
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString(), sysName);

            // Without a quote API the exchange list is filled off the UI thread.
            if (QuoteAPI == null)
            {
                new Thread(new ThreadStart(() =>
                {
                    isInit = false;
                    getUpdate();
                })).Start();
            }

            // Exchanges are also loaded when the window becomes visible, which covers the case
            // where no classification update has arrived yet.
            IsVisibleChanged += NewChartControl_IsVisibleChanged;

            // For example, minute K offers bars of 1 to 60 minutes and volume K offers sizes of
            // 1000 to 25000.
            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K, new List<int>() { 1, 2, 3, 5, 10, 15, 30, 60 });
            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K, new List<int>() { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000 });
            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_VOLUMN_K, new List<int>() { 1000, 5000, 10000, 15000, 25000 });

            // Index 1 is the minute-K case in cbo_Period_SelectionChanged, which matches the
            // initial m_type.
            cbo_Period.SelectedIndex = 1;
        }

        /// <summary>
        /// The reload goes through Dispatcher.BeginInvoke so that the bound tables change on the
        /// window's thread. isInit is reset so that getUpdate clears and refills the exchanges, and
        /// a default exchange is chosen afterwards.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "NewChart-OnSymbolClassificationsUpdate");
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                isInit = false;
                getUpdate();
                SetDefaultExchange();
            }));
        }

        /// <summary>
        /// On becoming visible, exchanges are loaded if none have loaded yet. A default is selected
        /// only if loading found data; otherwise the combos stay empty.
        /// </summary>
        private void NewChartControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                if (!isInit)
                {
                    getUpdate();
                }

                if (isInit)
                {
                    SetDefaultExchange();
                }
            }
        }

        /// <summary>
        /// Reads DefaultExchange and DefaultSymbolKind into the m_ fields, which the
        /// default-selection code uses when m_dlgType is 0. Until this is called, the minute-K
        /// day-count maximum is left as it was.
        /// </summary>
        public void setMainControl(MainControlInterface mainCtrl)
        {
            this.mainControl = mainCtrl;

            m_exchange = Func.GetAppProperty("DefaultExchange", "").ToString();
            m_symbolKind = Func.GetAppProperty("DefaultSymbolKind", "").ToString();

            if (m_type == (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K)
            {
                txt_dayCnt.Maximum = mainControl.TC_day_count_minK;
            }
        }

        /// <summary>
        /// Builds a table with RowTitle, ID and NAME columns, and makes its default view read-only
        /// and unsorted so that view index equals row index.
        /// </summary>
        private DataTable CreatDataTable(string sname)
        {
            DataTable dt = new DataTable(sname);
            dt.Columns.Add("RowTitle", typeof(string));
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("NAME", typeof(string));
            dt.DefaultView.AllowDelete = false;
            dt.DefaultView.AllowEdit = false;
            dt.DefaultView.AllowNew = false;
            dt.DefaultView.ApplyDefaultSort = false;

            return dt;

        }

        /// <summary>
        /// Appends exchanges from every classification in classifyAry, and the first non-empty
        /// result clears the table only when isInit is false. Each entry must split into exactly
        /// two parts on a comma: "A,Alpha|B,Beta|C" adds rows A and B and skips C. icnt keeps
        /// counting across classifications, and the writes by index icnt assume the table started
        /// empty.
        /// </summary>
        public void getUpdate()
        {
            int icnt = 0;
            for (int i = 0; i < classifyAry.Length; i++)
            {
                string s = QuoteAPI.GetSymbolClassifications(classifyAry[i], "", "", "", "");

                Func.SystemLogger(Define.LogStatus.Debug, this, "NewChart-getUpdate:" + s);
                
                if (!string.IsNullOrEmpty(s))
                {
                    if (!isInit)
                    {
                        isInit = true;

                        exchange_db.Clear();
                    }
                    var sary = s.Split('|').ToList();
                    foreach (var v in sary)
                    {
                        var x = v.Split(',');
                        if (x.Length == 2)
                        {
                            exchange_db.Rows.Add("");
                            exchange_db.Rows[icnt]["RowTitle"] = "";
                            exchange_db.Rows[icnt]["ID"] = x[0];
                            exchange_db.Rows[icnt]["NAME"] = x[1];
                            icnt++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing until exchanges are loaded. Changing the exchange selection runs
        /// cbo_Exchange_SelectionChanged, which reloads the lower levels. When the exchange already
        /// matches, the kind or the symbol is set directly instead.
        /// </summary>
        private void SetDefaultExchange()
        {
            if (cbo_Exchange.Items.Count > 0)
            {
                if (m_dlgType == 1)
                {
                    // Restores the saved day count into the up-down box.
                    txt_dayCnt.Text = m_day_count_minK.ToString();

                    if (!string.IsNullOrEmpty(u_exchange))
                    {
                        if (cbo_Exchange.SelectedValue == null || cbo_Exchange.SelectedValue.ToString() != u_exchange)
                        {
                            if (cbo_Exchange.Items.IndexOf(u_exchange) >= 0)
                            {
                                cbo_Exchange.SelectedValue = u_exchange;
                            }
                            else
                            {
                                cbo_Exchange.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // The exchange is already selected, so the saved kind is set if it
                            // differs; otherwise m_symbol is reselected in the list.
                            if (!string.IsNullOrEmpty(u_symbolKind) && cbo_Symbol.SelectedValue.ToString() != u_symbolKind)
                            {
                                cbo_Symbol.SelectedValue = u_symbolKind;
                            }
                            else
                            {
                                symbolList.SelectedValue = m_symbol;
                            }
                        }

                    }
                    else
                    {
                        cbo_Exchange.SelectedIndex = 0;
                    }
                }
                else if (m_dlgType == 0)
                {
                    if (!string.IsNullOrEmpty(m_exchange))
                    {
                        // If m_exchange matches no item, SelectedValue stays null and the first
                        // exchange is used instead.
                        cbo_Exchange.SelectedValue = m_exchange;
                        if (cbo_Exchange.SelectedValue == null)
                        {
                            cbo_Exchange.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        cbo_Exchange.SelectedIndex = 0;
                    }
                }




            }
        }

        /// <summary>
        /// Hooks the template's PART_Close button, if one exists, so that it hides the window the
        /// same way as btn_Exit_Click.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var btn = Template.FindName("PART_Close", this) as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_Exit_Click);
            }
        }

        /// <summary>
        /// Confirms the same way as the OK button. btn_OK_Click does not use its arguments, so null
        /// is passed.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btn_OK_Click(null, null);
        }

        /// <summary>
        /// Loads the level under the chosen exchange from the first classification that returns
        /// data; the loop breaks after it. Rows are filled through BeginInvoke, so they are added
        /// after this handler returns and a selection is set only once the bound list or combo has
        /// its items.
        /// </summary>
        private void cbo_Exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbo_Exchange.SelectedIndex == -1)
            {
                return;
            }

            // Clearing the kind selection first makes cbo_Symbol_SelectionChanged stop at its -1
            // guard instead of reading a row from the table being cleared.
            cbo_Symbol.SelectedIndex = -1;
            symKind_db.Clear();
            string sExchange = exchange_db.Rows[cbo_Exchange.SelectedIndex]["ID"].ToString();
            if (m_dlgType == 0)
            {
                m_exchange = sExchange;
            }
            else if (m_dlgType == 1)
            {
                u_exchange = sExchange;
            }
            Func.SystemLogger(Define.LogStatus.Debug, this, "Exchange:" + sExchange);
            for (int i = 0; i < classifyAry.Length; i++)
            {
                string s = QuoteAPI.GetSymbolClassifications(classifyAry[i], sExchange, "", "", "");
                if (!string.IsNullOrEmpty(s))
                {
                    var slist = s.Split('|').ToList();
                    int icnt = 0;
                    int iSel = 0;
                    // For example, an ID such as "TC.X.Y" anywhere in the result marks the whole
                    // result as symbol level, so the kind combo is hidden.
                    if (s.IndexOf("TC.") >= 0)
                    {
                        cbo_Symbol.Visibility = Visibility.Hidden;
                        symbol_db.Clear();
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            foreach (var v in slist)
                            {
                                var x = v.Split(',');
                                if (x.Length == 2)
                                {
                                    symbol_db.Rows.Add("");
                                    symbol_db.Rows[icnt]["RowTitle"] = "";
                                    symbol_db.Rows[icnt]["ID"] = x[0];
                                    symbol_db.Rows[icnt]["NAME"] = x[1];
                                    symbol_db.Rows[icnt]["SYMBOL"] = x[1];

                                    // MONTH is the text after the last dot of the ID. With no dot,
                                    // LastIndexOf gives -1 and the whole ID is kept.
                                    int ipos = x[0].LastIndexOf(".");
                                    symbol_db.Rows[icnt]["MONTH"] = x[0].Substring(ipos + 1);

                                    // With m_dlgType 1, iSel follows the row whose ID equals
                                    // m_symbol. If no row matches, it stays 0 and the first row is
                                    // selected.
                                    if (m_dlgType == 1)
                                    {
                                        if (x[0] == m_symbol)
                                        {
                                            iSel = icnt;
                                        }
                                    }
                                    icnt++;
                                }
                            }

                            if (symbolList.Items.Count > 0)
                            {
                                if (m_dlgType == 1)
                                {
                                    symbolList.SelectedIndex = iSel;
                                }
                                else
                                {
                                    symbolList.SelectedIndex = 0;
                                }
                            }
                        }));
                    }
                    else
                    {
                        cbo_Symbol.Visibility = Visibility.Visible;
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // isSel becomes true when a kind ID equals the saved kind for the
                            // current dialog type. Only then is that kind selected; otherwise the
                            // first kind is selected.
                            bool isSel = false;
                            foreach (var v in slist)
                            {
                                var x = v.Split(',');
                                if (x.Length == 2)
                                {
                                    symKind_db.Rows.Add("");
                                    symKind_db.Rows[icnt]["RowTitle"] = "";
                                    symKind_db.Rows[icnt]["ID"] = x[0];
                                    symKind_db.Rows[icnt]["NAME"] = x[1];
                                    icnt++;
                                    if (!isSel)
                                    {
                                        if (m_dlgType == 0)
                                        {
                                            if (m_symbolKind == x[0])
                                            {
                                                isSel = true;
                                            }
                                        }
                                        else if (m_dlgType == 1)
                                        {
                                            if (u_symbolKind == x[0])
                                            {
                                                isSel = true;
                                            }
                                        }
                                    }
                                }
                            }

                            if (cbo_Symbol.Items.Count > 0)
                            {
                                if (isSel)
                                {
                                    if (m_dlgType == 0)
                                    {
                                        if (!string.IsNullOrEmpty(m_symbolKind))
                                        {
                                            cbo_Symbol.SelectedValue = m_symbolKind;
                                        }
                                    }
                                    else if (m_dlgType == 1)
                                    {
                                        if (!string.IsNullOrEmpty(u_symbolKind))
                                        {
                                            cbo_Symbol.SelectedValue = u_symbolKind;
                                        }
                                    }
                                }
                                else
                                {
                                    cbo_Symbol.SelectedIndex = 0;
                                }
                            }
                        }));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Records the chosen kind's ID and name, then queries by exchange and kind. Symbol-level
        /// results fill symbol_db through BeginInvoke and hide the month combo. Any other result
        /// fills month_db at once and selects the first month.
        /// </summary>
        private void cbo_Symbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbo_Symbol.SelectedIndex == -1)
            {
                return;
            }

            string sSymbolKind = symKind_db.Rows[cbo_Symbol.SelectedIndex]["ID"].ToString();
            Func.SystemLogger(Define.LogStatus.Debug, this, "SymbolKind:" + sSymbolKind);
            m_symbolKind = sSymbolKind;
            m_symbolName = symKind_db.Rows[cbo_Symbol.SelectedIndex]["NAME"].ToString();

            var sExchange = exchange_db.Rows[cbo_Exchange.SelectedIndex]["ID"].ToString();
            for (int i = 0; i < classifyAry.Length; i++)
            {
                string s = QuoteAPI.GetSymbolClassifications(classifyAry[i], sExchange, sSymbolKind, "", "");
                if (!string.IsNullOrEmpty(s))
                {
                    int icnt = 0;
                    int iSel = 0;
                    var slist = s.Split('|').ToList();
                    if (s.IndexOf("TC.") >= 0)
                    {
                        cbo_Month.Visibility = Visibility.Hidden;
                        symbol_db.Clear();
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            foreach (var v in slist)
                            {
                                var x = v.Split(',');
                                if (x.Length == 2)
                                {
                                    symbol_db.Rows.Add("");
                                    symbol_db.Rows[icnt]["RowTitle"] = "";
                                    symbol_db.Rows[icnt]["ID"] = x[0];
                                    symbol_db.Rows[icnt]["NAME"] = x[1];

                                    // When a symbol name does not contain the kind name, the base
                                    // name becomes the symbol name minus its last six characters,
                                    // e.g. "ABC202406" gives "ABC". A name shorter than six
                                    // characters makes Substring throw.
                                    if (x[1].IndexOf(m_symbolName) < 0)
                                    {
                                        m_symbolName = x[1].Substring(0, x[1].Length - 6);
                                    }
                                    // IDs containing ".HOT" become the continuous-month row with
                                    // MONTH "HOT". Other rows take MONTH from the name with the
                                    // base removed, e.g. "ABC202406" gives "202406".
                                    if (x[0].IndexOf(".HOT") >= 0)
                                    {
                                        symbol_db.Rows[icnt]["SYMBOL"] = m_symbolName + "(連續月)";
                                        symbol_db.Rows[icnt]["MONTH"] = "HOT";
                                    }
                                    else
                                    {
                                        symbol_db.Rows[icnt]["SYMBOL"] = m_symbolName;
                                        symbol_db.Rows[icnt]["MONTH"] = x[1].Replace(m_symbolName, "");
                                    }

                                    if (m_dlgType == 1)
                                    {
                                        if (x[0] == m_symbol)
                                        {
                                            iSel = icnt;
                                        }
                                    }
                                    icnt++;
                                }
                            }

                            if (symbolList.Items.Count > 0)
                            {
                                if (m_dlgType == 1)
                                {
                                    symbolList.SelectedIndex = iSel;
                                }
                                else
                                {
                                    symbolList.SelectedIndex = 0;
                                }
                            }
                        }));
                    }
                    else
                    {
                        cbo_Month.Visibility = Visibility.Visible;
                        month_db.Clear();
                        // isSel is never set in this branch, so the first month is selected
                        // whenever any months exist.
                        bool isSel = false;
                        foreach (var v in slist)
                        {
                            var x = v.Split(',');
                            if (x.Length == 2)
                            {
                                month_db.Rows.Add("");
                                month_db.Rows[icnt]["RowTitle"] = "";
                                month_db.Rows[icnt]["ID"] = x[0];
                                month_db.Rows[icnt]["NAME"] = x[1];
                                icnt++;
                            }
                        }

                        if (cbo_Month.Items.Count > 0)
                        {
                            if (!isSel)
                            {
                                cbo_Month.SelectedIndex = 0;
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the symbol list for the chosen exchange, kind and month. Each month-level entry's
        /// ID is passed as the fifth argument, and every symbol-level result is appended to
        /// symbol_db, so icnt runs across all entries. Unlike the other handlers, this one fills
        /// rows synchronously.
        /// </summary>
        private void cbo_Month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbo_Month.SelectedIndex == -1)
            {
                return;
            }

            string sMonth = month_db.Rows[cbo_Month.SelectedIndex]["ID"].ToString();
            Func.SystemLogger(Define.LogStatus.Debug, this, "SymbolMonth:" + sMonth);
            m_month = sMonth;

            var sSymbolKind = symKind_db.Rows[cbo_Symbol.SelectedIndex]["ID"].ToString();
            var sExchange = exchange_db.Rows[cbo_Exchange.SelectedIndex]["ID"].ToString();

            for (int i = 0; i < classifyAry.Length; i++)
            {
                string s = QuoteAPI.GetSymbolClassifications(classifyAry[i], sExchange, sSymbolKind, sMonth, "");
                if (!string.IsNullOrEmpty(s))
                {
                    symbol_db.Clear();
                    int icnt = 0;
                    int iSel = 0;
                    var slist = s.Split('|').ToList();
                    foreach (var v in slist)
                    {
                        var x = v.Split(',');
                        // When an entry has no comma, x[0] is the whole entry, so every entry is
                        // queried.
                        var str = QuoteAPI.GetSymbolClassifications(classifyAry[i], sExchange, sSymbolKind, sMonth, x[0]);
                        if (str.IndexOf("TC.") >= 0)
                        {
                            var slist2 = str.Split('|').ToList();
                            foreach (var v2 in slist2)
                            {
                                var x2 = v2.Split(',');
                                if (x2.Length == 2)
                                {
                                    symbol_db.Rows.Add("");
                                    symbol_db.Rows[icnt]["RowTitle"] = "";
                                    symbol_db.Rows[icnt]["ID"] = x2[0];
                                    symbol_db.Rows[icnt]["NAME"] = x2[1];

                                    if (x2[0].IndexOf(".HOT") >= 0)
                                    {
                                        symbol_db.Rows[icnt]["SYMBOL"] = m_symbolName + "(連續月)";
                                        symbol_db.Rows[icnt]["MONTH"] = "HOT";
                                    }
                                    else
                                    {
                                        symbol_db.Rows[icnt]["SYMBOL"] = m_symbolName;
                                        symbol_db.Rows[icnt]["MONTH"] = x2[1].Replace(m_symbolName, "");
                                    }
                                    if (m_dlgType == 1)
                                    {
                                        if (x2[0] == m_symbol)
                                        {
                                            iSel = icnt;
                                        }
                                    }
                                    icnt++;
                                }
                            }

                            // The selection is applied again after each appended batch, and the
                            // last one wins. With m_dlgType 1, iSel points at the row matching
                            // m_symbol across all batches.
                            if (symbolList.Items.Count > 0)
                            {
                                if (m_dlgType == 1)
                                {
                                    symbolList.SelectedIndex = iSel;
                                }
                                else
                                {
                                    symbolList.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets m_type from the period index and refills cbo_count. The day-count maximum becomes 7
        /// for tick and volume K, 180 for day K, 365 for week K, or the main control's value for
        /// minute K.
        /// </summary>
        private void cbo_Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbo_count.Items.Clear();
            int i = cbo_Period.SelectedIndex;
            switch (i)
            {
                case 0://tick K
                    m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K;
                    foreach (int p in listMap[m_type])
                    {
                        cbo_count.Items.Add(string.Format("{0} Tick", p));
                    }
                    txt_dayCnt.Maximum = 7;
                    break;
                case 1://min K
                    m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K;
                    foreach (int p in listMap[m_type])
                    {
                        cbo_count.Items.Add(string.Format("{0} 分", p));
                    }
                    // Before setMainControl has been called, the minute-K maximum is left
                    // unchanged.
                    if (mainControl != null)
                    {
                        txt_dayCnt.Maximum = mainControl.TC_day_count_minK;
                    }
                    break;
                case 2://day K
                    m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_DAY_K;
                    txt_dayCnt.Maximum = 180;
                    // Day and week K each offer only a single 1-unit entry.
                    cbo_count.Items.Add(string.Format("{0} 日", 1));
                    break;
                case 3://week K
                    m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_WEEK_K;
                    txt_dayCnt.Maximum = 365;
                    cbo_count.Items.Add(string.Format("{0} 週", 1));
                    break;

                case 4://volume K
                    m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_VOLUMN_K;
                    foreach (int p in listMap[m_type])
                    {
                        cbo_count.Items.Add(string.Format("{0} 手", p));
                    }
                    txt_dayCnt.Maximum = 7;
                    break;
            }

            if (cbo_count.Items.Count > 0)
            {
                cbo_count.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Takes the number before the first space, e.g. "15 分" gives 15. Volume entries such as
        /// "1000 手" are not parsed, so m_minute_interval keeps its last minute or tick value. A
        /// failed parse sets it to 0.
        /// </summary>
        private void cbo_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbo_count.SelectedIndex == -1)
            {
                return;
            }

            if (m_type == (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K || m_type == (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K)
            {
                int.TryParse(cbo_count.SelectedItem.ToString().Split(' ')[0], out m_minute_interval);
            }
        }

        /// <summary>
        /// Does nothing when no symbol is selected. m_symbol is read from symbol_db by list index,
        /// which relies on the list showing rows in table order. Hiding rather than closing keeps
        /// the window and its selections, and IsVisibleChanged runs again on the next show.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (symbolList.SelectedIndex != -1)
            {
                m_symbol = symbol_db.Rows[symbolList.SelectedIndex]["ID"].ToString();
                // Value is nullable; an empty up-down box keeps the previous count.
                m_day_count_minK = txt_dayCnt.Value ?? m_day_count_minK;

                isOK = true;
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hides the window without changing isOK or m_symbol.
        /// </summary>
        private void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
