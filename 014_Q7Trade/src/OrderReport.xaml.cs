/*
 * Order report panel that shows the shared AccountManager.reportDataList in a DataGrid through a
 * date-and-time-sorted, filtered ListCollectionView. Radio buttons set listType, and SetFilter
 * combines it with the selected account into the view's predicate. Framework messages reapply the
 * filter on an account change, refresh the view, or move keyboard focus into the grid. Orders are
 * cancelled by row button, Alt shortcuts or a cancel-all button, all through CancelReport. Column
 * visibility, order and frozen count are saved to app common properties whenever they change and
 * are restored once, on first load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using System.Xml.Serialization;
using System.Printing;

using I4Framework;
using Q7Trader;

using static Q7_Trade.MarketInfo;

namespace Q7_Trade
{
    /// <summary>
    /// OrderReport.xaml 的互動邏輯
    /// </summary>
    public partial class OrderReport : UserControl
    {        
        /// <summary>
        /// Created only on the first Loaded, so it is null until then, which is why the message
        /// handlers check it before use.
        /// </summary>
        ListCollectionView view;
        /// <summary>
        /// Display index of the column last right-clicked. Its initial -1 makes a freeze without a
        /// prior right-click produce a FrozenColumnCount of 0.
        /// </summary>
        int frozenColumnIndex = -1;

        /// <summary>
        /// Holds the Tag of the checked filter radio button. While it is still empty, the predicate
        /// matches no branch and hides every row.
        /// </summary>
        string listType = "";
        /// <summary>
        /// A per-instance message group name, so a focus request can be sent to this control alone
        /// rather than to every OrderReport.
        /// </summary>
        string ucFocusGroup = ""; 

        public OrderReport()
        {
            InitializeComponent();

            GotFocus += OrderReport_GotFocus;
            LostFocus += OrderReport_LostFocus;
            
            KeyUp += OrderReport_KeyUp;
            PreviewKeyDown += OrderReport_PreviewKeyDown;           

            myDataGrid.PreviewKeyDown += myDataGrid_PreviewKeyDown;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

            // Both general groups are delivered to OnFrameworkMessageEx, which dispatches on the
            // group name.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount");
            Func.RegisterMessage(this, "KeyTrader_Report_RefreshData");

            ucFocusGroup = "KeyTrader_Focus" + GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup);
        }

        /// <summary>
        /// Loaded can fire again when the control is re-attached to the visual tree, so each setup
        /// step here is guarded to run once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.reportDataList);
                    // Newest reports come first: the view sorts by Date descending, and rows with
                    // equal dates sort by Time descending.
                    view.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
                    view.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));

                    myDataGrid.ItemsSource = view;
                    // Forces a synchronous layout pass right after the ItemsSource is assigned,
                    // before the column settings are restored below.
                    myDataGrid.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


            // 初始化 右鍵選單 
            if (myDataGrid.ContextMenu == null)
            {
                // The context menu doubles as the first-run flag. Column restore and the filter
                // run only on that first pass, after the view exists, so SetFilter can attach its
                // predicate.
                myDataGrid.ContextMenu = CreateContentMenu();

                RestoreColumnSetting();
                SetFilter();
            }
        }

        private void OrderReport_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }

        private void OrderReport_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        #region [ Key ]

        /// <summary>
        /// Plain Up and Down are swallowed here because PreviewKeyDown has already moved the
        /// selection. With Alt held, WPF reports the letter in SystemKey instead of Key.
        /// Alt+A/S/D/F check the four filter radio buttons, Alt+C runs cancel-all, and Alt+X
        /// cancels the selected row only when its BtnEnable is set.
        /// </summary>
        private void OrderReport_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                        case Key.Down:
                            e.Handled = true;
                            break;
                    }
                }

                if (Keyboard.Modifiers.Equals(ModifierKeys.Alt))
                {
                    switch (e.SystemKey)
                    {
                        case Key.A:
                            radioBtn0.IsChecked = true;
                            break;
                        case Key.S:
                            radioBtn1.IsChecked = true;
                            break;
                        case Key.C:
                            btn_allcancel_Click(btn_allcancel, new RoutedEventArgs());
                            break;
                        case Key.D:
                            radioBtn2.IsChecked = true;
                            break;
                        case Key.F:
                            radioBtn3.IsChecked = true;
                            break;
                        case Key.X:
                            ReportData data = myDataGrid.SelectedItem as ReportData;
                            if (data != null && data.BtnEnable)
                            {
                                string reportID = data.ReportID;
                                CancelReport(reportID);
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This handler on the UserControl tunnels before the grid's own PreviewKeyDown. That lets
        /// it move the selection one row at a time before the grid handler marks the key handled
        /// and blocks the DataGrid's built-in navigation.
        /// </summary>
        private void OrderReport_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        myDataGrid_Navigate(-1);
                        break;
                    case Key.Down:
                        myDataGrid_Navigate(1);
                        break;
                    case Key.Right:
                        break;
                }
            }
        }

        #endregion


        #region [ Message ]

        void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // 委託通知
            if (MsgType == 2)
            {
                int OrderCode = MsgCode;
            }
        }

        /// <summary>
        /// A focus message for this instance is queued at ContextIdle, so it runs after pending
        /// layout and input work. It selects the first row when nothing is selected, then focuses
        /// the grid, and returns early so it never reaches the group switch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == ucFocusGroup)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // Focus後必須將第一筆資料選取
                    if (myDataGrid.SelectedIndex < 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                    }

                    myDataGrid.Focus();
                }));

                return;
            }

            switch (Group.ToString())
            {
                case "KeyTrader_ChangeAccount":
                    // An account switch needs no predicate change, only re-evaluation, because the
                    // predicate reads AccountManager.strSelectedAccount on each call.
                    SetFilter();
                    break;
                case "KeyTrader_Report_RefreshData":
                    if (view != null)
                    {
                        view.Refresh();
                    }
                    break;
            }
        }

        #endregion


        #region [ Private Function ]

        /// <summary>
        /// Replaces the view's predicate and refreshes it. Each row passes only if it matches the
        /// current listType rule and belongs to the selected account. For example, a PartialFill
        /// row with LeavesQty 0 and CumQty 5 shows under "2" but not under "1", and rows of another
        /// account are hidden under every type.
        /// </summary>
        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                view.Filter = new Predicate<object>(
                    item =>
                    {
                        ReportData reportData = item as ReportData;
                        if (reportData != null)
                        {
                            bool isTrue = false;

                            // 全部選項
                            if (listType == "0")
                            {
                                isTrue = true;
                            }

                            // 預約單
                            if (listType == "1")
                            {
                                if (reportData.ExecType == (int)ExecType.New ||
                                    reportData.ExecType == (int)ExecType.PendingNew ||
                                    reportData.ExecType == (int)ExecType.Trade ||
                                    reportData.ExecType == (int)ExecType.PartialFill ||
                                    reportData.ExecType == (int)ExecType.PendingCancel ||
                                    reportData.ExecType == (int)ExecType.PendingReplace)
                                {
                                    if (reportData.LeavesQty > 0)
                                    {
                                        isTrue = true;
                                    }
                                }
                            }

                            // 成交
                            if (listType == "2")
                            {
                                if (reportData.ExecType == (int)ExecType.New ||
                                    reportData.ExecType == (int)ExecType.PendingNew ||
                                    reportData.ExecType == (int)ExecType.Trade ||
                                    reportData.ExecType == (int)ExecType.PartialFill ||
                                    reportData.ExecType == (int)ExecType.PendingCancel ||
                                    reportData.ExecType == (int)ExecType.PendingReplace)
                                {
                                    if (reportData.CumQty > 0)
                                    {
                                        isTrue = true;
                                    }
                                }
                            }

                            // 失敗
                            if (listType == "3")
                            {
                                // List type "3" ignores the quantities and keeps only Rejected,
                                // Expired and PendingReject rows.
                                if (reportData.ExecType == (int)ExecType.Rejected || reportData.ExecType == (int)ExecType.Expired || reportData.ExecType == (int)ExecType.PendingReject)
                                {
                                    isTrue = true;
                                }
                            }

                            // 僅顯示目前選取的帳號
                            if (reportData.Account != AccountManager.strSelectedAccount)
                            {
                                isTrue = false;
                            }

                            return isTrue;
                        }

                        return false;
                    }
                );

                view.Refresh();
            }
        }

        /// <summary>
        /// Cancels through AccountManager.TradeAPI when it exists and logs its return code.
        /// Otherwise it sends the report ID as a Command message to the
        /// "Order.UserControl2.CancelReport" group for another component to handle. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        private void CancelReport(string reportID)
        {
            try
            {
                if (AccountManager.TradeAPI != null)
                {
                    int nCode = AccountManager.TradeAPI.CancelOrder(reportID, "");

                    Func.SystemLogger(Define.LogStatus.TRC, this, "[CancelReport] reportID=" + reportID + " return=" + nCode);
                }
                else
                {
                    Func.SendMessage(this, Define.MessageType.Command, reportID, "Order.UserControl2.CancelReport");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag is taken as the report ID, and a null Tag makes the click
            // do nothing.
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string reportID = btn.Tag.ToString();
                CancelReport(reportID);
            }
        }

        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            // myDataGrid.Items enumerates the filtered, sorted view, so only rows currently
            // passing the filter for the selected account are cancelled, one CancelOrder call per
            // row with BtnEnable set.
            foreach (ReportData data in myDataGrid.Items)
            {
                if (data.BtnEnable)
                {
                    string reportID = data.ReportID;
                    CancelReport(reportID);
                }
            }
        }

        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the double-click handled stops it from bubbling up to the grid and its rows.
            e.Handled = true;
        }

        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // The radio button's Tag becomes listType, which must be one of "0" to "3" for
                // SetFilter to show any rows.
                listType = rb.Tag.ToString();

                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion


        #region[ DataGrid Event ]

        // 避免進入預設的事件
        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Since the control's own PreviewKeyDown has already handled arrow movement, blocking
            // here suppresses every key the grid would otherwise process.
            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by updown rows and clamps it to the grid's range. For example, with
        /// 10 rows and row 9 selected, +1 gives 10, which is clamped back to 9. A selection of -1
        /// is treated as 0 before the step is added.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            if (view.Count <= 0)
                return;

            try
            {
                int nSelected = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                nSelected += updown;

                if (nSelected < 0)
                {
                    nSelected = 0;
                }

                if (nSelected >= myDataGrid.Items.Count)
                {
                    nSelected = myDataGrid.Items.Count - 1;
                }

                myDataGrid.SelectedIndex = nSelected;
                // The layout pass runs before ScrollIntoView, so the newly selected item is
                // brought into view.
                myDataGrid.UpdateLayout();

                if (myDataGrid.SelectedItem != null)
                {
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Any drag-reorder is persisted at once. This also fires while RestoreColumnSetting
            // assigns DisplayIndex values, so a restore saves the settings again.
            SaveColumnSetting();
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header
        /// and remembers that column's display index for a later freeze. A click on neither leaves
        /// the previous index unchanged.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject hitTarget = (DependencyObject)e.OriginalSource;

            //往上找到目前的那個cell
            while (hitTarget != null && ((hitTarget is DataGridCell) == false && (hitTarget is DataGridColumnHeader) == false))
            {
                hitTarget = VisualTreeHelper.GetParent(hitTarget);
            }

            if (hitTarget == null)
            {
                return;
            }

            if (hitTarget is DataGridColumnHeader)
            {
                DataGridColumnHeader dgCol = hitTarget as DataGridColumnHeader;
                frozenColumnIndex = dgCol.DisplayIndex;
            }
            else if (hitTarget is DataGridCell)
            {
                DataGridCell dgCol = hitTarget as DataGridCell;
                frozenColumnIndex = dgCol.Column.DisplayIndex;
            }
        }

        /// <summary>
        /// Relabels menu item 0, which CreateContentMenu created as the freeze toggle, to "Release"
        /// when any column is frozen and to "Freeze" otherwise.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid != null)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                    mi.Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                }
                else
                {
                    MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                    mi.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
                }
            }
        }

        #endregion


        #region [ Context Menu ]

        /// <summary>
        /// The Tag values 1 and 2 are what MenuItem_Click switches on. Item 0 gets its final header
        /// each time the menu opens.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();

            MenuItem item = new MenuItem();                                         // 0
            item.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString();
            item.Tag = 1;
            item.FontSize = 14;
            item.Click += MenuItem_Click;
            menu.Items.Add(item);

            item = new MenuItem();                                                  // 1
            item.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            item.Tag = 2;
            item.FontSize = 14;
            item.Click += MenuItem_Click;
            menu.Items.Add(item);

            return menu;
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                switch (Int32.Parse(item.Tag.ToString()))
                {
                    case 1:
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        // When columns are already frozen, the index was reset to -1, so the count
                        // becomes 0 and unfreezes. Otherwise it freezes every column up to and
                        // including the right-clicked one, so display index 2 gives a count of 3.
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;

                        // Unlike the visibility and order keys, this key has no Tag suffix.
                        Func.SetAppCommonProperty("KeyTrader.OrderReport.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case 2:
                        ShowSettingWindow();
                        break;
                    case 3:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column dialog modally. Only on OK does it copy each visibility flag from the
        /// static ColumnSettingWindow.colDatas onto the text column whose header text equals the
        /// entry's Name, and then save. Template columns are left as they are.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow setWin = new ColumnSettingWindow(myDataGrid);
                setWin.ShowDialog();

                if (setWin.DialogResult.HasValue && setWin.DialogResult.Value)
                {
                    foreach (object obj in myDataGrid.Columns)
                    {
                        DataGridTextColumn dgText = obj as DataGridTextColumn;
                        if (dgText != null)
                        {
                            foreach (var col in ColumnSettingWindow.colDatas)
                            {
                                if (dgText.Header.ToString() == col.Name)
                                {
                                    dgText.Visibility = col.Check ? Visibility.Visible : Visibility.Collapsed;

                                    break;
                                }
                            }
                        }
                    }

                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes two comma lists in Columns collection order: a 1 or 0 per column for visibility,
        /// and each column's DisplayIndex. For example, with three columns where the second is
        /// hidden and the first was dragged to the end, it writes "1,0,1" and "2,0,1". The Tag
        /// suffix keeps instances with different Tags apart.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();

                foreach (object obj in myDataGrid.Columns)
                {
                    DataGridTextColumn dgText = obj as DataGridTextColumn;
                    if (dgText != null)
                    {
                        visibleList.Add((dgText.Visibility == Visibility.Visible) ? 1 : 0);
                        indexList.Add(dgText.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dgTmpl = obj as DataGridTemplateColumn;
                        if (dgTmpl != null)
                        {
                            visibleList.Add((dgTmpl.Visibility == Visibility.Visible) ? 1 : 0);
                            indexList.Add(dgTmpl.DisplayIndex);
                        }
                    }
                }

                string key = (this.Tag == null || this.Tag.ToString() == "") ? "" : ("." + this.Tag.ToString());

                Func.SetAppCommonProperty("KeyTrader.OrderReport.ColumnVisible" + key, String.Join(",", visibleList.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.OrderReport.ColumnIndex" + key, String.Join(",", indexList.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RestoreColumnSetting()
        {
            try
            {
                // Freeze Column
                string frozenColumn = Func.GetAppCommonProperty("KeyTrader.OrderReport.FrozenColumn", "").ToString();
                if (frozenColumn != "")
                {
                    // The frozen count is applied before columns are hidden or reordered.
                    myDataGrid.FrozenColumnCount = Convert.ToInt16(frozenColumn);
                }

                // Read with the Tag suffix that SaveColumnSetting appends.
                string key = (this.Tag == null || this.Tag.ToString() == "") ? "" : ("." + this.Tag.ToString());
                string visibleList = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnVisible" + key, "").ToString();
                string indexList = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnIndex" + key, "").ToString();


                if (visibleList != "")
                {
                    string[] visibles = visibleList.Split(',');
                    List<string> set = new List<string>(visibles);

                    // When the grid has more columns than were saved, each extra column is added
                    // hidden and placed after the saved ones. For example, with 5 saved entries
                    // and 7 columns, "0" is appended twice to the visibility list, and ",5,6" is
                    // appended to the index list.
                    if (set.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - visibles.Length; i++)
                        {
                            set.Add("0");
                            indexList += "," + (visibles.Length - 1 + i);
                        }
                    }

                    foreach (object obj in myDataGrid.Columns)
                    {
                        DataGridTextColumn dgText = obj as DataGridTextColumn;
                        if (dgText != null)
                        {
                            // The column's position in the Columns collection selects its entry,
                            // matching the order SaveColumnSetting wrote.
                            int colIdx = myDataGrid.Columns.IndexOf(dgText);

                            if (set.Count > colIdx)
                            {
                                if (set[colIdx] == "0")
                                {
                                    dgText.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dgText.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn dgTmpl = obj as DataGridTemplateColumn;
                            if (dgTmpl != null)
                            {                                
                                int colIdx = myDataGrid.Columns.IndexOf(dgTmpl);

                                if (set.Count > colIdx)
                                {
                                    dgTmpl.Visibility = (set[colIdx] == "0") ? Visibility.Collapsed : Visibility.Visible;
                                }
                            }
                        }
                    }

                }

                // 還原column順序
                if (indexList != "")
                {
                    // Inverts the saved list so that reIdx maps each display slot to a column
                    // position. Slots are then assigned in ascending order, so each placement only
                    // shifts columns not yet placed. For example, "2,0,1" gives reIdx {1,2,0},
                    // which puts column 1 first, column 2 second and column 0 last.
                    string[] idx = indexList.Split(',');
                    int[] reIdx = new int[idx.Length];
                    for (int i = 0; i < idx.Length; i++)
                    {
                        reIdx[int.Parse(idx[i])] = i;
                    } 

                    for (int i = 0; i < reIdx.Length; i++)
                    {
                        myDataGrid.Columns[reIdx[i]].DisplayIndex = i;
                    }
                }                

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        

        #endregion




    }
}
