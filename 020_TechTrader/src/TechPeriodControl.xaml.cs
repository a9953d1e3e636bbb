/*
 * Shows a pick list of bar periods for one time unit (minutes, ticks or volume) and reports the
 * chosen period to its parent. The choices for each unit come from listMap. They are rebuilt into
 * a DataTable bound to the list each time the control loads, and Unloaded empties it. The parent
 * sets m_type, m_TechType and m_minute_interval before loading so that the current period can be
 * preselected, and m_parent must be set for a selection to be reported.
 */
namespace TechTrader
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Data;
    using System.Collections.Generic;
    using static I4Framework.Define;
    using I4Framework;
    using System;

    public partial class TechPeriodControl : UserControl
    {
        /// <summary>
        /// The table has columns RowTitle, PERIOD and NAME; its read-only default view feeds the
        /// list's items.
        /// </summary>
        DataTable list_db;
        public UserControl1 m_parent;

        public int m_type = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K;
        public int m_minute_interval = 1;
        public int m_TechType = (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K;

        bool isInit = false;
        
        /// <summary>
        /// Holds the period choices for each time unit. setListContent looks up m_type here, so a
        /// type that is not one of these three keys throws KeyNotFoundException.
        /// </summary>
        Dictionary<int, List<int>> listMap = new Dictionary<int, List<int>>();
        string strType = "";

        public TechPeriodControl()
        {
            this.InitializeComponent();

            #region 初始化 日期周期 容器

            list_db = new DataTable("PeriodDATA");

            list_db.Columns.Add("RowTitle", typeof(string));
            list_db.Columns.Add("PERIOD", typeof(int));
            list_db.Columns.Add("NAME", typeof(string));

            list_db.DefaultView.AllowDelete = false;
            list_db.DefaultView.AllowEdit = false;
            list_db.DefaultView.AllowNew = false;
            list_db.DefaultView.ApplyDefaultSort = false;

            m_list.ItemsSource = list_db.DefaultView;

            #endregion

            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K, new List<int>(new int[] { 1, 2, 3, 5, 10, 15, 30, 60 }));
            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K, new List<int>(new int[] { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000 }));
            listMap.Add((int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_VOLUMN_K, new List<int>(new int[] { 1000, 5000, 10000, 15000, 25000 }));

            m_list.SelectionChanged += m_list_SelectionChanged;
            Loaded += TechPeriodControl_Loaded;
            Unloaded += TechPeriodControl_Unloaded;
        } 
        
        private void TechPeriodControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A type outside these three cases leaves strType unchanged.
            switch (m_type)
            {
                case (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_MIN_K:
                    strType = (Func.GetResource("TechTrader.k17", "Mins")).ToString();
                    break;
                case (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_TICK_K:
                    strType = "Tick";
                    break;
                case (int)TCQuoteWrapperAPILib._ETimeUnitType.TIT_VOLUMN_K:
                    strType = (Func.GetResource("TechTrader.k48", "Qty")).ToString();
                    break;
            }

            setListContent();
            // isInit suppresses the selection handler while the preselection is applied, so
            // loading neither reports a change nor closes the popup. The current interval is
            // selected only when the list shows the unit already in use; otherwise nothing is
            // selected.
            isInit = true;
            if (m_type == m_TechType)
            {
                m_list.SelectedValue = m_minute_interval;
            }
            else
            {
                m_list.SelectedIndex = -1; 
            }
            isInit = false;
        }
        private void TechPeriodControl_Unloaded(object sender, RoutedEventArgs e)
        {
            list_db.Clear();
        }
        private void setListContent()
        {
            list_db.Clear();
            
            int i = 0;
            foreach (int iPeriod in listMap[m_type])
            {
                // Each row starts with an empty RowTitle and is then filled by index, which lines
                // up because the table was just cleared. A minute period of 5 gets NAME "5 "
                // followed by the unit label.
                list_db.Rows.Add("");
                list_db.Rows[i]["PERIOD"] = iPeriod;
                list_db.Rows[i]["NAME"] = string.Format("{0} {1}", iPeriod, strType);
                i++;
            }
        }

        private void m_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a real user selection with a parent set is reported. A SelectedValue that is
            // not a boxed int fails the cast, and the error is logged.
            if (m_list.SelectedIndex != -1 && m_parent != null && isInit == false)
            {
                try
                {
                    int iPeriod = (int)m_list.SelectedValue;
                    m_parent.changePerid(m_type, iPeriod);
                    m_parent.HidePopup();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            }
        }
    }
}
