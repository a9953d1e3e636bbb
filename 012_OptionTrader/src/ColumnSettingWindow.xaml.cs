/*
 * Lets the user pick which columns of a TQuote's call and put grids are shown, along with display
 * options such as font size, call/put column sync and symmetry, bar values, change colouring and
 * strike price sort order. reset copies the parent's call grid columns into four parallel lists
 * (header, binding path, call visibility, put visibility), and ReloadColumns turns those lists
 * into ColumnData rows in the static colDatas collection that the window's grid shows. The
 * handlers do not change the quote grids themselves; they update shared settings and broadcast a
 * command string through SendMessage for other code to act on. Closing only hides the window, so
 * one instance is reused, with reset running on every show and the rows and option controls filled
 * only while firstLoad is true.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;
using static I4Framework.Func;

namespace OptionTrader
{
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares the same rows; the constructor binds
        /// myDataGrid to it, and the click handlers read and write its Call and Put flags.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// The quote view whose dataGrid_Call and dataGrid_Put columns are read by reset; when it
        /// is null, reset only sets the headers and leaves the lists as they are.
        /// </summary>
        private TQuote parent;

        /// <summary>
        /// Parallel lists filled by reset: index i in each describes the same call grid column.
        /// list_column2 can end up shorter, because a call column with no matching put column adds
        /// nothing to it.
        /// </summary>
        public List<String> list_column_order = new List<String>();
        public List<String> list_column_path = new List<String>();
        public List<Boolean> list_column1 = new List<Boolean>();
        public List<Boolean> list_column2 = new List<Boolean>();

        /// <summary>
        /// Gates the one-time fill of rows and option controls in
        /// ColumnSettingWindow_IsVisibleChanged.
        /// </summary>
        bool firstLoad = true;

        public ColumnSettingWindow(TQuote p)
        {
            InitializeComponent();
            this.parent = p;
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            // The grid shows the static collection directly, so clearing or adding rows in
            // ReloadColumns updates the view.
            this.myDataGrid.ItemsSource = colDatas;
            this.checkbox_sync.Click += new RoutedEventHandler(this.checkbox_sync_Click);
            this.checkbox_symmetry.Click += new RoutedEventHandler(this.checkbox_symmetry_Click);
            this.checkbox_hidebar.Click += new RoutedEventHandler(this.checkbox_hidebar_Click);
            this.checkbox_changecolor.Click += new RoutedEventHandler(this.checkbox_changecolor_Click);
            this.radio_sort1.Click += new RoutedEventHandler(this.radio_sort_Click);
            this.radio_sort2.Click += new RoutedEventHandler(this.radio_sort_Click);
            this.int_fontsize.ValueChanged += new RoutedPropertyChangedEventHandler<Object>(this.int_fontsize_ValueChanged);
            this.Loaded += new RoutedEventHandler(this.ColumnSettingWindow_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ColumnSettingWindow_IsVisibleChanged);
            this.Closing += new CancelEventHandler(this.ColumnSettingWindow_Closing);
            // Runs once here so the lists are filled before the window is first shown; it runs
            // again on every show.
            this.reset();
        }

        private void reset()
        {
            // Comma-separated indexes of call grid columns to leave out of the list, for example
            // "0,3" skips the columns at index 0 and 3. The default "-1" matches no index, and
            // each part must parse as an integer.
            var excludeCol = Func.GetAppCommonProperty("ExcludeColumn", "-1").ToString();
            List<int> ExcludeColumn = new List<int>();

            var parts = excludeCol.Split(',');

            // When Common.IsSSE is true the exclusion list stays empty, so every call column is
            // listed, and the two headers use different resource keys.
            if (!Common.IsSSE)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    ExcludeColumn.Add(int.Parse(parts[i]));
                }
                myDataGrid.Columns[0].Header = Func.GetResource("OptionTrader.k0112", "净仓").ToString();
                myDataGrid.Columns[1].Header = Func.GetResource("OptionTrader.k0113", "净仓").ToString();
            }
            else
            {
                myDataGrid.Columns[0].Header = Func.GetResource("OptionTrader.k0122", "认购期权").ToString();
                myDataGrid.Columns[1].Header = Func.GetResource("OptionTrader.k0123", "认沽期权").ToString();
            }


            if (parent != null)
            {
                list_column_path.Clear();
                list_column_order.Clear();
                list_column1.Clear();
                list_column2.Clear();
                // Each column is cast to DataGridTextColumn, and its Binding is read as a Binding
                // to get the property path stored for the row.
                foreach (DataGridTextColumn c in parent.dataGrid_Call.Columns)
                {
                    int index = parent.dataGrid_Call.Columns.IndexOf(c);
                    if (!ExcludeColumn.Contains(index))
                    {
                        list_column_order.Add(c.Header.ToString());

                        String path = ((c.Binding as System.Windows.Data.Binding).Path.Path);
                        list_column_path.Add(path);

                        if (c.Visibility == Visibility.Visible)
                        {
                            list_column1.Add(true);
                        }
                        else
                        {
                            list_column1.Add(false);
                        }

                        // Finds the put column that corresponds to call column c and records its
                        // visibility; the first match adds one entry and stops the search.
                        foreach (DataGridTextColumn b in parent.dataGrid_Put.Columns)
                        {
                            if (b.Header.ToString() == "PIV")
                            {
                                // Call columns headed CIV, PIV or CIV/PIV all take the visibility
                                // of the put grid's PIV column; for example, a call column "CIV"
                                // gets true when the put "PIV" column is visible.
                                if (c.Header.ToString() == "CIV" || c.Header.ToString() == "PIV" || c.Header.ToString() == "CIV/PIV")
                                {
                                    if (b.Visibility == Visibility.Visible)
                                    {
                                        list_column2.Add(true);
                                        break;
                                    }
                                    else
                                    {
                                        list_column2.Add(false);
                                        break;
                                    }
                                }
                            }
                            // Any other call column is matched to the put column with the
                            // identical header text.
                            if (b.Header.ToString() == c.Header.ToString())
                            {
                                if (b.Visibility == Visibility.Visible)
                                {
                                    list_column2.Add(true);
                                    break;
                                }
                                else
                                {
                                    list_column2.Add(false);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void checkbox_changecolor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkbox_changecolor.IsChecked == true)
                {
                    // "1" turns change colouring on and "0" turns it off; the value is also saved
                    // under TQuoteUpdateChangeColor, so it is restored from Common on the next
                    // load.
                    Common.UpdateChangeColor = "1";
                }
                else
                {
                    Common.UpdateChangeColor = "0";
                }
                SetAppCommonProperty("TQuoteUpdateChangeColor", Common.UpdateChangeColor, false);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkbox_hidebar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox means hide, so its meaning is the inverse of BarValueShowHide:
                // checked stores "0" and asks for bar values to be cleared, and unchecked stores
                // "1" and asks for them to be redrawn for Common.BarValuePropertyName.
                if (checkbox_hidebar.IsChecked == true)
                {
                    Common.BarValueShowHide = "0";
                    SendMessage(this, MessageType.BUTTON, this, "OptionTrader_ClearBarValue");
                }
                else
                {
                    Common.BarValueShowHide = "1";
                    SendMessage(this, MessageType.BUTTON, Common.BarValuePropertyName, "OptionTrader_ChangeBarValue");
                }
                SetAppCommonProperty("TQuoteBarValueShowHide", Common.BarValueShowHide, false);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkbox_symmetry_Click(object sender, RoutedEventArgs e)
        {
            // Sends only the broadcast; this handler does not change the symmetry setting itself.
            SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ChangeColumnShowHide");
        }

        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // Centres the window over the main window. For example, with the main window
                    // at Left 100 and Width 1000 and this window Width 400, Left becomes 100 + 500
                    // - 200 = 400.
                    this.Left = System.Windows.Application.Current.MainWindow.Left + (System.Windows.Application.Current.MainWindow.Width / 2) - (this.Width / 2);
                    this.Top = System.Windows.Application.Current.MainWindow.Top + (System.Windows.Application.Current.MainWindow.Height / 2) - (this.Height / 2);

                    // Refreshes the lists from the grids' current state on every show, but
                    // colDatas is rebuilt from them only on the first load.
                    this.reset();

                    if (firstLoad)
                    {
                        ReloadColumns();

                        int_fontsize.Value = TQuote.fontsize;
                        checkbox_sync.IsChecked = (parent.ColumnSync == "1" ? true : false);
                        checkbox_symmetry.IsChecked = (parent.ColumnSymmetry == "1" ? true : false);

                        // Inverted mapping: a BarValueShowHide of "1" (shown) unchecks the hide
                        // box.
                        checkbox_hidebar.IsChecked = (Common.BarValueShowHide == "1" ? false : true);
                        checkbox_changecolor.IsChecked = (Common.UpdateChangeColor == "1" ? true : false);

                        // Symmetry only applies while sync is on, so without sync it is cleared
                        // and locked, just as checkbox_sync_Click does when sync is turned off.
                        if (checkbox_sync.IsChecked == false)
                        {
                            checkbox_symmetry.IsChecked = false;
                            checkbox_symmetry.IsEnabled = false;
                        }

                        // "1" and "2" select the two sort radios; any other stored value leaves
                        // both as they are.
                        var sortType = Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();
                        if (sortType == "1")
                        {
                            radio_sort1.IsChecked = true;
                        }
                        else if (sortType == "2")
                        {
                            radio_sort2.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ColumnSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive for the next show; btn_close_Click
            // and btn_reset_Click also pass through here and only hide the window.
            this.Hide();
            e.Cancel = true;
        }

        private void int_fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ChangeFontSize");
        }

        private void radio_sort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radio_sort1.IsChecked == true)
                {
                    // Sends "1" or "2", the same values read from StrikePriceSortType when the
                    // window is first shown.
                    SendMessage(this, MessageType.BUTTON, "1", "OptionTrader_ChangeStrikePriceSort");
                }
                else if (radio_sort2.IsChecked == true)
                {
                    SendMessage(this, MessageType.BUTTON, "2", "OptionTrader_ChangeStrikePriceSort");
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkbox_sync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Turning sync on makes each row's call and put flags match: a row with either
                // side checked gets both checked, for example Call true and Put false becomes both
                // true, while rows with neither stay unchecked.
                if (checkbox_sync.IsChecked == true)
                {
                    checkbox_symmetry.IsEnabled = true;
                    foreach (var p in colDatas)
                    {

                        if (p.Call)
                        {
                            p.Put = true;
                        }
                        else if (p.Put)
                        {
                            p.Call = true;
                        }
                    }
                    // The setting is written to TQuote.self rather than to parent.
                    TQuote.self.ColumnSync = "1";
                }
                else
                {
                    // Turning sync off also clears and locks symmetry before the broadcast.
                    checkbox_symmetry.IsChecked = false;
                    checkbox_symmetry.IsEnabled = false;
                    TQuote.self.ColumnSync = "0";
                }
                SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ChangeColumnShowHide");
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds colDatas from the parallel lists. Visibility flags missing from list_column1 or
        /// list_column2 default to false, so a short list_column2 gives put-unchecked rows rather
        /// than an index error.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = list_column_order[i];

                    bool call = false;
                    if (list_column1.Count - 1 >= i)
                    {
                        call = list_column1[i];
                    }

                    bool put = false;
                    if (list_column2.Count - 1 >= i)
                    {
                        put = list_column2[i];
                    }

                    string path = list_column_path[i];

                    // CIV and PIV rows are shown under the combined name CIV/PIV, which matches
                    // the put grid mapping in reset.
                    if (name == "CIV" || name == "PIV")
                    {
                        name = "CIV/PIV";
                    }

                    colDatas.Add(new ColumnData(name, call, put, path));
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs after the click has toggled the box and relies on that row's Call flag already
        /// showing the new state. If no row still has Call checked, the box is re-checked and
        /// nothing is broadcast, so at least one call column always stays visible.
        /// </summary>
        private void CheckBoxCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var check = sender as CheckBox;

                bool c = false;
                foreach (var p in colDatas)
                {
                    if (p.Call)
                    {
                        c = true;
                        break;
                    }
                }

                if(!c)
                {
                    check.IsChecked = true;
                    return;
                }

                // With sync on, the row whose Name equals the checkbox Tag gets Put set to the
                // same state; only the first row with that name is updated.
                if (checkbox_sync.IsChecked == true)
                {
                    var box = sender as CheckBox;
                    string tag = box.Tag.ToString();

                    foreach (var p in colDatas)
                    {
                        if (p.Name == tag)
                        {
                            p.Put = (box.IsChecked == true ? true : false);
                            break;
                        }
                    }
                }
                SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ChangeColumnShowHide");
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Mirror of CheckBoxCall_Click for the put side: it keeps at least one put column checked
        /// and, with sync on, copies the state to the same row's Call flag.
        /// </summary>
        private void CheckBoxPut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var check = sender as CheckBox;

                bool c = false;
                foreach (var p in colDatas)
                {
                    if (p.Put)
                    {
                        c = true;
                        break;
                    }
                }

                if (!c)
                {
                    check.IsChecked = true;
                    return;
                }

                if (checkbox_sync.IsChecked == true)
                {
                    var box = sender as CheckBox;
                    string tag = box.Tag.ToString();

                    foreach (var p in colDatas)
                    {
                        if (p.Name == tag)
                        {
                            p.Call = (box.IsChecked == true ? true : false);
                            break;
                        }
                    }
                }
                SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ChangeColumnShowHide");
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Wires the custom template's close button and title bar; a part that the template does
        /// not contain is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button button = this.GetTemplateChild("PART_Close") as Button;
                if (button != null)
                    button.Click += new RoutedEventHandler(btn_close_Click);

                Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border != null)
                    border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the window be dragged by its template title bar.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Goes through ColumnSettingWindow_Closing, which hides the window instead of closing
            // it.
            this.Close();
        }

        /// <summary>
        /// Makes the row flags match the same way turning sync on does, sets ColumnSync to "1",
        /// asks for a reset to defaults, then hides the window. Unlike checkbox_sync_Click, it does
        /// not change checkbox_sync itself.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.checkbox_symmetry.IsEnabled = true;

                foreach (var p in colDatas)
                {
                    if (p.Call)
                    {
                        p.Put = true;
                    }
                    else if (p.Put)
                    {
                        p.Call = true;
                    }
                }
                TQuote.self.ColumnSync = "1";
                SendMessage(this, MessageType.BUTTON, null, "OptionTrader_ResetToDefault");
                this.Close();
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
