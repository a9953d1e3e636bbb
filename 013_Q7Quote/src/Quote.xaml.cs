/*
 * Shows a WPF grid of live quotes. Rows come either from symbols picked through five cascading
 * classification combo boxes or, when the control's Tag is "WatchList", from a shared watch list
 * kept in watchlist.ini. A background thread creates the quote API connection. At login the
 * classifications load level by level, and each combo's selection fetches the next level until the
 * API returns a string starting with "TC.", which ShowSymbols turns into grid rows. Subscriptions
 * follow visibility: SubscribeAll and UnsubscribeAll make the API calls on worker threads, while
 * subscribeList, under its own lock, records what is subscribed. Quote callbacks update the
 * matching row in place, and framework messages carry watch-list edits, focus requests and symbol
 * changes between this board, other boards and the order and chart windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using I4Framework;
using QuasaVan;

using Q7Trader;
using Q7_Trade;

namespace Q7_Quote
{
    public partial class Quote : UserControl
    {
        /// <summary>
        /// Shared by every Quote instance. Entries are "symbol,name" strings. The first constructor
        /// fills the list, and LoadWatchList replaces it again at each board's first login. Lookups
        /// compare only the part before the first comma, so "ABC,One" and "ABC,Two" count as the
        /// same symbol.
        /// </summary>
        private static List<string> watchList = null;

        /// <summary>
        /// Single order window shared by all boards; ShowOrderBoxWindow creates it on first use and
        /// reuses it after that.
        /// </summary>
        public static OrderBoxWindow win_OrderBox1 = null;
        /// <summary>
        /// Shared chart window. ShowTechWindow creates it once, and its Closing handler hides it
        /// instead of closing it, so the same instance is shown again next time.
        /// </summary>
        public static Window win_TechChart1 = null;

        /// <summary>
        /// Set by ThreadRun on its worker thread just before Connect and null until then.
        /// DoSubSymbol, DoUnSubSymbol and UserControl_Loaded all test it against null.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Rows bound to myDataGrid. ShowSymbols, ShowWatchListSymbols and OnUpdateQuoteObject add
        /// rows, and quote callbacks find a row by Symbol and change its properties in place.
        /// </summary>
        private ObservableCollection<Data> dataList;
        /// <summary>
        /// Items of the first classification level. The collections below hold levels two to five,
        /// and UpdateComboBoxData refills each one on the dispatcher.
        /// </summary>
        private ObservableCollection<ClassificationData> comboBox1Data;
        private ObservableCollection<ClassificationData> comboBox2Data;
        private ObservableCollection<ClassificationData> comboBox3Data;
        private ObservableCollection<ClassificationData> comboBox4Data;
        private ObservableCollection<ClassificationData> comboBox5Data;

        /// <summary>
        /// Becomes true at the first login message, and nothing in this class sets it back, so
        /// later login messages skip reloading the watch list and the classifications.
        /// </summary>
        private bool bConnected = false;
        /// <summary>
        /// Symbols this board has asked the API to subscribe. Every read or write locks the list
        /// itself, because subscribing and unsubscribing run on worker threads. A symbol already
        /// present is not subscribed a second time.
        /// </summary>
        private List<string> subscribeList = new List<string>();
        /// <summary>
        /// Guards the one-time reading of Tag and the classification filter in UserControl_Loaded,
        /// which can run more than once.
        /// </summary>
        private bool bFirstTime = true;

        private bool IsWatchList = false; //是否為自訂商品清單
        private List<string> classificationFilter = null; //商品分類過濾的查詢條件，格式如: null或""表示不過濾, "FUT.TW"表示只顯示台指期貨、"OPT"只顯示選擇權
        /// <summary>
        /// Display index of the column last right-clicked, or -1 before any right-click. The freeze
        /// menu item freezes every column up to and including that position.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Message group private to this instance, built from its hash code in the constructor. A
        /// message on it moves focus to the grid.
        /// </summary>
        private string ucFocusGroup = "";

        /// <summary>
        /// Ids of the five levels joined by commas and stored under
        /// KeyTrader.Quote.DefaultSymbolClassType. Each combo handler rewrites it with its own
        /// level filled and deeper levels left blank, e.g. "FUT,,,," after a first-level pick.
        /// </summary>
        private string DefaultSymbolClassType = ""; //紀錄User上次關閉報價系統時選擇的5個ComoboBox項目值: 如股票, 期貨, 選擇權...
        /// <summary>
        /// These five fields hold the id chosen at each level. UpdateComboBoxData receives them as
        /// the last selection, so a refilled combo picks the same id again when it is still
        /// offered.
        /// </summary>
        private string m_strClassification = "";
        private string m_strCombo2Selected = "";
        private string m_strCombo3Selected = "";
        private string m_strCombo4Selected = "";
        private string m_strCombo5Selected = "";
        /// <summary>
        /// Symbol and name of the row last right-clicked. myDataGrid_MouseRightButtonUp sets them,
        /// and the chart menu item uses them.
        /// </summary>
        private string m_strTargetSymbol = "";
        private string m_strTargetName = "";

        /// <summary>
        /// Turns a Key value into its text for KeyEventToChar.
        /// </summary>
        private System.Windows.Input.KeyConverter keyConverter = new System.Windows.Input.KeyConverter();

        /// <summary>
        /// Wires the control before it is shown: it binds the collections, attaches the handlers,
        /// loads the watch list and the saved classification, and registers two message groups so
        /// that OnFrameworkMessageEx is called for them.
        /// </summary>
        public Quote()
        {
            InitializeComponent();

            // Each combo and the grid get their own ObservableCollection here, so later Clear and
            // Add calls on these collections are what refresh the controls.
            this.comboBox1Data = new ObservableCollection<ClassificationData>();
            this.comboBox1.ItemsSource = comboBox1Data;

            this.comboBox2Data = new ObservableCollection<ClassificationData>();
            this.comboBox2.ItemsSource = comboBox2Data;

            this.comboBox3Data = new ObservableCollection<ClassificationData>();
            this.comboBox3.ItemsSource = comboBox3Data;

            this.comboBox4Data = new ObservableCollection<ClassificationData>();
            this.comboBox4.ItemsSource = comboBox4Data;

            this.comboBox5Data = new ObservableCollection<ClassificationData>();
            this.comboBox5.ItemsSource = comboBox5Data;

            this.GotFocus += Quote_GotFocus;
            this.LostFocus += Quote_LostFocus;
            this.KeyUp += new KeyEventHandler(Quote_KeyUp);
            this.PreviewKeyDown += Quote_PreviewKeyDown;
            this.Unloaded += Quote_Unloaded;
            this.IsVisibleChanged += Quote_IsVisibleChanged;

            // The grid's own PreviewKeyDown marks keys as handled. Arrow navigation is done by
            // Quote_PreviewKeyDown instead, which runs first because preview events tunnel from
            // the outer control down to the grid.
            myDataGrid.PreviewKeyDown += myDataGrid_PreviewKeyDown;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.MouseDoubleClick += myDataGrid_MouseDoubleClick;

            // watchList is static, so only the first Quote created builds and loads it; later
            // instances share that same list.
            if (watchList == null)
            {
                watchList = new List<string>();
                LoadWatchList();
            }
            dataList = new ObservableCollection<Data>();
            myDataGrid.ItemsSource = dataList;

            try
            {
                // Restores the first three ids saved on the last run; e.g. "FUT,TW,X,," gives
                // m_strClassification "FUT", m_strCombo2Selected "TW" and m_strCombo3Selected "X".
                // A stored value with fewer than three comma parts throws; the catch logs it and
                // leaves the later fields empty. Levels four and five are not restored here, so
                // those combos fall back to their first item.
                DefaultSymbolClassType = Func.GetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", "").ToString();
                if (DefaultSymbolClassType != "")
                {
                    string[] defaults = DefaultSymbolClassType.Split(',');
                    m_strClassification = defaults[0];
                    m_strCombo2Selected = defaults[1];
                    m_strCombo3Selected = defaults[2];
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }

            // Both groups are delivered to OnFrameworkMessageEx: the shared watch-list edit group
            // and this instance's own focus group.
            Func.RegisterMessage(this, "KeyTrader_EditWatchList");
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup);
        }

        /// <summary>
        /// Runs on every Loaded event. The first-time work is guarded by bFirstTime, the connection
        /// by QuoteAPI being null, and the context menu and column layout by the grid still having
        /// no context menu.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (bFirstTime)
            {
                bFirstTime = false;

                try
                {
                    // A Tag of "WatchList" makes this a watch-list board and hides the
                    // classification combos.
                    string suffix = (this.Tag == null || this.Tag.ToString() == "") ? "" : this.Tag.ToString();
                    if ("WatchList" == suffix)
                    {
                        IsWatchList = true;
                        SelectionPanel.Visibility =  Visibility.Collapsed;
                    }

                    // The key is the base name with the raw Tag appended and no separator, e.g.
                    // "KeyTrader.Quote.ClassificationFilterWatchList". A value "FUT.TW" splits to
                    // ["FUT","TW"], so the first combo keeps only id FUT and the second only id
                    // TW. Deeper levels stay unfiltered.
                    string strClassFilter = Func.GetAppCommonProperty("KeyTrader.Quote.ClassificationFilter" + suffix, "").ToString();
                    if (strClassFilter != "")
                    {
                        string[] filters = strClassFilter.Split('.');
                        classificationFilter = filters.ToList<string>();
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }

            // The connection is built on a separate thread. QuoteAPI is assigned only inside
            // ThreadRun, so it can still be null for a short time after the thread starts.
            if (QuoteAPI == null)
            {
                new Thread(ThreadRun).Start();
            }

            if (myDataGrid.ContextMenu == null)
            {
                // The context menu is created once, and the saved column visibility and order are
                // applied at the same moment. RestoreColumnSetting works on the columns created by
                // InitializeComponent.
                myDataGrid.ContextMenu = CreateContentMenu();

                RestoreColumnSetting();
            }
        }

        private void Quote_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates the board's quote connection and attaches its handlers; at login the watch list and
        /// the classifications load (QuoteAPI_OnCommandMsg).
        /// </summary>
        private void ThreadRun()
        {
            try
            {
                // Handlers are attached, and QuoteAPI is published, before Connect is called. A
                // login or data callback arriving during or after Connect therefore finds both in
                // place; the login handler reaches QuoteAPI through LoadSymbolClassification.
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                QuoteAPI = api;
                // The host and system name come from global permanent data, with defaults of "."
                // and an empty name. A failure in construction or in Connect is only logged, and
                // the board then receives no quotes.
                api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Reads the watch list ("symbol,name" a line) from watchlist.ini in the users folder, which
        /// SaveWatchList writes; no file gives an empty list.
        /// </summary>
        private void LoadWatchList()
        {
            try
            {
                // The file lives in the users root folder. Blank or whitespace-only lines are
                // dropped, and the other lines are kept as they are, without checking for a comma.
                // A read error is logged and leaves watchList unchanged.
                string file = I4Framework.Prop.AppUsersRootPath + "watchlist.ini";
                watchList = File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim() != "").ToList() : new List<string>();
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes a symbol at most once. An empty symbol or a missing connection is ignored.
        /// The check and the add happen together under the lock, so two worker threads cannot both
        /// subscribe the same symbol. The API call itself is made outside the lock.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            lock (subscribeList)
            {
                if (subscribeList.Contains(symbol))
                {
                    return;
                }
                subscribeList.Add(symbol);
            }
            QuasaVan.Quote.SubSymbol(QuoteAPI, 1, symbol);
        }

        /// <summary>
        /// Removes the symbol from the record before calling the API. Removing a symbol that is not
        /// in the list does nothing, but the unsubscribe call is still made. UnsubscribeAll depends
        /// on this, because it clears the list before its worker calls this method.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            lock (subscribeList)
            {
                subscribeList.Remove(symbol);
            }
            QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
        }

        /// <summary>
        /// Adds a watch-list row for the symbol unless the board has one, subscribing it while the
        /// board is visible.
        /// </summary>
        private void OnUpdateQuoteObject(QuasaVan.DataObject quoteObj)
        {
            // The duplicate check stops a symbol from getting two rows when an ADD message arrives
            // for a symbol that is already shown.
            if (quoteObj == null || dataList.Any(d => d.Symbol == quoteObj.Symbol))
            {
                return;
            }
            // New rows start with empty prices, -1 in the numeric field, and the watch-list flag
            // set; quote callbacks fill in the rest.
            Data data = new Data(quoteObj.Symbol, quoteObj.SecurityName, "", "", "", "", "", "", "", "", -1, "", "", "", true, Visibility.Hidden);
            // The row's dataobj points back to the row itself, the same way ShowSymbols builds its
            // rows.
            data.dataobj = data;
            dataList.Add(data);
            // The subscription runs on a new thread so the API call does not block the dispatcher.
            // A hidden board subscribes later, through SubscribeAll, when it becomes visible.
            if (this.IsVisible)
            {
                new Thread(() => DoSubSymbol(quoteObj.Symbol)).Start();
            }
        }

        /// <summary>
        /// The board's focus group puts the focus on the grid. "KeyTrader_EditWatchList" carries
        /// "ADD|DELETE,symbol,name[,...]": the shared watch list (saved by a watch-list board) and the
        /// rows follow it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is compared through ToString, so a null Group throws, and the catch logs
                // it.
                if (Group.ToString() == ucFocusGroup)
                {
                    SetDataGridFocus();
                }
                else if (Group.ToString() == "KeyTrader_EditWatchList")
                {
                    // A message such as "ADD,ABC,Name" gives items ["ADD","ABC","Name"]. A message
                    // with fewer than three parts is ignored. Any first part other than "ADD"
                    // counts as a delete, and a name that contains commas is cut at its first
                    // comma.
                    string[] items = (MsgData as string ?? "").Split(',');
                    if (items.Length < 3)
                    {
                        return;
                    }
                    string symbol = items[1];
                    bool add = items[0] == "ADD";
                    // The shared list gains the symbol only if it is absent, and loses every entry
                    // with that symbol on delete. SaveWatchList then writes the file, but only on
                    // a watch-list board.
                    if (add && !watchList.Exists(p => p.Split(',')[0] == symbol))
                    {
                        watchList.Add(symbol + "," + items[2]);
                    }
                    else if (!add)
                    {
                        watchList.RemoveAll(p => p.Split(',')[0] == symbol);
                    }
                    SaveWatchList();

                    // A watch-list board adds or drops the grid row, unsubscribing before it
                    // removes the row. A classification board only flips the InWatchList flag on
                    // its matching rows.
                    if (IsWatchList && add)
                    {
                        QuasaVan.DataObject quoteObj = new QuasaVan.DataObject();
                        quoteObj.Symbol = symbol;
                        quoteObj.SecurityName = items[2];
                        OnUpdateQuoteObject(quoteObj);
                    }
                    else if (IsWatchList)
                    {
                        Data row = dataList.FirstOrDefault(d => d.Symbol == symbol);
                        if (row != null)
                        {
                            DoUnSubSymbol(symbol);
                            dataList.Remove(row);
                        }
                    }
                    else
                    {
                        foreach (Data row in dataList.Where(d => d.Symbol == symbol))
                        {
                            row.InWatchList = add;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Showing the board subscribes every row, and hiding it unsubscribes everything, so only
        /// visible boards receive quotes.
        /// </summary>
        private void Quote_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue == true) //可視
                {
                    SubscribeAll();
                }
                else //不可視
                {
                    UnsubscribeAll();
                }
            }
        }

        /// <summary>
        /// Takes each combo's inner toggle button out of the tab order. A combo whose template is
        /// not built yet has no toggle button and is skipped.
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            ToggleButton tb = Common.FindVisualChild<ToggleButton>(this.comboBox1);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }

            tb = Common.FindVisualChild<ToggleButton>(this.comboBox2);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }

            tb = Common.FindVisualChild<ToggleButton>(this.comboBox3);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }

            tb = Common.FindVisualChild<ToggleButton>(this.comboBox4);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }

            tb = Common.FindVisualChild<ToggleButton>(this.comboBox5);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
        }

        /// <summary>
        /// Every key except Tab is marked handled here, so the grid's own key handling does not act
        /// on it; Quote_PreviewKeyDown has already dealt with the arrows.
        /// </summary>
        void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Tab)
            {
                e.Handled = true; //避免報價DataGrid中的Grid被focus反灰; Tab本來就有停留的意思所以允許他傳遞下去
            }
        }

        /// <summary>
        /// Moves the selection by updown rows and clamps it to the grid. With nothing selected, the
        /// start is row 0, so Up stays at 0 and Down selects row 1. On a five-row grid, Down from
        /// row 4 stays at 4. UpdateLayout applies the new selection before ScrollIntoView brings it
        /// into view.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            if (dataList.Count <= 0)
            {
                return;
            }

            try
            {
                int selIndex = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                selIndex += updown;
                if (selIndex < 0)
                {
                    //軋動到頂部
                    selIndex = 0;
                }
                if (selIndex >= myDataGrid.Items.Count)
                {
                    //軋動到底部
                    selIndex = myDataGrid.Items.Count - 1;
                }

                myDataGrid.SelectedIndex = selIndex;
                myDataGrid.UpdateLayout();
                if (myDataGrid.SelectedItem != null)
                {
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Acts on key release. Return with no modifier sends the selected row as the current
        /// symbol. While Alt is held, WPF reports the key in SystemKey rather than Key, so that
        /// branch switches on SystemKey. In it, A adds to the watch list and D removes from it. B
        /// sends side "1" at the ask price, S sends side "2" at the bid price, and L opens the
        /// lookup window.
        /// </summary>
        void Quote_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None)) //無按鍵
                {
                    switch (e.Key)
                    {                        
                        case Key.Right:
                            break;
                        case Key.Return:
                            ChangeSymbol("Quote_KeyUp");
                            break;

                        case Key.Up:
                        case Key.Down:
                            e.Handled = true; //避免報價DataGrid中的Grid被focus反灰; Tab本來就有停留的意思所以允許他傳遞下去
                            break;
                        default:
                            break;
                    }
                }
                else if (Keyboard.Modifiers.Equals(ModifierKeys.Alt)) //alt鍵
                {
                    switch (e.SystemKey)
                    {
                        case Key.C:
                            break;
                        case Key.A:
                            EditWatchList(1);
                            break;
                        case Key.D:
                            EditWatchList(2);
                            break;
                        case Key.B:
                            ChangeSymbol("Quote_KeyUp", "1", "Ask");
                            break;
                        case Key.S:
                            ChangeSymbol("Quote_KeyUp", "2", "Bid");
                            break;
                        case Key.L:
                            ShowSymbolLookupWindow();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Decides which keys open the symbol lookup: letters with no modifier or with Shift,
        /// top-row digits only with no modifier, and keypad digits whatever modifiers are held.
        /// </summary>
        private bool IsKeyEventAlphaNumeric(KeyEventArgs e)
        {
            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None) || Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                {
                    return true;
                }
            }

            if (e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                return true;
            }

            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces the key's text for the lookup box. With Caps Lock off, a plain letter is lower
        /// case and Shift gives upper case; with Caps Lock on, it is the reverse. Other modifier
        /// combinations give an empty string. For keypad digits the converter's name ends in the
        /// digit, and only that last character is kept, e.g. "NumPad7" gives "7".
        /// </summary>
        private string KeyEventToChar(KeyEventArgs e)
        {
            string keyString = "";

            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                if (System.Windows.Input.Keyboard.IsKeyToggled(Key.CapsLock)) //大小寫鎖定
                {
                    if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                    {
                        keyString = keyConverter.ConvertToString(e.Key);
                    }
                    else if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                    {
                        keyString = keyConverter.ConvertToString(e.Key).ToLower();
                    }
                }
                else //大小寫不鎖定
                {
                    if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                    {
                        keyString = keyConverter.ConvertToString(e.Key).ToLower();
                    }
                    else if (Keyboard.Modifiers.Equals(ModifierKeys.Shift) || System.Windows.Input.Keyboard.IsKeyToggled(Key.CapsLock))
                    {
                        keyString = keyConverter.ConvertToString(e.Key);
                    }
                }
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    keyString = keyConverter.ConvertToString(e.Key);
                }
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                keyString = keyConverter.ConvertToString(e.Key);
                keyString = keyString.Substring(keyString.Length - 1);
            }

            return keyString;
        }

        /// <summary>
        /// An alphanumeric key opens the lookup window with its character when that window does not
        /// exist or is hidden, and handling stops there. Otherwise, Up and Down move the grid
        /// selection, except when focus is on a combo box or one of its items; then the arrows are
        /// left to the combo.
        /// </summary>
        void Quote_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (IsKeyEventAlphaNumeric(e)) //按下數字或字母鍵
                {
                    if (win_SymbolLookup == null || (win_SymbolLookup != null && win_SymbolLookup.IsVisible == false)) //Symbol Lookup未開啟時
                    {
                        ShowSymbolLookupWindow(KeyEventToChar(e));
                        return;
                    }
                }

                if (Keyboard.Modifiers.Equals(ModifierKeys.None)) //無按鍵
                {
                    // A focused ComboBoxItem is traced back to the combo box that generated it.
                    ComboBox cb = null;
                    var element = Keyboard.FocusedElement;
                    if (element is ComboBox)
                    {
                        cb = element as ComboBox;
                    }
                    else if (element is ComboBoxItem)
                    {
                        cb = ItemsControl.ItemsControlFromItemContainer(element as ComboBoxItem) as ComboBox;
                    }

                    switch (e.Key)
                    {
                        case Key.Up:
                            if (cb == null)
                            {
                                myDataGrid_Navigate(-1);
                            }
                            break;

                        case Key.Down:
                            if (cb == null)
                            {
                                myDataGrid_Navigate(1);
                            }
                            break;
                    }
                }                
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Returns the cell holding the column's content for an item. When the row has not been
        /// generated, GetCellContent returns null, and so does this method.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridCellInfo cellInfo)
        {
            var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
                return (DataGridCell)cellContent.Parent;
            return null;
        }

        /// <summary>
        /// 獲得該元件的焦點時事件
        /// </summary>
        void Quote_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus border brush comes from the resource KeyTrader.Focus.Border; LostFocus
            // makes the border transparent again.
            BorderFocus.BorderBrush = I4Framework.Func.GetResource("KeyTrader.Focus.Border", null) as SolidColorBrush;
        }

        /// <summary>
        /// 失去該元件的焦點時事件
        /// </summary>
        void Quote_LostFocus(object sender, RoutedEventArgs e)
        {
            //失去Focus
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Handles this board's focus message: it selects row 0 when nothing is selected, focuses
        /// the grid, and sends the selected row as the current symbol. If no row ends up selected,
        /// ChangeSymbol sends nothing.
        /// </summary>
        private void SetDataGridFocus()
        {
            try
            {
                if (myDataGrid.SelectedIndex < 0)
                {
                    myDataGrid.SelectedIndex = 0;
                }
                myDataGrid.Focus();
                ChangeSymbol(ucFocusGroup);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Called by the API and by the login handler. A watch-list board reloads its rows from the
        /// shared list. A classification board empties all five combos, then asks for the top
        /// level. The clear is posted first, and UpdateComboBoxData posts its refill after it at
        /// the same priority, so the clear cannot wipe the refill.
        /// </summary>
        void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            if (IsWatchList)
            {
                ShowWatchListSymbols();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        comboBox1Data.Clear();                        
                        comboBox2Data.Clear();
                        comboBox3Data.Clear();
                        comboBox4Data.Clear();
                        comboBox5Data.Clear();
                    }
                    catch (Exception e1)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                    }
                }));

                LoadSymbolClassification("", "", "", "", "");
            }
        }

        /// <summary>
        /// Reacts only to message type 2. Code 1 loads the watch list and the classifications, on
        /// the first login only.
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 0: //logout
                        break;
                    case 1: //login complete
                        if (bConnected == false)
                        {
                            bConnected = true;

                            LoadWatchList();
                            QuoteAPI_OnSymbolClassificationsUpdate();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Turns one real-time update (data type 1) into display strings on the row with the same
        /// Symbol. Updates are dropped for other data types, unknown security types, a blank
        /// exchange or security, or a symbol with no row. Any exception, including a cast to the
        /// wrong quote type, is logged.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1) //即時行情
                {
                    switch (SecurityType)
                    {
                        case 1: //Stock
                            {
                                // Stock branch. Unlike the future and option branches, it reads
                                // single bid and ask sizes, shows "-" for settlement price and
                                // open interest, and clears Month.
                                TCQuoteWrapperAPILib.QuoteDataStock des = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                if (des.Exchange == "" || des.Security == "")
                                {
                                    return;
                                }

                                string Security = des.Security;
                                // An eight-digit TradeDate in yyyyMMdd form is rewritten with
                                // slashes. FilledTime in hhmmss form is split by division; e.g.
                                // 93015 gives 9, 30 and 15, formatted "09:30:15". The pair is
                                // parsed, marked as UTC and converted to local time. Only the
                                // local time of day reaches the row, and a value that fails to
                                // parse leaves Time empty.
                                string strTradeDate = des.TradeDate.ToString();
                                string strTime = "";
                                try
                                {
                                    if (strTradeDate.Length >= 8)
                                    {
                                        strTradeDate = strTradeDate.Substring(0, 4) + "/" + strTradeDate.Substring(4, 2) + "/" + strTradeDate.Substring(6, 2);
                                    }
                                    strTime = string.Format("{0:00}:{1:00}:{2:00}", des.FilledTime / 10000 % 100, des.FilledTime / 100 % 100, des.FilledTime % 100);

                                    DateTime dtTime = DateTime.SpecifyKind(DateTime.Parse(strTradeDate + " " + strTime), DateTimeKind.Utc);
                                    DateTime local = dtTime.ToLocalTime();
                                    strTradeDate = local.ToShortDateString();
                                    strTime = local.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    strTime = "";
                                }

                                string Exchange = des.Exchange;
                                string Symbol = des.Symbol;

                                string strChange = "";
                                // Int64.MinValue marks a missing value throughout this handler. A
                                // negative change shows ▼ with its absolute value, a positive one
                                // shows ▲, and zero leaves the string empty.
                                if (des.Change != Int64.MinValue)
                                {
                                    strChange = (des.Change < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(des.Change))) : (des.Change > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(Symbol, des.Change)) : ""));
                                }

                                string strChangePercent = "0.00%";
                                // The percentage is change divided by reference price: a change of
                                // 150 on a reference of 10000 gives 1.5, shown as "1.50%". A zero
                                // reference shows "-", and a missing change or reference keeps
                                // "0.00%".
                                if (des.Change != Int64.MinValue && des.ReferencePrice != Int64.MinValue)
                                {
                                    if (des.ReferencePrice == 0)
                                    {
                                        strChangePercent = "-";
                                    }
                                    else
                                    {
                                        strChangePercent = string.Format("{0:0.00}%", ((double)des.Change / (double)des.ReferencePrice * 100.0));
                                    }
                                }
                                // Bid share of bid plus ask size: 30 against 10 gives 0.75. When
                                // both are zero the result is -1.
                                double fBid = des.BidSize;
                                double fAsk = des.AskSize;
                                double fpBid = fBid + fAsk == 0 ? -1 : fBid / (fBid + fAsk); //委買人氣

                                //因為臺股台幣最小單位無法顯示出分數, 因此不顯示委買委賣人氣
                                if (Security == "1000" || Security == "4000")
                                {
                                    fpBid = -1;
                                }

                                // Linear search over all rows by Symbol; a symbol without a row is
                                // ignored.
                                Data tmpdata = dataList.FirstOrDefault(s => s.Symbol == Symbol);

                                if (tmpdata != null)
                                {
                                    // Zero or missing prices are shown blank; other prices go
                                    // through Util.ConvertToDisplay with the symbol.
                                    tmpdata.Bid = des.Bid == 0 || des.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Bid);
                                    tmpdata.Ask = des.Ask == 0 || des.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Ask);
                                    tmpdata.TradingPrice = des.TradingPrice == 0 || des.TradingPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.TradingPrice);
                                    // A change of exactly zero blanks both the arrow text and the
                                    // percentage on the row.
                                    tmpdata.Change = (des.Change == 0 ? "" : strChange);
                                    tmpdata.ChangePercent = (des.Change == 0 ? "" : strChangePercent);
                                    tmpdata.TradeQuantity = des.TradeQuantity.ToString();
                                    tmpdata.TradeVolume = des.TradeVolume.ToString();
                                    tmpdata.Time = strTime;
                                    // The bid share, or -1, is stored in C10.
                                    tmpdata.C10 = fpBid;
                                                                        
                                    // K receives the raw opening, high, low and trading values as
                                    // "o,h,l,t" only when all four are non-zero; otherwise its
                                    // previous value stays.
                                    if (des.OpeningPrice != 0 && des.HighPrice != 0 && des.LowPrice != 0 && des.TradingPrice != 0)
                                    {
                                        tmpdata.K = string.Format("{0},{1},{2},{3}", des.OpeningPrice, des.HighPrice, des.LowPrice, des.TradingPrice);
                                    }
                                    
                                    // Bid, ask, trade and the other price fields get their code
                                    // from getColorType with type 1, which also checks the limit
                                    // prices. The change field uses type 0, which compares the
                                    // trading price only with the reference.
                                    tmpdata.Color_Bid = getColorType(1, des.Bid, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Ask = getColorType(1, des.Ask, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Trade = getColorType(1, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Change = getColorType(0, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);

                                    tmpdata.Security_Type = des.SecurityType;
                                    tmpdata.Security = des.Security;
                                    tmpdata.Month = "";
                                    tmpdata.Exchange = des.Exchange;
                                    tmpdata.Symbol = des.Symbol;
                                    tmpdata.BidVolume = des.BidVolume.ToString();
                                    tmpdata.AskVolume = des.AskVolume.ToString();
                                    tmpdata.OpeningPrice = (Util.ConvertToDisplay(Symbol, des.OpeningPrice));
                                    tmpdata.ReferencePrice = (Util.ConvertToDisplay(Symbol, des.ReferencePrice));
                                    tmpdata.HighPrice = (Util.ConvertToDisplay(Symbol, des.HighPrice));
                                    tmpdata.LowPrice = (Util.ConvertToDisplay(Symbol, des.LowPrice));
                                    tmpdata.UpperLimitPrice = (Util.ConvertToDisplay(Symbol, des.UpperLimitPrice));
                                    tmpdata.LowerLimitPrice = (Util.ConvertToDisplay(Symbol, des.LowerLimitPrice));
                                    // No settlement price or open interest is filled for stocks,
                                    // so these fields show "-" and the settlement code is 0.
                                    tmpdata.SettlementPrice = ("-");
                                    tmpdata.YClosedPrice = (Util.ConvertToDisplay(Symbol, des.YClosedPrice));
                                    tmpdata.YTradeVolume = des.YTradeVolume.ToString();
                                    tmpdata.OpenInterest = "-";
                                    tmpdata.YOpenInterest = "-";
                                    tmpdata.Color_OpeningPrice = getColorType(1, des.OpeningPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_HighPrice = getColorType(1, des.HighPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowPrice = getColorType(1, des.LowPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_UpperLimitPrice = getColorType(1, des.UpperLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowerLimitPrice = getColorType(1, des.LowerLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_SettlementPrice = 0;
                                    tmpdata.Color_YClosedPrice = getColorType(1, des.YClosedPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                }
                            }
                            break;
                        case 2: //Future
                            {
                                // Future branch. It differs from the stock branch in three ways:
                                // it sums five levels of bid and ask volume, it takes the best bid
                                // and ask for codes and volumes, and it fills month, settlement
                                // price and open interest.
                                TCQuoteWrapperAPILib.QuoteDataFuture des = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                                if (des.Exchange == "" || des.Security == "")
                                {
                                    return;
                                }

                                string strTradeDate = des.TradeDate.ToString();
                                string strTime = "";
                                try
                                {
                                    if (strTradeDate.Length >= 8)
                                    {
                                        strTradeDate = strTradeDate.Substring(0, 4) + "/" + strTradeDate.Substring(4, 2) + "/" + strTradeDate.Substring(6, 2);
                                    }
                                    strTime = string.Format("{0:00}:{1:00}:{2:00}", des.FilledTime / 10000 % 100, des.FilledTime / 100 % 100, des.FilledTime % 100);

                                    DateTime dtTime = DateTime.SpecifyKind(DateTime.Parse(strTradeDate + " " + strTime), DateTimeKind.Utc);
                                    DateTime local = dtTime.ToLocalTime();
                                    strTradeDate = local.ToShortDateString();
                                    strTime = local.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    strTime = "";
                                }

                                string Exchange = des.Exchange;
                                string Symbol = des.Symbol;

                                string strChange = "";
                                if (des.Change != Int64.MinValue)
                                {
                                    // A "0 " directly after the arrow is removed, so text like "▲0
                                    // x" becomes "▲x". The other arrow rules match the stock
                                    // branch.
                                    strChange = (des.Change < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(des.Change))).Replace("▼0 ", "▼") : (des.Change > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(Symbol, des.Change)).Replace("▲0 ", "▲") : ""));
                                }

                                string strChangePercent = "0.00%";
                                if (des.Change != Int64.MinValue && des.ReferencePrice != Int64.MinValue)
                                {
                                    if (des.ReferencePrice == 0)
                                    {
                                        strChangePercent = "-";
                                    }
                                    else
                                    {
                                        strChangePercent = string.Format("{0:0.00}%", ((double)des.Change / (double)des.ReferencePrice * 100.0));
                                    }
                                }
                                // Bid share from the five volume levels: a bid total of 40 against
                                // an ask total of 60 gives 0.4. When both totals are zero the
                                // result is -1.
                                double fBid = des.BidVolume  + des.BidVolume1 + des.BidVolume2 + des.BidVolume3 + des.BidVolume4;
                                double fAsk = des.AskVolume + des.AskVolume1 + des.AskVolume2 + des.AskVolume3 + des.AskVolume4;
                                double fpBid = fBid + fAsk == 0 ? -1 : fBid / (fBid + fAsk); //委買人氣

                                Data tmpdata = dataList.FirstOrDefault(s => s.Symbol == Symbol);

                                if (tmpdata != null)
                                {
                                    // The Bid and Ask columns show the Bid and Ask fields, while
                                    // their codes below are computed from BestBid and BestAsk.
                                    tmpdata.Bid = (des.Bid == 0 || des.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Bid));
                                    tmpdata.Ask = (des.Ask == 0 || des.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Ask));
                                    tmpdata.TradingPrice = (des.TradingPrice == 0 || des.TradingPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.TradingPrice));
                                    tmpdata.Change = (des.Change == 0 ? "" : strChange);
                                    tmpdata.ChangePercent = (des.Change == 0 ? "" : strChangePercent);
                                    tmpdata.TradeQuantity = des.TradeQuantity.ToString();
                                    tmpdata.TradeVolume = des.TradeVolume.ToString();
                                    tmpdata.Time = strTime;
                                    tmpdata.C10 = fpBid;

                                    if (des.OpeningPrice != 0 && des.HighPrice != 0 && des.LowPrice != 0 && des.TradingPrice != 0)
                                    {
                                        tmpdata.K = string.Format("{0},{1},{2},{3}", des.OpeningPrice, des.HighPrice, des.LowPrice, des.TradingPrice);
                                    }

                                    tmpdata.Color_Bid = getColorType(1, des.BestBid, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Ask = getColorType(1, des.BestAsk, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Trade = getColorType(1, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Change = getColorType(0, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);

                                    tmpdata.Security_Type = des.SecurityType;
                                    tmpdata.Security = des.Security;
                                    tmpdata.Month = des.Month;
                                    tmpdata.Exchange = des.Exchange;
                                    tmpdata.Symbol = des.Symbol;
                                    // The volumes shown are those at the best bid and best ask,
                                    // not the five-level totals used for the share above.
                                    tmpdata.BidVolume = des.BestBidVolume.ToString();
                                    tmpdata.AskVolume = des.BestAskVolume.ToString();
                                    tmpdata.OpeningPrice = (Util.ConvertToDisplay(Symbol, des.OpeningPrice));
                                    tmpdata.ReferencePrice = (Util.ConvertToDisplay(Symbol, des.ReferencePrice));
                                    tmpdata.HighPrice = (Util.ConvertToDisplay(Symbol, des.HighPrice));
                                    tmpdata.LowPrice = (Util.ConvertToDisplay(Symbol, des.LowPrice));
                                    tmpdata.UpperLimitPrice = (Util.ConvertToDisplay(Symbol, des.UpperLimitPrice));
                                    tmpdata.LowerLimitPrice = (Util.ConvertToDisplay(Symbol, des.LowerLimitPrice));
                                    tmpdata.SettlementPrice = (Util.ConvertToDisplay(Symbol, des.SettlementPrice));
                                    tmpdata.YClosedPrice = (Util.ConvertToDisplay(Symbol, des.YClosedPrice));
                                    tmpdata.YTradeVolume = des.YTradeVolume.ToString();
                                    tmpdata.OpenInterest = des.OpenInterest.ToString();
                                    tmpdata.YOpenInterest = des.YOpenInterest.ToString();
                                    tmpdata.Color_OpeningPrice = getColorType(1, des.OpeningPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_HighPrice = getColorType(1, des.HighPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowPrice = getColorType(1, des.LowPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_UpperLimitPrice = getColorType(1, des.UpperLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowerLimitPrice = getColorType(1, des.LowerLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_SettlementPrice = getColorType(1, des.SettlementPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_YClosedPrice = getColorType(1, des.YClosedPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                }
                            }
                            break;
                        case 3: //Option
                            {
                                // Option branch. It matches the future branch and also fills
                                // CallPut and the strike price.
                                TCQuoteWrapperAPILib.QuoteDataOption des = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                                if (des.Exchange == "" || des.Security == "")
                                {
                                    return;
                                }

                                string Symbol = des.Symbol;
                                string strTradeDate = des.TradeDate.ToString();
                                string strTime = "";
                                try
                                {
                                    if (strTradeDate.Length >= 8)
                                    {
                                        strTradeDate = strTradeDate.Substring(0, 4) + "/" + strTradeDate.Substring(4, 2) + "/" + strTradeDate.Substring(6, 2);
                                    }
                                    strTime = string.Format("{0:00}:{1:00}:{2:00}", des.FilledTime / 10000 % 100, des.FilledTime / 100 % 100, des.FilledTime % 100);

                                    DateTime dtTime = DateTime.SpecifyKind(DateTime.Parse(strTradeDate + " " + strTime), DateTimeKind.Utc);
                                    DateTime local = dtTime.ToLocalTime();
                                    strTradeDate = local.ToShortDateString();
                                    strTime = local.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    strTime = "";
                                }

                                string Exchange = des.Exchange;

                                string strChange = "";
                                if (des.Change != Int64.MinValue)
                                {
                                    // Same arrow rules as the stock branch; the "0 " removal used
                                    // in the future branch is not applied here.
                                    strChange = (des.Change < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(des.Change))) : (des.Change > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(Symbol, des.Change)) : ""));
                                }

                                string strChangePercent = "0.00%";
                                if (des.Change != Int64.MinValue && des.ReferencePrice != Int64.MinValue)
                                {
                                    if (des.ReferencePrice == 0)
                                    {
                                        strChangePercent = "-";
                                    }
                                    else
                                    {
                                        strChangePercent = string.Format("{0:0.00}%", ((double)des.Change / (double)des.ReferencePrice * 100.0));
                                    }
                                }
                                // Same five-level bid share as futures, -1 when both sides are
                                // zero.
                                double fBid = des.BidVolume + des.BidVolume1 + des.BidVolume2 + des.BidVolume3 + des.BidVolume4;
                                double fAsk = des.AskVolume + des.AskVolume1 + des.AskVolume2 + des.AskVolume3 + des.AskVolume4;
                                double fpBid = fBid + fAsk == 0 ? -1 : fBid / (fBid + fAsk); //委買人氣

                                Data tmpdata = dataList.FirstOrDefault(s => s.Symbol == Symbol);

                                if (tmpdata != null)
                                {
                                    tmpdata.Bid = (des.Bid == 0 || des.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Bid));
                                    tmpdata.Ask = (des.Ask == 0 || des.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.Ask));
                                    tmpdata.TradingPrice = (des.TradingPrice == 0 || des.TradingPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.TradingPrice));
                                    tmpdata.Change = (des.Change == 0 ? "" : strChange);
                                    tmpdata.ChangePercent = (des.Change == 0 ? "" : strChangePercent);
                                    tmpdata.TradeQuantity = des.TradeQuantity.ToString();
                                    tmpdata.TradeVolume = des.TradeVolume.ToString();
                                    tmpdata.Time = strTime;
                                    tmpdata.C10 = fpBid;
                                    tmpdata.CallPut = des.CallPut;
                                    // The strike is converted like a price, and is blank when it
                                    // is zero or missing.
                                    tmpdata.StrikePrice = (des.StrikePrice == 0 || des.StrikePrice == Int64.MinValue ? "" : Util.ConvertToDisplay(Symbol, des.StrikePrice));

                                    if (des.OpeningPrice != 0 && des.HighPrice != 0 && des.LowPrice != 0 && des.TradingPrice != 0)
                                    {
                                        tmpdata.K = string.Format("{0},{1},{2},{3}", des.OpeningPrice, des.HighPrice, des.LowPrice, des.TradingPrice);
                                    }

                                    tmpdata.Color_Bid = getColorType(1, des.BestBid, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Ask = getColorType(1, des.BestAsk, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Trade = getColorType(1, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_Change = getColorType(0, des.TradingPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);

                                    tmpdata.Security_Type = des.SecurityType;
                                    tmpdata.Security = des.Security;
                                    tmpdata.Month = des.Month;
                                    tmpdata.Exchange = des.Exchange;
                                    tmpdata.Symbol = des.Symbol;
                                    tmpdata.BidVolume = des.BestBidVolume.ToString();
                                    tmpdata.AskVolume = des.BestAskVolume.ToString();
                                    tmpdata.OpeningPrice = (Util.ConvertToDisplay(Symbol, des.OpeningPrice));
                                    tmpdata.ReferencePrice = (Util.ConvertToDisplay(Symbol, des.ReferencePrice));
                                    tmpdata.HighPrice = (Util.ConvertToDisplay(Symbol, des.HighPrice));
                                    tmpdata.LowPrice = (Util.ConvertToDisplay(Symbol, des.LowPrice));
                                    tmpdata.UpperLimitPrice = (Util.ConvertToDisplay(Symbol, des.UpperLimitPrice));
                                    tmpdata.LowerLimitPrice = (Util.ConvertToDisplay(Symbol, des.LowerLimitPrice));
                                    tmpdata.SettlementPrice = (Util.ConvertToDisplay(Symbol, des.SettlementPrice));
                                    tmpdata.YClosedPrice = (Util.ConvertToDisplay(Symbol, des.YClosedPrice));
                                    tmpdata.YTradeVolume = des.YTradeVolume.ToString();
                                    tmpdata.OpenInterest = des.OpenInterest.ToString();
                                    tmpdata.YOpenInterest = des.YOpenInterest.ToString();
                                    tmpdata.Color_OpeningPrice = getColorType(1, des.OpeningPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_HighPrice = getColorType(1, des.HighPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowPrice = getColorType(1, des.LowPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_UpperLimitPrice = getColorType(1, des.UpperLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_LowerLimitPrice = getColorType(1, des.LowerLimitPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_SettlementPrice = getColorType(1, des.SettlementPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                    tmpdata.Color_YClosedPrice = getColorType(1, des.YClosedPrice, des.ReferencePrice, des.UpperLimitPrice, des.LowerLimitPrice);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Returns a code for a price compared with the reference and the limits. A missing value
        /// gives 0. Type 0 gives 1 above the reference, 2 below it, and 0 when the value is zero or
        /// equal. Type 1 also gives 3 at or above the upper limit and 4 at or below the lower
        /// limit, tested before up or down. A zero or missing limit turns type 1 into type 0. With
        /// reference 100 and limits 110 and 90: 105 gives 1, 110 gives 3, 90 gives 4, and 100 gives
        /// 0.
        /// </summary>
        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            if (value == Int64.MinValue)
            {
                return 0;
            }
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                type = 0;
            }

            if (type == 0)
            {
                if (value == 0)
                {
                    return 0;
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
                return 0;
            }
            else if (type == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if (value >= upper)
                {
                    return 3;
                }
                else if (value <= lower)
                {
                    return 4;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
                return 0;
            }
            else if (type == 2)
            {
                return 0;
            }

            return 0;
        }

        private void Bid_Btn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Ask_Btn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// First level picked. Its id is remembered and persisted with the deeper levels blank,
        /// then the second level is loaded. An empty id stops the cascade here. Setting
        /// SelectedIndex in UpdateComboBoxData also raises this handler, and that is how a restored
        /// choice flows down the levels.
        /// </summary>
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox1.SelectedItem as ClassificationData;
                if (cd != null)
                {
                    if (cd.ID != "") //不為訪客模式
                    {
                        m_strClassification = cd.ID;
                        DefaultSymbolClassType = string.Format("{0},,,,", m_strClassification);
                        Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);

                        LoadSymbolClassification(m_strClassification, "", "", "", "");
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Second level: same pattern. It persists "first,second,,," and loads the third level
        /// under the first two ids.
        /// </summary>
        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox2.SelectedItem as ClassificationData;
                if (cd != null)
                {
                    if (cd.ID != "") //不為訪客模式
                    {
                        m_strCombo2Selected = cd.ID;
                        DefaultSymbolClassType = string.Format("{0},{1},,,", m_strClassification, m_strCombo2Selected);
                        Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);

                        LoadSymbolClassification(m_strClassification, m_strCombo2Selected, "", "", "");
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Third level. The API is asked what lies under the three ids. A result starting with
        /// "TC." is treated as the symbol list: it is shown, and combos four and five are emptied
        /// and hidden. Any other result shows combo four and loads it. The visibility changes are
        /// posted at ContextIdle, so they run after Normal-priority work already queued.
        /// </summary>
        private void comboBox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox3.SelectedItem as ClassificationData;
                if (cd != null)
                {
                    if (cd.ID != "") //不為訪客模式
                    {
                        m_strCombo3Selected = cd.ID;
                        DefaultSymbolClassType = string.Format("{0},{1},{2},,", m_strClassification, m_strCombo2Selected, m_strCombo3Selected);
                        Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);

                        string classifications = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, "", "");

                        if (classifications.StartsWith("TC."))
                        {
                            ShowSymbols(classifications);

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                comboBox4Data.Clear();
                                comboBox4.Visibility = Visibility.Collapsed;

                                comboBox5Data.Clear();
                                comboBox5.Visibility = Visibility.Collapsed;
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                comboBox4.Visibility = Visibility.Visible;
                            }));

                            LoadSymbolClassification(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, "", "");
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Fourth level. The same choice between a symbol list and a further level, now with combo
        /// five. On a symbol list, combo four stays visible while combo five is cleared and hidden.
        /// </summary>
        private void comboBox4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox4.SelectedItem as ClassificationData;
                if (cd != null)
                {
                    if (cd.ID != "") //不為訪客模式
                    {                        
                        m_strCombo4Selected = cd.ID;
                        DefaultSymbolClassType = string.Format("{0},{1},{2},{3},", m_strClassification , m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected);
                        Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);

                        string classifications = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, "");

                        if (classifications.StartsWith("TC."))
                        {
                            ShowSymbols(classifications);

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                comboBox4.Visibility = Visibility.Visible;

                                comboBox5Data.Clear();
                                comboBox5.Visibility = Visibility.Collapsed;
                            }));                            
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                comboBox5.Visibility = Visibility.Visible;
                            }));
                            LoadSymbolClassification(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, "");
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Fifth level. Only a symbol list is handled. ShowSymbols runs on a new MTA thread, so
        /// UnsubscribeAll's copy of the record happens off the UI thread, while the grid changes
        /// are still posted to the dispatcher. A result without the "TC." prefix changes nothing.
        /// </summary>
        private void comboBox5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox5.SelectedItem as ClassificationData;
                if (cd != null)
                {
                    if (cd.ID != "") //不為訪客模式
                    {                       
                        m_strCombo5Selected = cd.ID;
                        DefaultSymbolClassType = string.Format("{0},{1},{2},{3},{4}", m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, m_strCombo5Selected);
                        Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);

                        string classifications = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, m_strCombo5Selected);
                        //市場區別/市場分組，市場別，市場分組一，市場分組二，市場分組三，回傳值：商品群列表
                        if (classifications.StartsWith("TC."))
                        {
                            System.Threading.Thread thread = new System.Threading.Thread(() => ShowSymbols(classifications));
                            thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                            thread.Start();
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Fetches the children of the given ids and fills the combo one level below the last
        /// non-empty key. All keys empty fills combo one, only the first key set fills combo two,
        /// and so on; five non-empty keys fill nothing. That level's filter is the matching entry
        /// of classificationFilter, if it has one. The raw reply is logged, then split on '|'.
        /// </summary>
        private void LoadSymbolClassification(string strKey1, string strKey2, string strKey3, string strKey4, string strKey5)
        {
            string strRet = QuoteAPI.GetSymbolClassifications(strKey1, strKey2, strKey3, strKey4, strKey5);
            Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, "GetSymbolClassifications return = " + strRet);

            string[] s = strRet.Split('|');

            try
            {
                string strFilter = "";
                if (strKey1 == "")
                {                    
                    if (classificationFilter != null && classificationFilter.Count > 0)
                    {
                        strFilter = classificationFilter[0];
                    }
                    UpdateComboBoxData(s, m_strClassification, strFilter, comboBox1, comboBox1Data);
                }
                else if (strKey2 == "")
                {
                    if (classificationFilter != null && classificationFilter.Count > 1)
                    {
                        strFilter = classificationFilter[1];
                    }

                    UpdateComboBoxData(s, m_strCombo2Selected, strFilter, comboBox2, comboBox2Data);
                }
                else if (strKey3 == "")
                {
                    if (classificationFilter != null && classificationFilter.Count > 2)
                    {
                        strFilter = classificationFilter[2];
                    }

                    UpdateComboBoxData(s, m_strCombo3Selected, strFilter, comboBox3, comboBox3Data);
                }
                else if (strKey4 == "")
                {
                    if (classificationFilter != null && classificationFilter.Count > 3)
                    {
                        strFilter = classificationFilter[3];
                    }

                    UpdateComboBoxData(s, m_strCombo4Selected, strFilter, comboBox4, comboBox4Data);
                }
                else if (strKey5 == "")
                {
                    if (classificationFilter != null && classificationFilter.Count > 4)
                    {
                        strFilter = classificationFilter[4];
                    }

                    UpdateComboBoxData(s, m_strCombo5Selected, strFilter, comboBox5, comboBox5Data);
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds a combo on the dispatcher from the reply's entries and then restores a
        /// selection. The earlier choice is selected again by id, or else the first item. That
        /// assignment raises the combo's SelectionChanged handler, which loads the next level.
        /// </summary>
        private void UpdateComboBoxData(string[] ss, string strLastSelected, string strFilter, ComboBox comboBox, ObservableCollection<ClassificationData> comboData)
        {
            if (comboBox == null || comboData == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    comboData.Clear();

                    for (int i = 0; i < ss.Length; i++)
                    {
                        string s = ss[i];
                        string[] c = s.Split(',');
                        if (s != "")
                        {
                            string id = "";
                            string name = "";
                            if (c.Length > 1) //具ID的字串有兩部分組成, 如"FUT,期貨"; 有些則沒具ID, 其字串為"期貨"
                            {
                                id = c[0];
                                name = c[1];
                            }
                            else
                            {
                                id = s;
                                name = s;
                            }

                            // An empty filter keeps every entry. With filter "FUT", entries
                            // "FUT,..." and "OPT,..." leave only FUT. A bare entry "X" becomes
                            // both the id and the name "X".
                            if (strFilter == "" || (strFilter != "" && id == strFilter))
                            {
                                ClassificationData cd1 = new ClassificationData(id, name);
                                comboData.Add(cd1);
                            }
                        }
                    }

                    ClassificationData cdc = comboData.Where(m => m.ID == strLastSelected).FirstOrDefault();
                    if (cdc == null)
                    {
                        comboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        comboBox.SelectedIndex = comboData.IndexOf(cdc);
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Takes "symbol,name|symbol,name..." and rebuilds the grid. Old subscriptions are dropped
        /// right away, then two callbacks are posted at the same priority, so the clear runs before
        /// the fill. Every entry needs a comma; an entry without one throws at sary[1], and the
        /// catch ends the fill at that point.
        /// </summary>
        private void ShowSymbols(string s)
        {
            string[] symbol_lists = s.Split('|');

            UnsubscribeAll();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                dataList.Clear();
            }));

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    for (int i = 0; i < symbol_lists.Length; i++)
                    {
                        string strSymbol = symbol_lists[i];
                        string[] sary = strSymbol.Split(',');
                        string symbol = sary[0];
                        string secName = sary[1];

                        // Membership is decided by the part before the first comma of each
                        // watch-list entry.
                        bool bInWatchList = watchList.Exists(p => p.Split(',')[0] == symbol);
                        Data data = new Data(symbol, secName, "", "", "", "", "", "", "", "", -1, "", "", "", bInWatchList, Visibility.Hidden);
                        data.dataobj = data;

                        data.Symbol = symbol;

                        dataList.Add(data);
                    }

                    // Runs inside the posted fill, after the new rows exist, so their symbols are
                    // the ones subscribed.
                    SubscribeAll();

                    // The first row is selected and sent as the current symbol only when the board
                    // is visible.
                    if (this.IsVisible && myDataGrid.Items.Count > 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                        ChangeSymbol("ShowSymbols", "1", "TradingPrice");
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Rebuilds a watch-list board's rows from the shared list, skipping entries without a
        /// name. The fill is posted from inside another posted callback, so it runs after
        /// everything queued ahead of that outer callback, including the clear. OnUpdateQuoteObject
        /// subscribes each new row itself when the board is visible.
        /// </summary>
        private void ShowWatchListSymbols()
        {
            UnsubscribeAll();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                dataList.Clear();
            }));

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        foreach (string s in watchList)
                        {
                            string[] symbol_info = s.Split(',');
                            if (symbol_info.Length >= 2)
                            {
                                QuasaVan.DataObject quoteObj = new QuasaVan.DataObject();
                                quoteObj.Symbol = symbol_info[0];
                                quoteObj.SecurityName = symbol_info[1];
                                OnUpdateQuoteObject(quoteObj);
                            }
                        }
                        if (this.IsVisible && myDataGrid.Items.Count > 0)
                        {
                            myDataGrid.SelectedIndex = 0;
                        }
                    }
                    catch (Exception e1)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                    }
                }));
            }));
        }

        /// <summary>
        /// A hidden board subscribes nothing. The symbols are copied on the calling thread and the
        /// API calls are made on a new thread. DoSubSymbol skips symbols already recorded, so
        /// calling this twice does not subscribe twice.
        /// </summary>
        private void SubscribeAll()
        {
            if (this.IsVisible != true) //報價介面為可視狀態時(在前端)才訂閱
            {
                return;
            }

            //寫在新進程是為了避免訂閱動作造成Program hang住, 使得UI反映遲緩
            List<string> symbols = dataList.Select(d => d.Symbol).ToList();
            new Thread(delegate()
            {
                foreach (string symbol in symbols) //重新訂閱
                {
                    DoSubSymbol(symbol);
                }
            }).Start();
        }

        private void UnsubscribeAll()
        {
            // The list is copied and cleared under the lock DoSubSymbol takes, so a subscribe
            // worker still running cannot add to it meanwhile. The worker thread then walks a
            // snapshot, while subscribeList can be refilled on this thread.
            List<string> tempList;
            lock (subscribeList)
            {
                tempList = new List<string>(subscribeList);
                subscribeList.Clear();
            }
            new Thread(delegate()
            {
                foreach (string symbol in tempList) //報價介面在後臺時取消訂閱
                {
                    DoUnSubSymbol(symbol);
                }
            }).Start();
        }

        /// <summary>
        /// Builds the grid menu. Each item's Tag picks its action in MenuItem_Click: 1 freezes or
        /// releases columns, 2 opens the column settings, and 4 opens the chart.
        /// myDataGrid_ContextMenuOpening finds the freeze item by position, so it must stay first.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu newContextMenu = new ContextMenu();
            MenuItem newMenuItem = new MenuItem();

            newMenuItem.Header = I4Framework.Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString();             
            newMenuItem.Tag = 1;
            newMenuItem.FontSize = 14;
            newMenuItem.Click += new RoutedEventHandler(MenuItem_Click);
            newContextMenu.Items.Add(newMenuItem);

            newMenuItem = new MenuItem();
            newMenuItem.Header = I4Framework.Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            newMenuItem.Tag = 2;
            newMenuItem.FontSize = 14;
            newMenuItem.Click += new RoutedEventHandler(MenuItem_Click);
            newContextMenu.Items.Add(newMenuItem);

            newMenuItem = new MenuItem();
            newMenuItem.Header = I4Framework.Func.GetResource("KeyTrader.ContextMenu.k05", "TechChart").ToString();
            newMenuItem.Tag = 4;
            newMenuItem.FontSize = 14;
            newMenuItem.Click += new RoutedEventHandler(MenuItem_Click);
            newContextMenu.Items.Add(newMenuItem);

            return newContextMenu;
        }

        /// <summary>
        /// Tag 1 toggles freezing. With columns frozen, it releases them all. Otherwise it freezes
        /// through the last right-clicked column; e.g. display index 2 gives three frozen columns.
        /// With no right-click yet the count stays 0. The count is saved under
        /// KeyTrader.Position.FrozenColumn.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem SentMenu = sender as MenuItem;
                // A Tag that is not a number throws at int.Parse, and the catch logs it.
                switch (int.Parse(SentMenu.Tag.ToString()))
                {
                    case 1: //freeze column
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("KeyTrader.Position.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case 2: //column settings
                        ShowSettingWindow();
                        break;
                    case 4: //技術線圖
                        ShowTechWindow(m_strTargetSymbol, m_strTargetName);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column dialog modally and acts only on OK. Each text or template column is
        /// matched by header text to an entry in the dialog's static colDatas, then shown or
        /// collapsed according to Check. A column with an empty header matches the entry named by
        /// resource Quote.k19. The layout is saved afterwards.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow popupColumnWin = new ColumnSettingWindow(myDataGrid);
                popupColumnWin.ShowDialog();
                if (popupColumnWin.DialogResult.HasValue)
                {
                    if (popupColumnWin.DialogResult.Value)
                    {
                        foreach (object obj in myDataGrid.Columns)
                        {
                            DataGridTextColumn dtcount = obj as DataGridTextColumn;
                            if (dtcount != null)
                            {
                                foreach (ColumnData colmdata in ColumnSettingWindow.colDatas)
                                {
                                    if (dtcount.Header.ToString() == colmdata.Name) //name相同，自然是這個欄位
                                    {
                                        dtcount.Visibility = colmdata.Check ? Visibility.Visible : Visibility.Collapsed; //去變更顯示
                                        break; //找到了同名的，就離開子迴圈
                                    }
                                    else if (dtcount.Header.ToString() == "" && colmdata.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                    {
                                        dtcount.Visibility = colmdata.Check ? Visibility.Visible : Visibility.Collapsed; //去變更顯示
                                        break; //找到了同名的，就離開子迴圈
                                    }
                                }

                                continue;
                            }

                            DataGridTemplateColumn dtcountt = obj as DataGridTemplateColumn;
                            if (dtcountt != null)
                            {
                                foreach (ColumnData colmdata in ColumnSettingWindow.colDatas)
                                {
                                    if (dtcountt.Header.ToString() == colmdata.Name) //name相同，自然是這個欄位
                                    {
                                        dtcountt.Visibility = colmdata.Check ? Visibility.Visible : Visibility.Collapsed; //去變更顯示
                                        break; //找到了同名的，就離開子迴圈
                                    }
                                    else if (dtcountt.Header.ToString() == "" && colmdata.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                    {
                                        dtcountt.Visibility = colmdata.Check ? Visibility.Visible : Visibility.Collapsed; //去變更顯示
                                        break; //找到了同名的，就離開子迴圈
                                    }
                                }
                                continue;
                            }
                        }

                        SaveColumnSetting();
                    }
                }
                
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Writes two comma lists in the grid's column collection order: visibility as 1 or 0, and
        /// each column's display index. With three columns where the first is hidden and shown
        /// last, the lists are "0,1,1" and "2,0,1". When the Tag is set, the keys carry "." plus
        /// the Tag, so each board type keeps its own layout.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> clmSetting = new List<int>();
                List<int> idxSetting = new List<int>();

                foreach (object obj in myDataGrid.Columns)
                {
                    DataGridTextColumn dtcount = obj as DataGridTextColumn;
                    if (dtcount != null)
                    {
                        clmSetting.Add(dtcount.Visibility == Visibility.Visible ? 1 : 0);
                        idxSetting.Add(dtcount.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templatecolumn = obj as DataGridTemplateColumn;
                        if (templatecolumn != null)
                        {
                            clmSetting.Add(templatecolumn.Visibility == Visibility.Visible ? 1 : 0);
                            idxSetting.Add(templatecolumn.DisplayIndex);
                        }
                    }
                }

                string suffix = (this.Tag == null || this.Tag.ToString() == "") ?  "" : "." + this.Tag.ToString();
                Func.SetAppCommonProperty("KeyTrader.Quote.ColumnVisible" + suffix, string.Join(",", clmSetting.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.Quote.ColumnIndex" + suffix, string.Join(",", idxSetting.ToArray()));
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Reads the layout for this Tag, falling back to the untagged keys. A visibility list
        /// shorter than the column count is padded with hidden columns, and their collection
        /// indices are appended to the order list. Three saved entries on five columns add "0","0"
        /// and ",3,4". A malformed list throws, and the catch logs it.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string suffix = (this.Tag == null || this.Tag.ToString() == "") ? "" : "." + this.Tag.ToString();

                string strColumnDefaults = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnVisible", "").ToString();
                string strColumnSettings = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnVisible" + suffix, strColumnDefaults).ToString();

                string strColumnOrderDefaults = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnIndex", "").ToString();
                string strColumnOrderSettings = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnIndex" + suffix, strColumnOrderDefaults).ToString();

                if (strColumnSettings != "")
                {
                    string[] clmern = strColumnSettings.Split(',');
                    List<string> clmerns = new List<string>(clmern);
                    if (clmerns.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= (myDataGrid.Columns.Count - clmern.Length); i++)
                        {
                            clmerns.Add("0");
                            strColumnOrderSettings += "," + (clmern.Length - 1 + i).ToString();
                        }
                    }
                    foreach (object obj in myDataGrid.Columns)
                    {
                        DataGridTextColumn dtcount = obj as DataGridTextColumn;
                        if (dtcount != null)
                        {
                            int thisIndex = myDataGrid.Columns.IndexOf(dtcount);
                            if (clmerns.Count > thisIndex && clmerns[thisIndex] != null)
                            {
                                if (clmerns[thisIndex] == "0")
                                {
                                    dtcount.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dtcount.Visibility = Visibility.Visible;
                                }
                            }
                            continue; //執行下一個item
                        }
                        DataGridTemplateColumn dtcountt = obj as DataGridTemplateColumn;
                        if (dtcountt != null)
                        {
                            int thisIndex = myDataGrid.Columns.IndexOf(dtcountt);
                            if (clmerns.Count > thisIndex)
                            {
                                dtcountt.Visibility = (clmerns[thisIndex] == "0" ? Visibility.Collapsed : Visibility.Visible);
                            }
                            continue; //執行下一個item
                        }
                    }
                }

                {
                    if (strColumnOrderSettings != "")
                    {
                        // The saved list maps column index to display index, and ary inverts it.
                        // So "2,0,1" gives ary [1,2,0], and columns 1, 2 and 0 get display
                        // positions 0, 1 and 2.
                        string[] clmOrder = strColumnOrderSettings.Split(',');
                        int[] ary = new int[clmOrder.Length];
                        for (int i = 0; i < clmOrder.Length; i++)
                        {
                            ary[int.Parse(clmOrder[i])] = i;
                        }

                        for (int i = 0; i < ary.Length; i++)
                        {
                            // Each change of a display index raises ColumnDisplayIndexChanged, so
                            // the layout is saved again while it is being restored.
                            myDataGrid.Columns[ary[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Every column move saves visibility and order together.
        /// </summary>
        void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to a cell or a column header. Either
        /// one sets the column position used by the freeze item. A cell also leads on to its row,
        /// and that row's symbol and name are recorded for the chart item. A click outside both
        /// leaves these fields unchanged.
        /// </summary>
        void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject iterator = (DependencyObject)e.OriginalSource;

            while ((iterator != null) && (!(iterator is DataGridCell)) && (!(iterator is System.Windows.Controls.Primitives.DataGridColumnHeader)))
            {
                iterator = VisualTreeHelper.GetParent(iterator);
            }

            if (iterator != null)
            {
                if (iterator is System.Windows.Controls.Primitives.DataGridColumnHeader) //使用者選擇欄標題(Header)列
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader column = iterator as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = column.DisplayIndex;
                }
                else if (iterator is DataGridCell) //使用者選擇欄資料Cell
                {
                    DataGridCell dataGridCell = (DataGridCell)iterator;
                    frozenColumnIndex = dataGridCell.Column.DisplayIndex;

                    //get selected row
                    while ((iterator != null) && (!(iterator is DataGridRow)))
                    {
                        iterator = VisualTreeHelper.GetParent(iterator);
                    }

                    DataGridRow row = iterator as DataGridRow;
                    if (row != null)
                    {
                        int rowNum = FindRowIndex(row);

                        if (rowNum >= 0 && rowNum < dataList.Count)
                        {
                            Data data = dataList[rowNum];

                            if (data != null) //instrument data row selected
                            {
                                m_strTargetName = data.SecurityName;
                                m_strTargetSymbol = data.Symbol;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the row's index through the grid that generated it. IndexFromContainer returns -1
        /// for a container it does not know, and the caller's range check rejects that.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);

            return index;
        }

        /// <summary>
        /// Before the menu opens, its first item is labelled release or freeze to match what
        /// MenuItem_Click will do given the current frozen count.
        /// </summary>
        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGrid newDatagrid = sender as DataGrid;
            if (newDatagrid != null)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    MenuItem tempitem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                    tempitem.Header = I4Framework.Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                }
                else
                {
                    MenuItem tempitem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                    tempitem.Header = I4Framework.Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
                }
            }
        }

        /// <summary>
        /// Broadcasts the selected row with the given side and the price chosen by priceType.
        /// Unknown price types, like the default, use the trading price. Nothing is sent when no
        /// row is selected, and key only labels the log line.
        /// </summary>
        private void ChangeSymbol(string key, string side = "1", string priceType = "TradingPrice")
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, "[" + Tag + "::ChangeSymbol] [" + key + "]");
            try
            {
                Data data = myDataGrid.SelectedItem as Data;
                if (data != null)
                {
                    QuasaVan.DataObject SendData = new QuasaVan.DataObject();
                    SendData.Symbol = data.Symbol;
                    SendData.SecurityName = data.SecurityName;
                    SendData.Side = side;

                    switch (priceType)
                    {
                        case "Bid":
                            SendData.Price = data.Bid;
                            break;
                        case "Ask":
                            SendData.Price = data.Ask;
                            break;
                        case "High":
                            SendData.Price = data.HighPrice;
                            break;
                        case "Low":
                            SendData.Price = data.LowPrice;
                            break;
                        case "UpperLimit":
                            SendData.Price = data.UpperLimitPrice;
                            break;
                        case "LowerLimit":
                            SendData.Price = data.LowerLimitPrice;
                            break;
                        case "TradingPrice":
                            SendData.Price = data.TradingPrice;
                            break;
                        default:
                            SendData.Price = data.TradingPrice;
                            break;
                    }

                    // Goes to the I4_ChangeSymbol group at Normal dispatcher priority.
                    Func.SendMessage(this, I4Framework.Define.MessageType.SendObject, SendData, System.Windows.Threading.DispatcherPriority.Normal, "I4_ChangeSymbol");
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// 編輯自訂商品觀察列表
        /// </summary>
        /// <param name="type">編輯類型: 0表示雙向切換, 1表示新增, 2表示刪除</param>
        /// <param name="data">指定某商品</param>
        private void EditWatchList(int type = 0, Data data = null)
        {
            // Without an explicit row, the selected row is used; when there is none, nothing
            // happens.
            if (data == null)
            {
                data = myDataGrid.SelectedItem as Data; //取得當前選取的商品
            }
            if (data != null)
            {
                try
                {
                    // Types 1 and 2 do nothing when the row is already in or out of the list. Type
                    // 0, like any other value, toggles.
                    if (type == 1 && data.InWatchList == true) //不重複新增
                    {
                        return;
                    }
                    if (type == 2 && data.InWatchList == false) //不重複刪除
                    {
                        return;
                    }

                    //切換選取商品的觀察列表狀態
                    data.InWatchList = !data.InWatchList;

                    // The flag is flipped before the message is built, so "ADD" means the row has
                    // just joined the list, e.g. "ADD,ABC,Name". Boards registered for
                    // KeyTrader_EditWatchList update themselves from it.
                    string strData = string.Format("{0},{1},{2}", data.InWatchList ? "ADD" : "DELETE", data.Symbol, data.SecurityName);
                    Func.SendMessage(this, I4Framework.Define.MessageType.Update, strData, "KeyTrader_EditWatchList"); //通知報價系統做編輯"觀察商品列表"

                    if (IsWatchList == true && data.InWatchList == false)
                    {
                        //報價界面是KeyTrader.Watchlist，且若該報價商品被從Watchlist移除列表，則整個商品會消失於報價DataGrid
                        watchList.RemoveAll(p => p.Split(',')[0] == data.Symbol);
                        SaveWatchList();

                        // The new selection is worked out before the removal: removing row 3
                        // selects row 2, and removing row 0 keeps 0. The removal itself is posted
                        // at ContextIdle.
                        int newIndex = (myDataGrid.SelectedIndex > 0 ? myDataGrid.SelectedIndex - 1 : 0);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                DoUnSubSymbol(data.Symbol);
                                dataList.Remove(data); //刪除商品於表格

                                myDataGrid.SelectedIndex = newIndex;
                                myDataGrid.UpdateLayout();
                                if (myDataGrid.SelectedItem != null)
                                {
                                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                                }
                            }
                            catch (Exception e1)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                            }
                        }));
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }
        }

        /// <summary>
        /// A left click focuses the grid, then acts on the cell under the pointer. A cell in the
        /// column whose header equals resource KeyTrader.Quote.k34 toggles that row's watch-list
        /// membership. Any other cell sends the selected row as the current symbol. A click outside
        /// a cell does nothing more.
        /// </summary>
        void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                myDataGrid.Focus(); //使得報價介面獲得focus

                DataGridCell cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>(sender as UIElement, e.GetPosition(myDataGrid));
                if (cell == null)
                {
                    return;
                }

                if (cell.Column.Header.ToString() == I4Framework.Func.GetResource("KeyTrader.Quote.k34", null).ToString()) //"加入自訂列表" 欄位
                {
                    DataGridRow row = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(myDataGrid));
                    if (row == null)
                    {
                        return;
                    }

                    Data data = row.DataContext as Data;
                    if (data == null)
                    {
                        return;
                    }

                    EditWatchList(0, data);
                }
                else
                {
                    ChangeSymbol("myDataGrid_MouseLeftButtonUp");
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// Double-clicking a selected row opens the shared order window for that row with type 2,
        /// quantity 1, side 1, and the trading price as text.
        /// </summary>
        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int selectedIndex = myDataGrid.SelectedIndex;
            Data data = null;
            if (selectedIndex >= 0)
            {
                data = myDataGrid.SelectedItem as Data;
            }
            if (data == null)
            {
                return;
            }

            ShowOrderBoxWindow(2, data.Symbol, data.SecurityName, 1, 1, data.TradingPrice);
        }

        /// <summary>
        /// Uses the single shared order window. On first use it is created centred and topmost,
        /// holding a fresh OrderBox; later, a new OrderBox replaces content of any other kind. The
        /// window is shown, restored from minimized and activated before the data is set. An empty
        /// symbol skips SetData but still switches the box to popup mode and sets its focus.
        /// </summary>
        public void ShowOrderBoxWindow(int type, string symbol, string symbolName, int qty = 1, int side = 1, string price = "")
        {
            try
            {
                OrderBox c = null;
                if (win_OrderBox1 == null)
                {
                    c = new OrderBox();
                    c.bPopupOrderBox = true;

                    win_OrderBox1 = new OrderBoxWindow();
                    win_OrderBox1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_OrderBox1.ShowInTaskbar = true;
                    win_OrderBox1.Icon = Application.Current.MainWindow.Icon;
                    win_OrderBox1.Title += " - ";
                    win_OrderBox1.Content = c;
                    win_OrderBox1.Topmost = true;
                    c.FontSize = this.FontSize;
                }
                else
                {
                    c = win_OrderBox1.Content as OrderBox;
                    if (c == null)
                    {
                        c = new OrderBox();
                        win_OrderBox1.Content = c;
                    }
                }

                c.Background = System.Windows.Media.Brushes.LightGray;              

                win_OrderBox1.Show();
                if (win_OrderBox1.WindowState == WindowState.Minimized)
                {
                    win_OrderBox1.WindowState = WindowState.Normal;
                }
                win_OrderBox1.Activate();

                if (symbol != "")
                {
                    c.SetData(type, symbol, symbolName, qty, side, price);
                }
                c.IsPopupWindow(true);
                c.SetDefaultFocus();
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        /// <summary>
        /// 將目前watchList的陣列內商品代號存入watchlist.ini檔案中
        /// </summary>
        private void SaveWatchList()
        {
            // Only a watch-list board writes the file, so edits arriving from other boards reach
            // it when a watch-list board saves. CreateText replaces the whole file with the
            // current list, one entry per line, in the format LoadWatchList reads.
            if (IsWatchList)
            {
                try
                {
                    string file = I4Framework.Prop.AppUsersRootPath + "watchlist.ini";

                    using (StreamWriter outputFile = System.IO.File.CreateText(file)) //建立實體檔案
                    {
                        outputFile.Write(System.String.Empty);

                        foreach (string s in watchList)
                        {
                            outputFile.WriteLine(s);
                        }
                    }
                }
                catch (Exception e1)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                }
            }
        }

        /// <summary>
        /// Static, so every board opens the same chart window. The symbol is passed as a message on
        /// ChangeTechSymbol, the same name given to the chart control's constructor. An empty
        /// symbol only brings the window forward.
        /// </summary>
        public static void ShowTechWindow(string symbol, string name)
        {
            if (win_TechChart1 == null)
            {
                win_TechChart1 = new Window();
                win_TechChart1.Title = I4Framework.Func.GetResource("KeyTrader.TechLine.k01", "").ToString() + " - ";
                win_TechChart1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                win_TechChart1.ShowInTaskbar = true;
                win_TechChart1.Icon = Application.Current.MainWindow.Icon;

                win_TechChart1.Closing += TechChart1_Closing;

                win_TechChart1.MinWidth = 800;
                win_TechChart1.MinHeight = 600;

                win_TechChart1.Width = 800;
                win_TechChart1.Height = 600;
                
                TechTrader.UserControl1 userControl = new TechTrader.UserControl1("ChangeTechSymbol");
                win_TechChart1.Content = userControl;
            }

            if (symbol != "")
            {
                QuasaVan.DataObject quoteObj = new QuasaVan.DataObject();
                quoteObj.Symbol = symbol;
                quoteObj.SecurityName = name;
                Func.SendMessage(null, I4Framework.Define.MessageType.SendObject, quoteObj, "ChangeTechSymbol");
            }

            win_TechChart1.Show();
            if (win_TechChart1.WindowState == WindowState.Minimized)
            {
                win_TechChart1.WindowState = WindowState.Normal;
            }
            win_TechChart1.Activate();
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so win_TechChart1 still holds a usable
        /// window for the next ShowTechWindow call.
        /// </summary>
        private static void TechChart1_Closing(object sender, CancelEventArgs e)
        {
            win_TechChart1.Hide();

            e.Cancel = true;
        }

        #region 符號查詢界面

        /// <summary>
        /// application的單一symbol lookup視窗
        /// </summary>
        private static Window win_SymbolLookup = null;

        /// <summary>
        /// 顯示快速查詢界面
        /// </summary>
        private void ShowSymbolLookupWindow(string text = "")
        {
            // Created once and reused by all boards. A 300-wide window is centred across this
            // control, with its top at the control's vertical middle. On a 700 by 400 control, the
            // offset is (200, 200) in control coordinates, which is then converted to screen
            // coordinates.
            if (win_SymbolLookup == null)
            {
                win_SymbolLookup = new SymbolLookupWindow2();
                win_SymbolLookup.MinWidth = 300;
                win_SymbolLookup.MinHeight = 60;

                win_SymbolLookup.Width = 300;
                win_SymbolLookup.Height = 60;
            }
            
            if (win_SymbolLookup.WindowState == WindowState.Minimized)
            {
                win_SymbolLookup.WindowState = WindowState.Normal;
            }

            Point p = this.PointToScreen(new System.Windows.Point((this.ActualWidth - 300) / 2.0, this.ActualHeight / 2.0));
            win_SymbolLookup.Left = p.X;
            win_SymbolLookup.Top = p.Y;

            // ResetSymbolLookup receives the typed character, or an empty string when opened with
            // Alt+L.
            win_SymbolLookup.Show();
            ((SymbolLookupWindow2)win_SymbolLookup).ResetSymbolLookup(text);
        }

        #endregion

    }
}
