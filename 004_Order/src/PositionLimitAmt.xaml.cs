/*
 * Shows hold-limit amounts for one selected trading account in a data grid. The selected account
 * key lives in m_broker_acc and changes through the account combo box, an
 * OrderManager_ChangeAccount message, or a rebuild of the combo list from Common.accountMap. The
 * query button sends a "QueryHoldLimit" general query. The result comes back later as a framework
 * message carrying a CSV file path, and ShowDataFromFile turns that file into PositionLimitAmtData
 * rows only when the file name matches the current account. Error messages open a dialog through
 * ShowQueryFaileMessageWindow, and size messages restyle and refit the grid. A change of account
 * clears the grid before anything new is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using QuasaVan;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// PositionLimitAmt.xaml 的互動邏輯
    /// </summary>
    public partial class PositionLimitAmt : UserControl
    {
        /// <summary>
        /// Key of the current account, taken from a combo item's Tag or from an
        /// OrderManager_ChangeAccount message; an empty string means no account, and the query
        /// button then sends nothing.
        /// </summary>
        string m_broker_acc = "";
        /// <summary>
        /// Rows behind the grid. On a reset the grid is unbound and this is replaced with a new
        /// empty collection, so rows from the next file go into a fresh list that is bound when it
        /// is first filled.
        /// </summary>
        ObservableCollection<PositionLimitAmtData> limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();
        /// <summary>
        /// Guards UserControl_Loaded so its setup runs once, even though switching tabs raises
        /// Loaded again.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Maps an account key to the path of the last result file read for that account.
        /// </summary>
        Dictionary<string, string> dict_query_file = new Dictionary<string, string>();

        public PositionLimitAmt()
        {
            InitializeComponent();
            // 字型大小和列高度 (要寫在 Loaded 外面，Loaded 後才可以配色)
            int fontSize = 14;
            int rowheight = 30;
            // TryParse writes 0 to its out variable when parsing fails, which overwrites the 14
            // and 30 set above; the checks below restore those defaults for that case and for
            // non-positive settings.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);

            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            if (rowheight <= 0)
            {
                rowheight = 30;
            }

            this.myDataGrid.FontSize = fontSize;
            this.myDataGrid.RowHeight = rowheight;

            // 配合黑背景
            if (Common.AppExtendedResources == "Dark")
            {
                this.border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            // These three groups are delivered to OnFrameworkMessageEx from construction on; the
            // two query-result groups are registered only on first load.
            Func.RegisterMessage(this, "OrderManager_ChangeAccount");
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");

            myDataGrid.ContextMenu = CreateContentMenu();

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // TabItem 切換時會反覆呼叫 UserControl_Loaded => 只要查一次
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // With no Tag, setup stops before the query messages are registered and before
                    // the account list is filled, and isFirstLoad is already false, so it is not
                    // retried.
                    if (this.Tag == null)
                    {
                        return;
                    }
                    string tag = this.Tag.ToString();
                    // Tag "0" hides the account combo box. Its SelectionChanged handler then
                    // ignores changes, so the account is set by OrderManager_ChangeAccount
                    // messages or by OnAccountUpdate.
                    if (tag == "0")
                    {
                        this.comboBox_account.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    Func.RegisterMessage(this, "OrderManager_QueryHoldLimit");
                    Func.RegisterMessage(this, "OrderManager_QueryHoldLimit_Error");

                    // 查詢功能是否有開
                    string enableQueryHoldLimit = Func.GetAppGlobalPermanentData("EnableQueryHoldLimit", "0", false);
                    // The parent TabItem is made visible only when the persistent setting
                    // EnableQueryHoldLimit is "1"; otherwise its visibility is left as it was.
                    if (enableQueryHoldLimit == "1")
                    {
                        if (this.Parent != null)
                        {
                            TabItem ti = this.Parent as TabItem;
                            if (ti != null)
                            {
                                ti.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }

                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // OrderManager_OnAccountUpdate
        void OnAccountUpdate()
        {
            try
            {
                // The handler is detached while the list is cleared and refilled, so those changes
                // don't run the handler's reset; the branches below do their own resetting, and
                // the handler is reattached at the end.
                this.comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;
                int selIndex = -1;
                this.comboBox_account.Items.Clear();
                foreach (string broker_acc in Common.accountMap.Keys)
                {
                    // Accounts whose AccountType is "S" are not listed.
                    if (Common.accountMap[broker_acc].AccountType == "S")
                    {
                        continue;
                    }

                    // Display text comes from the custom name in
                    // ToggleButtons.dict_brokerAcc_showName if there is one; accounts starting
                    // with "1998_" or "1999_" are shown whole; otherwise the part after the first
                    // '-' is shown. Example: "ABC-12345" shows "12345", while "12345" with no '-'
                    // shows as is.
                    string acc = "";
                    // 有自訂義帳號名稱，一定會在 ToggleButtons.dict_brokerAcc_showName 裡，且 ToggleButtons.dict_brokerAcc_showName 比較完整
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(broker_acc))
                    {
                        acc = ToggleButtons.dict_brokerAcc_showName[broker_acc];
                    }
                    else if (Common.accountMap[broker_acc].Account.StartsWith("1998_") || Common.accountMap[broker_acc].Account.StartsWith("1999_"))
                    {
                        acc = Common.accountMap[broker_acc].Account;
                    }
                    else // 有加券商代碼
                    {
                        // 截取後面為帳號部份
                        var splitArray = Common.accountMap[broker_acc].Account.Split('-');
                        if (splitArray.Length > 1)
                        {
                            acc = splitArray[1];
                        }
                        // 沒加券商代碼
                        else
                        {
                            acc = Common.accountMap[broker_acc].Account;
                        }
                    }

                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = acc;
                    // The Tag keeps the full account key, so a selection maps back to the key used
                    // for queries.
                    cbi.Tag = broker_acc;
                    this.comboBox_account.Items.Add(cbi);

                    if (this.m_broker_acc == broker_acc)
                    {
                        selIndex = this.comboBox_account.Items.IndexOf(cbi);
                    }
                }

                // m_broker_acc 還是原本的值
                if (selIndex >= 0)
                {
                    this.comboBox_account.SelectedIndex = selIndex;
                }
                else if (comboBox_account.Items.Count > 0)
                {
                    this.comboBox_account.SelectedIndex = 0;
                    ComboBoxItem cbi = this.comboBox_account.Items[0] as ComboBoxItem;
                    this.m_broker_acc = cbi.Tag.ToString();
                    myDataGrid.ItemsSource = null;
                    limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();
                }
                else
                {
                    this.m_broker_acc = "";
                }
                this.comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The loading overlay is shown and the grid cleared before the request. The
                // overlay is hidden again by ShowDataFromFile, by ShowQueryFaileMessageWindow, or
                // by a combo selection change.
                this.border_loading.Visibility = Visibility.Visible;
                string currentpath = Prop.AppDictionariesRPath;
                this.image_loading.GifSource = @"pack://siteoforigin:,,,/" + currentpath + "Images/loading.gif";

                myDataGrid.ItemsSource = null;
                limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();

                if (this.m_broker_acc == "")
                {
                    return;
                }

                string param = "";
                int queryType = 1;
                // The request carries an empty parameter string; its result arrives later as an
                // OrderManager_QueryHoldLimit or OrderManager_QueryHoldLimit_Error message.
                ToggleButtons.TradeAPI.GeneralQuery(queryType, "QueryHoldLimit", param, 1, m_broker_acc);
                Func.SystemLogger(LogStatus.info, this, "TradeAPI.GeneralQuery QueryHoldLimit " + m_broker_acc + " param=" + param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the combo box is hidden (Tag "0"), selection changes don't alter the
                // account or the grid.
                if (this.comboBox_account.Visibility == System.Windows.Visibility.Collapsed)
                {
                    return;
                }
                if (this.comboBox_account.SelectedItem == null)
                {
                    this.m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem cbi = this.comboBox_account.SelectedItem as ComboBoxItem;
                    m_broker_acc = cbi.Tag.ToString();
                }

                // Switching accounts clears the grid and hides the overlay; a late result for the
                // old account is then dropped by the file-name check in ShowDataFromFile.
                myDataGrid.ItemsSource = null;
                limitAmtDatas = new ObservableCollection<PositionLimitAmtData>(); ;
                this.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 選了不同帳號，會有多筆回報，只列出目前選的帳號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Messages are routed by their group name; groups not listed here are ignored.
                if (Group.ToString() == "OrderManager_QueryHoldLimit")
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    string file = MsgData.ToString();
                    ShowDataFromFile(file);
                }
                else if (Group.ToString() == "OrderManager_QueryHoldLimit_Error")
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    // The text is upper-cased and "ERROR:" removed to leave a code, e.g.
                    // "error:-300" becomes "-300".
                    string msg_type = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                    ShowQueryFaileMessageWindow(msg_type);
                }
                else if (Group.ToString() == "OrderManager_ChangeAccount")
                {
                    // This sets the account directly without touching the combo box, then clears
                    // the grid.
                    this.m_broker_acc = MsgData.ToString();
                    
                    myDataGrid.ItemsSource = null;
                    limitAmtDatas = new ObservableCollection<PositionLimitAmtData>(); ;
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight", e.g. "16|34" sets FontSize 16 and RowHeight
                    // 34.
                    string[] arr = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(arr[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(arr[1]);
                    // 字型大小
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate()
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                //auto zoom listview column width
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void ShowDataFromFile(string file)
        {
            try
            {
                if (System.IO.File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // The account key is the file name without its extension, minus its first '_'
                    // segment. Example: "HoldLimit_ABC-123.csv" gives "HoldLimit_ABC-123", then
                    // the key "ABC-123".
                    string fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    string[] arr = fileName.Split('_');
                    if (arr.Length >= 2)
                    {
                        string broker_acc = fileName.Replace(arr[0] + "_", "");
                        // Files for any other account are ignored, so when several accounts report
                        // only the selected one is listed.
                        if (m_broker_acc == broker_acc)
                        {
                            string key = broker_acc;
                            dict_query_file[key] = file;

                            // CSV 轉為 ObservableCollection
                            using (StreamReader sr = new StreamReader(file))
                            {
                                string fileline = null;
                                while ((fileline = sr.ReadLine()) != null)
                                {
                                    // Each line is split on commas into up to seven fields in a
                                    // fixed order. Missing trailing fields become empty strings
                                    // and extra fields are ignored. No line is skipped as a
                                    // header.
                                    string[] arr_data = fileline.Split(',');
                                    string market = "";
                                    if (arr_data.Length > 0)
                                        market = arr_data[0];

                                    string ProdKind = "";
                                    if (arr_data.Length > 1)
                                        ProdKind = arr_data[1];

                                    string Category = "";
                                    if (arr_data.Length > 2)
                                        Category = arr_data[2];

                                    string Currency = "";
                                    if (arr_data.Length > 3)
                                        Currency = arr_data[3];

                                    string AvalMarginLimit = "";
                                    if (arr_data.Length > 4)
                                        AvalMarginLimit = arr_data[4];

                                    string Balance = "";
                                    if (arr_data.Length > 5)
                                        Balance = arr_data[5];

                                    string MarginBalance = "";
                                    if (arr_data.Length > 6)
                                        MarginBalance = arr_data[6];

                                    limitAmtDatas.Add(new PositionLimitAmtData(market, ProdKind, Category, Currency, AvalMarginLimit, Balance, MarginBalance));
                                }
                            }
                            // The collection is bound only when the grid has no source. A second
                            // file for the same account without a reset in between appends to the
                            // rows already shown.
                            if (this.myDataGrid.ItemsSource == null)
                            {
                                this.myDataGrid.ItemsSource = limitAmtDatas;
                            }
                            // The grid's first visual child is expected to be a Decorator wrapping
                            // its ScrollViewer; scrolling to the top shows new rows from the first
                            // one.
                            Decorator decor = VisualTreeHelper.GetChild(this.myDataGrid, 0) as Decorator;
                            if (decor != null)
                            {
                                ScrollViewer scrollViewer = decor.Child as ScrollViewer;
                                scrollViewer.ScrollToTop();
                            }
                        }
                    }
                }
                // The overlay is hidden whether or not the file existed or matched the current
                // account.
                this.border_loading.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ShowQueryFaileMessageWindow(string msg_type)
        {
            // The work is queued on the control's Dispatcher, so the dialog and overlay are
            // handled on the UI thread whichever thread calls this.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                try
                {
                    int index = -1;
                    // Codes "-300", "-400" and "0" select DialogWindow messages 14, 15 and 16. Any
                    // other code shows no dialog and only hides the overlay.
                    if (msg_type == "-300")
                    {
                        index = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        index = 15;
                    }
                    else if (msg_type == "0")
                    {
                        index = 16;
                    }
                    if (index > 0)
                    {
                        DialogWindow dialog = new DialogWindow(index, true, "", "");
                        dialog.Owner = Application.Current.MainWindow;
                        if (m_broker_acc != "")
                        {
                            string broker = "";
                            string acc = "";
                            // The broker part is everything before the first '-'. If
                            // Common.dict_broker_id_name has a name for it, that name replaces the
                            // broker code in the prefix, e.g. "B1-123" becomes "Name-123 " ahead
                            // of the dialog text. Otherwise the raw key is used.
                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int index_pos = m_broker_acc.IndexOf('-');
                                broker = m_broker_acc.Substring(0, index_pos);
                                acc = m_broker_acc.Substring(index_pos + 1);
                                // 額外帳號名稱
                                if (Common.dict_broker_id_name.ContainsKey(broker))
                                {
                                    broker = Common.dict_broker_id_name[broker];
                                    dialog.txtBlock1.Text = broker + "-" + acc + " " + dialog.txtBlock1.Text;
                                }
                                else
                                {
                                    dialog.txtBlock1.Text = m_broker_acc + " " + dialog.txtBlock1.Text;
                                }
                            }
                            else
                            {
                                dialog.txtBlock1.Text = m_broker_acc + " " + dialog.txtBlock1.Text;
                            }
                        }
                        // ShowDialog blocks until the dialog is closed, so the overlay is hidden
                        // only after the user dismisses it.
                        dialog.ShowDialog();
                    }
                    this.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        #region 字型大小設定
        /// <summary>
        /// 按鈕內容選單
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cmenu = new ContextMenu();
            try
            {
                // The menu has one item, tagged 2; subitem_Click opens the column settings for
                // that tag.
                MenuItem _subitem = new MenuItem();
                _subitem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                _subitem.Tag = 2;
                _subitem.FontSize = 14;
                _subitem.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image image_sub = new System.Windows.Controls.Image();
                image_sub.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                image_sub.Height = 16;
                image_sub.Width = 16;
                _subitem.Icon = image_sub;
                cmenu.Items.Add(_subitem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cmenu;
        }

        /// <summary>
        /// 點選小項目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem _clickitem = sender as MenuItem;
                // The tag is parsed from the clicked item, and only tag 2 has an action.
                int tag = int.Parse(_clickitem.Tag.ToString());
                if (tag == 2)
                {
                    Point mousepoint = Mouse.GetPosition(_clickitem);
                    Point screenpoint = _clickitem.PointToScreen(mousepoint);
                    ShowSettingWindow(screenpoint);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowSettingWindow(Point point)
        {
            try
            {
                // ColumnSettingWindow is given this control, and ShowDialog blocks until it
                // closes.
                ColumnSettingWindow dialog = new ColumnSettingWindow(this);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
