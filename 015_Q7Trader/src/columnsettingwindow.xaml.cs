/*
 * A dialog that lists a DataGrid's columns with their visibility and reorder flags. The
 * constructor snapshots the grid into three parallel lists: header text, visible flag and
 * CanUserReorder. On Loaded, those lists are copied into the static colDatas collection that the
 * window's own grid displays. OK and Cancel only set DialogResult; this class writes nothing back
 * to the source grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using I4Framework;

namespace Q7Trader
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private DataGrid m_DataGrid = null;
        /// <summary>
        /// Static, so every ColumnSettingWindow shares the same rows. Each Loaded clears and
        /// refills them.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// The three lists are parallel: the constructor appends to all three together, so index i
        /// in each describes the same column.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();
        public List<bool> list_column_enable = new List<bool>();

        public ColumnSettingWindow(DataGrid d)
        {
            InitializeComponent();

            m_DataGrid = d;

            this.Owner = Application.Current.MainWindow;
            this.myDataGrid.ItemsSource = colDatas;
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);
            if (m_DataGrid != null)
            {
                try
                {
                    // Only text and template columns are recorded. Other column kinds are skipped,
                    // so list indexes can differ from the grid's Columns indexes.
                    foreach (var t in m_DataGrid.Columns)
                    {
                        var c = t as DataGridTextColumn;
                        if (c != null)
                        {
                            // A null Header throws here. The catch logs it, and the lists keep
                            // only the columns read before it.
                            list_column_order.Add(c.Header.ToString());
                            // Hidden and Collapsed both count as not shown.
                            if (c.Visibility == System.Windows.Visibility.Visible)
                            {
                                list_column.Add(true);
                            }
                            else
                            {
                                list_column.Add(false);
                            }
                            list_column_enable.Add(c.CanUserReorder);
                        }
                        else
                        {
                            var c2 = t as DataGridTemplateColumn;
                            if (c2 != null)
                            {
                                list_column_order.Add(c2.Header.ToString());
                                if (c2.Visibility == System.Windows.Visibility.Visible)
                                {
                                    list_column.Add(true);
                                }
                                else
                                {
                                    list_column.Add(false);
                                }
                                list_column_enable.Add(c2.CanUserReorder);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and becomes its return
            // value.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
           // The lists are read here rather than in the constructor, so changes made to the public
           // lists before the window is shown are reflected.
           ReloadColumns();
        }

        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    var str = list_column_order[i];
                    bool show = list_column[i];
                    bool reorder = list_column_enable[i];
                    colDatas.Add(new ColumnData(str, show, reorder));
                }
               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
