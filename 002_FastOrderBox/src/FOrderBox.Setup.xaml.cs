// FOrderBox's state, the constructor, the quote and trade connections (ConnectQuoteAPI, ConnectTradeAPI), SetData,
// the row count (ChangeSize), the font setting, the position panel, the account list and selection,
// the change mode on a price's working orders, the two order senders and the INI reader's P/Invokes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using QuasaVan;
using TCTradeWrapperAPILib;
using LogStatus = I4Framework.Define.LogStatus;

namespace FastOrderBox
{
    public partial class FOrderBox : UserControl
    {
        /// <summary>The message groups OnFrameworkMessageEx handles.</summary>
        internal static readonly string[] MessageGroups = { "I4_ChangeSymbol", "FastOrderBox_ChangeSymbol", "DockTrader_ChangeAccount" };

        public CTCTradeAPIEx TradeAPI = null;

        // The account, broker and symbol the box opens with (set before it is loaded), and the account key.
        public string m_account = "";
        public string m_brokerid = "";
        public string m_account_brokerid = "";
        string symbolName = "";
        string strGroupID = "";
        string TempAccount = "";
        bool bkeytrader;
        bool isloaded;
        string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        // Prices (scaled by 10^10; long.MinValue: none) and their display texts.
        long nCenterPrice = long.MinValue;
        long simPrice = long.MinValue;
        long openingPrice = long.MinValue;
        long highPrice = long.MinValue;
        long lowPrice = long.MinValue;
        long yClosedPrice = long.MinValue;
        long yHighPrice = long.MinValue;
        long yLowPrice = long.MinValue;
        long centerLinePrice = long.MinValue;
        long last_centerLinePrice = 0;
        long ask_p_max, ask_p_min, bid_p_max, bid_p_min;
        DateTime yesterdayDate = new DateTime(2000, 1, 1);
        string strTradePrice = "";
        string strHighPrice = "";
        string strLowPrice = "";
        string strUpperLimitPrice = "";
        string strLowerLimitPrice = "";
        string strJumpPriceUpBuy = "", strJumpPriceDownBuy = "", strJumpPriceUpSell = "", strJumpPriceDownSell = "";
        QuoteSnapshot saveQuoteData = new QuoteSnapshot();

        // Trades: volume, last side and quantities, per-price trades and their times.
        int tradeVolume;
        int m_tradeVolume;
        int m_flagOfBuySell;
        int m_bidQuantity;
        int m_askQuantity;
        int m_currentTradesMax;
        int m_PriceVolMax;
        int m_PricebyVolMax;
        int index_ask_total = -1;
        int index_bid_total = -1;
        string bid_price = "";
        string ask_price = "";
        public Dictionary<string, int> dictBidCurrentTrades_old = new Dictionary<string, int>();
        public Dictionary<string, int> dictAskCurrentTrades_old = new Dictionary<string, int>();
        Dictionary<long, DateTime> dict_price_time_bid = new Dictionary<long, DateTime>();
        Dictionary<long, DateTime> dict_price_time_ask = new Dictionary<long, DateTime>();
        Dictionary<string, int> dict_symbol_flagOfBuySell = new Dictionary<string, int>();
        Dictionary<string, string> dic_quoteupdate = new Dictionary<string, string>();
        /// <summary>User alerts: symbol -> price (scaled) -> text.</summary>
        public Dictionary<string, Dictionary<long, string>> dict_symbol_alert = new Dictionary<string, Dictionary<long, string>>();

        // The ladder: first quote and price flags, compression, wheel step, stop rows, marks to show.
        bool isFirstQuote = true;
        bool isFirstSetPrice = true;
        bool SetFirstPrice;
        int compressLevel;
        int WheelScrollLine = SystemParameters.WheelScrollLines;
        bool bPriceUp, bPriceDown, bOnOrder, bUnderOrder;
        string AlertShowOpen = "1", AlertShowHigh = "1", AlertShowLow = "1", AlertShowYClose = "1", AlertShowYHigh = "1", AlertShowYLow = "1";

        // Quantity entry: the step of the spinner and of a click in the box, and the quantity shown.
        int Qty = 1;
        OrderData orderData = new OrderData();

        // Working orders: reports by id, by "account,broker,symbol", and by that key and price text; quantities
        // per key and price; the change mode on a price's orders.
        public Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        public Dictionary<string, Dictionary<string, RPTExecutionReport>> reportMapbySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
        public Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>> reportMapbyPrice = new Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>>();
        public Dictionary<string, Dictionary<string, int>> mapBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> mapSellQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> mapBuyMatchQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> mapSellMatchQty = new Dictionary<string, Dictionary<string, int>>();
        public ChangeOrderWindow changeOrderWin = null;
        public bool enableChangeBuyVolume;
        public bool enableChangeSellVolume;
        public string changeVolumePrice = "";
        public string strRpWinPrice = "";
        bool afterChangeVolume;

        // Accounts ("BrokerID-Account"), group members ("Broker:Account"), positions, margins, order types.
        public Dictionary<string, AccountData> accountMap = new Dictionary<string, AccountData>();
        public Dictionary<string, List<string>> accountGroupDetail = new Dictionary<string, List<string>>();
        public Dictionary<string, Dictionary<string, PositionShow>> positionbyAccount = new Dictionary<string, Dictionary<string, PositionShow>>();
        public Dictionary<string, MarginData> dic__marginData = new Dictionary<string, MarginData>();
        public Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] returnedString, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string filePath);

        public FOrderBox()
        {
            InitializeComponent();
            DataContext = orderData;
            myDataGrid.ItemsSource = Listdata;
            LoadQtySetting();
            textBox_qty.Text = orderData.btn_ShowQty;
            foreach (string group in MessageGroups)
                Func.RegisterMessage(this, group);
        }

        /// <summary>Creates the quote API, hears its messages and quotes, and connects it.</summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI = api;
                api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Creates the trade API, hears its accounts and reports, and connects it.</summary>
        private void ConnectTradeAPI()
        {
            try
            {
                CTCTradeAPIEx api = Trade.GetTradeAPI();
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                api.OnExecutionReport += TradeAPI_OnExecutionReport;
                api.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI = api;
                Trade.Connect(api);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the account and symbol of the box; another symbol starts the ladder afresh, with its own centre
        /// line and first mid price.
        /// </summary>
        public void SetData(string account, string brokerid, string symbol)
        {
            try
            {
                m_account = account;
                m_brokerid = brokerid;
                m_account_brokerid = brokerid + "-" + account;
                if (symbol != strSymbol)
                {
                    ClearDataGrid();
                    last_centerLinePrice = 0;
                    SetFirstPrice = false;
                }
                strSymbol = symbol;
                symbolName = Util.GetSymbolName(symbol);
                foreach (QuoteData data in Listdata)
                    data.Symbol = symbol;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fits the rows to the grid's height: the price rows that fit, then the totals row (price text two spaces,
        /// so that a right click on its order cells cancels every working order), and rebuilds the prices.
        /// </summary>
        public void ChangeSize()
        {
            try
            {
                int count = Math.Max(6, (int)((myDataGrid.ActualHeight - myDataGrid.ColumnHeaderHeight - 2) / myDataGrid.RowHeight));
                if (count == Listdata.Count)
                    return;
                Listdata.Clear();
                for (int i = 0; i < count - 1; i++)
                    Listdata.Add(new QuoteData { Symbol = strSymbol });
                Listdata.Add(new QuoteData { Symbol = strSymbol, Price = "  " });
                nGridDataCount = Listdata.Count;
                ResetDatagrid();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The ladder's font size and row height from the common column settings, where set.</summary>
        private void SettingFontSize()
        {
            int fontSize;
            if (int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "").ToString(), out fontSize))
                orderData.btn_Fontsize = fontSize;
            double rowHeight;
            if (double.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "").ToString(), out rowHeight))
                myDataGrid.RowHeight = rowHeight;
        }

        /// <summary>Shows the position figures while the selected account holds the symbol.</summary>
        private void checkVisible(bool hold)
        {
            panel_position.Visibility = hold ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Lists the accounts in the account box and selects the box's account.</summary>
        private void SetAccountList(List<AccountData> list)
        {
            TestAccCom.Items.Clear();
            foreach (AccountData account in list)
                TestAccCom.Items.Add(new ComboBoxItem { Content = account.BrokerID + "-" + account.Account + " " + account.AccountName, Tag = account.BrokerID + "-" + account.Account, DataContext = account });
            ChangeAccount(m_account, m_brokerid);
        }

        /// <summary>
        /// The account chosen: its order types, working orders, position in the symbol and margin are shown.
        /// </summary>
        private void TestAccCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = TestAccCom.SelectedItem as ComboBoxItem;
                if (item == null)
                    return;
                SelectedAccount = (AccountData)item.DataContext;
                m_account = SelectedAccount.Account;
                m_brokerid = SelectedAccount.BrokerID;
                m_account_brokerid = item.Tag.ToString();
                GetOrderTypeMatrix(m_account, m_brokerid);
                ReportUpdate();
                TradeAPI_OnAccountUpdate(7, m_account_brokerid, TradeAPI.GetAccountDataCount(7, m_account_brokerid));
                TradeAPI_OnAccountUpdate(9, m_account_brokerid, TradeAPI.GetAccountDataCount(9, m_account_brokerid));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A left click on a price's working buy (sell) orders starts the change mode on them: a click on another
        /// price's orders cell then moves them there (Grid_MouseLeftButtonDown_Report), and the quantity window
        /// opens at the mouse. A click on a price with no working orders of that side places the quantity there
        /// (NewOrder). The click that has just moved orders starts nothing.
        /// </summary>
        private void Grid_MouseLeftButtonUp_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            ChangeVolume(sender, e, 1);
        }

        private void Grid_MouseLeftButtonUp_ReportSell(object sender, MouseButtonEventArgs e)
        {
            ChangeVolume(sender, e, 2);
        }

        private void ChangeVolume(object sender, MouseButtonEventArgs e, int side)
        {
            try
            {
                Grid_MouseLeftButtonUp_Report(sender, e);
                if (!e.Handled || afterChangeVolume || SelectedAccount == null)
                {
                    afterChangeVolume = false;
                    return;
                }
                string price = ((FrameworkElement)sender).Tag.ToString();
                Dictionary<string, int> priceQty;
                if (!(side == 1 ? mapBuyQty_L : mapSellQty_L).TryGetValue(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol, out priceQty)
                    || !priceQty.ContainsKey(price) || priceQty[price] <= 0)
                {
                    NewOrder(side, price);
                    return;
                }
                changeVolumePrice = price;
                strRpWinPrice = price;
                enableChangeBuyVolume = side == 1;
                enableChangeSellVolume = side == 2;
                changeOrderWin = new ChangeOrderWindow(this, side, 0);
                changeOrderWin.Owner = Window.GetWindow(this);
                Point point = PointToScreen(e.GetPosition(this));
                changeOrderWin.Left = point.X;
                changeOrderWin.Top = point.Y;
                changeOrderWin.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Places the quantity box's quantity of the side at a ladder price: a limit order, with the side's time in
        /// force, and for futures and options the position effect auto (the values ChangeOrderWindow adds with).
        /// </summary>
        private void NewOrder(int side, string price)
        {
            int qty;
            int.TryParse(textBox_qty.Text, out qty);
            ComboBoxItem tif = (side == 1 ? combobox_TimeInForceBuy : combobox_TimeInForceSell).SelectedItem as ComboBoxItem;
            if (qty <= 0)
                return;
            int timeInForce = (int)(TimeInForceDefineEX)Enum.Parse(typeof(TimeInForceDefineEX), tif.Tag.ToString());
            if (strSymbol.StartsWith("TC.S."))
                NewOrderStock(qty, side, (int)OrderTypeDefineEX.LIMIT, timeInForce, price, 0);
            else if (strSymbol.StartsWith("TC.F.") || strSymbol.StartsWith("TC.O."))
                NewOrderFutureOption(qty, side, (int)PositionEffectDefineEX.A, (int)OrderTypeDefineEX.LIMIT, timeInForce, price, 0);
        }

        /// <summary>
        /// The Buy / All / Sell cancel buttons: as a right click on the totals row (price text two spaces), every
        /// working order of the button's side (Tag: 1 buy, 0 both, 2 sell).
        /// </summary>
        private void btn_Cancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseRightButtonDown_Report(new Grid { Tag = "  " }, e, int.Parse(((FrameworkElement)sender).Tag.ToString()));
        }

        /// <summary>Places a stock order of the selected account in the symbol (socket 8) at a ladder price.</summary>
        public void NewOrderStock(int qty, int side, int orderType, int timeInForce, string price, int synthetic)
        {
            NOPStock nop = new NOPStock();
            nop.Symbol = strSymbol;
            nop.BrokerID = SelectedAccount.BrokerID;
            nop.Account = SelectedAccount.Account;
            nop.OrderQty = qty;
            nop.Side = side;
            nop.OrderType = orderType;
            nop.TimeInForce = timeInForce;
            nop.Price = orderType == 1 ? "0" : Util.ConvertToTrade(strSymbol, price).ToString();
            nop.Synthetic = synthetic;
            nop.UserKey1 = Member.MemberID;
            nop.UserKey3 = "OrderTicket";
            ShowOrderError(TradeAPI.NewOrder2(8, nop));
        }

        /// <summary>Places a futures or options order of the selected account in the symbol (socket 9) at a ladder price.</summary>
        public void NewOrderFutureOption(int qty, int side, int positionEffect, int orderType, int timeInForce, string price, int synthetic)
        {
            NOPFutOpt nop = new NOPFutOpt();
            nop.Symbol = strSymbol;
            nop.BrokerID = SelectedAccount.BrokerID;
            nop.Account = SelectedAccount.Account;
            nop.OrderQty = qty;
            nop.Side = side;
            nop.PositionEffect = positionEffect;
            nop.OrderType = orderType;
            nop.TimeInForce = timeInForce;
            nop.Price = orderType == 1 ? "0" : Util.ConvertToTrade(strSymbol, price).ToString();
            nop.Synthetic = synthetic;
            nop.UserKey1 = Member.MemberID;
            nop.UserKey3 = "OrderTicket";
            ShowOrderError(TradeAPI.NewOrder2(9, nop));
        }

        /// <summary>Logs the answer to a new order and shows the error text of a refusal.</summary>
        private void ShowOrderError(int ret)
        {
            Func.SystemLogger(LogStatus.Information_, this, "[NewOrder] return=" + ret);
            string error = Util.GetNewOrderErrorMsg(ret);
            if (error == "")
                return;
            DialogWindow dialog = new DialogWindow(false);
            dialog.Owner = Window.GetWindow(this);
            dialog.txtBlock1.Text = error;
            dialog.btn_no.Visibility = Visibility.Collapsed;
            dialog.btn_ok.Margin = new Thickness(0);
            dialog.ShowDialog();
        }
    }

    /// <summary>The last quote of the symbol as the ladder saw it (CompareQuoteData); Clear forgets it.</summary>
    public class QuoteSnapshot
    {
        public string Symbol;
        public long Change, HighPrice, LowPrice, OpeningPrice, ReferencePrice, TradingPrice, YClosedPrice, LowerLimitPrice, UpperLimitPrice;
        public long Ask, Ask1, Ask2, Ask3, Ask4, Ask5, Ask6, Ask7, Ask8, Ask9;
        public long Bid, Bid1, Bid2, Bid3, Bid4, Bid5, Bid6, Bid7, Bid8, Bid9;
        public int AskVolume, AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5, AskVolume6, AskVolume7, AskVolume8, AskVolume9;
        public int BidVolume, BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5, BidVolume6, BidVolume7, BidVolume8, BidVolume9;
        public int TradeVolume, TradeQuantity, FlagOfBuySell;

        public void Clear()
        {
            QuoteSnapshot empty = new QuoteSnapshot();
            foreach (System.Reflection.FieldInfo field in typeof(QuoteSnapshot).GetFields())
                field.SetValue(this, field.GetValue(empty));
        }
    }
}
