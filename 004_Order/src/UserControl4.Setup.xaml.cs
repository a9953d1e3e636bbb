using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using TCQuoteWrapperAPILib;

namespace Order
{
    /// <summary>
    /// The position report: Common.positionDatas through a collection view that the filter popup (product,
    /// account, currency) filters and the group buttons group; the summary row follows the currency chosen.
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>The report whose resources the group styles come from.</summary>
        public static UserControl4 self;
        /// <summary>The quote API the symbol lookups of the report and its combination window use.</summary>
        public static TCQuoteAPIEx QuoteAPI;

        private List<string> RTDHeader = new List<string>();
        private List<string> RTDList = new List<string>();
        private ICollectionView view;
        /// <summary>The captions of the grouping levels.</summary>
        public List<string> group_list = new List<string>();
        /// <summary>The filter the popup shows: "product", "account" or "currency".</summary>
        private string filter_type = "";
        private List<string> list_filter_symbol = new List<string>();
        private List<string> list_filter_symbol_temp = new List<string>();
        private List<string> list_filter_brokerAcc = new List<string>();
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        private List<string> list_filter_currency = new List<string>();
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>The account (BrokerID-Account) the combination window starts with.</summary>
        private string m_broker_acc = "";

        public UserControl4()
        {
            InitializeComponent();
            self = this;
            // The column headers name their texts' resource keys.
            foreach (DataGridColumn column in myDataGrid.Columns.Concat(myDataGrid_sum.Columns))
                column.Header = Func.GetResource(column.Header.ToString(), column.Header).ToString();
            view = CollectionViewSource.GetDefaultView(Common.positionDatas);
            myDataGrid.ItemsSource = view;
            myDataGrid_sum.ItemsSource = new[] { Common.SumPositionData };
            foreach (string group in new[] { "OrderManager_RefreshPositionData", "OrderManager_PositionDataSumChange", "OrderManager_ChangeAccount", "Order.UserControl4.CloseFutureOptionPosition", "OrderManager_AddAllPosition" })
                Func.RegisterMessage(this, group);
            if (QuoteAPI == null)
            {
                QuoteAPI = new TCQuoteAPIEx();
                QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "OrderManager_RefreshPositionData":
                        foreach (string currency in Common.positionDatas.Select(p => p.CurrencyToSystem).Distinct())
                            if (!Cbx_Currency.Items.Contains(currency))
                                Cbx_Currency.Items.Add(currency);
                        view.Refresh();
                        PositionDataSumChange();
                        break;
                    case "OrderManager_PositionDataSumChange":
                        PositionDataSumChange();
                        break;
                    case "OrderManager_ChangeAccount":
                        m_broker_acc = MsgData == null ? "" : MsgData.ToString();
                        break;
                    case "Order.UserControl4.CloseFutureOptionPosition":
                        // A ticket without its own trade connection hands its futures/options order here.
                        int ret = ToggleButtons.TradeAPI == null ? -1 : ToggleButtons.TradeAPI.NewOrder2(9, MsgData);
                        Func.SystemLogger(Define.LogStatus.Notice, this, "[CloseFutureOptionPosition] ret=" + ret);
                        break;
                    case "OrderManager_AddAllPosition":
                        // The option trader's legs ask for the positions: those it may analyse are handed to it.
                        List<PositionData> analysed = Common.positionDatas.Where(p => p.IsShow && p.EnableAnalysis).ToList();
                        foreach (PositionData p in analysed)
                            p.IsAnalysis = true;
                        if (analysed.Count > 0)
                            Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, analysed, "OrderManager_PositionAddAnalysis");
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Shows the rows that pass the product, account and currency filters.</summary>
        private void SetFilter(object obj)
        {
            view.Filter = o =>
            {
                PositionData p = o as PositionData;
                return p != null && (list_filter_symbol.Count == 0 || list_filter_symbol.Contains(p.Symbol))
                    && (list_filter_brokerAcc.Count == 0 || list_filter_brokerAcc.Contains(p.BrokerID + "-" + p.Account))
                    && (list_filter_currency.Count == 0 || list_filter_currency.Contains(p.CurrencyToSystem));
            };
        }

        /// <summary>
        /// Common.SumPositionData: the quantities, profits, market value and margin of the rows shown, of the
        /// currency chosen (all when none is).
        /// </summary>
        private void PositionDataSumChange()
        {
            List<PositionData> rows = view.Cast<PositionData>().Where(p => Common.MarginCurreccy == "" || p.CurrencyToSystem == Common.MarginCurreccy).ToList();
            Func<Func<PositionData, decimal>, decimal> sum = figure => rows.Select(figure).Where(d => d != long.MinValue).Sum();
            PositionData total = Common.SumPositionData;
            total.CurrencyToSystem = Common.MarginCurreccy;
            total.SumLongQty = rows.Sum(p => p.SumLongQty);
            total.SumShortQty = rows.Sum(p => p.SumShortQty);
            total.FloatProfitByDate = sum(p => p.FloatProfitByDate);
            total.FloatProfitByTrade = sum(p => p.FloatProfitByTrade);
            total.MarketValue = sum(p => p.MarketValue);
            total.UsedMargin = sum(p => p.UsedMargin);
            myDataGrid_sum.Items.Refresh();
        }

        /// <summary>
        /// A filter button of a column header (account column 3, product column 4, else currency): lists the
        /// column's values with a check box each in the popup, keeping the filter as it was for Cancel.
        /// </summary>
        private void btn_filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject parent = sender as DependencyObject;
                while (parent != null && !(parent is DataGridColumnHeader))
                    parent = VisualTreeHelper.GetParent(parent);
                int index = parent == null ? -1 : myDataGrid.Columns.IndexOf(((DataGridColumnHeader)parent).Column);
                filter_type = index == 4 ? "product" : index == 3 ? "account" : "currency";
                List<string> list = filter_type == "product" ? list_filter_symbol : filter_type == "account" ? list_filter_brokerAcc : list_filter_currency;
                List<string> temp = filter_type == "product" ? list_filter_symbol_temp : filter_type == "account" ? list_filter_brokerAcc_temp : list_filter_currency_temp;
                temp.Clear();
                temp.AddRange(list);
                stackPanel_product.Children.Clear();
                foreach (PositionData p in Common.positionDatas.GroupBy(p => FilterValue(p)).Select(g => g.First()))
                {
                    string value = FilterValue(p);
                    CheckBox box = new CheckBox { Tag = value, IsChecked = list.Contains(value), Content = filter_type == "product" ? p.Product : filter_type == "account" ? p.ShowAccount : value };
                    box.Click += (s, a) =>
                    {
                        list.Remove(value);
                        if (box.IsChecked == true)
                            list.Add(value);
                    };
                    StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                    row.Children.Add(box);
                    stackPanel_product.Children.Add(row);
                }
                checkBox_filterAll.IsChecked = false;
                floatingFilter.PlacementTarget = sender as UIElement;
                floatingFilter.IsOpen = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private string FilterValue(PositionData p)
        {
            return filter_type == "product" ? p.Symbol : filter_type == "account" ? p.BrokerID + "-" + p.Account : p.CurrencyToSystem;
        }

        /// <summary>Opens the split window for the selected row's combined position.</summary>
        private void btn_dissolve_Click(object sender, RoutedEventArgs e)
        {
            PositionData data = myDataGrid.SelectedItem as PositionData;
            if (data == null)
                return;
            PositionDissolveSettingWindow window = new PositionDissolveSettingWindow(data);
            window.Owner = Window.GetWindow(this) ?? Application.Current.MainWindow;
            window.ShowDialog();
        }

        /// <summary>A double click on a row opens the price ladder of its account and symbol, or brings up the one open.</summary>
        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PositionData data = myDataGrid.SelectedItem as PositionData;
            if (data == null)
                return;
            string key = data.BrokerID + "-" + data.Account + "," + data.Symbol;
            FastOrderBox.FastOrderBoxMainWindow win;
            if (Common.dict_orderWin.TryGetValue(key, out win))
            {
                win.Activate();
                return;
            }
            win = FastOrderBox.MutilControl.ShowOrderBox(data.Account, data.BrokerID, data.Symbol);
            Common.dict_orderWin[key] = win;
            win.Closed += (s, a) => Common.dict_orderWin.Remove(key);
        }

        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            Common.ExportCsv(myDataGrid, "Position", 2);
        }

        /// <summary>Drops the three filters: every row shows again and the headers lose their filter mark.</summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            foreach (string type in new[] { "product", "account", "currency" })
            {
                list_filter_symbol.Clear();
                list_filter_brokerAcc.Clear();
                list_filter_currency.Clear();
                filter_type = type;
                btn_filter_ok_Click(sender, e);
            }
        }
    }
}
