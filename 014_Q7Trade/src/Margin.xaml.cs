/*
 * A WPF user control that lists margin rows from AccountManager.marginDataList in a DataGrid,
 * sorted by LoginID and filtered to the currently selected account. On first load it wraps the
 * list in a ListCollectionView, attaches a two-item context menu, restores the saved freeze count,
 * column visibility and column order, and applies the account filter. Framework messages either
 * re-run the filter after an account change or refresh the view after a data change. A right-click
 * records which column display index was hit, and the freeze menu item uses that index. Reordering
 * columns or confirming the column settings dialog saves visibility and order under keys suffixed
 * by the control's Tag.
 */
using System;
using I4Framework;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Q7_Trade
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Q7Trader;

    /// <summary>
    /// Interaction logic for Margin.xaml
    /// </summary>
    public partial class Margin : UserControl
    {
        /// <summary>
        /// Created once in UserControl_Loaded and null until then, so SetFilter and the refresh
        /// message do nothing before the first load.
        /// </summary>
        private ListCollectionView view;

        /// <summary>
        /// Display index of the column last right-clicked, or -1 for none; freezing sets
        /// FrozenColumnCount to this value plus one, so -1 gives 0 frozen columns.
        /// </summary>
        private int frozenColumnIndex = -1;

        public Margin()
        {
            this.InitializeComponent();

            // 컨트롤이 포커스 되었을때 
            GotFocus += new RoutedEventHandler(Margin_GotFocus);
            LostFocus += new RoutedEventHandler(Margin_LostFocus);

            // 그리드 컬럼 순서가 변경되면 발생하는 이벤트
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

            // 컨텍스트 메뉴를 띄우기 위한 그리드의 셀 우측버튼 클릭 이벤트
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;

            // 컨텍스트 메뉴가 Open처리 될 때 발생하는 이벤트
            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

            // 메시지를 받기 위해 선언
            // 메인윈도우에서 넘어온 메시지를 수신하기 위해 선언합니다.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            // OnFrameworkMessageEx tells these two registrations apart by comparing the group text
            // against these exact names.
            Func.RegisterMessage(this, "KeyTrader_Margin_RefreshData", false);
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the control re-enters the visual tree, so the view
                // and its sort are built only on the first pass.
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.marginDataList);
                    view.SortDescriptions.Add(new SortDescription("LoginID", ListSortDirection.Ascending));
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the context menu setup below still
                // runs even if the view could not be built.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            //이미 컨텍스트 메뉴가 만들어진 경우는 다시 만들어줄 필요가 없으므로
            if (myDataGrid.ContextMenu == null)
            {
                //그리드에 컨텍스트 메뉴를 만들어서 할당해줌
                myDataGrid.ContextMenu = CreateContentMenu();

                // Restore and filter run inside the context-menu null check, so they happen once.
                // SetFilter must come after the view exists, otherwise it silently does nothing.
                RestoreColumnSetting();

                SetFilter();
            }

            
        }

        private void Margin_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus border brush comes from a resource; with "as", a resource that is not a
            // SolidColorBrush leaves the brush null.
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }

        private void Margin_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// 프레임웍에서 어플리케이션으로 보내온 메시지를 받는 이벤트
        /// </summary>
        /// <param name="sender">발생지</param>
        /// <param name="MsgType">메시지 타입</param>
        /// <param name="MsgData">메시지 데이터</param>
        /// <param name="Group">그룹 명</param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Any group other than the two registered names is ignored.
            if (Group.ToString() == "KeyTrader_ChangeAccount")
            {
                SetFilter(); // 계좌가 변경되면 데이터 필터 실행
            }
            else if (Group.ToString() == "KeyTrader_Margin_RefreshData")
            {
                if (view != null)
                {
                    // Refresh re-applies the current filter and LoginID sort to the list's present
                    // contents.
                    view.Refresh(); // 데이터가 변경되면 리프레쉬
                }
            }

        }

        private void SetFilter()
        {
            if (view != null)
            {
                // The lambda reads AccountManager.strSelectedAccount on every evaluation, so a
                // later Refresh picks up a newly selected account. Items that are not MarginData
                // are always hidden.
                view.Filter = item =>
                {
                    MarginData md = item as MarginData;

                    if (md != null && AccountManager.strSelectedAccount == md.Account)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                };
                // Setting Filter alone does not guarantee rows already shown are re-checked, so an
                // explicit Refresh re-evaluates them now.
                view.Refresh();
            }
        }

        #region Column Controller 이벤트 처리

        /// <summary>
        /// 그리드의 컬럼 순서가 변경되었을 때
        /// </summary>
        /// <param name="sender">발생지</param>
        /// <param name="e">이벤트 정보</param>
        void myDataGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            // Every DisplayIndex change is saved, including those made by RestoreColumnSetting
            // while it reapplies the stored order.
            SaveColumnSetting();
        }

        /// <summary>
        /// 그리드의 우측 마우스버튼 업 이벤트
        /// </summary>
        void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element under the mouse, such as a TextBlock inside
            // a cell, so the loop below climbs to the owning cell or header.
            DependencyObject obj = (DependencyObject)e.OriginalSource;
            
            // 마우스 버튼이 발생한 곳이 셀이거나, 혹은 컬럼 해더일 경우까지 부모를 타고 찾아 올라간다.
            while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            // A click outside any cell or header leaves frozenColumnIndex unchanged, so a later
            // freeze uses the earlier click.
            if (obj == null) return;

            // 현재 클릭한 곳의 컬럼 위치를 기억함. (View에서 변경될 수 있는 부분이기 때문에)
            // 이 위치 값으로 컬럼을 고정 시킨다.
            if (obj is DataGridColumnHeader)
            {
                DataGridColumnHeader dch = obj as DataGridColumnHeader;
                // The display index is stored rather than the collection index because
                // FrozenColumnCount counts columns in on-screen order.
                this.frozenColumnIndex = dch.DisplayIndex;
            }
            else if (obj is DataGridCell)
            {
                DataGridCell cell = obj as DataGridCell;
                this.frozenColumnIndex = cell.Column.DisplayIndex;
            }
        }

        /// <summary>
        /// 그리드에 컨텍스트 메뉴가 Open 되기 직전에 발생하는 이벤트
        /// </summary>
        /// <param name="sender">발생지</param>
        /// <param name="e">이벤트 정보</param>
        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // 고정된 컬럼의 수가 0보다 크면
                if (this.myDataGrid.FrozenColumnCount > 0)
                {
                    // 고정 해제를 하는 메뉴로 설정함
                    MenuItem menuItem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
                    // Items[0] is the freeze item, added first in CreateContentMenu; its label
                    // switches between release and freeze to match the current state just before
                    // the menu shows.
                    menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                }
                else
                {
                    // 컬럼을 고정하는 메뉴로 설정함
                    MenuItem menuItem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
                    menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString(); 
                }
            }
        }

        /// <summary>
        /// 컨텍스트 메뉴를 생성함
        /// </summary>
        /// <returns>컨텍스트 메뉴 객체</returns>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();

            // 컬럼 고정/풀기
            MenuItem menuItem = new MenuItem();
            // The empty default label is replaced in myDataGrid_ContextMenuOpening before the menu
            // is displayed.
            menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString(); 
            // MenuItem_Click reads the Tag to choose its action: 1 toggles freezing and 2 opens
            // the column settings dialog.
            menuItem.Tag = 1;
            menuItem.FontSize = 14;
            menuItem.Click += MenuItem_Click;
            menu.Items.Add(menuItem);

            // 컬럼 설정
            menuItem = new MenuItem();
            menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            menuItem.Tag = 2;
            menuItem.FontSize = 14;
            menuItem.Click += MenuItem_Click;
            menu.Items.Add(menuItem);

            return menu;
        }

        /// <summary>
        /// 메뉴 선택시 발생하는 이벤트
        /// </summary>
        /// <param name="sender">발생지</param>
        /// <param name="e">이벤트 정보</param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;

                switch (Int32.Parse(menuItem.Tag.ToString()))
                {
                    case 1: //Column Freeze/Unfreeze
                        // Toggle: if columns are already frozen, the index resets to -1 so the
                        // count becomes 0. Otherwise the count is index + 1. Example:
                        // right-clicking display index 1 freezes 2 columns; a second click of the
                        // item unfreezes them.
                        if (this.myDataGrid.FrozenColumnCount > 0)
                        {
                            this.frozenColumnIndex = -1;
                        }
                        this.myDataGrid.FrozenColumnCount = this.frozenColumnIndex + 1;
                        // The freeze key has no Tag suffix, unlike the visibility and order keys,
                        // so every instance reads the same stored count.
                        Func.SetAppCommonProperty("KeyTrader.Margin.FrozenColumn", this.myDataGrid.FrozenColumnCount.ToString());

                        break;
                    case 2: // Column Setting
                        this.ShowSettingWindow();
                        break;
                    case 3: // Column Default
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 컬럼 팝업 윈도우를 화면에 나타내게 함
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow settingWindow = new ColumnSettingWindow(this.myDataGrid);
                // ShowDialog blocks until the window closes, so DialogResult is already set when
                // checked below.
                settingWindow.ShowDialog();

                // A cancelled or closed dialog leaves DialogResult false or null, and then nothing
                // is applied or saved.
                if (settingWindow.DialogResult.HasValue && settingWindow.DialogResult.Value)
                {
                    //데이터그리드는 초기화하고 팝업창의 컬럼 체크내용을 데이터그리드에 다시 할당함
                    foreach (object o in this.myDataGrid.Columns)
                    {
                        // 체크 박스 칼럼은 순서 변경불가.
                        DataGridTextColumn column = o as DataGridTextColumn;
                        if (column != null)
                        {
                            // Columns are matched to the static ColumnSettingWindow.colDatas by
                            // header text, and the first match wins. A text column with no match
                            // keeps its visibility, and template columns are not touched here.
                            foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                            {
                                if (column.Header.ToString() == colData.Name)
                                {
                                    column.Visibility = colData.Check ? System.Windows.Visibility.Visible
                                                                             : System.Windows.Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }

                    // Saves the new visibility together with the current order so the next load
                    // restores both.
                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 그리드의 항목의 순서와 항목의 표현여부를 앱스레지로 저장함
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                // Two parallel lists in Columns collection order rather than display order: a 1/0
                // visibility flag and the column's display index. Columns that are neither text
                // nor template columns are skipped, so the lists can be shorter than
                // Columns.Count.
                List<Int32> visibleColumn = new List<Int32>();
                List<Int32> orderColumn = new List<Int32>();

                //그리드를 루프돌면서 컬럼의 순서대로 앱스 레지에 다시 쓰고 저장함
                //컬럼 순서와 컬럼 표시여부는 ,로 구분함
                foreach (object o in this.myDataGrid.Columns)
                {
                    // 체크 박스 칼럼은 순서 변경불가.
                    DataGridTextColumn column = o as DataGridTextColumn;
                    if (column != null)
                    {
                        visibleColumn.Add(column.Visibility == Visibility.Visible ? 1 : 0);
                        // Example: three columns where the third was dragged to the front store
                        // the order "1,2,0".
                        orderColumn.Add(column.DisplayIndex);
                        continue;
                    }

                    DataGridTemplateColumn templateColumn = o as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        visibleColumn.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                        orderColumn.Add(templateColumn.DisplayIndex);
                        continue;
                    }
                }

                //앱스 레지에 저장
                string compType = this.Tag != null && this.Tag.ToString() != "" ? "." + this.Tag.ToString() : ""; //XAML과 Child XAML 구분을 위.
                // The Tag suffix keeps separate layouts for separately tagged instances; for
                // example, Tag "Sub" writes "KeyTrader.Margin.ColumnVisible.Sub". An empty or null
                // Tag uses the bare key.
                Func.SetAppCommonProperty("KeyTrader.Margin.ColumnVisible" + compType, string.Join(",", visibleColumn.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.Margin.ColumnIndex" + compType, string.Join(",", orderColumn.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 앱스레지에 저장되어 있던 내용을 읽어 들여서 저정상태의 컬럼 구성을 복원함
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                //1. 고정 컬럼 셋팅
                string frozenColumnCount = Func.GetAppCommonProperty("KeyTrader.Margin.FrozenColumn", "").ToString();

                if (frozenColumnCount != "")
                {
                    // A stored value that is not a number makes Convert.ToInt16 throw, and the
                    // catch then skips the whole visibility and order restore.
                    this.myDataGrid.FrozenColumnCount = Convert.ToInt16(frozenColumnCount);
                }

                string compType = this.Tag != null && this.Tag.ToString() != "" ? "." + this.Tag.ToString() : ""; //XAML과 Child XAML 구분을 위.
                string strVisibility = Func.GetAppCommonProperty("KeyTrader.Margin.ColumnVisible" + compType, "").ToString();
                string strColumnIndex = Func.GetAppCommonProperty("KeyTrader.Margin.ColumnIndex" + compType, "").ToString();

                // 앱스레지에서 읽은 컬럼 수보다 현재 그리드에 있는 컬럼의 수가 큰 경우에는 조정해 줌.
                if (strVisibility != "")
                {
                    string[] tempVisibility = strVisibility.Split(',');
                    List<string> lstVisibility = new List<string>(tempVisibility);
                    // When the grid has more columns than were saved, each extra column gets
                    // visibility "0" (hidden) and a display index continuing after the stored
                    // ones. Example: 3 stored entries and 5 columns add "0","0" and append ",3,4"
                    // to the order string.
                    if (lstVisibility.Count < this.myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= this.myDataGrid.Columns.Count - tempVisibility.Length; i++ )
                        {
                            lstVisibility.Add("0");
                            strColumnIndex += ("," + (tempVisibility.Length - 1 + i).ToString());
                        }
                    }


                    foreach (object o in this.myDataGrid.Columns)
                    {
                        // 체크 박스 칼럼은 순서 변경불가.
                        DataGridTextColumn column = o as DataGridTextColumn;
                        if (column != null)
                        {
                            // IndexOf gives the collection position, which matches the order in
                            // which SaveColumnSetting wrote the entries.
                            int colIndex = this.myDataGrid.Columns.IndexOf(column);
                            // Entries missing from the stored list leave the column's visibility
                            // as declared.
                            if (lstVisibility.Count > colIndex)
                            {
                                if (lstVisibility[colIndex] == "0")
                                {
                                    column.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                            continue;
                        }

                            DataGridTemplateColumn templateColumn = o as DataGridTemplateColumn;
                            if (templateColumn != null)
                            {
                                int colIndex = this.myDataGrid.Columns.IndexOf(templateColumn);
                                if (lstVisibility.Count > colIndex)
                                {
                                    // Template columns use the same rule as text columns: "0"
                                    // collapses the column and any other value shows it.
                                    templateColumn.Visibility = lstVisibility[colIndex] == "0" ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                                }
                                continue;
                            }
                    }
                }

                if (strColumnIndex != "")
                {
                    // Entry i of the stored string is the display index of collection column i.
                    string[] arrayColumnDisplayIndex = strColumnIndex.Split(',');

                    //?정???순?????해?순?? 변?????기 ???? ?단???? ?????理?
                    int[] temp = new int[arrayColumnDisplayIndex.Length];

                    for (int i = 0; i < arrayColumnDisplayIndex.Length; i++)
                    {
                        // Inverts that mapping so temp[displayIndex] holds the collection index.
                        // Example: "1,2,0" gives temp = [2,0,1]. An entry that is out of range or
                        // not a number throws, and the order is then left partly applied.
                        temp[int.Parse(arrayColumnDisplayIndex[i])] = i;
                    }

                    //?????? ?서???스?? ?이?단?????인?스?? ?????여 ?순?理?
                    for (int colDisplayIndex = 0; colDisplayIndex < temp.Length; colDisplayIndex++)
                    {
                        // Positions are assigned from 0 upward. Moving a column to position k only
                        // shifts columns at k or later, so lower positions already set stay put.
                        // Example: with temp [2,0,1], columns 2, 0 and 1 end up at display
                        // positions 0, 1 and 2.
                        this.myDataGrid.Columns[temp[colDisplayIndex]].DisplayIndex = colDisplayIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
