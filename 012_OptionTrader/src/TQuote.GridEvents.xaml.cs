/*
 * Handles user interaction for the option quote view, which is built from a call grid, a put grid
 * and a middle price grid. Clicking a call or put cell broadcasts the selected row's symbol to
 * other receivers, and only one grid keeps a selection at a time. Reordering columns in either
 * option grid is mirrored onto the other grid and then saved. The Loaded handler does one-time
 * setup: it starts the quote connection on a worker thread, adjusts the price grid by the
 * control's Tag, restores the saved column order, and then wires the reorder handlers and context
 * menus. Each method catches its own exceptions and logs them through Func.SystemLogger.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using I4Framework          ;
using static I4Framework.Define;
using QuasaVan             ;
 
using TCQuoteWrapperAPILib;

using System.Xml.Serialization;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Markup;

using System.Windows.Controls.Primitives;

namespace OptionTrader
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {
        #region 事件
        /// <summary>
        /// Publishes the selected put row's symbol when the mouse is released on a data cell, while
        /// header clicks do nothing. The symbol comes from SelectedItem, not from the clicked
        /// cell's row, so it is whatever row is selected at mouse-up.
        /// </summary>
        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Get the current cell
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the element actually hit until a cell or column
                // header is found. If the root is passed first, dep becomes null and nothing is
                // sent.
                while ((dep != null) && !(dep is DataGridCell || dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                // Get the index of that cell
                if (dep != null)
                {
                    // SelectedIndex -1 means no row is selected, so nothing is sent in that case.
                    if (dep is DataGridCell && dataGrid_Put.SelectedIndex >= 0)
                    {
                        OptionData Data = dataGrid_Put.SelectedItem as OptionData;
                        if (Data != null)
                        {
                            // Two receivers get a DataObject carrying the symbol and name, and the
                            // match list gets only the raw symbol string. Each SendMessage call
                            // names its own target.
                            QuasaVan.DataObject SendData = new QuasaVan.DataObject();
                            SendData.Symbol = Data.Symbol;
                            SendData.SecurityName = Data.SecurityName;

                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, SendData, "I4_ChangeSymbol");
                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, SendData, "ChangeSymbol1");
                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, Data.Symbol, "MatchList.ChangeSymbol");

                            // The order box is updated only when the app setting
                            // UseLastFiveOrderBox is "1". A missing setting defaults to "0" and
                            // skips the update.
                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                            {
                                Common.ChangeOrderBoxSymbol(Data.Symbol);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same cell hit test and broadcast as the put grid, for call rows.
        /// </summary>
        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Get the current cell
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell || dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                // Get the index of that cell
                if (dep != null)
                {
                    if (dep is DataGridCell && dataGrid_Call.SelectedIndex >= 0)
                    {
                        OptionData Data = dataGrid_Call.SelectedItem as OptionData;
                        if (Data != null)
                        {
                            QuasaVan.DataObject SendData = new QuasaVan.DataObject();
                            SendData.Symbol = Data.Symbol;
                            SendData.SecurityName = Data.SecurityName;

                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, SendData, "I4_ChangeSymbol");
                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, SendData, "ChangeSymbol1");
                            Func.SendMessage(this, MessageType.CHANG_SYMBOL, Data.Symbol, "MatchList.ChangeSymbol");

                            // Unlike the put handler, this changes the order box symbol without
                            // checking the UseLastFiveOrderBox setting.
                            Common.ChangeOrderBoxSymbol(Data.Symbol);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only a double click (ClickCount 2) on the border opens the column settings dialog;
        /// single clicks are ignored.
        /// </summary>
        private void border_CallPut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    ShowSettingWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Both reorder handlers are detached while the call grid is rearranged. Each DisplayIndex
        /// assignment on the call grid raises its ColumnDisplayIndexChanged, which would otherwise
        /// mirror back onto the put grid and recurse. SetColumnOrderFromPut logs its own
        /// exceptions, so the handlers are still reattached afterwards.
        /// </summary>
        private void dataGrid_Put_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged -= dataGrid_Put_ColumnDisplayIndexChanged;

                SetColumnOrderFromPut();

                dataGrid_Call.ColumnDisplayIndexChanged += dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged += dataGrid_Put_ColumnDisplayIndexChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors the put handler: the put grid is rearranged from the call grid's new order while
        /// both handlers are detached, so the two grids don't bounce changes back and forth.
        /// </summary>
        private void dataGrid_Call_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged -= dataGrid_Put_ColumnDisplayIndexChanged;

                SetColumnOrderFromCall();

                dataGrid_Call.ColumnDisplayIndexChanged += dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged += dataGrid_Put_ColumnDisplayIndexChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps a selection in only one of the three grids. All three selection handlers are
        /// detached first, because clearing another grid's SelectedIndex raises that grid's
        /// SelectedCellsChanged, whose handler would clear this grid's new selection.
        /// </summary>
        private void dataGrid_Put_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged -= dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged -= dataGrid_Put_SelectedCellsChanged;

                // Only a real selection clears the other grids. When this grid becomes unselected
                // (index -1), the others are left alone.
                if(dataGrid_Put.SelectedIndex >= 0)
                {
                    dataGrid_Price.SelectedIndex = -1;
                    dataGrid_Call.SelectedIndex = -1;
                }

                dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same one-selection rule from the call grid's side.
        /// </summary>
        private void dataGrid_Call_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged -= dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged -= dataGrid_Put_SelectedCellsChanged;

                if (dataGrid_Call.SelectedIndex >= 0)
                {
                    dataGrid_Price.SelectedIndex = -1;
                    dataGrid_Put.SelectedIndex = -1;
                }

                dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The price grid never keeps a selection, because any selection there is cleared at once.
        /// It leaves the option grids untouched, so their selection survives a click on the price
        /// grid.
        /// </summary>
        private void dataGrid_Price_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 視窗函數
        /// <summary>
        /// The dialog is created on first use with this control passed in, and the same instance is
        /// reused on later calls. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (setting_win == null)
                {
                    setting_win = new ColumnSettingWindow(this);
                }

                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Grid 調整欄位相關

        /// <summary>
        /// Copies the put grid's on-screen column order to the call grid and then saves it. Put
        /// column k pairs with call column n-1-k, through (list.Length - 1) - list[i]. Both grids
        /// need the same column count, and every column must be a DataGridTextColumn. Otherwise the
        /// method throws, logs the error, and never reaches SaveColumnSetting.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            try
            {
                // Display indices are joined into a comma string in Columns order and parsed back.
                // The string is empty only when the grid has no columns, and then everything is
                // skipped.
                string display = "";

                foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    if (display.Length > 0)
                        display += ",";

                    display += col.DisplayIndex;
                }

                if (display != "")
                {
                    string[] str_list = display.Split(',');
                    int[] list = new int[str_list.Length];

                    // Inverts the mapping so that list[position] is the column shown at that
                    // position. For example, three columns with DisplayIndex values 1, 0 and 2
                    // give list [1,0,2], so position 0 shows column 1.
                    for (int i = 0; i < str_list.Length; i++)
                    {
                        list[int.Parse(str_list[i])] = i;
                    }

                    // Symmetric mode ("1") reverses the order left to right. With list [1,0,2],
                    // call columns 1, 2 and 0 get DisplayIndex 2, 1 and 0. The call grid then
                    // reads c0, c2, c1, which is the put partners' order c1, c2, c0 reversed.
                    if (ColumnSymmetry == "1")  //相同排法(左右相同)
                    {
                        for (int i = 0; i < list.Length; i++)
                        {
                            dataGrid_Call.Columns[(list.Length - 1) - list[i]].DisplayIndex = (list.Length - 1) - i;  //Boll -> 相反
                        }
                    }
                    else
                    {
                        // In any other mode, partner columns keep the same left-to-right order.
                        // The same list gives call columns 1, 2 and 0 the DisplayIndex values 0, 1
                        // and 2.
                        for (int i = 0; i < list.Length; i++)
                        {
                            dataGrid_Call.Columns[(list.Length - 1) - list[i]].DisplayIndex = i;  //Boll -> 相反
                        }
                    }

                    // Saves the new order; this is not reached if the remap threw.
                    SaveColumnSetting();
                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works in the reverse direction of SetColumnOrderFromPut. It reads the call grid's order
        /// and applies the same inverse-and-partner mapping to the put grid, including the
        /// symmetric case.
        /// </summary>
        private void SetColumnOrderFromCall()
        {
            try
            {
                string display = "";

                foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    if (display.Length > 0)
                        display += ",";

                    display += col.DisplayIndex;
                }

                if (display != "")
                {
                    string[] str_list = display.Split(',');
                    int[] list = new int[str_list.Length];

                    for (int i = 0; i < str_list.Length; i++)
                    {
                        list[int.Parse(str_list[i])] = i;
                    }

                    if (ColumnSymmetry == "1")  //相同排法(左右相同)
                    {
                        for (int i = 0; i < list.Length; i++)
                        {
                            dataGrid_Put.Columns[(list.Length - 1) - list[i]].DisplayIndex = (list.Length - 1) - i;  //Boll -> 相反
                        }
                    }
                    else
                    {
                        for (int i = 0; i < list.Length; i++)
                        {
                            dataGrid_Put.Columns[(list.Length - 1) - list[i]].DisplayIndex = i;  //Boll -> 相反
                        }
                    }

                    SaveColumnSetting();
                   
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Setup runs only while QuoteAPI is null. WPF can raise Loaded again when the control
        /// re-enters the visual tree, and those later events skip setup once QuoteAPI is set.
        /// </summary>
        private void TQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (QuoteAPI == null)
                {
                    // The connection is started on its own thread, and the rest of the setup
                    // continues without waiting for it.
                    new Thread(ConnectQuoteAPI).Start();

                    // Tag picks the price grid layout. "-1" collapses price columns 0–2 and 4–6
                    // and sets the middle grid column to 80. "0" only sets noDisableCheckBox. "1"
                    // keeps columns 1 and 5 as unlabeled 35-wide columns around a star-width
                    // column 3, in a 130-wide middle column. A null Tag or any other value keeps
                    // the default layout.
                    if (this.Tag != null)
                    {
                        if (this.Tag.ToString() == "-1") //不顯示 買賣價
                        {
                            dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[1].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[2].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[4].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[5].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;

                            dataGrid_Price.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                            myGrid.ColumnDefinitions[1].Width = new GridLength(80);
                        }
                        else if (this.Tag.ToString() == "0")
                        {
                            noDisableCheckBox = true;
                        }
                        else if (this.Tag.ToString() == "1")  //買權 成交價
                        {
                            noDisableCheckBox = true;

                            #region

                            dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[2].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[4].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;

                            dataGrid_Price.Columns[1].Header = ""; //"買價";
                            dataGrid_Price.Columns[5].Header = ""; //"賣價";

                            dataGrid_Price.Columns[1].Width = new DataGridLength(35); //"買價";
                            dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star); //"成交價";
                            dataGrid_Price.Columns[5].Width = new DataGridLength(35); //"賣價";

                            myGrid.ColumnDefinitions[1].Width = new GridLength(130);

                            #endregion
                        }
                    }

                    // The saved order is restored before the reorder handlers are attached, so
                    // restoring it does not trigger the mirror-and-save logic.
                    RestoreColumnSetting();
                    dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                    dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                    // Each grid gets its own menu from CreateContextMenu, and QuoteAPI_OnSetTopic
                    // later searches each of these three menus.
                    dataGrid_Call.ContextMenu = CreateContextMenu();
                    dataGrid_Put.ContextMenu = CreateContextMenu();
                    dataGrid_Price.ContextMenu = CreateContextMenu();

                    // Sends the configured target symbol list (an empty string if unset) to the
                    // order manager's filter at ContextIdle priority.
                    string TargetSymbolList = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    Func.SendMessage(this, MessageType.CHANG_SYMBOL, TargetSymbolList, System.Windows.Threading.DispatcherPriority.ContextIdle, "OrderManager_SetFilter");

                    // In symmetric mode the put grid starts scrolled to its right end.
                    if (ColumnSymmetry == "1")
                    {
                        scrollViewer_Put.ScrollToRightEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles quote API topics, but only "App_GreeksList" is acted on. Its value is stored in
        /// GreeksList, and when it is not empty the "GreeksCalc" item in each grid's context menu
        /// is made visible. An empty value updates GreeksList but leaves the menu items as they
        /// were.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == "App_GreeksList")
                {
                    GreeksList = strParam;

                    if (!string.IsNullOrEmpty(GreeksList))
                    {
                        #region
                       
                        // The menu changes are queued onto the control's dispatcher with
                        // BeginInvoke, because WPF elements may only be touched from their own
                        // thread. Exceptions inside the queued work are swallowed without logging,
                        // for example a null ContextMenu or a MenuItem whose Tag is null.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    foreach (var ogc in dataGrid_Call.ContextMenu.Items)
                                    {
                                        if (ogc is MenuItem)
                                        {
                                            // Only MenuItem entries are checked, and the loop
                                            // stops at the first one tagged "GreeksCalc".
                                            if (((MenuItem)ogc).Tag.ToString() == "GreeksCalc")
                                            {
                                                ((MenuItem)ogc).Visibility = System.Windows.Visibility.Visible;
                                                break;
                                            }
                                        }
                                    }

                                    // The same search is repeated for the put grid's menu,
                                    // independently of the call grid's result.
                                    foreach (var ogc in dataGrid_Put.ContextMenu.Items)
                                    {
                                        if (ogc is MenuItem)
                                        {
                                            if (((MenuItem)ogc).Tag.ToString() == "GreeksCalc")
                                            {
                                                ((MenuItem)ogc).Visibility = System.Windows.Visibility.Visible;
                                                break;
                                            }
                                        }
                                    }

                                    // The same search is repeated for the price grid's menu.
                                    foreach (var ogc in dataGrid_Price.ContextMenu.Items)
                                    {
                                        if (ogc is MenuItem)
                                        {
                                            if (((MenuItem)ogc).Tag.ToString() == "GreeksCalc")
                                            {
                                                ((MenuItem)ogc).Visibility = System.Windows.Visibility.Visible;
                                                break;
                                            }
                                        }
                                    }

                                }
                                catch (Exception)
                                { }
                            }));

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
