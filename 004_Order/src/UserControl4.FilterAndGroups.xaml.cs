/*
 * Drives the filter popup, grouping bar and header lists of a position grid (myDataGrid).
 * filter_type picks which of three filter lists (symbol, broker account, currency) the popup
 * edits. Each list has a _temp copy that Cancel restores from and OK clears. OK then restyles the
 * matching column header and calls SetFilter(null) and PositionDataSumChange(). Grouping rebuilds
 * the GroupDescriptions of the shared view and writes a "（a > b）" caption to txt_group.
 * SetRTDToList and SetRTDMap each append 56 entries to RTDHeader and RTDList, and the same index
 * in both lists refers to the same position field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using I4Framework;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region 产品过滤按钮——PositionFilter1
        /// <summary>
        /// Commits the popup selection for the current filter_type. It drops that type's _temp
        /// snapshot, so a later Cancel has nothing of this round to restore. The column header gets
        /// the "…Style2" look when its list has entries and the plain look when it is empty, so the
        /// header shows whether a filter is active. The Clear Filter button and the grid refresh
        /// then run whatever filter_type is, even an unrecognised one.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup closes first, so it is already shut even if a later step throws and
                // lands in the catch.
                floatingFilter.IsOpen = false;
                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        // In the "Dark" theme each style key is swapped for its "_white" variant.
                        // For example, a dark theme with an active symbol filter ends up with
                        // "ProductColumnHeaderStyle2_white".
                        var style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        // The product column is addressed by fixed index 4 and the account column
                        // by index 3, so reordering the grid's columns means changing these
                        // indexes.
                        this.myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        var style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[4].HeaderStyle = style;
                    }


                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        var style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        this.myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        var style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[3].HeaderStyle = style;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        // The currency column has no fixed index here. It is found as the first
                        // DataGridTextColumn whose header text equals the "PositionReport.k42"
                        // resource, the same key SetRTDToList uses for the currency header. The
                        // loop stops at the first match.
                        foreach (var item in myDataGrid.Columns)
                        {
                            var temp = item as DataGridTextColumn;
                            if (temp != null)
                            {
                                if (temp.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    var style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                    if (Common.AppExtendedResources == "Dark")
                                    {
                                        style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                    }
                                    temp.HeaderStyle = style;
                                    break;
                                }
                            }
                        }

                    }
                    else
                    {

                        foreach (var item in myDataGrid.Columns)
                        {
                            var temp = item as DataGridTextColumn;
                            if (temp != null)
                            {
                                if (temp.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    var style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                    if (Common.AppExtendedResources == "Dark")
                                    {
                                        style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                    }
                                    temp.HeaderStyle = style;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The Clear Filter button stays visible while any of the three lists is non-empty,
                // not just the one edited now.
                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = System.Windows.Visibility.Visible;
                }


                // Runs only after the lists and header styles are settled, so the filter and the
                // sums both see the committed selection.
                SetFilter(null);
                PositionDataSumChange();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// "Select all" for the popup's check boxes. When checked, it ticks every item and adds
        /// each item's Tag text to the list for filter_type. When unchecked, it empties that list
        /// and unticks every item. The list changes at once, before OK; Cancel undoes them from the
        /// _temp copy.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    // Each child of stackPanel_product is expected to be a StackPanel whose first
                    // child is the item's CheckBox. A child of another type makes the foreach cast
                    // throw, and the catch then logs the error and stops the loop part-way.
                    foreach (StackPanel child in this.stackPanel_product.Children)
                    {
                        var temp = child.Children[0] as CheckBox;
                        if (temp != null)
                        {
                            // Setting IsChecked in code raises Checked/Unchecked but not Click, so
                            // per-item Click handlers do not run. That is why the list is updated
                            // directly below.
                            temp.IsChecked = true;
                            string str = temp.Tag.ToString();
                            // The list for the current filter type is filled here.
                            if (filter_type == "product")
                            {
                                // The Contains check keeps the list free of duplicates when some
                                // items were already selected before "select all".
                                if (!list_filter_symbol.Contains(str))
                                {
                                    list_filter_symbol.Add(str);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(str))
                                {
                                    list_filter_brokerAcc.Add(str);
                                }
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(str))
                                {
                                    list_filter_currency.Add(str);
                                }
                            }
                        }

                    }

                }
                else
                {
                    // Only the list for the current filter_type is emptied. The other two filters
                    // keep their selections.
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }

                    // Rows whose first child is not a CheckBox are skipped by the null check
                    // rather than failing.
                    foreach (StackPanel child in this.stackPanel_product.Children)
                    {
                        var temp = child.Children[0] as CheckBox;
                        if (temp != null)
                        {
                            temp.IsChecked = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Discards the popup edits. It replaces the current type's list with the contents of its
        /// _temp snapshot, element by element. Header styles, the Clear Filter button and the grid
        /// filter are left as they were, and the snapshot itself is kept.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear comes before copying, so items added during the session are dropped and
                // not merged. An empty snapshot leaves the list empty.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (var item in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(item);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var item in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(item);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (var item in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(item);
                    }
                }
                // The popup is closed only after the restore, so a failure while copying leaves it
                // open and the error is logged.
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Records an expander's open state in IsExpandConverter.dict under the expander's Tag
        /// text. An expander without a Tag is not recorded.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expand = sender as Expander;
            if (expand.Tag != null)
            {
                string key = expand.Tag.ToString();
                // The indexer adds the key on first use and overwrites it afterwards, so each Tag
                // keeps only its latest state.
                IsExpandConverter.dict[key] = true;
            }
        }

        /// <summary>
        /// Counterpart of Expander_Expanded: stores false under the same Tag key, so one group's
        /// key flips between true and false as it is toggled.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expand = sender as Expander;
            if (expand.Tag != null)
            {
                string key = expand.Tag.ToString();
                IsExpandConverter.dict[key] = false;
            }
        }

        #region 持仓报表分组

        /// <summary>
        /// Groups the view by the property names in list and shows grouplist as the caption. The
        /// two lists are independent: list drives the grouping, grouplist only the caption and
        /// group_list. For example, list ["Exchange","ProductType","LeftDayString"] with grouplist
        /// ["Exchange","ProductType","LeftDay"] groups on three levels and shows "（Exchange &gt;
        /// ProductType &gt; LeftDay）".
        /// </summary>
        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                // With no view yet, nothing changes, including txt_group and group_list.
                if (view == null)
                {
                    return;
                }
                // Existing descriptions are cleared first, so each call replaces the grouping
                // instead of nesting under it. Order in list is the nesting order, outermost
                // first.
                view.GroupDescriptions.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }
                // group_list is rebuilt from grouplist on every call, so it always mirrors the
                // last caption.
                group_list.Clear();
                // An empty grouplist shows the "TradeReport.k43" text instead of a bracketed path,
                // even if list still added groups.
                if (grouplist.Count == 0)
                {
                    txt_group.Text = Func.GetResource("TradeReport.k43").ToString();
                }
                else
                {
                    // The GroupStyle is added only when the grid has none, so repeated calls do
                    // not stack one style per call. If the "groupItemStyleSelector" resource is
                    // missing, FindResource throws and the catch logs it, with the grouping
                    // already applied.
                    if (myDataGrid.GroupStyle.Count == 0)
                    {
                        GroupStyle gs = new GroupStyle();
                        gs.ContainerStyleSelector = FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
                        myDataGrid.GroupStyle.Add(gs);
                    }
                    // The caption uses full-width brackets, with " > " between levels. Two labels
                    // "A" and "B" give "（A > B）".
                    txt_group.Text = "（";
                    for (int i = 0; i < grouplist.Count; i++)
                    {
                        if (i > 0)
                        {
                            txt_group.Text += " > ";
                        }
                        txt_group.Text += grouplist[i];
                        group_list.Add(grouplist[i]);
                    }
                    txt_group.Text += "）";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only when the grid is grouped and the scroll moved horizontally. Vertical-only
        /// scrolls report a HorizontalChange of 0 and are ignored.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            // HorizontalOffset is the absolute offset, not the change, so margins are set and not
            // added to. Scrolling back to 0 returns the buttons to Margin 0.
            if (dataGrid.IsGrouping && e.HorizontalChange != 0)
                TraverseVisualTree(dataGrid, e.HorizontalOffset);
        }
        /// <summary>
        /// Depth-first walk of the visual tree below reference. It gives every ToggleButton found a
        /// left margin equal to offset, e.g. offset 120 gives Thickness(120,0,0,0). The toggle then
        /// moves right by as much as the grid content moved left.
        /// </summary>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            var count = VisualTreeHelper.GetChildrenCount(reference);
            if (count == 0) return;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(reference, i);
                // CheckBox derives from ToggleButton, so it is excluded explicitly and only other
                // toggle buttons are shifted.
                if (child is System.Windows.Controls.Primitives.ToggleButton)
                {
                    if (!(child is System.Windows.Controls.CheckBox))
                    {
                        var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)child;
                        // The walk does not descend into a ToggleButton's children. Only the
                        // outermost toggle buttons on each branch are moved.
                        toggleButton.Margin = new Thickness(offset, 0, 0, 0);
                    }
                }
                else
                {
                    // Every element that is not a ToggleButton is searched further. An element
                    // with no children returns at once on the count check.
                    TraverseVisualTree(child, offset);
                }
            }
        }
        /// <summary>
        /// Groups by account, then product type. The first caption label is the localized
        /// "PositionReport.k03" text and the second is the literal "ProductType".
        /// </summary>
        private void btn_group1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // pagingsource holds the bound property names and tempsource the caption labels.
                // They have the same length so each level has a label.
                List<string> pagingsource = new List<string>();
                pagingsource.Add("ShowAccount");
                pagingsource.Add("ProductType");

                List<string> tempsource = new List<string>();
                tempsource.Add(Func.GetResource("PositionReport.k03").ToString());
                tempsource.Add("ProductType");

                SetGroup(pagingsource, tempsource);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Groups on three levels: exchange, product type, and LeftDayString.
        /// </summary>
        private void btn_group2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> pagingsource = new List<string>();
                pagingsource.Add("Exchange");
                pagingsource.Add("ProductType");
                pagingsource.Add("LeftDayString");

                List<string> tempsource = new List<string>();
                tempsource.Add("Exchange");
                tempsource.Add("ProductType");
                // The caption says "LeftDay" while the grouping property is "LeftDayString". Only
                // the first list decides what rows are grouped by.
                tempsource.Add("LeftDay");

                SetGroup(pagingsource, tempsource);


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_group3_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes the view's grouping. txt_group, group_list and the GroupStyle added by SetGroup
        /// are left unchanged.
        /// </summary>
        private void btn_group_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (view != null)
                {
                    // With no view there is nothing to clear, and the handler does nothing.
                    view.GroupDescriptions.Clear();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Stores the chosen currency in Common.MarginCurreccy, which is shared beyond this
        /// control, then recomputes the sums. Clearing the selection stores "" and still triggers
        /// PositionDataSumChange().
        /// </summary>
        private void Cbx_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Cbx_Currency.SelectedItem != null)
                {
                    var temp = Cbx_Currency.SelectedItem.ToString();
                    if (temp != null)
                    {
                        // The selected item is stored as its ToString() text, so the combo's items
                        // must produce the currency code that way.
                        Common.MarginCurreccy = temp.ToString();
                    }
                    else
                    {
                        Common.MarginCurreccy = "";
                    }

                    PositionDataSumChange();
                }
                else
                {
                    // This branch covers a selection cleared to nothing, e.g. when the combo's
                    // items are replaced.
                    Common.MarginCurreccy = "";
                    PositionDataSumChange();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the position assemble settings for m_broker_acc as a modal dialog. ShowDialog
        /// blocks this handler until the window closes.
        /// </summary>
        private void Btn_assemble_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionAssembleSettingWindow window = new PositionAssembleSettingWindow(m_broker_acc);
                // Window.GetWindow returns null when the control is not hosted in a Window. The
                // application's main window then becomes the owner, so the dialog still has a
                // parent to center on and stay above.
                Window ownerWindow = Window.GetWindow(this);
                if (ownerWindow == null)
                {
                    window.Owner = System.Windows.Application.Current.MainWindow;
                }
                else
                {
                    window.Owner = ownerWindow;
                }
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills RTDHeader with 56 localized column captions. Each Func.GetResource call takes a
        /// resource key and a fallback text, and the fallback is used when the key gives no text.
        /// Entries are appended without clearing first, so a second call adds another 56. An
        /// exception ends filling part-way, and the empty catch hides it.
        /// </summary>
        private void SetRTDToList()
        {
            try
            {
                //投资者
                string strAccountName = Func.GetResource("PositionReport.k03", "投资者").ToString();
                //合约
                string strSymbol = Func.GetResource("PositionReport.k04", "合约").ToString();
                //多仓
                string strSumLongQty = Func.GetResource("PositionReport.k06", "多仓").ToString();
                //空仓
                string strSumShortQty = Func.GetResource("PositionReport.k07", "空仓").ToString();
                //今多
                string strTodayLongQty = Func.GetResource("PositionReport.k081", "今多").ToString();
                //今空
                string strTodayShortQty = Func.GetResource("PositionReport.k082", "今空").ToString();
                //昨多
                string strYdLongQty = Func.GetResource("PositionReport.k091", "昨多").ToString();
                //昨空
                string strYdShortQty = Func.GetResource("PositionReport.k092", "昨空").ToString();
                //市值
                string strMarketPrice = Func.GetResource("PositionReport.k12", "市值").ToString();
                //持仓成本
                string strPositionCost = Func.GetResource("PositionReport.k13", "持仓成本").ToString();
                //加权均价
                string strAvgPrice = Func.GetResource("PositionReport.k14", "均价").ToString();
                //逐笔浮动盈亏
                string strFloatProfitByTrade = Func.GetResource("PositionReport.k15", "逐笔浮动盈亏").ToString();
                //占用保证金
                string strUsedMargin = Func.GetResource("PositionReport.k30", "占用保证金").ToString();
                //手续费
                string strCommission = Func.GetResource("PositionReport.k31", "手续费").ToString();
                //多仓均价
                string strLongAvgPrice = Func.GetResource("PositionReport.k39", "多仓均价").ToString();
                //空仓均价
                string strShortAvgPrice = Func.GetResource("PositionReport.k40", "空仓均价").ToString();
                //逐日浮动盈亏
                string strFloatProfitByDate = Func.GetResource("PositionReport.k41", "逐日浮动盈亏").ToString();
                //币种
                string strCurrencyToSystem = Func.GetResource("PositionReport.k42", "币别").ToString();
                //多仓冻结
                string strLongFrozen = Func.GetResource("PositionReport.k47", "多仓冻结").ToString();
                //空仓冻结
                string strShortFrozen = Func.GetResource("PositionReport.k48", "空仓冻结").ToString();
                //多仓开仓冻结金额
                string strLongFrozenAmount = Func.GetResource("PositionReport.k49", "多头开仓冻结金额").ToString();
                //空仓开仓冻结金额
                string strShortFrozenAmount = Func.GetResource("PositionReport.k50", "空头开仓冻结金额").ToString();
                //开仓量
                string strOpenVolume = Func.GetResource("PositionReport.k51", "开仓量").ToString();
                //平仓量
                string strCloseVolume = Func.GetResource("PositionReport.k52", "平仓量").ToString();
                //开仓金额
                string strOpenAmount = Func.GetResource("PositionReport.k53", "今日开仓金额").ToString();
                //平仓金额
                string strCloseAmount = Func.GetResource("PositionReport.k54", "今日平仓金额").ToString();
                //开仓成本
                string strOpenCost = Func.GetResource("PositionReport.k55", "开仓成本").ToString();
                //逐日盯市平仓盈亏
                string strCloseProfitByDate = Func.GetResource("PositionReport.k56", "逐日盯市平仓盈亏").ToString();
                //逐笔对冲平仓盈亏
                string strCloseProfitByTrade = Func.GetResource("PositionReport.k57", "逐笔对冲平仓盈亏").ToString();
                //上次占用保证金
                string strPreMargin = Func.GetResource("PositionReport.k58", "上次占用保证金").ToString();
                //冻结资金
                string strFrozenCash = Func.GetResource("PositionReport.k59", "冻结资金(权利金)").ToString();
                //当日资金差额
                string strCashIn = Func.GetResource("PositionReport.k60", "当日资金差额").ToString();
                //执行冻结
                string strStrikeFrozen = Func.GetResource("PositionReport.k61", "执行冻结").ToString();
                //执行冻结金额
                string strStrikeFrozenAmount = Func.GetResource("PositionReport.k62", "执行冻结金额").ToString();
                //放弃执行冻结
                string strAbandonFrozen = Func.GetResource("PositionReport.k63", "放弃执行冻结").ToString();

                //多仓期权组合仓位
                string strCombLongPosition = Func.GetResource("PositionReport.k641", "组合多仓").ToString();
                //空仓期权组合仓位
                string strCombShortPosition = Func.GetResource("PositionReport.k642", "组合空仓").ToString();
                //多头期权组合冻结
                string strCombLongFrozen = Func.GetResource("PositionReport.k65", "组合多头冻结").ToString();
                //空头期权组合冻结
                string strCombShortFrozen = Func.GetResource("PositionReport.k66", "组合空头冻结").ToString();
                //备兑数量
                string strCovered = Func.GetResource("PositionReport.k67", "备兑仓").ToString();
                //更新时间
                string strTransactTime = Func.GetResource("PositionReport.k72", "更新时间").ToString();
                //委托中多单
                string strWorkingLong = Func.GetResource("PositionReport.k73", "委托中(多)").ToString();
                //委托中空单
                string strWorkingShort = Func.GetResource("PositionReport.k74", "委托中(空)").ToString();
                //锁券或执行冻结
                string strLock_ExecFrozen = Func.GetResource("PositionReport.k76", "锁券/执行冻结").ToString();
                //多仓可平仓量
                string strLongAvailable = Func.GetResource("PositionReport.k77", "多仓可平仓量").ToString();
                //空仓可平仓量
                string strShortAvailable = Func.GetResource("PositionReport.k78", "空仓可平仓量").ToString();
                //买成
                string strTdBuyAvgPrice = Func.GetResource("PositionReport.k79", "买成").ToString();
                //卖成
                string strTdSellAvgPrice = Func.GetResource("PositionReport.k80", "卖成").ToString();
                //今成交
                string strTdTotalQty = Func.GetResource("PositionReport.k81", "今成交").ToString();

                //开仓均价
                string strOpenPrice = Func.GetResource("PositionReport.k89", "开仓均价").ToString();
                //冻结保证金
                string strFrozenMargin = Func.GetResource("PositionReport.k96", "冻结保证金").ToString();
                //多头开仓均价
                string strLongOpenPrice = Func.GetResource("PositionReport.k101", "多头开仓均价").ToString();
                //空头开仓均价
                string strShortOpenPrice = Func.GetResource("PositionReport.k102", "空头开仓均价").ToString();
                //估算当日盈亏
                string strTodayProfit = Func.GetResource("PositionReport.k103", "估算当日盈亏").ToString();
                //当日平均买进
                string strTdBuyQty = Func.GetResource("PositionReport.k104", "当日平均买进").ToString();
                //当日平均卖出
                string strTdSellQty = Func.GetResource("PositionReport.k105", "当日平均卖出").ToString();

                // Append order is the contract with SetRTDMap: RTDHeader[i] captions the field in
                // RTDList[i]. For example, index 0 pairs the account caption with "AccountName",
                // and index 55 pairs strTdSellAvgPrice with "TdSellAvgPrice".
                RTDHeader.Add(strAccountName);
                RTDHeader.Add(strSymbol);
                RTDHeader.Add(strSumLongQty);
                RTDHeader.Add(strSumShortQty);

                RTDHeader.Add(strTodayLongQty);
                RTDHeader.Add(strTodayShortQty);
                RTDHeader.Add(strYdLongQty);
                RTDHeader.Add(strYdShortQty);

                RTDHeader.Add(strMarketPrice);
                RTDHeader.Add(strPositionCost);
                RTDHeader.Add(strAvgPrice);
                RTDHeader.Add(strFloatProfitByTrade);

                RTDHeader.Add(strUsedMargin);
                RTDHeader.Add(strCommission);
                RTDHeader.Add(strLongAvgPrice);
                RTDHeader.Add(strShortAvgPrice);

                RTDHeader.Add(strFloatProfitByDate);
                RTDHeader.Add(strCurrencyToSystem);
                RTDHeader.Add(strLongFrozen);
                RTDHeader.Add(strShortFrozen);

                RTDHeader.Add(strLongFrozenAmount);
                RTDHeader.Add(strShortFrozenAmount);
                RTDHeader.Add(strOpenVolume);
                RTDHeader.Add(strCloseVolume);

                RTDHeader.Add(strOpenAmount);
                RTDHeader.Add(strCloseAmount);
                RTDHeader.Add(strOpenCost);
                RTDHeader.Add(strCloseProfitByDate);

                RTDHeader.Add(strCloseProfitByTrade);
                RTDHeader.Add(strPreMargin);
                RTDHeader.Add(strFrozenCash);
                RTDHeader.Add(strCashIn);

                RTDHeader.Add(strStrikeFrozen);
                RTDHeader.Add(strStrikeFrozenAmount);
                RTDHeader.Add(strAbandonFrozen);
                RTDHeader.Add(strCombLongPosition);

                RTDHeader.Add(strCombShortPosition);
                RTDHeader.Add(strCombLongFrozen);
                RTDHeader.Add(strCombShortFrozen);
                RTDHeader.Add(strCovered);

                RTDHeader.Add(strTransactTime);
                RTDHeader.Add(strWorkingLong);
                RTDHeader.Add(strWorkingShort);
                RTDHeader.Add(strLock_ExecFrozen);

                RTDHeader.Add(strLongAvailable);
                RTDHeader.Add(strShortAvailable);
                //当日买成
                RTDHeader.Add(strTdBuyQty);
                //当日卖成
                RTDHeader.Add(strTdSellQty);
                //今合计,当日成交
                RTDHeader.Add(strTdTotalQty);

                //开仓均价
                RTDHeader.Add(strOpenPrice);
                RTDHeader.Add(strFrozenMargin);

                RTDHeader.Add(strLongOpenPrice);
                RTDHeader.Add(strShortOpenPrice);
                RTDHeader.Add(strTodayProfit);
                RTDHeader.Add(strTdBuyAvgPrice);

                // The last of 56 entries. Adding, removing or moving a caption needs the same
                // change at the same place in SetRTDMap.
                RTDHeader.Add(strTdSellAvgPrice);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills RTDList with 56 text fragments in the same order as RTDHeader. Each fragment holds
        /// one position field name in quotes, preceded by a quote and comma and followed by a
        /// closing parenthesis. Like SetRTDToList, it appends without clearing and swallows any
        /// exception.
        /// </summary>
        private void SetRTDMap()
        {
            try
            {
                var temp = new TCTradeWrapperAPILib.ADIPosition();
                // The field names follow the header order exactly. The block from TdBuyQty to
                // TdTotalQty matches the header's "buy/sell/today total" captions, so index-based
                // pairing with RTDHeader holds through to the last entry.
                RTDList.Add("\",\"AccountName\")");
                RTDList.Add("\",\"Symbol\")");
                RTDList.Add("\",\"SumLongQty\")");
                RTDList.Add("\",\"SumShortQty\")");

                RTDList.Add("\",\"TodayLongQty\")");
                RTDList.Add("\",\"TodayShortQty\")");
                RTDList.Add("\",\"YdLongQty\")");
                RTDList.Add("\",\"YdShortQty\")");

                RTDList.Add("\",\"MarketPrice\")");
                RTDList.Add("\",\"PositionCost\")");
                RTDList.Add("\",\"AvgPrice\")");
                RTDList.Add("\",\"FloatProfitByTrade\")");

                RTDList.Add("\",\"UsedMargin\")");
                RTDList.Add("\",\"Commission\")");
                RTDList.Add("\",\"LongAvgPrice\")");
                RTDList.Add("\",\"ShortAvgPrice\")");

                RTDList.Add("\",\"FloatProfitByDate\")");
                RTDList.Add("\",\"CurrencyToSystem\")");
                RTDList.Add("\",\"LongFrozen\")");
                RTDList.Add("\",\"ShortFrozen\")");

                RTDList.Add("\",\"LongFrozenAmount\")");
                RTDList.Add("\",\"ShortFrozenAmount\")");
                RTDList.Add("\",\"OpenVolume\")");
                RTDList.Add("\",\"CloseVolume\")");

                RTDList.Add("\",\"OpenAmount\")");
                RTDList.Add("\",\"CloseAmount\")");
                RTDList.Add("\",\"OpenCost\")");
                RTDList.Add("\",\"CloseProfitByDate\")");

                RTDList.Add("\",\"CloseProfitByTrade\")");
                RTDList.Add("\",\"PreMargin\")");
                RTDList.Add("\",\"FrozenCash\")");
                RTDList.Add("\",\"CashIn\")");

                RTDList.Add("\",\"StrikeFrozen\")");
                RTDList.Add("\",\"StrikeFrozenAmount\")");
                RTDList.Add("\",\"AbandonFrozen\")");
                RTDList.Add("\",\"CombLongPosition\")");

                RTDList.Add("\",\"CombShortPosition\")");
                RTDList.Add("\",\"CombLongFrozen\")");
                RTDList.Add("\",\"CombShortFrozen\")");
                RTDList.Add("\",\"Covered\")");

                RTDList.Add("\",\"TransactTime\")");
                RTDList.Add("\",\"WorkingLong\")");
                RTDList.Add("\",\"WorkingShort\")");
                RTDList.Add("\",\"Lock_ExecFrozen\")");

                RTDList.Add("\",\"LongAvailable\")");
                RTDList.Add("\",\"ShortAvailable\")");
                RTDList.Add("\",\"TdBuyQty\")");
                RTDList.Add("\",\"TdSellQty\")");
                RTDList.Add("\",\"TdTotalQty\")");

                RTDList.Add("\",\"OpenPrice\")");
                RTDList.Add("\",\"FrozenMargin\")");
                RTDList.Add("\",\"LongOpenPrice\")");
                RTDList.Add("\",\"ShortOpenPrice\")");

                RTDList.Add("\",\"TodayProfit\")");
                RTDList.Add("\",\"TdBuyAvgPrice\")");
                RTDList.Add("\",\"TdSellAvgPrice\")");
            }
            catch (Exception)
            {
            }
        }

    }
}
