/*
 * Builds the report window, connects the quote API and the trade API, and keeps the accounts,
 * execution reports and chart containers that their events update. Every API event is queued with
 * BeginInvoke onto the dispatcher of the creating thread, so the account list, report cache,
 * report table and container list change on that one thread. An order goes from TC_NewPlaceOrder
 * or sentBuySell through NewParam, which fills in the chosen account and broker. The two
 * ExitSetting objects turn the stored exit settings into stop and profit prices, FunctionClass
 * sends the order, and the result is written to the system log. Account updates are passed on only
 * after setMainControl has been called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using Newtonsoft.Json.Linq;
using QuasaVan;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using TechLine.Controller;
using static I4Framework.Define;

namespace TechOrder2
{
    /// <summary>
    /// The chart trader's order panel: the accounts of the trade API (sent on as "AccountUpdate"), the chosen
    /// account, quantity and exits (profit and stop loss in ticks), and the orders it sends through
    /// FunctionClass. Its containers (one per chart) show the account's position, the best prices and the
    /// working orders of their symbol; the report window lists the account's orders.
    /// </summary>
    public class OrderControl : OrderControlInterface
    {
        private MultiMainControl mainControl;
        private readonly CTCTradeAPIEx TradeAPI;
        private readonly TCQuoteAPIEx QuoteAPI;
        private readonly FunctionClass function;
        /// <summary>
        /// The field initializer runs inside the constructor, so this is the dispatcher of the
        /// thread that creates the object, and that thread is where every event handler's work
        /// runs.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private readonly List<OrderContainer> containers = new List<OrderContainer>();
        /// <summary>"Account,AccountName,Status,BrokerID" of each account.</summary>
        private readonly List<string> accountList = new List<string>();
        /// <summary>
        /// Keyed by ReportID, so a later report with the same ID replaces the earlier one rather
        /// than adding a second entry.
        /// </summary>
        private readonly Dictionary<string, RPTExecutionReport> reports = new Dictionary<string, RPTExecutionReport>();
        /// <summary>
        /// Backs the report window's grid; its rows hold every account's reports, and TC_Account
        /// narrows the view to one account through RowFilter.
        /// </summary>
        private readonly DataTable report_db = new DataTable("REPORT");
        /// <summary>
        /// These hold only the settings; the exit prices are worked out from them each time an
        /// order is placed.
        /// </summary>
        private readonly ExitSetting profit = new ExitSetting(), stopLoss = new ExitSetting();
        private string account = "", brokerID = "";

        /// <summary>Order mode: a click on the chart's price row places an order there.</summary>
        public bool TC_isOrderOn;
        /// <summary>Set while the reports are read again (after the core's report reset).</summary>
        public bool isReset;
        public int TC_Quantity = 1;
        /// <summary>The order type of order-mode clicks: 1 ROD, 2 IOC, 3 FOK.</summary>
        public int m_OrderType = 1;
        public Window winReport;

        public OrderControl()
        {
            // Every column is a string, and ReadReport fills a row's ItemArray in exactly this
            // column order.
            foreach (string column in new[] { "ReportID", "Time", "Account", "Symbol", "Side", "Price", "OrderQty", "CumQty", "LeavesQty", "Status" })
                report_db.Columns.Add(column, typeof(string));
            DataGrid grid = new DataGrid { ItemsSource = report_db.DefaultView, IsReadOnly = true };
            winReport = new Window { Width = 720, Height = 360, Content = grid, ShowInTaskbar = false };
            // Closing is cancelled and the window is hidden instead, because a closed WPF window
            // cannot be shown again, while TC_ShowOrderDetail shows this same window each time.
            winReport.Closing += (s, e) =>
            {
                e.Cancel = true;
                winReport.Hide();
            };

            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            string sysName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
            // In a SIM session the quote system name gets "_SIM" appended; the host defaults to
            // "." when no address is stored.
            if (Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
                sysName += "_SIM";
            QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString(), sysName);

            TradeAPI = Trade.GetTradeAPI();
            function = new FunctionClass(TradeAPI);
            // The handlers are attached before Trade.Connect, so events raised while connecting
            // already reach them.
            TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
            TradeAPI.OnReportReset += TradeAPI_OnReportReset;
            Trade.Connect(TradeAPI);
        }

        public void setMainControl(MultiMainControl mainCtrl)
        {
            mainControl = mainCtrl;
        }

        public List<string> TC_getAccountList
        {
            // Returns a copy, so callers cannot change the list that the account updates rebuild.
            get { return accountList.ToList(); }
        }

        /// <summary>The chosen account (its number; the broker is the account's in the list).</summary>
        public string TC_Account
        {
            get { return account; }
            set
            {
                // For example, with the entry "1000001,Name,1,B01", setting "1000001" gives
                // brokerID "B01" and AccountMask "B01-1000001". An account missing from the list
                // gives brokerID "". Single quotes are doubled so the value stays one string
                // literal in the DataView filter.
                account = value ?? "";
                string entry = accountList.FirstOrDefault(a => a.Split(',')[0] == account);
                brokerID = entry == null ? "" : entry.Split(',')[3];
                report_db.DefaultView.RowFilter = string.Format("Account = '{0}'", account.Replace("'", "''"));
            }
        }

        internal CTCTradeAPIEx API { get { return TradeAPI; } }

        /// <summary>
        /// The string that position updates carry as AcctMask, in the form broker, hyphen, account.
        /// </summary>
        internal string AccountMask { get { return brokerID + "-" + account; } }

        public void TC_addOrderContainer(UserControl container)
        {
            OrderContainer orderContainer = container as OrderContainer;
            // Only OrderContainer instances are kept, and a container that is already registered
            // is not added twice.
            if (orderContainer != null && !containers.Contains(orderContainer))
                containers.Add(orderContainer);
        }

        internal void RemoveOrderContainer(OrderContainer container)
        {
            containers.Remove(container);
        }

        internal void SubSymbol(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
                Quote.SubSymbol(QuoteAPI, 1, symbol);
        }

        /// <summary>The account's working orders of a symbol.</summary>
        internal List<RPTExecutionReport> WorkingOrders(string symbol)
        {
            // Only reports of the chosen account and broker whose LeavesQty is still above zero
            // count as working.
            return reports.Values.Where(r => r.Account == account && r.BrokerID == brokerID && r.Symbol == symbol && r.LeavesQty > 0).ToList();
        }

        /// <summary>Every chart shows the chosen account's working orders again.</summary>
        public void TC_PutOrderItem()
        {
            foreach (OrderContainer container in containers)
                container.PutOrderItems();
        }

        public void TC_ShowOrderDetail()
        {
            // Activate brings the window to the front when it was already open behind others.
            winReport.Show();
            winReport.Activate();
        }

        /// <summary>The profit exit: ticks (times tickSize ticks) from the entry, or a price ("0" for none) from tradePrice ("0": the entry).</summary>
        public void TC_setProfit(bool isOn, int ticks, string price, string tradePrice, int tickSize)
        {
            // Only stores the values; ExitSetting.Level uses them when the next order is placed.
            profit.Set(isOn, ticks, price, tradePrice, tickSize);
        }

        public void TC_setStopLoos(bool isOn, int ticks, string price, string tradePrice, int tickSize)
        {
            stopLoss.Set(isOn, ticks, price, tradePrice, tickSize);
        }

        /// <summary>Closes qty of a position: a market order of that side.</summary>
        public void sentBuySell(string symbol, int qty, int side)
        {
            // Unlike TC_NewPlaceOrder, this does not check whether an account is chosen, and it
            // sends no exit prices.
            OrderParam param = NewParam(symbol, qty, side);
            Log("sentBuySell", symbol, function.Place_Fut_BuySell(param));
        }

        /// <summary>
        /// Sends an order of the chosen quantity: price "0" at market (IOC), else a limit at the shown price of
        /// type 1 ROD, 2 IOC or 3 FOK. With an exit on, the entry (ROD or IOC) carries its stop and profit prices.
        /// </summary>
        public void TC_NewPlaceOrder(int type, int side, string price, string symbol)
        {
            // With no account chosen or no symbol, nothing is sent and nothing is logged.
            if (account == "" || string.IsNullOrEmpty(symbol))
                return;
            OrderParam param = NewParam(symbol, TC_Quantity, side);
            // An empty price or "0" gives 0, which means a market order. Any other price is
            // converted to the scaled trade price.
            param.price = string.IsNullOrEmpty(price) || price == "0" ? 0 : Util.ConvertToTrade(symbol, price);
            OrderContainer container = containers.FirstOrDefault(c => c.Symbol == symbol);
            // The price that exits count from: the limit price, or for a market order the
            // container's ask when buying (side 1) and its bid when selling. With no container for
            // the symbol it is long.MinValue, which makes a tick-based Level return 0 unless a
            // tradePrice was set.
            long entry = param.price != 0 ? param.price : container == null ? long.MinValue : side == 1 ? container.l_ask : container.l_bid;
            // A buy's stop lies below its entry and its profit above it; a sell is the reverse.
            // For example, a buy with 5 ticks and tickSize 2 puts the stop 10 ticks below the
            // entry.
            param.StopPrice = stopLoss.Level(symbol, entry, side == 1 ? -1 : 1);
            param.ProfitPrice = profit.Level(symbol, entry, side == 1 ? 1 : -1);
            bool protect = param.StopPrice > 0 || param.ProfitPrice > 0;
            // A market order is always sent as IOC, whatever type was passed in.
            int kind = param.price == 0 ? (int)OrderTimeInForce.IOC : type;
            int result;
            // FOK has no OCO variant here, so it never carries exits, and any type that is neither
            // IOC nor FOK is sent as ROD.
            if (kind == (int)OrderTimeInForce.IOC)
                result = protect ? function.Place_Fut_IOC_OCO(param) : function.Place_Fut_IOC(param);
            else if (kind == (int)OrderTimeInForce.FOK)
                result = function.Place_Fut_FOK(param);
            else
                result = protect ? function.Place_Fut_ROD_OCO(param) : function.Place_Fut_ROD(param);
            Log("TC_NewPlaceOrder", symbol, result);
        }

        /// <summary>Cancels the account's working orders of a symbol.</summary>
        internal void CancelAll(string symbol)
        {
            // WorkingOrders builds a new list, so the loop never runs over the reports dictionary
            // itself.
            foreach (RPTExecutionReport report in WorkingOrders(symbol))
                TradeAPI.CancelOrder(report.ReportID, "");
        }

        private OrderParam NewParam(string symbol, int qty, int side)
        {
            // The price stays at its default here; TC_NewPlaceOrder sets it afterwards.
            return new OrderParam
            {
                Symbol = symbol, BrokerID = brokerID, Account = account, OrderQty = qty, Side = side, Strategy = "",
                UserKey3 = new JObject(), ocoUserKey3 = new JObject()
            };
        }

        private void Log(string what, string symbol, int result)
        {
            // Writes for example "TC_NewPlaceOrder:B01-1000001:ESZ6:1"; a result of 0 is logged as
            // a warning and any other result as info.
            Func.SystemLogger(result == 0 ? LogStatus.Warning : LogStatus.INFO, this, string.Format("{0}:{1}:{2}:{3}", what, AccountMask, symbol, result));
        }

        #region Trade and quote events
        private void TradeAPI_OnAccountUpdate(int nType, string AcctMask, int nCount)
        {
            // The work is queued rather than run here, so the handler returns at once and the
            // lists are touched only on the dispatcher thread.
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (nType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ALL_ACCOUNT)
                {
                    accountList.Clear();
                    // A GetAccountData result other than 1 skips that index, so the list can hold
                    // fewer than nCount accounts.
                    for (int i = 0; i < nCount; i++)
                    {
                        ADIAccount item = new ADIAccount();
                        if (TradeAPI.GetAccountData(nType, i, "", item) == 1)
                            accountList.Add(string.Join(",", item.Account, item.AccountName, item.Status, item.BrokerID));
                    }
                    // Assigning the account again looks up its broker in the rebuilt list; an
                    // account that has gone gets an empty broker.
                    TC_Account = account;
                    if (mainControl != null)
                        Func.SendMessage(this, MessageType.Custom, "AccountUpdate", mainControl.TC_OrderMsg);
                }
                else if (nType == (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION && AcctMask == AccountMask)
                {
                    foreach (OrderContainer container in containers)
                        container.SetPosition();
                }
            }));
        }

        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                RPTExecutionReport report = ReadReport(strReportID);
                // A report that cannot be read is neither cached nor shown.
                if (report == null)
                    return;
                foreach (OrderContainer container in containers.Where(c => c.Symbol == report.Symbol))
                    container.PutOrderItems();
            }));
        }

        /// <summary>The core's reports start again: they are all read, then the charts show them.</summary>
        private void TradeAPI_OnReportReset()
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                // Both caches are emptied first so that reports the core no longer has disappear,
                // and the charts are redrawn once after all reports are read, because ReadReport
                // does not redraw them.
                isReset = true;
                reports.Clear();
                report_db.Clear();
                RPTReports ids = new RPTReports();
                // If the list of report IDs cannot be read, the tables stay empty until the next
                // reset.
                if (TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_ALL_EXECUTION_REPORT, "", ids) == 1)
                    for (int i = 0; i < ids.Count; i++)
                        ReadReport(ids.GetReportID(i));
                isReset = false;
                TC_PutOrderItem();
            }));
        }

        private RPTExecutionReport ReadReport(string reportID)
        {
            RPTExecutionReport report = new RPTExecutionReport();
            if (TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_EXECUTION_REPORT, reportID, report) != 1)
                return null;
            reports[reportID] = report;
            // Looks for an existing row with a linear search. New rows are inserted at index 0, so
            // the grid lists the newest report first.
            DataRow row = report_db.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["ReportID"] == reportID);
            if (row == null)
            {
                row = report_db.NewRow();
                report_db.Rows.InsertAt(row, 0);
            }
            // TransactTime is padded with zeros to nine digits and its first six are kept, so
            // 93015123 becomes "093015123" and then "093015". A price of long.MinValue shows as
            // empty, and any side other than 1 shows as "S".
            row.ItemArray = new object[]
            {
                report.ReportID, report.TransactTime.ToString("000000000").Substring(0, 6), report.Account, report.Symbol, report.Side == 1 ? "B" : "S",
                report.Price == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.Price), report.OrderQty.ToString(), report.CumQty.ToString(),
                report.LeavesQty.ToString(), Trade.GetExecTypeText(report.ExecType)
            };
            return report;
        }

        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object data)
        {
            QuoteData quote = data as QuoteData;
            // Only data type 1 carrying a QuoteData is handled; the check runs on the API thread
            // before anything is queued.
            if (DataType != 1 || quote == null)
                return;
            dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (OrderContainer container in containers.Where(c => c.Symbol == quote.Symbol))
                    container.SetQuote(quote.OpeningPrice, quote.Ask, quote.Bid);
            }));
        }
        #endregion

        /// <summary>An exit's setting and its price for an entry.</summary>
        private class ExitSetting
        {
            private bool isOn;
            private int ticks, tickSize;
            /// <summary>
            /// "0" in either string means not set, which is why Level tests for it.
            /// </summary>
            private string price = "0", tradePrice = "0";

            public void Set(bool isOn, int ticks, string price, string tradePrice, int tickSize)
            {
                this.isOn = isOn;
                this.ticks = ticks;
                this.price = price;
                this.tradePrice = tradePrice;
                this.tickSize = tickSize;
            }

            /// <summary>The exit price (scaled) direction ticks from the entry; 0 when off or without a price to count from.</summary>
            public long Level(string symbol, long entry, int direction)
            {
                if (!isOn)
                    return 0;
                // A fixed price wins: it is returned as it stands, whatever the entry or
                // direction.
                if (!string.IsNullOrEmpty(price) && price != "0")
                    return Util.ConvertToTrade(symbol, price);
                long from = !string.IsNullOrEmpty(tradePrice) && tradePrice != "0" ? Util.ConvertToTrade(symbol, tradePrice) : entry;
                // Without a price to count from, or with ticks of zero or less, the exit is off
                // and Level returns 0.
                if (from == long.MinValue || from <= 0 || ticks <= 0)
                    return 0;
                // The price is scaled back down by 10^10 to a decimal, moved direction × ticks ×
                // max(1, tickSize) ticks, and scaled up again. For example, ticks 4 with tickSize
                // 0 moves 4 ticks, and with tickSize 3 it moves 12.
                return (long)(Util.GetPriceByTick(symbol, from / 10000000000m, direction * ticks * Math.Max(1, tickSize)) * 10000000000m);
            }
        }
    }
}
